/*
 * Links the agent to the ZalriVio server over net.tcp and makes its calls through the proxy that
 * ChannelManager holds. Init, or the two-argument constructor, must run first to set the port and
 * create the channel manager. Open then reads the host from app settings, opens the channel and
 * announces this machine. The calls after that go through the opened Server. OpenAsync runs Open
 * on a background thread and turns a failure into an event log entry and the EmergencyShutdown
 * event. Progress messages go out through DebugInfo.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using SmartX.General;
using SmartX.ZalriVio.Common;

namespace SmartX.ZalriVio.WCF
{
    public class DebugEventArgs : EventArgs
    {
        public DebugEventArgs(string message)
        {
            Message = message;
        }

        public string Message { get; private set; }
    }

    /// <summary>
    /// The agent's link to the ZalriVio server, whose host name is the setting "ZalriVioServerHost".
    /// </summary>
    public class paServerCommAgent
    {
        #region Variables
        private int m_Port;
        private bool m_IsService;
        private readonly paEventLog m_EventLog = new paEventLog("ServerCommAgent");
        #endregion
        #region Ctor/Init
        /// <summary>
        /// Leaves ChannelManager null, so Init must be called before Open, Close or any report.
        /// </summary>
        public paServerCommAgent()
        {
        }

        public paServerCommAgent(int port, bool isService)
        {
            m_IsService = isService;
            Init(port);
        }

        public void Init(int port)
        {
            m_Port = port;
            ChannelManager = new paChannelManager();
        }
        #endregion
        #region Properties
        public paChannelManager ChannelManager { get; private set; }

        public event EventHandler<DebugEventArgs> DebugInfo;

        /// <summary>
        /// Raised when OpenAsync fails to reach the server.
        /// </summary>
        public event EventHandler EmergencyShutdown;
        #endregion
        #region Methods
        public void Open()
        {
            string host = ConfigurationManager.AppSettings["ZalriVioServerHost"];
            OnDebug("Connecting to ZalriVio server on " + host + ":" + m_Port);
            ChannelManager.Open(host, m_Port);
            ChannelManager.Server.AnnounceAgent(Environment.MachineName, m_IsService);
            OnDebug("Agent announced to " + ChannelManager.Address);
        }

        public void OpenAsync()
        {
            // As a background thread it does not keep the process alive at exit, and the catch
            // matters because an unhandled exception on this thread would end the process.
            new Thread(() =>
            {
                try
                {
                    Open();
                }
                catch (Exception ex)
                {
                    Log("Failed to connect to ZalriVio server.\r\n" + sxDebug.GetRecursiveException(ex), EventLogEntryType.Error, 701);
                    // Handlers of this event run on this worker thread, not on the thread that
                    // called OpenAsync.
                    if (EmergencyShutdown != null)
                        EmergencyShutdown(this, EventArgs.Empty);
                }
            }) { IsBackground = true }.Start();
        }

        public void Close()
        {
            OnDebug("Closing the link to ZalriVio server");
            ChannelManager.Close();
            OnDebug("Link closed");
        }

        public void NotifyOnAgentGoingDown(int reasonId)
        {
            OnDebug("Notifying ZalriVio server that the agent goes down: " + reasonId);
            // Server is null before Open and after Close, so this call then throws
            // NullReferenceException.
            ChannelManager.Server.NotifyAgentGoingDown(Environment.MachineName, reasonId);
        }

        /// <summary>
        /// Sends the newest maxEntries entries of the log, of the given source or of any when it
        /// is null.
        /// </summary>
        public void ReportEvents(string logName, string source, int maxEntries)
        {
            using (EventLog eventLog = new EventLog(logName))
            {
                // Entries come oldest first, so Reverse then Take keeps the newest maxEntries. For
                // example, A1, A2, A3 of one source with maxEntries 2 gives A3, A2. The source
                // filter runs before Take, so entries of other sources never use up the count.
                string[] entries = eventLog.Entries.Cast<EventLogEntry>()
                    .Where(entry => source == null || entry.Source == source)
                    .Reverse()
                    .Take(maxEntries)
                    .Select(entry => string.Format("{0} {1} {2} {3}: {4}", entry.TimeGenerated, entry.EntryType, entry.Source, entry.InstanceId, entry.Message))
                    .ToArray();
                OnDebug("Reporting " + entries.Length + " entries of the '" + logName + "' event log");
                ChannelManager.Server.ReportEvents(Environment.MachineName, logName, entries);
            }
        }

        public void Log(string msg, EventLogEntryType type, int id)
        {
            m_EventLog.Log(msg, type, id);
        }

        private void OnDebug(string msg)
        {
            if (DebugInfo != null)
                DebugInfo(this, new DebugEventArgs(msg));
        }
        #endregion
    }
}
