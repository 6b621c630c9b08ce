/*
 * Shows the run history of jobs and standalone scheduled scripts: a selector picks one target or
 * all of them, and each change reloads the grid and the summary cards. `BuildTargets` fills
 * `_targets` and the selector, and setting the selector's index raises `SelectionChanged`, which
 * calls `Reload`. `Reload` reads each target's runs from `JobRunLog`, merges them newest-first
 * into display `Row`s, and builds the cards from `JobRunLog.Summarize`. Copy works from the
 * formatted rows, and export re-reads the raw runs. Open-log maps a row's job id back to a
 * schedule entry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using InsightPy.Models;
using InsightPy.Services;

namespace InsightPy.Views
{
    /// <summary>
    /// Run-history dashboard: a success-rate / last-run / avg-duration summary, a grid of
    /// past runs, and open-log / copy / export / clear actions. Opened per Job (`_job`) or
    /// for all targets (`_job == null`, combining them), and can switch targets.
    /// </summary>
    public partial class JobLogDialog : Window
    {
        /// <summary>
        /// Null means "all targets"; the selector handler rewrites it, and `Reload`, export and
        /// clear all branch on it.
        /// </summary>
        private InsightJob? _job;
        /// <summary>
        /// Caps how many runs per target are read for the grid; export uses its own, larger cap.
        /// </summary>
        private const int ReadMax = 1000;
        /// <summary>
        /// Rebuilt only by `BuildTargets`; it is the set that "all targets" mode reads and
        /// summarizes.
        /// </summary>
        private readonly List<InsightJob> _targets = new();

        public JobLogDialog(InsightJob? job = null)
        {
            InitializeComponent();
            _job = job;
            BuildTargets();
        }

        /// <summary>All jobs plus the script-level schedule entries that are neither linked
        /// to a job nor file watches, each keyed by its script run id.</summary>
        private void BuildTargets()
        {
            _targets.Clear();
            _targets.AddRange(new JobStore().Load());
            foreach (ScheduleItem s in new SchedulerService().Load())
            {
                // Schedules linked to a job are already covered by that job's entry from the
                // store.
                if (!string.IsNullOrEmpty(s.JobId)) continue;
                // File watches are excluded from the target list.
                if (s.Frequency == "WATCH") continue;
                string id = SchedulerService.ScriptRunsId(s.FileId);
                // Skips an id already present, so each script gets at most one entry.
                if (_targets.Any(t => t.Id == id)) continue;
                _targets.Add(new InsightJob { Id = id, Name = s.ScriptName });
            }
            // A job passed in that is missing from the store is still listed, so the `FindIndex`
            // below finds it.
            if (_job != null && !_targets.Any(t => t.Id == _job.Id)) _targets.Insert(0, _job);

            JobSelector.Items.Clear();
            // A null `Tag` is what the selection handler turns into all-targets mode.
            JobSelector.Items.Add(new ComboBoxItem { Content = Loc.Instance.Get("JobLog.AllTargets"), Tag = null });
            foreach (InsightJob t in _targets)
                JobSelector.Items.Add(new ComboBoxItem { Content = t.Name, Tag = t });
            // The +1 skips the "All" item, so a job at `_targets` index 2 becomes selector index
            // 3. The change raises `SelectionChanged`, which runs the first `Reload`.
            JobSelector.SelectedIndex = _job == null ? 0 : _targets.FindIndex(t => t.Id == _job.Id) + 1;
        }

        private void JobSelector_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (JobSelector.SelectedItem is not ComboBoxItem cbi) return;
            _job = cbi.Tag as InsightJob;
            Reload();
        }

        private void Reload()
        {
            // Either the one selected job or every target; each contributes up to `ReadMax` runs.
            IEnumerable<InsightJob> targets = _job != null ? new[] { _job } : _targets.ToArray();
            var rows = new List<(JobRun Run, InsightJob Job)>();
            foreach (InsightJob t in targets)
                foreach (JobRun r in JobRunLog.Read(t.Id, ReadMax)) rows.Add((r, t));
            // Comparing b to a sorts by finish time descending, so the newest runs come first
            // across all targets.
            rows.Sort((a, b) => b.Run.FinishedAt.CompareTo(a.Run.FinishedAt));

            RunsList.ItemsSource = rows.Select(x => new Row
            {
                When = x.Run.FinishedAt.ToString("yyyy/MM/dd HH:mm"),
                Job = x.Job.Name,
                Trigger = Loc.Instance.Get(x.Run.Trigger == "scheduled" ? "JobLog.TrigScheduled" : "JobLog.TrigManual"),
                Result = ResultText(x.Run),
                Steps = $"{x.Run.OkCount}/{x.Run.Total}",
                Dur = $"{x.Run.DurationMs:n0}",
                JobId = x.Job.Id,
            }).ToList();
            EmptyText.Visibility = rows.Count == 0 ? Visibility.Visible : Visibility.Collapsed;

            TitleText.Text = _job == null
                ? Loc.Instance.Get("JobLog.Title")
                : _job.Name + " — " + Loc.Instance.Get("JobLog.Title");

            // The cards come from `Summarize` per target id rather than from the rows just read.
            // In all-targets mode they are merged by `Combine`.
            BuildSummary(_job != null ? JobRunLog.Summarize(_job.Id) : Combine(_targets.Select(t => JobRunLog.Summarize(t.Id))));
        }

        /// <summary>Combines per-target summaries: sums run counts, averages the rate and
        /// duration weighted by runs, and keeps the worst-case streak.</summary>
        private static JobRunSummary Combine(IEnumerable<JobRunSummary> parts)
        {
            // Dropping targets with no runs keeps `total` above zero for the divisions below.
            var list = parts.Where(p => p.TotalRuns > 0).ToList();
            // With nothing to combine, every card shows zero or "—".
            if (list.Count == 0) return new JobRunSummary(0, 0, 0, 0, 0, null, "");
            int total = list.Sum(p => p.TotalRuns);
            int ok = list.Sum(p => p.OkRuns);
            // Run-weighted mean: 100% over 2 runs and 50% over 6 runs gives (200 + 300) / 8 =
            // 62.5.
            double rate = list.Sum(p => p.SuccessRate * p.TotalRuns) / total;
            // Multiplying in double and then truncating: 1000 ms over 2 runs and 3000 ms over 2
            // runs gives 2000.
            long avg = (long)(list.Sum(p => (double)p.AvgDurationMs * p.TotalRuns) / total);
            // Takes the longest streak among the targets, since streaks from different targets
            // cannot be added.
            int streak = list.Max(p => p.ConsecutiveFailures);
            DateTime? last = list.Max(p => p.LastRunAt);
            return new JobRunSummary(total, ok, rate, avg, streak, last, "");
        }

        /// <summary>
        /// "Completed" splits into complete or partial by `AllOk`. Any result string not listed is
        /// shown as it is.
        /// </summary>
        private static string ResultText(JobRun r) => r.Result switch
        {
            "Completed" => r.AllOk ? Loc.Instance.Get("JobLog.RComplete") : Loc.Instance.Get("JobLog.RPartial"),
            "StoppedOnError" => Loc.Instance.Get("JobLog.RStopped"),
            "Canceled" => Loc.Instance.Get("JobLog.RCanceled"),
            "Timeout" => Loc.Instance.Get("JobLog.RTimeout"),
            _ => r.Result,
        };

        private void BuildSummary(JobRunSummary s)
        {
            // Clears the previous cards first, because each `Reload` adds a fresh set of five.
            SummaryGrid.Children.Clear();
            AddCard(Loc.Instance.Get("JobLog.SuccessRate"),
                s.TotalRuns == 0 ? "—" : $"{s.SuccessRate:n0}%");
            AddCard(Loc.Instance.Get("JobLog.Runs"), s.TotalRuns.ToString());
            AddCard(Loc.Instance.Get("JobLog.AvgDur"), s.TotalRuns == 0 ? "—" : FormatMs(s.AvgDurationMs));
            AddCard(Loc.Instance.Get("JobLog.LastRun"), s.LastRunAt?.ToString("MM/dd HH:mm") ?? "—");
            AddCard(Loc.Instance.Get("JobLog.ConsecFail"), s.ConsecutiveFailures.ToString());
        }

        /// <summary>
        /// For example, 1500 gives "1.5 s" and 999 gives "999 ms".
        /// </summary>
        private static string FormatMs(long ms) => ms >= 1000 ? $"{ms / 1000.0:n1} s" : $"{ms} ms";

        private void AddCard(string label, string value)
        {
            // The brushes are theme resources looked up at run time, so the cards follow the
            // window's resource dictionaries.
            var card = new Border
            {
                Margin = new Thickness(4, 0, 4, 0),
                Padding = new Thickness(10, 8, 10, 8),
                CornerRadius = new CornerRadius(6),
                Background = (Brush)FindResource("BgSecondaryBrush"),
                BorderBrush = (Brush)FindResource("BorderBrush"),
                BorderThickness = new Thickness(1),
            };
            var stack = new StackPanel();
            stack.Children.Add(new TextBlock
            {
                Text = label, FontSize = 11,
                Foreground = (Brush)FindResource("TextSecondaryBrush"),
            });
            stack.Children.Add(new TextBlock
            {
                Text = value, FontSize = 17, FontWeight = FontWeights.Bold,
                Margin = new Thickness(0, 3, 0, 0),
                Foreground = (Brush)FindResource("PrimaryBrush"),
            });
            card.Child = stack;
            SummaryGrid.Children.Add(card);
        }

        private void Row_DoubleClick(object sender, MouseButtonEventArgs e) => OpenLogForSelected();
        private void OpenLog_Click(object sender, RoutedEventArgs e) => OpenLogForSelected();

        private void OpenLogForSelected()
        {
            if (RunsList.SelectedItem is not Row row) return;
            // The row only carries a job id, so the log is found through either a schedule linked
            // to that job or a script whose run id matches it.
            ScheduleItem? s = new SchedulerService().Load()
                .FirstOrDefault(x => (!string.IsNullOrEmpty(x.JobId) && x.JobId == row.JobId)
                    || SchedulerService.ScriptRunsId(x.FileId) == row.JobId);
            string? path = s != null ? SchedulerService.LogPath(s.FileId) : null;
            // No matching schedule and a log file that does not exist lead to the same message.
            if (path == null || !File.Exists(path))
            {
                MessageDialog.Info(this, Loc.Instance.Get("JobLog.NoLogFile"));
                return;
            }
            // `UseShellExecute` opens the log in its default associated program. A launch failure
            // is reported with the no-log message.
            try { System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(path) { UseShellExecute = true }); }
            catch { MessageDialog.Info(this, Loc.Instance.Get("JobLog.NoLogFile")); }
        }

        private void CopyRows_Click(object sender, RoutedEventArgs e) => CopySelectedRows();

        /// <summary>Ctrl+C copies the selected run rows (TSV, Excel/Sheets friendly) —
        /// ListView has no native copy.</summary>
        private void Runs_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // The bitwise test only requires Ctrl to be held, so Ctrl+Shift+C also copies.
            if (e.Key == Key.C && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                CopySelectedRows();
                // Marking the event handled stops the key from reaching the list's own handling.
                e.Handled = true;
            }
        }

        /// <summary>TSV (tab-separated) so a paste lands in separate cells of Excel /
        /// Sheets / Numbers, with a header row.</summary>
        private void CopySelectedRows()
        {
            var rows = RunsList.SelectedItems.OfType<Row>().ToList();
            // With nothing selected the clipboard is left unchanged.
            if (rows.Count == 0) return;
            var sb = new StringBuilder();
            sb.Append(Loc.Instance.Get("JobLog.ColWhen")).Append('\t')
              .Append(Loc.Instance.Get("JobLog.ColJob")).Append('\t')
              .Append(Loc.Instance.Get("JobLog.ColTrigger")).Append('\t')
              .Append(Loc.Instance.Get("JobLog.ColResult")).Append('\t')
              .Append(Loc.Instance.Get("JobLog.ColSteps")).Append('\t')
              .Append(Loc.Instance.Get("JobLog.ColDur")).Append('\n');
            foreach (Row r in rows)
                sb.Append(r.When).Append('\t').Append(r.Job).Append('\t')
                  .Append(r.Trigger).Append('\t').Append(r.Result).Append('\t')
                  .Append(r.Steps).Append('\t').Append(r.Dur).Append('\n');
            // The clipboard can be held by another process. That failure is swallowed, so the copy
            // silently does nothing.
            try { Clipboard.SetText(sb.ToString()); } catch (System.Runtime.InteropServices.ExternalException) { }
        }

        /// <summary>Exports the shown runs (this target, or every target) to a CSV file.</summary>
        private void Export_Click(object sender, RoutedEventArgs e)
        {
            // The grid is capped at `ReadMax` runs per target, so export reads again with a cap of
            // 100000 to cover the full history.
            var targets = _job != null ? new[] { _job } : _targets.ToArray();
            var rows = new List<(JobRun Run, InsightJob Job)>();
            foreach (InsightJob t in targets)
                foreach (JobRun r in JobRunLog.Read(t.Id, 100000)) rows.Add((r, t));
            rows.Sort((a, b) => b.Run.FinishedAt.CompareTo(a.Run.FinishedAt));
            // The check runs before the save dialog, so no dialog opens when there is nothing to
            // export.
            if (rows.Count == 0)
            {
                MessageDialog.Info(this, Loc.Instance.Get("JobLog.NoRuns"));
                return;
            }
            var dlg = new Microsoft.Win32.SaveFileDialog
            {
                FileName = _job != null ? Sanitize(_job.Name) + "_runs.csv" : "InsightPy_runs.csv",
                Filter = "CSV (*.csv)|*.csv",
                InitialDirectory = AppPaths.EnsureDir(AppPaths.Workspace),
            };
            if (dlg.ShowDialog(this) != true) return;

            var sb = new StringBuilder();
            sb.AppendLine("Job,StartedAt,FinishedAt,Trigger,Result,OkCount,Total,DurationMs,Steps");
            foreach (var (run, job) in rows)
            {
                // All steps of a run are packed into one field, for example "build:0(120ms) |
                // test:1(3400ms)".
                string steps = string.Join(" | ", run.Steps.Select(s => $"{s.Name}:{s.ExitCode}({s.DurationMs}ms)"));
                // The numeric fields are written as they are; every text field goes through `Csv`.
                sb.AppendLine(string.Join(",", new object[]
                {
                    Csv(job.Name), Csv(run.StartedAt.ToString("yyyy-MM-dd HH:mm:ss")),
                    Csv(run.FinishedAt.ToString("yyyy-MM-dd HH:mm:ss")), Csv(run.Trigger), Csv(run.Result),
                    run.OkCount, run.Total, run.DurationMs, Csv(steps),
                }));
            }
            // UTF8Encoding(true) writes a BOM, which lets Excel detect UTF-8 when it opens the
            // file.
            // A file open in another program or a read-only place is reported, not thrown.
            try { File.WriteAllText(dlg.FileName, sb.ToString(), new UTF8Encoding(true)); }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                MessageDialog.Info(this, ex.Message);
                return;
            }
            MessageDialog.Info(this, Loc.Instance.Get("JobLog.Exported") + "\n" + dlg.FileName);
        }

        private void Clear_Click(object sender, RoutedEventArgs e)
        {
            // Clearing needs a single target, so all-targets mode never wipes every log at once.
            if (_job == null)
            {
                MessageDialog.Info(this, Loc.Instance.Get("JobLog.SelectTargetToClear"));
                return;
            }
            if (!MessageDialog.Confirm(this, Loc.Instance.Get("JobLog.Clear") + " ?", _job.Name)) return;
            JobRunLog.Clear(_job.Id);
            // Reloads so the grid and cards reflect the cleared log.
            Reload();
        }

        /// <summary>Minimal CSV escaping (quote fields with commas/quotes/newlines) + a
        /// leading <c>'</c> when a field starts with a spreadsheet formula trigger
        /// (CSV formula injection).</summary>
        private static string Csv(string? s)
        {
            s ??= "";
            // Any text starting with +, -, = or @ gets a leading apostrophe, so "=SUM(A1)" becomes
            // "'=SUM(A1)".
            if (s.Length > 0 && s[0] is '+' or '-' or '=' or '@') s = "'" + s;
            // Quoting happens after the prefix, and inner quotes are doubled, so a"b,c becomes
            // "a""b,c".
            return (s.Contains(',') || s.Contains('"') || s.Contains('\n'))
                ? "\"" + s.Replace("\"", "\"\"") + "\"" : s;
        }

        private static string Sanitize(string name)
        {
            // Every character that is not a letter or digit becomes an underscore, so "Daily
            // Report!" becomes "Daily_Report_".
            string s = new string((name ?? "job").Select(c => char.IsLetterOrDigit(c) ? c : '_').ToArray());
            // An empty name would give an empty file name, so it falls back to "job".
            return string.IsNullOrWhiteSpace(s) ? "job" : s;
        }

        private void Header_Drag(object sender, MouseButtonEventArgs e)
        {
            // `DragMove` needs the mouse button to be down, hence the state check.
            if (e.ButtonState == MouseButtonState.Pressed) DragMove();
        }

        private void Close_Click(object sender, RoutedEventArgs e) => Close();

        /// <summary>One ListView row, already formatted for display.</summary>
        public sealed class Row
        {
            public string When { get; init; } = "";
            public string Job { get; init; } = "";
            public string Trigger { get; init; } = "";
            public string Result { get; init; } = "";
            public string Steps { get; init; } = "";
            public string Dur { get; init; } = "";
            /// <summary>
            /// Not part of the copied text; `OpenLogForSelected` uses it to find the run's schedule
            /// entry.
            /// </summary>
            public string JobId { get; init; } = "";
        }
    }
}
