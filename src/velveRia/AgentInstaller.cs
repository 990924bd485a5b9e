/*
 * Describes how installer tools such as InstallUtil register the Windows service;
 * RunInstaller(true) lets them find this class. InitializeComponent adds a ServiceProcessInstaller
 * and a ServiceInstaller to Installers, the process installer first, and gives the service the
 * same display name and service name. Username and password stay null because the LocalService
 * account type needs no credentials.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;

namespace velveRia
{
    [System.ComponentModel.RunInstaller(true)]
    public class AgentInstaller : System.Configuration.Install.Installer
    {
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Installs the service under the name "velveRia". The process installer is set to the
        /// LocalService account.
        /// </summary>
        public AgentInstaller()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.serviceInstaller1 = new System.ServiceProcess.ServiceInstaller();
            this.serviceProcessInstaller1 = new System.ServiceProcess.ServiceProcessInstaller();
            // 
            // serviceInstaller1
            // 
            this.serviceInstaller1.DisplayName = "velveRia";
            this.serviceInstaller1.ServiceName = "velveRia";
            // 
            // serviceProcessInstaller1
            // 
            this.serviceProcessInstaller1.Account = System.ServiceProcess.ServiceAccount.LocalService;
            this.serviceProcessInstaller1.Password = null;
            this.serviceProcessInstaller1.Username = null;
            // 
            // AgentInstaller
            // 
            this.Installers.AddRange(new System.Configuration.Install.Installer[] {
            this.serviceProcessInstaller1,
            this.serviceInstaller1});
        }

        #endregion

        private System.ServiceProcess.ServiceInstaller serviceInstaller1;
        private System.ServiceProcess.ServiceProcessInstaller serviceProcessInstaller1;
    }
}
