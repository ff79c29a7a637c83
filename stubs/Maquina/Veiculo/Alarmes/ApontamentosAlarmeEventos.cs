// Stand-in for the program's operation events: an alarm or summarised alarm was recorded.
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.ApontamentosAlarme.Dados;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.ApontamentosAlarmeResumido.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.ApontamentosAlarme.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.ApontamentosAlarmeResumido.Dados;

namespace Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.ApontamentosAlarme
{
    /// <summary>An alarm was recorded, with the sensor readings at that moment.</summary>
    public class ApontamentoAlarmeAlterada<TSensores>(ApontamentoAlarme<TSensores> apontamentoAlarme)
    {
        public ApontamentoAlarme<TSensores> ApontamentoAlarme { get; } = apontamentoAlarme;
    }
}

namespace Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.ApontamentosAlarme.Dados
{
    /// <summary>An alarm as the controller raised it: its identity and the sensor readings.</summary>
    public class ApontamentoAlarme<TSensores>(IdentidadeApontamentoAlarme identidade, TSensores sensores)
    {
        public IdentidadeApontamentoAlarme Identidade { get; } = identidade;

        public TSensores Sensores { get; } = sensores;

        /// <summary>The alarm record kept in the history.</summary>
        public ApontamentoAlarme CriarApontamentoAlarme() => new(Identidade);
    }
}

namespace Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.ApontamentosAlarmeResumido
{
    /// <summary>A summarised alarm was recorded, with the sensor readings at that moment.</summary>
    public class ApontamentoAlarmeResumidoAlterada<TSensores>(ApontamentoAlarmeResumido<TSensores> apontamentoAlarmeResumido)
    {
        public ApontamentoAlarmeResumido<TSensores> ApontamentoAlarmeResumido { get; } = apontamentoAlarmeResumido;
    }
}

namespace Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.ApontamentosAlarmeResumido.Dados
{
    /// <summary>A summarised alarm as the controller raised it: its identity and the sensor readings.</summary>
    public class ApontamentoAlarmeResumido<TSensores>(IdentidadeApontamentoAlarme identidade, TSensores sensores)
    {
        public IdentidadeApontamentoAlarme Identidade { get; } = identidade;

        public TSensores Sensores { get; } = sensores;

        /// <summary>The summarised alarm record kept in the history.</summary>
        public ApontamentoAlarmeResumido CriarApontamentoAlarmeResumido() => new(Identidade);
    }
}
