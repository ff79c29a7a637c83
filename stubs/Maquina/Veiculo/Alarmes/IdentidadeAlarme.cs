// Stand-in for the program's controller data: the identity of an alarm kind.
namespace Solribex.Maquina.Mensagens.ModuloControlador.Alarmes.Dados;

/// <summary>Which alarm it is; equal when the values are equal.</summary>
public sealed class IdentidadeAlarme(int valor) : IEquatable<IdentidadeAlarme>
{
    public int Valor { get; } = valor;

    public bool Equals(IdentidadeAlarme? other) => other is not null && Valor == other.Valor;

    public override bool Equals(object? obj) => Equals(obj as IdentidadeAlarme);

    public override int GetHashCode() => Valor;

    public override string ToString() => Valor.ToString(System.Globalization.CultureInfo.InvariantCulture);
}
