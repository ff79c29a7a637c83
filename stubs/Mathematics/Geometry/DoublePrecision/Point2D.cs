// Stand-in for the maker's maths library: a double-precision plane point in metres.
namespace Solribex.Mathematics.Model.Geometry.DoublePrecision;

/// <summary>
/// A point in the plane, in metres: <see cref="X"/> east, <see cref="Y"/> north.
/// </summary>
public readonly struct Point2D : IEquatable<Point2D>
{
    public Point2D(double x, double y)
    {
        X = x;
        Y = y;
    }

    public double X { get; }

    public double Y { get; }

    /// <summary>The same point with X and Y narrowed to float.</summary>
    public SinglePrecision.Point2D ToSinglePrecision() => new SinglePrecision.Point2D((float)X, (float)Y);

    public bool Equals(Point2D other) => X.Equals(other.X) && Y.Equals(other.Y);

    public override bool Equals(object? obj) => obj is Point2D other && Equals(other);

    public override int GetHashCode() => HashCode.Combine(X, Y);

    public override string ToString() => FormattableString.Invariant($"({X}, {Y})");
}
