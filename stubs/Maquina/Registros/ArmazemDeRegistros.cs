// Stand-in for the host's record store: keeps the device records in memory and answers the repositories on the bus.
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Controladores.Mensagens.Controladores;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloVeiculo.Aplicativos;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloVeiculo.DispositivoAplicativos;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.ComponentesTeorico;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.TiposAplicacao;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloVeiculo.Alarmes;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloVeiculo.DispositivosAplicando;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloVeiculo.DispositivosControlando;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloVeiculo.Indicadores;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloVeiculo.Sensores;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloVeiculo.TiposAplicacao;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloVeiculo.TiposControlador;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SensoresPosicao.Dados;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Dispositivos.Dados;
using Solribex.Maquina.Mensagens.ModuloCapacidade.DispositivosAplicativo;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosAplicando;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosAplicando.Eventos;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando.Eventos;
using Solribex.Maquina.Mensagens.ModuloControlador.TiposControlador.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDeTrabalho;
using Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDeTrabalho.Dados;
using Solribex.Mathematics.Model.Dimensions.Length;
using Solribex.Mathematics.Model.Geographic;
using DadosAplicando = Solribex.Maquina.Mensagens.ModuloControlador.DispositivosAplicando.Dados.DispositivoAplicando;
using DadosControlando = Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando.Dados.DispositivoControlando;
using RegistroAplicando = Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.DispositivosAplicando.DispositivoAplicando<
    Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloVeiculo.Sensores.MetasSensorVeiculo,
    Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloVeiculo.Alarmes.MetasAlarmeVeiculo,
    Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloVeiculo.Indicadores.MetasIndicadorVeiculo,
    Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloVeiculo.TiposAplicacao.ParametroTipoAplicacaoVeiculo>;
using RegistroAplicativo = Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.DispositivosAplicativo.DispositivoAplicativo<
    Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloVeiculo.Aplicativos.ParametrosAplicativoVeiculo>;
using RegistroControlando = Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.DispositivosControlando.DispositivoControlando<
    Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloVeiculo.TiposAplicacao.ParametroTipoAplicacaoVeiculo>;

namespace Solribex.Maquina.Hosts;

/// <summary>
/// The record store. It keeps the application, controlling-device and applying-device records of each
/// owner and device, and the work sessions of the running controllers. Callers always get copies:
/// a record changes only through <c>Alterar</c> or <c>ObterOuInicializar</c>, and each change is announced
/// on the bus. It learns the work sessions from the controllers' start and session events, and changes
/// them on <see cref="AlterarSessaoDeTrabalho"/>.
/// </summary>
public sealed class ArmazemDeRegistros : IDisposable
{
    private readonly Bus bus;
    private readonly DisposableContainer registros = new DisposableContainer();
    private readonly object trava = new object();
    private readonly Dictionary<(IdentidadeDispositivo, IdentidadeDispositivo), RegistroAplicativo> aplicativos = new();
    private readonly Dictionary<(IdentidadeDispositivo, IdentidadeDispositivo, IdentidadeTipoControlador), RegistroControlando> controlando = new();
    private readonly Dictionary<(IdentidadeDispositivo, IdentidadeDispositivo), RegistroAplicando> aplicando = new();
    private readonly Dictionary<Guid, SessaoDeTrabalho> sessoes = new();

    public ArmazemDeRegistros(Bus bus)
    {
        this.bus = bus;
        registros.Add(bus.RegisterRequestHandler<ObterOuInicializarDispositivoAplicativoVeiculo, Result<RegistroAplicativo, AvisosDispositivoAplicativo>>(ObterOuInicializarAplicativo));
        registros.Add(bus.RegisterRequestHandler<AlterarDispositivoAplicativoVeiculo, AvisosDispositivoAplicativo>(AlterarAplicativo));
        registros.Add(bus.RegisterRequestHandler<ObterDispositivoControlandoVeiculo, Result<RegistroControlando, AvisosDispositivoControlando>>(ObterControlando));
        registros.Add(bus.RegisterRequestHandler<ObterOuInicializarDispositivoControlandoVeiculo, Result<RegistroControlando, AvisosDispositivoControlando>>(ObterOuInicializarControlando));
        registros.Add(bus.RegisterRequestHandler<AlterarDispositivoControlandoVeiculo, AvisosDispositivoControlando>(AlterarControlando));
        registros.Add(bus.RegisterRequestHandler<ObterDispositivoAplicandoVeiculo, Result<RegistroAplicando, AvisosDispositivoAplicando>>(ObterAplicando));
        registros.Add(bus.RegisterRequestHandler<AlterarDispositivoAplicandoVeiculo, AvisosDispositivoAplicando>(AlterarAplicando));
        registros.Add(bus.RegisterMessageHandler<AlterarSessaoDeTrabalho>(AlterarSessao));
        registros.Add(bus.RegisterEventHandler<ControladorIniciado>((evento, _) => GuardarSessao(evento.SessaoDeTrabalho)));
        registros.Add(bus.RegisterEventHandler<SessaoDeTrabalhoAlterada>((evento, _) => GuardarSessao(evento.SessaoDeTrabalho)));
    }

