// Stand-in for AvalonEdit's completion window (AvalonEdit is not served on NuGet here): a popup
// list under the caret; Enter, Tab or a click completes the text from StartOffset to the caret.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;

namespace ICSharpCode.AvalonEdit.CodeCompletion;

public interface ICompletionData
{
    ImageSource? Image { get; }
    string Text { get; }
    object Content { get; }
    object Description { get; }
    double Priority { get; }
    void Complete(TextArea textArea, ISegment completionSegment, EventArgs insertionRequestEventArgs);
}

public sealed class CompletionList
{
    private readonly CompletionWindow _window;

    internal CompletionList(CompletionWindow window)
    {
        _window = window;
        // The list never takes the keyboard focus, which stays in the editor while it is open.
        var itemStyle = new Style(typeof(ListBoxItem));
        itemStyle.Setters.Add(new Setter(UIElement.FocusableProperty, false));
        ListBox = new ListBox
        {
            ItemsSource = CompletionData, DisplayMemberPath = nameof(ICompletionData.Text),
            MaxHeight = 220, MinWidth = 180, Focusable = false, ItemContainerStyle = itemStyle,
        };
        ListBox.PreviewMouseLeftButtonUp += (_, e) =>
        {
            // The items take no focus, so a click does not select them by itself.
            if (ItemsControl.ContainerFromElement(ListBox, (DependencyObject)e.OriginalSource) is not ListBoxItem item) return;
            item.IsSelected = true;
            RequestInsertion(e);
        };
    }

    internal ListBox ListBox { get; }

    public ObservableCollection<ICompletionData> CompletionData { get; } = new();

    public ICompletionData? SelectedItem => ListBox.SelectedItem as ICompletionData;

    /// <summary>Completes the selected item and closes the window.</summary>
    public void RequestInsertion(EventArgs e) => _window.Complete(e);

    /// <summary>Selects the first item that starts with the text; with none, nothing is selected and nothing completes.</summary>
    public void SelectItem(string text)
    {
        var item = CompletionData.FirstOrDefault(d => d.Text.StartsWith(text, StringComparison.OrdinalIgnoreCase));
        ListBox.SelectedItem = item;
        if (item != null) ListBox.ScrollIntoView(item);
    }
}

public sealed class CompletionWindow
{
    private readonly TextArea _textArea;
    private readonly Popup _popup;
    private bool _closed;

    public CompletionWindow(TextArea textArea)
    {
        _textArea = textArea;
        StartOffset = textArea.TextBox.CaretIndex;
        CompletionList = new CompletionList(this);
        _popup = new Popup
        {
            Child = CompletionList.ListBox,
            PlacementTarget = textArea.TextBox,
            Placement = PlacementMode.Bottom,
            StaysOpen = true,
        };
    }

    public int StartOffset { get; set; }
    public CompletionList CompletionList { get; }
    public event EventHandler? Closed;

    public void Show()
    {
        var rect = _textArea.TextBox.GetRectFromCharacterIndex(_textArea.TextBox.CaretIndex);
        if (!rect.IsEmpty) _popup.PlacementRectangle = rect;
        if (CompletionList.ListBox.SelectedIndex < 0 && CompletionList.CompletionData.Count > 0)
            CompletionList.ListBox.SelectedIndex = 0;
        _textArea.ActiveCompletion = this;
        _popup.IsOpen = true;
    }

    public void Close()
    {
        if (_closed) return;
        _closed = true;
        _popup.IsOpen = false;
        if (ReferenceEquals(_textArea.ActiveCompletion, this)) _textArea.ActiveCompletion = null;
        Closed?.Invoke(this, EventArgs.Empty);
    }

    internal void Complete(EventArgs e)
    {
        var item = CompletionList.SelectedItem;
        int caret = _textArea.TextBox.CaretIndex;
        Close();
        if (item != null && caret >= StartOffset)
            item.Complete(_textArea, new TextSegment(StartOffset, caret - StartOffset), e);
    }

    internal void HandleKey(KeyEventArgs e)
    {
        var list = CompletionList.ListBox;
        switch (e.Key)
        {
            case Key.Enter:
            case Key.Tab:
                Complete(e);
                e.Handled = true;
                break;
            case Key.Escape:
                Close();
                e.Handled = true;
                break;
            case Key.Down:
                list.SelectedIndex = Math.Min(list.SelectedIndex + 1, list.Items.Count - 1);
                list.ScrollIntoView(list.SelectedItem);
                e.Handled = true;
                break;
            case Key.Up:
                list.SelectedIndex = Math.Max(list.SelectedIndex - 1, 0);
                list.ScrollIntoView(list.SelectedItem);
                e.Handled = true;
                break;
        }
    }

    /// <summary>Moving the caret before the start ends the completion; otherwise the item matching the text typed since the start is selected.</summary>
    internal void OnCaretMoved()
    {
        int caret = _textArea.TextBox.CaretIndex;
        if (caret < StartOffset) Close();
        else CompletionList.SelectItem(_textArea.Document.GetText(StartOffset, caret - StartOffset));
    }
}
