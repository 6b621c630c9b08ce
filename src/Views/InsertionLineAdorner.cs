using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace InsightPy.Views;

/// <summary>リストの上に挿入位置の横線を描く（飾りなのでヒットテストしない）。</summary>
public sealed class InsertionLineAdorner : Adorner
{
    private readonly Pen _pen;
    private double? _y;

    public InsertionLineAdorner(UIElement adorned, Brush brush) : base(adorned)
    {
        _pen = new Pen(brush, 2);
        IsHitTestVisible = false;
    }

    public void Show(double y)
    {
        _y = y;
        InvalidateVisual();
    }

    public void Hide()
    {
        _y = null;
        InvalidateVisual();
    }

    protected override void OnRender(DrawingContext dc)
    {
        if (_y is { } y) dc.DrawLine(_pen, new Point(0, y), new Point(AdornedElement.RenderSize.Width, y));
    }
}
