// Stand-in for the in-house console-application library (RSG.Editor.Controls): the base class of a
// console program. It parses the process's own command line, provides the log and runs the
// program's ConsoleMain.
using System;
using System.Collections.Generic;
using System.Linq;
using RSG.Base.Logging.Universal;
using RSG.Base.OS;

namespace RSG.Editor.Controls
{
    public abstract class RsConsoleApplication
    {
        private static readonly String OPTION_VERBOSE = "verbose";

        private readonly List<LongOption> m_options = new List<LongOption>();
        private readonly ConsoleLog m_log = new ConsoleLog();

        protected RsConsoleApplication()
        {
            RegisterCommandlineArg(new LongOption(OPTION_VERBOSE, LongOption.ArgType.None, "Output more console output."));
        }

        /// <summary>
        /// The program's log; debug lines show only with -verbose.
        /// </summary>
        public IUniversalLog Log
        {
            get { return m_log; }
        }

        public CommandOptions CommandOptions { get; private set; }

        public void RegisterCommandlineArg(LongOption option)
        {
            m_options.Add(option);
        }

        /// <summary>
        /// Parses the process's command line, runs ConsoleMain and returns its exit code; a
        /// command line that cannot be parsed gives exit code 1.
        /// </summary>
        public int Run()
        {
            try
            {
                this.CommandOptions = new CommandOptions(Environment.GetCommandLineArgs().Skip(1), m_options);
            }
            catch (ArgumentException ex)
            {
                m_log.Error(ex.Message);
                foreach (LongOption option in m_options)
                {
                    Console.Error.WriteLine("  -{0}{1}  {2}", option.Name, option.Type == LongOption.ArgType.Required ? " <value>" : "", option.Description);
                }
                return 1;
            }
            m_log.Verbose = this.CommandOptions.ContainsOption(OPTION_VERBOSE);
            return ConsoleMain();
        }

        protected abstract int ConsoleMain();
    }
}
