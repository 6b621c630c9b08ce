/*
 * Registers Python scripts, multi-step jobs and folder watches as Windows Task Scheduler tasks,
 * and keeps a JSON list of them as ScheduleItem records. Each Create method writes the user's
 * code, a generated Python launcher and a .cmd wrapper under the scheduled directory. It then
 * registers the wrapper with schtasks.exe, patches the task XML in HardenTask and records the item
 * through UpsertItem; the short FileId ties an item to its files, its log and its task name.
 * Delete, SetEnabled, the gate toggles and ResyncInterpreterPaths reload that list, act through
 * schtasks or the COM scheduler, and write it back through SaveAll. The status views read the
 * per-item log that the wrapper or the watch launcher appends to.
 */
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using InsightPy.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace InsightPy.Services;

/// <summary>
/// Scheduling -- delegates actual execution to the Task Scheduler
/// (schtasks). Each registered script gets its own task; run.cmd
/// runs the script through the Python interpreter with its stdout
/// and stderr merged into one log file.
/// </summary>
public sealed class SchedulerService
{
    /// <summary>
    /// A runtime limit in minutes. The launchers turn a limit into seconds for their watchdog (30
    /// gives 1800) and treat zero or below as no limit.
    /// </summary>
    public const int DefaultMaxRuntimeMinutes = 30;

    // Used to rewrite the interpreter path inside already-registered
    // helper files when the python environment changes.
    private static readonly Regex CmdPythonPath = new Regex(
        "\"([^\"]*python(?:w)?(?:\\.exe)?)\"", RegexOptions.IgnoreCase);
    /// <summary>
    /// Captures the JSON inside the single CFG line that both launchers emit, so ResyncCfgInterp
    /// can edit it. The lazy .*? stops at the first closing triple quote.
    /// </summary>
    private static readonly Regex CfgLine = new Regex(
        @"CFG = json\.loads\(r'''(.*?)'''\)", RegexOptions.Singleline);

    /// <summary>
    /// A missing, unreadable or unparsable schedules file gives an empty list, never an exception,
    /// unless strict: then the error is thrown, so no change is saved over schedules that could not
    /// be read.
    /// </summary>
    public List<ScheduleItem> Load(bool strict = false)
    {
        try
        {
            // A missing file is the normal state before anything is scheduled, so it gives an
            // empty list even in strict mode.
            if (!File.Exists(AppPaths.SchedulesFile))
                return new List<ScheduleItem>();
            var text = File.ReadAllText(AppPaths.SchedulesFile);
            // A file that holds the JSON literal null deserializes to null, which the fallback
            // turns into an empty list.
            return JsonConvert.DeserializeObject<List<ScheduleItem>>(text)
                   ?? new List<ScheduleItem>();
        }
        catch when (!strict) { return new List<ScheduleItem>(); }
    }

    /// <summary>
    /// Writes the whole list to a .tmp sibling first and then swaps it in, so an interrupted write
    /// leaves the previous schedules file in place.
    /// </summary>
    private void SaveAll(IEnumerable<ScheduleItem> items)
    {
        AppPaths.EnsureDir(AppPaths.DataDir);
        var tmp = AppPaths.SchedulesFile + ".tmp";
        var json = JsonConvert.SerializeObject(items, Formatting.Indented);
        File.WriteAllText(tmp, json);
        if (File.Exists(AppPaths.SchedulesFile))
        {
            // File.Replace needs an existing destination, which is why the first save takes the
            // Move branch below instead.
            File.Replace(tmp, AppPaths.SchedulesFile, null);
            return;
        }
        File.Move(tmp, AppPaths.SchedulesFile);
    }

    /// <summary>Completion-run id for a standalone script schedule.</summary>
    public static string ScriptRunsId(string fileId) => "SCRIPT-" + fileId;

    /// <summary>
    /// Registers one script as id.py (the code), id_run.py (a one-step job launcher) and id.cmd
    /// (the wrapper the task runs). With reuseId these same paths are overwritten, so an edit keeps
    /// its log and its files and re-registers under the same id.
    /// </summary>
    public (bool ok, string message) Create(string scriptName, string code,
        string frequency, string time, string? weekday, int maxRuntimeMinutes,
        string notifyMode = "none", int minuteInterval = 30,
        int monthDay = 1, string? reuseId = null)
    {
        // Empty code is refused before any file is written.
        if (string.IsNullOrWhiteSpace(code))
            return (false, Loc.Instance.Get("Sched.EmptyCode"));
        // ONLOGON の時刻は使われない。空で保存する(ScheduleEditor と同じ規約)。
        if (frequency == "ONLOGON") time = "";
        else
        {
            // IsValidTime accepts H:mm or HH:mm with hours 0-23. For example, "7:05" passes and
            // NormalizeTime stores "07:05", while "24:00" or "7.05" are rejected.
            if (!IsValidTime(time))
                return (false, Loc.Instance.Get("Sched.BadTime"));
            time = NormalizeTime(time);
        }

        // New ids are the first 8 hex characters of a GUID. Every file name, the log name and the
        // task-name suffix derive from this value.
        var id = reuseId ?? Guid.NewGuid().ToString("N")[..8];
        var scheduledDir = AppPaths.EnsureDir(AppPaths.ScheduledDir);
        var pyFile = Path.Combine(scheduledDir, id + ".py");
        var runFile = Path.Combine(scheduledDir, id + "_run.py");
        var cmdFile = Path.Combine(scheduledDir, id + ".cmd");
        // UTF-8 without a byte-order mark, so cmd.exe and Python see each file begin with its
        // first real character.
        var utf8 = new UTF8Encoding(false);

        File.WriteAllText(pyFile, code, utf8);

        // Resolved at registration time; ResyncInterpreterPaths corrects the
        // copies below when the interpreter moves later.
        var interpreter = _python.ResolveInterpreterPath();
        // A single script runs through the same launcher as a job, wrapped as a one-step job that
        // stops on error and never retries. Its id "SCRIPT-" + id names the run-history file that
        // Delete later removes.
        var scriptJob = new InsightJob
        {
            Id = ScriptRunsId(id), Name = scriptName,
            StopOnError = true, RetryCount = 0, RetryIntervalSec = 0
        };
        var runsLog = Path.Combine(AppPaths.JobRunsDir, scriptJob.Id + ".jsonl");
        AppPaths.EnsureDir(AppPaths.JobRunsDir);
        File.WriteAllText(runFile, BuildJobLauncher(maxRuntimeMinutes, interpreter,
            new[] { (scriptName, pyFile) }, scriptJob, runsLog, notifyMode),
            utf8);

        var workspace = AppPaths.EnsureDir(AppPaths.Workspace);
        // LogsDir/id.log is the file BuildCmd appends to and that ReadLog and GetLastRun read
        // back.
        var logFile = LogPath(id);
        AppPaths.EnsureDir(AppPaths.LogsDir);
        // The sanitized name appears both in the task name and in the START marker line of the
        // log.
        var taskLabel = Sanitize(scriptName);
        File.WriteAllText(cmdFile, BuildCmd(workspace, logFile, interpreter, runFile,
            taskLabel), utf8);

        // Tasks live in the InsightPy folder of the scheduler. For example, "Sales report" with id
        // 1a2b3c4d becomes InsightPy\Sales_report_1a2b3c4d.
        var taskName = @"InsightPy\" + taskLabel + "_" + id;
        var trigger = BuildTriggerArgs(taskName, cmdFile, frequency, time, weekday,
            minuteInterval, monthDay);

        // BuildTriggerArgs passes /F, so registering over an existing task of the same name
        // replaces it. This is what lets an edit with reuseId re-register in place.
        var r = RunSchtasks(trigger);
        if (r.code != 0)
        {
            // Files are removed only for a new id. With reuseId, the existing task still points at
            // these same paths.
            if (reuseId == null) { TryDelete(pyFile); TryDelete(runFile); TryDelete(cmdFile); }
            // The text schtasks wrote to stderr is shown as is. The localized generic message is
            // used only when stderr is empty.
            return (false, string.IsNullOrWhiteSpace(r.err) ? Loc.Instance.Get("Sched.CreateFailed") : r.err.Trim());
        }

        // ONLOGON triggers will not start on logon while the task is still
        // flagged DisallowStartIfOnBatteries -- true on virtually every
        // Surface and laptop (screen-off battery state counts). Clear the
        // battery gates in the task definition (round-trip through XML to
        // preserve the path's backslashes exactly).
        if (!HardenTask(taskName, logonTrigger: frequency == "ONLOGON"))
        {
            // The task would register yet never fire at logon -- roll it back
            // instead of reporting a success that does not hold.
            RunSchtasks(new List<string> { "/Delete", "/F", "/TN", taskName });
            if (reuseId == null) { TryDelete(pyFile); TryDelete(runFile); TryDelete(cmdFile); }
            return (false, Loc.Instance.Get("Sched.OnLogonFailed"));
        }

        // 編集保存では同じ ID で作り直すので、重複しない。名前が変わらない限り
        // 新しい登録が旧エントリを上書きする。ただしタスク名が変わった場合だけ
        // 旧タスクを外してから登録する(ファイル掃除は ID ベースなので別)。
        if (reuseId != null) RemoveStaleTask(id, taskName);

        // UpsertItem drops any entry with this FileId or task name before adding, so an edit
        // leaves exactly one entry. Weekday is kept only for WEEKLY and defaults to MON.
        UpsertItem(new ScheduleItem
        {
            TaskName = taskName,
            ScriptName = scriptName,
            Frequency = frequency,
            Time = time,
            Weekday = frequency == "WEEKLY" ? (weekday ?? "MON") : null,
            FileId = id,
            MaxRuntimeMinutes = maxRuntimeMinutes,
            NotifyMode = notifyMode,
            MinuteInterval = minuteInterval,
            MonthDay = monthDay,
            CreatedAt = DateTime.Now
        });
        return (true, Loc.Instance.Format("Sched.Created", scriptName));
    }

