// Stand-in for the program's operation messages: alarm records and the request for a work's alarm history.
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Dispositivos.Dados;
using Solribex.Maquina.Mensagens.ModuloCapacidade.TrabalhosPorAplicacao.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.ApontamentosAlarme.Dados;

namespace Solribex.Maquina.Mensagens.ModuloOperacao.ApontamentosAlarme
{
    /// <summary>
    /// Asks for the alarms a device recorded for a work within an application: <paramref name="count"/>
    /// records from <paramref name="offset"/>, oldest first, or newest first when
    /// <paramref name="maisRecentesPrimeiro"/> is true.
    /// </summary>
    public class ObterTodasApontamentosAlarmePorTrabalhoPorAplicacao(
        IdentidadeDispositivo dispositivo,
        IdentidadeTrabalhoPorAplicacao trabalhoPorAplicacao,
        int offset,
        int count,
        bool maisRecentesPrimeiro) : IRequest<Result<PaginaApontamentosAlarme, AvisosApontamentoAlarme>>
    {
        public IdentidadeDispositivo Dispositivo { get; } = dispositivo;

        public IdentidadeTrabalhoPorAplicacao TrabalhoPorAplicacao { get; } = trabalhoPorAplicacao;

        public int Offset { get; } = offset;

        public int Count { get; } = count;

        public bool MaisRecentesPrimeiro { get; } = maisRecentesPrimeiro;
    }

    public enum AvisosApontamentoAlarme
    {
        Todos_Ok = 0,
        Parametros_Invalidos
    }
}

namespace Solribex.Maquina.Mensagens.ModuloOperacao.ApontamentosAlarme.Dados
{
    using Solribex.Maquina.Mensagens.ModuloControlador.Alarmes.Dados;
    using Solribex.Maquina.Mensagens.ModuloControlador.TiposAplicacao.Dados;

    /// <summary>One alarm record.</summary>
    public class ApontamentoAlarme(IdentidadeApontamentoAlarme identidade)
    {
        public IdentidadeApontamentoAlarme Identidade { get; } = identidade;
    }

    /// <summary>Which alarm, when, and for which device and application.</summary>
    public class IdentidadeApontamentoAlarme(IdentidadeDispositivoAplicando identidadeDispositivoAplicando, IdentidadeAlarme identidadeAlarme, DataHora dataHora)
    {
        public IdentidadeDispositivoAplicando IdentidadeDispositivoAplicando { get; } = identidadeDispositivoAplicando;

        public IdentidadeAlarme IdentidadeAlarme { get; } = identidadeAlarme;

        public DataHora DataHora { get; } = dataHora;
    }

    /// <summary>A device applying for an application type.</summary>
    public class IdentidadeDispositivoAplicando(IdentidadeDispositivo identidadeDispositivo, IdentidadeTipoAplicacao identidadeTipoAplicacao)
    {
        public IdentidadeDispositivo IdentidadeDispositivo { get; } = identidadeDispositivo;

        public IdentidadeTipoAplicacao IdentidadeTipoAplicacao { get; } = identidadeTipoAplicacao;
    }

    /// <summary>The moment a record was made.</summary>
    public readonly struct DataHora(DateTime dataHora)
    {
        private readonly DateTime dataHora = dataHora;

        public DateTime ToDateTime() => dataHora;

        public override string ToString() => dataHora.ToString("O", System.Globalization.CultureInfo.InvariantCulture);
    }

    /// <summary>One page of alarm records.</summary>
    public class PaginaApontamentosAlarme(ApontamentoAlarme[] itens)
    {
        public ApontamentoAlarme[] Itens { get; } = itens;
    }
}
