// Stand-in for the host's alarm history (the operation records store): keeps the alarms the host raises, announces them and answers the history requests.
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloVeiculo.Sensores;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.ApontamentosAlarme;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.ApontamentosAlarmeResumido;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Dispositivos.Dados;
using Solribex.Maquina.Mensagens.ModuloCapacidade.TrabalhosPorAplicacao.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.Alarmes.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.TiposAplicacao.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.ApontamentosAlarme;
using Solribex.Maquina.Mensagens.ModuloOperacao.ApontamentosAlarme.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.ApontamentosAlarmeResumido;
using Solribex.Maquina.Mensagens.ModuloOperacao.ApontamentosAlarmeResumido.Dados;

namespace Solribex.Maquina.Hosts;

/// <summary>
/// The alarm history. The host raises an alarm through <see cref="LevantarAlarme"/> or
/// <see cref="LevantarAlarmeResumido"/>: the record is kept under its device and work and the
/// matching <c>...Alterada&lt;SensoresVeiculo&gt;</c> event is published. The two
/// <c>ObterTodas...PorTrabalhoPorAplicacao</c> requests are answered from what was kept.
/// Disposing it stops answering.
/// </summary>
public sealed class ArmazemDeAlarmes : IDisposable
{
    private readonly Bus bus;
    private readonly DisposableContainer registros = new();
    private readonly Historico<ApontamentoAlarme> alarmes = new();
    private readonly Historico<ApontamentoAlarmeResumido> alarmesResumidos = new();

    public ArmazemDeAlarmes(Bus bus)
    {
        this.bus = bus;
        registros.Add(bus.RegisterRequestHandler<ObterTodasApontamentosAlarmePorTrabalhoPorAplicacao, Result<PaginaApontamentosAlarme, AvisosApontamentoAlarme>>(ObterAlarmes));
        registros.Add(bus.RegisterRequestHandler<ObterTodasApontamentosAlarmeResumidoPorTrabalhoPorAplicacao, Result<PaginaApontamentosAlarmeResumido, AvisosApontamentoAlarmeResumido>>(ObterAlarmesResumidos));
    }

    /// <summary>
    /// Records <paramref name="alarme"/> for the device applying on the work
    /// <paramref name="trabalhoPorAplicacao"/> (whose application type goes into the alarm's
    /// identity), at <paramref name="quando"/> (now when omitted), and publishes <see cref="ApontamentoAlarmeAlterada{TSensores}"/>.
    /// </summary>
    public async Task<ApontamentoAlarme> LevantarAlarme(
        IdentidadeDispositivo dispositivo,
        IdentidadeTrabalhoPorAplicacao trabalhoPorAplicacao,
        IdentidadeAlarme alarme,
        SensoresVeiculo sensores,
        DateTime? quando = null,
        CancellationToken cancellationToken = default)
    {
        var identidade = CriarIdentidade(dispositivo, trabalhoPorAplicacao.IdentidadeTipoAplicacao, alarme, quando);
        var levantado = new Cadastro.DominioOperacao.Mensagens.ApontamentosAlarme.Dados.ApontamentoAlarme<SensoresVeiculo>(identidade, sensores);
        var apontamento = levantado.CriarApontamentoAlarme();
        alarmes.Guardar(dispositivo, trabalhoPorAplicacao, identidade.DataHora.ToDateTime(), apontamento);
        await bus.Publish(new ApontamentoAlarmeAlterada<SensoresVeiculo>(levantado), cancellationToken).ConfigureAwait(false);
        return apontamento;
    }

    /// <summary>
    /// As <see cref="LevantarAlarme"/>, for a summarised alarm; publishes
    /// <see cref="ApontamentoAlarmeResumidoAlterada{TSensores}"/>.
    /// </summary>
    public async Task<ApontamentoAlarmeResumido> LevantarAlarmeResumido(
        IdentidadeDispositivo dispositivo,
        IdentidadeTrabalhoPorAplicacao trabalhoPorAplicacao,
        IdentidadeAlarme alarme,
        SensoresVeiculo sensores,
        DateTime? quando = null,
        CancellationToken cancellationToken = default)
    {
        var identidade = CriarIdentidade(dispositivo, trabalhoPorAplicacao.IdentidadeTipoAplicacao, alarme, quando);
        var levantado = new Cadastro.DominioOperacao.Mensagens.ApontamentosAlarmeResumido.Dados.ApontamentoAlarmeResumido<SensoresVeiculo>(identidade, sensores);
        var apontamento = levantado.CriarApontamentoAlarmeResumido();
        alarmesResumidos.Guardar(dispositivo, trabalhoPorAplicacao, identidade.DataHora.ToDateTime(), apontamento);
        await bus.Publish(new ApontamentoAlarmeResumidoAlterada<SensoresVeiculo>(levantado), cancellationToken).ConfigureAwait(false);
        return apontamento;
    }

