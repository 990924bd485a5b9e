using System;
using System.Linq;
using System.ServiceProcess;
using System.ComponentModel;
using SmartX.ZalriVio.WCF;
using SmartX.ZalriVio.Hypervisors;
using SmartX.ZalriVio.Communication;
using System.Diagnostics;
using System.IO;
using SmartX.Core.SmartX.API;
using SmartX.ZalriVio.PShell;
using SmartX.General;
using SmartX.ZalriVio.Common;

namespace App.Agent
{
	internal class WindowsAgentService : ServiceBase
	{
		private int agentSetting;

		private paServerCommAgent serverAgent;

		private paEventLog eventLog;

		private bool agentFlag;

		private IContainer components;

		public WindowsAgentService()
		{
			InitializeComponent();

			eventLog = new paEventLog("WindowsService");
		}

		/// <summary>
		/// The flag defaults to true here.
		/// </summary>
		public WindowsAgentService(int setting)
			: this()
		{
			agentSetting = setting;
			agentFlag = true;
		}

		public WindowsAgentService(int setting, bool flag)
			: this()
		{
			agentSetting = setting;
			agentFlag = flag;
		}

		protected override void OnShutdown()
		{
			try
			{
				// serverAgent stays null if the constructor in OnStart threw.
				if (serverAgent != null)
				{
					serverAgent.NotifyOnAgentGoingDown(517);
				}
			}
			catch (Exception ex)
			{
				eventLog.Log("Error closing ZalriVio server agent through windows service.\r\n" + sxDebug.GetRecursiveException(ex), EventLogEntryType.Error, 705);
			}
			base.OnShutdown();
		}

		protected override void OnStart(string[] args)
		{
			try
			{
				serverAgent = new paServerCommAgent(agentSetting, agentFlag);
				serverAgent.EmergencyShutdown += OnEmergencyShutdown;
				HypervisorFactory.Instance.ApplyDirectory(serverAgent.ChannelManager);
				SecuredClientDirectory.Instance.ApplyDirectory(serverAgent.ChannelManager);
				serverAgent.OpenAsync();
			}
			catch (Exception ex)
			{
				// The error is only logged, so the service still counts as started.
				eventLog.Log("Error opening ZalriVio server agent through windows service.\r\n" + sxDebug.GetRecursiveException(ex), EventLogEntryType.Error, 704);
			}
		}

		private void OnEmergencyShutdown(object sender, EventArgs e)
		{
			try
			{
				string tempPath = Environment.GetEnvironmentVariable("TEMP");
				string filePrefix = "GarvoRa_EmergencyShutdown";
				var files = new DirectoryInfo(tempPath).GetFiles(string.Format("{0}*", (object)filePrefix));
				var sortedFiles = files.OrderBy(file => file.CreationTime).ToList();
				var count = sortedFiles.Count();

				int maxFiles = 5;

				// Keep at most four older dumps so the new one makes five. With 7 files, 7 - 5 + 1
				// = 3 of the oldest are deleted.
				if (count > maxFiles - 1)
				{
					for (int i = 0; i < count - maxFiles + 1; i++)
					{
						File.Delete(sortedFiles[i].FullName);
					}
				}

				var drives = DriveInfo.GetDrives();

				DriveInfo drive = new DriveInfo(System.IO.Path.GetPathRoot(tempPath));
				// Decimal(1, 0, 0, false, 1) is 0.1, so a dump is written only when more than 10%
				// of the TEMP drive is free.
				if ((decimal)drive.AvailableFreeSpace / (decimal)drive.TotalSize > new Decimal(1, 0, 0, false, 1))
				{
					DumpHelper.WriteFullDumpForThisProcess(tempPath + "\\" + filePrefix + DateTime.Now.ToString("dd_MM_yy_HH_mm_ss") + ".dmp");
				}
				// Stop runs whether or not a dump was written. An exception earlier in this block
				// skips it and is only logged.
				Stop();
			}
			catch (Exception ex)
			{
				eventLog.Log("Error while stopping the agent due to fatal error.\r\n" + sxDebug.GetRecursiveException(ex), EventLogEntryType.Error, 815);
			}
		}

		protected override void OnStop()
		{
			try
			{
				if (serverAgent != null)
				{
					// The notice is sent before Close.
					serverAgent.NotifyOnAgentGoingDown(503);

					serverAgent.Close();
				}

				// This runs even when no agent was created.
				PowerShellFactory.ExitProcessIfExist();
			}
			catch (Exception ex)
			{
				eventLog.Log("Error closing ZalriVio server agent through windows service.\r\n" + sxDebug.GetRecursiveException(ex), EventLogEntryType.Error, 705);
			}
		}

		protected override void OnSessionChange(SessionChangeDescription changeDescription)
		{
			base.OnSessionChange(changeDescription);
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

		private void InitializeComponent()
		{
			components = new Container();
			base.ServiceName = "ZalriVio Agent";
		}
	}
}
