// Stand-in for the maker's maths library: a duration in seconds.
using System.Globalization;

namespace Solribex.Mathematics.Model.Dimensions.Time;

/// <summary>
/// A duration in seconds. <c>default</c> (<see cref="Zero"/>) is 0 s.
/// </summary>
public readonly struct Second : IEquatable<Second>
{
    public static Second Zero => default;

    public Second(float value)
    {
        Value = value;
    }

    public float Value { get; }

    public static Second operator +(Second left, Second right) => new Second(left.Value + right.Value);

    public static bool operator ==(Second left, Second right) => left.Equals(right);

    public static bool operator !=(Second left, Second right) => !left.Equals(right);

    public bool Equals(Second other) => Value.Equals(other.Value);

    public override bool Equals(object? obj) => obj is Second other && Equals(other);

    public override int GetHashCode() => Value.GetHashCode();

    public override string ToString() => Value.ToString(CultureInfo.InvariantCulture) + " s";
}
