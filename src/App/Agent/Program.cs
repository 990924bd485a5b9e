/*
 * Starts the agent process and picks one run mode from the command-line switches, tested in a
 * fixed order: setup operations, performance-counter install or uninstall, the PowerShell
 * provider, a single instruction action, and then hosting as a Windows service or as a debug form.
 * Each of the first four branches returns once handled, so later switches on the same command line
 * are ignored. Before any branch, an optional debugger launch runs, the agent execution context is
 * set, and the runtime prerequisites are checked, which can end the process with exit code -3.
 * Provider and action failures are written to the event log and end the process with -1, while
 * other failures in the service and debug modes are logged to the Main event log.
 */
using System;
using System.Windows.Forms;
using System.ServiceProcess;
using System.Security.Principal;
using SmartX.ZalriVio.WCF;
using System.Diagnostics;
using SmartX.ZalriVio.Common;

using SmartX.ZalriVio.Instructions;
using System.IO;

using SmartX.ZalriVio.PShell;
using SmartX.General;

using SmartX.ZalriVio;

using log4net;

using SmartX.Perf.Reporting;

namespace App.Agent
{
    /// <summary>
    /// Accepts a string but keeps nothing from it, so wherever this attribute is applied only its
    /// presence is recorded.
    /// </summary>
    class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(String str)
        {

        }
    }

    static class Program
    {
        
        /// <summary>
        /// One log4net logger for the class, named after Program through reflection during static
        /// initialisation, so its entries can be filtered by type.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);


        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // Runs first so that a debugger can attach before any argument parsing or setup
            // happens; it only triggers when a file named exactly Debug, with no extension, sits
            // next to the executable.
            LaunchDebuggerIfFileExists();

            // The agent context is set before any setup, provider, action or service code runs.
            SmartX.ZalriVio.paExecutionContext.CurrentContext = SmartX.ZalriVio.paContext.Agent;
            log.Debug("Enter");
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            SmartX.General.sxCommandLineArgs oCLArgs = new SmartX.General.sxCommandLineArgs(args);

            // The setup manager is built before the prerequisite check but consulted only after
            // it, so setup operations also need those checks to pass; a failed check ends the
            // process with -3 before ManageOperations can run.
            SmartX.ZalriVio.Agent.sxAgentSetupManager setupMngr = new SmartX.ZalriVio.Agent.sxAgentSetupManager(oCLArgs);
            // Verify prerequestes for ZalriVio to run.
            VerifyPrerequistesToRun();
            if (setupMngr.IsSetupArgs)
            {
                setupMngr.ManageOperations();
                return;
            }

            // A missing switch is treated as null here, and both null and empty skip the
            // performance branch.
            string strPerfOptions = oCLArgs["perfMonOptions"];
            string strPsArgs;
            string strActionArgs;
            #region Performance
            if (!string.IsNullOrEmpty(strPerfOptions))
            {
                try
                {
                    switch (strPerfOptions.ToLower())
                    {
                        case "i":
                            SmartX.Perf.Reporting.PerformanceCountersFactory.Install<SmartX.ZalriVio.WCF.IAgentNetworkUtilizationPerformance>();
                            
                            MessageBox.Show(
                                                    "'Smart-X ZalriVio Agent Networking' was installed successfully", 
                                                    "ZalriVio Agent Performance",
                                                    MessageBoxButtons.OK, 
                                                    MessageBoxIcon.Information);
                            
                            break;
                        case "u":
                            SmartX.Perf.Reporting.PerformanceCountersFactory.UnInstall<SmartX.ZalriVio.WCF.IAgentNetworkUtilizationPerformance>();
                            MessageBox.Show(
                                                    "'Smart-X ZalriVio Agent Networking' was uninstalled successfully",
                                                    "ZalriVio Agent Performance",
                                                    MessageBoxButtons.OK,
                                                    MessageBoxIcon.Information);
                           
                            break;
                        default:
                            break;
                    }
                }
                catch(Exception ex)
                {
                
                    // Install or uninstall errors are only shown in a message box, and the process
                    // still returns normally afterwards.
                    MessageBox.Show(
                                            "Failed to perform the dequested action. " + ex.Message,
                                            "ZalriVio Agent Performance",
                                            MessageBoxButtons.OK,
                                            MessageBoxIcon.Error);
                           
                }
                // Returns whether or not the counter operation succeeded, so perfMonOptions never
                // combines with the later modes.
                return;
            }
            #endregion 
            #region Powershell Provider
            strPsArgs = oCLArgs["PowerShellProv"];
            if (!string.IsNullOrEmpty(strPsArgs))
            {
                try
                {
                    PowerShellFactory.StartPSServiceProvider(strPsArgs);
                }
                catch (Exception ex)
                {
                    string err = SmartX.General.sxDebug.GetRecursiveException(ex);
                    try
                    {
                        new SmartX.General.sxEventLog("ZalriVioPShell", LogOptions.Default).Log(
                            err,
                            EventLogEntryType.Error,
                            5002);
                    }
                    catch (Exception sublogEx)
                    {
                        err = string.Format("An unexpected error occured:{0}{1}.{0}Logging to event log failed:{0}{2}",
                            Environment.NewLine,
                            err,
                            SmartX.General.sxDebug.GetRecursiveException(sublogEx));
                    }

                    
                    // The -1 exit code lets a launching process tell that the provider did not
                    // start; the return below is reached only when StartPSServiceProvider returns
                    // without throwing.
                    Environment.Exit(-1);
                }
                return;
            }
            #endregion
            #region Action
            // Unlike the other switches, this tests only for null, so an action switch with an
            // empty value still enters the branch, and the instruction switch must be supplied
            // alongside it.
            strActionArgs = oCLArgs["action"];
            if (strActionArgs != null)
            {
                try
                {
                    Application.EnableVisualStyles();
                    Application.SetCompatibleTextRenderingDefault(false);

                    // Three checks run in order (id given, id known to the repository, handler
                    // found), and each failure throws into the catch below, which logs the error
                    // and exits with -1.
                    string instructionId = oCLArgs["instruction"];
                    if (string.IsNullOrEmpty(instructionId))
                    {
                        throw new Exception("Improper use of action. instruction id was not specified.");
                    }

                    InstructionFactory instructionsFactory = InstructionFactory.CreateFactory();
                    if (instructionsFactory.QueryAgentInstruction(instructionId) == null)
                    {
                        throw new Exception("Instruction id was not recognized by ZalriVio instructions repository.");
                    }

                    // The agent schema builder is installed globally before the handler is fetched
                    // and started.
                    SmartX.ZalriVio.Schema.ZalriVioSchemaFactory.SchemaBuilder = new SmartX.ZalriVio.Agent.Schema.AgentSchemaBuilder();
                    ActionHandler actionHandler = instructionsFactory.GetActionHandler(instructionId);
                    if (actionHandler == null)
                    {
                        throw new Exception("No action handler was found for instruction id '" + instructionId + "'");
                    }

                    actionHandler.Start(strActionArgs);
                    
                }
                catch (Exception ex)
                {
                    string err = SmartX.General.sxDebug.GetRecursiveException(ex);
                    try
                    {
                        new SmartX.General.sxEventLog("ZalriVioActions", LogOptions.Default).Log(
                            err,
                            EventLogEntryType.Error,
                            5002);
                    }
                    catch (Exception sublogEx)
                    {
                        // If writing to the event log fails, err is rebuilt to hold both the
                        // original error and the logging failure, so the file written next records
                        // both.
                        err = string.Format("An unexpected error occured:{0}{1}.{0}Logging to event log failed:{0}{2}",
                            Environment.NewLine,
                            err,
                            SmartX.General.sxDebug.GetRecursiveException(sublogEx));
                    }


                    // The file name is the action arguments with commas turned into dots, plus
                    // _Error; for example, action a,b gives a file named a.b_Error beside the
                    // executable.
                    LogExceptionToFile(strActionArgs.Replace(",", "."), err);

                    Environment.Exit(-1);
                    
                }
                
                return;
            }
            #endregion 
            // The three hosting switches are tested in the order service, temp, debug, and the
            // first one present wins; with none of them, Main returns without doing anything
            // further.
            try
            {
                if (oCLArgs["service"] != null)
                {
                    // service and temp differ only in the boolean passed to WindowsAgentService;
                    // both pass 40705, the same value Form1 passes as its port.
                    ServiceBase[] Service = new ServiceBase[]{
                        new WindowsAgentService(40705,true)};
                    // ServiceBase.Run blocks until the service stops, so Main ends when the
                    // service does.
                    ServiceBase.Run(Service);
                }
                else if (oCLArgs["temp"] != null)
                {
                    ServiceBase[] Service = new ServiceBase[]{
                    new WindowsAgentService(40705,false)};
                
                    ServiceBase.Run(Service);
                }
                else if (oCLArgs["debug"] != null)
                {
                    // Only in debug mode are unhandled exceptions from any thread written to the
                    // Main event log with id 400; the handler logs them but does not keep the
                    // process from terminating.
                    AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(
                                                                    (o, ux) =>
                                                                    {
                                                                        new SmartX.ZalriVio.Common.paEventLog("Main").Log(Convert.ToString(ux.ExceptionObject), EventLogEntryType.Error, 400);
                                                                    });
                    Application.EnableVisualStyles();
                    Application.SetCompatibleTextRenderingDefault(false);
                    // The form starts the agent itself in its Load handler, so nothing has to be
                    // opened here.
                    GarvoRa.Form1 f = new GarvoRa.Form1();
                    try
                    {
                        // Blocks until the form closes; exceptions thrown out of the message loop
                        // land in the catch below.
                        Application.Run(f);
                        
                    }
                    catch(Exception ex)
                    {
                        // Logging and closing both go through the form's agent and are skipped
                        // when oAgent is null, such as after Stop.
                        if (f.oAgent != null)
                            f.oAgent.Log("An unexpected error occured while running server agent\r\n" + SmartX.General.sxDebug.GetRecursiveException(ex) + "\r\n" + ex.StackTrace, System.Diagnostics.EventLogEntryType.Error, 703);

                        try
                        {
                            // Errors from Close are swallowed so the exception path ends once
                            // logging is done.
                            if (f.oAgent != null)
                                f.oAgent.Close();
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches failures from the service and debug modes; the earlier branches handle
                // their own errors, and the prerequisite check sits outside this try.
                SmartX.ZalriVio.Common.paEventLog log = new SmartX.ZalriVio.Common.paEventLog("Main");
                string strMsg = "An unexpected error occured.\r\n" + SmartX.General.sxDebug.GetRecursiveException(ex) + "\r\n" + ex.StackTrace;
                log.Log(strMsg, System.Diagnostics.EventLogEntryType.Error, 400);
            }
        }
        /// <summary>
        /// Debugger.Launch asks to attach a debugger to the running process; without the marker
        /// file this method does nothing.
        /// </summary>
        static void LaunchDebuggerIfFileExists()
        {
            var path = Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location), "Debug");
            if (File.Exists(path))
                Debugger.Launch();
        }
        static void VerifyPrerequistesToRun()
        {
            // ImageRuntimeVersion gives the runtime the calling assembly was built against:
            // v4.0.30319 starts with v4 and leads to the V40 check, while v2.0.50727 leads to the
            // V35 check.
            string frameworkVer = System.Reflection.Assembly.GetCallingAssembly().ImageRuntimeVersion;
            if (!(!string.IsNullOrEmpty(frameworkVer) &&
                frameworkVer.ToLower().StartsWith("v4")))
            {
                if (!SmartX.ZalriVio.Utils.IsFrameWorkInstalledLocaly(SmartX.ZalriVio.CommonTypes.eFrameworkVersion.V35))
                {
                    SmartX.ZalriVio.Common.paEventLog log = new SmartX.ZalriVio.Common.paEventLog("Main");
                    log.Log("This version of ZalriVio cannot run without framework 3.5 installed.", System.Diagnostics.EventLogEntryType.Error, 403);

                    // Exit code -3 marks a missing framework in both branches and stops the
                    // process before any run mode is chosen.
                    Environment.Exit(-3);
                    return;
                }
            }
            else if (!SmartX.ZalriVio.Utils.IsFrameWorkInstalledLocaly(SmartX.ZalriVio.CommonTypes.eFrameworkVersion.V40))
            {
                SmartX.ZalriVio.Common.paEventLog log = new SmartX.ZalriVio.Common.paEventLog("Main");
                log.Log("This version of ZalriVio cannot run without framework 4.5 installed.", System.Diagnostics.EventLogEntryType.Error, 403);

                Environment.Exit(-3);
            }
        }

        /// <summary>
        /// Writes one error text to a file in the executable's directory; a StreamWriter opened on
        /// a path overwrites any existing file, so a later failure of the same action replaces the
        /// earlier text.
        /// </summary>
        private static void LogExceptionToFile(string strActionType, string strErr)
        {
            // Any I/O error is swallowed so that a failed write cannot stop the Environment.Exit
            // that follows this call.
            try
            {
                using (StreamWriter fileWriter = new StreamWriter(Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location), strActionType + "_Error")))
                {
                    fileWriter.WriteLine(strErr);
                    fileWriter.Flush();
                    fileWriter.Close();
                }
            }
            catch
            { 
            }
        }
    }
}
