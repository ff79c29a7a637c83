// Stand-in for the maker's maths library: a length in metres.
using System.Globalization;

namespace Solribex.Mathematics.Model.Dimensions.Length;

/// <summary>
/// A length in metres. <c>default</c> is 0 m; two lengths are equal when their values are.
/// </summary>
public readonly struct Metre : IEquatable<Metre>
{
    public static Metre Zero => default;

    public Metre(double value)
    {
        Value = value;
    }

    public double Value { get; }

    public static Metre operator -(Metre metre) => new Metre(-metre.Value);

    public static Metre operator /(Metre metre, double divisor) => new Metre(metre.Value / divisor);

    public static bool operator ==(Metre left, Metre right) => left.Equals(right);

    public static bool operator !=(Metre left, Metre right) => !left.Equals(right);

    public bool Equals(Metre other) => Value.Equals(other.Value);

    public override bool Equals(object? obj) => obj is Metre other && Equals(other);

    public override int GetHashCode() => Value.GetHashCode();

    public override string ToString() => Value.ToString(CultureInfo.InvariantCulture) + " m";
}
