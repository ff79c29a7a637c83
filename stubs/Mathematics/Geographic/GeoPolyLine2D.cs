// Stand-in for the maker's maths library: a geographic polyline.
namespace Solribex.Mathematics.Model.Geographic;

using Solribex.Mathematics.Model.Dimensions.Length;
using Solribex.Mathematics.Model.Dimensions.PlaneAngle;

/// <summary>
/// An immutable line through geographic positions. <see cref="Zero"/> is the empty line, meaning
/// "no line".
/// </summary>
public class GeoPolyLine2D
{
    public static GeoPolyLine2D Zero { get; } = new GeoPolyLine2D();

    private readonly Position2D[] points;

    public GeoPolyLine2D(params Position2D[] points)
    {
        this.points = points.ToArray();
    }

    public GeoPolyLine2D(IEnumerable<Position2D> points)
    {
        this.points = points.ToArray();
    }

    public IReadOnlyList<Position2D> Points => points;

    /// <summary>The number of points.</summary>
    public int Length => points.Length;

    /// <summary>A new line without the point at <paramref name="index"/>.</summary>
    public GeoPolyLine2D RemovePointAt(int index)
    {
        if (index < 0 || index >= points.Length)
            throw new ArgumentOutOfRangeException(nameof(index));

        return new GeoPolyLine2D(points.Where((_, i) => i != index));
    }

    /// <summary>
    /// A new line whose last point is moved <paramref name="distance"/> further along the rhumb
    /// bearing of the last segment; with <paramref name="bothEnds"/> the first point is also moved
    /// back along the first segment. A line of fewer than two points is returned unchanged.
    /// </summary>
    public GeoPolyLine2D Extend(Metre distance, bool bothEnds)
    {
        if (points.Length < 2)
            return this;

        var novos = points.ToArray();
        var ultimo = novos.Length - 1;
        novos[ultimo] = Prolongar(points[ultimo - 1], points[ultimo], distance);
        if (bothEnds)
            novos[0] = Prolongar(points[1], points[0], distance);

        return new GeoPolyLine2D(novos);
    }

    public override string ToString() => $"GeoPolyLine2D[{points.Length}]";

    /// <summary>Moves <paramref name="fim"/> away from <paramref name="inicio"/> along their rhumb line.</summary>
    private static Position2D Prolongar(Position2D inicio, Position2D fim, Metre distance)
    {
        if (inicio == fim)
            return fim;

        return fim.RhumbDestinationPoint(distance, new ArcDegree(inicio.RhumbBearingTo(fim)));
    }
}
