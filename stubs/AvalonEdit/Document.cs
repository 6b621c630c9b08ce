// Stand-in for AvalonEdit's document model (AvalonEdit is not served on NuGet here): the text
// lives in the editor's TextBox, and every edit goes through it so the caret and undo follow.
using System.Windows.Controls;

namespace ICSharpCode.AvalonEdit.Document;

/// <summary>A range of the document.</summary>
public interface ISegment
{
    int Offset { get; }
    int Length { get; }
    int EndOffset { get; }
}

public sealed class TextSegment : ISegment
{
    public TextSegment(int offset, int length) { Offset = offset; Length = length; }
    public int Offset { get; }
    public int Length { get; }
    public int EndOffset => Offset + Length;
}

/// <summary>One line; Length leaves out the line break.</summary>
public sealed class DocumentLine : ISegment
{
    internal DocumentLine(int lineNumber, int offset, int length)
    {
        LineNumber = lineNumber; Offset = offset; Length = length;
    }

    public int LineNumber { get; }
    public int Offset { get; }
    public int Length { get; }
    public int EndOffset => Offset + Length;
}

public sealed class TextDocument
{
    private readonly TextBox _box;

    internal TextDocument(TextBox box) => _box = box;

    public int TextLength => _box.Text.Length;

    public int LineCount => Lines().Count;

    public char GetCharAt(int offset) => _box.Text[offset];

    public string GetText(int offset, int length) => _box.Text.Substring(offset, length);

    public DocumentLine GetLineByNumber(int number)
    {
        var lines = Lines();
        if (number < 1 || number > lines.Count) throw new ArgumentOutOfRangeException(nameof(number));
        return lines[number - 1];
    }

    public DocumentLine GetLineByOffset(int offset)
    {
        if (offset < 0 || offset > TextLength) throw new ArgumentOutOfRangeException(nameof(offset));
        var lines = Lines();
        // A line owns its text and its line break, so an offset on a break belongs to that line.
        return lines.LastOrDefault(l => l.Offset <= offset) ?? lines[0];
    }

    public void Insert(int offset, string text) => Replace(offset, 0, text);

    public void Remove(int offset, int length) => Replace(offset, length, "");

    public void Replace(ISegment segment, string text) => Replace(segment.Offset, segment.Length, text);

    /// <summary>
    /// Replaces a range; the selection's ends move as a caret does: one after the range keeps its
    /// place in the text around it. A selection within the range collapses after the new text.
    /// </summary>
    public void Replace(int offset, int length, string text)
    {
        if (offset < 0 || length < 0 || offset + length > TextLength) throw new ArgumentOutOfRangeException(nameof(offset));
        int Move(int p) => p >= offset + length ? p + text.Length - length : p > offset ? offset + text.Length : p;
        int start = _box.SelectionStart, end = start + _box.SelectionLength;
        if (start >= offset && end <= offset + length) start = end;
        _box.Select(offset, length);
        _box.SelectedText = text;
        _box.Select(Move(start), Move(end) - Move(start));
    }

    /// <summary>Edits between BeginUpdate and EndUpdate undo as one step.</summary>
    public void BeginUpdate() => _box.BeginChange();

    public void EndUpdate() => _box.EndChange();

    private List<DocumentLine> Lines()
    {
        var text = _box.Text;
        var lines = new List<DocumentLine>();
        int start = 0;
        for (int i = 0; i < text.Length; i++)
        {
            if (text[i] != '\r' && text[i] != '\n') continue;
            lines.Add(new DocumentLine(lines.Count + 1, start, i - start));
            if (text[i] == '\r' && i + 1 < text.Length && text[i + 1] == '\n') i++;
            start = i + 1;
        }
        lines.Add(new DocumentLine(lines.Count + 1, start, text.Length - start));
        return lines;
    }
}