    /// <summary>
    /// Builds the schtasks /Create argument list. For example, WEEKDAYS at 08:30 gives /Create /F
    /// /TN name /TR "path" /ST 08:30 /SC WEEKLY /D MON,TUE,WED,THU,FRI. The /TR value is wrapped in
    /// quotes so a path with spaces stays one command.
    /// </summary>
    private static List<string> BuildTriggerArgs(string taskName, string cmdFile,
        string frequency, string time, string? weekday, int minuteInterval, int monthDay)
    {
        var trigger = new List<string>
        {
            "/Create", "/F", "/TN", taskName, "/TR", "\"" + cmdFile + "\""
        };
        // ONLOGON でも /ST には "00:00" を渡しておく。
        // ONLOGON はユーザーの<LogonTrigger>( UserId 付き)で置換する
        // (ログオン契機の既定は全ユーザーで起動する挙動)。
        trigger.Add("/ST");
        trigger.Add(frequency == "ONLOGON" ? "00:00" : time);
        trigger.Add("/SC");
        switch (frequency)
        {
            case "WEEKDAYS":
                trigger.Add("WEEKLY");
                trigger.Add("/D"); trigger.Add("MON,TUE,WED,THU,FRI");
                break;
            case "WEEKLY":
                trigger.Add("WEEKLY");
                trigger.Add("/D"); trigger.Add(weekday ?? "MON");
                break;
            case "HOURLY":
                trigger.Add("HOURLY");
                break;
            case "MINUTE":
                trigger.Add("MINUTE");
                // The minute interval is clamped to 1..1439. For example, 0 becomes 1 and 5000
                // becomes 1439.
                trigger.Add("/MO"); trigger.Add(Math.Clamp(minuteInterval, 1, 1439).ToString());
                break;
            case "MONTHLY":
                trigger.Add("MONTHLY");
                // The month day is clamped to 1..31 without checking the length of any month.
                trigger.Add("/D"); trigger.Add(Math.Clamp(monthDay, 1, 31).ToString());
                break;
            case "ONLOGON":
                trigger.Add("DAILY");
                break;
            // Any other frequency, DAILY included, registers a daily trigger at /ST.
            default:
                trigger.Add("DAILY");
                break;
        }

        return trigger;
    }

    /// <summary>
    /// Builds the wrapper that the task runs. chcp 65001 sets the console to UTF-8, the interpreter
    /// runs unbuffered (-u) in UTF-8 mode (-X utf8), and stdout and stderr are appended to the log.
    /// %%~zA is the log size in bytes, so a log over 2097152 bytes is moved to .old before the run.
    /// Each line is expanded when it runs, so %errorlevel% on the last line holds the launcher's
    /// exit code. GetLastRun parses the resulting "==== EXIT n ====" line.
    /// </summary>
    private static string BuildCmd(string workspace, string logFile,
        string interpreter, string runFile, string startLabel) =>
        "@echo off\r\nchcp 65001 >nul\r\n" +
        // 2 MB を超えたログは .old に退避してから追記する
        $"if exist \"{logFile}\" for %%A in (\"{logFile}\") do if %%~zA gtr 2097152 move /y \"{logFile}\" \"{logFile}.old\"\r\n" +
        "cd /d \"" + workspace + "\"\r\necho.>>\"" + logFile + "\"\r\n" +
        $"echo [%date% %time%] ==== START {startLabel} ====>>\"{logFile}\"\r\n" +
        $"\"{interpreter}\" -u -X utf8 \"{runFile}\" >>\"{logFile}\" 2>&1\r\n" +
        "echo [%date% %time%] ==== EXIT %errorlevel% ====>>\"" + logFile + "\"\r\n";

    /// <summary>
    /// Uses a strict Load, so an unreadable schedules file throws here instead of being overwritten
    /// by a list that holds only this item.
    /// </summary>
    private void UpsertItem(ScheduleItem item)
    {
        var all = Load(strict: true);
        // 同じスクリプトIDか、同名タスクは前の登録の取り残し -- 一覧から落とす。
        all.RemoveAll(s => s.FileId == item.FileId ||
                           string.Equals(s.TaskName, item.TaskName, StringComparison.OrdinalIgnoreCase));
        all.Add(item);
        SaveAll(all);
    }

    /// <summary>
    /// Removes the old task registration when the edited job ended up with a
    /// different task name (renamed); the file-side artifacts are keyed by
    /// the stable id and were already overwritten by this very save.
    /// </summary>
    private void RemoveStaleTask(string id, string newTaskName)
    {
        // This runs before UpsertItem, so the list still holds the previous entry for this id with
        // its old task name. A non-strict read simply finds nothing when the file is unreadable.
        var old = Load().FirstOrDefault(s => s.FileId == id);
        if (old == null) return;
        // When the name is unchanged, /Create /F has already replaced the old task, so only a
        // renamed task that still exists is deleted.
        if (!string.Equals(old.TaskName, newTaskName, StringComparison.OrdinalIgnoreCase)
            && TaskExists(old.TaskName))
            RunSchtasks(new List<string> { "/Delete", "/F", "/TN", old.TaskName });
    }

    /// <summary>
    /// Opens the battery and availability gates on a registered task, and for
    /// logon-triggered tasks replaces the trigger with a logon trigger for the
    /// current user. Returns false only when an ONLOGON task cannot be patched,
    /// in which case the registration is rolled back.
    /// </summary>
    private static bool HardenTask(string taskName, bool logonTrigger = false)
    {
        try
        {
            // When the definition cannot be read, a non-logon task still counts as a success
            // because its battery patch is optional. A logon task returns false, since it would
            // never fire.
            var q = RunSchtasks(new List<string> { "/Query", "/TN", taskName, "/XML" });
            if (q.code != 0 || string.IsNullOrWhiteSpace(q.stdout))
                return !logonTrigger;
            var xml = q.stdout.Trim();
            // Keeps only the text from the XML declaration on, dropping anything schtasks printed
            // before it.
            var declAt = xml.IndexOf("<?xml", StringComparison.Ordinal);
            if (declAt < 0) return !logonTrigger;
            xml = xml[declAt..];

            // Plain text replacements change only these exact element forms. Any other spelling in
            // the exported XML passes through unchanged.
            var patched = xml.Replace(
                    "<DisallowStartIfOnBatteries>true</DisallowStartIfOnBatteries>",
                    "<DisallowStartIfOnBatteries>false</DisallowStartIfOnBatteries>")
                .Replace(
                    "<StopIfGoingOnBatteries>true</StopIfGoingOnBatteries>",
                    "<StopIfGoingOnBatteries>false</StopIfGoingOnBatteries>");
            // 逃した実行は、端末が利用可能になり次第開始する。
            patched = patched.Contains("<StartWhenAvailable>")
                ? patched.Replace(
                    "<StartWhenAvailable>false</StartWhenAvailable>",
                    "<StartWhenAvailable>true</StartWhenAvailable>")
                : patched.Replace("</Settings>",
                    "    <StartWhenAvailable>true</StartWhenAvailable>\r\n  </Settings>");

            if (logonTrigger)
            {
                var user = System.Security.Principal.WindowsIdentity.GetCurrent().Name;
                var trigger = "<Triggers>\r\n    <LogonTrigger>\r\n      <Enabled>true</Enabled>\r\n" +
                              "      <UserId>" + System.Security.SecurityElement.Escape(user) +
                              "</UserId>\r\n    </LogonTrigger>\r\n  </Triggers>";
                // Replaces the whole Triggers block (the DAILY trigger that BuildTriggerArgs
                // registered for ONLOGON) with one logon trigger for this user. Singleline lets
                // the lazy pattern span lines.
                var swapped = Regex.Replace(patched, @"<Triggers>.*?</Triggers>", trigger,
                    RegexOptions.Singleline);
                // When no Triggers block matched and no logon trigger is already present, the task
                // would keep its daily trigger, so the patch is refused.
                if (swapped == patched && !patched.Contains("<LogonTrigger>"))
                    return false;   // generator changed its output; refuse
                patched = swapped;
            }

            // When there is nothing to change, re-registering is skipped.
            if (patched == xml) return true;

            // A GUID in the temp file name keeps concurrent registrations from sharing a file.
            var tmp = Path.Combine(Path.GetTempPath(), $"inpy-task-{Guid.NewGuid():N}.xml");
            File.WriteAllText(tmp, patched, Encoding.Unicode);   // XML decl says UTF-16
            // /Create /F with /XML replaces the registration under the same name with the patched
            // definition.
            var c = RunSchtasks(new List<string> { "/Create", "/F", "/TN", taskName, "/XML", tmp });
            TryDelete(tmp);
            // Only logon tasks depend on the re-registration succeeding. For others the unpatched
            // task is still usable.
            return logonTrigger ? c.code == 0 : true;    // battery part stays best-effort
        }
        catch { return !logonTrigger; }
    }

