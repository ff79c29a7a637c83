// Stand-in for the program's data types: the controller's components and section places.
namespace Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.ComponentesTeorico
{
    /// <summary>A section's place on the boom, counted from 1 (section n has value n).</summary>
    public enum LocalControlador
    {
        Nenhum = 0,
        Secao1 = 1,
        Secao2 = 2,
        Secao3 = 3,
        Secao4 = 4,
        Secao5 = 5,
        Secao6 = 6,
        Secao7 = 7,
        Secao8 = 8,
        Secao9 = 9,
        Secao10 = 10,
    }

    /// <summary>Which physical component fills a theoretical one (e.g. the precise serial position sensor).</summary>
    public sealed record IdentidadeComponente(int Valor);

    /// <summary>The controlling device's position sensor and the component that fills it (null: none chosen).</summary>
    public sealed class ComponenteTeoricoSensorPosicao
    {
        public ComponenteTeoricoSensorPosicao(IdentidadeComponente? identidadeComponente = null)
        {
            IdentidadeComponente = identidadeComponente;
        }

        public IdentidadeComponente? IdentidadeComponente { get; set; }
    }
}
