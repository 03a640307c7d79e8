// Stand-in for Cannoli's log levels (the Cannoli UI framework, which no registry serves).
namespace Cannoli.v5_0.Logging
{
    /// <summary>
    /// Log levels in NLog's order, so a level's number is NLog's ordinal.
    /// </summary>
    public enum LogLevel
    {
        Trace,
        Debug,
        Info,
        Warn,
        Error,
        Fatal,
        Off
    }

    public static class LogLevelAdapter
    {
        public static NLog.LogLevel Adapt(LogLevel i_Level) => NLog.LogLevel.FromOrdinal((int)i_Level);
    }
}
