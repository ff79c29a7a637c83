// Stand-in for the maker's maths library: a speed in kilometres per hour.
using System.Globalization;

namespace Solribex.Mathematics.Model.Dimensions.Speed;

/// <summary>
/// A speed in km/h. <c>default</c> is 0 km/h; two speeds are equal when their values are.
/// </summary>
public readonly struct KilometrePerHour : IEquatable<KilometrePerHour>
{
    public KilometrePerHour(float value)
    {
        Value = value;
    }

    public float Value { get; }

    public static bool operator ==(KilometrePerHour left, KilometrePerHour right) => left.Equals(right);

    public static bool operator !=(KilometrePerHour left, KilometrePerHour right) => !left.Equals(right);

    public bool Equals(KilometrePerHour other) => Value.Equals(other.Value);

    public override bool Equals(object? obj) => obj is KilometrePerHour other && Equals(other);

    public override int GetHashCode() => Value.GetHashCode();

    public override string ToString() => Value.ToString(CultureInfo.InvariantCulture) + " km/h";
}
