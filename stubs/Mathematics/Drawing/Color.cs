// Stand-in for the maker's maths library: a drawing colour.
namespace Solribex.Mathematics.Model.Drawing;

/// <summary>
/// An ARGB colour. Two colours are equal when all four components are.
/// </summary>
public readonly struct Color : IEquatable<Color>
{
    /// <summary>An opaque colour from red, green and blue.</summary>
    public Color(int red, int green, int blue)
        : this(255, red, green, blue)
    {
    }

    /// <summary>A colour from alpha (opacity), red, green and blue.</summary>
    public Color(int alpha, int red, int green, int blue)
    {
        A = (byte)Math.Clamp(alpha, 0, 255);
        R = (byte)Math.Clamp(red, 0, 255);
        G = (byte)Math.Clamp(green, 0, 255);
        B = (byte)Math.Clamp(blue, 0, 255);
    }

    public byte A { get; }

    public byte R { get; }

    public byte G { get; }

    public byte B { get; }

    public bool Equals(Color other) => A == other.A && R == other.R && G == other.G && B == other.B;

    public override bool Equals(object? obj) => obj is Color other && Equals(other);

    public override int GetHashCode() => HashCode.Combine(A, R, G, B);

    public override string ToString() => $"#{A:X2}{R:X2}{G:X2}{B:X2}";
}