    /// <summary>A copy of the stored controlling-device record of that mode, or null when there is none.</summary>
    public RegistroControlando? ObterDispositivoControlando(IdentidadeDispositivo proprietario, IdentidadeDispositivo dispositivo,
        IdentidadeTipoControladorVeiculo tipo)
    {
        lock (trava)
        {
            return controlando.TryGetValue((proprietario, dispositivo, TipoControlador(tipo)), out var registro) ? Copiar(registro) : null;
        }
    }

    public void Dispose() => registros.Dispose();

    private Task<Result<RegistroAplicativo, AvisosDispositivoAplicativo>> ObterOuInicializarAplicativo(
        ObterOuInicializarDispositivoAplicativoVeiculo pedido, CancellationToken cancellationToken)
    {
        lock (trava)
        {
            var chave = (pedido.Proprietario, pedido.Dispositivo);
            if (!aplicativos.TryGetValue(chave, out var registro))
            {
                // A new record has the receiver defaults the GPS screen offers; no port is known yet.
                registro = new RegistroAplicativo(pedido.Dispositivo,
                    new ParametrosAplicativoVeiculo { Baudrate = 115200, TipoAntena = TipoSensorPosicao.U_Blox_EVK_8_GPS });
                aplicativos[chave] = registro;
            }

            return Task.FromResult(Result<RegistroAplicativo, AvisosDispositivoAplicativo>.FromValue(Copiar(registro)));
        }
    }

    private Task<AvisosDispositivoAplicativo> AlterarAplicativo(AlterarDispositivoAplicativoVeiculo pedido, CancellationToken cancellationToken)
    {
        lock (trava)
        {
            var chave = (pedido.Proprietario, pedido.DispositivoAplicativo.Dispositivo);
            if (!aplicativos.ContainsKey(chave))
                return Task.FromResult(AvisosDispositivoAplicativo.Dispositivo_Nao_Encontrado);

            aplicativos[chave] = Copiar(pedido.DispositivoAplicativo);
            return Task.FromResult(AvisosDispositivoAplicativo.Todos_Ok);
        }
    }

    private Task<Result<RegistroControlando, AvisosDispositivoControlando>> ObterControlando(
        ObterDispositivoControlandoVeiculo pedido, CancellationToken cancellationToken)
    {
        var registro = ObterDispositivoControlando(pedido.Proprietario, pedido.Dispositivo, pedido.Tipo);
        return Task.FromResult(registro is null
            ? Result<RegistroControlando, AvisosDispositivoControlando>.FromAvisos(AvisosDispositivoControlando.Dispositivo_Nao_Encontrado)
            : Result<RegistroControlando, AvisosDispositivoControlando>.FromValue(registro));
    }

    /// <summary>
    /// Creates the record when missing (default parameters, no position-sensor component, zero offset), and
    /// with it the device's applying record. A non-empty width list sets the sections, one per width; a
    /// change is announced with <see cref="DispositivoControlandoAlterado"/>.
    /// </summary>
    private async Task<Result<RegistroControlando, AvisosDispositivoControlando>> ObterOuInicializarControlando(
        ObterOuInicializarDispositivoControlandoVeiculo pedido, CancellationToken cancellationToken)
    {
        RegistroControlando registro;
        var alterado = false;
        lock (trava)
        {
            var tipo = TipoControlador(pedido.Tipo);
            var chave = (pedido.Proprietario, pedido.Dispositivo, tipo);
            var larguras = pedido.LarguraSecoes ?? [];
            var secoes = larguras.Select((largura, indice) => new Secao((LocalControlador)(indice + 1), largura)).ToArray();

            if (!controlando.TryGetValue(chave, out registro))
            {
                registro = new RegistroControlando(pedido.Dispositivo, tipo, secoes, new ComponenteTeoricoSensorPosicao(),
                    new PositionUtm2D(Metre.Zero, Metre.Zero), new ParametroTipoAplicacaoVeiculo());
                alterado = true;
            }
            else if (secoes.Length > 0 && !secoes.SequenceEqual(registro.Secoes))
            {
                registro = new RegistroControlando(registro.Dispositivo, registro.IdentidadeTipoControlador, secoes,
                    registro.ComponenteTeoricoSensorPosicao, registro.Deslocamento, registro.Parametros);
                alterado = true;
            }

            controlando[chave] = registro;
            registro = Copiar(registro);

            var chaveAplicando = (pedido.Proprietario, pedido.Dispositivo);
            if (!aplicando.ContainsKey(chaveAplicando))
            {
                aplicando[chaveAplicando] = new RegistroAplicando(pedido.Dispositivo, new MetasSensorVeiculo(),
                    new MetasAlarmeVeiculo(), new MetasIndicadorVeiculo(), new ParametroTipoAplicacaoVeiculo());
            }
        }

        if (alterado)
            await bus.Publish(new DispositivoControlandoAlterado(ParaDados(registro)), cancellationToken);

        return Result<RegistroControlando, AvisosDispositivoControlando>.FromValue(registro);
    }

