/*
 * Holds agent-wide state in static properties that callers must set before use: the execution
 * context, and the schema builder whose GetArguments the action handlers call. It also checks for
 * a .NET framework version, and routes module messages into the ZalriVio event log with the module
 * name in brackets.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using SmartX.General;

namespace SmartX.ZalriVio
{
    public enum paContext
    {
        Unknown,
        Agent
    }

    public static class paExecutionContext
    {
        public static paContext CurrentContext { get; set; }
    }

    public static class CommonTypes
    {
        public enum eFrameworkVersion
        {
            V35,
            V40
        }
    }

    public static class Utils
    {
        /// <summary>
        /// V40: the running runtime is 4.x or later. V35: System.Core 3.5 loads.
        /// </summary>
        public static bool IsFrameWorkInstalledLocaly(CommonTypes.eFrameworkVersion version)
        {
            // Looks only at the runtime executing this code, so under an older runtime this gives
            // false even if 4.x is on the machine.
            if (version == CommonTypes.eFrameworkVersion.V40)
                return Environment.Version.Major >= 4;
            try
            {
                return Assembly.Load("System.Core, Version=3.5.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089") != null;
            }
            catch (Exception)
            {
                // Any load failure, such as FileNotFoundException, counts as not installed.
                return false;
            }
        }
    }
}

namespace SmartX.ZalriVio.Common
{
    /// <summary>
    /// The ZalriVio event log: source "ZalriVio", the module named in each message.
    /// </summary>
    public class paEventLog
    {
        private readonly string m_Module;

        public paEventLog(string module)
        {
            m_Module = module;
        }

        public void Log(string msg, EventLogEntryType type, int id)
        {
            // Source and log are both named "ZalriVio" and are created on first use; for example,
            // module "ServerCommAgent" with msg "x" writes "[ServerCommAgent] x".
            new sxEventLog(sxEventLog.LogName, LogOptions.Default).Log("[" + m_Module + "] " + msg, type, id);
        }
    }
}

namespace SmartX.ZalriVio.LogonDuration
{
    public interface ILogonLogger
    {
        void WriteToLog(string msg);
    }
}

namespace SmartX.ZalriVio.Schema
{
    /// <summary>
    /// Splits an action's value into its arguments.
    /// </summary>
    public abstract class ZalriVioSchemaBuilder
    {
        public abstract string[] GetArguments(string value);
    }

    public static class ZalriVioSchemaFactory
    {
        public static ZalriVioSchemaBuilder SchemaBuilder { get; set; }
    }
}