    /// <summary>
    /// Registers a folder watch. A task runs every minute, and its launcher runs the user's script
    /// once for each settled file that matches the pattern, then moves that file to processed or
    /// error.
    /// </summary>
    public (bool ok, string message) CreateWatch(string scriptName, string code,
        string watchDir, string pattern, int maxRuntimeMinutes,
        string notifyMode = "none", string? reuseId = null)
    {
        if (string.IsNullOrWhiteSpace(code))
            return (false, Loc.Instance.Get("Sched.EmptyCode"));
        if (string.IsNullOrWhiteSpace(watchDir))
            return (false, Loc.Instance.Get("Sched.BadWatchDir"));
        // Creating a folder that already exists does nothing. A path that cannot be created
        // (invalid or denied) is rejected before any file is written.
        try { Directory.CreateDirectory(watchDir); }
        catch { return (false, Loc.Instance.Get("Sched.BadWatchDir")); }
        if (string.IsNullOrWhiteSpace(pattern)) pattern = "*.*";

        var id = reuseId ?? Guid.NewGuid().ToString("N")[..8];
        var scheduledDir = AppPaths.EnsureDir(AppPaths.ScheduledDir);
        var userFile = Path.Combine(scheduledDir, id + ".py");
        var runFile = Path.Combine(scheduledDir, id + "_run.py");
        var cmdFile = Path.Combine(scheduledDir, id + ".cmd");
        var utf8 = new UTF8Encoding(false);

        File.WriteAllText(userFile, code, utf8);

        // Resolved at registration time; ResyncInterpreterPaths corrects the
        // stored copies when the interpreter moves later.
        var interpreter = _python.ResolveInterpreterPath();
        // Unlike Create, the log here is written by the launcher itself, one START/EXIT section
        // per file.
        var logFile = LogPath(id);
        AppPaths.EnsureDir(AppPaths.LogsDir);
        File.WriteAllText(runFile, BuildWatchLauncher(maxRuntimeMinutes, interpreter,
            userFile, watchDir, pattern, scriptName, logFile, notifyMode), utf8);

        var workspace = AppPaths.EnsureDir(AppPaths.Workspace);
        // The polling task runs every minute but discards its own window --
        // each detected file writes its own log section via the launcher.
        var cmd = "@echo off\r\nchcp 65001 >nul\r\ncd /d \"" + workspace + "\"\r\n" +
                  $"\"{interpreter}\" -u -X utf8 \"{runFile}\" >nul 2>&1\r\n";
        // The wrapper sends the launcher's own output to nul, so the log receives only the
        // sections the launcher writes.
        File.WriteAllText(cmdFile, cmd, utf8);

        var taskName = @"InsightPy\" + Sanitize(scriptName) + "_" + id;
        // MINUTE with /MO 1 and no /ST makes the task fire every minute.
        var r = RunSchtasks(new List<string>
        {
            "/Create", "/F", "/TN", taskName, "/TR", "\"" + cmdFile + "\"",
            "/SC", "MINUTE", "/MO", "1"
        });
        if (r.code != 0)
        {
            if (reuseId == null) { TryDelete(userFile); TryDelete(runFile); TryDelete(cmdFile); }
            return (false, string.IsNullOrWhiteSpace(r.err) ? Loc.Instance.Get("Sched.CreateFailed") : r.err.Trim());
        }
        // The result is ignored because there is no logon trigger to enforce, so only the battery
        // and availability settings are attempted.
        HardenTask(taskName);   // best-effort for the polling task

        if (reuseId != null) RemoveStaleTask(id, taskName);
        // Frequency WATCH with an empty Time tells DescribeFrequency to show the folder and
        // pattern, and tells ComputeNextRun to return null.
        UpsertItem(new ScheduleItem
        {
            TaskName = taskName,
            ScriptName = scriptName,
            Frequency = "WATCH",
            Time = "",
            WatchDir = watchDir,
            WatchPattern = pattern,
            FileId = id,
            MaxRuntimeMinutes = maxRuntimeMinutes,
            NotifyMode = notifyMode,
            CreatedAt = DateTime.Now
        });
        return (true, Loc.Instance.Format("Sched.Created", scriptName));
    }

    /// <summary>
    /// Schedules a whole job: the steps run in order through a launcher
    /// that records the outcome of each run.
    /// </summary>
    public (bool ok, string message) CreateForJob(InsightJob job,
        System.Collections.Generic.IReadOnlyList<(string name, string code)> steps,
        string frequency, string time, string? weekday, int maxRuntimeMinutes,
        string notifyMode = "none", int minuteInterval = 30,
        int monthDay = 1, string? reuseId = null)
    {
        // A job with no steps is refused before its folder is created.
        if (steps.Count == 0)
            return (false, Loc.Instance.Get("Job.NoSteps"));
        if (frequency == "ONLOGON") time = "";
        else
        {
            if (!IsValidTime(time))
                return (false, Loc.Instance.Get("Sched.BadTime"));
            time = NormalizeTime(time);
        }

        var id = reuseId ?? Guid.NewGuid().ToString("N")[..8];
        // A job keeps everything in its own folder, ScheduledDir/id, rather than as id-prefixed
        // files.
        var jobDir = Path.Combine(AppPaths.ScheduledDir, id);
        // On an edit the old folder is removed first, so steps dropped since the last save do not
        // linger. For example, going from 5 steps to 3 would otherwise leave step_04.py and
        // step_05.py behind.
        if (reuseId != null) TryDeleteDir(jobDir);
        AppPaths.EnsureDir(jobDir);
        var utf8 = new UTF8Encoding(false);

        // Steps are written fresh at every registration so the job runs
        // the code that is saved now, not the copy from the day it was
        // scheduled.
        var paths = new List<(string name, string path)>();
        for (int i = 0; i < steps.Count; i++)
        {
            // Steps are numbered from 01 with two digits (step_01.py, step_12.py), so the file
            // names sort in run order up to 99 steps.
            var p = Path.Combine(jobDir, $"step_{i + 1:00}.py");
            File.WriteAllText(p, steps[i].code, utf8);
            paths.Add((steps[i].name, p));
        }

        var interpreter = _python.ResolveInterpreterPath();
        // The run history of a job is keyed by job.Id, not by the schedule id, so the job keeps
        // one history file across re-registrations.
        var runsLog = Path.Combine(AppPaths.JobRunsDir, job.Id + ".jsonl");
        AppPaths.EnsureDir(AppPaths.JobRunsDir);
        var runFile = Path.Combine(jobDir, "jobrun.py");
        File.WriteAllText(runFile, BuildJobLauncher(maxRuntimeMinutes,
            interpreter, paths, job, runsLog, notifyMode), utf8);

        var workspace = AppPaths.EnsureDir(AppPaths.Workspace);
        var logFile = LogPath(id);
        AppPaths.EnsureDir(AppPaths.LogsDir);
        var cmdFile = Path.Combine(jobDir, "run.cmd");
        // The START label shows the step count. For example, a 3-step job named Nightly logs
        // "Nightly (JOB 3)".
        File.WriteAllText(cmdFile, BuildCmd(workspace, logFile, interpreter, runFile,
            $"{Sanitize(job.Name)} (JOB {steps.Count})"), utf8);

        var taskName = @"InsightPy\" + Sanitize(job.Name) + "_" + id;
        var trigger = BuildTriggerArgs(taskName, cmdFile, frequency, time, weekday,
            minuteInterval, monthDay);

        var r = RunSchtasks(trigger);
        if (r.code != 0)
        {
            // Only a new id removes the folder. With reuseId the existing task still runs run.cmd
            // inside it.
            if (reuseId == null) TryDeleteDir(jobDir);
            return (false, string.IsNullOrWhiteSpace(r.err) ? Loc.Instance.Get("Sched.CreateFailed") : r.err.Trim());
        }
        // The same rollback as in Create: a logon task that cannot be given its logon trigger is
        // deleted rather than left to never fire.
        if (!HardenTask(taskName, logonTrigger: frequency == "ONLOGON"))
        {
            RunSchtasks(new List<string> { "/Delete", "/F", "/TN", taskName });
            if (reuseId == null) TryDeleteDir(jobDir);
            return (false, Loc.Instance.Get("Sched.OnLogonFailed"));
        }
        if (reuseId != null) RemoveStaleTask(id, taskName);

        // A non-empty JobId marks the item as a job, which makes ResyncInterpreterPaths look for
        // run.cmd and jobrun.py in the job folder.
        UpsertItem(new ScheduleItem
        {
            TaskName = taskName,
            ScriptName = job.Name,
            Frequency = frequency,
            Time = time,
            Weekday = frequency == "WEEKLY" ? (weekday ?? "MON") : null,
            FileId = id,
            MaxRuntimeMinutes = maxRuntimeMinutes,
            JobId = job.Id,
            StepCount = steps.Count,
            NotifyMode = notifyMode,
            MinuteInterval = minuteInterval,
            MonthDay = monthDay,
            CreatedAt = DateTime.Now
        });
        return (true, Loc.Instance.Format("Sched.Created", job.Name));
    }


