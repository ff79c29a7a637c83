// Stand-in for the program's operation messages: summarised alarm records and the request for a work's summarised alarm history.
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Dispositivos.Dados;
using Solribex.Maquina.Mensagens.ModuloCapacidade.TrabalhosPorAplicacao.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.ApontamentosAlarme.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.ApontamentosAlarmeResumido.Dados;

namespace Solribex.Maquina.Mensagens.ModuloOperacao.ApontamentosAlarmeResumido
{
    /// <summary>
    /// Asks for the summarised alarms a device recorded for a work within an application:
    /// <paramref name="count"/> records from <paramref name="offset"/>, oldest first, or newest
    /// first when <paramref name="maisRecentesPrimeiro"/> is true.
    /// </summary>
    public class ObterTodasApontamentosAlarmeResumidoPorTrabalhoPorAplicacao(
        IdentidadeDispositivo dispositivo,
        IdentidadeTrabalhoPorAplicacao trabalhoPorAplicacao,
        int offset,
        int count,
        bool maisRecentesPrimeiro) : IRequest<Result<PaginaApontamentosAlarmeResumido, AvisosApontamentoAlarmeResumido>>
    {
        public IdentidadeDispositivo Dispositivo { get; } = dispositivo;

        public IdentidadeTrabalhoPorAplicacao TrabalhoPorAplicacao { get; } = trabalhoPorAplicacao;

        public int Offset { get; } = offset;

        public int Count { get; } = count;

        public bool MaisRecentesPrimeiro { get; } = maisRecentesPrimeiro;
    }

    public enum AvisosApontamentoAlarmeResumido
    {
        Todos_Ok = 0,
        Parametros_Invalidos
    }
}

namespace Solribex.Maquina.Mensagens.ModuloOperacao.ApontamentosAlarmeResumido.Dados
{
    /// <summary>One summarised alarm record; its identity has the same shape as a full record's.</summary>
    public class ApontamentoAlarmeResumido(IdentidadeApontamentoAlarme identidade)
    {
        public IdentidadeApontamentoAlarme Identidade { get; } = identidade;
    }

    /// <summary>One page of summarised alarm records.</summary>
    public class PaginaApontamentosAlarmeResumido(ApontamentoAlarmeResumido[] itens)
    {
        public ApontamentoAlarmeResumido[] Itens { get; } = itens;
    }
}
