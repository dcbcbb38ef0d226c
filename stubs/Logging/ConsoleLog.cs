// Stand-in for the in-house logging library (RSG.Base.Logging.Universal): the console log that
// RsConsoleApplication hands the program.
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace RSG.Base.Logging.Universal
{
    /// <summary>
    /// Writes messages and debug lines to standard output, warnings and errors to standard error,
    /// and remembers whether any warning or error was logged. Safe to use from several threads.
    /// A deep copy made with BinaryFormatter resolves back to the same log, so messages logged
    /// through a copied project still count.
    /// </summary>
    [Serializable]
    public sealed class ConsoleLog : IUniversalLog, ISerializable
    {
        private static readonly object s_lock = new object();
        private static readonly List<ConsoleLog> s_logs = new List<ConsoleLog>();

        private readonly int m_id;
        private bool m_hasErrors;
        private bool m_hasWarnings;

        /// <summary>
        /// Debug lines are written only when this is set.
        /// </summary>
        public bool Verbose { get; set; }

        public ConsoleLog()
        {
            lock (s_lock)
            {
                m_id = s_logs.Count;
                s_logs.Add(this);
            }
        }

        public bool HasErrors { get { lock (s_lock) { return m_hasErrors; } } }
        public bool HasWarnings { get { lock (s_lock) { return m_hasWarnings; } } }

        public void Message(string format, params object[] args) { Write(null, null, format, args); }
        public void Warning(string format, params object[] args) { WarningCtx(null, format, args); }
        public void Error(string format, params object[] args) { ErrorCtx(null, format, args); }
        public void Debug(string format, params object[] args) { DebugCtx(null, format, args); }
        public void ToolError(string format, params object[] args) { ErrorCtx(null, format, args); }
        public void ToolException(Exception ex, string format, params object[] args) { ToolExceptionCtx(null, ex, format, args); }

        public void MessageCtx(string context, string format, params object[] args) { Write(context, null, format, args); }
        public void ProfileCtx(string context, string format, params object[] args) { Write(context, "Profile", format, args); }

        public void WarningCtx(string context, string format, params object[] args)
        {
            lock (s_lock)
            {
                m_hasWarnings = true;
            }
            Write(context, "Warning", format, args);
        }

        public void ErrorCtx(string context, string format, params object[] args)
        {
            lock (s_lock)
            {
                m_hasErrors = true;
            }
            Write(context, "Error", format, args);
        }

        public void DebugCtx(string context, string format, params object[] args)
        {
            if (Verbose)
            {
                Write(context, "Debug", format, args);
            }
        }

        public void ToolExceptionCtx(string context, Exception ex, string format, params object[] args)
        {
            ErrorCtx(context, "{0}: {1}", Format(format, args), ex.Message);
        }

        private static string Format(string format, object[] args)
        {
            return (args == null || args.Length == 0) ? format : String.Format(format, args);
        }

        private static void Write(string context, string level, string format, params object[] args)
        {
            string text = String.Format(format ?? String.Empty, args ?? new object[0]);
            string prefix = (context == null ? "" : "[" + context + "] ") + (level == null ? "" : level + ": ");
            lock (s_lock)
            {
                if (level == "Warning" || level == "Error")
                {
                    Console.Error.WriteLine(prefix + text);
                }
                else
                {
                    Console.Out.WriteLine(prefix + text);
                }
            }
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.SetType(typeof(Reference));
            info.AddValue("id", m_id);
        }

        /// <summary>
        /// What a serialised log is read back as: the live log of the same id.
        /// </summary>
        [Serializable]
        private sealed class Reference : IObjectReference, ISerializable
        {
            private readonly int m_id;

            private Reference(SerializationInfo info, StreamingContext context)
            {
                m_id = info.GetInt32("id");
            }

            public object GetRealObject(StreamingContext context)
            {
                lock (s_lock)
                {
                    return s_logs[m_id];
                }
            }

            public void GetObjectData(SerializationInfo info, StreamingContext context)
            {
                throw new NotSupportedException();
            }
        }
    }
}
