// Stand-in for the program's application-model base: starts, stops and drives a controller mode through the bus.
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Trabalhos.Dados;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.ComponentesTeorico;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.Controladores;
using Solribex.Maquina.Controladores.Mensagens.Controladores;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Dispositivos.Dados;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Trabalhos.Eventos;
using Solribex.Maquina.Mensagens.ModuloControlador.Controladores.Dados;
using Solribex.Presentation.View;
using EventoComandoControladorAlterado = Solribex.Maquina.Controladores.Mensagens.Controladores.ComandoControladorAlterado;
using EventoControladorAlterado = Solribex.Maquina.Controladores.Mensagens.Controladores.ControladorAlterado;
using EventoDispositivoAplicandoAlterado = Solribex.Maquina.Mensagens.ModuloControlador.DispositivosAplicando.Eventos.DispositivoAplicandoAlterado;
using EventoDispositivoControlandoAlterado = Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando.Eventos.DispositivoControlandoAlterado;

namespace Solribex.Maquina.Controladores.ModeloAplicacao;

/// <summary>
/// The application model of one controller mode. <see cref="Inicializar"/> starts the mode's
/// controller and <see cref="Finalizar{TAvisos}"/> stops it; while it runs, the controller's events
/// keep <see cref="Controlador"/> current and reach the hooks, which always run on the view's
/// synchronization context.
/// </summary>
public abstract class ModeloAplicacaoControlador : INotifyPropertyChanged, IDisposable
{
    private readonly DisposableContainer inscricoes = new();
    private readonly List<SynchronizedCommand> comandos = [];
    private Controlador? controlador;
    private IdentidadeControlador? identidade;
    private SessaoDoDispositivo? sessaoDoDispositivo;

