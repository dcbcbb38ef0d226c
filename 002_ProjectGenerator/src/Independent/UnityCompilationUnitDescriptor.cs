using System;
using System.Text.RegularExpressions;

namespace ProjectGenerator.Independent
{
    /// <summary>
    /// One combined-compilation unit: the regex that picks its files, and whether the unit uses
    /// LTCG.
    /// </summary>
    [Serializable]
    public class UnityCompilationUnitDescriptor
    {
        public UnityCompilationUnitDescriptor(Regex regex, Boolean ltcg)
        {
            this.Regex = regex;
            this.Ltcg = ltcg;
        }

        [field: CopyNotClone] 
        public Regex Regex { get; private set; }

        public Boolean Ltcg { get; private set; }
    }
}
