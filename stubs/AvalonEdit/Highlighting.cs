// Stand-in for AvalonEdit's highlighting definitions (AvalonEdit is not served on NuGet here):
// the Python definition holds its named colours; this stand-in paints none of them.
using System.Windows.Media;

namespace ICSharpCode.AvalonEdit.Highlighting;

public abstract class HighlightingBrush
{
    public abstract Brush GetBrush();
}

public sealed class SimpleHighlightingBrush : HighlightingBrush
{
    private readonly SolidColorBrush _brush;

    public SimpleHighlightingBrush(Color color)
    {
        _brush = new SolidColorBrush(color);
        _brush.Freeze();
    }

    public override Brush GetBrush() => _brush;
}

public sealed class HighlightingColor
{
    public string? Name { get; set; }
    public HighlightingBrush? Foreground { get; set; }
}

public interface IHighlightingDefinition
{
    string Name { get; }
    IEnumerable<HighlightingColor> NamedHighlightingColors { get; }
}

public sealed class HighlightingManager
{
    private sealed class Definition : IHighlightingDefinition
    {
        public Definition(string name, params string[] colors)
        {
            Name = name;
            NamedHighlightingColors = colors.Select(c => new HighlightingColor { Name = c }).ToList();
        }

        public string Name { get; }
        public IEnumerable<HighlightingColor> NamedHighlightingColors { get; }
    }

    private readonly Dictionary<string, IHighlightingDefinition> _definitions = new(StringComparer.OrdinalIgnoreCase)
    {
        ["Python"] = new Definition("Python", "Comment", "String", "NumberLiteral", "Keywords", "MethodCall", "Builtins"),
    };

    public static HighlightingManager Instance { get; } = new();

    public IHighlightingDefinition? GetDefinition(string name) => _definitions.GetValueOrDefault(name);
}
