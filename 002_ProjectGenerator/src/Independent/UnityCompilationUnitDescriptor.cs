using System;
using System.Runtime.Serialization;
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
            this.pattern = regex.ToString();
            this.options = regex.Options;
        }

        // A Regex is not serializable on every runtime, so a deep copy keeps its pattern and
        // options and builds the Regex again.
        private readonly String pattern;
        private readonly RegexOptions options;

        [OnDeserialized]
        private void RebuildRegex(StreamingContext context)
        {
            this.Regex = new Regex(pattern, options);
        }

        [field: CopyNotClone, NonSerialized] 
        public Regex Regex { get; private set; }

        public Boolean Ltcg { get; private set; }
    }
}