    /// <summary>
    /// Removes the task first. If schtasks refuses, the method returns before any file or list
    /// entry is touched.
    /// </summary>
    public (bool ok, string message) Delete(ScheduleItem item)
    {
        // A task that no longer exists in the scheduler does not block the cleanup of its files
        // and its entry.
        if (TaskExists(item.TaskName))
        {
            var r = RunSchtasks(new List<string> { "/Delete", "/F", "/TN", item.TaskName });
            if (r.code != 0)
                return (false, string.IsNullOrWhiteSpace(r.err) ? Loc.Instance.Get("Orch.ChangeFailed") : r.err.Trim());
        }

        // Both layouts are cleared because the item may be a script, a watch or a job. TryDelete
        // and TryDeleteDir skip paths that do not exist.
        TryDelete(Path.Combine(AppPaths.ScheduledDir, item.FileId + ".py"));
        TryDelete(Path.Combine(AppPaths.ScheduledDir, item.FileId + "_run.py"));
        TryDelete(Path.Combine(AppPaths.ScheduledDir, item.FileId + ".cmd"));
        TryDeleteDir(Path.Combine(AppPaths.ScheduledDir, item.FileId));
        // Removes the log, its rotated .old copy and the run history that the one-step launcher of
        // Create writes.
        TryDelete(LogPath(item.FileId));
        TryDelete(LogPath(item.FileId) + ".old");
        TryDelete(Path.Combine(AppPaths.JobRunsDir, ScriptRunsId(item.FileId) + ".jsonl"));

        // Strict reload, so an unreadable list is not replaced. Entries are matched by task name.
        var all = Load(strict: true);
        all.RemoveAll(s => s.TaskName == item.TaskName);
        SaveAll(all);
        return (true, Loc.Instance.Get("Sched.Deleted"));
    }

    public (bool ok, string message) RunNow(ScheduleItem item)
    {
        // /Run starts the task at once, independent of its trigger. A task that is already running
        // is left to the scheduler's own rules.
        var r = RunSchtasks(new List<string> { "/Run", "/TN", item.TaskName });
        if (r.code != 0)
            return (false, string.IsNullOrWhiteSpace(r.err) ? Loc.Instance.Get("Orch.RunFailed") : r.err.Trim());
        return (true, Loc.Instance.Format("Orch.RanNow", item.ScriptName));
    }

    // --- COM access to the Task Scheduler service ---
    // schtasks.exe has no "is running?" switch, so we ask the service
    // directly and read the registered task's State.

    private static object? GetComTask(string taskName)
    {
        try
        {
            // Late-bound COM through dynamic, so no interop assembly is referenced. Any failure
            // along the way yields null.
            var t = Type.GetTypeFromProgID("Schedule.Service");
            if (t == null) return null;
            dynamic svc = Activator.CreateInstance(t)!;
            svc.Connect();
            // Splits the full task name at its last backslash. For example,
            // "InsightPy\Report_1a2b3c4d" gives folder "\InsightPy" and name "Report_1a2b3c4d",
            // and a name without a backslash is looked up in the root folder "\".
            int i = taskName.LastIndexOf('\\');
            string folder = i > 0 ? "\\" + taskName[..i] : "\\";
            string name = i > 0 ? taskName[(i + 1)..] : taskName;
            dynamic f = svc.GetFolder(folder);
            return f.GetTask(name);
        }
        catch { return null; }
    }

    public bool IsTaskRunning(ScheduleItem item)
    {
        try
        {
            dynamic? task = GetComTask(item.TaskName);
            // A missing task or a failed COM call reads as not running.
            return task != null && (int)task.State == 4;   // TASK_STATE_RUNNING
        }
        catch { return false; }
    }

    /// <summary>Stops a task's running instance.</summary>
    public (bool ok, string message) StopRun(ScheduleItem item)
    {
        try
        {
            dynamic? task = GetComTask(item.TaskName);
            if (task == null) return (false, Loc.Instance.Get("Orch.StopFailed"));
            // Stops the running instance through COM. The registration and its triggers stay as
            // they are.
            task.Stop(0);
            return (true, Loc.Instance.Get("Orch.StopDone"));
        }
        catch { return (false, Loc.Instance.Get("Orch.StopFailed")); }
    }

    public (bool ok, string message) SetEnabled(ScheduleItem item, bool enabled)
    {
        // Turns the task on or off in the scheduler first, and updates the stored list only when
        // that succeeds.
        var flag = enabled ? "/ENABLE" : "/DISABLE";
        var r = RunSchtasks(new List<string> { "/Change", "/TN", item.TaskName, flag });
        if (r.code != 0)
            return (false, string.IsNullOrWhiteSpace(r.err) ? Loc.Instance.Get("Orch.ChangeFailed") : r.err.Trim());

        var all = Load(strict: true);
        var entry = all.FirstOrDefault(s => s.TaskName == item.TaskName);
        // A manual change always clears DisabledByGate, so EnableAllForGate will not switch back
        // on a task the user turned off.
        if (entry != null) { entry.Enabled = enabled; entry.DisabledByGate = false; SaveAll(all); }
        // The caller's copy is updated too, so it matches the saved entry without a reload.
        item.Enabled = enabled;
        item.DisabledByGate = false;
        return (true, Loc.Instance.Get(enabled ? "Orch.Enabled" : "Orch.Disabled"));
    }

    /// <summary>Disables every enabled task and marks it as disabled by the gate.</summary>
    public int DisableAllForGate()
    {
        int count = 0;
        // Reads the list once without strict mode, while MarkEnabled reloads and saves the file
        // for each task it changes. The count includes only tasks that schtasks confirmed as
        // disabled.
        foreach (var item in Load())
        {
            if (!item.Enabled) continue;
            try
            {
                var r = RunSchtasks(new List<string> { "/Change", "/TN", item.TaskName, "/DISABLE" });
                if (r.code == 0) { MarkEnabled(item.TaskName, false); count++; }
            }
            catch
            {
                // When schtasks cannot be started, the entry is still marked as disabled by the
                // gate. This makes a later EnableAllForGate try to enable it.
                MarkEnabled(item.TaskName, false);
            }
        }
        return count;
    }

    public int EnableAllForGate()
    {
        int count = 0;
        foreach (var item in Load())
        {
            // Only tasks that the gate turned off come back on. Tasks the user disabled through
            // SetEnabled keep DisabledByGate false and are skipped.
            if (item.Enabled || !item.DisabledByGate) continue;
            try
            {
                if (RunSchtasks(new List<string> { "/Change", "/TN", item.TaskName, "/ENABLE" }).code == 0)
                {
                    MarkEnabled(item.TaskName, true);
                    count++;
                }
            }
            catch { }
        }
        return count;
    }

    /// <summary>
    /// DisabledByGate mirrors the flag: disabling sets it and enabling clears it. An entry that is
    /// no longer in the list is ignored.
    /// </summary>
    private void MarkEnabled(string taskName, bool enabled)
    {
        var all = Load(strict: true);
        var entry = all.FirstOrDefault(s => s.TaskName == taskName);
        if (entry == null) return;
        entry.Enabled = enabled;
        entry.DisabledByGate = !enabled;
        SaveAll(all);
    }