    public void Dispose() => registros.Dispose();

    private static IdentidadeApontamentoAlarme CriarIdentidade(IdentidadeDispositivo dispositivo, IdentidadeTipoAplicacao tipoAplicacao, IdentidadeAlarme alarme, DateTime? quando) =>
        new(new IdentidadeDispositivoAplicando(dispositivo, tipoAplicacao), alarme, new DataHora(quando ?? DateTime.Now));

    private Task<Result<PaginaApontamentosAlarme, AvisosApontamentoAlarme>> ObterAlarmes(ObterTodasApontamentosAlarmePorTrabalhoPorAplicacao pedido, CancellationToken cancellationToken)
    {
        var itens = alarmes.Obter(pedido.Dispositivo, pedido.TrabalhoPorAplicacao, pedido.Offset, pedido.Count, pedido.MaisRecentesPrimeiro);
        return Task.FromResult(itens is null
            ? Result<PaginaApontamentosAlarme, AvisosApontamentoAlarme>.FromAvisos(AvisosApontamentoAlarme.Parametros_Invalidos)
            : Result<PaginaApontamentosAlarme, AvisosApontamentoAlarme>.FromValue(new PaginaApontamentosAlarme(itens)));
    }

    private Task<Result<PaginaApontamentosAlarmeResumido, AvisosApontamentoAlarmeResumido>> ObterAlarmesResumidos(ObterTodasApontamentosAlarmeResumidoPorTrabalhoPorAplicacao pedido, CancellationToken cancellationToken)
    {
        var itens = alarmesResumidos.Obter(pedido.Dispositivo, pedido.TrabalhoPorAplicacao, pedido.Offset, pedido.Count, pedido.MaisRecentesPrimeiro);
        return Task.FromResult(itens is null
            ? Result<PaginaApontamentosAlarmeResumido, AvisosApontamentoAlarmeResumido>.FromAvisos(AvisosApontamentoAlarmeResumido.Parametros_Invalidos)
            : Result<PaginaApontamentosAlarmeResumido, AvisosApontamentoAlarmeResumido>.FromValue(new PaginaApontamentosAlarmeResumido(itens)));
    }

    /// <summary>The records of one kind, kept in the order they were raised.</summary>
    private sealed class Historico<TApontamento>
    {
        private readonly List<(IdentidadeDispositivo Dispositivo, IdentidadeTrabalhoPorAplicacao Trabalho, DateTime Quando, TApontamento Apontamento)> registros = [];

        public void Guardar(IdentidadeDispositivo dispositivo, IdentidadeTrabalhoPorAplicacao trabalho, DateTime quando, TApontamento apontamento)
        {
            lock (registros)
            {
                registros.Add((dispositivo, trabalho, quando, apontamento));
            }
        }

        /// <summary>
        /// The device's records for the work, oldest first (or newest first), <paramref name="count"/>
        /// from <paramref name="offset"/>; null when the range is negative.
        /// </summary>
        public TApontamento[]? Obter(IdentidadeDispositivo dispositivo, IdentidadeTrabalhoPorAplicacao trabalho, int offset, int count, bool maisRecentesPrimeiro)
        {
            if (offset < 0 || count < 0) return null;

            lock (registros)
            {
                var doTrabalho = registros
                    .Where(x => Equals(x.Dispositivo, dispositivo) && Equals(x.Trabalho, trabalho))
                    .OrderBy(x => x.Quando);
                var ordenados = maisRecentesPrimeiro ? doTrabalho.Reverse() : doTrabalho;
                return ordenados.Skip(offset).Take(count).Select(x => x.Apontamento).ToArray();
            }
        }
    }
}
