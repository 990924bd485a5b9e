/*
 * Runs a server communication agent as a Windows service. OnStart builds the agent on the
 * configured port, subscribes to its emergency-shutdown event, registers its channel manager with
 * the hypervisor and client directories, then opens it asynchronously. OnStop and OnShutdown
 * notify the agent it is going down, each with its own code. An emergency shutdown prunes old
 * dumps in TEMP, may write a full process dump, then stops the service. Failures on each path are
 * written to the event log instead of being thrown.
 */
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
		/// <summary>
		/// Only the parameterized constructors set this; the parameterless one leaves port 0 and
		/// isService false.
		/// </summary>
		private int port;

		private paServerCommAgent serverAgent;

		private paEventLog eventLog;

		private bool isService;

		private IContainer components;

		public WindowsAgentService()
		{
			InitializeComponent();

			eventLog = new paEventLog("WindowsService");
		}

		/// <summary>
		/// isService defaults to true here.
		/// </summary>
		public WindowsAgentService(int port)
			: this()
		{
			this.port = port;
			isService = true;
		}

		public WindowsAgentService(int port, bool isService)
			: this()
		{
			this.port = port;
			this.isService = isService;
		}

		protected override void OnShutdown()
		{
			try
			{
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
				// Assigned only here, so the stop paths null-check it in case this constructor
				// throws or OnStart never ran.
				serverAgent = new paServerCommAgent(port, isService);
				serverAgent.EmergencyShutdown += OnEmergencyShutdown;
				HypervisorFactory.Instance.ApplyDirectory(serverAgent.ChannelManager);
				SecuredClientDirectory.Instance.ApplyDirectory(serverAgent.ChannelManager);
				serverAgent.OpenAsync();
			}
			catch (Exception ex)
			{
				eventLog.Log("Error opening ZalriVio server agent through windows service.\r\n" + sxDebug.GetRecursiveException(ex), EventLogEntryType.Error, 704);
			}
		}

		private void OnEmergencyShutdown(object sender, EventArgs e)
		{
			try
			{
				string tempPath = Environment.GetEnvironmentVariable("TEMP");
				string filePrefix = "GarvoRa_EmergencyShutdown";
				var files = new DirectoryInfo(tempPath).GetFiles(string.Format("{0}*", filePrefix));
				// Oldest first, so the deletions below remove the oldest dumps.
				var sortedFiles = files.OrderBy(file => file.CreationTime).ToList();
				var count = sortedFiles.Count();

				int maxFiles = 5;

				// Keeps at most four older dumps so the new one makes five; with 7 files, 7 - 5 +
				// 1 = 3 oldest are deleted, leaving 4.
				if (count > maxFiles - 1)
				{
					for (int i = 0; i < count - maxFiles + 1; i++)
					{
						File.Delete(sortedFiles[i].FullName);
					}
				}

				DriveInfo drive = new DriveInfo(System.IO.Path.GetPathRoot(tempPath));
				// A dump is written only when more than 10% of the TEMP drive is free.
				if ((decimal)drive.AvailableFreeSpace / (decimal)drive.TotalSize > 0.1m)
				{
					// The name starts with the same prefix the cleanup searches for, so later
					// emergencies count this dump.
					DumpHelper.WriteFullDumpForThisProcess(tempPath + "\\" + filePrefix + DateTime.Now.ToString("dd_MM_yy_HH_mm_ss") + ".dmp");
				}
				// Stop runs OnStop, which notifies and closes the agent.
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
					serverAgent.NotifyOnAgentGoingDown(503);

					serverAgent.Close();
				}

				// Runs even when no agent was created.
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
