// Stand-in for the maker's maths library: a map legend that carries its paint.
namespace Solribex.Mathematics.Model.Drawing;

/// <summary>
/// A legend for a map layer, with the paint the layer is drawn with.
/// </summary>
public abstract class LegendWithPaint
{
    protected LegendWithPaint(Paint paint)
    {
        Paint = paint;
    }

    public Paint Paint { get; }
}
