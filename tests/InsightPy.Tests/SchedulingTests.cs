/*
 * Drives SchedulerService end to end. It writes script, launcher and .cmd files under
 * AppPaths.ScheduledDir, keeps schedules in AppPaths.SchedulesFile, and registers tasks whose
 * state the tests read back as JSON from TestEnvironment.SchtasksStore. The constructor empties
 * all three before every test, so each test sees only what it creates. Some tests run the
 * generated Python launchers directly through RunPython to check retries, run history, mail and
 * folder watching. Others check trigger arguments, next-run times, log parsing, the gate's enable
 * and disable, and interpreter resync.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using InsightPy.Models;
using InsightPy.Services;
using Newtonsoft.Json.Linq;
using Xunit;

namespace InsightPy.Tests;

/// <summary>Scheduled runs through SchedulerService, with the Task Scheduler stand-in first on PATH.</summary>
public class SchedulingTests
{
    private readonly SchedulerService _scheduler = new();

    /// <summary>
    /// xUnit builds a new instance for each test, so this cleanup runs before every one, and
    /// English is fixed so that Loc.Get gives the same text the service returns.
    /// </summary>
    public SchedulingTests()
    {
        // Every test starts with no schedules, no registered tasks and no scheduled files.
        AppPaths.EnsureDir(AppPaths.DataDir);
        File.Delete(TestEnvironment.SchtasksStore);
        File.Delete(AppPaths.SchedulesFile);
        if (Directory.Exists(AppPaths.ScheduledDir)) Directory.Delete(AppPaths.ScheduledDir, true);
        Loc.Instance.SetLanguage("EN");
    }

    /// <summary>
    /// Registered tasks keyed by task name; a missing store file means no tasks and yields an empty
    /// object.
    /// </summary>
    private static JObject Tasks() => File.Exists(TestEnvironment.SchtasksStore)
        ? JObject.Parse(File.ReadAllText(TestEnvironment.SchtasksStore)) : new JObject();

    /// <summary>
    /// Looks up one task's JSON by the item's TaskName.
    /// </summary>
    private static JObject Task(ScheduleItem item) => (JObject)Tasks()[item.TaskName]!;

    /// <summary>
    /// Every file under ScheduledDir, including job subfolders, or none when the folder is absent.
    /// </summary>
    private static string[] ScheduledFiles() => Directory.Exists(AppPaths.ScheduledDir)
        ? Directory.GetFiles(AppPaths.ScheduledDir, "*", SearchOption.AllDirectories) : Array.Empty<string>();

    /// <summary>
    /// Schedules a daily script at the unpadded time "9:05" with a 30-minute limit; passing reuseId
    /// saves over the entry that has that FileId instead of adding one.
    /// </summary>
    private ScheduleItem CreateScript(string name = "Report", string frequency = "DAILY", string? reuseId = null)
    {
        var (ok, msg) = _scheduler.Create(name, "print('hi')", frequency, "9:05", null, 30, reuseId: reuseId);
        Assert.True(ok, msg);
        return _scheduler.Load().Single(s => s.ScriptName == name);
    }

    /// <summary>
    /// Runs a generated launcher with python -u. Stdout is read asynchronously while stderr is read
    /// to the end on this thread, so neither pipe can fill and block the child. The returned text
    /// is all of stdout followed by all of stderr, not interleaved.
    /// </summary>
    private static (int ExitCode, string Output) RunPython(string script)
    {
        var psi = new ProcessStartInfo("python") { RedirectStandardOutput = true, RedirectStandardError = true };
        psi.ArgumentList.Add("-u");
        psi.ArgumentList.Add(script);
        using var p = Process.Start(psi)!;
        var output = p.StandardOutput.ReadToEndAsync();
        var error = p.StandardError.ReadToEnd();
        Assert.True(p.WaitForExit(60_000));
        return (p.ExitCode, output.Result + error);
    }

    [Fact]
    public void ScriptScheduleWritesFilesRegistersHardensAndLists()
    {
        var item = CreateScript();
        Assert.Equal("DAILY", item.Frequency);
        Assert.Equal("09:05", item.Time);
        Assert.StartsWith(@"InsightPy\Report_", item.TaskName);
        Assert.Equal(30, item.MaxRuntimeMinutes);
        // A script schedule writes three files named by FileId: the user code as .py, a _run.py
        // launcher holding its settings in a JSON literal, and a .cmd that logs the exit level.
        Assert.Equal("print('hi')", File.ReadAllText(Path.Combine(AppPaths.ScheduledDir, item.FileId + ".py")));
        Assert.Contains("CFG = json.loads(r'''", File.ReadAllText(Path.Combine(AppPaths.ScheduledDir, item.FileId + "_run.py")));
        var cmdFile = Path.Combine(AppPaths.ScheduledDir, item.FileId + ".cmd");
        Assert.Contains("==== EXIT %errorlevel% ====", File.ReadAllText(cmdFile));

        // The task runs the quoted .cmd at the padded start time, and its XML allows starting on
        // battery, does not stop when going on battery, and starts when available.
        var task = Task(item);
        Assert.Equal("\"" + cmdFile + "\"", (string?)task["command"]);
        Assert.Equal("09:05", (string?)task["start"]);
        var xml = (string)task["xml"]!;
        Assert.Contains("<DisallowStartIfOnBatteries>false</DisallowStartIfOnBatteries>", xml);
        Assert.Contains("<StopIfGoingOnBatteries>false</StopIfGoingOnBatteries>", xml);
        Assert.Contains("<StartWhenAvailable>true</StartWhenAvailable>", xml);

        // Saving again under the same id replaces the entry and the task instead of adding one.
        CreateScript(reuseId: item.FileId);
        Assert.Single(_scheduler.Load());
        Assert.Single(Tasks());

        // A schedules file that cannot be read is not saved over by the next registration.
        File.AppendAllText(AppPaths.SchedulesFile, "x");
        // The appended "x" makes the schedules JSON fail to parse, so Create must throw and leave
        // the file's text exactly as it was.
        var text = File.ReadAllText(AppPaths.SchedulesFile);
        Assert.ThrowsAny<Exception>(() => _scheduler.Create("Second", "print(2)", "DAILY", "10:00", null, 30));
        Assert.Equal(text, File.ReadAllText(AppPaths.SchedulesFile));
    }

    /// <summary>
    /// Columns are the requested frequency, weekday, minute interval and month day, then the
    /// expected task kind, days and modifier. WEEKDAYS becomes WEEKLY on MON to FRI, and month day
    /// 45 is clamped to 31. A minute interval of 0 becomes 1, and 5000 becomes 1439, one less than
    /// the 1440 minutes in a day.
    /// </summary>
    [Theory]
    [InlineData("DAILY", null, 30, 1, "DAILY", null, null)]
    [InlineData("WEEKDAYS", null, 30, 1, "WEEKLY", "MON,TUE,WED,THU,FRI", null)]
    [InlineData("WEEKLY", "WED", 30, 1, "WEEKLY", "WED", null)]
    [InlineData("MONTHLY", null, 30, 45, "MONTHLY", "31", null)]
    [InlineData("MINUTE", null, 0, 1, "MINUTE", null, 1)]
    [InlineData("MINUTE", null, 5000, 1, "MINUTE", null, 1439)]
    [InlineData("HOURLY", null, 30, 1, "HOURLY", null, null)]
    public void TriggerArgumentsFollowTheKind(string frequency, string? weekday, int minutes, int monthDay,
        string kind, string? days, int? modifier)
    {
        var (ok, msg) = _scheduler.Create("Kind", "print(1)", frequency, "07:30", weekday, 30,
            minuteInterval: minutes, monthDay: monthDay);
        Assert.True(ok, msg);
        var item = _scheduler.Load().Single();
        var task = Task(item);
        Assert.Equal(kind, (string?)task["kind"]);
        Assert.Equal(days, (string?)task["days"]);
        Assert.Equal(modifier, (int?)task["modifier"]);
        // Only the WEEKLY row expects the given weekday on the saved item; every other row expects
        // null.
        Assert.Equal(frequency == "WEEKLY" ? weekday : null, item.Weekday);
    }

    [Fact]
    public void RefusedSchedulesLeaveNothingBehind()
    {
        // A time of 24:00 and blank code are each refused with their localized message.
        Assert.Equal((false, Loc.Instance.Get("Sched.BadTime")),
            _scheduler.Create("Bad", "print(1)", "DAILY", "24:00", null, 30));
        Assert.Equal((false, Loc.Instance.Get("Sched.EmptyCode")),
            _scheduler.Create("Bad", "  ", "DAILY", "09:00", null, 30));
        // The Task Scheduler refuses an unknown weekday; its error is passed on and the files go.
        var (ok, msg) = _scheduler.Create("Bad", "print(1)", "WEEKLY", "09:00", "XYZ", 30);
        Assert.False(ok);
        // The task store's own error text is passed back as the message unchanged.
        Assert.Equal("ERROR: Invalid value for /D option.", msg);
        Assert.Empty(_scheduler.Load());
        Assert.Empty(Tasks());
        Assert.Empty(ScheduledFiles());
    }

    [Fact]
    public void JobScheduleIsRegisteredAndRunNow()
    {
        // The start time is the current minute. The steps are written into a folder named by
        // FileId as numbered step files, the second being step_02.py, next to jobrun.py and
        // run.cmd.
        var job = new InsightJob { Name = "Nightly" };
        var (ok, msg) = _scheduler.CreateForJob(job, new[] { ("a", "print('a')"), ("b", "print('b')") },
            "DAILY", DateTime.Now.ToString("HH:mm"), null, 10);
        Assert.True(ok, msg);
        // As MainViewModel.ScheduleAndKickJob does: the job's newest entry is run at once.
        var item = _scheduler.Load().Last(s => s.JobId == job.Id);
        Assert.Equal(2, item.StepCount);
        var dir = Path.Combine(AppPaths.ScheduledDir, item.FileId);
        Assert.Equal("print('b')", File.ReadAllText(Path.Combine(dir, "step_02.py")));
        Assert.True(File.Exists(Path.Combine(dir, "jobrun.py")));
        Assert.True(File.Exists(Path.Combine(dir, "run.cmd")));
        // RunNow starts the registered task once, which shows up as exactly one entry in its runs
        // list.
        Assert.True(_scheduler.RunNow(item).ok);
        Assert.Single((JArray)Task(item)["runs"]!);
        // An empty step list is refused with the Job.NoSteps message.
        Assert.Equal((false, Loc.Instance.Get("Job.NoSteps")),
            _scheduler.CreateForJob(job, Array.Empty<(string, string)>(), "DAILY", "09:00", null, 10));
        // Removes any run log left under the job's id.
        File.Delete(Path.Combine(AppPaths.JobRunsDir, job.Id + ".jsonl"));
    }

    [Fact]
    public void RunNowOnAMissingTaskFails()
    {
        // A task name that was never registered fails with a message that starts with "ERROR:".
        var (ok, msg) = _scheduler.RunNow(new ScheduleItem { TaskName = @"InsightPy\gone" });
        Assert.False(ok);
        Assert.StartsWith("ERROR:", msg);
    }

    [Fact]
    public void FolderWatchCreatesItsFolderAndRefusesAnUnusableOne()
    {
        // A folder that does not exist yet under the test root, which CreateWatch must create.
        var watchDir = Path.Combine(TestEnvironment.Root, "inbox-" + Guid.NewGuid().ToString("N")[..6]);
        var (ok, msg) = _scheduler.CreateWatch("Inbox", "print(1)", watchDir, "", 5);
        Assert.True(ok, msg);
        Assert.True(Directory.Exists(watchDir));
        var item = _scheduler.Load().Single();
        // An empty pattern is saved as *.*, the schedule has Frequency WATCH and no time, and its
        // task is registered as a MINUTE trigger.
        Assert.Equal(("WATCH", "*.*", ""), (item.Frequency, item.WatchPattern, item.Time));
        Assert.Equal("MINUTE", (string?)Task(item)["kind"]);

        // A path below a plain file cannot be a folder, so CreateWatch refuses it with
        // Sched.BadWatchDir and the schedule count stays at one.
        var file = Path.Combine(TestEnvironment.Root, "plain-file.txt");
        File.WriteAllText(file, "");
        Assert.Equal((false, Loc.Instance.Get("Sched.BadWatchDir")),
            _scheduler.CreateWatch("Inbox", "print(1)", Path.Combine(file, "sub"), "*.csv", 5));
        Assert.Single(_scheduler.Load());
    }

    [Fact]
    public void GateDisablesEnabledTasksAndBringsBackOnlyThoseItDisabled()
    {
        // Mine stays enabled while UserOff is turned off by hand first, so the gate finds exactly
        // one enabled task.
        var mine = CreateScript("Mine");
        var user = CreateScript("UserOff");
        Assert.True(_scheduler.SetEnabled(user, false).ok);
        Assert.False((bool)Task(user)["enabled"]!);

        // The gate turns off the one enabled task and marks only it DisabledByGate;
        // EnableAllForGate then turns back on just that one and leaves UserOff off.
        Assert.Equal(1, _scheduler.DisableAllForGate());
        var afterGate = _scheduler.Load();
        Assert.All(afterGate, s => Assert.False(s.Enabled));
        Assert.True(afterGate.Single(s => s.TaskName == mine.TaskName).DisabledByGate);
        Assert.False(afterGate.Single(s => s.TaskName == user.TaskName).DisabledByGate);
        Assert.False((bool)Task(mine)["enabled"]!);

        Assert.Equal(1, _scheduler.EnableAllForGate());
        var afterPaid = _scheduler.Load();
        Assert.True(afterPaid.Single(s => s.TaskName == mine.TaskName).Enabled);
        Assert.False(afterPaid.Single(s => s.TaskName == user.TaskName).Enabled);
        Assert.True((bool)Task(mine)["enabled"]!);
        Assert.False((bool)Task(user)["enabled"]!);
        // Enabling a task that was never registered fails instead of creating it.
        Assert.False(_scheduler.SetEnabled(new ScheduleItem { TaskName = "none" }, true).ok);
    }

    [Fact]
    public void DeleteRemovesTaskFilesLogAndScriptRunLog()
    {
        var item = CreateScript();
        // A log and a script run log, kept in JobRunsDir under ScriptRunsId, are written first so
        // that Delete has both to remove.
        var log = SchedulerService.LogPath(item.FileId);
        File.WriteAllText(log, "==== EXIT 0 ====\n");
        var runs = Path.Combine(AppPaths.JobRunsDir, SchedulerService.ScriptRunsId(item.FileId) + ".jsonl");
        File.WriteAllText(runs, "{}\n");
        Assert.True(_scheduler.Delete(item).ok);
        Assert.Empty(Tasks());
        Assert.Empty(_scheduler.Load());
        Assert.Empty(ScheduledFiles());
        Assert.False(File.Exists(log));
        Assert.False(File.Exists(runs));
    }

    [Fact]
    public void JobLauncherRunsStepsWithRetriesStopsOnErrorAndRecordsTheRun()
    {
        // The flaky step keeps its attempt count in this file: the first attempt reads 0, writes 1
        // and exits 3, and the retry reads 1 and exits 0.
        var counter = Path.Combine(TestEnvironment.Root, "attempts-" + Guid.NewGuid().ToString("N")[..6]);
        // One retry with no wait between attempts, and the job stops at the first step that still
        // fails after its retries.
        var job = new InsightJob { Name = "Chain", RetryCount = 1, RetryIntervalSec = 0, StopOnError = true };
        var steps = new[]
        {
            ("one", "print('step one')"),
            ("flaky", $"import os\np = r'{counter}'\nn = int(open(p).read()) if os.path.exists(p) else 0\n" +
                      "open(p, 'w').write(str(n + 1))\nraise SystemExit(0 if n >= 1 else 3)"),
            ("broken", "raise SystemExit(2)"),
            ("never", "print('never')"),
        };
        Assert.True(_scheduler.CreateForJob(job, steps, "DAILY", "09:00", null, 0).ok);
        var item = _scheduler.Load().Single();

        // Trace: "one" exits 0 on its first attempt, and "flaky" exits 3, is retried and exits 0
        // on attempt 2. "broken" exits 2 on both of its attempts. StopOnError then skips "never",
        // and the launcher exits 1.
        var (exit, output) = RunPython(Path.Combine(AppPaths.ScheduledDir, item.FileId, "jobrun.py"));
        Assert.Equal(1, exit);
        Assert.Contains("step one", output);
        Assert.Contains("[retry] flaky exit 3 -> retry 1/1", output);
        Assert.DoesNotContain("never", output);

        var run = Assert.Single(JobRunLog.Read(job.Id));
        // OkCount is 2 of a Total of 4: "never" counts toward Total but has no step entry, and the
        // direct launch is recorded with the trigger "scheduled".
        Assert.Equal(("scheduled", "StoppedOnError", 2, 4), (run.Trigger, run.Result, run.OkCount, run.Total));
        Assert.Equal(new[] { "one", "flaky", "broken" }, run.Steps.Select(s => s.Name));
        Assert.Equal(new[] { 1, 2, 2 }, run.Steps.Select(s => s.Attempts));
        Assert.Equal(new[] { 0, 0, 2 }, run.Steps.Select(s => s.ExitCode));
        var summary = JobRunLog.Summarize(job.Id);
        // One run, no ok runs and one failure in a row.
        Assert.Equal((1, 0, 1), (summary.TotalRuns, summary.OkRuns, summary.ConsecutiveFailures));
        JobRunLog.Clear(job.Id);
    }

    [Fact]
    public void MailNotificationSendsTheLoginOnlyOverTls()
    {
        // A mail relay on loopback that offers a login but no STARTTLS, and records the commands.
        var relay = new TcpListener(IPAddress.Loopback, 0);
        // Port 0 lets the system pick a free loopback port, which is read back from LocalEndpoint
        // below.
        relay.Start();
        var commands = new List<string>();
        // Replies to each command by its verb and records every command line. After DATA it
        // swallows the message body until the lone "." line. EHLO offers AUTH but no STARTTLS.
        var server = System.Threading.Tasks.Task.Run(() =>
        {
            using var client = relay.AcceptTcpClient();
            using var stream = client.GetStream();
            var reader = new StreamReader(stream);
            var writer = new StreamWriter(stream) { NewLine = "\r\n", AutoFlush = true };
            writer.WriteLine("220 relay");
            bool data = false;
            for (string? line; (line = reader.ReadLine()) != null;)
            {
                if (data) { if (line == ".") { data = false; writer.WriteLine("250 queued"); } continue; }
                commands.Add(line);
                var verb = line.Split(' ')[0].ToUpperInvariant();
                writer.WriteLine(verb switch
                {
                    "EHLO" => "250-relay\r\n250 AUTH PLAIN LOGIN", "AUTH" => "235 ok", "DATA" => "354 go",
                    "QUIT" => "221 bye", _ => "250 ok",
                });
                data = verb == "DATA";
                if (verb == "QUIT") break;
            }
        });
        // The mail settings point the launcher at this relay's port, with a user and a password.
        var mail = new Dictionary<string, string>
        {
            ["INSIGHTPY_MAIL_HOST"] = "127.0.0.1", ["INSIGHTPY_MAIL_PORT"] = ((IPEndPoint)relay.LocalEndpoint).Port.ToString(),
            ["INSIGHTPY_MAIL_USER"] = "robot@example.test", ["INSIGHTPY_MAIL_PASS"] = "pw",
        };
        var job = new InsightJob { Name = "Mailed" };
        try
        {
            foreach (var (k, v) in mail) Environment.SetEnvironmentVariable(k, v);
            // A one-step job created with "always" as its last argument, whose successful run is
            // still expected to reach the relay.
            Assert.True(_scheduler.CreateForJob(job, new[] { ("one", "print(1)") }, "DAILY", "09:00", null, 0, "always").ok);
            var item = _scheduler.Load().Single();
            Assert.Equal(0, RunPython(Path.Combine(AppPaths.ScheduledDir, item.FileId, "jobrun.py")).ExitCode);
            // The server task ends after QUIT or when the client closes the connection, waited on
            // for at most 30 seconds.
            Assert.True(server.Wait(30_000));
        }
        finally
        {
            foreach (var k in mail.Keys) Environment.SetEnvironmentVariable(k, null);
            relay.Stop();
            JobRunLog.Clear(job.Id);
        }
        // The sender is the configured user, and with no TLS offered no AUTH command may have been
        // sent, so the password never crossed the plain connection.
        Assert.Contains(commands, c => c.Equals("MAIL FROM:<robot@example.test>", StringComparison.OrdinalIgnoreCase));
        Assert.DoesNotContain(commands, c => c.StartsWith("AUTH", StringComparison.OrdinalIgnoreCase));
    }

    [Fact]
    public void WatchLauncherRunsOncePerSettledFileAndSortsThemOut()
    {
        var watchDir = Path.Combine(TestEnvironment.Root, "watch-" + Guid.NewGuid().ToString("N")[..6]);
        var code = "import os, sys\nprint('got', os.environ['INSIGHTPY_TRIGGER_FILE'])\n" +
                   "sys.exit(1 if os.environ['INSIGHTPY_TRIGGER_NAME'].startswith('c') else 0)";
        Assert.True(_scheduler.CreateWatch("Csv", code, watchDir, "*.CSV", 5).ok);
        var item = _scheduler.Load().Single();
        // a.csv and c.csv match *.CSV whatever the case, while b.txt does not. All three are dated
        // a minute back so they count as settled, and fresh.csv keeps the current time and must be
        // left in place.
        foreach (var name in new[] { "a.csv", "c.csv", "b.txt" })
        {
            var path = Path.Combine(watchDir, name);
            File.WriteAllText(path, "x");
            File.SetLastWriteTime(path, DateTime.Now.AddMinutes(-1));
        }
        File.WriteAllText(Path.Combine(watchDir, "fresh.csv"), "still being written");

        // One launcher pass: a.csv exits 0 and moves to processed, and c.csv exits 1 and moves to
        // error, so the pass as a whole exits 1.
        var (exit, _) = RunPython(Path.Combine(AppPaths.ScheduledDir, item.FileId + "_run.py"));
        Assert.Equal(1, exit);
        Assert.True(File.Exists(Path.Combine(watchDir, "processed", "a.csv")));
        Assert.True(File.Exists(Path.Combine(watchDir, "error", "c.csv")));
        Assert.True(File.Exists(Path.Combine(watchDir, "b.txt")));
        Assert.True(File.Exists(Path.Combine(watchDir, "fresh.csv")));

        var log = _scheduler.ReadLog(item);
        // Splitting on the header and subtracting one counts two START headers, one per file run.
        Assert.Equal(2, log.Split("==== START Csv (WATCH ").Length - 1);
        Assert.Contains("got " + Path.Combine(watchDir, "a.csv"), log);
        var last = _scheduler.GetLastRun(item);
        Assert.True(last.Ran);
        Assert.Equal(1, last.ExitCode);
        // When is shown as year/month/day and time.
        Assert.Matches(@"^\d{4}/\d\d/\d\d \d\d:\d\d:\d\d$", last.When);
    }

    [Fact]
    public void LastRunIsReadFromTheNewestExitLine()
    {
        // An item whose log does not exist yet reports no run, an empty When and a null exit code.
        var item = new ScheduleItem { FileId = "log" + Guid.NewGuid().ToString("N")[..6] };
        Assert.Equal(new RunStatus(false, "", null), _scheduler.GetLastRun(item));
        AppPaths.EnsureDir(AppPaths.LogsDir);
        var log = SchedulerService.LogPath(item.FileId);
        File.WriteAllText(log, "[Mon 06/01 9:00:00.10] ==== START x ====\nhello\n");
        // A START with no EXIT line still counts as not run.
        Assert.Equal(new RunStatus(false, "", null), _scheduler.GetLastRun(item));
        File.AppendAllText(log, "[Mon 06/01 9:00:01.50] ==== EXIT 0 ====\n[Mon 06/01 9:05:00.00] ==== START x ====\n" +
                                "[Mon 06/01 9:05:02.00] ==== EXIT 124 ====\n");
        // Of two EXIT lines the newest wins: its bracketed stamp becomes When, and 124 becomes the
        // exit code.
        Assert.Equal(new RunStatus(true, "Mon 06/01 9:05:02.00", 124), _scheduler.GetLastRun(item));
        _scheduler.ClearLog(item);
        Assert.False(_scheduler.GetLastRun(item).Ran);
    }

    [Fact]
    public void NextRunFollowsEachFrequency()
    {
        // 2026-06-05 is a Friday.
        var now = new DateTime(2026, 6, 5, 10, 40, 0);
        // Builds an item that defaults to 09:15, month day 1 and enabled, and asks for its next
        // run after Friday at 10:40.
        DateTime? Next(string freq, string time = "09:15", string? weekday = null, int monthDay = 1, bool enabled = true)
            => SchedulerService.ComputeNextRun(new ScheduleItem
            {
                Frequency = freq, Time = time, Weekday = weekday, MonthDay = monthDay, Enabled = enabled,
            }, now);

        // DAILY at 09:15 has already passed today, so the next run is tomorrow; 11:00 is still
        // ahead today.
        Assert.Equal(new DateTime(2026, 6, 6, 9, 15, 0), Next("DAILY"));
        Assert.Equal(new DateTime(2026, 6, 5, 11, 0, 0), Next("DAILY", "11:00"));
        // WEEKDAYS skips the weekend to Monday the 8th, and WEEKLY on FRI, already past today,
        // moves a week ahead to the 12th.
        Assert.Equal(new DateTime(2026, 6, 8, 9, 15, 0), Next("WEEKDAYS"));
        Assert.Equal(new DateTime(2026, 6, 10, 9, 15, 0), Next("WEEKLY", weekday: "WED"));
        Assert.Equal(new DateTime(2026, 6, 12, 9, 15, 0), Next("WEEKLY", weekday: "FRI"));
        // HOURLY keeps minute 15, so the first one after 10:40 is 11:15.
        Assert.Equal(new DateTime(2026, 6, 5, 11, 15, 0), Next("HOURLY"));
        // June has only 30 days, so day 31 is first met on July 31, and day 1 of June has passed,
        // so it becomes July 1.
        Assert.Equal(new DateTime(2026, 7, 31, 9, 15, 0), Next("MONTHLY", monthDay: 31));
        Assert.Equal(new DateTime(2026, 7, 1, 9, 15, 0), Next("MONTHLY"));
        // Kinds with no single clock time, a disabled item and an unparseable time all give null.
        Assert.Null(Next("WATCH"));
        Assert.Null(Next("MINUTE"));
        Assert.Null(Next("ONLOGON"));
        Assert.Null(Next("DAILY", enabled: false));
        Assert.Null(Next("DAILY", time: "soon"));
    }

    [Fact]
    public void ResyncRewritesAStaleInterpreterInCmdAndLauncher()
    {
        var item = CreateScript();
        var cmd = Path.Combine(AppPaths.ScheduledDir, item.FileId + ".cmd");
        var launcher = Path.Combine(AppPaths.ScheduledDir, item.FileId + "_run.py");
        // At first the .cmd invokes plain "python" with -u -X utf8.
        Assert.Contains("\"python\" -u -X utf8", File.ReadAllText(cmd));
        // A bare interpreter name is never written in.
        Assert.Equal(0, _scheduler.ResyncInterpreterPaths());

        // An empty python.exe under "python" in the app's base folder is the interpreter that
        // resync then writes in.
        var bundledDir = Path.Combine(AppContext.BaseDirectory, "python");
        var bundled = Path.Combine(bundledDir, "python.exe");
        Directory.CreateDirectory(bundledDir);
        File.WriteAllText(bundled, "");
        try
        {
            // Both the .cmd and the launcher's interp setting are rewritten, giving 2, and a
            // second call finds nothing to change and returns 0.
            Assert.Equal(2, _scheduler.ResyncInterpreterPaths());
            Assert.Contains("\"" + bundled + "\" -u -X utf8", File.ReadAllText(cmd));
            Assert.DoesNotContain("\"python\"", File.ReadAllText(cmd));
            // Pulls the launcher's settings JSON out of its r'''...''' literal.
            var cfg = System.Text.RegularExpressions.Regex.Match(File.ReadAllText(launcher), @"CFG = json\.loads\(r'''(.*?)'''\)").Groups[1].Value;
            Assert.Equal(bundled, (string?)JObject.Parse(cfg)["interp"]);
            Assert.Equal(0, _scheduler.ResyncInterpreterPaths());
        }
        finally { Directory.Delete(bundledDir, true); }
    }
}
