// Stand-in for the maker's maths library: a plane angle in degrees.
using System.Globalization;

namespace Solribex.Mathematics.Model.Dimensions.PlaneAngle;

/// <summary>
/// A plane angle in degrees. As a bearing it is measured clockwise from true north.
/// <c>default</c> is 0°; two angles are equal when their values are.
/// </summary>
public readonly struct ArcDegree : IEquatable<ArcDegree>
{
    public static ArcDegree Zero => default;

    public ArcDegree(double degrees)
    {
        Value = degrees;
    }

    public double Value { get; }

    /// <summary>
    /// Converts an orientation in radians, measured from north (Y) towards east (X), into degrees.
    /// </summary>
    public static ArcDegree FromGeographicOrientation(float radians) => new ArcDegree(radians * (180.0 / Math.PI));

    public static bool operator ==(ArcDegree left, ArcDegree right) => left.Equals(right);

    public static bool operator !=(ArcDegree left, ArcDegree right) => !left.Equals(right);

    public bool Equals(ArcDegree other) => Value.Equals(other.Value);

    public override bool Equals(object? obj) => obj is ArcDegree other && Equals(other);

    public override int GetHashCode() => Value.GetHashCode();

    public override string ToString() => Value.ToString(CultureInfo.InvariantCulture) + "°";
}
