// Stand-in for AvalonEdit's text area (AvalonEdit is not served on NuGet here): a WPF TextBox
// that raises TextEntering before typed text goes in (Handled cancels it) and TextEntered after.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ICSharpCode.AvalonEdit.CodeCompletion;
using ICSharpCode.AvalonEdit.Document;

namespace ICSharpCode.AvalonEdit.Editing;

public sealed class TextArea : ContentControl
{
    private readonly TextEditorOptions _options;

    internal TextArea(TextBox box, TextDocument document, TextEditorOptions options)
    {
        TextBox = box;
        Document = document;
        _options = options;
        Caret = new Caret(box, document);
        Content = box;
        // Focus given to the text area goes on to its text box.
        GotKeyboardFocus += (_, e) => { if (ReferenceEquals(e.NewFocus, this)) box.Focus(); };
        // TextEntered follows only text that TextEntering let in.
        bool cancelled = false;
        box.PreviewTextInput += (_, e) => { TextEntering?.Invoke(this, e); cancelled = e.Handled; };
        box.AddHandler(TextInputEvent, new TextCompositionEventHandler((_, e) => { if (!cancelled) TextEntered?.Invoke(this, e); }), true);
        box.SelectionChanged += (_, _) => ActiveCompletion?.OnCaretMoved();
        box.LostKeyboardFocus += (_, _) => ActiveCompletion?.Close();
    }

    internal TextBox TextBox { get; }
    internal CompletionWindow? ActiveCompletion { get; set; }

    public TextDocument Document { get; }
    public Caret Caret { get; }
    public TextView TextView { get; } = new();

    public event TextCompositionEventHandler? TextEntering;
    public event TextCompositionEventHandler? TextEntered;

    /// <summary>Runs before the PreviewKeyDown handlers, so an open completion list sees its keys first.</summary>
    protected override void OnPreviewKeyDown(KeyEventArgs e)
    {
        ActiveCompletion?.HandleKey(e);
        if (!e.Handled && e.Key == Key.Tab && Keyboard.Modifiers == ModifierKeys.None && _options.ConvertTabsToSpaces)
        {
            Indent(new string(' ', _options.IndentationSize));
            e.Handled = true;
        }
        // A TextBox types a space through its own key handling, with no text input event: it goes
        // through TextEntering and TextEntered here like any other typed character.
        if (!e.Handled && e.Key == Key.Space && Keyboard.Modifiers == ModifierKeys.None && !TextBox.IsReadOnly)
        {
            var args = new TextCompositionEventArgs(Keyboard.PrimaryDevice, new TextComposition(InputManager.Current, TextBox, " ")) { RoutedEvent = TextInputEvent };
            TextEntering?.Invoke(this, args);
            if (!args.Handled)
            {
                Document.Replace(TextBox.SelectionStart, TextBox.SelectionLength, " ");
                TextEntered?.Invoke(this, args);
            }
            e.Handled = true;
        }
        base.OnPreviewKeyDown(e);
    }

    /// <summary>Tab over a selection that spans lines indents each of them (the last only when some of it is selected); otherwise the indent replaces the selection.</summary>
    private void Indent(string indent)
    {
        int end = TextBox.SelectionStart + TextBox.SelectionLength;
        int first = Document.GetLineByOffset(TextBox.SelectionStart).LineNumber;
        var last = Document.GetLineByOffset(end);
        if (last.LineNumber == first)
        {
            Document.Replace(TextBox.SelectionStart, TextBox.SelectionLength, indent);
            return;
        }
        Document.BeginUpdate();
        for (int n = last.Offset == end ? last.LineNumber - 1 : last.LineNumber; n >= first; n--)
            Document.Insert(Document.GetLineByNumber(n).Offset, indent);
        Document.EndUpdate();
    }
}

/// <summary>The caret as a 1-based line and column.</summary>
public sealed class Caret
{
    private readonly TextBox _box;
    private readonly TextDocument _document;

    internal Caret(TextBox box, TextDocument document) { _box = box; _document = document; }

    public int Line
    {
        get => _document.GetLineByOffset(_box.CaretIndex).LineNumber;
        set => Move(value, Column);
    }

    public int Column
    {
        get => _box.CaretIndex - _document.GetLineByOffset(_box.CaretIndex).Offset + 1;
        set => Move(Line, value);
    }

    public void BringCaretToView()
    {
        var rect = _box.GetRectFromCharacterIndex(_box.CaretIndex);
        if (!rect.IsEmpty) _box.ScrollToVerticalOffset(_box.VerticalOffset + rect.Top - _box.ViewportHeight / 2);
    }

    private void Move(int line, int column)
    {
        var l = _document.GetLineByNumber(Math.Clamp(line, 1, _document.LineCount));
        _box.CaretIndex = l.Offset + Math.Clamp(column - 1, 0, l.Length);
    }
}

/// <summary>The view of the text; this stand-in paints no syntax colours, so there is nothing to redraw.</summary>
public sealed class TextView
{
    public void Redraw() { }
}
