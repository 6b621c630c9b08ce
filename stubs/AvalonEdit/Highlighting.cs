// Stand-in for AvalonEdit's highlighting definitions (AvalonEdit is not served on NuGet here):
// the Python definition holds its named colours; this stand-in paints none of them.
using System.Windows.Media;

namespace ICSharpCode.AvalonEdit.Highlighting;

public abstract class HighlightingBrush
{
}

public sealed class SimpleHighlightingBrush : HighlightingBrush
{
    public SimpleHighlightingBrush(Color color) => Color = color;

    public Color Color { get; }
}

public sealed class HighlightingColor
{
    public string? Name { get; set; }
    public HighlightingBrush? Foreground { get; set; }
}

public interface IHighlightingDefinition
{
    IEnumerable<HighlightingColor> NamedHighlightingColors { get; }
}

public sealed class HighlightingManager
{
    private sealed class Definition : IHighlightingDefinition
    {
        public Definition(params string[] colors)
            => NamedHighlightingColors = colors.Select(c => new HighlightingColor { Name = c }).ToList();

        public IEnumerable<HighlightingColor> NamedHighlightingColors { get; }
    }

    private readonly Dictionary<string, IHighlightingDefinition> _definitions = new(StringComparer.OrdinalIgnoreCase)
    {
        ["Python"] = new Definition("Comment", "String", "NumberLiteral", "Keywords", "MethodCall", "Builtins"),
    };

    public static HighlightingManager Instance { get; } = new();

    public IHighlightingDefinition? GetDefinition(string name) => _definitions.GetValueOrDefault(name);
}
