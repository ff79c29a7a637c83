// Stand-in for the maker's maths library: a position in a UTM frame, in metres.
using Solribex.Mathematics.Model.Dimensions.Length;
using MetrePoint = Solribex.Mathematics.Model.Geometry.DoublePrecision.Point2D;

namespace Solribex.Mathematics.Model.Geographic;

/// <summary>
/// A UTM position in metres: <see cref="X"/> east, <see cref="Y"/> north.
/// </summary>
public readonly struct PositionUtm2D : IEquatable<PositionUtm2D>
{
    public PositionUtm2D(Metre x, Metre y)
    {
        X = x;
        Y = y;
    }

    public Metre X { get; }

    public Metre Y { get; }

    /// <summary>The same position as plain metre values.</summary>
    public MetrePoint ToMetrePoint() => new MetrePoint(X.Value, Y.Value);

    public bool Equals(PositionUtm2D other) => X == other.X && Y == other.Y;

    public override bool Equals(object? obj) => obj is PositionUtm2D other && Equals(other);

    public override int GetHashCode() => HashCode.Combine(X, Y);

    public override string ToString() => $"(E {X}, N {Y})";
}
