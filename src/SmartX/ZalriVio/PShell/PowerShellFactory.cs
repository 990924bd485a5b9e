using System;
using System.Diagnostics;
using System.IO;
using System.Management.Automation;

namespace SmartX.ZalriVio.PShell
{
    /// <summary>
    /// The PowerShell provider process, whose id is kept in PSProvider.pid beside the executable
    /// while it runs.
    /// </summary>
    public static class PowerShellFactory
    {
        private static string PidFile
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PSProvider.pid"); }
        }

        public static void StartPSServiceProvider(string scriptPath)
        {
            File.WriteAllText(PidFile, Process.GetCurrentProcess().Id.ToString());
            try
            {
                string script = File.ReadAllText(scriptPath);
                using (PowerShell shell = PowerShell.Create())
                {
                    foreach (PSObject output in shell.AddScript(script).Invoke())
                        Console.WriteLine(output);
                }
            }
            finally
            {
                File.Delete(PidFile);
            }
        }

        /// <summary>
        /// Kills the provider whose id the file holds, if it still runs.
        /// </summary>
        public static void ExitProcessIfExist()
        {
            if (!File.Exists(PidFile))
                return;
            try
            {
                Process.GetProcessById(int.Parse(File.ReadAllText(PidFile))).Kill();
            }
            catch (ArgumentException)
            {
                // No process has that id any more.
            }
            File.Delete(PidFile);
        }
    }
}
