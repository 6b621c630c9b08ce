/*
 * Backs the main window: it runs Python code through a runtime service, keeps saved scripts in a
 * virtual folder tree, and derives license state that gates paid features. Scripts and the
 * explicit folder list live in memory, are written to the script store after each change, and
 * RebuildTree turns them into Tree nodes; folder paths are '/'-separated strings from
 * NormalizePath, mostly compared case-insensitively. Single runs (DoRunAsync) and job runs
 * (RunJobAsync) share IsRunning and one cancellation source, _cts, which Stop cancels, and both
 * send output to listeners through OutputReceived. RefreshLicense sets the free, trial and paid
 * flags and badge properties, and EnforceScheduleGate then turns scheduled tasks on or off to
 * match.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using InsightPy.Models;
using InsightPy.Services;
using InsightCommon.License;

namespace InsightPy.ViewModels
{
    public partial class MainViewModel : ObservableObject
    {
        /// <summary>
        /// Runtime shared by single runs and job steps; RuntimeLabel also reads whether its bundled
        /// runtime is available.
        /// </summary>
        private readonly PythonRuntimeService _python = new();
        /// <summary>
        /// Exists only while a run or job is in progress: created at the start, then disposed and
        /// set to null at the end, so Stop does nothing when idle.
        /// </summary>
        private CancellationTokenSource? _cts;

        /// <summary>
        /// Carries each output line from runs, plus job headers, retry notices and missing-step
        /// notices, all sent through AppendOutput.
        /// </summary>
        public event Action<string, bool>? OutputReceived;     // line, isError
        /// <summary>
        /// Raised at the start of each single run and each job so the view can drop the previous
        /// output.
        /// </summary>
        public event Action? OutputCleared;

        /// <summary>
        /// Each change re-queries CanExecute for both generated commands, so Run is disabled and
        /// Stop enabled for the length of a run.
        /// </summary>
        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(RunCommand))]
        [NotifyCanExecuteChangedFor(nameof(StopCommand))]
        private bool _isRunning;

        [ObservableProperty] private string _statusText = "";
        [ObservableProperty] private bool _hasError;
        /// <summary>
        /// Timeout for single runs only; job steps use JobStepTimeoutSeconds. The timeout message
        /// shows it in whole minutes, so 300 appears as 5.
        /// </summary>
        [ObservableProperty] private int _timeoutSeconds = 300;

        /// <summary>ジョブの各手順の制限時間（秒）。</summary>
        private const int JobStepTimeoutSeconds = 1800;

        /// <summary>
        /// Sets the first status text and listens for localization changes, so a language switch
        /// re-raises the localized computed properties and rebuilds the badge texts.
        /// </summary>
        public MainViewModel()
        {
            StatusText = Loc.Instance.Get("Status.Ready");
            Loc.Instance.PropertyChanged += (_, e) =>
            {
                // "Item[]" is the property name WPF bindings use for an indexer change; both it
                // and a Language change trigger a refresh.
                if (e.PropertyName is "Item[]" or "Language")
                {
                    OnPropertyChanged(nameof(RuntimeLabel));
                    OnPropertyChanged(nameof(PaidMarkerTip));
                    // Reset only when idle, so a running or finished-run message is not
                    // overwritten mid-run.
                    if (!IsRunning) StatusText = Loc.Instance.Get("Status.Ready");
                    // Rebuilds the plan badge, tip and upgrade hint in the new language.
                    RefreshLicense();
                }
            };
        }

        /// <summary>使用中のPython実行環境の表示名（同梱版/システム）。</summary>
        public string RuntimeLabel => _python.IsBundledRuntimeAvailable
            ? Loc.Instance.Get("Runtime.Bundled")
            : Loc.Instance.Get("Runtime.System");

        // ---- ライセンス（ヘッダー表示・Trial/再検証・スケジュールゲートの集約点）----
        private readonly InsightLicenseManager _license = new("INPY", "InsightPy");
        /// <summary>
        /// Handed only to the license dialog; it keeps its data under the app data directory and
        /// talks to the resolved license server.
        /// </summary>
        private readonly DeviceActivationService _activation =
            new(AppPaths.DataDir, InsightLicenseManager.ResolveLicenseServerUrl());
        /// <summary>
        /// Used only by the schedule gate, to switch all scheduled tasks on or off together.
        /// </summary>
        private readonly SchedulerService _scheduler = new();
        /// <summary>
        /// Shows the free badge until RefreshLicense runs for the first time.
        /// </summary>
        [ObservableProperty] private string _planText = Loc.Instance.Get("Plan.FreeBadge");

        /// <summary>
        /// Starts as free, so IsBusinessEntitled is false until InitLicense refreshes the license.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(IsBusinessEntitled))]
        private bool _isFree = true;

        [ObservableProperty] private string _upgradeHint = "";

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(ShowPaidMarker))]
        [NotifyPropertyChangedFor(nameof(PaidMarkerTip))]
        private bool _isPaidActive;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(PaidMarkerTip))]
        private bool _isTrial;

        /// <summary>有料機能（スケジュール実行・ジョブの順次実行）を使えるか（判定の集約点）。</summary>
        public bool IsBusinessEntitled => !IsFree;

        /// <summary>ライセンスマークの表示（有効なライセンスが無い時のみ表示）。</summary>
        public bool ShowPaidMarker => !IsPaidActive;

        // マウスオーバー説明
        public string PaidMarkerTip => IsTrial ? Loc.Instance.Get("Plan.ProTipTrial")
                                                : Loc.Instance.Get("Plan.ProTip");

        /// <summary>有料機能OFFでスケジュールを止めた時の通知（MainWindowがトーストで受ける）。</summary>
        public Action<string>? ScheduleGateNotice { get; set; }
        /// <summary>
        /// Set once the stop notice has been sent, so the toast appears at most once per view model
        /// even though the gate is applied again after server sync and after the license dialog.
        /// </summary>
        private bool _scheduleGateNotified;

        /// <summary>
        /// Call order matters: the trial clock is started before RefreshLicense reads trial state,
        /// the gate is applied from local state at once, and server verification runs afterwards
        /// and applies the gate again when it finishes.
        /// </summary>
        public void InitLicense()
        {
            EntitlementGate.EnsureStarted(_license);      // 初回起動からTrial期間開始
            RefreshLicense();
            EnforceScheduleGate();
            _ = SyncWithServerAsync();                     // サーバー検証（失効時は端末紐付けを解除）
        }

        /// <summary>
        /// When entitled, scheduled tasks are re-enabled; otherwise they are disabled, and the
        /// notice fires only when at least one task was actually stopped. Any exception is
        /// swallowed so a scheduler failure cannot break startup or the license dialog.
        /// </summary>
        private void EnforceScheduleGate()
        {
            try
            {
                if (IsBusinessEntitled)
                {
                    _scheduler.EnableAllForGate();
                }
                else if (_scheduler.DisableAllForGate() > 0 && !_scheduleGateNotified)
                {
                    _scheduleGateNotified = true;
                    ScheduleGateNotice?.Invoke(Loc.Instance.Get("Sched.GateStopped"));
                }
            }
            catch { }
        }

        /// <summary>
        /// Not awaited by InitLicense, so every exception must stay inside this method; the finally
        /// block refreshes the UI whether verification succeeded, failed or returned null.
        /// </summary>
        private async Task SyncWithServerAsync()
        {
            try
            {
                // A null result means no verdict, and the stored license is left as it is.
                var r = await _license.VerifyOnStartupAsync();
                // 解除すべき検証結果なら端末紐付けを解除する。
                if (r is not null && ShouldDeactivate(r.Code))
                {
                    _license.Deactivate();
                }
            }
            catch { /* 通信断・サーバー未起動はオフライン扱い（Trial/保存ライセンスで継続） */ }
            finally
            {
                // 検証結果をバッジ表示とスケジュールゲートに反映する。
                System.Windows.Application.Current?.Dispatcher.Invoke(() =>
                {
                    // Runs inside Dispatcher.Invoke because these set bound properties and the
                    // await may resume off the UI thread; with no current Application nothing is
                    // refreshed.
                    RefreshLicense();
                    EnforceScheduleGate();
                });
            }
        }

        /// <summary>
        /// 端末紐付けを解除すべき検証結果か。
        /// </summary>
        private static bool ShouldDeactivate(ActivationResultCode code) =>
            code is ActivationResultCode.UnpaidHold
                 or ActivationResultCode.Revoked
                 or ActivationResultCode.NotSellable
                 or ActivationResultCode.SignInRevoked
                 or ActivationResultCode.Expired;

        /// <summary>
        /// Only called for a plan other than None. Trial and Enterprise have their own badge text,
        /// and every other plan, PaidBusiness included, uses the generic paid badge.
        /// </summary>
        private static string PaidBadgeText(PlanCode plan) => plan switch
        {
            PlanCode.Trial => Loc.Instance.Get("Plan.TrialBadgePlain"),
            PlanCode.PaidEnterprise => Loc.Instance.Get("Plan.PaidBadgeEnt"),
            _ => Loc.Instance.Get("Plan.PaidBadge"),
        };

        /// <summary>
        /// Exactly one of IsPaidActive, IsTrial and IsFree ends up true. For example, no plan with
        /// the gate's trial at 5 days left gives IsTrial, the trial badge showing 5 and the
        /// "upgrade soon" hint with 5; no plan with the trial over gives IsFree, a limit of 10
        /// scripts and the buy hint.
        /// </summary>
        private void RefreshLicense()
        {
            var lic = _license.CurrentLicense;
            // Any plan code other than None counts as paid, including the Trial plan code.
            var paid = lic.Plan != PlanCode.None;
            var trialActive = EntitlementGate.IsTrialActive;
            IsPaidActive = paid;
            IsTrial = !paid && trialActive;
            IsFree = !paid && !trialActive;
            PlanText = paid ? PaidBadgeText(lic.Plan)
                            : trialActive ? Loc.Instance.Format("Plan.TrialBadge", EntitlementGate.TrialDaysLeft)
                                          : Loc.Instance.Get("Plan.FreeBadge");
            PlanBadgeTip = paid ? Loc.Instance.Get("Plan.PaidTip")
                                : trialActive ? Loc.Instance.Get("Plan.TrialTip")
                                              : Loc.Instance.Get("Plan.FreeTip");
            // Badge colours are chosen by plan; with no plan, the last arm picks the trial colours
            // while the gate's trial is active and neutral colours otherwise.
            var (bg, fg) = lic.Plan switch
            {
                PlanCode.PaidBusiness => ("#DBEAFE", "#2563EB"),
                PlanCode.PaidEnterprise => ("#EDE9FE", "#7C3AED"),
                PlanCode.Trial => ("#FEF3C7", "#D97706"),
                _ => trialActive ? ("#FEF3C7", "#D97706") : ("#F5F5F4", "#A8A29E"),
            };
            PlanBadgeBg = ToBrush(bg);
            PlanBadgeFg = ToBrush(fg);

            // 通常版の保存上限を反映（契約/トライアル中は無制限）
            MaxScripts = IsFree ? 10 : null;
            // Empty when paid; the countdown hint appears only during a trial with 7 or fewer days
            // left, and the plain buy hint is used otherwise.
            UpgradeHint = paid ? ""
                : trialActive && EntitlementGate.TrialDaysLeft <= 7
                    ? Loc.Instance.Format("Plan.UpgradeSoon", EntitlementGate.TrialDaysLeft)
                    : Loc.Instance.Get("Plan.UpgradeBuy");
        }

        [ObservableProperty] private double _menuFontSize = 13;

        [ObservableProperty] private string _planBadgeTip = "";
        [ObservableProperty] private System.Windows.Media.Brush _planBadgeBg = System.Windows.Media.Brushes.Transparent;
        [ObservableProperty] private System.Windows.Media.Brush _planBadgeFg = System.Windows.Media.Brushes.White;

        /// <summary>
        /// Parses a "#RRGGBB" string; if parsing fails, a transparent brush is returned.
        /// </summary>
        private static System.Windows.Media.SolidColorBrush ToBrush(string hex)
        {
            try { return new System.Windows.Media.SolidColorBrush(
                (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(hex)); }
            catch { return System.Windows.Media.Brushes.Transparent; }
        }

        /// <summary>
        /// Shows the dialog modally, then re-reads the license and re-applies the schedule gate, so
        /// changes made in the dialog reach the badge and the scheduler.
        /// </summary>
        public void ShowLicenseDialog(System.Windows.Window owner)
        {
            var dlg = new InsightCommon.UI.InsightLicenseDialog(new InsightCommon.UI.LicenseDialogOptions
            {
                ProductCode = "INPY",
                ProductName = "InsightPy",
                Locale = Loc.Instance.Language.ToLowerInvariant(),
                LicenseManager = _license,
                DeviceActivation = _activation,
                BrandColor = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#7C5CFF"),
            })
            { Owner = owner };
            dlg.ShowDialog();
            RefreshLicense();
            EnforceScheduleGate();
        }

        #region スクリプト管理（名前付き保存・便利ツールバー）

        /// <summary>
        /// Persists both the script list and the explicit folder list.
        /// </summary>
        private readonly ScriptStore _store = new();
        /// <summary>
        /// Flat list that holds every script; Tree is rebuilt from it after each change.
        /// </summary>
        public ObservableCollection<ScriptItem> Scripts { get; } = new();
        /// <summary>
        /// Explicit folder paths, kept so that empty folders survive; folders that hold scripts are
        /// derived from the scripts in AllFolders.
        /// </summary>
        private readonly List<string> _folders = new();
        public ObservableCollection<ScriptTreeNode> Tree { get; } = new();
        /// <summary>
        /// Paths of collapsed folders, compared case-insensitively; it outlives RebuildTree, so
        /// open and closed state is restored after each rebuild.
        /// </summary>
        private readonly HashSet<string> _collapsed = new(StringComparer.OrdinalIgnoreCase);

        [ObservableProperty] private ScriptItem? _selectedScript;

        /// <summary>通常版の保存上限（未設定=制限なし）。ライセンス反映時に設定。</summary>
        public int? MaxScripts { get; set; }

        /// <summary>起動時：保存済みスクリプトを復元。</summary>
        public void InitScripts()
        {
            // Replaces the in-memory state from the store, then rebuilds the tree.
            Scripts.Clear();
            foreach (var s in _store.Load()) Scripts.Add(s);
            _folders.Clear();
            _folders.AddRange(_store.LoadFolders());  // 空フォルダも含めて復元
            RebuildTree();
        }

        /// <summary>保存済みスクリプトの再読み込み。</summary>
        public void ReloadScripts() => InitScripts();

        // --- 仮想フォルダ操作 ---

        /// <summary>/ 区切りパスの正規化（\ を / に統一し、各要素の前後空白と空要素を除去）。</summary>
        internal static string NormalizePath(string? raw)
        {
            // Null or whitespace input gives "", which callers treat as the root.
            if (string.IsNullOrWhiteSpace(raw)) return "";
            // Example: " a\ b //c/ " splits into " a", " b ", "", "c", " ", is trimmed and
            // filtered to a, b, c, and is joined as "a/b/c".
            var parts = (raw ?? "").Replace('\\', '/').Split('/')
                .Select(p => p.Trim()).Where(p => p.Length > 0);
            return string.Join("/", parts);
        }

        /// <summary>
        /// Expects a normalized path; "a/b/c" adds "a", "a/b" and "a/b/c".
        /// </summary>
        private static void AddWithAncestors(HashSet<string> set, string path)
        {
            var parts = path.Split('/');
            for (int i = 1; i <= parts.Length; i++)
                set.Add(string.Join("/", parts.Take(i)));
        }

        /// <summary>
        /// Union of explicit and script folders, each expanded to its ancestors. The set is
        /// ordinal, so "A" and "a" stay as separate entries.
        /// </summary>
        public IReadOnlyList<string> AllFolders()
        {
            var set = new HashSet<string>(StringComparer.Ordinal);
            foreach (var f in _folders)            // 空フォルダ含む明示一覧も親へ展開
            {
                var n = NormalizePath(f);
                if (n.Length > 0) AddWithAncestors(set, n);
            }
            foreach (var s in Scripts)             // スクリプト所属から階層を導出
            {
                var p = NormalizePath(s.Folder);
                if (p.Length > 0) AddWithAncestors(set, p);
            }
            // Ordinal sorting puts every folder before its descendants, because a prefix sorts
            // ahead of any longer string that starts with it; RebuildTree relies on this.
            return set.OrderBy(x => x, StringComparer.Ordinal).ToList();
        }

        /// <summary>
        /// Builds folders first so that script nodes can find their folder, then marks projects;
        /// folder nodes are created from the sorted AllFolders list.
        /// </summary>
        public void RebuildTree()
        {
            Tree.Clear();
            var folderNodes = new Dictionary<string, ScriptTreeNode>(StringComparer.Ordinal);
            foreach (var f in AllFolders())
            {
                int idx = f.LastIndexOf('/');
                // The node shows only the last segment, so "a/b" is labelled "b".
                string name = idx < 0 ? f : f[(idx + 1)..];
                var node = new ScriptTreeNode { IsFolder = true, Name = name, FolderPath = f,
                                                IsExpanded = !_collapsed.Contains(f) };
                folderNodes[f] = node;
                if (idx < 0)
                {
                    Tree.Add(node);
                }
                else
                {
                    var parent = f[..idx];
                    // The parent always exists already because of the sort order; the fallback to
                    // the root is a guard.
                    if (folderNodes.TryGetValue(parent, out var pn)) pn.Children.Add(node);
                    else Tree.Add(node);
                }
            }
            var scriptNodes = new Dictionary<ScriptItem, ScriptTreeNode>();
            // Scripts are added in name order using the current culture, after all folders, so
            // within each folder the subfolders come before the scripts.
            foreach (var s in Scripts.OrderBy(x => x.Name, StringComparer.CurrentCulture))
            {
                var folder = NormalizePath(s.Folder);
                var node = new ScriptTreeNode { IsFolder = false, Name = s.Name, Script = s };
                scriptNodes[s] = node;
                // Scripts in the root, or whose folder has no node, go to the top level.
                if (folder.Length > 0 && folderNodes.TryGetValue(folder, out var fn)) fn.Children.Add(node);
                else Tree.Add(node);
            }
            MarkProjects(folderNodes, scriptNodes);   // ルート直下フォルダのプロジェクト表示と入口マーク
        }

        /// <summary>
        /// Checks FileName, not the display name, against the two usual Python entry file names,
        /// ignoring case.
        /// </summary>
        private static bool IsEntryFile(ScriptItem s)
            => string.Equals(s.FileName, "main.py", StringComparison.OrdinalIgnoreCase)
               || string.Equals(s.FileName, "__main__.py", StringComparison.OrdinalIgnoreCase);

        /// <summary>指定フォルダ配下の全スクリプト（サブフォルダ含む）。</summary>
        private List<ScriptItem> ProjectMembers(string root)
            => Scripts.Where(s => IsSelfOrUnder(NormalizePath(s.Folder), root)).ToList();

        /// <summary>入口の決定：手動指定(IsEntryPoint) → ルート直下の入口ファイル → 配下で最初の入口ファイル。</summary>
        private static ScriptItem? ResolveEntry(List<ScriptItem> members, string root)
            => members.FirstOrDefault(s => s.IsEntryPoint)
               ?? members.FirstOrDefault(s => IsEntryFile(s)
                   && string.Equals(NormalizePath(s.Folder), root, StringComparison.OrdinalIgnoreCase))
               ?? members.FirstOrDefault(IsEntryFile);

        /// <summary>ルート直下フォルダのうち、メンバーが2件以上または入口を持つものをプロジェクトとしてマークし、入口ノードにも印を付ける。</summary>
        private void MarkProjects(Dictionary<string, ScriptTreeNode> folderNodes, Dictionary<ScriptItem, ScriptTreeNode> scriptNodes)
        {
            // Only top-level folders (with no '/') can be projects. For example, a folder holding
            // just "util" is left unmarked, while a folder holding only main.py is marked because
            // it has an entry.
            foreach (var n in folderNodes.Values.Where(n => n.FolderPath?.Contains('/') == false))
            {
                var root = n.FolderPath!;
                var members = ProjectMembers(root);
                if (members.Count == 0) continue;
                var entry = ResolveEntry(members, root);
                if (members.Count < 2 && entry is null) continue;
                n.IsProjectRoot = true;
                // The entry node is marked even when the entry sits in a subfolder of the project.
                if (entry is not null && scriptNodes.TryGetValue(entry, out var en)) en.IsEntry = true;
            }
        }

        /// <summary>フォルダの開閉状態を記録（ツリー再構築時に復元）。</summary>
        public void SetFolderExpanded(string folder, bool expanded)
        {
            // The key is stored as given, but RebuildTree looks up normalized paths, so callers
            // should pass the node's FolderPath.
            if (expanded) _collapsed.Remove(folder);
            else _collapsed.Add(folder);
        }

        /// <summary>
        /// The "/" suffix keeps sibling prefixes apart: "a/b" is under "a", but "ab" is not.
        /// </summary>
        internal static bool IsSelfOrUnder(string folder, string path)
            => string.Equals(folder, path, StringComparison.OrdinalIgnoreCase)
               || folder.StartsWith(path + "/", StringComparison.OrdinalIgnoreCase);

        /// <summary>新規フォルダを空のまま作成（/ 区切りで階層指定可）。</summary>
        public (bool ok, string msg) CreateFolder(string rawName)
        {
            // The duplicate check covers derived folders too, so a folder implied by a script's
            // path cannot be created again.
            var name = NormalizePath(rawName);
            if (name.Length == 0) return (false, Loc.Instance.Get("Msg.EmptyName"));
            if (AllFolders().Any(f => string.Equals(f, name, StringComparison.OrdinalIgnoreCase)))
                return (false, Loc.Instance.Format("Folder.Exists", name));
            // PersistFolders saves the full AllFolders list, not only _folders.
            _folders.Add(name);
            PersistFolders();
            RebuildTree();
            return (true, Loc.Instance.Format("Folder.Created", name));
        }

        /// <summary>フォルダと配下フォルダ・配下スクリプトの所属を一括書き換え（仮想フォルダの名前変更/移動）。</summary>
        public (bool ok, string msg) RenameFolder(string oldPath, string rawNew)
        {
            // Renaming also moves: a new name with '/' places the folder under another parent, and
            // every descendant keeps its relative path.
            var oldP = NormalizePath(oldPath);
            var name = NormalizePath(rawNew);
            if (name.Length == 0) return (false, Loc.Instance.Get("Msg.EmptyName"));
            // Renaming to the identical path is a silent success with nothing written.
            if (string.Equals(oldP, name, StringComparison.Ordinal)) return (true, "");
            // Rejects a target equal to or inside the old path, for example "a" to "a/x", because
            // the prefix rewrite cannot move a folder into itself.
            if (IsSelfOrUnder(name, oldP)) return (false, Loc.Instance.Format("Folder.Exists", name));
            if (AllFolders().Any(f => string.Equals(f, name, StringComparison.OrdinalIgnoreCase)))
                return (false, Loc.Instance.Format("Folder.Exists", name));

            // ReplacePrefix swaps the oldP prefix for the new name and keeps the rest. With oldP "a"
            // and name "x", "a/b/c" becomes "x/b/c".
            string ReplacePrefix(string folder) => string.Equals(folder, oldP, StringComparison.OrdinalIgnoreCase)
                ? name : name + folder[oldP.Length..];
            // Explicit folders are normalized before matching, and only matching ones are
            // rewritten.
            for (int i = 0; i < _folders.Count; i++)
            {
                var f = NormalizePath(_folders[i]);
                if (IsSelfOrUnder(f, oldP)) _folders[i] = ReplacePrefix(f);
            }
            // Root scripts (empty folder) are skipped, so they never match the old prefix.
            foreach (var s in Scripts)
            {
                var f = NormalizePath(s.Folder);
                if (f.Length > 0 && IsSelfOrUnder(f, oldP)) s.Folder = ReplacePrefix(f);
            }
            // Iterates over a snapshot because the set changes inside the loop; collapsed state
            // follows the renamed folders.
            foreach (var c in _collapsed.Where(c => IsSelfOrUnder(c, oldP)).ToList())
            {
                _collapsed.Remove(c);
                _collapsed.Add(ReplacePrefix(c));
            }
            // Both lists are saved, because folders and script memberships changed together.
            PersistFolders();
            Persist();
            RebuildTree();
            return (true, "");
        }

        /// <summary>フォルダと配下フォルダ・スクリプトを削除。</summary>
        public void DeleteFolder(string path)
        {
            // Removes the scripts first, working from a snapshot so Scripts is not changed while
            // it is being enumerated.
            var p = NormalizePath(path);
            Scripts.Where(s => IsSelfOrUnder(NormalizePath(s.Folder), p)).ToList()
                   .ForEach(s => Scripts.Remove(s));
            _folders.RemoveAll(f => IsSelfOrUnder(NormalizePath(f), p));
            _collapsed.RemoveWhere(c => IsSelfOrUnder(c, p));
            // Clears the selection if it pointed at a deleted script, so the editor does not keep
            // a removed item.
            if (SelectedScript is not null && IsSelfOrUnder(NormalizePath(SelectedScript.Folder), p))
                SelectedScript = null;
            PersistFolders();
            Persist();
            RebuildTree();
        }

        /// <summary>フォルダ本体と配下を含むスクリプト件数（削除確認の表示用）。</summary>
        public int FolderScriptCount(string path)
        {
            // Counts scripts in the folder and in all its subfolders, using the same rule as
            // DeleteFolder.
            var p = NormalizePath(path);
            return Scripts.Count(s => IsSelfOrUnder(NormalizePath(s.Folder), p));
        }

        /// <summary>
        /// An empty or blank target means the root, which is stored as a null Folder.
        /// </summary>
        public void MoveScript(ScriptItem script, string? targetFolder)
        {
            var t = NormalizePath(targetFolder);
            var folder = t.Length == 0 ? null : t;
            // Compares the raw Folder value with null treated as "", so moving a script to where
            // it already is does nothing and writes nothing.
            if (string.Equals(script.Folder ?? "", folder ?? "", StringComparison.OrdinalIgnoreCase)) return;
            // A script with the same name, ignoring case, already in the target blocks the move;
            // only the status text reports it.
            if (Scripts.Any(s => !ReferenceEquals(s, script)
                                  && string.Equals(s.Name, script.Name, StringComparison.OrdinalIgnoreCase)
                                  && string.Equals(s.Folder ?? "", folder ?? "", StringComparison.OrdinalIgnoreCase)))
            {
                StatusText = Loc.Instance.Format("Move.Clash", script.Name);
                return;
            }
            script.Folder = folder;
            Persist();
            RebuildTree();
            StatusText = Loc.Instance.Format("Move.Done", script.Name, folder ?? Loc.Instance.Get("Folder.Root"));
        }

        /// <summary>
        /// The name is trimmed and checked for a clash only within the script's own folder,
        /// ignoring case; the folder is unchanged.
        /// </summary>
        public (bool ok, string msg) RenameScript(ScriptItem script, string rawName)
        {
            var name = (rawName ?? "").Trim();
            if (string.IsNullOrWhiteSpace(name)) return (false, Loc.Instance.Get("Msg.EmptyName"));
            if (Scripts.Any(s => !ReferenceEquals(s, script)
                                  && string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase)
                                  && string.Equals(s.Folder ?? "", script.Folder ?? "", StringComparison.OrdinalIgnoreCase)))
                return (false, Loc.Instance.Format("Move.Clash", name));
            script.Name = name;
            script.UpdatedAt = DateTime.Now;
            Persist();
            RebuildTree();
            return (true, "");
        }

        /// <summary>
        /// Example: "tools/sub/run" with no folder saves "run" into folder "tools/sub". A leading
        /// slash (slash at 0) is not split, and the folder is trimmed but not normalized.
        /// </summary>
        public (bool ok, string msg) SaveScript(string rawName, string code, string? folder = null)
        {
            var name = (rawName ?? "").Trim();
            // 名前に / が含まれ、フォルダ未指定なら、前半をフォルダとして扱う
            var slash = name.LastIndexOf('/');
            if (slash > 0 && string.IsNullOrEmpty(folder))
            {
                folder = name[..slash].Trim();
                name = name[(slash + 1)..].Trim();
            }
            folder = string.IsNullOrWhiteSpace(folder) ? null : folder.Trim();
            if (string.IsNullOrWhiteSpace(name)) return (false, Loc.Instance.Get("Msg.EmptyName"));

            // 同じフォルダの同名スクリプトは上書き保存
            var existing = Scripts.FirstOrDefault(s =>
                string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase)
                && string.Equals(s.Folder ?? "", folder ?? "", StringComparison.OrdinalIgnoreCase));
            // The limit applies only to new scripts: with MaxScripts 10 and 10 saved, a new name
            // fails while overwriting an existing script still succeeds.
            if (existing is null && MaxScripts is { } limit && Scripts.Count >= limit)
                return (false, Loc.Instance.Format("Msg.SaveLimit", limit));
            if (existing is not null)
            {
                existing.Code = code;
                existing.UpdatedAt = DateTime.Now;
                SelectedScript = existing;
            }
            else
            {
                var item = new ScriptItem { Name = name, Folder = folder, Code = code };
                Scripts.Add(item);
                SelectedScript = item;
            }
            Persist();
            RebuildTree();
            // The message shows "folder/name", or just the name for the root.
            return (true, Loc.Instance.Format("Msg.Saved", folder is null ? name : folder + "/" + name));
        }

        /// <summary>
        /// Does nothing when nothing is selected.
        /// </summary>
        public void DeleteSelected()
        {
            if (SelectedScript is null) return;
            Scripts.Remove(SelectedScript);
            SelectedScript = null;
            Persist();
            RebuildTree();
        }

        public void DeleteScript(ScriptItem item)
        {
            Scripts.Remove(item);
            if (ReferenceEquals(SelectedScript, item)) SelectedScript = null;
            Persist();
            RebuildTree();
        }

        /// <summary>
        /// 教材ファイル一式をフォルダにまとめてプロジェクトとして開く。
        /// 同じフォルダに同名スクリプトが既にあればそれを残し、新規分だけ追加する（上限は新規分で判定）。
        /// 戻り値: (最初のスクリプト名, その本文, 失敗理由)。
        /// </summary>
        public (string folder, string entry, string err) OpenLessonProject(
            string folderName, IReadOnlyList<LessonFile> files)
        {
            // An empty folder name or an empty file list returns three empty strings, so the
            // caller sees no error message.
            var folder = NormalizePath(folderName);
            if (folder.Length == 0 || files is null || files.Count == 0) return ("", "", "");

            // Counts distinct trimmed names not already in the folder; files a, b and B, with a
            // already present, give 1 new script.
            var newCount = files.Select(lf => (lf.Name ?? "").Trim())
                .Where(n => n.Length > 0)
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .Count(n => !Scripts.Any(s => string.Equals(s.Name, n, StringComparison.OrdinalIgnoreCase)
                                              && string.Equals(s.Folder ?? "", folder, StringComparison.OrdinalIgnoreCase)));
            // Judged on the new scripts only, so reopening an existing lesson does not hit the
            // limit.
            if (MaxScripts is { } limit && Scripts.Count + newCount > limit)
                return ("", "", Loc.Instance.Format("Msg.ProjectLimit", limit));

            // フォルダが無ければ作成
            if (!AllFolders().Any(f => string.Equals(f, folder, StringComparison.OrdinalIgnoreCase)))
            {
                _folders.Add(folder);
                PersistFolders();
            }

            // The first named file in list order becomes the one selected, whether it already
            // existed or was just added.
            ScriptItem? entry = null;
            foreach (var lf in files)
            {
                var name = (lf.Name ?? "").Trim();
                if (string.IsNullOrWhiteSpace(name)) continue;
                var existing = Scripts.FirstOrDefault(s =>
                    string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase)
                    && string.Equals(s.Folder ?? "", folder, StringComparison.OrdinalIgnoreCase));
                if (existing is not null)
                {
                    // Existing scripts are kept as they are; their code is not overwritten by the
                    // lesson files.
                    entry ??= existing;
                    continue;
                }
                var item = new ScriptItem { Name = name, Folder = folder, Code = lf.Code };
                Scripts.Add(item);
                entry ??= item;
            }

            Persist();
            RebuildTree();
            if (entry is null) return ("", "", "");
            SelectedScript = entry;
            StatusText = Loc.Instance.Format("Project.Opened", folder, entry.Name);
            return (entry.Name, entry.Code, "");
        }

        /// <summary>プロジェクト実行用に、選択スクリプトのルートフォルダ配下をルートからの相対パスでまとめる（先頭が入口）。単一ファイル実行ならnull。</summary>
        private (IReadOnlyList<ProjectFile>? files, string? entry) BuildProjectFiles(string editorCode, ScriptItem? forcedEntry = null)
        {
            // The project is the whole top-level folder, even when the selected script sits in a
            // subfolder.
            var sel = SelectedScript;
            var folder = NormalizePath(sel?.Folder);
            if (sel is null || folder.Length == 0) return (null, null);
            var root = folder.Split('/')[0];

            // Paths are relative to the root: with root "p", a script in "p/lib" with file name
            // u.py gives "lib/u.py", and one in "p" gives just its file name.
            string Rel(ScriptItem s)
            {
                var f = NormalizePath(s.Folder);
                var sub = string.Equals(f, root, StringComparison.OrdinalIgnoreCase)
                    ? "" : f[(root.Length + 1)..];
                return sub.Length == 0 ? s.FileName : (sub + "/" + s.FileName);
            }
            // The code being run belongs to the forced entry, or else to the selected script, whose
            // live editor text runs with unsaved edits. Every other member uses its stored Code.
            string ContentOf(ScriptItem s) => ReferenceEquals(s, forcedEntry ?? sel) ? editorCode : s.Code;

            var members = ProjectMembers(root);
            // Fewer than two members means a plain single-file run.
            if (members.Count < 2) return (null, null);             // 1件だけなら単一ファイル実行
            // The entry order is a forced entry, then ResolveEntry's choice, then the selected
            // script.
            var entry = forcedEntry ?? ResolveEntry(members, root) ?? sel;
            var entryRel = Rel(entry);

            var files = new List<ProjectFile> { new(entryRel, ContentOf(entry)) };  // 先頭が入口
            // Paths are deduplicated ignoring case; a later member whose path matches one already
            // listed is left out.
            var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { entryRel };
            foreach (var s in members)
            {
                if (ReferenceEquals(s, entry)) continue;
                var rel = Rel(s);
                if (seen.Add(rel)) files.Add(new ProjectFile(rel, ContentOf(s)));
            }
            return (files, entryRel);
        }

        /// <summary>指定スクリプトをプロジェクトの入口に設定（同じプロジェクトの他メンバーは解除）。</summary>
        public void SetAsEntry(ScriptItem item)
        {
            // Root scripts cannot be entries. The flag is set on this item and cleared on every
            // other member of its top-level project, subfolders included.
            var folder = NormalizePath(item.Folder);
            if (folder.Length == 0) return;
            var root = folder.Split('/')[0];
            var members = ProjectMembers(root);
            foreach (var m in members) m.IsEntryPoint = ReferenceEquals(m, item);
            Persist();
            RebuildTree();
            StatusText = Loc.Instance.Format("Entry.Set", item.Name);
        }

        /// <summary>新規スクリプトを、同じフォルダの既存名と重ならない名前で作成して選択する。</summary>
        public (bool ok, string msg, ScriptItem? item) CreateNewScript(string? folder)
        {
            // The folder is trimmed but not normalized; blank means the root.
            folder = string.IsNullOrWhiteSpace(folder) ? null : folder.Trim();
            // Creating always adds a script, so it is refused once the limit is reached.
            if (MaxScripts is { } limit && Scripts.Count >= limit)
                return (false, Loc.Instance.Format("Msg.SaveLimit", limit), null);
            // Tries the base name, then base2, base3 and so on until no script in the same folder
            // has that name, ignoring case.
            var baseName = Loc.Instance.Get("Script.NewName");
            var name = baseName;
            int n = 2;
            while (Scripts.Any(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase)
                                     && string.Equals(s.Folder ?? "", folder ?? "", StringComparison.OrdinalIgnoreCase)))
                name = $"{baseName}{n++}";
            var item = new ScriptItem { Name = name, Folder = folder, Code = "" };
            Scripts.Add(item);
            SelectedScript = item;
            Persist();
            RebuildTree();
            return (true, Loc.Instance.Format("Msg.CreatedScript", name), item);
        }

        /// <summary>スクリプト一覧を保存する（外部で内容を書き換えた後に使用）。</summary>
        public void PersistScripts() => Persist();

        /// <summary>
        /// Writes the whole script list each time, not just the changed item.
        /// </summary>
        private void Persist() => _store.SaveAll(Scripts);
        private void PersistFolders() => _store.SaveFolders(AllFolders());  // フォルダも完全反映（空フォルダ含む）

        /// <summary>
        /// Any language other than "EN" uses the Japanese names.
        /// </summary>
        private static bool IsJa => Loc.Instance.Language != "EN";

        /// <summary>チュートリアル用フォルダ名（UI言語で使い分け）。</summary>
        private const string TutorialFolderJa = "チュートリアル";
        private const string TutorialFolderEn = "Tutorial";

        /// <summary>現在のUI言語でのチュートリアル用フォルダ名。</summary>
        public static string TutorialFolder => IsJa ? TutorialFolderJa : TutorialFolderEn;

        /// <summary>デモジョブの名前（UI言語で使い分け）。</summary>
        private const string TutorialJobNameJa = "デモジョブ";
        private const string TutorialJobNameEn = "Demo job";
        public static string TutorialJobName => IsJa ? TutorialJobNameJa : TutorialJobNameEn;

        /// <summary>チュートリアルのデモスクリプト（表示名と本文。UI言語で使い分け。ジョブの実行順）。</summary>
        private static readonly (string Name, string Code)[] DemosJa =
        {
            ("あいさつ", "print(\"こんにちは、InsightPy！\")\nprint(\"これはチュートリアルのサンプルです。\")"),
            ("日付", "import datetime\nprint(\"今日は\", datetime.date.today(), \"です\")"),
            ("合計", "nums = [10, 20, 30, 40]\nprint(\"数値:\", nums)\nprint(\"合計:\", sum(nums))"),
        };
        /// <summary>
        /// Same three steps as the Japanese set, in the same order, which is also the demo job's
        /// step order.
        /// </summary>
        private static readonly (string Name, string Code)[] DemosEn =
        {
            ("Greeting", "print(\"Hello from InsightPy!\")\nprint(\"This is a tutorial sample.\")"),
            ("Today", "import datetime\nprint(\"Today is\", datetime.date.today())"),
            ("Total", "nums = [10, 20, 30, 40]\nprint(\"Numbers:\", nums)\nprint(\"Total:\", sum(nums))"),
        };

        /// <summary>既にどちらかの言語のデモがあればそのセットを、無ければ現在の言語のセットを使う。</summary>
        private (string folder, (string Name, string Code)[] demos) ResolveDemoSet()
        {
            // Checks the Japanese set first; if any of its scripts exists in its folder, that set
            // is reused, so switching language does not create a second tutorial folder.
            var sets = new[]
            {
                (TutorialFolderJa, DemosJa),
                (TutorialFolderEn, DemosEn),
            };
            foreach (var (folder, demos) in sets)
            {
                if (demos.Any(d => Scripts.Any(s => string.Equals(s.Folder, folder, StringComparison.OrdinalIgnoreCase)
                                                    && string.Equals(s.Name, d.Name, StringComparison.Ordinal))))
                    return (folder, demos);
            }
            return (TutorialFolder, IsJa ? DemosJa : DemosEn);
        }

        /// <summary>チュートリアル用のデモスクリプトを用意し（既存は本文を更新）、デモジョブを登録する。保存上限を超える場合はnull。</summary>
        public InsightJob? SeedTutorialDemo()
        {
            // Unlike lesson projects, existing demo scripts have their code reset to the demo
            // text.
            var (folder, demos) = ResolveDemoSet();
            // 新規に追加される件数で保存上限を判定する
            var newCount = demos.Count(d => !Scripts.Any(
                s => string.Equals(s.Folder, folder, StringComparison.OrdinalIgnoreCase)
                     && string.Equals(s.Name, d.Name, StringComparison.Ordinal)));
            // Null tells the caller the limit would be exceeded; nothing has been written at that
            // point.
            if (MaxScripts is { } limit && Scripts.Count + newCount > limit)
                return null;
            // フォルダが無ければ作成
            if (!AllFolders().Any(f => string.Equals(f, folder, StringComparison.OrdinalIgnoreCase)))
            {
                _folders.Add(folder);
                PersistFolders();
            }
            foreach (var (name, code) in demos)
            {
                var existing = Scripts.FirstOrDefault(s =>
                    string.Equals(s.Folder, folder, StringComparison.OrdinalIgnoreCase)
                    && string.Equals(s.Name, name, StringComparison.Ordinal));
                // Folder matching ignores case but names must match exactly, the same rules
                // ResolveDemoSet uses.
                if (existing is null) Scripts.Add(new ScriptItem { Name = name, Folder = folder, Code = code });
                else existing.Code = code;
            }
            Persist();
            RebuildTree();

            // Loads all saved jobs so an existing demo job, in either language, is updated rather
            // than duplicated.
            var jobStore = new JobStore();
            var jobs = jobStore.Load();
            // 現在の言語名、和名、英名の順で既存のデモジョブを探し、無ければ新規作成
            var job = jobs.FirstOrDefault(j => j.Name == TutorialJobName)
                      ?? jobs.FirstOrDefault(j => j.Name == TutorialJobNameJa)
                      ?? jobs.FirstOrDefault(j => j.Name == TutorialJobNameEn)
                      ?? new InsightJob { Name = TutorialJobName };
            // Steps are stored as "folder/name", the form that the job runners look up first.
            job.ScriptNames = demos.Select(d => folder + "/" + d.Name).ToList();
            // The demo job stops at the first failing step.
            job.StopOnError = true;
            jobStore.Upsert(job);
            return job;
        }

        /// <summary>
        /// ジョブを毎日・現在時刻のスケジュールとして登録し、すぐに一度実行する。(成功, 表示文言)を返す。
        /// </summary>
        public (bool ok, string msg) ScheduleAndKickJob(InsightJob job)
        {
            // Names are resolved the same way as in RunJobAsync; names that cannot be found are
            // skipped without a message.
            var resolved = new List<(string name, string code)>();
            foreach (var dn in job.ScriptNames)
            {
                var s = Scripts.FirstOrDefault(x => x.DisplayName == dn)
                        ?? Scripts.FirstOrDefault(x => x.Name == dn);
                if (s is not null) resolved.Add((s.DisplayName, s.Code));
            }
            if (resolved.Count == 0) return (false, Loc.Instance.Get("Job.NeedSteps"));

            // A separate scheduler instance from the gate's _scheduler; it is used only here.
            var svc = new SchedulerService();
            // Schedules the job daily at the current hour and minute.
            var at = DateTime.Now.ToString("HH:mm");
            var (ok, msg) = svc.CreateForJob(job, resolved,
                "DAILY", at, null, 10, "none", 30, 1, null);
            if (!ok) return (false, msg);
            // Takes the last loaded item for this job and starts it at once; if none is found,
            // success is still reported.
            var item = svc.Load().LastOrDefault(s => s.JobId == job.Id);
            if (item is not null) svc.RunNow(item);
            return (true, Loc.Instance.Get("Tut.Scheduled"));
        }
        #endregion

        /// <summary>指定ファイルを入口として実行する。</summary>
        public Task RunSpecificFileAsync(ScriptItem item)
        {
            // Ignored while busy. The item's stored code runs with the item as forced entry, so in
            // a project it becomes the entry whatever ResolveEntry would pick.
            if (IsRunning) return Task.CompletedTask;
            return DoRunAsync(item.Code, item);
        }

        /// <summary>
        /// Backs the generated RunCommand; the parameter is the editor text, and null becomes "",
        /// which DoRunAsync rejects.
        /// </summary>
        [RelayCommand(CanExecute = nameof(CanRun))]
        private Task RunAsync(string code) => DoRunAsync(code ?? "", null);

        /// <summary>
        /// Single-run path: it packs project files when the selection belongs to a project, runs,
        /// then turns the result into HasError and a status message.
        /// </summary>
        private async Task DoRunAsync(string code, ScriptItem? forcedEntry)
        {
            if (string.IsNullOrWhiteSpace(code))
            {
                StatusText = Loc.Instance.Get("Msg.EmptyCode");
                return;
            }

            // 選択スクリプトがプロジェクトに属する場合は、フォルダ配下をまとめて渡す
            var (projFiles, projEntry) = BuildProjectFiles(code, forcedEntry);

            // Set before the await, so the commands flip their enabled state while the run is in
            // progress.
            IsRunning = true;
            HasError = false;
            OutputCleared?.Invoke();
            // For a project run, the status shows the entry's file name and the count of other
            // files: entry "lib/main.py" with 3 files shows "main.py" and 2.
            StatusText = projFiles is null || projEntry is null ? Loc.Instance.Get("Status.Running")
                : Loc.Instance.Format("Status.RunningProject",
                    projEntry.Substring(projEntry.LastIndexOf('/') + 1), projFiles.Count - 1);
            _cts = new CancellationTokenSource();
            var sw = System.Diagnostics.Stopwatch.StartNew();

            // With no project files the code runs on its own; otherwise the runtime gets the file
            // list and the entry's relative path.
            var result = await _python.RunAsync(code, AppendOutput,
                TimeoutSeconds, _cts.Token, projFiles, projEntry);

            sw.Stop();
            // Cleared before the result is read so the UI is usable again even while the status is
            // being formatted.
            IsRunning = false;
            _cts.Dispose();
            _cts = null;
            // result is tested for null here, but the status expression below dereferences it
            // without a check.
            HasError = result is not null && !result.Canceled && !result.TimedOut && result.ExitCode != 0;

            // Checked in order: timeout, cancel, exit code. Minutes are floored with a minimum of
            // 1, so 300 s shows 5 and 30 s shows 1.
            StatusText = result.TimedOut ? Loc.Instance.Format("Msg.TimedOut", Math.Max(1, TimeoutSeconds / 60))
                : result.Canceled ? Loc.Instance.Get("Msg.Canceled")
                : result.ExitCode == 0 ? Loc.Instance.Format("Msg.Completed", sw.Elapsed.TotalSeconds.ToString("F1"))
                : Loc.Instance.Format("Msg.ErrorExit", result.ExitCode);
        }

        /// <summary>
        /// Ignores the code, so Run stays enabled for empty text; DoRunAsync reports that case.
        /// </summary>
        private bool CanRun(string code) => !IsRunning;

        /// <summary>
        /// Cancels whichever single run or job currently owns _cts.
        /// </summary>
        [RelayCommand(CanExecute = nameof(CanStop))]
        private void Stop() => _cts?.Cancel();
        private bool CanStop() => IsRunning;

        private void AppendOutput(string line, bool isError) => OutputReceived?.Invoke(line, isError);

        /// <summary>ジョブ実行（保存済みスクリプトを順に実行。失敗した手順は設定回数まで再試行し、結果を実行記録に残す）。</summary>
        public async Task RunJobAsync(InsightJob job)
        {
            // Ignored while busy or for a null job; the paid check comes next, before any step is
            // resolved.
            if (IsRunning || job is null) return;
            // ジョブの順次実行は有料機能
            if (!IsBusinessEntitled)
            {
                // Only the status text explains the lock; no output is written.
                StatusText = Loc.Instance.Format("Gate.FeatureLockedStatus", Loc.Instance.Get("Toolbar.Sequence"));
                return;
            }
            // A step is looked up by display name first, then by plain name. Names that cannot be
            // found are listed as missing but do not stop the job.
            var steps = new List<(string name, string code)>();
            var missing = new List<string>();
            foreach (var dn in job.ScriptNames)
            {
                // 表示名(フォルダ/名前)を優先し、旧形式は名前で探す
                var s = Scripts.FirstOrDefault(x => x.DisplayName == dn)
                        ?? Scripts.FirstOrDefault(x => x.Name == dn);
                if (s is null) missing.Add(dn);
                else steps.Add((s.DisplayName, s.Code));
            }
            if (steps.Count == 0) { StatusText = Loc.Instance.Get("Job.NeedSteps"); return; }

            IsRunning = true;
            HasError = false;
            OutputCleared?.Invoke();
            StatusText = Loc.Instance.Format("Job.Running", job.Name);
            // Uses the same _cts as single runs, so Stop also cancels a job.
            _cts = new CancellationTokenSource();
            AppendOutput(Loc.Instance.Format("Job.Header", job.Name, steps.Count), false);
            foreach (var m in missing) AppendOutput(Loc.Instance.Format("Job.MissingStep", m), true);

            var started = DateTime.Now;
            var swAll = System.Diagnostics.Stopwatch.StartNew();
            var stepResults = new List<JobStepResult>();
            int ok = 0;
            // One of "Completed", "Canceled", "Timeout" or "StoppedOnError"; it is written to the
            // run log and picks the final status.
            string result = "Completed";

            for (int i = 0; i < steps.Count; i++)
            {
                // Checked before each step, so a cancel between steps ends the job without
                // starting the next one.
                if (_cts.IsCancellationRequested) { result = "Canceled"; break; }
                var (name, code) = steps[i];
                AppendOutput("", false);
                AppendOutput(Loc.Instance.Format("Seq.StepHeader", i + 1, steps.Count, name), false);
                var sw = System.Diagnostics.Stopwatch.StartNew();
                int attempts = 0;
                PythonExecutionResult r;
                // attempts counts total runs, so RetryCount 2 allows up to 3 runs. A timed-out run
                // is retried as well, and only a cancel or a clean exit stops retrying early.
                do
                {
                    attempts++;
                    r = await _python.RunAsync(code, AppendOutput, JobStepTimeoutSeconds, _cts.Token);
                    if (r.Canceled || (r.ExitCode == 0 && !r.TimedOut) || attempts > job.RetryCount) break;
                    AppendOutput(Loc.Instance.Format("Job.Retrying", attempts, job.RetryCount, job.RetryIntervalSec), true);
                    // The wait is clamped to at least 0 seconds; a cancel during the wait leaves
                    // the loop, and the check after it marks the job as canceled.
                    try { await Task.Delay(TimeSpan.FromSeconds(Math.Max(0, job.RetryIntervalSec)), _cts.Token); }
                    catch (TaskCanceledException) { break; }
                }
                while (true);
                sw.Stop();
                // A canceled step is not added to stepResults, so the log lists only the steps
                // that finished.
                if (r.Canceled || _cts.IsCancellationRequested) { result = "Canceled"; break; }
                bool success = r.ExitCode == 0 && !r.TimedOut;
                if (success) ok++;
                stepResults.Add(new JobStepResult { Name = name, ExitCode = r.ExitCode,
                    DurationMs = sw.ElapsedMilliseconds, Ok = success, TimedOut = r.TimedOut, Attempts = attempts });
                // Without StopOnError a failed step is recorded and the job moves on to the next
                // step.
                if (!success && job.StopOnError)
                {
                    result = r.TimedOut ? "Timeout" : "StoppedOnError";
                    break;
                }
            }
            swAll.Stop();
            IsRunning = false;
            // Cleaned up before logging, so Run and Stop are back to their idle state as soon as
            // the loop ends.
            _cts?.Dispose();
            _cts = null;

            // Every job that reached the step loop is logged, including canceled ones, with the
            // trigger set to "manual".
            JobRunLog.Append(new JobRun
            {
                JobId = job.Id, JobName = job.Name, StartedAt = started, FinishedAt = DateTime.Now,
                Trigger = "manual", Result = result, OkCount = ok, Total = steps.Count,
                DurationMs = swAll.ElapsedMilliseconds, Steps = stepResults,
            });
            // Timed-out steps do not set HasError; only steps that exited non-zero within their
            // time limit do.
            HasError = stepResults.Any(s => !s.Ok && !s.TimedOut);
            // "Canceled" falls to the default branch and is shown as stopped, with the count of
            // successful steps.
            StatusText = result switch
            {
                "Completed" => Loc.Instance.Format("Job.Done", ok, steps.Count),
                "Timeout" => Loc.Instance.Format("Job.Timeout", ok, steps.Count),
                "StoppedOnError" => Loc.Instance.Format("Job.Failed", ok, steps.Count),
                _ => Loc.Instance.Format("Job.Stopped", ok, steps.Count),
            };
        }
    }
}
