// Stand-in for the in-house console-application library (RSG.Base.OS): the parsed command line.
using System;
using System.Collections.Generic;
using System.Linq;

namespace RSG.Base.OS
{
    /// <summary>
    /// The options found on the command line, with their values, and the arguments that are not
    /// options.
    /// </summary>
    public class CommandOptions
    {
        private readonly Dictionary<String, String> m_options = new Dictionary<String, String>(StringComparer.OrdinalIgnoreCase);
        private readonly List<String> m_trailingArguments = new List<String>();

        /// <summary>
        /// Parses "-name" and "--name" options against the registered ones; an option declared
        /// with ArgType.Required takes the next argument as its value. Throws ArgumentException
        /// for an unknown option or a missing value.
        /// </summary>
        public CommandOptions(IEnumerable<String> args, IEnumerable<LongOption> registered)
        {
            String[] argv = args.ToArray();
            for (int i = 0; i < argv.Length; ++i)
            {
                String arg = argv[i];
                if (arg.Length < 2 || arg[0] != '-')
                {
                    m_trailingArguments.Add(arg);
                    continue;
                }
                String name = arg.TrimStart('-');
                LongOption option = registered.FirstOrDefault(o => String.Equals(o.Name, name, StringComparison.OrdinalIgnoreCase));
                if (option == null)
                {
                    throw new ArgumentException(String.Format("Unknown option {0}", arg));
                }
                String value = null;
                if (option.Type == LongOption.ArgType.Required)
                {
                    if (++i >= argv.Length)
                    {
                        throw new ArgumentException(String.Format("Option {0} needs a value", arg));
                    }
                    value = argv[i];
                }
                m_options[option.Name] = value;
            }
        }

        public bool ContainsOption(String name)
        {
            return m_options.ContainsKey(name);
        }

        /// <summary>
        /// The value given to the option, as a string; null for a switch or an absent option.
        /// </summary>
        public Object this[String name]
        {
            get
            {
                String value;
                return m_options.TryGetValue(name, out value) ? value : null;
            }
        }

        public IEnumerable<String> TrailingArguments
        {
            get { return m_trailingArguments; }
        }
    }
}
