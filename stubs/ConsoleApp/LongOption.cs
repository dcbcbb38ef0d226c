// Stand-in for the in-house console-application library (RSG.Base.OS): a command-line option that
// a console application registers.
using System;

namespace RSG.Base.OS
{
    /// <summary>
    /// An option given as "-name" on the command line, with or without a value after it.
    /// </summary>
    public class LongOption
    {
        public enum ArgType
        {
            /// <summary>A switch: the option takes no value.</summary>
            None,
            /// <summary>The next argument is the option's value.</summary>
            Required,
        }

        public String Name { get; private set; }
        public ArgType Type { get; private set; }
        public String Description { get; private set; }

        public LongOption(String name, ArgType argType, String description)
        {
            this.Name = name;
            this.Type = argType;
            this.Description = description;
        }
    }
}
