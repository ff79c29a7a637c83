// Stand-in for the maker's base library: a reply holding either a value or warnings.
namespace Solribex;

/// <summary>
/// Holds either a value or the warnings that explain why there is none.
/// </summary>
public sealed class Result<TValue, TAvisos>
{
    private readonly bool temValor;
    private readonly TValue value;
    private readonly TAvisos avisos;

    private Result(bool temValor, TValue value, TAvisos avisos)
    {
        this.temValor = temValor;
        this.value = value;
        this.avisos = avisos;
    }

    public static Result<TValue, TAvisos> FromValue(TValue value) => new(true, value, default!);

    public static Result<TValue, TAvisos> FromAvisos(TAvisos avisos) => new(false, default!, avisos);

    /// <summary>
    /// True with the value, or false with the warnings.
    /// </summary>
    public bool TryGetValue(out TValue value, out TAvisos avisos)
    {
        value = this.value;
        avisos = this.avisos;
        return temValor;
    }

    /// <summary>
    /// The opposite of <see cref="TryGetValue"/>: true with the warnings, or false with the value.
    /// </summary>
    public bool IsError(out TValue value, out TAvisos avisos) => !TryGetValue(out value, out avisos);

    public override string ToString() => temValor ? $"Value({value})" : $"Avisos({avisos})";
}
