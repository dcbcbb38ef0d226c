/*
 * Extends SettingExtender with a list of dependency names, created empty so callers can add to it
 * without a null check.
 */
using System;
using System.Collections.Generic;

namespace ProjectGenerator.Independent
{
    [Serializable]
    public class Fx : SettingExtender
    {
        public Fx()
        {
            this.Dependencies = new List<String>();
        }

        public List<String> Dependencies
        {
            get;
            set;
        }
    }
}
