// Stand-in for AvalonEdit's TextEditor (AvalonEdit is not served on NuGet here): a plain WPF
// TextBox with the members InsightPy calls. It edits for real but paints no syntax colours.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;

[assembly: XmlnsDefinition("http://icsharpcode.net/sharpdevelop/avalonedit", "ICSharpCode.AvalonEdit")]

namespace ICSharpCode.AvalonEdit;

public sealed class TextEditorOptions
{
    public bool ConvertTabsToSpaces { get; set; }
    public int IndentationSize { get; set; } = 4;
    public bool HighlightCurrentLine { get; set; }
    public bool EnableHyperlinks { get; set; } = true;
    public bool EnableEmailHyperlinks { get; set; } = true;
    public bool AllowScrollBelowDocument { get; set; }
    public bool ShowBoxForControlCharacters { get; set; }
}

public sealed class TextEditor : Control
{
    private readonly TextBox _box = new()
    {
        AcceptsReturn = true,
        AcceptsTab = true,
        TextWrapping = TextWrapping.NoWrap,
        HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
        VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
        BorderThickness = new Thickness(0),
        IsInactiveSelectionHighlightEnabled = true,
    };

    public TextEditor()
    {
        Document = new TextDocument(_box);
        TextArea = new TextArea(_box, Document, Options);
        // The box shows the editor's own colours, font and context menu (the TextBox's own menu only when the editor has none).
        foreach (var p in new[] { BackgroundProperty, ForegroundProperty, FontFamilyProperty, FontSizeProperty, ContextMenuProperty })
            _box.SetBinding(p, new Binding(p.Name) { Source = this });
        // The menu's commands go to the box, so it takes the focus when the menu opens.
        _box.ContextMenuOpening += (_, _) => _box.Focus();
        // Read-only with HighlightCurrentLine, the caret's line is shown as a selection, which stays visible without focus.
        _box.SelectionChanged += (_, _) =>
        {
            if (!Options.HighlightCurrentLine || !IsReadOnly || _box.SelectionLength > 0) return;
            var line = Document.GetLineByOffset(_box.CaretIndex);
            if (line.Length > 0) _box.Select(line.Offset, line.Length);
        };
        _box.SetBinding(System.Windows.Controls.Primitives.TextBoxBase.CaretBrushProperty, new Binding(ForegroundProperty.Name) { Source = this });
        // Like AvalonEdit, black on white unless the window sets its own colours.
        Background = SystemColors.WindowBrush;
        Foreground = SystemColors.WindowTextBrush;
        AddVisualChild(TextArea);
        AddLogicalChild(TextArea);
    }

    public TextDocument Document { get; }
    public TextArea TextArea { get; }
    public TextEditorOptions Options { get; } = new();

    public string Text
    {
        get => _box.Text;
        set => _box.Text = value ?? "";
    }

    public bool IsReadOnly
    {
        get => _box.IsReadOnly;
        set => _box.IsReadOnly = value;
    }

    /// <summary>Kept for callers; this stand-in shows no line-number margin.</summary>
    public bool ShowLineNumbers { get; set; }

    public int CaretOffset
    {
        get => _box.CaretIndex;
        set => _box.CaretIndex = value;
    }

    public int SelectionStart => _box.SelectionStart;
    public int SelectionLength => _box.SelectionLength;

    public void ScrollToLine(int line) => _box.ScrollToLine(Math.Max(0, line - 1));

    protected override int VisualChildrenCount => 1;
    protected override Visual GetVisualChild(int index) => TextArea;

    protected override Size MeasureOverride(Size constraint)
    {
        TextArea.Measure(constraint);
        return TextArea.DesiredSize;
    }

    protected override Size ArrangeOverride(Size arrangeBounds)
    {
        TextArea.Arrange(new Rect(arrangeBounds));
        return arrangeBounds;
    }
}