    /// <summary>
    /// Builds the launcher that runs a job's steps in order through the
    /// interpreter with the asset environment, retries failing steps per the
    /// job's policy, writes one job-run record (Trigger scheduled) and
    /// optionally notifies. A hung run is stopped only when a runtime limit
    /// is set.
    /// </summary>
    private static string BuildJobLauncher(int maxMinutes, string interpreter,
        IReadOnlyList<(string name, string path)> steps, InsightJob job,
        string runsLogPath, string notifyMode)
    {
        // Minutes become watchdog seconds. For example, 30 gives 1800, and 0 or below gives 0,
        // which starts no watchdog.
        int timeoutSec = maxMinutes > 0 ? maxMinutes * 60 : 0;

        // Negative retry counts and waits are raised to 0. The anonymous object becomes the JSON
        // on the CFG line.
        var cfg = new
        {
            interp = interpreter,
            steps = steps.Select(s => new { name = s.name, path = s.path }).ToArray(),
            jobId = job.Id,
            jobName = job.Name,
            stopOnError = job.StopOnError,
            retry = Math.Max(0, job.RetryCount),
            retryWait = Math.Max(0, job.RetryIntervalSec),
            notify = notifyMode,
            runsLog = runsLogPath,
            timeout = timeoutSec,
            assets = AppPaths.AssetsFile
        };

        var sb = new StringBuilder();
        sb.Append("import os, sys, subprocess, time, json, threading, base64, ctypes, datetime\n");
        sb.Append("from ctypes import wintypes\n");
        // The raw triple-quoted string keeps the JSON's escaped backslashes (C:\\x) intact for
        // json.loads. ResyncCfgInterp later finds and rewrites this exact line.
        sb.Append("CFG = json.loads(r'''" + JsonConvert.SerializeObject(cfg) + "''')\n");
        // A ctypes copy of the Win32 DATA_BLOB structure, used to pass bytes to and from
        // CryptUnprotectData.
        sb.Append("class _BLOB(ctypes.Structure):\n");
        sb.Append("    _fields_ = [('cbData', wintypes.DWORD), ('pbData', ctypes.POINTER(ctypes.c_char))]\n");
        sb.Append("def _dpapi(b64):\n");
        sb.Append("    try:\n");
        sb.Append("        raw = base64.b64decode(b64)\n");
        sb.Append("        bi = _BLOB(len(raw), ctypes.cast(ctypes.create_string_buffer(raw, len(raw)), ctypes.POINTER(ctypes.c_char)))\n");
        sb.Append("        bo = _BLOB()\n");
        // Decrypts a base64 value with the Windows data protection API and frees the returned
        // buffer with LocalFree. Any failure returns an empty string, so a secret that cannot be
        // decrypted becomes an empty variable.
        sb.Append("        if ctypes.windll.crypt32.CryptUnprotectData(ctypes.byref(bi), None, None, None, None, 0, ctypes.byref(bo)):\n");
        sb.Append("            buf = ctypes.create_string_buffer(bo.cbData)\n");
        sb.Append("            ctypes.memmove(buf, bo.pbData, bo.cbData)\n");
        sb.Append("            ctypes.windll.kernel32.LocalFree(bo.pbData)\n");
        sb.Append("            return buf.raw.decode('utf-8')\n");
        sb.Append("    except Exception:\n");
        sb.Append("        pass\n");
        sb.Append("    return ''\n");
        // Upper-cases the name and replaces every non-alphanumeric character with an underscore.
        // For example, "api key" becomes INSIGHTPY_API_KEY.
        sb.Append("def _envname(n):\n    return 'INSIGHTPY_' + ''.join(c if c.isalnum() else '_' for c in n.strip().upper())\n");
        sb.Append("try:\n");
        // Every asset becomes an environment variable before any step runs, and the steps inherit
        // these variables. A missing or unreadable assets file is skipped.
        sb.Append("    with open(CFG['assets'], encoding='utf-8') as _f:\n");
        sb.Append("        for _a in json.load(_f):\n");
        sb.Append("            _n = (_a.get('Name') or '').strip()\n");
        sb.Append("            if not _n: continue\n");
        sb.Append("            _v = _dpapi(_a.get('ValueEnc') or '') if _a.get('Secret') else (_a.get('Value') or '')\n");
        sb.Append("            os.environ[_envname(_n)] = _v\n");
        sb.Append("except Exception:\n    pass\n");
        // _notify reads its settings from the variables just set. For example, an asset named
        // "mail host" becomes INSIGHTPY_MAIL_HOST.
        sb.Append(BuildNotifyBlock());
        sb.Append("_started = datetime.datetime.now(); _t0all = time.time()\n");
        sb.Append("_results = []; _ok = 0; _status = 'Completed'\n");
        // The daemon thread sleeps for the limit and cannot keep the launcher alive once all steps
        // have finished.
        sb.Append("if CFG['timeout'] > 0:\n");
        sb.Append("    def _wd():\n");
        sb.Append("        time.sleep(CFG['timeout'])\n");
        sb.Append("        try:\n");
        // On timeout the launcher records a Timeout run that holds the steps finished so far, and
        // notifies when failures are to be reported.
        sb.Append("            _rec = {'JobId': CFG['jobId'], 'JobName': CFG['jobName'], 'StartedAt': _started.isoformat(), 'FinishedAt': datetime.datetime.now().isoformat(), 'Trigger': 'scheduled', 'Result': 'Timeout', 'OkCount': _ok, 'Total': len(CFG['steps']), 'DurationMs': int((time.time()-_t0all)*1000), 'Steps': list(_results)}\n");
        sb.Append("            os.makedirs(os.path.dirname(CFG['runsLog']), exist_ok=True)\n");
        sb.Append("            with open(CFG['runsLog'], 'a', encoding='utf-8') as _f:\n");
        sb.Append("                _f.write(json.dumps(_rec, ensure_ascii=False) + '\\n')\n");
        sb.Append("        except Exception:\n            pass\n");
        sb.Append("        try:\n");
        sb.Append("            if CFG['notify'] in ('failure', 'always'):\n");
        sb.Append("                _notify('FAILED: ' + CFG['jobName'] + ' [Timeout] on ' + (os.environ.get('COMPUTERNAME') or '') + ' at ' + datetime.datetime.now().strftime('%Y/%m/%d %H:%M'))\n");
        sb.Append("        except Exception:\n            pass\n");
        // os._exit ends the launcher at once, without running the code that writes the normal run
        // record.
        sb.Append("        os._exit(124)\n");
        sb.Append("    threading.Thread(target=_wd, daemon=True).start()\n");
        sb.Append("for _s in CFG['steps']:\n");
        sb.Append("    _t0 = time.time()\n");
        sb.Append("    _rc = 1; _tries = 0\n");
        // retry=2 allows up to 3 attempts, with retryWait seconds between them and no wait after
        // the last one.
        sb.Append("    for _a in range(CFG['retry'] + 1):\n");
        sb.Append("        _tries = _a + 1\n");
        sb.Append("        try:\n");
        // Each step runs as its own interpreter process and inherits the launcher's stdout and
        // stderr, which the wrapper appends to the log.
        sb.Append("            _rc = subprocess.run([CFG['interp'], '-u', '-X', 'utf8', _s['path']], env=os.environ.copy()).returncode\n");
        sb.Append("        except Exception as _e:\n");
        sb.Append("            sys.stderr.write(str(_e) + '\\n'); _rc = 1\n");
        sb.Append("        if _rc == 0: break\n");
        sb.Append("        if _a < CFG['retry']:\n");
        sb.Append("            sys.stdout.write('[retry] ' + _s['name'] + ' exit ' + str(_rc) + ' -> retry ' + str(_a + 1) + '/' + str(CFG['retry']) + ' in ' + str(CFG['retryWait']) + 's\\n'); sys.stdout.flush()\n");
        sb.Append("            time.sleep(CFG['retryWait'])\n");
        sb.Append("    _dur = int((time.time()-_t0)*1000)\n");
        sb.Append("    _good = (_rc == 0)\n");
        sb.Append("    if _good: _ok += 1\n");
        sb.Append("    _results.append({'Name': _s['name'], 'ExitCode': _rc, 'DurationMs': _dur, 'Ok': _good, 'TimedOut': False, 'Attempts': _tries})\n");
        sb.Append("    sys.stdout.write('[step] ' + _s['name'] + ' -> exit ' + str(_rc) + ' (' + str(_dur) + ' ms, try ' + str(_tries) + ')\\n'); sys.stdout.flush()\n");
        // With stopOnError, the remaining steps never run and are absent from Steps, so the
        // record's Total can exceed its number of step entries.
        sb.Append("    if (not _good) and CFG['stopOnError']:\n        _status = 'StoppedOnError'; break\n");
        sb.Append("_rec = {'JobId': CFG['jobId'], 'JobName': CFG['jobName'], 'StartedAt': _started.isoformat(), 'FinishedAt': datetime.datetime.now().isoformat(), 'Trigger': 'scheduled', 'Result': _status, 'OkCount': _ok, 'Total': len(CFG['steps']), 'DurationMs': int((time.time()-_t0all)*1000), 'Steps': _results}\n");
        sb.Append("try:\n");
        sb.Append("    os.makedirs(os.path.dirname(CFG['runsLog']), exist_ok=True)\n");
        sb.Append("    with open(CFG['runsLog'], 'a', encoding='utf-8') as _f:\n");
        sb.Append("        _f.write(json.dumps(_rec, ensure_ascii=False) + '\\n')\n");
        sb.Append("except Exception:\n    pass\n");
        // A run also counts as failed when it completed with a failing step. For example, with
        // stopOnError off and 2 of 3 steps ok, Result is Completed but the exit code is 1.
        sb.Append("_failed = (_status != 'Completed') or (_ok < len(CFG['steps']))\n");
        sb.Append("if CFG['notify'] == 'always' or (CFG['notify'] == 'failure' and _failed):\n");
        sb.Append("    _notify(('FAILED: ' if _failed else 'OK: ') + CFG['jobName'] + ' [' + _status + '] ' + str(_ok) + '/' + str(len(CFG['steps'])) + ' steps on ' + (os.environ.get('COMPUTERNAME') or '') + ' at ' + datetime.datetime.now().strftime('%Y/%m/%d %H:%M'))\n");
        // This exit code is what the wrapper writes on its EXIT line and what GetLastRun reports.
        sb.Append("sys.exit(0 if not _failed else 1)\n");
        return sb.ToString();
    }

