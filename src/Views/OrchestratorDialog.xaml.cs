/*
 * A WPF window that lists the recurring schedules kept by SchedulerService as cards and lets the
 * user create, edit, run, stop, enable, delete and inspect them. A schedule targets either a saved
 * job from JobStore or a single script from ScriptStore. Add_Click creates new schedules,
 * EnterEdit switches the same form into edit mode by setting _editing, and Recreate re-saves an
 * existing schedule under its FileId with the current code. _selected decides which log the lower
 * pane shows. RefreshJobs rebuilds every card from a fresh Load after each successful change, and
 * the stores are re-read on each action instead of being cached.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using InsightPy.Models;
using InsightPy.Services;

namespace InsightPy.Views;

/// <summary>Orchestrator: recurring schedules that run InsightPy scripts on time, with logs.</summary>
public partial class OrchestratorDialog : Window
{
    /// <summary>Where the schedules live.</summary>
    private readonly SchedulerService _scheduler = new();
    /// <summary>
    /// Scripts are re-read from this store on every action, so schedules always take the code saved
    /// at that moment.
    /// </summary>
    private readonly ScriptStore _store = new();

    /// <summary>Which schedule's log is shown under the list.</summary>
    private ScheduleItem? _selected;

    /// <summary>Schedule currently being edited, or null when in "new" mode.</summary>
    private ScheduleItem? _editing;

    /// <summary>
    /// Chip colours: green marks an enabled schedule, gray a disabled one, and blue is the extra
    /// Running chip.
    /// </summary>
    private static readonly System.Windows.Media.Brush Green = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(22, 163, 74));
    private static readonly System.Windows.Media.Brush Blue = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(37, 99, 235));
    private static readonly System.Windows.Media.Brush Gray = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(120, 113, 108));

    /// <summary>ComboBox entry with a fixed Tag and a locale-dependent Text (UI only).</summary>
    private sealed record Choice(string Tag, string Text);

    /// <summary>Schedule target: a saved steps-job, or a single script when Job is null.</summary>
    private sealed record Target(string Label, InsightJob? Job, ScriptItem? Script);

    /// <summary>preselectJobId: pre-select this job to schedule (from "Add a schedule for this job").</summary>
    public OrchestratorDialog(string? preselectJobId = null)
    {
        // Must run first, because ReloadTargets and the combo setup below use the named controls
        // it creates.
        InitializeComponent();
        // Fills ScriptCombo and selects the requested job if it exists, otherwise the first
        // target.
        ReloadTargets(preselectJobId);

        // Tags are what gets stored and compared in EnterEdit and UpdateFrequencyFields; the
        // Text is only for display, so translating it never changes saved schedules.
        FrequencyCombo.ItemsSource = new[]
        {
            new Choice("DAILY",    Loc.Instance.Get("Sched.Daily")),
            new Choice("WEEKDAYS", Loc.Instance.Get("Sched.Weekdays")),
            new Choice("WEEKLY",   Loc.Instance.Get("Sched.Weekly")),
            new Choice("MONTHLY",  Loc.Instance.Get("Sched.Monthly")),
            new Choice("HOURLY",   Loc.Instance.Get("Sched.Hourly")),
            new Choice("MINUTE",   Loc.Instance.Get("Sched.Minutely")),
            new Choice("ONLOGON",  Loc.Instance.Get("Sched.OnLogon")),
            new Choice("WATCH",    Loc.Instance.Get("Sched.Watch")),
        };
        FrequencyCombo.DisplayMemberPath = nameof(Choice.Text);
        // Setting the index fires Frequency_SelectionChanged before WeekdayCombo and the other
        // fields have items, which is why UpdateFrequencyFields null-checks each control.
        FrequencyCombo.SelectedIndex = 0;

        // WeekdayCombo is only shown for WEEKLY; index 0 is MON, the same default that EnterEdit
        // falls back to.
        WeekdayCombo.ItemsSource = BuildWeekdays();
        WeekdayCombo.DisplayMemberPath = nameof(Choice.Text);
        WeekdayCombo.SelectedIndex = 0;

        // Like the frequency list, only the Tag ("none", "failure" or "always") is passed to the
        // scheduler and matched in EnterEdit.
        NotifyCombo.ItemsSource = new[]
        {
            new Choice("none", Loc.Instance.Get("Sched.NotifyNone")),
            new Choice("failure", Loc.Instance.Get("Sched.NotifyFailure")),
            new Choice("always", Loc.Instance.Get("Sched.NotifyAlways")),
        };
        NotifyCombo.DisplayMemberPath = nameof(Choice.Text);
        NotifyCombo.SelectedIndex = 0;

        // Now that every combo has items, this sets the field visibility for the default DAILY
        // choice: the time box is shown and the weekday, minute, month-day and watch fields are
        // collapsed.
        UpdateFrequencyFields();
        // Builds the card list last, after the form is ready.
        RefreshJobs();
    }

    /// <summary>Fill the create list: jobs first, then single scripts.</summary>
    private void ReloadTargets(string? preselectJobId = null)
    {
        // Jobs are added before single scripts, so the default index 0 picks the first job when
        // there is one.
        var targets = new List<Target>();
        foreach (var job in new JobStore().Load())
            targets.Add(new Target(Loc.Instance.Format("Orch.TargetJob", job.Name, job.ScriptNames.Count), job, null));
        foreach (var script in _store.Load())
            targets.Add(new Target(Loc.Instance.Format("Orch.TargetScript", script.DisplayName), null, script));

        ScriptCombo.ItemsSource = targets;
        // Only job targets can match, because script targets have Job null and t.Job?.Id is then
        // null. An unknown id falls back to the first target, and an empty list leaves nothing
        // selected.
        var pre = preselectJobId == null ? null : targets.FirstOrDefault(t => t.Job?.Id == preselectJobId);
        if (pre != null) ScriptCombo.SelectedItem = pre;
        else if (ScriptCombo.Items.Count > 0) ScriptCombo.SelectedIndex = 0;

        // Nothing to schedule → disable Add with a tooltip.
        if (AddButton != null)
        {
            // With no jobs and no scripts the Add button is disabled. ShowOnDisabled is needed so
            // its tooltip still appears while it is disabled.
            var has = targets.Count > 0;
            AddButton.IsEnabled = has;
            ToolTipService.SetShowOnDisabled(AddButton, true);
            AddButton.ToolTip = has ? null : Loc.Instance.Get("Orch.NoTarget");
        }
    }

    // ---------------- job list ----------------

    private void RefreshJobs()
    {
        // The whole list is rebuilt each time, so every card reflects freshly loaded state,
        // including the running check.
        JobsPanel.Children.Clear();
        // Sorted by ScriptName, which the card shows as the label for both job and script
        // schedules.
        var jobs = _scheduler.Load().OrderBy(s => s.ScriptName).ToList();
        // The empty hint appears only when no schedule exists at all.
        EmptyHint.Visibility = jobs.Count == 0 ? Visibility.Visible : Visibility.Collapsed;

        foreach (var job in jobs)
            JobsPanel.Children.Add(BuildJobCard(job));
    }

    /// <summary>
    /// Builds one card: a header with the target label and status chips, a summary line, and a row
    /// of actions. Every handler captures this particular ScheduleItem.
    /// </summary>
    private Border BuildJobCard(ScheduleItem job)
    {
        var card = new Border
        {
            Margin = new Thickness(0, 0, 0, 8),
            CornerRadius = new CornerRadius(8),
            Background = (System.Windows.Media.Brush)FindResource("BgCardBrush"),
            BorderBrush = (System.Windows.Media.Brush)FindResource("BorderBrush"),
            BorderThickness = new Thickness(1),
            Padding = new Thickness(12, 10, 12, 10),
        };

        var panel = new StackPanel();

        // Name row with status chips.
        var targetTag = string.IsNullOrEmpty(job.JobId)
            ? Loc.Instance.Format("Orch.TargetScript", job.ScriptName)
            : Loc.Instance.Format("Orch.TargetJob", job.ScriptName, job.StepCount);
        // Queried once while the card is built. The Running chip and the Stop button stay as they
        // are until the next RefreshJobs.
        var running = _scheduler.IsTaskRunning(job);

        var header = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal };
        header.Children.Add(new TextBlock
        {
            Text = targetTag, FontSize = 13.5, FontWeight = FontWeights.SemiBold,
            VerticalAlignment = System.Windows.VerticalAlignment.Center,
            Foreground = (System.Windows.Media.Brush)FindResource("TextPrimaryBrush"),
        });
        header.Children.Add(StateChip(job.Enabled ? Loc.Instance.Get("Orch.On") : Loc.Instance.Get("Orch.Off"),
            job.Enabled ? Green : Gray));
        if (running)
            header.Children.Add(StateChip(Loc.Instance.Get("Orch.Running"), Blue));
        panel.Children.Add(header);

        // A limit of 0 is shown as unlimited. Add_Click can store 0 because it only replaces
        // negative or unparsable input.
        var maxTag = job.MaxRuntimeMinutes > 0
            ? Loc.Instance.Format("Orch.MaxMin", job.MaxRuntimeMinutes)
            : Loc.Instance.Get("Orch.Unlimited");
        // CreatedAt is the moment the code was captured. When it is null a dash is shown, and the
        // "/" in the format becomes the current culture's date separator.
        var codeTag = Loc.Instance.Format("Orch.CodeTakenAt", job.CreatedAt?.ToString("MM/dd HH:mm") ?? "—");
        // The summary joins frequency and time, next run, last run, max runtime and code time with
        // full-width spaces around a middle dot.
        panel.Children.Add(new TextBlock
        {
            Text = $"{FreqLabel(job)} {job.Time}　·　{NextLabel(job)}　·　{LastLabel(job)}　·　{maxTag}　·　{codeTag}",
            FontSize = 11.5, Margin = new Thickness(0, 4, 0, 8),
            Foreground = (System.Windows.Media.Brush)FindResource("TextTertiaryBrush"),
            TextWrapping = TextWrapping.Wrap,
        });

        var actions = new WrapPanel { Orientation = System.Windows.Controls.Orientation.Horizontal };
        // Run now is always offered; Stop only appears on cards that were running when they were
        // built.
        actions.Children.Add(MakeBtn(Loc.Instance.Get("Orch.RunNow"), "PrimaryButton", () => RunNowClicked(job)));
        if (running)
            actions.Children.Add(MakeBtn(Loc.Instance.Get("Orch.Stop"), "SecondaryButton", () =>
            {
                // The message is shown either way, and the list is rebuilt only on success so the
                // Running chip disappears.
                var (ok, msg) = _scheduler.StopRun(job);
                MessageDialog.Info(this, msg);
                if (ok) RefreshJobs();
            }));
        actions.Children.Add(MakeBtn(Loc.Instance.Get("Orch.Log"), "ToolButton", () => ShowLog(job)));
        // Analysis is not offered for WATCH schedules, so ShowAnalytics is never reached for them
        // from this card.
        if (job.Frequency != "WATCH")   // watches have no results to analyse
            actions.Children.Add(MakeBtn(Loc.Instance.Get("Orch.Analyze"), "ToolButton", () => ShowAnalytics(job)));

        // The rest collapse into a "⋯" menu so the card keeps one quiet row of buttons.
        var more = new Button { Content = Loc.Instance.Get("Orch.More"), Style = (Style)FindResource("ToolButton"),
                                Margin = new Thickness(0, 0, 6, 4), Padding = new Thickness(10, 4, 10, 4),
                                ToolTip = Loc.Instance.Get("Orch.MoreTip") };
        // The menu is built anew on each click, so its Enable/Disable label follows job.Enabled as
        // loaded for this card.
        more.Click += (_, _) =>
        {
            var menu = new ContextMenu { PlacementTarget = more, Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom };
            menu.Items.Add(MakeMenuItem(Loc.Instance.Get("Orch.Edit"), () => EnterEdit(job)));
            menu.Items.Add(MakeMenuItem(Loc.Instance.Get("Orch.RefreshCode"), () => RefreshCode(job)));
            menu.Items.Add(MakeMenuItem(Loc.Instance.Get(job.Enabled ? "Orch.Disable" : "Orch.Enable"),
                () => { var (eok, emsg) = _scheduler.SetEnabled(job, !job.Enabled); if (eok) RefreshJobs(); else MessageDialog.Info(this, emsg); }));
            menu.Items.Add(new Separator());
            menu.Items.Add(MakeMenuItem(Loc.Instance.Get("Orch.Delete"), () =>
            {
                // Declining the confirmation leaves everything untouched.
                if (!MessageDialog.Confirm(this, Loc.Instance.Format("Dialog.DeleteConfirm", job.ScriptName))) return;
                var (ok, msg) = _scheduler.Delete(job);
                if (ok)
                {
                    // Both checks compare TaskName, so the log pane is cleared and edit mode is
                    // left when they point at the removed schedule. Later Refresh, Clear or Update
                    // clicks then never act on a deleted entry.
                    if (_selected?.TaskName == job.TaskName) { _selected = null; LogBox.Text = ""; }
                    if (_editing?.TaskName == job.TaskName) ExitEdit();
                    RefreshJobs();
                }
                else MessageDialog.Info(this, msg);
            }));
            menu.IsOpen = true;
        };
        actions.Children.Add(more);
        panel.Children.Add(actions);

        card.Child = panel;
        return card;
    }

    /// <summary>Run-history window for a job (pass rate / average duration), opened from the list.</summary>
    private void ShowAnalytics(ScheduleItem item)
    {
        // Job schedules open the history of the saved job found by JobId. If that job was deleted,
        // only a notice is shown.
        if (!string.IsNullOrEmpty(item.JobId))
        {
            var job = new JobStore().Load().FirstOrDefault(j => j.Id == item.JobId);
            if (job != null) new JobLogDialog(job) { Owner = this }.ShowDialog();
            else MessageDialog.Info(this, Loc.Instance.Get("Orch.JobGone"));
            return;
        }
        // Single script: its history is kept under a pseudo job id.
        var pseudo = new InsightJob { Id = SchedulerService.ScriptRunsId(item.FileId), Name = item.ScriptName };
        // The pseudo job gets its Id from ScriptRunsId(FileId) and exists only to be handed to
        // JobLogDialog; it is never saved here.
        new JobLogDialog(pseudo) { Owner = this }.ShowDialog();
    }

    /// <summary>Pill-shaped status chip (e.g. "On" / "Running") placed next to a job's name.</summary>
    private Border StateChip(string text, System.Windows.Media.Brush background) => new()
    {
        CornerRadius = new CornerRadius(8), Background = background,
        Margin = new Thickness(8, 0, 0, 0), Padding = new Thickness(7, 1, 7, 2),
        VerticalAlignment = System.Windows.VerticalAlignment.Center,
        Child = new TextBlock
        {
            Text = text, FontSize = 10.5, FontWeight = FontWeights.SemiBold,
            Foreground = System.Windows.Media.Brushes.White,
        },
    };

    /// <summary>
    /// DAILY and any unrecognised tag fall to the default daily label. WEEKLY appends the raw
    /// weekday tag, such as "MON", and WATCH shows the directory and pattern joined with a
    /// backslash.
    /// </summary>
    private static string FreqLabel(ScheduleItem s) => s.Frequency switch
    {
        "WEEKDAYS" => Loc.Instance.Get("Sched.Weekdays"),
        "WEEKLY"   => Loc.Instance.Get("Sched.Weekly") + " (" + s.Weekday + ")",
        "HOURLY"   => Loc.Instance.Get("Sched.Hourly"),
        "MINUTE"   => Loc.Instance.Format("Orch.FreqEveryNMin", s.MinuteInterval),
        "MONTHLY"  => Loc.Instance.Format("Orch.FreqMonthly", s.MonthDay),
        "ONLOGON"  => Loc.Instance.Get("Sched.OnLogon"),
        "WATCH"    => $"{Loc.Instance.Get("Sched.Watch")} ({s.WatchDir}\\{s.WatchPattern})",
        _ => Loc.Instance.Get("Sched.Daily"),
    };

    /// <summary>Next occurrence computed locally, so the list stays fast.</summary>
    private static string NextLabel(ScheduleItem s)
    {
        // Computed against DateTime.Now when the card is built, so it only changes on the next
        // rebuild. A null result is shown as a dash.
        var next = SchedulerService.ComputeNextRun(s, DateTime.Now)?.ToString("MM/dd HH:mm") ?? "—";
        return Loc.Instance.Get("Orch.Next") + ": " + next;
    }

    /// <summary>Last-run summary: "time (success / timed out / code N)" or "not run yet".</summary>
    private string LastLabel(ScheduleItem s)
    {
        var status = _scheduler.GetLastRun(s);
        if (!status.Ran) return Loc.Instance.Get("Orch.NeverRun");
        // Exit code 0 shows success and 124 the timeout label. Any other code is printed, for
        // example 2 gives the code label with "2", and a null code gives "?".
        var result = status.ExitCode switch
        {
            0 => Loc.Instance.Get("Orch.Success"),
            124 => Loc.Instance.Get("Orch.ResultTimeout"),
            _ => Loc.Instance.Format("Orch.ResultCode", status.ExitCode?.ToString() ?? "?"),
        };
        return $"{Loc.Instance.Get("Orch.Last")}: {status.When} ({result})";
    }

    /// <summary>"Run now": start the scheduled task, then show its log after a short wait.</summary>
    private async void RunNowClicked(ScheduleItem job)
    {
        // If the start fails, the message is shown and the log pane keeps whatever it showed
        // before.
        var (ok, msg) = _scheduler.RunNow(job);
        if (!ok) { MessageDialog.Info(this, msg); return; }
        // Marking this schedule as selected lets the check after the wait tell whether the user
        // opened another log in the meantime.
        _selected = job;
        LogTitle.Text = Loc.Instance.Format("Orch.LogTitle", job.ScriptName);
        LogBox.Text = Loc.Instance.Get("Orch.Kicked");
        // While this await is pending the dialog can be closed or used, because the handler is
        // async void and the UI thread stays free.
        await Task.Delay(4000);   // give the run a moment to produce output
        // If the window was closed during the wait, nothing further is touched.
        if (!IsLoaded) return;
        // The log is shown only if this schedule is still the selected one, so a log the user
        // opened meanwhile is not replaced.
        if (_selected?.TaskName == job.TaskName) ShowLog(job);
        RefreshJobs();   // running chip
    }

    // ---------------- log ----------------

    private void ShowLog(ScheduleItem job)
    {
        // Setting _selected makes the Refresh and Clear buttons act on this schedule.
        _selected = job;
        LogTitle.Text = Loc.Instance.Format("Orch.LogTitle", job.ScriptName);
        var text = _scheduler.ReadLog(job, 20000);
        // A blank or whitespace-only log shows the empty placeholder instead.
        LogBox.Text = string.IsNullOrWhiteSpace(text) ? Loc.Instance.Get("Orch.LogEmpty") : text;
        // Scrolls to the end of the text so its last lines are visible.
        LogBox.ScrollToEnd();
    }

    private void RefreshLog_Click(object sender, RoutedEventArgs e)
    {
        // Without a selection only the card list is refreshed.
        if (_selected != null) ShowLog(_selected);
        RefreshJobs();   // running chip may have changed
    }

    private void ClearLog_Click(object sender, RoutedEventArgs e)
    {
        // Clear does nothing until some log has been shown.
        if (_selected == null) return;
        _scheduler.ClearLog(_selected);
        // The placeholder is set directly, without reading the log back after clearing.
        LogBox.Text = Loc.Instance.Get("Orch.LogEmpty");
    }

    // ---------------- edit ----------------

    private static System.Windows.Controls.MenuItem MakeMenuItem(string header, Action onClick)
    {
        // Wraps the action so menu items and buttons can share the same lambda style.
        var mi = new System.Windows.Controls.MenuItem { Header = header };
        mi.Click += (_, _) => onClick();
        return mi;
    }

    private Button MakeBtn(string text, string style, Action onClick)
    {
        // FindResource throws when the style key is missing, so each style name passed here must
        // exist in the resources.
        var btn = new Button { Content = text, Style = (Style)FindResource(style), Margin = new Thickness(0, 0, 6, 4), Padding = new Thickness(10, 4, 10, 4) };
        btn.Click += (_, _) => onClick();
        return btn;
    }

    /// <summary>Load a reservation into the edit form; in edit mode the script stays fixed (to change a script, delete and re-add).</summary>
    private void EnterEdit(ScheduleItem item)
    {
        // Reloading first lets a job or script saved since the dialog opened be matched. This also
        // resets the combo to its first target, before the match below selects the right one.
        ReloadTargets();
        // The cast holds because ReloadTargets always assigns a List<Target>.
        var targets = (List<Target>)ScriptCombo.ItemsSource;
        // Match by reservation type: job id for jobs, script name for single scripts.
        var target = !string.IsNullOrEmpty(item.JobId)
            ? targets.FirstOrDefault(t => t.Job?.Id == item.JobId)
            : targets.FirstOrDefault(t => t.Script != null && (t.Script.DisplayName == item.ScriptName || t.Script.Name == item.ScriptName));
        // If the job or script behind the schedule no longer exists, or was renamed, editing is
        // refused and the form keeps its current mode.
        if (target == null)
        {
            MessageDialog.Info(this, Loc.Instance.Get("Orch.SourceGone"));
            return;
        }

        // From here on Add_Click takes the edit branch and calls Recreate with this item.
        _editing = item;
        ScriptCombo.SelectedItem = target;
        // Locked because Recreate takes the target from _editing's JobId or ScriptName, never from
        // this combo.
        ScriptCombo.IsEnabled = false;
        // A stored tag with no matching entry leaves that combo's current selection unchanged; a
        // null Weekday is matched as MON.
        foreach (var c in (Choice[])FrequencyCombo.ItemsSource)
            if (c.Tag == item.Frequency) { FrequencyCombo.SelectedItem = c; break; }
        foreach (var c in (Choice[])WeekdayCombo.ItemsSource)
            if (c.Tag == (item.Weekday ?? "MON")) { WeekdayCombo.SelectedItem = c; break; }
        foreach (var c in (Choice[])NotifyCombo.ItemsSource)
            if (c.Tag == item.NotifyMode) { NotifyCombo.SelectedItem = c; break; }
        // An empty stored Time keeps whatever the time box already held.
        if (!string.IsNullOrEmpty(item.Time)) TimeBox.Text = item.Time;
        MinuteBox.Text = item.MinuteInterval.ToString();
        MonthDayBox.Text = item.MonthDay.ToString();
        MaxRunBox.Text = item.MaxRuntimeMinutes.ToString();
        WatchDirBox.Text = item.WatchDir ?? "";
        WatchPatternBox.Text = item.WatchPattern ?? "*.*";

        AddButton.Content = Loc.Instance.Get("Orch.Update");
        CancelEditButton.Visibility = Visibility.Visible;
        // Called explicitly because selecting the item that is already selected raises no
        // SelectionChanged event.
        UpdateFrequencyFields();
    }

    /// <summary>
    /// Only the mode is reset. The fields keep the edited schedule's values and become the starting
    /// point for the next Add.
    /// </summary>
    private void ExitEdit()
    {
        _editing = null;
        ScriptCombo.IsEnabled = true;
        AddButton.Content = Loc.Instance.Get("Sched.Add");
        CancelEditButton.Visibility = Visibility.Collapsed;
    }

    private void CancelEdit_Click(object sender, RoutedEventArgs e) => ExitEdit();

    /// <summary>Re-save to capture the current code again. Settings are kept.</summary>
    private void RefreshCode(ScheduleItem item)
    {
        // Passes the stored settings unchanged, so only the captured code changes. A null WatchDir
        // becomes "" and a null pattern "*.*", as in EnterEdit.
        var (ok, msg) = Recreate(item, item.Frequency, item.Time, item.Weekday,
                                 item.MaxRuntimeMinutes, item.NotifyMode,
                                 item.MinuteInterval, item.MonthDay, item.WatchDir ?? "", item.WatchPattern ?? "*.*");
        // On success the user sees the fixed refreshed text instead of the service's message.
        MessageDialog.Info(this, ok ? Loc.Instance.Get("Orch.CodeRefreshed") : msg);
        if (ok) RefreshJobs();
    }

    /// <summary>Re-save a schedule with new settings, keeping the same script and FileId.</summary>
    private (bool ok, string message) Recreate(ScheduleItem item, string freq, string time, string? weekday,
                                               int maxMin, string notify, int minuteInterval, int monthDay,
                                               string watchDir, string watchPattern)
    {
        // Job schedules rebuild the step list from the current job definition and the current
        // script code.
        if (!string.IsNullOrEmpty(item.JobId))
        {
            var job = new JobStore().Load().FirstOrDefault(j => j.Id == item.JobId);
            if (job == null) return (false, Loc.Instance.Get("Orch.JobGone"));
            var all = _store.Load();
            var steps = new List<(string name, string code)>();
            foreach (var n in job.ScriptNames)
            {
                // Each step name is resolved by DisplayName first and Name second, as in
                // Add_Click, and names that resolve to nothing are dropped.
                var sc = all.FirstOrDefault(x => x.DisplayName == n) ?? all.FirstOrDefault(x => x.Name == n);
                if (sc != null) steps.Add((sc.DisplayName, sc.Code));
            }
            if (steps.Count == 0) return (false, Loc.Instance.Get("Job.NeedSteps"));
            // For example, a job with 3 step names where 2 resolve gives missing = 1, and the user
            // is asked whether to schedule the 2 that remain.
            var missing = job.ScriptNames.Count - steps.Count;
            if (missing > 0 && !MessageDialog.Confirm(this, Loc.Instance.Format("Job.MissingOnSchedule", missing, steps.Count)))
                return (false, Loc.Instance.Get("Orch.Cancelled"));
            // Passing item.FileId re-registers the same schedule instead of adding a new one. The
            // watch arguments are not used for jobs.
            return _scheduler.CreateForJob(job, steps, freq, time, weekday, maxMin, notify, minuteInterval, monthDay, item.FileId);
        }
        // Same DisplayName-then-Name lookup as for job steps; the store is loaded a second time
        // only when the first lookup fails.
        var script = _store.Load().FirstOrDefault(x => x.DisplayName == item.ScriptName)
                  ?? _store.Load().FirstOrDefault(x => x.Name == item.ScriptName);
        if (script == null) return (false, Loc.Instance.Get("Orch.SourceGone"));
        // WATCH schedules go to CreateWatch, which takes no time, weekday, interval or month day;
        // all other frequencies go to Create.
        return freq == "WATCH"
            ? _scheduler.CreateWatch(script.DisplayName, script.Code, watchDir, watchPattern, maxMin, notify, item.FileId)
            : _scheduler.Create(script.DisplayName, script.Code, freq, time, weekday, maxMin, notify,
                                minuteInterval, monthDay, item.FileId);
    }

    private void Add_Click(object sender, RoutedEventArgs e)
    {
        // Null when nothing is selected, which happens when there are no targets.
        var target = ScriptCombo.SelectedItem as Target;
        if (target == null) { MessageDialog.Info(this, Loc.Instance.Get("Sched.NoScript")); return; }

        // Defaults apply if a combo somehow has no selection: DAILY for frequency and "none" for
        // notify.
        var freq = (FrequencyCombo.SelectedItem as Choice)?.Tag ?? "DAILY";
        var weekday = (WeekdayCombo.SelectedItem as Choice)?.Tag;
        // Unparsable or negative input falls back to the service default. 0 is kept and later
        // shown as unlimited.
        if (!int.TryParse(MaxRunBox.Text.Trim(), out var maxMin) || maxMin < 0) maxMin = SchedulerService.DefaultMaxRuntimeMinutes;
        var notify = (NotifyCombo.SelectedItem as Choice)?.Tag ?? "none";
        // Defaults to 30 and is clamped to 1..1439, so "2000" becomes 1439 and "0" becomes 1.
        if (!int.TryParse(MinuteBox.Text.Trim(), out var minuteInterval)) minuteInterval = 30;
        minuteInterval = Math.Clamp(minuteInterval, 1, 1439);
        // Defaults to 1 and is clamped to 1..31, so "45" becomes 31.
        if (!int.TryParse(MonthDayBox.Text.Trim(), out var monthDay)) monthDay = 1;
        monthDay = Math.Clamp(monthDay, 1, 31);

        // Only a warning: the schedule is still created without a notify target.
        if (notify != "none" && !JobsDialog.HasNotifyTarget())
            MessageDialog.Info(this, Loc.Instance.Get("Sched.NoNotifyTarget"));

        // Watches are single-script reservations only.
        if (target.Job != null && freq == "WATCH")
        {
            // This check runs before the edit branch, so a job schedule can't be edited into a
            // watch either.
            MessageDialog.Info(this, Loc.Instance.Get("Orch.JobNoWatch"));
            return;
        }

        // Edit mode skips the duplicate warning below, since it re-registers an existing FileId.
        // WATCH passes an empty time.
        if (_editing != null)
        {
            // Edit mode: re-register under the same FileId.
            var (ok, msg) = Recreate(_editing, freq,
                                     freq == "WATCH" ? "" : TimeBox.Text.Trim(),
                                     weekday, maxMin, notify, minuteInterval, monthDay,
                                     WatchDirBox.Text.Trim(), WatchPatternBox.Text.Trim());
            // On failure the form stays in edit mode so the values can be corrected and submitted
            // again.
            if (ok) { ExitEdit(); RefreshJobs(); }
            MessageDialog.Info(this, ok ? Loc.Instance.Get("Orch.Updated") : msg);
            return;
        }

        // ---- jobs: every ordered step runs in one scheduled task ----
        if (target.Job is { } sched)
        {
            // Step code is read now, so the schedule holds the scripts as currently saved.
            var all = _store.Load();
            var steps = new List<(string name, string code)>();
            foreach (var n in sched.ScriptNames)
            {
                var sc = all.FirstOrDefault(x => x.DisplayName == n) ?? all.FirstOrDefault(x => x.Name == n);
                if (sc != null) steps.Add((sc.DisplayName, sc.Code));
            }
            // A job whose steps all fail to resolve cannot be scheduled.
            if (steps.Count == 0) { MessageDialog.Info(this, Loc.Instance.Get("Job.NeedSteps")); return; }
            var missing = sched.ScriptNames.Count - steps.Count;
            if (missing > 0 && !MessageDialog.Confirm(this, Loc.Instance.Format("Job.MissingOnSchedule", missing, steps.Count))) return;

            // Already scheduled? Warn before piling up duplicates.
            int already = _scheduler.Load().Count(x => x.JobId == sched.Id);
            // Counts every schedule already tied to this JobId; for example, with 2 existing ones
            // the user must confirm before a third is added.
            if (already > 0 && !MessageDialog.Confirm(this, Loc.Instance.Format("Job.AlreadyScheduled", already))) return;

            // A null FileId asks for a new schedule, unlike Recreate, which passes the existing
            // one.
            var (ok, msg) = _scheduler.CreateForJob(sched, steps, freq, TimeBox.Text.Trim(), weekday,
                                                    maxMin, notify, minuteInterval, monthDay, null);
            if (ok) RefreshJobs();
            // On success the snapshot note is added to the service's message.
            MessageDialog.Info(this, ok ? msg + "\n\n" + Loc.Instance.Get("Job.SnapshotNote") : msg);
            return;
        }

        // Non-null here: every Target has either Job or Script set, and the Job case returned
        // above. The script is read again, so the code saved now is the one scheduled.
        var script = _store.Load().FirstOrDefault(x => x.Id == target.Script!.Id) ?? target.Script!;
        // A watch ignores the time and interval fields and takes the directory and pattern
        // instead.
        var (ok2, msg2) = freq == "WATCH"
            ? _scheduler.CreateWatch(script.DisplayName, script.Code, WatchDirBox.Text.Trim(),
                                     WatchPatternBox.Text.Trim(), maxMin, notify, null)
            : _scheduler.Create(script.DisplayName, script.Code, freq, TimeBox.Text.Trim(), weekday,
                                maxMin, notify, minuteInterval, monthDay, null);
        // The list is rebuilt only on success, but the service's message is shown in both cases.
        if (ok2) RefreshJobs();
        MessageDialog.Info(this, msg2);
    }

    // ---------------- small UI bits ----------------

    private void Frequency_SelectionChanged(object sender, SelectionChangedEventArgs e) => UpdateFrequencyFields();

    /// <summary>
    /// Shows only the inputs the chosen frequency uses. The null checks also cover calls made while
    /// the window is still being built.
    /// </summary>
    private void UpdateFrequencyFields()
    {
        // With no selection the tag is null, so every optional field collapses and the time field
        // stays visible.
        var freq = (FrequencyCombo.SelectedItem as Choice)?.Tag;
        var weekly = freq == "WEEKLY";
        var watch = freq == "WATCH";
        var minute = freq == "MINUTE";
        var monthly = freq == "MONTHLY";
        var logon = freq == "ONLOGON";

        var wv = weekly ? Visibility.Visible : Visibility.Collapsed;
        if (WeekdayLabel != null) WeekdayLabel.Visibility = wv;
        if (WeekdayCombo != null) WeekdayCombo.Visibility = wv;

        var mv = minute ? Visibility.Visible : Visibility.Collapsed;
        if (MinuteLabel != null) MinuteLabel.Visibility = mv;
        if (MinuteBox != null) MinuteBox.Visibility = mv;

        var dv = monthly ? Visibility.Visible : Visibility.Collapsed;
        if (MonthDayLabel != null) MonthDayLabel.Visibility = dv;
        if (MonthDayBox != null) MonthDayBox.Visibility = dv;

        // Time-of-day is meaningless for watchers and for on-logon starts.
        var tv = (watch || logon) ? Visibility.Collapsed : Visibility.Visible;
        // The watch directory, browse button and pattern are shown only for WATCH.
        var wTv = watch ? Visibility.Visible : Visibility.Collapsed;
        if (TimeLabel != null) TimeLabel.Visibility = tv;
        if (TimeBox != null) TimeBox.Visibility = tv;
        if (WatchDirLabel != null) WatchDirLabel.Visibility = wTv;
        if (WatchDirBox != null) WatchDirBox.Visibility = wTv;
        if (WatchBrowseBtn != null) WatchBrowseBtn.Visibility = wTv;
        if (WatchPatternLabel != null) WatchPatternLabel.Visibility = wTv;
        if (WatchPatternBox != null) WatchPatternBox.Visibility = wTv;
    }

    private void WatchBrowse_Click(object sender, RoutedEventArgs e)
    {
        // Cancelling the folder picker leaves the directory box unchanged.
        var dlg = new Microsoft.Win32.OpenFolderDialog();
        if (dlg.ShowDialog(this) == true) WatchDirBox.Text = dlg.FolderName;
    }

    /// <summary>
    /// Tags are fixed codes from MON to SUN; only the display text depends on the language.
    /// </summary>
    private static Choice[] BuildWeekdays()
    {
        var ja = new[] { "月", "火", "水", "木", "金", "土", "日" };
        var en = new[] { "Mon", "Tue", "Wed", "Thu", "Fri", "Sat", "Sun" };
        var tags = new[] { "MON", "TUE", "WED", "THU", "FRI", "SAT", "SUN" };
        // Japanese abbreviations are used only for the exact language code "JA", and every other
        // language gets the English ones.
        var isJa = Loc.Instance.Language == "JA";
        return Enumerable.Range(0, 7)
            .Select(i => new Choice(tags[i], isJa ? ja[i] : en[i]))
            .ToArray();
    }

    /// <summary>
    /// DragMove requires the primary button to be down, so it is only called while the button is
    /// pressed.
    /// </summary>
    private void Header_Drag(object sender, MouseButtonEventArgs e)
    { if (e.ButtonState == MouseButtonState.Pressed) DragMove(); }

    /// <summary>
    /// Closes the window; schedules are saved by the service, not when the dialog closes.
    /// </summary>
    private void Close_Click(object sender, RoutedEventArgs e) => Close();
}
