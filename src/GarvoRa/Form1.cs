/*
 * Hosts the server communication agent inside a window for interactive testing and shows its debug
 * output in a read-only text box. Loading the form starts an agent on 40705, Start stops any
 * current agent before starting a new one, and Stop and closing detach the shared directories and
 * close it. The commAgent field is the shared state: null means no agent is held, and both stop
 * paths set it back to null after a successful Close. Messages from the agent's DebugInfo event,
 * from the error paths and from WriteToLog all reach the text box through DebugMessage.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Windows.Forms;

using SmartX.ZalriVio.WCF;
using SmartX.ZalriVio.Common;

using log4net;
namespace GarvoRa
{
    public partial class Form1 : Form, SmartX.ZalriVio.LogonDuration.ILogonLogger
    {
        #region Variables
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Communication Agent.
        /// </summary>
        private SmartX.ZalriVio.WCF.paServerCommAgent commAgent;
        #endregion
        #region Ctor/Init/Term
        public Form1()
        {
            InitializeComponent();
            this.Visible = false;
            // Records the thread that builds the form, which in debug mode is Main's STA thread,
            // as sxGeneralHelper.MainSTAThread before Load starts the agent.
            SmartX.General.sxGeneralHelper.MainSTAThread = System.Threading.Thread.CurrentThread;
        }
        #endregion
        #region Properties
        /// <summary>
        /// Lets Program log to and close the agent if the message loop throws; it is null when no
        /// agent is held.
        /// </summary>
        public paServerCommAgent oAgent
        {
            get
            {
                return commAgent;
            }
        }
        #endregion
        #region Methods
        /// <summary>
        /// The client directory and hypervisor factory receive the channel manager before Open is
        /// called. Stop and OnClosing detach them again before Close.
        /// </summary>
        public bool StartAgent(int Port)
        {
            // commAgent is set before Init and Open, so if either throws, the field still holds
            // this agent, and a later Stop, closing, or Program's error path will close it.
            commAgent = new paServerCommAgent();
            // Subscribed before Init so that messages raised during Init and Open already reach
            // the text box.
            commAgent.DebugInfo += new EventHandler<DebugEventArgs>(commAgent_DebugInfo);
            commAgent.Init(Port);
            SmartX.ZalriVio.Communication.SecuredClientDirectory.Instance.ApplyDirectory(commAgent.ChannelManager);
            SmartX.ZalriVio.Hypervisors.HypervisorFactory.Instance.ApplyDirectory(commAgent.ChannelManager);
            commAgent.Open();
            // Always returns true; failures arrive as exceptions, which the callers catch and
            // show.
            return true;
        }

        void commAgent_DebugInfo(object sender, DebugEventArgs e)
        {
            DebugMessage(e.Message);
        }

        private void DebugMessage(string msg)
        {
            // When QueueSafeInvoke returns true, the call counts as handled and this pass leaves
            // the text box alone; otherwise the line is appended here.
            if (SmartX.General.sxGeneralHelper.QueueSafeInvoke(this, new object[] { msg }))
                return;

            // Each entry is the short local time, the message and a newline, for example [14:05] -
            // Listening.
            textBox1.Text = textBox1.Text + string.Format("[{0}] - {1}{2}", DateTime.Now.ToShortTimeString(), msg, Environment.NewLine);
        }
        #endregion
        #region Event Handlers
        private void btnStart_Click(object sender, EventArgs e)
        {
            try
            {
                // Runs the stop path first so that a running agent is detached and closed before
                // StartAgent replaces commAgent.
                btnStop_Click(sender, e);
                StartAgent(40705);
            }
            catch (Exception ex)
            {
                DebugMessage("An error occured while starting zalrivio agent.\r\n" + SmartX.General.sxEventLog.GetExceptionDescription(ex, true));
            }
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                // Uses the same detach-then-close order as Stop; any error is shown in the text
                // box, and base.OnClosing still runs afterwards.
                if (commAgent != null)
                {
                    // Cleanup Client Directory.
                    SmartX.ZalriVio.Communication.SecuredClientDirectory.Instance.ApplyDirectory(null);
                    SmartX.ZalriVio.Hypervisors.HypervisorFactory.Instance.ApplyDirectory(null);
                    
                    commAgent.Close();
                    // Clearing the field makes a later Stop, or closing after Stop, do nothing.
                    commAgent = null;
                }
            }
            catch (Exception ex)
            {
                DebugMessage("An error occured while closing zalrivio agent.\r\n" + SmartX.General.sxEventLog.GetExceptionDescription(ex, true));
            }

            base.OnClosing(e);
        }
       
        private void btnStop_Click(object sender, EventArgs e)
        {
            try
            {
                if (commAgent != null)
                {
                    SmartX.ZalriVio.Communication.SecuredClientDirectory.Instance.ApplyDirectory(null);
                    SmartX.ZalriVio.Hypervisors.HypervisorFactory.Instance.ApplyDirectory(null);

                    commAgent.Close();
                    // Clearing the field makes a repeated Stop, or a close after Stop, do nothing.
                    commAgent = null;
                }
            }
            catch (Exception ex)
            {
                DebugMessage("An error occured while closing zalrivio agent.\r\n" + SmartX.General.sxEventLog.GetExceptionDescription(ex, true));
            }

        }

        private void btnClear_Click(object sender, EventArgs e)
        {
            textBox1.Text = string.Empty;
        }

        private void Form1_Load(object sender, EventArgs e)
        {
            try
            {
                StartAgent(40705);
            }
            catch (Exception ex)
            {
                DebugMessage("An error occured while starting zalrivio agent.\r\n" + SmartX.General.sxEventLog.GetExceptionDescription(ex, true));
            }
        }

        private void btnReportEvents_Click(object sender, EventArgs e)
        {
            log.Error("Logging Test");
            try
            {
                // Reporting needs a held agent; without one, the button only writes the log4net
                // test entry.
                if (commAgent != null)
                    commAgent.ReportEvents("System", null,400);
            }
            catch (Exception ex)
            {
                DebugMessage("An error occured while reporting events.\r\n" + SmartX.General.sxEventLog.GetExceptionDescription(ex, true));
            }
        }
        #endregion
        /// <summary>
        /// Routes ILogonLogger messages into the same timestamped text box output as the agent's
        /// own debug messages.
        /// </summary>
        public void WriteToLog(string msg)
        {
            DebugMessage(msg);
        }
    }
}
