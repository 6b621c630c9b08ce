/*
 * Builds a lesson browser window whose chapter navigation, lesson tabs and lesson cards are all
 * created in code. The constructor keeps the LessonStore chapters that fit the mode, and BuildNav
 * makes one button per chapter. Select, or a search query, passes a list of lessons to
 * RenderLessons, which makes one tab per lesson and shows one card at a time through ShowLesson.
 * RenderLessons resets the shared lesson list, tab buttons and current index, and ShowLesson, the
 * completion toggle and GoToNext all read them. Completion comes from ProgressStore, so a toggle
 * rebuilds the tab label and chapter counts from it. Inserting code or opening a project goes
 * through caller-supplied delegates.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using InsightPy.Services;

#nullable enable
namespace InsightPy.Views;

/// <summary>
/// レッスン（プログラミング講座）。章別の説明とコードを表示し、ワンクリックで挿入できる。
/// 進捗をレッスンごとに記録する。
/// </summary>
public partial class HelpDialog : Window
{
    /// <summary>表示モード</summary>
    public enum Mode
    {
        /// <summary>
        /// Learn shows every chapter whose Section is not "サンプル"; Samples shows only the chapters
        /// whose Section is "サンプル".
        /// </summary>
        Learn,
        Samples,
    }

    /// <summary>
    /// Receives a lesson's starter code; when null, no insert button is built on any card.
    /// </summary>
    private readonly Action<string>? _insertCode;
    /// <summary>
    /// Receives a folder name and the lesson's files; a true result closes the window, and when
    /// null no open-project button is built.
    /// </summary>
    private readonly Func<string, IReadOnlyList<LessonFile>, bool>? _openProject;
    /// <summary>
    /// Chapters for this mode, kept in LessonStore order; section headers in the navigation and
    /// GoToNext's move to the next chapter both follow this order.
    /// </summary>
    private readonly List<LessonChapter> _chapters = new();
    /// <summary>
    /// Every lesson of the shown chapters, flattened so a search can look across chapters.
    /// </summary>
    private readonly List<Lesson> _allLessons = new();
    /// <summary>
    /// Lets highlights and progress labels be updated in place without rebuilding the navigation.
    /// </summary>
    private readonly Dictionary<LessonChapter, Button> _navButtons = new();
    /// <summary>
    /// Ids of lessons from "サンプル" chapters; any lesson whose Id is in this set gets no completion
    /// mark, toggle or progress count.
    /// </summary>
    private readonly HashSet<string> _sampleIds = new();
    /// <summary>
    /// Chapter last picked from navigation; it is kept while search results are shown, so clearing
    /// the query returns to it.
    /// </summary>
    private LessonChapter? _current;
    /// <summary>
    /// Lessons behind the current tabs, either a chapter's lessons or search hits; tab i shows
    /// element i.
    /// </summary>
    private readonly List<Lesson> _currentLessons = new();
    private readonly List<Button> _tabButtons = new();
    /// <summary>
    /// Holds the open lesson's card; null when the current list is empty, which makes ShowLesson do
    /// nothing.
    /// </summary>
    private StackPanel? _lessonContent;
    /// <summary>
    /// Index into _currentLessons of the card on screen, or -1 before any card is shown.
    /// </summary>
    private int _currentIndex = -1;
    /// <summary>
    /// Set while Select clears the search box, so the TextChanged event raised by that clearing
    /// does not render anything.
    /// </summary>
    private bool _suppressSearch;

    public HelpDialog(Action<string>? insertCode = null, Mode mode = Mode.Learn,
        Func<string, IReadOnlyList<LessonFile>, bool>? openProject = null)
    {
        // Must run before the lines below, because they use elements such as HeaderTitle,
        // ChapterNav and SearchBox.
        InitializeComponent();
        _insertCode = insertCode;
        _openProject = openProject;

        // このウィンドウはモードごとに 1 つの画面にする。
        // 学習では「サンプル」章を隠し、サンプルのメニューでは学習章を出さない。
        IEnumerable<LessonChapter> shown = mode == Mode.Samples
            ? LessonStore.Chapters.Where(c => c.Section == "サンプル")
            : LessonStore.Chapters.Where(c => c.Section != "サンプル");
        _chapters.AddRange(shown);
        // The window title key depends on the mode.
        HeaderTitle.Text = Loc.Instance.Get(mode == Mode.Samples ? "Help.SamplesTitle" : "Help.Title");

        // Gathers every shown lesson for search and records which ones come from sample chapters.
        foreach (var ch in _chapters)
        {
            foreach (var lesson in ch.Lessons)
            {
                _allLessons.Add(lesson);
                if (ch.Section == "サンプル") _sampleIds.Add(lesson.Id);
            }
        }

        BuildNav();
        // Opens the first chapter; with no chapters the lesson area stays empty.
        if (_chapters.Count > 0) Select(_chapters[0]);
    }

    /// <summary>サンプル（実例）かどうか</summary>
    private bool IsSample(Lesson lesson) => _sampleIds.Contains(lesson.Id);

    /// <summary>
    /// Adds a section header whenever a chapter's Section differs from the previous chapter's. For
    /// example, sections A, A, B, A give three headers, so one header per section depends on
    /// same-section chapters being adjacent.
    /// </summary>
    private void BuildNav()
    {
        string? lastSection = null;
        foreach (var ch in _chapters)
        {
            if (ch.Section != lastSection)
            {
                lastSection = ch.Section;
                ChapterNav.Children.Add(new TextBlock
                {
                    Text = Loc.Instance.Get(lastSection == "サンプル" ? "Help.SecSamples" : "Help.SecBasic"),
                    FontSize = 11,
                    FontWeight = FontWeights.Bold,
                    Foreground = (Brush)FindResource("TextTertiaryBrush"),
                    Margin = new Thickness(10, 14, 0, 6),
                });
            }
            // Each foreach pass has its own ch, so each click handler selects its own chapter.
            var btn = new Button
            {
                HorizontalContentAlignment = HorizontalAlignment.Left,
                Margin = new Thickness(2, 1, 2, 1),
                Tag = ch,
            };
            btn.Click += (_, _) => Select(ch);
            _navButtons[ch] = btn;
            ChapterNav.Children.Add(btn);
        }
        // Labels are set only after all buttons exist, because RefreshNav walks _navButtons.
        RefreshNav();
    }

    /// <summary>
    /// Rewrites every nav label from ProgressStore, so it is safe to call after any toggle. A
    /// chapter with 5 lessons and 5 done reads "✓ Name (5/5)", and with 3 done it reads "Name
    /// (3/5)". An empty chapter reads "(0/0)" with no mark, because total must be above zero.
    /// </summary>
    private void RefreshNav()
    {
        foreach (var (ch, btn) in _navButtons)
        {
            // サンプル章は進捗を数えず件数だけを出す（完了マークも付けない）
            if (ch.Section == "サンプル")
            {
                btn.Content = $"{ch.Name}　({ch.Lessons.Count})";
                continue;
            }
            int total = ch.Lessons.Count;
            int done = ProgressStore.CountDone(ch.Lessons.Select(l => l.Id));
            string mark = total > 0 && done == total ? "✓ " : "";
            btn.Content = $"{mark}{ch.Name}　({done}/{total})";
        }
    }

    /// <summary>
    /// Choosing a chapter always leaves search mode, so the box is cleared before the chapter is
    /// rendered.
    /// </summary>
    private void Select(LessonChapter ch)
    {
        _current = ch;
        if (!string.IsNullOrEmpty(SearchBox.Text))
        {
            // Without the flag, clearing the text would raise TextChanged, and that handler would
            // call Select again.
            _suppressSearch = true;
            SearchBox.Text = "";
            _suppressSearch = false;
        }
        HighlightNav(ch);
        RenderLessons(ch.Name, ch.Lessons);
    }

    /// <summary>
    /// Passing null resets every button to ToolButton, so no chapter looks selected.
    /// </summary>
    private void HighlightNav(LessonChapter? selected)
    {
        foreach (var (ch, btn) in _navButtons)
            btn.Style = (Style)FindResource(ReferenceEquals(ch, selected) ? "PrimaryButton" : "ToolButton");
    }

    private void SearchBox_TextChanged(object sender, TextChangedEventArgs e)
    {
        if (_suppressSearch) return;
        // A query of only spaces trims to empty and counts as no search, which returns the view to
        // _current.
        string query = SearchBox.Text.Trim();
        if (query.Length == 0)
        {
            if (_current != null) Select(_current);
            return;
        }
        // 検索結果は全レッスン横断。ナビの選択ハイライトは外す
        HighlightNav(null);
        // Searches all lessons of the shown chapters, not just the current chapter.
        var hits = _allLessons.Where(l => Matches(l, query)).ToList();
        string heading = $"{Loc.Instance.Get("Help.SearchResults")}　({hits.Count})";
        // For no hits, RenderLessons stops after the heading, so the no-results note below appears
        // directly under it.
        RenderLessons(heading, hits);
        if (hits.Count == 0)
        {
            LessonList.Children.Add(new TextBlock
            {
                Text = Loc.Instance.Get("Help.NoResults"),
                FontSize = 13,
                Foreground = (Brush)FindResource("TextTertiaryBrush"),
                Margin = new Thickness(0, 12, 0, 0),
            });
        }
    }

    /// <summary>
    /// Case-insensitive substring match on title, body, summary or category; for example, "LOOP"
    /// matches a title containing "loop".
    /// </summary>
    private static bool Matches(Lesson l, string q)
        => l.Title.Contains(q, StringComparison.OrdinalIgnoreCase)
           || l.Body.Contains(q, StringComparison.OrdinalIgnoreCase)
           || l.Summary.Contains(q, StringComparison.OrdinalIgnoreCase)
           || l.Category.Contains(q, StringComparison.OrdinalIgnoreCase);

    /// <summary>レッスンをタブに並べて表示する。押したレッスンだけ下に中身が出る。</summary>
    private void RenderLessons(string heading, IEnumerable<Lesson> lessons)
    {
        // Drops the old tabs and card before building a new set, so indexes from the old list are
        // never used again.
        LessonList.Children.Clear();
        _tabButtons.Clear();
        _currentLessons.Clear();
        // Copies the lessons, so tab clicks index a list that stays fixed until the next render.
        _currentLessons.AddRange(lessons);
        _currentIndex = -1;

        LessonList.Children.Add(new TextBlock
        {
            Text = heading,
            FontSize = 17,
            FontWeight = FontWeights.Bold,
            Foreground = (Brush)FindResource("PrimaryBrush"),
            Margin = new Thickness(0, 0, 0, 12),
        });

        // With nothing to list there are no tabs or card, and clearing _lessonContent makes later
        // ShowLesson calls return at once.
        if (_currentLessons.Count == 0)
        {
            _lessonContent = null;
            LessonScroll.ScrollToTop();
            return;
        }

        var tabs = new WrapPanel { Margin = new Thickness(0, 0, 0, 14) };
        for (int i = 0; i < _currentLessons.Count; i++)
        {
            // The for-loop variable is shared by all passes, so each handler captures its own copy
            // instead; otherwise every tab would open index Count.
            int idx = i;
            var tab = new Button
            {
                Style = (Style)FindResource("ToolButton"),
                Margin = new Thickness(0, 0, 6, 6),
                Content = TabLabel(_currentLessons[i]),
            };
            tab.Click += (_, _) => ShowLesson(idx);
            _tabButtons.Add(tab);
            tabs.Children.Add(tab);
        }
        LessonList.Children.Add(tabs);

        _lessonContent = new StackPanel();
        LessonList.Children.Add(_lessonContent);
        // The first lesson opens at once, so a fresh list never shows tabs with an empty area
        // below them.
        ShowLesson(0);
    }

    /// <summary>サンプル以外には完了マークを付ける</summary>
    private string TabLabel(Lesson l)
        => (IsSample(l) ? "" : ProgressStore.IsDone(l.Id) ? "✓ " : "") + l.Title;

    /// <summary>1 つのレッスンだけを中身入りで表示する（他は畳む）。</summary>
    private void ShowLesson(int index)
    {
        // Ignores out-of-range indexes, such as GoToNext past the end, or calls made after an
        // empty render.
        if (index < 0 || index >= _currentLessons.Count || _lessonContent == null) return;
        _currentIndex = index;
        for (int i = 0; i < _tabButtons.Count; i++)
            _tabButtons[i].Style = (Style)FindResource(i == index ? "PrimaryButton" : "ToolButton");

        // Only one card exists at a time; the previous one is discarded with its handlers.
        _lessonContent.Children.Clear();
        _lessonContent.Children.Add(BuildLessonCard(_currentLessons[index]));
        LessonScroll.ScrollToTop();
    }

    /// <summary>レッスン 1 つをカードにまとめて返す</summary>
    private StackPanel BuildLessonCard(Lesson lesson)
    {
        // Sections appear in a fixed order: header, video, explanation, syntax, problem, code,
        // files, expected output, then actions. Each optional one is skipped when its text is
        // blank.
        var panel = new StackPanel { Margin = new Thickness(0, 0, 0, 20) };
        bool sample = IsSample(lesson);

        var head = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 5) };
        // Built even for samples because the done-button handler below captures it, but it is only
        // added to the header for non-samples.
        var doneMark = new TextBlock
        {
            Text = "✓",
            FontSize = 14,
            FontWeight = FontWeights.Bold,
            Foreground = DiffBrushes[0],
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(0, 0, 6, 0),
            Visibility = !sample && ProgressStore.IsDone(lesson.Id) ? Visibility.Visible : Visibility.Collapsed,
        };
        if (!sample) head.Children.Add(doneMark);
        head.Children.Add(new TextBlock
        {
            Text = lesson.Title,
            FontSize = 14,
            FontWeight = FontWeights.SemiBold,
            Foreground = (Brush)FindResource("TextPrimaryBrush"),
            VerticalAlignment = VerticalAlignment.Center,
        });
        // Only levels 1 through LessonDifficulty.Max get a badge; 0 or any other value shows none.
        if (lesson.Difficulty is >= 1 and <= LessonDifficulty.Max)
            head.Children.Add(DifficultyChip(lesson.Difficulty));
        panel.Children.Add(head);

        // 解説動画（YouTube）。押すと既定のブラウザで開く。
        if (!string.IsNullOrWhiteSpace(lesson.VideoId))
        {
            var watch = new Button
            {
                Content = "▶ " + Loc.Instance.Get("Help.WatchVideo"),
                Style = (Style)FindResource("ToolButton"),
                HorizontalAlignment = HorizontalAlignment.Left,
                Margin = new Thickness(0, 2, 0, 8),
                Foreground = (Brush)FindResource("PrimaryBrush"),
                ToolTip = Loc.Instance.Get("Help.WatchVideoHint"),
            };
            // The video link is the youtu.be address followed by the lesson's VideoId.
            string url = "https://youtu.be/" + lesson.VideoId;
            watch.Click += (_, _) =>
            {
                // UseShellExecute lets the system open the address with its default handler; a
                // launch error is swallowed, so the dialog stays open.
                try { Process.Start(new ProcessStartInfo(url) { UseShellExecute = true }); }
                catch { /* ブラウザが無い等 */ }
            };
            panel.Children.Add(watch);
        }

        AddSection(panel, "📖", Loc.Instance.Get("Help.SecExplain"));
        panel.Children.Add(BodyText(lesson.Body));

        if (!string.IsNullOrWhiteSpace(lesson.Syntax))
        {
            AddSection(panel, "🔤", Loc.Instance.Get("Help.SecSyntax"));
            panel.Children.Add(BodyText(lesson.Syntax));
        }

        if (!string.IsNullOrWhiteSpace(lesson.Problem))
        {
            AddSection(panel, "🧩", Loc.Instance.Get("Help.SecProblem"));
            panel.Children.Add(BodyText(lesson.Problem));
        }

        // Samples label this block as code and other lessons label it as the answer; the same text
        // is what the insert button passes on.
        if (!string.IsNullOrEmpty(lesson.StarterCode))
        {
            AddSection(panel, "💻", Loc.Instance.Get(sample ? "Help.SecCode" : "Help.SecAnswer"));
            panel.Children.Add(CodeBox(lesson.StarterCode));
        }

        // 複数ファイルの例は、ファイルのまとまりを実際にプロジェクトとして開ける。
        bool hasProject = lesson.Files is { Count: > 0 };
        if (hasProject)
        {
            AddSection(panel, "📂", Loc.Instance.Get("Help.SecFiles"));
            // The note names the first file of the project.
            panel.Children.Add(new TextBlock
            {
                Text = Loc.Instance.Format("Help.ProjectNote", lesson.Files![0].Name),
                FontSize = 12.5,
                TextWrapping = TextWrapping.Wrap,
                LineHeight = 19,
                Foreground = (Brush)FindResource("TextSecondaryBrush"),
                Margin = new Thickness(0, 0, 0, 8),
            });
            // Each file is listed by name with its own code box.
            foreach (var file in lesson.Files!)
            {
                panel.Children.Add(new TextBlock
                {
                    Text = "📄 " + file.Name,
                    FontFamily = new FontFamily("Cascadia Code, Consolas, MS Gothic"),
                    FontSize = 12,
                    FontWeight = FontWeights.SemiBold,
                    Foreground = (Brush)FindResource("PrimaryBrush"),
                    Margin = new Thickness(0, 8, 0, 3),
                });
                panel.Children.Add(CodeBox(file.Code));
            }
        }

        // The expected output is shown in a lighter box, apart from the code boxes.
        if (!string.IsNullOrWhiteSpace(lesson.ExpectedOutput))
        {
            AddSection(panel, "✅", Loc.Instance.Get("Help.SecOutput"));
            panel.Children.Add(OutputBox(lesson.ExpectedOutput));
        }

        var actions = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 8, 0, 0) };

        // The insert button needs both a callback and starter code.
        if (_insertCode != null && !string.IsNullOrEmpty(lesson.StarterCode))
        {
            var insert = new Button
            {
                Content = Loc.Instance.Get("Help.Insert"),
                Style = (Style)FindResource("SecondaryButton"),
            };
            // The window closes after inserting, whatever the callback does.
            insert.Click += (_, _) => { _insertCode?.Invoke(lesson.StarterCode); Close(); };
            actions.Children.Add(insert);
        }

        if (_openProject != null && hasProject)
        {
            // Gets a left gap only when the insert button comes before it.
            var open = new Button
            {
                Content = Loc.Instance.Get("Help.OpenProject"),
                Style = (Style)FindResource("SecondaryButton"),
                Margin = new Thickness(actions.Children.Count > 0 ? 8 : 0, 0, 0, 0),
            };
            // Uses the trimmed ProjectName when given, or else the title with slashes turned into
            // hyphens; a title of "A/B\C " becomes "A-B-C".
            string folder = !string.IsNullOrWhiteSpace(lesson.ProjectName)
                ? lesson.ProjectName.Trim()
                : lesson.Title.Replace('/', '-').Replace('\\', '-').Trim();
            open.Click += (_, _) =>
            {
                // When the callback returns false, the window stays open.
                if (_openProject?.Invoke(folder, lesson.Files!) == true) Close();
            };
            actions.Children.Add(open);
        }

        // Only non-sample lessons can be marked done.
        if (!sample)
        {
            var done = new Button
            {
                Style = (Style)FindResource("ToolButton"),
                Margin = new Thickness(8, 0, 0, 0),
                Content = ProgressStore.IsDone(lesson.Id)
?Loc.Instance.Get("Help.Done")
                    : Loc.Instance.Get("Help.MarkDone"),
            };
            done.Click += (_, _) =>
            {
                // Toggle returns the new state. The check mark, button text, current tab label and
                // nav counts are all refreshed from it, so they stay in step without a full
                // re-render.
                bool nowDone = ProgressStore.Toggle(lesson.Id);
                doneMark.Visibility = nowDone ? Visibility.Visible : Visibility.Collapsed;
                done.Content = nowDone ? Loc.Instance.Get("Help.Done") : Loc.Instance.Get("Help.MarkDone");
                // The card on screen always belongs to the tab at _currentIndex, so that is the
                // tab to relabel.
                if (_currentIndex >= 0 && _currentIndex < _tabButtons.Count)
                    _tabButtons[_currentIndex].Content = TabLabel(lesson);
                RefreshNav();
            };
            actions.Children.Add(done);
        }

        // このレッスンが終わったら、すぐ次の続きへ進む
        var next = new Button
        {
            Content = Loc.Instance.Get("Help.NextLesson"),
            Style = (Style)FindResource("ToolButton"),
            Margin = new Thickness(8, 0, 0, 0),
        };
        // Handled by GoToNext, which may stay in this list or move to the next chapter.
        next.Click += (_, _) => GoToNext();
        actions.Children.Add(next);

        panel.Children.Add(actions);
        return panel;
    }

    /// <summary>
    /// Section headings all share one style, with an icon placed before the label.
    /// </summary>
    private void AddSection(StackPanel panel, string icon, string label)
    {
        panel.Children.Add(new TextBlock
        {
            Text = icon + " " + label,
            FontSize = 12.5,
            FontWeight = FontWeights.SemiBold,
            Foreground = (Brush)FindResource("PrimaryBrush"),
            Margin = new Thickness(0, 14, 0, 4),
        });
    }

    /// <summary>
    /// Long explanation text wraps to the window width.
    /// </summary>
    private TextBlock BodyText(string text) => new()
    {
        Text = text,
        FontSize = 13,
        TextWrapping = TextWrapping.Wrap,
        LineHeight = 21,
        Foreground = (Brush)FindResource("TextSecondaryBrush"),
    };

    /// <summary>コードを表示する角丸のボックス（コピーボタン付き）</summary>
    private Border CodeBox(string code)
    {
        // Trailing whitespace is trimmed once, so the box shows no blank tail lines and the copied
        // text matches what is shown.
        string text = code.TrimEnd();
        // A read-only TextBox, not a TextBlock, so the reader can select part of the code; long
        // lines scroll sideways instead of wrapping.
        var box = new TextBox
        {
            Text = text,
            IsReadOnly = true,
            BorderThickness = new Thickness(0),
            Background = System.Windows.Media.Brushes.Transparent,
            FontFamily = new FontFamily("Cascadia Code, Consolas, MS Gothic"),
            FontSize = 12.5,
            Foreground = (Brush)FindResource("ConsoleTextBrush"),
            CaretBrush = (Brush)FindResource("ConsoleTextBrush"),
            TextWrapping = TextWrapping.NoWrap,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
            VerticalScrollBarVisibility = ScrollBarVisibility.Disabled,
        };

        var copy = new Button
        {
            Content = Loc.Instance.Get("Help.CopyCode"),
            Style = (Style)FindResource("ToolButton"),
            FontSize = 11,
            HorizontalAlignment = HorizontalAlignment.Right,
            VerticalAlignment = VerticalAlignment.Top,
        };
        // If the clipboard call throws, the label stays unchanged; otherwise it shows the copied
        // text for 1200 ms and then reverts.
        copy.Click += async (_, _) =>
        {
            try { System.Windows.Clipboard.SetText(text); }
            catch { return; }
            copy.Content = Loc.Instance.Get("Help.Copied");
            await Task.Delay(1200);
            copy.Content = Loc.Instance.Get("Help.CopyCode");
        };

        // Both children share the grid's single cell, so the copy button sits over the top-right
        // corner of the code.
        var grid = new Grid();
        grid.Children.Add(box);
        grid.Children.Add(copy);

        return new Border
        {
            CornerRadius = new CornerRadius(8),
            Background = (Brush)FindResource("ConsoleBgBrush"),
            Padding = new Thickness(12, 9, 12, 9),
            Child = grid,
        };
    }

    /// <summary>
    /// Expected output wraps, unlike code boxes, and has no copy button.
    /// </summary>
    private Border OutputBox(string text) => new()
    {
        CornerRadius = new CornerRadius(6),
        Background = (Brush)FindResource("BgSecondaryBrush"),
        Padding = new Thickness(10, 6, 10, 6),
        Child = new TextBlock
        {
            Text = text.TrimEnd(),
            FontFamily = new FontFamily("Cascadia Code, Consolas, MS Gothic"),
            FontSize = 12,
            Foreground = (Brush)FindResource("TextSecondaryBrush"),
            TextWrapping = TextWrapping.Wrap,
        },
    };

    // レッスンの難易度ラベル色（初級=緑 / 中級=青 / 上級=琥珀）
    private static readonly Brush[] DiffBrushes =
    {
        new SolidColorBrush(Color.FromRgb(0x16, 0xA3, 0x4A)),
        new SolidColorBrush(Color.FromRgb(0x25, 0x63, 0xEB)),
        new SolidColorBrush(Color.FromRgb(0xCA, 0x8A, 0x04)),
    };

    /// <summary>レッスン見出しに付ける難易度のバッジ（色付きのラベル）</summary>
    private Border DifficultyChip(int level)
    {
        // Levels start at 1, so level 2 uses DiffBrushes[1].
        var brush = DiffBrushes[level - 1];
        return new Border
        {
            CornerRadius = new CornerRadius(9),
            Background = brush,
            Padding = new Thickness(8, 1, 8, 2),
            Margin = new Thickness(8, 0, 0, 0),
            VerticalAlignment = VerticalAlignment.Center,
            Child = new TextBlock
            {
                Text = Loc.Instance.Get($"Diff.{level}"),
                FontSize = 11,
                FontWeight = FontWeights.SemiBold,
                Foreground = System.Windows.Media.Brushes.White,
            },
        };
    }

    /// <summary>今のレッスンの次へ進む（章の最後まで行けば次の章）</summary>
    private void GoToNext()
    {
        // Moves to the next tab when there is one. On the last tab of chapter 2 out of 4, it opens
        // chapter 3 at its first lesson instead.
        if (_currentIndex + 1 < _currentLessons.Count)
        {
            ShowLesson(_currentIndex + 1);
            return;
        }
        // Search results never jump to another chapter, and the last chapter has no next.
        if (!string.IsNullOrEmpty(SearchBox.Text) || _current == null) return;
        int idx = _chapters.FindIndex(c => ReferenceEquals(c, _current));
        if (idx >= 0 && idx + 1 < _chapters.Count) Select(_chapters[idx + 1]);
    }

    /// <summary>
    /// The window is dragged from its header while the mouse button is held.
    /// </summary>
    private void Header_Drag(object sender, MouseButtonEventArgs e)
    {
        if (e.ButtonState == MouseButtonState.Pressed) DragMove();
    }

    private void Close_Click(object sender, RoutedEventArgs e) => Close();

    /// <summary>
    /// The folder path comes from AppPaths.EnsureDir, and the system shell opens it.
    /// </summary>
    private void OpenFolder_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            string folder = AppPaths.EnsureDir(AppPaths.Workspace);
            Process.Start(new ProcessStartInfo
            {
                FileName = folder,
                UseShellExecute = true,
            });
        }
        catch
        {
            // エクスプローラを開けなくても、この画面には影響させない
        }
    }
}
