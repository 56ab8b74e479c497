/*
 * Base of the library manager's icons: a control of a fixed design size that draws its layers
 * (path data with a fill and/or an outline, in design units) scaled to the space it is given.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;

namespace LibraryManager.Infrastructure.UI.Views.Icons;

public abstract class IconControl : Control
{
    private readonly double _designSize;
    private readonly (Geometry Geometry, IBrush? Fill, IPen? Pen)[] _layers;

    protected IconControl(double designSize, params (string Data, IBrush? Fill, IPen? Pen)[] layers)
    {
        _designSize = designSize;
        _layers = layers.Select(layer => (Geometry.Parse(layer.Data), layer.Fill, layer.Pen)).ToArray();
    }

    protected static IBrush Fill(string color) => Brush.Parse(color);

    protected static IPen Outline(string color, double thickness = 1.5) =>
        new Pen(Brush.Parse(color), thickness, lineCap: PenLineCap.Round, lineJoin: PenLineJoin.Round);

    protected override Size MeasureOverride(Size availableSize) => new(_designSize, _designSize);

    public override void Render(DrawingContext context)
    {
        var scale = Math.Min(Bounds.Width, Bounds.Height) / _designSize;
        var offset = new Vector((Bounds.Width - _designSize * scale) / 2, (Bounds.Height - _designSize * scale) / 2);
        using (context.PushTransform(Matrix.CreateScale(scale, scale) * Matrix.CreateTranslation(offset)))
        {
            foreach (var (geometry, fill, pen) in _layers)
                context.DrawGeometry(fill, pen, geometry);
        }
    }
}