    private async Task<AvisosDispositivoControlando> AlterarControlando(AlterarDispositivoControlandoVeiculo pedido, CancellationToken cancellationToken)
    {
        var registro = Copiar(pedido.DispositivoControlando);
        lock (trava)
        {
            var chave = (pedido.Proprietario, registro.Dispositivo, registro.IdentidadeTipoControlador);
            if (!controlando.ContainsKey(chave))
                return AvisosDispositivoControlando.Dispositivo_Nao_Encontrado;

            controlando[chave] = registro;
        }

        await bus.Publish(new DispositivoControlandoAlterado(ParaDados(registro)), cancellationToken);
        return AvisosDispositivoControlando.Todos_Ok;
    }

    private Task<Result<RegistroAplicando, AvisosDispositivoAplicando>> ObterAplicando(
        ObterDispositivoAplicandoVeiculo pedido, CancellationToken cancellationToken)
    {
        lock (trava)
        {
            return Task.FromResult(aplicando.TryGetValue((pedido.Proprietario, pedido.Dispositivo), out var registro)
                ? Result<RegistroAplicando, AvisosDispositivoAplicando>.FromValue(Copiar(registro))
                : Result<RegistroAplicando, AvisosDispositivoAplicando>.FromAvisos(AvisosDispositivoAplicando.Dispositivo_Nao_Encontrado));
        }
    }

    private async Task<AvisosDispositivoAplicando> AlterarAplicando(AlterarDispositivoAplicandoVeiculo pedido, CancellationToken cancellationToken)
    {
        var registro = Copiar(pedido.DispositivoAplicando);
        lock (trava)
        {
            var chave = (pedido.Proprietario, registro.Dispositivo);
            if (!aplicando.ContainsKey(chave))
                return AvisosDispositivoAplicando.Dispositivo_Nao_Encontrado;

            aplicando[chave] = registro;
        }

        await bus.Publish(new DispositivoAplicandoAlterado(ParaDados(registro)), cancellationToken);
        return AvisosDispositivoAplicando.Todos_Ok;
    }

    /// <summary>Keeps the latest object of each session, by id.</summary>
    private Task GuardarSessao(SessaoDeTrabalho sessao)
    {
        lock (trava)
        {
            sessoes[sessao.Id] = sessao;
        }

        return Task.CompletedTask;
    }

    /// <summary>Sets the team and each value the message gives on the session (in place, so every holder sees it), then announces it. Unknown sessions are ignored.</summary>
    private Task AlterarSessao(AlterarSessaoDeTrabalho mensagem, CancellationToken cancellationToken)
    {
        SessaoDeTrabalho? sessao;
        lock (trava)
        {
            if (!sessoes.TryGetValue(mensagem.Id, out sessao))
                return Task.CompletedTask;

            sessao.EquipeId = mensagem.EquipeId;
            if (mensagem.IdentidadeTrabalho is not null)
                sessao.IdentidadeTrabalho = mensagem.IdentidadeTrabalho;
            if (mensagem.Secoes is not null)
                sessao.Secoes = [.. mensagem.Secoes];
            if (mensagem.ColecaoValorIndicador is not null)
                sessao.ColecaoValorIndicador = [.. mensagem.ColecaoValorIndicador];
        }

        return bus.Publish(new SessaoDeTrabalhoAlterada(sessao), cancellationToken);
    }

    private static IdentidadeTipoControlador TipoControlador(IdentidadeTipoControladorVeiculo tipo) =>
        new IdentidadeTipoControlador(FabricaIdentidadeTipoAplicacao.Veiculo, (int)tipo);

    private static RegistroAplicativo Copiar(RegistroAplicativo registro) =>
        new RegistroAplicativo(registro.Dispositivo, registro.Parametros.Clone());

    private static RegistroControlando Copiar(RegistroControlando registro) =>
        new RegistroControlando(registro.Dispositivo, registro.IdentidadeTipoControlador, [.. registro.Secoes],
            new ComponenteTeoricoSensorPosicao(registro.ComponenteTeoricoSensorPosicao.IdentidadeComponente),
            registro.Deslocamento, registro.Parametros.Clone());

    private static RegistroAplicando Copiar(RegistroAplicando registro) =>
        new RegistroAplicando(registro.Dispositivo, registro.MetasSensor.Clone(), registro.MetasAlarme.Clone(),
            registro.MetasIndicador.Clone(), registro.Parametros.Clone());

    private static DadosControlando ParaDados(RegistroControlando registro) =>
        new DadosControlando(registro.Dispositivo, registro.IdentidadeTipoControlador, registro.Parametros.ListarParametros(), registro.Secoes);

    private static DadosAplicando ParaDados(RegistroAplicando registro) =>
        new DadosAplicando(registro.Dispositivo, registro.MetasSensor.ListarMetas(), registro.MetasAlarme.ListarMetas(),
            registro.MetasIndicador.ListarMetas(), registro.Parametros.ListarParametros());
}