    protected ModeloAplicacaoControlador(Bus bus, MessageDialog messageDialog, SynchronizationContext synchronizationContext)
    {
        Bus = bus;
        MessageDialog = messageDialog;
        SynchronizationContext = synchronizationContext;

        ComandoInicializar = Comando(new SynchronizedCommand(() => Inicializar()));
        ComandoFinalizar = Comando(new SynchronizedCommand(() => Finalizar()));
        ComandoAlterarCorteSecao = Comando(new SynchronizedCommand(() => AlterarCorteSecao()));
        ComandoAlterarComando = Comando(new SynchronizedCommand(() => AlterarComando()));
        ComandoAlterarStatus = Comando(new SynchronizedCommand(() => AlterarStatus()));
        // Several sections may be toggled in a row: every toggle is kept and sent in turn.
        ComandoAlterarStatusSecao = Comando(new SynchronizedCommand((object? secao) => AlterarStatusSecao(secao), SynchronizationBehavior.QueueEnqueue));
        ComandoAlterarParametros = Comando(new SynchronizedCommand(() => AlterarParametros()));
        ComandoAlterarContorno = Comando(new SynchronizedCommand(() => AlterarContorno()));
        ComandoAlterarLinha = Comando(new SynchronizedCommand(() => AlterarLinha()));
        ComandoAlterarReta = Comando(new SynchronizedCommand(() => AlterarReta()));
        ComandoPausarLinha = Comando(new SynchronizedCommand(() => PausarLinha()));
        ComandoCancelarLinha = Comando(new SynchronizedCommand(() => CancelarLinha()));

        inscricoes.Add(bus.RegisterEventHandler<EventoControladorAlterado>(AoAlterarControlador));
        inscricoes.Add(bus.RegisterEventHandler<EventoComandoControladorAlterado>(AoAlterarComando));
        inscricoes.Add(bus.RegisterEventHandler<SessaoDeTrabalhoAlterada>(AoAlterarSessaoDeTrabalho));
        inscricoes.Add(bus.RegisterEventHandler<TrabalhoAlterado>(AoAlterarTrabalho));
        inscricoes.Add(bus.RegisterEventHandler<EventoDispositivoAplicandoAlterado>(AoAlterarDispositivoAplicando));
        inscricoes.Add(bus.RegisterEventHandler<EventoDispositivoControlandoAlterado>(AoAlterarDispositivoControlando));
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    #region Propriedades

    protected Bus Bus { get; }

    protected MessageDialog MessageDialog { get; }

    protected SynchronizationContext SynchronizationContext { get; }

    /// <summary>The running controller's snapshot; null while no controller runs.</summary>
    public Controlador? Controlador
    {
        get => controlador;
        protected set
        {
            if (ReferenceEquals(controlador, value))
                return;
            controlador = value;
            OnPropertyChanged(nameof(Controlador));
        }
    }

    /// <summary>Which controller this mode runs; null before the first start, kept after a stop.</summary>
    public IdentidadeControlador? Identidade
    {
        get => identidade;
        private set
        {
            identidade = value;
            OnPropertyChanged(nameof(Identidade));
        }
    }

    /// <summary>This terminal's device session; set by the first start and kept after a stop.</summary>
    public SessaoDoDispositivo? SessaoDoDispositivo
    {
        get => sessaoDoDispositivo;
        private set
        {
            sessaoDoDispositivo = value;
            OnPropertyChanged(nameof(SessaoDoDispositivo));
        }
    }

    /// <summary>The work selected when the controller started, as it is now; null when none is.</summary>
    protected Trabalho? TrabalhoSelecionado { get; private set; }

    /// <summary>The controller's sections, in the controller's order. The collection is kept and refilled.</summary>
    public ObservableCollection<ConfiguracaoSecao> StatusDasSessoes { get; } = new();

    public abstract Maquina.Mensagens.ModuloControlador.TiposControlador.Dados.IdentidadeTipoControlador IdentidadeTipoControlador { get; }

    public ICommand ComandoInicializar { get; }
    public ICommand ComandoFinalizar { get; }
    public ICommand ComandoAlterarCorteSecao { get; }
    public ICommand ComandoAlterarComando { get; }
    public ICommand ComandoAlterarStatus { get; }
    /// <summary>Its parameter is the <see cref="ConfiguracaoSecao"/> to toggle, with <c>Status</c> already the requested state.</summary>
    public ICommand ComandoAlterarStatusSecao { get; }
    public ICommand ComandoAlterarParametros { get; }
    public ICommand ComandoAlterarContorno { get; }
    public ICommand ComandoAlterarLinha { get; }
    public ICommand ComandoAlterarReta { get; }
    public ICommand ComandoPausarLinha { get; }
    public ICommand ComandoCancelarLinha { get; }

    #endregion

    #region Acoes

    /// <summary>
    /// Starts the mode's controller. From the reply it sets the device session, the identity, the
    /// selected work and the sections, then the controller, and then raises
    /// <see cref="ControladorInicializado"/>. A warning is shown and nothing changes.
    /// </summary>
    protected virtual async Task Inicializar()
    {
        var requisicao = new IniciarControlador(SessaoDoDispositivo?.Identidade.IdentidadeDispositivo, IdentidadeTipoControlador);
        var resposta = await Bus.Send(requisicao).ConfigureAwait(false);

        if (!resposta.TryGetValue(out var iniciado, out var aviso))
        {
            await MostrarAviso(aviso).ConfigureAwait(false);
            return;
        }

        await NoContexto(() =>
        {
            SessaoDoDispositivo = iniciado.SessaoDoDispositivo;
            Identidade = iniciado.Controlador.Identidade;
            TrabalhoSelecionado = iniciado.Trabalho;
            StatusDasSessoes.Clear();
            foreach (var secao in iniciado.Secoes)
                StatusDasSessoes.Add(new SecaoDoControlador(secao.Local, secao.Distancia, secao.Nome, secao.Status));
            Controlador = iniciado.Controlador;
            ControladorInicializado();
        }).ConfigureAwait(false);
    }

    protected abstract Task Finalizar();

    protected abstract Task AlterarCorteSecao();

    protected abstract Task AlterarComando();

    protected abstract Task AlterarStatus();

    protected abstract Task AlterarStatusSecao(object arg);

    protected abstract Task AlterarParametros();

    protected abstract Task AlterarContorno();

    protected abstract Task AlterarLinha();

    protected abstract Task AlterarReta();

    protected abstract Task PausarLinha();

    protected abstract Task CancelarLinha();

    #endregion

    #region Hooks

    protected abstract void ControladorInicializado();

    protected abstract void ControladorFinalizado();

    protected abstract void ControladorAlterado();

    protected abstract void ComandoControladorAlterado<TComando>(TComando comando);

    protected abstract void SessaoDeTrabalhoAlterado();

    protected abstract void DispositivoAplicandoAlterado(Maquina.Mensagens.ModuloControlador.DispositivosAplicando.Dados.DispositivoAplicando dispositivoAplicando);

    protected abstract void DispositivoControlandoAlterado(Maquina.Mensagens.ModuloControlador.DispositivosControlando.Dados.DispositivoControlando dispositivoControlando);

    #endregion

    #region Requisicoes genericas

    /// <summary>
    /// Stops the controller. On success <see cref="Controlador"/> is null before the task ends,
    /// and then <see cref="ControladorFinalizado"/> runs. Without a controller nothing is sent.
    /// </summary>
    protected async Task Finalizar<TAvisos>() where TAvisos : struct, Enum
    {
        var atual = Controlador;
        if (atual == null)
            return;

        var aviso = await Bus.Send(new PararControlador<TAvisos>(atual.Identidade)).ConfigureAwait(false);
        if (!Ok(aviso))
        {
            await MostrarAviso(aviso).ConfigureAwait(false);
            return;
        }

        Controlador = null;
        await NoContexto(ControladorFinalizado).ConfigureAwait(false);
    }

    /// <summary>Asks for the automatic section cut to be the opposite of what the controller has now.</summary>
    protected Task AlterarCorteSecao<TAvisos>() where TAvisos : struct, Enum
        => Enviar(c => new AlterarCorteSecaoControlador<TAvisos>(c.Identidade, !(c.StatusControlador.CorteSecao ?? false)));

    /// <summary>Asks for the application to be the opposite of what the controller has now (on or off).</summary>
    protected Task AlterarStatus<TAvisos>() where TAvisos : struct, Enum
        => Enviar(c => new AlterarStatusControlador<TAvisos>(c.Identidade, !c.StatusControlador.Status));

    protected Task AlterarParametros<TAvisos>() where TAvisos : struct, Enum
        => Enviar(c => new AlterarParametrosControlador<TAvisos>(c.Identidade));

    protected Task AlterarContorno<TAvisos>() where TAvisos : struct, Enum
        => Enviar(c => new AlterarContornoControlador<TAvisos>(c.Identidade));

    protected Task AlterarLinha<TAvisos>() where TAvisos : struct, Enum
        => Enviar(c => new AlterarLinhaControlador<TAvisos>(c.Identidade));

    protected Task AlterarReta<TAvisos>() where TAvisos : struct, Enum
        => Enviar(c => new AlterarRetaControlador<TAvisos>(c.Identidade));

    protected Task PausarLinha<TAvisos>() where TAvisos : struct, Enum
        => Enviar(c => new PausarLinhaControlador<TAvisos>(c.Identidade));

    protected Task CancelarLinha<TAvisos>() where TAvisos : struct, Enum
        => Enviar(c => new CancelarLinhaControlador<TAvisos>(c.Identidade));

    /// <summary>
    /// Sends the section's requested state (<c>arg</c> is a <see cref="ConfiguracaoSecao"/> whose
    /// <c>Status</c> is already that state). When the controller refuses, the section goes back to
    /// its former state.
    /// </summary>
    protected async Task AlterarStatusSecao<TAvisos>(object arg) where TAvisos : struct, Enum
    {
        var atual = Controlador;
        if (atual == null)
            return;

        var secao = (ConfiguracaoSecao)arg;
        var indice = StatusDasSessoes.IndexOf(secao);
        var status = secao.Status;

        var aviso = await Bus.Send(new AlterarStatusSecaoControlador<TAvisos>(atual.Identidade, indice, secao.Local, status)).ConfigureAwait(false);
        if (!Ok(aviso))
        {
            await NoContexto(() => secao.Status = !status).ConfigureAwait(false);
            await MostrarAviso(aviso).ConfigureAwait(false);
        }
    }

    /// <summary>Sends the mode's command to the controller; a reply other than OK is shown.</summary>
    protected async Task AlterarComando<TComando>(TComando comando)
    {
        var atual = Controlador;
        if (atual == null)
            return;

        var aviso = await Bus.Send(new AlterarComandoControlador<TComando>(atual.Identidade, comando)).ConfigureAwait(false);
        if (Convert.ToInt64(aviso) != 0)
            await MostrarAviso(aviso).ConfigureAwait(false);
    }

    private async Task Enviar<TAvisos>(Func<Controlador, IRequest<TAvisos>> criar) where TAvisos : struct, Enum
    {
        var atual = Controlador;
        if (atual == null)
            return;

        var aviso = await Bus.Send(criar(atual)).ConfigureAwait(false);
        if (!Ok(aviso))
            await MostrarAviso(aviso).ConfigureAwait(false);
    }

    private static bool Ok<TAvisos>(TAvisos aviso) where TAvisos : struct, Enum
        => EqualityComparer<TAvisos>.Default.Equals(aviso, default);

    private Task MostrarAviso(Enum aviso)
        => NoContexto(() => MessageDialog.ShowAsync(aviso.ToString(), null, EventLevel.Error, MessageDialogResult.Ok));

    #endregion

    #region Eventos

    private Task AoAlterarControlador(EventoControladorAlterado evento, CancellationToken cancellationToken)
    {
        if (!DesteControlador(evento.Controlador.Identidade))
            return Task.CompletedTask;

        return NoContexto(() =>
        {
            // Checked again on the context: a stop may have come first.
            if (!DesteControlador(evento.Controlador.Identidade))
                return;
            Controlador = evento.Controlador;
            if (evento.Secoes != null)
                AtualizarSecoes(evento.Secoes);
            ControladorAlterado();
        });
    }

    private Task AoAlterarComando(EventoComandoControladorAlterado evento, CancellationToken cancellationToken)
    {
        if (!DesteControlador(evento.Identidade))
            return Task.CompletedTask;

        return NoContexto(() =>
        {
            if (DesteControlador(evento.Identidade))
                ComandoControladorAlterado(evento.Comando);
        });
    }

    private Task AoAlterarSessaoDeTrabalho(SessaoDeTrabalhoAlterada evento, CancellationToken cancellationToken)
    {
        if (!DaSessaoAtual(evento))
            return Task.CompletedTask;

        return NoContexto(() =>
        {
            if (!DaSessaoAtual(evento))
                return;
            // The snapshot is rebuilt around the new session, the rest kept as it was.
            var atual = Controlador!;
            var configuracao = atual.ConfiguracaoControlador;
            Controlador = new Controlador(
                atual.Identidade,
                atual.StatusControlador,
                new ConfiguracaoControlador(evento.SessaoDeTrabalho, configuracao.Configurado, configuracao.Licenca,
                    [.. configuracao.ColecaoMetaSensor],
                    [.. configuracao.ColecaoMetaAlarme],
                    [.. configuracao.ColecaoMetaIndicador],
                    [.. configuracao.ColecaoParametros],
                    configuracao.IdentidadeMicrocontrolador),
                atual.Secoes);
            SessaoDeTrabalhoAlterado();
        });
    }

    /// <summary>While the controller runs, the selected work follows its changes (a new outline, say).</summary>
    private Task AoAlterarTrabalho(TrabalhoAlterado evento, CancellationToken cancellationToken) => NoContexto(() =>
    {
        if (Controlador != null && Equals(TrabalhoSelecionado?.Identidade, evento.Trabalho.Identidade))
            TrabalhoSelecionado = evento.Trabalho;
    });

    /// <summary>Records of other devices are skipped once this terminal's device is known.</summary>
    private Task AoAlterarDispositivoAplicando(EventoDispositivoAplicandoAlterado evento, CancellationToken cancellationToken)
    {
        if (!DesteDispositivo(evento.DispositivoAplicando.Dispositivo))
            return Task.CompletedTask;

        return NoContexto(() => DispositivoAplicandoAlterado(evento.DispositivoAplicando));
    }

    /// <summary>Only this mode's record is handed on; it may come while no controller runs.</summary>
    private Task AoAlterarDispositivoControlando(EventoDispositivoControlandoAlterado evento, CancellationToken cancellationToken)
    {
        var dispositivoControlando = evento.DispositivoControlando;
        if (!DesteDispositivo(dispositivoControlando.Dispositivo) || !Equals(dispositivoControlando.IdentidadeTipoControlador, IdentidadeTipoControlador))
            return Task.CompletedTask;

        return NoContexto(() => DispositivoControlandoAlterado(dispositivoControlando));
    }

    private bool DesteDispositivo(IdentidadeDispositivo dispositivo)
        => SessaoDoDispositivo == null || Equals(SessaoDoDispositivo.Identidade.IdentidadeDispositivo, dispositivo);

    private bool DesteControlador(IdentidadeControlador identidadeEvento)
        => Controlador != null && Equals(Controlador.Identidade, identidadeEvento);

    private bool DaSessaoAtual(SessaoDeTrabalhoAlterada evento)
        => Controlador != null && Equals(Controlador.ConfiguracaoControlador.SessaoDeTrabalho.Id, evento.SessaoDeTrabalho.Id);

    private void AtualizarSecoes(IReadOnlyList<EstadoSecao> secoes)
    {
        // Same sections: only their state changes, so the objects a view holds stay valid.
        if (secoes.Count == StatusDasSessoes.Count && secoes.Select((s, i) => StatusDasSessoes[i].Local == s.Local).All(x => x))
        {
            for (var i = 0; i < secoes.Count; i++)
                StatusDasSessoes[i].Status = secoes[i].Status;
            return;
        }

        StatusDasSessoes.Clear();
        foreach (var secao in secoes)
            StatusDasSessoes.Add(new SecaoDoControlador(secao.Local, secao.Distancia, secao.Nome, secao.Status));
    }

    #endregion

    #region Contexto

    private Task NoContexto(Action acao) => NoContexto(() =>
    {
        acao();
        return Task.CompletedTask;
    });

    /// <summary>
    /// Runs on the view's synchronization context: at once when already there, posted otherwise.
    /// The task ends when the work has run.
    /// </summary>
    private Task NoContexto(Func<Task> acao)
    {
        if (SynchronizationContext == null || SynchronizationContext.Current == SynchronizationContext)
            return acao();

        var concluida = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        SynchronizationContext.Post(async _ =>
        {
            try
            {
                await acao();
                concluida.SetResult();
            }
            catch (Exception e)
            {
                concluida.SetException(e);
            }
        }, null);
        return concluida.Task;
    }

    #endregion

    protected void OnPropertyChanged(string propertyName)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

    public void Dispose()
    {
        inscricoes.Dispose();
        foreach (var comando in comandos)
            comando.Dispose();
    }

    private ICommand Comando(SynchronizedCommand comando)
    {
        comandos.Add(comando);
        return comando;
    }

    private sealed class SecaoDoControlador(LocalControlador local, float distancia, string nome, bool status)
        : ConfiguracaoSecao(local, distancia, nome, status);
}
