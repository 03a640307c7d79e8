// Stand-in for the LogHelper library (a static logger), which no registry serves: it logs through NLog.
using System;
using NLog;

namespace LogHelper
{
    public static class LogHelper
    {
        public enum Severity
        {
            Trace
        }

        /// <summary>
        /// Logs the message on the NLog logger named after the source type, at the severity's level.
        /// </summary>
        public static void Log(string i_Message, Type i_Source, Severity i_Severity)
        {
            LogManager.GetLogger(i_Source.FullName).Log(LogLevel.FromOrdinal((int)i_Severity), i_Message);
        }
    }
}
