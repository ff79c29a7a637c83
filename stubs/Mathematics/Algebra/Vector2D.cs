// Stand-in for the maker's maths library: a single-precision plane vector.
using Solribex.Mathematics.Model.Geometry.SinglePrecision;

namespace Solribex.Mathematics.Model.Algebra.SinglePrecision;

/// <summary>
/// A vector in the plane, in metres.
/// </summary>
public readonly struct Vector2D : IEquatable<Vector2D>
{
    /// <summary>The vector from <paramref name="start"/> to <paramref name="end"/> (end − start).</summary>
    public Vector2D(ref Point2D start, ref Point2D end)
    {
        X = end.X - start.X;
        Y = end.Y - start.Y;
    }

    public float X { get; }

    public float Y { get; }

    public bool Equals(Vector2D other) => X.Equals(other.X) && Y.Equals(other.Y);

    public override bool Equals(object? obj) => obj is Vector2D other && Equals(other);

    public override int GetHashCode() => HashCode.Combine(X, Y);

    public override string ToString() => FormattableString.Invariant($"<{X}, {Y}>");
}
