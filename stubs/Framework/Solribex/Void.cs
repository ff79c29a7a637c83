// Stand-in for the maker's base library: the "no value" type of screens and requests.
namespace Solribex;

/// <summary>
/// The "no value" input and output of screens and requests. All values are equal.
/// </summary>
public readonly struct Void : IEquatable<Void>
{
    public static Void Value => default;

    public bool Equals(Void other) => true;

    public override bool Equals(object? obj) => obj is Void;

    public override int GetHashCode() => 0;

    public override string ToString() => "()";
}