    /// <summary>
    /// Notification helper shared by the launchers: POSTs the message to a
    /// webhook if set, and/or sends mail over SMTP. Every failure is
    /// swallowed -- a broken webhook or unreachable relay never changes
    /// the job's recorded exit code.
    /// </summary>
    private static string BuildNotifyBlock()
    {
        var sb = new StringBuilder();
        // The webhook and mail are tried independently, each only when its variable is set, and
        // each error is contained in its own try block.
        sb.Append("def _notify(msg):\n");
        sb.Append("    _wh = os.environ.get('INSIGHTPY_SLACK_WEBHOOK')\n");
        sb.Append("    if _wh:\n");
        sb.Append("        try:\n");
        sb.Append("            import urllib.request\n");
        sb.Append("            _rq = urllib.request.Request(_wh, data=json.dumps({'text': msg}).encode('utf-8'), headers={'Content-Type': 'application/json'})\n");
        sb.Append("            urllib.request.urlopen(_rq, timeout=10)\n");
        sb.Append("        except Exception:\n");
        sb.Append("            pass\n");
        sb.Append("    _host = os.environ.get('INSIGHTPY_MAIL_HOST')\n");
        sb.Append("    if _host:\n");
        sb.Append("        try:\n");
        sb.Append("            import smtplib\n");
        sb.Append("            from email.mime.text import MIMEText\n");
        // Defaults: port 587, sender taken from the user name, and recipient taken from the
        // sender.
        sb.Append("            _port = int(os.environ.get('INSIGHTPY_MAIL_PORT') or 587)\n");
        sb.Append("            _user = os.environ.get('INSIGHTPY_MAIL_USER') or ''\n");
        sb.Append("            _pw = os.environ.get('INSIGHTPY_MAIL_PASS') or ''\n");
        sb.Append("            _frm = os.environ.get('INSIGHTPY_MAIL_FROM') or _user\n");
        sb.Append("            _to = os.environ.get('INSIGHTPY_MAIL_TO') or _frm\n");
        sb.Append("            _m = MIMEText(msg, _charset='utf-8')\n");
        // The subject carries the first line of the message, cut to 80 characters.
        sb.Append("            _m['Subject'] = '[InsightPy] ' + msg.splitlines()[0][:80]\n");
        sb.Append("            _m['From'] = _frm; _m['To'] = _to\n");
        sb.Append("            _s = smtplib.SMTP(_host, _port, timeout=15)\n");
        sb.Append("            try:\n");
        sb.Append("                _s.ehlo()\n");
        // Port 25 skips STARTTLS. On other ports a failed STARTTLS is ignored and sending
        // continues. The login goes only over TLS, so without it the mail is sent without one.
        sb.Append("                _tls = False\n");
        sb.Append("                if _port != 25:\n");
        sb.Append("                    try:\n");
        sb.Append("                        _s.starttls(); _s.ehlo(); _tls = True\n");
        sb.Append("                    except Exception:\n");
        sb.Append("                        pass\n");
        sb.Append("                if _user and _tls:\n");
        sb.Append("                    _s.login(_user, _pw)\n");
        // INSIGHTPY_MAIL_TO may list several addresses separated by commas, and each one is
        // trimmed.
        sb.Append("                _s.sendmail(_frm, [_x.strip() for _x in _to.split(',')], _m.as_string())\n");
        sb.Append("            finally:\n");
        // quit runs even when sending fails, so the SMTP connection is closed.
        sb.Append("                _s.quit()\n");
        sb.Append("        except Exception:\n");
        sb.Append("            pass\n");
        return sb.ToString();
    }

    private static string BuildWatchLauncher(int maxMinutes, string interpreter,
        string userFile, string watchDir, string pattern, string scriptName, string logFile,
        string notifyMode = "none")
    {
        // The launcher runs every minute, so the limit applies to one scan and covers all the
        // files that scan finds.
        int timeoutSec = maxMinutes > 0 ? maxMinutes * 60 : 0;
        var cfg = new
        {
            interp = interpreter,
            user = userFile,
            watch = watchDir,
            pattern,
            name = scriptName,
            log = logFile,
            notify = notifyMode,
            timeout = timeoutSec,
            assets = AppPaths.AssetsFile
        };
        var sb = new StringBuilder();
        sb.Append("import os, sys, time, json, fnmatch, shutil, subprocess, threading, datetime, base64, ctypes\n");
        sb.Append("from ctypes import wintypes\n");
        sb.Append("CFG = json.loads(r'''" + JsonConvert.SerializeObject(cfg) + "''')\n");
        // Keep the log bounded: roll it over once it passes 2 MB.
        sb.Append("try:\n");
        // Rollover happens at the start of every scan, before anything is appended. A missing log
        // raises OSError and is ignored.
        sb.Append("    if os.path.getsize(CFG['log']) > 2097152:\n");
        sb.Append("        os.replace(CFG['log'], CFG['log'] + '.old')\n");
        sb.Append("except OSError:\n    pass\n");
        sb.Append("class _BLOB(ctypes.Structure):\n");
        sb.Append("    _fields_ = [('cbData', wintypes.DWORD), ('pbData', ctypes.POINTER(ctypes.c_char))]\n");
        sb.Append("def _dpapi(b64):\n");
        sb.Append("    try:\n");
        sb.Append("        raw = base64.b64decode(b64)\n");
        sb.Append("        bi = _BLOB(len(raw), ctypes.cast(ctypes.create_string_buffer(raw, len(raw)), ctypes.POINTER(ctypes.c_char)))\n");
        sb.Append("        bo = _BLOB()\n");
        sb.Append("        if ctypes.windll.crypt32.CryptUnprotectData(ctypes.byref(bi), None, None, None, None, 0, ctypes.byref(bo)):\n");
        sb.Append("            buf = ctypes.create_string_buffer(bo.cbData)\n");
        sb.Append("            ctypes.memmove(buf, bo.pbData, bo.cbData)\n");
        sb.Append("            ctypes.windll.kernel32.LocalFree(bo.pbData)\n");
        sb.Append("            return buf.raw.decode('utf-8')\n");
        sb.Append("    except Exception:\n");
        sb.Append("        pass\n");
        sb.Append("    return ''\n");
        sb.Append("def _envname(n):\n    return 'INSIGHTPY_' + ''.join(c if c.isalnum() else '_' for c in n.strip().upper())\n");
        sb.Append("try:\n");
        sb.Append("    with open(CFG['assets'], encoding='utf-8') as _f:\n");
        sb.Append("        for _a in json.load(_f):\n");
        sb.Append("            _n = (_a.get('Name') or '').strip()\n");
        sb.Append("            if not _n: continue\n");
        sb.Append("            _v = _dpapi(_a.get('ValueEnc') or '') if _a.get('Secret') else (_a.get('Value') or '')\n");
        sb.Append("            os.environ[_envname(_n)] = _v\n");
        sb.Append("except Exception:\n    pass\n");
        sb.Append(BuildNotifyBlock());
        // On timeout there is no run record to write, only an optional notification before
        // exiting.
        sb.Append("if CFG['timeout'] > 0:\n");
        sb.Append("    def _wd():\n");
        sb.Append("        time.sleep(CFG['timeout'])\n");
        sb.Append("        try:\n");
        sb.Append("            if CFG['notify'] in ('failure', 'always'):\n");
        sb.Append("                _notify('FAILED: ' + CFG['name'] + ' (watch, timeout) on ' + (os.environ.get('COMPUTERNAME') or '') + ' at ' + datetime.datetime.now().strftime('%Y/%m/%d %H:%M'))\n");
        sb.Append("        except Exception:\n            pass\n");
        sb.Append("        os._exit(124)\n");
        sb.Append("    threading.Thread(target=_wd, daemon=True).start()\n");
        sb.Append("_watch = CFG['watch']\n");
        sb.Append("try:\n");
        // Names are sorted so files are processed in name order. An unreadable or vanished folder
        // ends the scan quietly with exit 0.
        sb.Append("    _names = sorted(os.listdir(_watch))\n");
        sb.Append("except OSError:\n");
        sb.Append("    sys.exit(0)\n");
        sb.Append("_files = []\n");
        sb.Append("for _n in _names:\n");
        sb.Append("    _p = os.path.join(_watch, _n)\n");
        sb.Append("    if not os.path.isfile(_p): continue\n");
        // Matching is case-insensitive because both the name and the pattern are lowered.
        // Subfolders, including processed and error, fail the isfile check.
        sb.Append("    if not fnmatch.fnmatch(_n.lower(), CFG['pattern'].lower()): continue\n");
        sb.Append("    try:\n");
        // Skips a file modified in the last 2 seconds, or one that cannot be opened for reading,
        // since it may still be being written. The next scan a minute later tries it again.
        sb.Append("        if time.time() - os.path.getmtime(_p) < 2: continue\n");
        sb.Append("        with open(_p, 'rb'):\n            pass\n");
        sb.Append("    except OSError:\n        continue\n");
        sb.Append("    _files.append(_p)\n");
        // The processed and error folders are created only once there is a file to move.
        sb.Append("if not _files:\n    sys.exit(0)\n");
        sb.Append("_proc = os.path.join(_watch, 'processed')\n");
        sb.Append("_errd = os.path.join(_watch, 'error')\n");
        sb.Append("os.makedirs(_proc, exist_ok=True); os.makedirs(_errd, exist_ok=True)\n");
        sb.Append("def _log(line):\n");
        sb.Append("    with open(CFG['log'], 'a', encoding='utf-8') as _f:\n        _f.write(line + '\\n')\n");
        sb.Append("def _now():\n    return datetime.datetime.now().strftime('%Y/%m/%d %H:%M:%S')\n");
        // A name that already exists in the target folder gets a timestamp suffix before its
        // extension, so earlier files are never overwritten.
        sb.Append("def _move(src, dstdir):\n");
        sb.Append("    _b = os.path.basename(src); _d = os.path.join(dstdir, _b)\n");
        sb.Append("    if os.path.exists(_d):\n");
        sb.Append("        _s, _e = os.path.splitext(_b)\n");
        sb.Append("        _d = os.path.join(dstdir, _s + datetime.datetime.now().strftime('_%Y%m%d_%H%M%S%f') + _e)\n");
        sb.Append("    shutil.move(src, _d); return _d\n");
        sb.Append("_worst = 0\n");
        sb.Append("for _p in _files:\n");
        sb.Append("    _log('')\n");
        sb.Append("    _log('[' + _now() + '] ==== START ' + CFG['name'] + ' (WATCH ' + os.path.basename(_p) + ') ====')\n");
        sb.Append("    _env = os.environ.copy()\n");
        // The script learns which file triggered it from these two variables: the full path and
        // the bare name.
        sb.Append("    _env['INSIGHTPY_TRIGGER_FILE'] = _p\n");
        sb.Append("    _env['INSIGHTPY_TRIGGER_NAME'] = os.path.basename(_p)\n");
        sb.Append("    try:\n");
        sb.Append("        with open(CFG['log'], 'a', encoding='utf-8') as _lf:\n");
        // The script's output goes straight into the log between this file's START and EXIT lines.
        sb.Append("            _rc = subprocess.run([CFG['interp'], '-u', '-X', 'utf8', CFG['user']], env=_env, stdout=_lf, stderr=_lf).returncode\n");
        sb.Append("    except Exception as _e:\n");
        sb.Append("        _log(str(_e)); _rc = 1\n");
        sb.Append("    try:\n");
        // Exit 0 sends the file to processed and anything else to error. Moving it takes the file
        // out of the next scan either way.
        sb.Append("        _dst = _move(_p, _proc if _rc == 0 else _errd)\n");
        sb.Append("        _log('[' + _now() + '] -> ' + os.path.basename(os.path.dirname(_dst)) + '\\\\' + os.path.basename(_dst))\n");
        sb.Append("    except Exception as _e:\n");
        sb.Append("        _log('[InsightPy] move failed: ' + str(_e))\n");
        sb.Append("    _log('[' + _now() + '] ==== EXIT ' + str(_rc) + ' ====')\n");
        // The launcher exits with the highest exit code of the batch. For example, exit codes 0
        // and 2 give 2.
        sb.Append("    _worst = max(_worst, _rc)\n");
        sb.Append("if CFG['notify'] == 'always' or (CFG['notify'] == 'failure' and _worst != 0):\n");
        sb.Append("    _notify(('FAILED: ' if _worst != 0 else 'OK: ') + CFG['name'] + ' (watch) ' + str(len(_files)) + ' file(s) on ' + (os.environ.get('COMPUTERNAME') or '') + ' at ' + _now())\n");
        sb.Append("sys.exit(_worst)\n");
        return sb.ToString();
    }

