using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.Reflection;
using SmartX.General;

namespace SmartX.ZalriVio.Agent
{
    /// <summary>
    /// Installs or uninstalls the agent when /install or /uninstall is given.
    /// </summary>
    public class sxAgentSetupManager
    {
        private readonly sxCommandLineArgs m_Args;

        public sxAgentSetupManager(sxCommandLineArgs args)
        {
            m_Args = args;
        }

        public bool IsSetupArgs
        {
            get { return m_Args["install"] != null || m_Args["uninstall"] != null; }
        }

        /// <summary>
        /// Runs the installers of this executable: install and commit, or uninstall.
        /// </summary>
        public void ManageOperations()
        {
            Assembly assembly = typeof(sxAgentSetupManager).Assembly;
            using (AssemblyInstaller installer = new AssemblyInstaller(assembly, null))
            {
                IDictionary state = new Hashtable();
                installer.UseNewContext = true;
                // Mono's AssemblyInstaller does not look for the installers itself.
                foreach (Type type in assembly.GetExportedTypes())
                {
                    if (RunInstallerAttribute.Yes.Equals(Attribute.GetCustomAttribute(type, typeof(RunInstallerAttribute))))
                        installer.Installers.Add((Installer)Activator.CreateInstance(type));
                }
                if (m_Args["uninstall"] != null)
                {
                    installer.Uninstall(state);
                }
                else
                {
                    installer.Install(state);
                    installer.Commit(state);
                }
            }
        }
    }
}

namespace SmartX.ZalriVio.Agent.Schema
{
    /// <summary>
    /// The agent's schema builder: an action's value holds its arguments separated by commas.
    /// </summary>
    public class AgentSchemaBuilder : SmartX.ZalriVio.Schema.ZalriVioSchemaBuilder
    {
        public override string[] GetArguments(string value)
        {
            return value.Split(',');
        }
    }
}
