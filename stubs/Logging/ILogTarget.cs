// Stand-in for the in-house logging library (RSG.Base.Logging): a destination of log lines. The
// program names it only as a parameter type.
namespace RSG.Base.Logging
{
    public interface ILogTarget
    {
    }
}