    /// <summary>
    /// Rewrites the interpreter path inside already-registered helper files
    /// (.cmd and launcher .py) so that scheduled tasks follow the current
    /// python environment. Registered files are written once and otherwise
    /// never updated, so an environment change would leave stale paths behind.
    /// Returns the number of files rewritten (0 if nothing needed fixing).
    /// </summary>
    public int ResyncInterpreterPaths()
    {
        // An empty or relative interpreter path is not written into any file, and 0 files are
        // reported.
        var current = _python.ResolveInterpreterPath();
        if (string.IsNullOrEmpty(current) || !Path.IsPathRooted(current))
            return 0;

        int fixedCount = 0;
        foreach (var item in Load())
        {
            // Job-launcher tasks store their files in a per-job folder;
            // single-script tasks keep them next to the (data) file.
            string[] files = !string.IsNullOrEmpty(item.JobId)
                ? new[] { Path.Combine(AppPaths.ScheduledDir, item.FileId, "run.cmd"),
                          Path.Combine(AppPaths.ScheduledDir, item.FileId, "jobrun.py") }
                : new[] { Path.Combine(AppPaths.ScheduledDir, item.FileId + ".cmd"),
                          Path.Combine(AppPaths.ScheduledDir, item.FileId + "_run.py") };
            foreach (var file in files)
            {
                try
                {
                    if (!File.Exists(file)) continue;
                    var original = File.ReadAllText(file);
                    // .cmd files get their quoted interpreter path replaced. Launcher .py files
                    // get the interp value in their CFG JSON replaced.
                    string? updated = file.EndsWith(".cmd", StringComparison.OrdinalIgnoreCase)
                        ? ResyncCmd(original, current)
                        : ResyncCfgInterp(original, current);
                    // null means the file already used the current interpreter or could not be
                    // parsed, so it is neither rewritten nor counted.
                    if (updated == null) continue;
                    File.WriteAllText(file, updated, new UTF8Encoding(false));
                    fixedCount++;
                }
                catch { }
            }
        }
        return fixedCount;
    }

    // .cmd body: rewrite the quoted python path if it differs from current.
    private static string? ResyncCmd(string text, string current)
    {
        bool changed = false;
        // Replaces each quoted path that ends in python or pythonw, with or without .exe. A quoted
        // launcher path such as "...\1a2b3c4d_run.py" does not match and is left alone.
        string result = CmdPythonPath.Replace(text, m =>
        {
            if (string.Equals(m.Groups[1].Value, current, StringComparison.OrdinalIgnoreCase))
                return m.Value;
            changed = true;
            return "\"" + current + "\"";
        });
        // Returning null when nothing differs lets the caller skip the write and the count.
        return changed ? result : null;
    }

    // Launcher .py: the interpreter lives in CFG = json.loads(r'''...''').
    // Rewrite just that value.
    private static string? ResyncCfgInterp(string text, string current)
    {
        var m = CfgLine.Match(text);
        if (!m.Success) return null;
        try
        {
            // Only the interp key is edited. The other keys, including steps and timeout, keep
            // their values.
            var obj = JObject.Parse(m.Groups[1].Value);
            if (string.Equals((string?)obj["interp"], current, StringComparison.OrdinalIgnoreCase))
                return null;
            obj["interp"] = current;
            // Formatting.None keeps the JSON on one line, so the regenerated line still matches
            // CfgLine on the next resync.
            var newLine = "CFG = json.loads(r'''" + obj.ToString(Formatting.None) + "''')";
            // Splices the new line in at the match position and leaves the rest of the launcher
            // untouched.
            return text[..m.Index] + newLine + text[(m.Index + m.Length)..];
        }
        catch { return null; }
    }

    public static string DescribeFrequency(ScheduleItem s)
    {
        // A WATCH item shows its folder and pattern joined by a backslash. Unknown frequencies
        // read as daily.
        return s.Frequency switch
        {
            "WEEKDAYS" => Loc.Instance.Get("Sched.Weekdays"),
            "WEEKLY" => Loc.Instance.Get("Sched.Weekly") + " (" + s.Weekday + ")",
            "HOURLY" => Loc.Instance.Get("Sched.Hourly"),
            "MINUTE" => Loc.Instance.Format("Orch.FreqEveryNMin", s.MinuteInterval),
            "MONTHLY" => Loc.Instance.Format("Orch.FreqMonthly", s.MonthDay),
            "ONLOGON" => Loc.Instance.Get("Sched.OnLogon"),
            "WATCH" => $"{Loc.Instance.Get("Sched.Watch")} ({s.WatchDir}\\{s.WatchPattern})",
            _ => Loc.Instance.Get("Sched.Daily")
        };
    }

    public static string LogPath(string fileId) =>
        Path.Combine(AppPaths.LogsDir, fileId + ".log");

