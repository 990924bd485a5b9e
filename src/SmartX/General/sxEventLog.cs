using System;
using System.Diagnostics;

namespace SmartX.General
{
    public enum LogOptions
    {
        Default
    }

    /// <summary>
    /// Writes entries of one source to the event log, creating the source in the "ZalriVio" log
    /// when it is missing.
    /// </summary>
    public class sxEventLog
    {
        public const string LogName = "ZalriVio";

        private readonly string m_Source;

        public sxEventLog(string source, LogOptions options)
        {
            m_Source = source;
        }

        public void Log(string msg, EventLogEntryType type, int id)
        {
            if (!EventLog.SourceExists(m_Source))
                EventLog.CreateEventSource(m_Source, LogName);
            EventLog.WriteEntry(m_Source, msg, type, id);
        }

        public static string GetExceptionDescription(Exception ex, bool withStack)
        {
            string desc = sxDebug.GetRecursiveException(ex);
            return withStack ? desc + Environment.NewLine + ex.StackTrace : desc;
        }
    }
}
