// Stand-in for the maker's maths library: how a shape is stroked and filled.
namespace Solribex.Mathematics.Model.Drawing;

/// <summary>
/// A stroke of <see cref="Width"/> in <see cref="Color"/>, optionally filled with that colour.
/// </summary>
public class Paint
{
    /// <summary>A 1-wide unfilled stroke.</summary>
    public Paint(Color color)
        : this(1F, color)
    {
    }

    public Paint(float width, Color color, bool fill = false)
    {
        Width = width;
        Color = color;
        Fill = fill;
    }

    public float Width { get; }

    public Color Color { get; }

    public bool Fill { get; }

    public override string ToString() => $"Paint({Width}, {Color}{(Fill ? ", fill" : string.Empty)})";
}
