// Stand-in for the maker's maths library: conversions between point precisions.
namespace Solribex.Mathematics.Model.Geometry;

public static class Point2DConversion
{
    /// <summary>Narrows X and Y to float.</summary>
    public static SinglePrecision.Point2D ToSinglePrecision(DoublePrecision.Point2D point) => point.ToSinglePrecision();
}
