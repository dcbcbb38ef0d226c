// Stand-in for the in-house logging library (RSG.Base.Logging.Universal): the log interface, with
// the members that the program and the build tasks call.
using System;

namespace RSG.Base.Logging.Universal
{
    /// <summary>
    /// Log that every part of the program writes to; each message is a format string and its
    /// arguments.
    /// </summary>
    public interface IUniversalLog
    {
        bool HasErrors { get; }
        bool HasWarnings { get; }

        void Message(string format, params object[] args);
        void Warning(string format, params object[] args);
        void Error(string format, params object[] args);
        void Debug(string format, params object[] args);
        void ToolError(string format, params object[] args);
        void ToolException(Exception ex, string format, params object[] args);

        void MessageCtx(string context, string format, params object[] args);
        void WarningCtx(string context, string format, params object[] args);
        void ErrorCtx(string context, string format, params object[] args);
        void DebugCtx(string context, string format, params object[] args);
        void ProfileCtx(string context, string format, params object[] args);
        void ToolExceptionCtx(string context, Exception ex, string format, params object[] args);
    }
}
