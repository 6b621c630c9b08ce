/*
 * A WPF dialog that lists code snippets from FunctionSnippets.Groups(), passes the chosen
 * snippet's text to the insert callback it was given, then closes. With an empty search it shows
 * one group at a time under a row of category tabs. With a query it shows a flat list of matches
 * from all groups. Render rebuilds ListPanel from scratch on every search change, and ShowGroup
 * fills the _content panel that Render created. _groupIndex survives searches, so clearing the
 * query returns to the last tab viewed.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using InsightPy.Services;

namespace InsightPy.Views;

public partial class FunctionPickerDialog : Window
{
    /// <summary>
    /// Receives the snippet text; it is called once, just before the dialog closes.
    /// </summary>
    private readonly Action<string> _insert;
    /// <summary>
    /// Loaded once per dialog; the tab buttons, _groupIndex and ShowGroup all index into this same
    /// list, so their positions must line up.
    /// </summary>
    private readonly IReadOnlyList<SnippetGroup> _groups = FunctionSnippets.Groups();
    private readonly List<System.Windows.Controls.Button> _tabButtons = new();
    /// <summary>
    /// Set to null while search results are shown, which makes ShowGroup return without doing
    /// anything.
    /// </summary>
    private System.Windows.Controls.StackPanel? _content;   // current group's item row area
    private int _groupIndex = 0;

    public FunctionPickerDialog(Action<string> insert)
    {
        InitializeComponent();
        _insert = insert;
        // An empty query starts in tab mode, showing group 0.
        Render("");
    }

    /// <summary>
    /// Trimming means whitespace-only input counts as empty and switches back to tab mode.
    /// </summary>
    private void SearchBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        => Render(SearchBox.Text.Trim());

    private void Render(string query)
    {
        ListPanel.Children.Clear();
        // Tab buttons are recreated below on each render, so the old ones are dropped to keep
        // ShowGroup's highlight loop from styling detached buttons.
        _tabButtons.Clear();
        if (!string.IsNullOrEmpty(query))
        {
            _content = null;
            int hits = 0;
            // Results keep group order and then item order; an item appears once even if several
            // of its fields match.
            foreach (var group in _groups)
                foreach (var item in group.Items)
                    if (Matches(item, group.Title, query)) { ListPanel.Children.Add(BuildRow(item)); hits++; }
            // Without this message an unmatched query would leave the panel blank.
            if (hits == 0)
                ListPanel.Children.Add(new System.Windows.Controls.TextBlock
                {
                    Text = Loc.Instance.Get("Func.NoResults"), FontSize = 13,
                    Foreground = (Brush)FindResource("TextTertiaryBrush"),
                    Margin = new Thickness(0, 14, 0, 0)
                });
            return;
        }

        // Single selected group (no long scroll): a row of category tabs + its items.
        var tabs = new System.Windows.Controls.WrapPanel { Margin = new Thickness(0, 4, 0, 12) };
        for (int gi = 0; gi < _groups.Count; gi++)
        {
            // A for-loop variable is shared across iterations, so capturing gi directly would make
            // every tab call ShowGroup with _groups.Count; the copy fixes each tab's index.
            int idx = gi;
            var tab = new System.Windows.Controls.Button
            {
                Content = _groups[gi].Title,
                Style = (Style)FindResource("ToolButton"),
                Margin = new Thickness(0, 0, 6, 6)
            };
            tab.Click += (_, _) => ShowGroup(idx);
            _tabButtons.Add(tab);
            tabs.Children.Add(tab);
        }
        ListPanel.Children.Add(tabs);

        _content = new System.Windows.Controls.StackPanel();
        ListPanel.Children.Add(_content);
        // Reopens the last viewed group, falling back to 0 if the index is out of range; with no
        // groups at all, ShowGroup ignores the 0.
        ShowGroup(_groupIndex is >= 0 && _groupIndex < _groups.Count ? _groupIndex : 0);
    }

    private void ShowGroup(int index)
    {
        // Guards against clicks arriving while search results are shown and against bad indexes.
        if (_content == null || index < 0 || index >= _groups.Count) return;
        _groupIndex = index;
        // Highlight the active category tab.
        for (int i = 0; i < _tabButtons.Count; i++)
            _tabButtons[i].Style = (Style)FindResource(i == index ? "PrimaryButton" : "ToolButton");
        _content.Children.Clear();
        foreach (var item in _groups[index].Items)
            _content.Children.Add(BuildRow(item));
    }

    /// <summary>
    /// A case-insensitive substring test over label, usage, keywords and the group title, so a
    /// query that matches part of a group's title lists every item in that group.
    /// </summary>
    private static bool Matches(CodeSnippet it, string groupTitle, string q) =>
        it.Label.Contains(q, StringComparison.OrdinalIgnoreCase)
        || it.Usage.Contains(q, StringComparison.OrdinalIgnoreCase)
        || it.Keywords.Contains(q, StringComparison.OrdinalIgnoreCase)
        || groupTitle.Contains(q, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// The text column stretches and the button column is sized to its content; the usage and
    /// example blocks are added only when non-empty.
    /// </summary>
    private System.Windows.Controls.Border BuildRow(CodeSnippet it)
    {
        var row = new System.Windows.Controls.Border
        {
            Margin = new Thickness(0, 0, 0, 6),
            CornerRadius = new CornerRadius(8),
            Background = (Brush)FindResource("BgSecondaryBrush"),
            BorderBrush = (Brush)FindResource("BorderBrush"),
            BorderThickness = new Thickness(1),
            Padding = new Thickness(12, 8, 10, 8),
            Cursor = System.Windows.Input.Cursors.Hand
        };

        var grid = new System.Windows.Controls.Grid();
        grid.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        grid.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition { Width = GridLength.Auto });

        var text = new System.Windows.Controls.StackPanel();
        text.Children.Add(new System.Windows.Controls.TextBlock
        {
            Text = it.Label,
            FontSize = 13.5,
            FontWeight = FontWeights.SemiBold,
            FontFamily = new FontFamily("Cascadia Code, Consolas, MS Gothic"),
            Foreground = (Brush)FindResource("TextPrimaryBrush")
        });
        if (!string.IsNullOrEmpty(it.Usage))
        {
            text.Children.Add(new System.Windows.Controls.TextBlock
            {
                Text = it.Usage, FontSize = 11.5, TextWrapping = TextWrapping.Wrap,
                Foreground = (Brush)FindResource("TextSecondaryBrush"),
                LineHeight = 17, Margin = new Thickness(0, 3, 0, 0)
            });
        }
        if (!string.IsNullOrEmpty(it.Example))
        {
            var ex = new System.Windows.Controls.Border
            {
                Background = (Brush)FindResource("ConsoleBgBrush"),
                CornerRadius = new CornerRadius(6),
                Padding = new Thickness(9, 6, 9, 6),
                Margin = new Thickness(0, 7, 0, 1),
                Child = new System.Windows.Controls.TextBlock
                {
                    Text = it.Example, FontSize = 11.5,
                    FontFamily = new FontFamily("Cascadia Code, Consolas, MS Gothic"),
                    TextWrapping = TextWrapping.Wrap,
                    Foreground = (Brush)FindResource("ConsoleTextBrush")
                }
            };
            text.Children.Add(ex);
        }
        System.Windows.Controls.Grid.SetColumn(text, 0);
        grid.Children.Add(text);

        var insertBtn = new System.Windows.Controls.Button
        {
            Content = Loc.Instance.Get("Func.Insert"),
            Style = (Style)FindResource("SecondaryButton"),
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(8, 0, 0, 0)
        };
        // The button and the whole row both insert the same snippet.
        insertBtn.Click += (_, _) => InsertAndClose(it.Snippet);
        System.Windows.Controls.Grid.SetColumn(insertBtn, 1);
        grid.Children.Add(insertBtn);

        row.Child = grid;

        // Whole row is clickable too.
        row.MouseLeftButtonUp += (_, _) => InsertAndClose(it.Snippet);
        return row;
    }

    /// <summary>
    /// The callback runs before Close, so the caller receives the text while the dialog still
    /// exists.
    /// </summary>
    private void InsertAndClose(string snippet)
    {
        _insert(snippet);
        Close();
    }

    private void Header_Drag(object sender, MouseButtonEventArgs e)
    {
        // DragMove needs the primary mouse button to be down, so it is only called while the
        // button is pressed.
        if (e.ButtonState == System.Windows.Input.MouseButtonState.Pressed) DragMove();
    }

    private void Close_Click(object sender, RoutedEventArgs e) => Close();
}
