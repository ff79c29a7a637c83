// Stand-in for the maker's maths library: a geographic polygon (field or worked-area outline).
namespace Solribex.Mathematics.Model.Geographic;

/// <summary>
/// A polygon given by its vertices, in order.
/// </summary>
public class GeoPolygon2D
{
    public GeoPolygon2D(IEnumerable<Position2D> points)
    {
        Points = points.ToArray();
    }

    public IReadOnlyList<Position2D> Points { get; }

    public override string ToString() => $"GeoPolygon2D[{Points.Count}]";
}