    public string ReadLog(ScheduleItem item, int maxChars = 20000)
    {
        try
        {
            var file = LogPath(item.FileId);
            if (!File.Exists(file)) return "";
            var text = File.ReadAllText(file);
            // Returns only the tail. For example, a 50,000-character log with the default limit
            // gives its last 20,000 characters.
            return text.Length <= maxChars ? text : text[^maxChars..];
        }
        catch { return ""; }
    }

    public void ClearLog(ScheduleItem item)
    {
        TryDelete(LogPath(item.FileId));
    }

    /// <summary>Last recorded run; a status without a run if the script never ran.</summary>
    public RunStatus GetLastRun(ScheduleItem item)
    {
        // Only the last 8000 characters are searched. A run whose EXIT line lies outside that
        // tail, or a run still in progress, reads as not run.
        var log = ReadLog(item, 8000);
        if (string.IsNullOrEmpty(log)) return new RunStatus(false, "", null);

        var lines = log.Split('\n');
        for (int i = lines.Length - 1; i >= 0; i--)
        {
            var line = lines[i];
            int marker = line.IndexOf("==== EXIT ", StringComparison.Ordinal);
            if (marker >= 0)
            {
                int? exitCode = null;
                // Skips past "==== EXIT " (10 characters). For example, "[date time] ==== EXIT 2
                // ====" leaves "2 ====", and the text before the first space parses to 2.
                var num = line[(marker + 10)..].Trim();
                int space = num.IndexOf(' ');
                if (space > 0 && int.TryParse(num[..space], out var parsed))
                    exitCode = parsed;
                string when = "";
                // The timestamp is the text between the first [ and the first ] on the line, as
                // the wrapper echoes %date% %time%.
                int startAt = line.IndexOf('[');
                int endAt = line.IndexOf(']');
                if (startAt >= 0 && endAt > startAt)
                    when = line[(startAt + 1)..endAt].Trim();
                return new RunStatus(true, when, exitCode);
            }
        }
        return new RunStatus(false, "", null);
    }

    /// <summary>
    /// Estimated next run time for the registered task, or null when the
    /// schedule is not computed (WATCH: fires on file arrival, MINUTE, and
    /// ONLOGON: at logon).
    /// </summary>
    public static DateTime? ComputeNextRun(ScheduleItem item, DateTime now)
    {
        if (!item.Enabled) return null;
        if (item.Frequency == "WATCH" || item.Frequency == "MINUTE" || item.Frequency == "ONLOGON") return null;

        // An HOURLY time is an anchor. Its first run today counts if still ahead; otherwise the
        // next hour at the anchor's minute is used. For example, anchor 09:15 gives 09:15 at 08:00
        // and 14:15 at 13:40.
        if (item.Frequency == "HOURLY")
        {
            if (!TimeSpan.TryParse(item.Time, out var tod)) return null;
            var todayAt = now.Date + tod;
            if (todayAt > now) return todayAt;
            var nextHour = new DateTime(now.Year, now.Month, now.Day, now.Hour, tod.Minutes, 0);
            while (nextHour <= now) nextHour = nextHour.AddHours(1);
            return nextHour;
        }

        // Scans up to 25 months and skips months too short for the day. For example, day 31 at 10
        // April gives 31 May.
        if (item.Frequency == "MONTHLY")
        {
            if (!TimeSpan.TryParse(item.Time, out var tod)) return null;
            int day = Math.Max(1, item.MonthDay);
            var cursor = new DateTime(now.Year, now.Month, 1);
            for (int i = 0; i <= 24; i++)
            {
                var month = cursor.AddMonths(i);
                if (day > DateTime.DaysInMonth(month.Year, month.Month)) continue;
                var c = new DateTime(month.Year, month.Month, day) + tod;
                if (c > now) return c;
            }
            return null;
        }

        if (!TimeSpan.TryParse(item.Time, out var time)) return null;
        var candidate = now.Date + time;
        // Nine days cover any weekly case. For example, WEEKLY FRI at 09:00, checked on a Friday
        // at 10:00, skips today and finds the next Friday at offset 7.
        for (int i = 0; i <= 8; i++)
        {
            var day = candidate.AddDays(i);
            if (day <= now) continue;
            bool ok = item.Frequency switch
            {
                "WEEKDAYS" => day.DayOfWeek != DayOfWeek.Saturday &&
                              day.DayOfWeek != DayOfWeek.Sunday,
                "WEEKLY" => day.DayOfWeek == ParseWeekday(item.Weekday),
                _ => true
            };
            if (ok) return day;
        }
        return null;
    }

    /// <summary>
    /// MON, null and any unrecognized value all map to Monday, matching the MON default used when
    /// registering.
    /// </summary>
    private static DayOfWeek ParseWeekday(string? w) =>
        (w ?? "MON").ToUpperInvariant() switch
        {
            "SUN" => DayOfWeek.Sunday,
            "TUE" => DayOfWeek.Tuesday,
            "WED" => DayOfWeek.Wednesday,
            "THU" => DayOfWeek.Thursday,
            "FRI" => DayOfWeek.Friday,
            "SAT" => DayOfWeek.Saturday,
            _ => DayOfWeek.Monday
        };

    // schtasks.exe writes in the OEM code page (shift_jis on Japanese
    // Windows), so decode its output with that page rather than UTF-8.
    private static readonly Encoding SchtasksEncoding = ResolveOemEncoding();

    /// <summary>
    /// .NET Core exposes OEM code pages only after the code-pages provider is registered. If that
    /// lookup fails, UTF-8 is used.
    /// </summary>
    private static Encoding ResolveOemEncoding()
    {
        try
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            return Encoding.GetEncoding(
                System.Globalization.CultureInfo.CurrentCulture.TextInfo.OEMCodePage);
        }
        catch { return Encoding.UTF8; }
    }

    /// <summary>
    /// Runs schtasks.exe without a window. ArgumentList quotes each argument separately, so names
    /// and paths with spaces arrive intact.
    /// </summary>
    private static (int code, string stdout, string err) RunSchtasks(List<string> args)
    {
        var psi = new ProcessStartInfo
        {
            FileName = "schtasks.exe",
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false,
            CreateNoWindow = true,
            StandardOutputEncoding = SchtasksEncoding,
            StandardErrorEncoding = SchtasksEncoding
        };
        foreach (var a in args) psi.ArgumentList.Add(a);
        using var proc = Process.Start(psi)!;
        // stdout is read asynchronously while stderr is drained, so a full pipe on either side
        // cannot block the child before it exits.
        var stdoutTask = proc.StandardOutput.ReadToEndAsync();
        var stderr = proc.StandardError.ReadToEnd();
        proc.WaitForExit();
        return (proc.ExitCode, stdoutTask.GetAwaiter().GetResult(), stderr);
    }

    /// <summary>
    /// Exit code 0 from /Query means the task exists. Any other code, or a failure to start
    /// schtasks, reads as absent.
    /// </summary>
    private static bool TaskExists(string taskName)
    {
        try { return RunSchtasks(new List<string> { "/Query", "/TN", taskName }).code == 0; }
        catch { return false; }
    }

    /// <summary>
    /// null is treated as an empty string and fails. Minutes must be two digits, so "7:5" is
    /// rejected.
    /// </summary>
    private static bool IsValidTime(string time) =>
        Regex.IsMatch(time ?? "", @"^([01]?\d|2[0-3]):[0-5]\d$");

    // Normalize H:mm input to match the HH:mm format schtasks /QUERY displays.
    private static string NormalizeTime(string time) =>
        TimeSpan.TryParse(time, out var span)
            ? $"{(int)span.TotalHours:00}:{span.Minutes:00}"
            : time;

    /// <summary>
    /// Letters (non-ASCII included), digits, '-' and '_' are kept, and every other character
    /// becomes '_'. For example, "Sales report v2.1" becomes "Sales_report_v2_1". An empty name
    /// falls back to "script", and the result is cut to 40 characters.
    /// </summary>
    private static string Sanitize(string name)
    {
        var cleaned = new string((name ?? "script")
            .Select(c => char.IsLetterOrDigit(c) || c is '-' or '_' ? c : '_').ToArray());
        if (string.IsNullOrWhiteSpace(cleaned)) cleaned = "script";
        return cleaned[..Math.Min(cleaned.Length, 40)];
    }

    /// <summary>
    /// Every registration and resync resolves the interpreter through this instance at call time.
    /// </summary>
    private readonly PythonRuntimeService _python = new PythonRuntimeService();

    /// <summary>
    /// Deletion errors are ignored, so cleanup after a failed registration or a Delete never
    /// throws.
    /// </summary>
    private static void TryDelete(string path)
    {
        try { if (File.Exists(path)) File.Delete(path); } catch { }
    }

    /// <summary>
    /// Deletes the whole folder tree, as used for a job's folder. Errors are ignored.
    /// </summary>
    private static void TryDeleteDir(string dir)
    {
        try { if (Directory.Exists(dir)) Directory.Delete(dir, true); } catch { }
    }
}
