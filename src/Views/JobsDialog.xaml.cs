/*
 * Edits jobs, which are ordered lists of existing script names plus error and retry settings,
 * loaded from JobStore. The left list picks which job the editor shows. Selection changes, closing
 * and every command go through FlushEditor, which writes the editor fields back into the edited
 * job and upserts it. While the editor or list is being refilled, the _loading flag turns that
 * write-back off. The step list is observable, and each change to it renumbers the rows and
 * rebuilds the available list, so buttons, drag-and-drop and keys only have to change _steps.
 * Deleting a job first removes its schedules and run log.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using InsightPy.Models;
using InsightPy.Services;
using InsightPy.ViewModels;

namespace InsightPy.Views;

/// <summary>
/// ジョブ編集ダイアログ。左でジョブを選び、右で「既存スクリプトの寄せ集め」を
/// 作る — `+`／ダブルクリック／ドラッグで処理順リストへ移し、リスト内は ▲▼ で並び替える。
/// [今すぐ実行] は呼び出し側へ実行を任せてダイアログを閉じる。削除はジョブ定義と
/// 紐づくスケジュール・ジョブログだけで、使ったスクリプトには触れない。
/// </summary>
public partial class JobsDialog : Window
{
    private readonly JobStore _jobStore = new();
    private readonly SchedulerService _scheduler = new();
    private readonly Action<InsightJob> _onRun;
    private readonly Func<bool>? _isRunning;
    private readonly Dictionary<string, string> _scriptCode = new();
    private readonly ObservableCollection<InsightJob> _jobs = new();
    private readonly ObservableCollection<StepRow> _steps = new();
    /// <summary>
    /// Master order of script names as passed in; SyncAvailable filters it, and positions in it
    /// decide which neighbour gets selected after an item is used.
    /// </summary>
    private readonly List<string> _allScripts = new();
    private readonly ObservableCollection<string> _available = new();
    /// <summary>
    /// The job whose values the editor currently shows. During a selection change it still points
    /// at the previous job, so FlushEditor saves the old job before the new one is loaded.
    /// </summary>
    private InsightJob? _editing;
    /// <summary>
    /// True while the controls are being refilled. It makes the selection handler and FlushEditor
    /// do nothing, so half-loaded fields are never written back into a job.
    /// </summary>
    private bool _loading;

    /// <param name="scripts">（スクリプト名, 本文）の一覧。</param>
    /// <param name="onRun">今すぐ実行：呼び出し側が保存済みスクリプトを走らせる。</param>
    /// <param name="isRunning">別のスクリプトが走行中なら true（二重起動の抑止）。</param>
    public JobsDialog(IEnumerable<(string Name, string Code)> scripts, Action<InsightJob> onRun,
        Func<bool>? isRunning = null)
    {
        InitializeComponent();
        _onRun = onRun;
        _isRunning = isRunning;
        foreach (var s in scripts)
        {
            _scriptCode[s.Name] = s.Code;
            _allScripts.Add(s.Name);
        }
        AvailableListBox.ItemsSource = _available;
        StepsListBox.ItemsSource = _steps;
        // Runs after every add, remove, move or clear, including the Clear and Add calls in
        // LoadIntoEditor, so numbering and the available list never fall out of step.
        _steps.CollectionChanged += (_, _) =>
        {
            Renumber();
            SyncAvailable();
        };
        foreach (var j in _jobStore.Load())
            _jobs.Add(j);
        JobListBox.ItemsSource = _jobs;
        // Setting the index raises JobList_SelectionChanged; FlushEditor does nothing because
        // _editing is still null, and the first job is loaded.
        if (_jobs.Count > 0)
            JobListBox.SelectedIndex = 0;
        // 起動直後の選択候補と、ジョブが無いときの案内を整える。
        SyncAvailable();
        UpdateEmptyHint();

        // ボタンは選択状態によって無効になるが、その理由をツールチップで伝える——
        // 無効のままだと「なぜ押せないのか」が分からずおかしい挙動に見える。
        foreach (var b in new[] { AddButton, RemoveButton, UpButton, DownButton })
            ToolTipService.SetShowOnDisabled(b, true);

        // Edits made without pressing Save are still stored when the window closes, provided the
        // name is not blank.
        Closing += (_, _) => FlushEditor();
    }

    private InsightJob? Selected => JobListBox.SelectedItem as InsightJob;

    private void JobList_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
        if (_loading) return;
        // Flushing first saves pending edits to the previous job; loading first would overwrite
        // the fields and lose them.
        FlushEditor();
        LoadIntoEditor(Selected);
    }

    /// <summary>
    /// A null job clears the editor to defaults: stop on error checked, retry 0, retry wait 30
    /// seconds.
    /// </summary>
    private void LoadIntoEditor(InsightJob? j)
    {
        _loading = true;
        _editing = j;
        JobNameBox.Text = j?.Name ?? "";
        StopOnErrorBox.IsChecked = j?.StopOnError ?? true;
        RetryBox.Text = (j?.RetryCount ?? 0).ToString();
        RetryWaitBox.Text = (j?.RetryIntervalSec ?? 30).ToString();
        // Clearing refills the available list with every script, and each following Add narrows it
        // again.
        _steps.Clear();
        if (j != null)
            foreach (var name in j.ScriptNames)
                _steps.Add(new StepRow(name));
        _loading = false;
        RefreshScheduleStatus();
    }

    /// <summary>このジョブの登録状況をジョブ編集パネルに出す（スケジュールはジョブにしか定義できない）。</summary>
    private void RefreshScheduleStatus()
    {
        var j = _editing;
        if (j == null)
        {
            ScheduleStatusText.Text = "";
            ScheduleButton.Content = Loc.Instance.Get("Job.SchedRegister");
            return;
        }
        // Only schedules whose JobId matches this job count; each is later shown as frequency,
        // optional time, on/off state and next run computed from now.
        var owned = _scheduler.Load().Where(s => s.JobId == j.Id).ToList();
        if (owned.Count == 0)
        {
            ScheduleStatusText.Text = Loc.Instance.Get("Job.SchedNone");
            ScheduleButton.Content = Loc.Instance.Get("Job.SchedRegister");
            return;
        }
        var jobParts = owned.Select(s =>
        {
            var label = SchedulerService.DescribeFrequency(s)
                        + (string.IsNullOrEmpty(s.Time) ? "" : " " + s.Time);
            var state = s.Enabled ? Loc.Instance.Get("Orch.On") : Loc.Instance.Get("Orch.Off");
            var next = SchedulerService.ComputeNextRun(s, DateTime.Now);
            var nextPart = next != null ? $"　{Loc.Instance.Get("Orch.Next")}: {next:MM/dd HH:mm}" : "";
            return $"{label}（{state}）{nextPart}";
        });
        // Parts are joined with " ／ ", so two schedules produce two segments; the button switches
        // from register to manage once any exist.
        ScheduleStatusText.Text = Loc.Instance.Format("Job.SchedActive", string.Join(" ／ ", jobParts));
        ScheduleButton.Content = Loc.Instance.Get("Job.SchedManage");
    }

    /// <summary>編集中のジョブへ画面の値を書き戻す（ジョブ1件だけ保存）。</summary>
    private void FlushEditor()
    {
        if (_editing == null || _loading) return;
        var name = (JobNameBox.Text ?? "").Trim();
        // A blank name makes the whole write-back a no-op, so a job whose name box was cleared
        // keeps its last stored values.
        if (string.IsNullOrEmpty(name)) return;
        _editing.Name = name;
        // Replaces the list with a new copy in the current row order.
        _editing.ScriptNames = _steps.Select(s => s.Name).ToList();
        _editing.StopOnError = StopOnErrorBox.IsChecked == true;
        // Non-numbers become 0 and numbers are clamped to 0..10, for example "15" gives 10 and
        // "-3" gives 0.
        _editing.RetryCount = int.TryParse((RetryBox.Text ?? "0").Trim(), out var rc) ? Math.Clamp(rc, 0, 10) : 0;
        // Non-numbers become 30 and numbers are clamped to 0..3600, for example "5000" gives 3600.
        _editing.RetryIntervalSec = int.TryParse((RetryWaitBox.Text ?? "30").Trim(), out var ri) ? Math.Clamp(ri, 0, 3600) : 30;
        _jobStore.Upsert(_editing);
    }

    /// <summary>ファイルを読み直して一覧を作り直し、指定 ID のジョブを再選択する。</summary>
    private void ReloadKeepingSelection(string? id)
    {
        // Clear deselects the list; _loading keeps that selection change from flushing or loading
        // anything.
        _loading = true;
        _jobs.Clear();
        foreach (var j in _jobStore.Load()) _jobs.Add(j);
        // A null or unknown id gives no pick, so the selection stays empty and the editor is left
        // as it was.
        var pick = _jobs.FirstOrDefault(x => x.Id == id);
        _loading = false;
        JobListBox.SelectedItem = pick;
        // The explicit load makes sure the editor holds the freshly read instance even if setting
        // SelectedItem raised no selection change.
        if (pick != null) LoadIntoEditor(pick);
    }

    private void New_Click(object sender, RoutedEventArgs e)
    {
        FlushEditor();
        var j = new InsightJob();
        // The new job is stored before it is selected, so it exists in the file even if the user
        // never edits it.
        _jobStore.Upsert(j);
        _jobs.Add(j);
        UpdateEmptyHint();
        // The selection change flushes the previous job again and loads the new one; the name box
        // then gets focus with its text selected for typing.
        JobListBox.SelectedItem = j;
        JobNameBox.Focus();
        JobNameBox.SelectAll();
    }

    private void Add_Click(object sender, RoutedEventArgs e)
    {
        // Appends at the end; the CollectionChanged handler then removes the name from the
        // available side.
        if (AvailableListBox.SelectedItem is string s)
            _steps.Add(new StepRow(s));
    }

    /// <summary>一覧のダブルクリック＝ + と同じ「末尾へ追加」（位置指定はドラッグで行う）。</summary>
    private void Available_DoubleClick(object sender, MouseButtonEventArgs e)
    {
        if (AvailableListBox.SelectedItem is string s)
            _steps.Add(new StepRow(s));
    }

    /// <summary>ジョブが1件も無いときの案内を出し分ける。</summary>
    private void UpdateEmptyHint()
    {
        EmptyEditorHint.Visibility = _jobs.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
    }

    private void Remove_Click(object sender, RoutedEventArgs e)
    {
        var i = StepsListBox.SelectedIndex;
        // Removing the row returns its script to the available list through SyncAvailable.
        if (i >= 0) _steps.RemoveAt(i);
    }

    /// <summary>処理順の現在並びで No を再採番する（ドラッグ・ボタンのどちらで動かしても常に合わせる）。</summary>
    private void Renumber()
    {
        for (var i = 0; i < _steps.Count; i++)
            _steps[i].Number = i + 1;
    }

    /// <summary>処理順リストに入っていないスクリプトを並べる選択側を作り直す。</summary>
    private void SyncAvailable()
    {
        // Names are compared ordinally, and the available list keeps the order of _allScripts.
        var usedSet = new HashSet<string>(_steps.Select(s => s.Name), StringComparer.Ordinal);
        var newAvail = _allScripts.Where(n => !usedSet.Contains(n)).ToList();
        var prevSelection = AvailableListBox.SelectedItem as string;
        // Rebuilding only when the content differs keeps the current selection through changes
        // that leave it unchanged, such as a Move.
        if (!newAvail.SequenceEqual(_available, StringComparer.Ordinal))
        {
            _available.Clear();
            foreach (var s in newAvail) _available.Add(s);
        }
        // The selection is empty when the selected item was just used and left the list.
        if (AvailableListBox.SelectedItem == null && _available.Count > 0)
        {
            // 使い切りの末尾から使った場合、先頭へ飛ぶと目線が行ったり来たりするため、
            // 直前の選択項目の位置（無ければ候補の並びの近い方の端）から選び直す。
            var prevIdx = prevSelection != null ? _allScripts.IndexOf(prevSelection) : -1;
            // Example with A,B,C,D: if B was selected and added, the list becomes A,C,D and C is
            // picked as the first item after B. If D was added, nothing comes later, so the last
            // item C is picked. With no previous selection, the first item is picked.
            AvailableListBox.SelectedItem = prevIdx < 0
                ? _available[0]
                : _available.FirstOrDefault(n => _allScripts.IndexOf(n) > prevIdx) ?? _available[^1];
        }
        // One hint shows when there are no scripts at all; the other shows when scripts exist but
        // every one is already in the step list.
        var noScripts = _allScripts.Count == 0;
        NoScriptsHint.Visibility = noScripts ? Visibility.Visible : Visibility.Collapsed;
        AllAddedHint.Visibility = !noScripts && _available.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        UpdateStepButtons();
    }

    private void StepsOrAvailable_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        => UpdateStepButtons();

    /// <summary>処理順リスト周りのボタン（追加／削除／▲▼）を現在の選択から出し分ける。</summary>
    private void UpdateStepButtons()
    {
        // Example with 3 steps and index 2 selected: up is enabled and down is disabled; with no
        // selection, remove, up and down are all disabled.
        var i = StepsListBox.SelectedIndex;
        AddButton.IsEnabled = AvailableListBox.SelectedItem is string;
        RemoveButton.IsEnabled = i >= 0;
        UpButton.IsEnabled = i > 0;
        DownButton.IsEnabled = i >= 0 && i < _steps.Count - 1;
    }

    private void Up_Click(object sender, RoutedEventArgs e) => MoveStep(-1);
    private void Down_Click(object sender, RoutedEventArgs e) => MoveStep(1);

    private void MoveStep(int delta)
    {
        var i = StepsListBox.SelectedIndex;
        if (i < 0) return;
        var j = i + delta;
        if (j < 0 || j >= _steps.Count) return;
        // Out-of-range targets returned above. The moved row is reselected and scrolled into view
        // so repeated presses keep moving the same row.
        _steps.Move(i, j);
        StepsListBox.SelectedIndex = j;
        StepsListBox.ScrollIntoView(_steps[j]);
    }

    // ---- 処理順リストの行をドラッグで並び替える ----
    // 左クリック＝選択のふるまいは邪魔せず、PreviewMouseLeftButtonDown で控えたクリック位置から
    // ドラッグ閾値を越えたときだけ DoDragDrop を始める。ドラッグ中は一覧上の「ここへ」ドロップ位置を
    // 線で示す（ドロップ完了時に必ず消す）。
    /// <summary>処理順リスト内の並び替えドラッグ（元の行インデックスを文字列で載せる）。</summary>
    private const string StepMoveFormat = "InsightPy.StepMove";

    /// <summary>一覧→処理順リストのドラッグ（追加するスクリプト名が乗る）。</summary>
    private const string StepAddFormat = "InsightPy.StepAdd";

    /// <summary>ドラッグ開始判定に使う左ボタン押下位置（Preview 系はキャプチャ前に位置を取る）。</summary>
    private Point _dragOrigin;

    /// <summary>処理順リスト内で掴んだ行の元インデックス（掴んでいない時は -1）。</summary>
    private int _dragFromIndex = -1;

    /// <summary>一覧→処理順リストのドラッグを始めてよい状態。
    /// MouseDown で行上なら真にし、ドラッグ開始時に落とす。</summary>
    private bool _availDragArmed;

    /// <summary>挿入位置線（並び替え・追加の Drop 動作中に出す。飾りなのでヒットテスト不可）。</summary>
    private InsertionLineAdorner? _insertLine;

    private void Steps_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        _dragOrigin = e.GetPosition(StepsListBox);
        // -1 when the press missed a row, which prevents a drag from starting.
        _dragFromIndex = IndexOfContainerAt(e.OriginalSource);
    }

    private void Steps_PreviewMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
    {
        if (e.LeftButton != MouseButtonState.Pressed || _dragFromIndex < 0) return;
        if (!ExceedsDragThreshold(e.GetPosition(StepsListBox))) return;

        var from = _dragFromIndex;
        // Reset before the drag so one press starts at most one drag. DoDragDrop returns only
        // after a drop or cancel, and finally removes the line in either case.
        _dragFromIndex = -1;
        var data = new DataObject(StepMoveFormat, from.ToString());
        try
        {
            DragDrop.DoDragDrop(StepsListBox, data, DragDropEffects.Move);
        }
        finally
        {
            HideInsertLine();
        }
    }

    /// <summary>クリックのふるまい（選択）を残すため MouseDown では掴んだ座標を控えるだけ。</summary>
    private void Available_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        _dragOrigin = e.GetPosition(AvailableListBox);
        // Only a press on a row arms the drag; the drag carries the currently selected name, not
        // necessarily the row under the pointer.
        _availDragArmed = IndexOfContainerAt(e.OriginalSource) >= 0;
    }

    /// <summary>一覧→処理順リストへのドラッグを、掴み＋閾値超えで始める（Copy）。</summary>
    private void Available_PreviewMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
    {
        if (e.LeftButton != MouseButtonState.Pressed || !_availDragArmed) return;
        if (!ExceedsDragThreshold(e.GetPosition(AvailableListBox))) return;

        _availDragArmed = false;
        // The drag is disarmed even when nothing is selected, so it waits for the next press.
        if (AvailableListBox.SelectedItem is not string name) return;
        var data = new DataObject(StepAddFormat, name);
        try
        {
            DragDrop.DoDragDrop(AvailableListBox, data, DragDropEffects.Copy);
        }
        finally
        {
            HideInsertLine();
        }
    }

    /// <summary>マウス移動がドラッグ相当かを判定する（システム推奨のしきい値。いずれかの軸で超えた時）。</summary>
    private bool ExceedsDragThreshold(Point now) =>
        System.Math.Abs(now.X - _dragOrigin.X) >= SystemParameters.MinimumHorizontalDragDistance ||
        System.Math.Abs(now.Y - _dragOrigin.Y) >= SystemParameters.MinimumVerticalDragDistance;

    private void Steps_DragOver(object sender, System.Windows.DragEventArgs e)
    {
        var isMove = e.Data.GetDataPresent(StepMoveFormat);
        var isAdd = e.Data.GetDataPresent(StepAddFormat);
        // Data from outside this dialog is refused with the None effect.
        if (!isMove && !isAdd)
        {
            e.Effects = DragDropEffects.None;
            e.Handled = true;
            return;
        }
        var p = e.GetPosition(StepsListBox);
        ShowInsertLine(DropIndexAt(p));
        AutoScroll(p);
        // A reorder shows a Move cursor and an add from the available list shows a Copy cursor.
        e.Effects = isMove ? DragDropEffects.Move : DragDropEffects.Copy;
        e.Handled = true;
    }

    private void Steps_DragLeave(object sender, System.Windows.DragEventArgs e) => HideInsertLine();

    private void Steps_Drop(object sender, System.Windows.DragEventArgs e)
    {
        HideInsertLine();
        // A value from 0 to Count, where Count means below the last row.
        var drop = DropIndexAt(e.GetPosition(StepsListBox));
        if (e.Data.GetDataPresent(StepMoveFormat) &&
            int.TryParse(e.Data.GetData(StepMoveFormat) as string, out var from))
        {
            if (from < 0 || from >= _steps.Count) return;
            // ドロップ位置の指数は「自分を外した列」での個所なので、元行より後ろなら1つ詰める。
            if (drop > from) drop--;
            drop = Math.Max(0, Math.Min(drop, _steps.Count - 1));
            if (drop == from) return;
            _steps.Move(from, drop);
            StepsListBox.SelectedIndex = drop;
        }
        else if (e.Data.GetDataPresent(StepAddFormat) &&
                 e.Data.GetData(StepAddFormat) is string name)
        {
            // Inserting raises CollectionChanged, which takes the name off the available list; a
            // drop past the end appends.
            _steps.Insert(Math.Max(0, Math.Min(drop, _steps.Count)), new StepRow(name));
            StepsListBox.SelectedIndex = Math.Max(0, Math.Min(drop, _steps.Count - 1));
        }

        // ドロップ後、キーだけで ▲▼ を続けられるよう選択行の ListBoxItem へフォーカスを移す。
        StepsListBox.Focus();
        // The container can be missing when the row has not been generated yet; then only the list
        // itself keeps focus.
        var item = StepsListBox.SelectedIndex >= 0
            ? StepsListBox.ItemContainerGenerator.ContainerFromIndex(StepsListBox.SelectedIndex) as System.Windows.Controls.ListBoxItem
            : null;
        item?.Focus();
        e.Handled = true;
    }

    /// <summary>画面位置から「ここへ」ドロップ位置（0..Count）を決める。行の上半分なら上、下半分なら下。</summary>
    private int DropIndexAt(Point p)
    {
        for (var i = 0; i < _steps.Count; i++)
        {
            // Rows without a generated or visible container are skipped.
            if (StepsListBox.ItemContainerGenerator.ContainerFromIndex(i) is not System.Windows.Controls.ListBoxItem item || !item.IsVisible) continue;
            var top = item.TranslatePoint(new Point(0, 0), StepsListBox).Y;
            // Example with 20 px rows starting at 0, 20 and 40: at Y 25 row 0's midpoint 10 fails
            // and row 1's midpoint 30 matches, so the result is 1.
            if (p.Y < top + item.ActualHeight / 2) return i;
        }
        return _steps.Count;
    }

    /// <summary>指定行の境目へ挿入位置線を出す（末尾は最終行の下、空は上端）。</summary>
    private void ShowInsertLine(int index)
    {
        // The adorner is created once and reused; while no adorner layer exists the result stays
        // null and creation is tried again on the next call.
        _insertLine ??= CreateInsertLine();
        if (_insertLine == null) return;
        double y;
        // An empty list draws near the top, an index past the rows draws below the last row, and a
        // missing last container leaves the line where it was.
        if (_steps.Count == 0)
            y = 2;
        else if (index < _steps.Count && StepsListBox.ItemContainerGenerator.ContainerFromIndex(index) is System.Windows.Controls.ListBoxItem item)
            y = item.TranslatePoint(new Point(0, 0), StepsListBox).Y;
        else if (StepsListBox.ItemContainerGenerator.ContainerFromIndex(_steps.Count - 1) is System.Windows.Controls.ListBoxItem last)
            y = last.TranslatePoint(new Point(0, 0), StepsListBox).Y + last.ActualHeight;
        else
            return;
        // The position is kept between 1 and the list height minus 1, so a line under a
        // scrolled-off row stays on the edge.
        _insertLine.Show(Math.Max(1, Math.Min(y, Math.Max(1, StepsListBox.ActualHeight - 1))));
    }

    /// <summary>処理順リストへ線を載せる Adorner を作る（置けない環境では null＝線を出さないで続行）。</summary>
    private InsertionLineAdorner? CreateInsertLine()
    {
        var layer = AdornerLayer.GetAdornerLayer(StepsListBox);
        if (layer == null) return null;
        // The theme brush is used when the resource exists, otherwise a fixed blue.
        var line = new InsertionLineAdorner(StepsListBox, TryFindResource("PrimaryBrush") as Brush ?? Brushes.DodgerBlue);
        layer.Add(line);
        return line;
    }

    private void HideInsertLine() => _insertLine?.Hide();

    /// <summary>ドラッグ中の端縁でリストを自動スクロールさせる（行数がリスト高を超えても着地点を取れるように）。</summary>
    private void AutoScroll(Point p)
    {
        var sv = FindScrollViewer(StepsListBox);
        if (sv == null) return;
        // Within 24 px of either edge, each DragOver event scrolls 12 px toward that edge.
        if (p.Y < 24) sv.ScrollToVerticalOffset(sv.VerticalOffset - 12);
        else if (p.Y > StepsListBox.ActualHeight - 24) sv.ScrollToVerticalOffset(sv.VerticalOffset + 12);
    }

    private static ScrollViewer? FindScrollViewer(DependencyObject root)
    {
        // Depth-first search that returns the first ScrollViewer met, which can be the root
        // itself.
        if (root is ScrollViewer sv) return sv;
        for (var i = 0; i < VisualTreeHelper.GetChildrenCount(root); i++)
        {
            var found = FindScrollViewer(VisualTreeHelper.GetChild(root, i));
            if (found != null) return found;
        }
        return null;
    }

    /// <summary>押された要素から親をたどって ListBoxItem を探し、その ItemsControl 内のインデックスを返す（無ければ -1）。</summary>
    private static int IndexOfContainerAt(object source)
    {
        var d = source as DependencyObject;
        while (d != null && d is not ListBoxItem)
            d = d is Visual or System.Windows.Media.Media3D.Visual3D
                ? VisualTreeHelper.GetParent(d)
                : LogicalTreeHelper.GetParent(d);
        if (d is not ListBoxItem item) return -1;
        // The owning ItemsControl comes from the item itself, so the same method serves both list
        // boxes.
        var parent = ItemsControl.ItemsControlFromItemContainer(item);
        if (parent == null) return -1;
        return parent.ItemContainerGenerator.IndexFromContainer(item);
    }

    /// <summary>右クリックされた行を選択する（ContextMenu の ▲▼ 削除 が、利用者のいま触っている行に対して動くように）。</summary>
    private void Steps_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
    {
        var idx = IndexOfContainerAt(e.OriginalSource);
        // Selects the row under the right click so the context menu's move and delete commands act
        // on that row.
        if (idx >= 0) StepsListBox.SelectedIndex = idx;
    }

    // 処理順リストのキー操作は Preview（トンネル）で捕捉する：Alt+↑↓ で並び替え、Delete で削除。
    private void Steps_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        // When Alt is held, WPF reports Key.System and the real key is in SystemKey.
        var key = e.Key == Key.System ? e.SystemKey : e.Key;   // Alt 併用時の正体は SystemKey 側
        if ((key == Key.Up || key == Key.Down) && (Keyboard.Modifiers & ModifierKeys.Alt) != 0)
        {
            MoveStep(key == Key.Up ? -1 : 1);
            e.Handled = true;
        }
        else if (e.Key == Key.Delete && StepsListBox.SelectedIndex >= 0)
        {
            _steps.RemoveAt(StepsListBox.SelectedIndex);
            e.Handled = true;
        }
    }

    /// <summary>編集中のジョブを書き戻して返す（編集中が無い、またはジョブ名が空なら案内して null）。</summary>
    private InsightJob? CommitOrWarn()
    {
        // No edited job returns null silently; only a blank name shows a message.
        if (_editing == null) return null;
        if (string.IsNullOrWhiteSpace(JobNameBox.Text))
        {
            MessageDialog.Info(this, Loc.Instance.Get("Job.NoName"));
            return null;
        }
        FlushEditor();
        return _editing;
    }

    private void Save_Click(object sender, RoutedEventArgs e)
    {
        var target = CommitOrWarn();
        if (target == null) return;
        // 「保存しました」の前に、ファイルを読み直して一覧へ反映する。
        ReloadKeepingSelection(target.Id);
        MessageDialog.Info(this, Loc.Instance.Get("Job.Saved"));
    }

    private void Delete_Click(object sender, RoutedEventArgs e)
    {
        // The edited job takes priority over the list selection.
        var j = _editing ?? Selected;
        if (j == null) return;
        // 削除するジョブに紐づくスケジュールがあれば件数を添えて確認する（連鎖して消す）。
        var owned = _scheduler.Load().Where(s => s.JobId == j.Id).ToList();
        var confirmMessage = owned.Count > 0
            ? Loc.Instance.Format("Job.DeleteConfirmWithSchedules", owned.Count)
            : Loc.Instance.Get("Job.DeleteConfirm");
        if (!MessageDialog.Confirm(this, confirmMessage, j.Name)) return;
        // 紐づくスケジュールを連鎖削除してからジョブを消す（失敗があれば理由を出してジョブは残す）
        var schedFailed = new List<string>();
        foreach (var sched in owned)
        {
            // Each failure is collected with its script name and message; any failure stops before
            // the job, its log or its definition is removed.
            var (ok, m) = _scheduler.Delete(sched);
            if (!ok) schedFailed.Add(sched.ScriptName + ": " + m);
        }
        if (schedFailed.Count > 0)
        {
            MessageDialog.Info(this, Loc.Instance.Format("Job.ScheduleDeleteFailed", string.Join("\n", schedFailed)));
            return;
        }
        // ジョブログも一緒に消す。
        try
        {
            // The run log is the file named after the job Id with a .jsonl extension in
            // JobRunsDir.
            var logPath = Path.Combine(AppPaths.JobRunsDir, j.Id + ".jsonl");
            if (File.Exists(logPath)) File.Delete(logPath);
        }
        catch { /* 削除失敗でジョブ定義の削除は止めない */ }
        _jobStore.Delete(j.Id);
        // _editing is cleared before the list changes, so the selection changes that follow cannot
        // flush the deleted job back into the store.
        _editing = null;
        _jobs.Remove(j);
        if (_jobs.Count > 0) JobListBox.SelectedIndex = 0;
        else LoadIntoEditor(null);
        UpdateEmptyHint();
    }

    private void RunNow_Click(object sender, RoutedEventArgs e)
    {
        var target = CommitOrWarn();
        if (target == null) return;
        if (target.ScriptNames.Count == 0)
        {
            MessageDialog.Info(this, Loc.Instance.Get("Job.NeedSteps"));
            return;
        }
        // A null delegate counts as not running.
        if (_isRunning?.Invoke() == true)
        {
            MessageDialog.Info(this, Loc.Instance.Get("Job.Busy"));
            return;
        }
        // The job is handed to the caller and the dialog closes without waiting for the run.
        _onRun(target);
        Close();
    }

    /// <summary>スケジュール管理（このジョブのスケジュール一覧・登録・編集）。</summary>
    private void Schedule_Click(object sender, RoutedEventArgs e)
    {
        var target = CommitOrWarn();
        if (target == null) return;
        if (target.ScriptNames.Count == 0)
        {
            MessageDialog.Info(this, Loc.Instance.Get("Job.NeedSteps"));
            return;
        }
        new OrchestratorDialog(target.Id) { Owner = this }.ShowDialog();
        // The modal dialog may have added, changed or removed schedules, so the status is read
        // again.
        RefreshScheduleStatus();
    }

    /// <summary>通知の送り先（Slack／メール）が1つでも設定されていれば true。</summary>
    internal static bool HasNotifyTarget()
    {
        var env = AssetsStore.GetEnvironment();
        // True when either value is present and not blank.
        return (env.TryGetValue("INSIGHTPY_SLACK_WEBHOOK", out var slack) && !string.IsNullOrWhiteSpace(slack))
               || (env.TryGetValue("INSIGHTPY_MAIL_HOST", out var mail) && !string.IsNullOrWhiteSpace(mail));
    }

    private void Log_Click(object sender, RoutedEventArgs e)
    {
        var target = _editing ?? Selected;
        if (target == null)
        {
            MessageDialog.Info(this, Loc.Instance.Get("Job.SaveFirst"));
            return;
        }
        // With a blank name the flush does nothing, but the log still opens for the job.
        FlushEditor();   // 開く前に編集中の状態を書き戻す
        new JobLogDialog(target) { Owner = this }.ShowDialog();
    }

    private void Header_Drag(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        // Lets the header move the window while the left button is held.
        if (e.ButtonState == System.Windows.Input.MouseButtonState.Pressed) DragMove();
    }

    private void Close_Click(object sender, RoutedEventArgs e) => Close();
}
