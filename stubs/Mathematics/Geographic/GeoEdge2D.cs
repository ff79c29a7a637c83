// Stand-in for the maker's maths library: an edge between two geographic positions.
namespace Solribex.Mathematics.Model.Geographic;

/// <summary>
/// Two positions. The fields are public and writable because callers pass them by <c>ref</c>.
/// </summary>
public struct GeoEdge2D
{
    public Position2D StartPoint;

    public Position2D EndPoint;
}
