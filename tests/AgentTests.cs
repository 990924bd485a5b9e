/*
 * Finds the tests by reflection: every static non-public method whose name starts with "Test". It
 * invokes each one, counts those that throw as failed, and returns 1 when any fails. Server tests
 * start the server program as a child process and match its printed lines, which are collected
 * asynchronously into ServerLines. Command-line cases run the agent executable as a child. The
 * other tests call the library classes directly. Only one server runs at a time: StartServer kills
 * the previous one and clears its lines.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using SmartX.General;
using SmartX.Perf.Reporting;
using SmartX.ZalriVio.Agent;
using SmartX.ZalriVio.Instructions;
using SmartX.ZalriVio.WCF;

/// <summary>
/// Runs each test method in turn under Mono and Xvfb, with MONO_EVENTLOG_TYPE set, and ends with
/// "N passed, N failed".
/// </summary>
static class AgentTests
{
    /// <summary>
    /// Child processes start with this as working directory, so the executables named relative to
    /// it are found.
    /// </summary>
    static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
    /// <summary>
    /// Filled by the output-reading thread and read by the tests, so ServerSaw and the output
    /// handler lock it.
    /// </summary>
    static readonly List<string> ServerLines = new List<string>();
    static Process Server;

    /// <summary>
    /// Single-threaded apartment, because the tests create forms, message boxes and Windows Forms
    /// timers on this thread.
    /// </summary>
    [STAThread]
    static int Main()
    {
        int passed = 0, failed = 0;
        // GetMethods returns methods in no guaranteed order, so no test may depend on another
        // having run first.
        foreach (MethodInfo test in typeof(AgentTests).GetMethods(BindingFlags.NonPublic | BindingFlags.Static).Where(m => m.Name.StartsWith("Test")))
        {
            try
            {
                test.Invoke(null, null);
                passed++;
                Console.WriteLine("PASS " + test.Name);
            }
            catch (TargetInvocationException ex)
            {
                // A failing Check or any other exception in a test arrives wrapped, so
                // InnerException carries the real reason.
                failed++;
                Console.WriteLine("FAIL " + test.Name + ": " + ex.InnerException);
            }
        }
        // Kills a server that a failed test left running, so it does not outlive the run.
        StopServer();
        Console.WriteLine("{0} passed, {1} failed", passed, failed);
        return failed == 0 ? 0 : 1;
    }

    #region Helpers
    static void Check(bool condition, string what)
    {
        if (!condition)
            throw new Exception("expected " + what);
    }

    static void WaitFor(Func<bool> condition, string what)
    {
        // Polls up to 200 times at 50 ms, about 10 seconds, pumping window messages each round so
        // forms, timers and BeginInvoke callbacks on this thread keep running.
        for (int i = 0; i < 200 && !condition(); i++)
        {
            Application.DoEvents();
            Thread.Sleep(50);
        }
        // One last evaluation, so a condition that became true after the final sleep still passes.
        Check(condition(), what);
    }

    static bool ServerSaw(string text)
    {
        lock (ServerLines)
            return ServerLines.Any(line => line.Contains(text));
    }

    static Process Start(string file, string args)
    {
        // UseShellExecute must be false for standard output to be redirected.
        ProcessStartInfo info = new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardOutput = true, WorkingDirectory = Bin };
        return Process.Start(info);
    }

    static void StartServer()
    {
        StopServer();
        lock (ServerLines)
            ServerLines.Clear();
        Server = Start("mono", "ZalriVioServer.exe");
        // Data is null once the stream closes; storing "" keeps line.Contains in ServerSaw from
        // failing.
        Server.OutputDataReceived += (o, e) => { lock (ServerLines) ServerLines.Add(e.Data ?? ""); };
        // Reading starts only after the handler is attached, so no early line is lost.
        Server.BeginOutputReadLine();
        // Waits for the startup line, so nothing connects before the endpoint is open.
        WaitFor(() => ServerSaw("listening"), "the server stand-in to listen");
    }

    static void StopServer()
    {
        if (Server != null && !Server.HasExited)
            Server.Kill();
        Server = null;
    }

    /// <summary>
    /// Runs App.Agent.exe with args; returns its exit code and what it printed.
    /// </summary>
    static int RunAgent(string args, out string output)
    {
        using (Process agent = Start("mono", "App.Agent.exe " + args))
        {
            // Output is read to the end before waiting, since waiting first could block once the
            // child fills the pipe.
            output = agent.StandardOutput.ReadToEnd();
            agent.WaitForExit();
            return agent.ExitCode;
        }
    }

    static EventLogEntry LastEntry(string logName)
    {
        // The entry with the highest index is taken as the newest.
        using (EventLog log = new EventLog(logName))
            return log.Entries.Cast<EventLogEntry>().Last();
    }
    #endregion

    #region Tester window and agent link
    static void TestTesterWindow()
    {
        // Registered in the System log, so ReportEvents on System should carry this entry.
        if (!EventLog.SourceExists("AgentTests"))
            EventLog.CreateEventSource("AgentTests", "System");
        EventLog.WriteEntry("AgentTests", "entry for the tester", EventLogEntryType.Information, 7);
        StartServer();
        using (GarvoRa.Form1 form = new GarvoRa.Form1())
        {
            Control text = form.Controls.Find("textBox1", true)[0];
            Func<string, Button> button = name => (Button)form.Controls.Find(name, true)[0];

            form.Show();
            // The form is expected to announce itself as soon as it is shown, with
            // isService=False.
            WaitFor(() => ServerSaw("announce " + Environment.MachineName + " isService=False"), "the agent to announce itself on load");
            Check(text.Text.Contains("Agent announced"), "the debug lines in the text box: " + text.Text);

            button("btnReportEvents").PerformClick();
            WaitFor(() => ServerSaw("events " + Environment.MachineName + " System") && ServerSaw("entry for the tester"), "the System events at the server");

            button("btnStart").PerformClick();
            // Start on an open agent must close the link and reconnect, which gives a second
            // announce line.
            WaitFor(() => ServerLines.Count(line => line.StartsWith("announce")) == 2, "Start to announce the agent again");
            Check(text.Text.Contains("Link closed"), "Start to close the open agent first");

            button("btnClear").PerformClick();
            Check(text.Text == "", "Clear to empty the text box");

            button("btnStop").PerformClick();
            Check(form.oAgent == null && text.Text.Contains("Link closed"), "Stop to close the link");
            button("btnReportEvents").PerformClick();
            button("btnStart").PerformClick();
            WaitFor(() => ServerLines.Count(line => line.StartsWith("announce")) == 3, "Start after Stop to announce the agent");

            // With the server gone, Start and report must show their errors in the text box
            // instead of throwing.
            StopServer();
            button("btnStop").PerformClick();
            button("btnStart").PerformClick();
            Check(text.Text.Contains("An error occured while starting zalrivio agent.\r\n") && text.Text.Contains("Exception"), "the start error with its reason: " + text.Text);
            button("btnReportEvents").PerformClick();
            Check(text.Text.Contains("An error occured while reporting events.\r\n"), "the report error with no server: " + text.Text);
            form.Close();
        }
    }

    static void TestReportEventsFiltersBySourceAndCount()
    {
        foreach (string source in new[] { "AgentTestsA", "AgentTestsB" })
            if (!EventLog.SourceExists(source))
                EventLog.CreateEventSource(source, "AgentTestsLog");
        EventLog.WriteEntry("AgentTestsA", "A1");
        EventLog.WriteEntry("AgentTestsA", "A2");
        EventLog.WriteEntry("AgentTestsA", "A3");
        EventLog.WriteEntry("AgentTestsB", "B1");
        StartServer();
        paServerCommAgent agent = new paServerCommAgent();
        agent.Init(40705);
        agent.Open();
        // Only source A with count 2 is reported: A1, A2, A3 reversed to A3, A2, A1 and cut to A3,
        // A2, while B1 is filtered out.
        agent.ReportEvents("AgentTestsLog", "AgentTestsA", 2);
        // The server prints during the call, but its output reaches ServerLines asynchronously,
        // hence the WaitFor below.
        agent.Close();
        WaitFor(() => ServerSaw("events " + Environment.MachineName + " AgentTestsLog 2"), "two entries reported");
        Check(ServerSaw(": A3") && ServerSaw(": A2") && !ServerSaw(": A1") && !ServerSaw(": B1"), "the newest two entries of the source");
        StopServer();
    }
    #endregion

    #region Command line and errors
    static void TestCommandLineArgs()
    {
        // The name ends at the first ':' or '=', so "a,b:c" stays whole; "plain" lacks a leading
        // '/' or '-' and is skipped.
        sxCommandLineArgs args = new sxCommandLineArgs(new[] { "/action:a,b:c", "-instruction=7", "/Debug", "plain" });
        Check(args["ACTION"] == "a,b:c" && args["instruction"] == "7", "/name:value and -name=value, not case sensitive");
        // A bare switch matches without the value group, whose Value is "".
        Check(args["debug"] == "" && args["service"] == null && args["plain"] == null, "\"\" for a bare switch, null when absent");
    }

    static void TestRecursiveException()
    {
        string text = sxDebug.GetRecursiveException(new InvalidOperationException("outer", new IOException("inner")));
        // The trailing newline is trimmed, so nothing follows "inner".
        Check(text == "System.InvalidOperationException: outer" + Environment.NewLine + "System.IO.IOException: inner", "one line for each exception: " + text);
    }

    static void TestSetupArgs()
    {
        Check(new sxAgentSetupManager(new sxCommandLineArgs(new[] { "/install" })).IsSetupArgs, "/install to be setup");
        Check(new sxAgentSetupManager(new sxCommandLineArgs(new[] { "-Uninstall" })).IsSetupArgs, "-Uninstall to be setup");
        Check(!new sxAgentSetupManager(new sxCommandLineArgs(new[] { "/service" })).IsSetupArgs, "/service not to be setup");
        Check(new velveRia.AgentInstaller().Installers.OfType<System.ServiceProcess.ServiceProcessInstaller>().Single().Account == System.ServiceProcess.ServiceAccount.LocalService, "the process installer with LocalService");
    }
    #endregion

    #region Service
    static void TestServiceStartAndStop()
    {
        StartServer();
        string lockFile = Path.Combine(Bin, "service.lock");
        File.Delete(lockFile);
        // --no-daemon keeps mono-service in the foreground, and -l names the lock file where it
        // writes its process id, read below to signal it.
        using (Process service = Start("mono-service", "--no-daemon -l:" + lockFile + " App.Agent.exe /service"))
        {
            WaitFor(() => ServerSaw("announce " + Environment.MachineName + " isService=True"), "the service to announce the agent");
            // SIGTERM makes mono-service stop the service, which must then report reason 503 to
            // the server.
            Process.Start("kill", "-TERM " + File.ReadAllText(lockFile).Trim()).WaitForExit();
            WaitFor(() => ServerSaw("going-down " + Environment.MachineName + " 503"), "going-down 503 on stop");
            Check(service.WaitForExit(10000), "the service to exit");
        }
        StopServer();
    }
    #endregion

    #region Performance counters
    static void TestPerformanceCounters()
    {
        string category = "Smart-X ZalriVio Agent Networking";
        PerformanceCountersFactory.Install<IAgentNetworkUtilizationPerformance>();
        Check(PerformanceCounterCategory.Exists(category), "the category after Install");
        Check(PerformanceCounterCategory.CounterExists("BytesSent", category) && PerformanceCounterCategory.CounterExists("MessagesReceived", category), "a counter for each property");
        PerformanceCountersFactory.UnInstall<IAgentNetworkUtilizationPerformance>();
        Check(!PerformanceCounterCategory.Exists(category), "no category after UnInstall");
        try
        {
            // Deleting a missing category throws InvalidOperationException, which passes here; the
            // plain Exception from Check(false) is not caught, so it fails.
            PerformanceCountersFactory.UnInstall<IAgentNetworkUtilizationPerformance>();
            Check(false, "UnInstall of a missing category to throw");
        }
        catch (InvalidOperationException)
        {
        }
    }
    #endregion

    #region Actions and PowerShell
    static void TestMessageAction()
    {
        InstructionFactory factory = InstructionFactory.CreateFactory();
        Check(factory.QueryAgentInstruction("ShowMessage") != null && factory.QueryAgentInstruction("nope") == null, "the repository to know ShowMessage only");
        // The handler splits its argument through this static builder, so it must be set before
        // Start.
        SmartX.ZalriVio.Schema.ZalriVioSchemaFactory.SchemaBuilder = new SmartX.ZalriVio.Agent.Schema.AgentSchemaBuilder();
        string shown = null;
        // A Windows Forms timer still fires on this thread while the modal box pumps messages, so
        // it can find and close the box from inside Start.
        System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 500 };
        timer.Tick += (o, e) =>
        {
            foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.Text == "ZalriVio").ToList())
            {
                // The box's message is kept in one of its string fields.
                shown = string.Join("|", box.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Instance).Where(f => f.FieldType == typeof(string)).Select(f => f.GetValue(box)));
                box.Close();
                timer.Stop();
            }
        };
        timer.Start();
        // Returns only once the timer closes the box; "hello,world" is split at the comma into two
        // lines.
        factory.GetActionHandler("ShowMessage").Start("hello,world");
        Check(shown != null && shown.Contains("hello" + Environment.NewLine + "world"), "a box with the arguments: " + shown);
    }

    static void TestActionErrors()
    {
        string output;
        // Each row holds the agent's arguments, the error file it must write beside the
        // executable, and a phrase that file must contain.
        foreach (string[] run in new[] { new[] { "/action:x,1 /instruction:nope", "x.1_Error", "not recognized" }, new[] { "/action:x,2", "x.2_Error", "instruction id was not specified" } })
        {
            string errorFile = Path.Combine(Bin, run[1]);
            File.Delete(errorFile);
            // An exit code of -1 reads as 255 because exit statuses are cut to one byte on Unix.
            Check(RunAgent(run[0], out output) == 255, "exit code -1 for " + run[0]);
            Check(File.ReadAllText(errorFile).Contains(run[2]), run[1] + " with the reason");
            Check(LastEntry("ZalriVio").Source == "ZalriVioActions", "the error in the event log");
        }
    }

    static void TestPowerShellProvider()
    {
        string script = Path.Combine(Bin, "two.ps1");
        // Only single-quoted Write-Output lines, the one form the PowerShell class here accepts.
        File.WriteAllText(script, "Write-Output 'first'\nWrite-Output 'second'\n");
        string output;
        // Expects "\n" line ends, the NewLine under Mono on Unix.
        Check(RunAgent("/PowerShellProv:" + script, out output) == 0 && output.Contains("first\nsecond\n"), "both lines printed: " + output);
        // StartPSServiceProvider deletes this file in its finally, so it must be gone after a
        // normal run.
        Check(!File.Exists(Path.Combine(Bin, "PSProvider.pid")), "the process id file removed");

        // ReadAllText throws inside the try for a missing script; the agent must then exit with -1
        // and log the failure.
        Check(RunAgent("/PowerShellProv:" + Path.Combine(Bin, "missing.ps1"), out output) == 255, "exit code -1 for a missing script");
        EventLogEntry entry = LastEntry("ZalriVio");
        Check(entry.Source == "ZalriVioPShell" && entry.InstanceId == 5002 && entry.Message.Contains("missing.ps1"), "the failure logged under ZalriVioPShell 5002");
    }
    #endregion
}
