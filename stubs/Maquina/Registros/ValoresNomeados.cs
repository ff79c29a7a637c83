// Stand-in for the program's data types: the named-value lists that carry parameters, metas, sensors and indicators.
using System.Reflection;

namespace Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.Controladores
{
    /// <summary>One entry of a parameter, meta, sensor or indicator list.</summary>
    public sealed record ValorNomeado(string Nome, object? Valor);

    /// <summary>
    /// A typed set of values that converts to and from a list of <see cref="ValorNomeado"/>: each public
    /// settable property is one entry, named after the property. Two sets are equal when every entry is.
    /// </summary>
    public abstract class ValoresNomeados<TSelf> : IEquatable<TSelf>
        where TSelf : ValoresNomeados<TSelf>, new()
    {
        private static readonly PropertyInfo[] Propriedades = typeof(TSelf)
            .GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Where(p => p.SetMethod is { IsPublic: true } && p.GetIndexParameters().Length == 0)
            .ToArray();

        /// <summary>
        /// Builds the set from a list. Entries for other properties are skipped, properties without an
        /// entry stay unset; a value of the wrong type throws.
        /// </summary>
        public static TSelf Criar(IEnumerable<ValorNomeado> valores)
        {
            var resultado = new TSelf();
            foreach (var valor in valores)
            {
                Array.Find(Propriedades, p => p.Name == valor.Nome)?.SetValue(resultado, valor.Valor);
            }

            return resultado;
        }

        /// <summary>Every property as one entry, in declaration order.</summary>
        public IReadOnlyList<ValorNomeado> Listar() =>
            Propriedades.Select(p => new ValorNomeado(p.Name, p.GetValue(this))).ToArray();

        public TSelf Clone() => Criar(Listar());

        public bool Equals(TSelf? other) => other is not null && Listar().SequenceEqual(other.Listar());

        public override bool Equals(object? obj) => Equals(obj as TSelf);

        /// <summary>The entries that hold a value, e.g. <c>{DistanciaEntreLinhas = 3 m, QuantidadeDeSecoes = 4}</c>.</summary>
        public override string ToString() =>
            "{" + string.Join(", ", Listar().Where(v => v.Valor is not null).Select(v => FormattableString.Invariant($"{v.Nome} = {v.Valor}"))) + "}";

        public override int GetHashCode()
        {
            var hash = new HashCode();
            foreach (var valor in Listar())
            {
                hash.Add(valor);
            }

            return hash.ToHashCode();
        }
    }
}
