// Stand-in for the maker's maths library: a legend with one fixed colour.
using Solribex.Mathematics.Model.Drawing;

namespace Solribex.Mathematics.Model.Legends;

/// <summary>
/// A legend shown in one fixed colour, drawn with its paint.
/// </summary>
public class LegendaFixa : LegendWithPaint
{
    public LegendaFixa(Color legendColour, Paint paint)
        : base(paint)
    {
        LegendColour = legendColour;
    }

    public Color LegendColour { get; }

    public override string ToString() => $"LegendaFixa({LegendColour}, {Paint})";
}
