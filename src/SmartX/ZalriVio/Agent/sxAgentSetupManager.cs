using System.Collections;
using System.Configuration.Install;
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
            using (AssemblyInstaller installer = new AssemblyInstaller(typeof(sxAgentSetupManager).Assembly, null))
            {
                IDictionary state = new Hashtable();
                installer.UseNewContext = true;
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
