// Stand-in for the maker's maths library: a single-precision plane point in metres.
namespace Solribex.Mathematics.Model.Geometry.SinglePrecision;

/// <summary>
/// A point in the plane, in metres: <see cref="X"/> east, <see cref="Y"/> north.
/// </summary>
public readonly struct Point2D : IEquatable<Point2D>
{
    public Point2D(float x, float y)
    {
        X = x;
        Y = y;
    }

    public float X { get; }

    public float Y { get; }

    /// <summary>Euclidean distance to <paramref name="other"/>.</summary>
    public float Distance(ref Point2D other)
    {
        var dx = other.X - X;
        var dy = other.Y - Y;
        return MathF.Sqrt(dx * dx + dy * dy);
    }

    public bool Equals(Point2D other) => X.Equals(other.X) && Y.Equals(other.Y);

    public override bool Equals(object? obj) => obj is Point2D other && Equals(other);

    public override int GetHashCode() => HashCode.Combine(X, Y);

    public override string ToString() => FormattableString.Invariant($"({X}, {Y})");
}
