/*
 * An abstract vehicle view model over a base controller model. It keeps two sets of sensor, alarm
 * and indicator targets and application parameters: one read from the controller or its devices,
 * and one editable clone. Base-class hooks refresh both sets from `Controlador` and raise
 * property-change notifications for a view. Two synchronized commands write the editable set back
 * through repositories over `Bus`. A bus handler registered at construction saves new row spacing
 * when a reported section width differs from the work session's. The class also toggles navigation
 * and perspective flags so the view re-centres on the vehicle, and sets the language-resource
 * culture from the application device.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloVeiculo.TiposControlador;
using Solribex.Maquina.Controladores.Mensagens.Veiculo;
using Solribex.Maquina.Mensagens.ModuloCapacidade.DispositivosAplicativo;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosAplicando;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosAplicando.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando.Eventos;
using Solribex.Maquina.Mensagens.ModuloControlador.TiposAplicacao.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDeTrabalho.Dados;
using Solribex.Presentation.View;
using Solribex.Maquina.Controladores.ModeloAplicacao;
using Solribex.Infraestrutura.Dependency;
using Solribex.Threading;

using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloSimulado;
using Solribex.Mathematics.Model.Geographic;

using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.DispositivosAplicando;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.DispositivosControlando;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloVeiculo.Alarmes;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloVeiculo.DispositivosAplicando;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloVeiculo.DispositivosControlando;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloVeiculo.Indicadores;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloVeiculo.Sensores;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloVeiculo.TiposAplicacao;

using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloVeiculo.DispositivoAplicativos;

using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloVeiculo.Aplicativos;

using Solribex.Maquina.Controladores.ModeloAplicacao.Veiculo.Assets;

using System.Globalization;

using Solribex.Mathematics.Model.Dimensions.Length;

using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.DispositivosAplicativo;

namespace Solribex.Maquina.Controladores.ModeloAplicacao.Veiculo.ModeloAplicacaoControlador;

/// <summary>
/// Subclasses supply only `ComandoVeiculo`; everything else here is shared vehicle behaviour
/// layered on the base controller model's hooks.
/// </summary>
public abstract class ModeloAplicacaoControladorVeiculo 
    : Maquina.Controladores.ModeloAplicacao.ModeloAplicacaoControlador
{
    /// <summary>
    /// Raised last in `ControladorAlterado`, after `Sensores`, `Indicadores` and `Parametros` are
    /// refreshed, so subscribers read the new values.
    /// </summary>
    public event ControladorAlteradoEvent ControladorAlteradoCalled;

    #region Campos
    
    private ObservableCollection<string> _linhasAbGuardadas = new ObservableCollection<string>();

    private MetasIndicadorVeiculo _metasIndicador;
    private MetasSensorVeiculo _metasSensor;
    private MetasAlarmeVeiculo _metasAlarme;
    private IndicadoresVeiculo _indicadores;
    private SensoresVeiculo _sensores;
    /// <summary>
    /// `_parametro` mirrors the controller configuration, and `_parametrosEditaveis` is the copy
    /// that the save commands send.
    /// </summary>
    private ParametroTipoAplicacaoVeiculo _parametro;
    private ParametroTipoAplicacaoVeiculo _parametrosEditaveis;

    /// <summary>
    /// Editable clones sent by `ComandoAlteraMetasVeiculo`; edits to them do not change the
    /// displayed targets until a device update replaces those.
    /// </summary>
    private MetasIndicadorVeiculo _metasIndicadorEditavel;
    private MetasSensorVeiculo _metasSensorEditavel;
    private MetasAlarmeVeiculo _metasAlarmeEditavel;


    private bool _perspectiveMode;
    private bool _navigationMode;
    /// <summary>
    /// Holds the bus handler registration, so `Dispose` can release the subscription.
    /// </summary>
    private readonly DisposableContainer disposable;
    
    #endregion

    #region Construtor

    protected ModeloAplicacaoControladorVeiculo(Bus bus, MessageDialog messageDialog, SynchronizationContext synchronizationContext)
        : base(bus, messageDialog, synchronizationContext)
    {
        // Both commands wrap the private save methods. `Dispose` casts them back to
        // `SynchronizedCommand`, so they must stay of that type.
        ComandoAlteraParametro = new SynchronizedCommand(ComandoAlterarParametroVeiculo, SynchronizationBehavior.Ignore, true);
        ComandoAlteraMetas = new SynchronizedCommand(ComandoAlteraMetasVeiculo, SynchronizationBehavior.Ignore, true);

        // Every model starts as an empty instance, so bindings and
        // `FuncaoDispositivoControlandoAlterado`, which reads `Parametros.DistanciaEntreLinhas`,
        // have non-null objects before the controller is initialized.
        MetasIndicador = new MetasIndicadorVeiculo();
        MetasSensor = new MetasSensorVeiculo();
        MetasAlarme = new MetasAlarmeVeiculo();
        Indicadores = new IndicadoresVeiculo();
        Sensores = new SensoresVeiculo();
        Parametros = new ParametroTipoAplicacaoVeiculo();
        MetasIndicadorEditavel = new MetasIndicadorVeiculo();
        MetasSensorEditavel = new MetasSensorVeiculo();
        MetasAlarmeEditavel = new MetasAlarmeVeiculo();
        ParametrosEditavel = new ParametroTipoAplicacaoVeiculo();

        var disposableContainer = new DisposableContainer();
        // The handler is registered before the controller exists.
        // `FuncaoDispositivoControlandoAlterado` therefore guards against a null `Controlador`.
        disposableContainer.Add(bus.RegisterEventHandler<DispositivoControlandoAlterado>(
            new TransientEventMessageHandler<DispositivoControlandoAlterado>(FuncaoDispositivoControlandoAlterado)));
        disposable = disposableContainer;
    }

    #endregion

    #region Propriedades
    public MetasIndicadorVeiculo MetasIndicador
    {
        get => _metasIndicador;
        private set
        {
            // Setting an equal value returns early, so no change notification is raised and bound
            // views are not refreshed needlessly.
            if (Equals(_metasIndicador, value))
                return;
            _metasIndicador = value;
            OnPropertyChanged(nameof(MetasIndicador));
        }
    }

    public MetasSensorVeiculo MetasSensor
    {
        get => _metasSensor;
        private set
        {
            if (Equals(_metasSensor, value))
                return;
            _metasSensor = value;
            OnPropertyChanged(nameof(MetasSensor));
        }
    }

    public MetasAlarmeVeiculo MetasAlarme
    {
        get => _metasAlarme;
        private set
        {
            if (Equals(_metasAlarme, value))
                return;
            _metasAlarme = value;
            OnPropertyChanged(nameof(MetasAlarme));
        }
    }

    /// <summary>
    /// Unlike the other target models, this setter is public, so outside code can replace the
    /// indicators between controller updates.
    /// </summary>
    public IndicadoresVeiculo Indicadores
    {
        get => _indicadores;
        set
        {
            if (Equals(_indicadores, value))
                return;
            _indicadores = value;
            OnPropertyChanged(nameof(Indicadores));
        }
    }

    public SensoresVeiculo Sensores
    {
        get => _sensores;
        protected set
        {
            if (Equals(_sensores, value))
                return;
            _sensores = value;
            OnPropertyChanged(nameof(Sensores));
        }
    }

    public ParametroTipoAplicacaoVeiculo Parametros
    {
        get => _parametro;
        private set
        {
            if (Equals(_parametro, value))
                return;
            _parametro = value;
            OnPropertyChanged(nameof(Parametros));
        }
    }

    /// <summary>
    /// The setter is public. `FuncaoDispositivoControlandoAlterado` also mutates this object in
    /// place, which raises no notification for `ParametrosEditavel` itself.
    /// </summary>
    public ParametroTipoAplicacaoVeiculo ParametrosEditavel
    {
        get => _parametrosEditaveis;
        set
        {
            if (Equals(_parametrosEditaveis, value))
                return;
            _parametrosEditaveis = value;
            OnPropertyChanged(nameof(ParametrosEditavel));
        }
    }

    public MetasIndicadorVeiculo MetasIndicadorEditavel
    {
        get => _metasIndicadorEditavel;
        private set
        {
            if (Equals(_metasIndicadorEditavel, value))
                return;
            _metasIndicadorEditavel = value;
            OnPropertyChanged(nameof(MetasIndicadorEditavel));
        }
    }

    public MetasSensorVeiculo MetasSensorEditavel
    {
        get => _metasSensorEditavel;
        private set
        {
            if (Equals(_metasSensorEditavel, value))
                return;
            _metasSensorEditavel = value;
            OnPropertyChanged(nameof(MetasSensorEditavel));
        }
    }

    public MetasAlarmeVeiculo MetasAlarmeEditavel
    {
        get => _metasAlarmeEditavel;
        private set
        {
            if (Equals(_metasAlarmeEditavel, value))
                return;
            _metasAlarmeEditavel = value;
            OnPropertyChanged(nameof(MetasAlarmeEditavel));
        }
    }

    public ObservableCollection<string> LinhasAbGuardadas
    {
        get { return _linhasAbGuardadas; }
        private set
        {
            if (Equals(_linhasAbGuardadas, value))
                return;
            _linhasAbGuardadas = value;
            OnPropertyChanged(nameof(LinhasAbGuardadas));
        }
    }

    public ICommand ComandoAlteraParametro { get; }
    public ICommand ComandoAlteraMetas { get; }

    /// <summary>
    /// Only `SetPerspectiveMode` and `CenterVehicleOnScreen` change this flag.
    /// </summary>
    public bool PerspectiveMode
    {
        get => _perspectiveMode;
        private set
        {
            if (_perspectiveMode == value)
                return;

            _perspectiveMode = value;
            OnPropertyChanged(nameof(PerspectiveMode));
        }
    }

    public bool NavigationMode
    {
        get => _navigationMode;
        set
        {
            if (_navigationMode == value)
                return;

            _navigationMode = value;
            OnPropertyChanged(nameof(NavigationMode));
        }
    }

    public abstract ComandoVeiculo ComandoVeiculo { get; }

    /// <summary>
    /// Always the vehicle identity from the factory, whatever the subclass.
    /// </summary>
    protected Maquina.Mensagens.ModuloControlador.TiposAplicacao.Dados.IdentidadeTipoAplicacao IdentidadeTipoAplicacao
    {
        get { return Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.TiposAplicacao.FabricaIdentidadeTipoAplicacao.Veiculo; }
    }

    #endregion

    #region MaquinaDeEstado

    /// <summary>
    /// Turning perspective on forces navigation on first. Turning it off leaves `NavigationMode` as
    /// it was.
    /// </summary>
    public void SetPerspectiveMode(bool perspectiveMode)
    {
        if (perspectiveMode)
        {
            NavigationMode = true;
            PerspectiveMode = true;
        }
        else
        {
            PerspectiveMode = false;
        }
    }

    public Task InicializarControlador()
    {
        return Inicializar();
    }

    public Task FinalizarControlador()
    {
        return Finalizar();
    }

    /// <summary>
    /// Wrapper for callers that cannot await: the caller receives no `Task`, so it cannot observe
    /// when or whether the save finished.
    /// </summary>
    public async void AlterarParametrosVeiculo()
    {
        await ComandoAlterarParametroVeiculo().WithSync();
    }

    /// <summary>
    /// Commands and the bus subscription are released before the base class is disposed.
    /// </summary>
    public void Dispose()
    {
        ((SynchronizedCommand)ComandoAlteraParametro).Dispose();
        ((SynchronizedCommand)ComandoAlteraMetas).Dispose();
        disposable?.Dispose();
        base.Dispose();
    }

    public async void CenterVehicleOnScreen()
    {
        // Operando as propriedades na mesma Thread em que se encontra a View, evitando erro de acesso cruzado.
        await ContextSwitcher.SwitchTo(SynchronizationContext);

        // Each flag is dropped and restored so the view sees a change edge and re-centres.
        // Restoring navigation before perspective matches the order in `SetPerspectiveMode`.
        if (PerspectiveMode)
        {
            // Alterando o estado da propriedade Navegar.
            PerspectiveMode = false;
            // From the perspective state, both flags go false and then back to true, giving four
            // notifications. The method always ends with `NavigationMode` true.
            NavigationMode = false;

            // Restitui o estado para o valor antigo.
            NavigationMode = true;
            PerspectiveMode = true;
        }
        else
        {
            // Alterando o estado da propriedade Navegar, para centralizar na imagem do veículo.
            NavigationMode = false;

            // Colocando novamente o estado da propriedade Navegar para o valor antigo.
            NavigationMode = true;
        }
    }
    #endregion

    #region Proprietario Mensagem

    /// <summary>
    /// Targets come from the configuration, indicators from the work session, sensors from the
    /// status and parameters from the configuration. The editable clones are taken only after all
    /// of these are set, so they start equal to the current values.
    /// </summary>
    protected override void ControladorInicializado()
    {
        MetasIndicador =
            MetasIndicadorVeiculo.Criar(Controlador.ConfiguracaoControlador.ColecaoMetaIndicador);

        MetasSensor = MetasSensorVeiculo.Criar(Controlador.ConfiguracaoControlador.ColecaoMetaSensor);

        MetasAlarme = MetasAlarmeVeiculo.Criar(Controlador.ConfiguracaoControlador.ColecaoMetaAlarme);

        Indicadores =
            IndicadoresVeiculo.Criar(Controlador.ConfiguracaoControlador.SessaoDeTrabalho.ColecaoValorIndicador);

        Sensores = Controlador.StatusControlador.ObterSensor<SensoresVeiculo>();

        Parametros = Controlador.ConfiguracaoControlador.ObterParametro<ParametroTipoAplicacaoVeiculo>();

        // Por enquanto as metas são alteradas por aqui.
        MetasIndicadorEditavel = MetasIndicador.Clone();
        MetasSensorEditavel = MetasSensor.Clone();
        MetasAlarmeEditavel = MetasAlarme.Clone();
        ParametrosEditavel = Parametros.Clone();
        // Runs without being awaited; the culture changes whenever the repository call completes.
        SetIdioma();
    }

    public delegate void ControladorAlteradoEvent();
    /// <summary>
    /// Targets and editable copies are left untouched here, so pending target edits survive a
    /// controller change.
    /// </summary>
    protected override void ControladorAlterado()
    {
        Sensores = Controlador.StatusControlador.ObterSensor<SensoresVeiculo>();

        Indicadores =
            IndicadoresVeiculo.Criar(Controlador.ConfiguracaoControlador.SessaoDeTrabalho.ColecaoValorIndicador);

        Parametros = Controlador.ConfiguracaoControlador.ObterParametro<ParametroTipoAplicacaoVeiculo>();

        ControladorAlteradoCalled?.Invoke();
    }

    protected override void SessaoDeTrabalhoAlterado()
    {
        Indicadores =
            IndicadoresVeiculo.Criar(Controlador.ConfiguracaoControlador.SessaoDeTrabalho.ColecaoValorIndicador);

    }

    /// <summary>
    /// Only the displayed targets are replaced. The editable clones keep any unsaved edits and are
    /// not synced to the device's new targets.
    /// </summary>
    protected override void DispositivoAplicandoAlterado(Maquina.Mensagens.ModuloControlador.DispositivosAplicando.Dados.DispositivoAplicando dispositivoAplicando)
    {
        MetasIndicador = MetasIndicadorVeiculo.Criar(dispositivoAplicando.ColecaoMetaIndicador);

        MetasSensor = MetasSensorVeiculo.Criar(dispositivoAplicando.ColecaoMetaSensor);

        MetasAlarme = MetasAlarmeVeiculo.Criar(dispositivoAplicando.ColecaoMetaAlarme);
    }

    protected override void DispositivoControlandoAlterado(Maquina.Mensagens.ModuloControlador.DispositivosControlando.Dados.DispositivoControlando dispositivoControlando)
    {

        // The device event can arrive before the controller is set, so nothing is compared or
        // rebuilt then.
        if (Controlador == null)
            return;

        // The previous parameters are read from the configuration before `Parametros` is
        // overwritten, because the comparison below needs them.
        var parametrosAnterior = Controlador.ConfiguracaoControlador.ObterParametro<ParametroTipoAplicacaoVeiculo>();

        Parametros = ParametroTipoAplicacaoVeiculo.Criar(dispositivoControlando.ColecaoParametros);
        // Resetting the editable copy discards unsaved parameter edits whenever the controlling
        // device changes.
        ParametrosEditavel = Parametros.Clone();

        // The controller is rebuilt only when the parameters really changed. Then the
        // configuration carries the new parameter list, and everything else is copied from a clone
        // with its target collections spread into new lists.
        if (!parametrosAnterior.Equals(Parametros))
        {
            var controladorClone = Controlador.Clone();


            Controlador = new Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.Controladores.Controlador(
                controladorClone.Identidade,
                controladorClone.StatusControlador,
                new Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.Controladores.ConfiguracaoControlador(controladorClone.ConfiguracaoControlador.SessaoDeTrabalho, controladorClone.ConfiguracaoControlador.Configurado,
                    controladorClone.ConfiguracaoControlador.Licenca, 
                    [.. controladorClone.ConfiguracaoControlador.ColecaoMetaSensor], 
                    [.. controladorClone.ConfiguracaoControlador.ColecaoMetaAlarme], 
                    [.. controladorClone.ConfiguracaoControlador.ColecaoMetaIndicador],
                    Parametros.ListarParametros(),
                    controladorClone.ConfiguracaoControlador.IdentidadeMicrocontrolador),
                controladorClone.Secoes);
        }
    }

    protected async void SetIdioma()
    {
        // The device identity is passed as both identity arguments. `ObterOuInicializar` fetches
        // the application device, or initializes it if absent.
        var result = await RepositorioDispositivoAplicativoVeiculo.ObterOuInicializar(Bus, SessaoDoDispositivo.Identidade.IdentidadeDispositivo,
            SessaoDoDispositivo.Identidade.IdentidadeDispositivo, new CancellationToken()).WithSync();

        // On failure the warning is shown and the current culture stays as it was.
        if (!result.TryGetValue(out DispositivoAplicativo<ParametrosAplicativoVeiculo> dispApp, out AvisosDispositivoAplicativo avisoDispApp))
        {
            await MessageDialog.ShowAsync(avisoDispApp.ToString(), "Clara Cola algo aqui", EventLevel.Error, MessageDialogResult.Ok).WithSync();
            return;
        }

        CultureInfo info = ObterCultureInfo(dispApp);

        // Setting the resource culture switches the language of vehicle texts looked up
        // afterwards.
        LanguageResourcesVeiculo.Culture = info;
    }

    private Task FuncaoDispositivoControlandoAlterado(DispositivoControlandoAlterado notification,
        CancellationToken cancellationtoken)
    {
        // With no controller, or no row spacing configured yet, the event is ignored.
        if (Controlador == null || Parametros.DistanciaEntreLinhas == null)
        {
            return Task.CompletedTask;
        }

        // Example: session sections 3 × 2.0 m give 6.0, and reported sections 2 × 2.5 m give 5.0.
        // The difference of 1.0 exceeds 0.1, so row spacing becomes 5.0 m and is saved.
        var larguraTotalImplemento = Controlador.ConfiguracaoControlador.SessaoDeTrabalho.Secoes.Sum(x => x.Largura.Value);
        var larguraReal = notification.DispositivoControlando.Secoes.Sum(x => x.Largura.Value);

        // Differences of 0.1 or less are ignored. The second test skips the save when the editable
        // spacing already equals the reported width, so repeated events do not save again.
        if (Math.Abs(larguraTotalImplemento - larguraReal) > 0.1 && ParametrosEditavel.DistanciaEntreLinhas != new Metre(larguraReal))
        {
            ParametrosEditavel.DistanciaEntreLinhas = new Metre(larguraReal);
            // The handler finishes with the save, so a failure reaches the publisher.
            return ComandoAlterarParametroVeiculo();
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Does nothing while `Controlador` is null. Otherwise the controlling device is fetched,
    /// updated and saved.
    /// </summary>
    private async Task ComandoAlterarParametroVeiculo()
    {
        if(Controlador != null)
        {
            // The controller type identity is converted to the vehicle enum by its number, so the
            // two must share numeric values.
            var resultadoObterDispositivoControlando = await RepositorioDispositivoControlandoVeiculo.Obter(Bus, SessaoDoDispositivo.Identidade.IdentidadeDispositivo, SessaoDoDispositivo.Identidade.IdentidadeDispositivo, (IdentidadeTipoControladorVeiculo)Controlador.Identidade.IdentidadeTipoControlador.Valor, new CancellationToken()).WithSync();

            //Obtendo os elementos para a alteração
            if (resultadoObterDispositivoControlando.TryGetValue(out DispositivoControlando<ParametroTipoAplicacaoVeiculo> dispositivoControlando, out AvisosDispositivoControlando aviso))
            {
                // The whole editable parameter object replaces the device's parameters, including
                // any unsaved user edits.
                dispositivoControlando.Parametros = ParametrosEditavel;
                // The theoretical position sensor component is set to the precise serial sensor on
                // every save.
                dispositivoControlando.ComponenteTeoricoSensorPosicao.IdentidadeComponente = FabricaIdentidadeComponente.SensorPosicaoPrecisoSerial;

                // Offset is written only when both coordinates exist; otherwise the device keeps
                // its existing `Deslocamento`.
                if (ParametrosEditavel is {DeslocamentoDeImplementoX: not null, DeslocamentoDeImplementoY: not null})
                {
                    dispositivoControlando.Deslocamento = new PositionUtm2D(ParametrosEditavel.DeslocamentoDeImplementoX.Value, ParametrosEditavel.DeslocamentoDeImplementoY.Value);
                }

                await RepositorioDispositivoControlandoVeiculo.Alterar(Bus, SessaoDoDispositivo.Identidade.IdentidadeDispositivo, dispositivoControlando, new CancellationToken()).WithSync();
            }
            else
            {
                // A failed fetch shows the warning, and no save is attempted.
                await MessageDialog.ShowAsync(aviso.ToString(), LanguageResourcesVeiculo.ErroObterDispositivoControlando, EventLevel.Error, MessageDialogResult.Ok).WithSync();
            }
        }
    }

    /// <summary>
    /// Unlike the parameter command, this one does not check `Controlador`; it relies only on the
    /// device session.
    /// </summary>
    private async Task ComandoAlteraMetasVeiculo()
    {
        var resultadoObterDispositivoAplicando = await RepositorioDispositivoAplicandoVeiculo.Obter(Bus, SessaoDoDispositivo.Identidade.IdentidadeDispositivo,
            SessaoDoDispositivo.Identidade.IdentidadeDispositivo, new CancellationToken()).WithSync();

        // All four editable models are sent together, so parameters are saved here as well as by
        // the parameter command.
        if(resultadoObterDispositivoAplicando.TryGetValue(out DispositivoAplicando<MetasSensorVeiculo, MetasAlarmeVeiculo, MetasIndicadorVeiculo, ParametroTipoAplicacaoVeiculo> dispositivoAplicando, out AvisosDispositivoAplicando aviso))
        {
            // The editable metas and parameters are copied onto the applying device.
            dispositivoAplicando.MetasSensor = MetasSensorEditavel;
            dispositivoAplicando.MetasAlarme = MetasAlarmeEditavel;
            dispositivoAplicando.MetasIndicador = MetasIndicadorEditavel;
            dispositivoAplicando.Parametros = ParametrosEditavel;

            var alterarDispositivoAplicando = await RepositorioDispositivoAplicandoVeiculo.Alterar(Bus, SessaoDoDispositivo.Identidade.IdentidadeDispositivo, dispositivoAplicando, new CancellationToken()).WithSync();

            // The result of the save is shown, at error level, only when it failed.
            if (alterarDispositivoAplicando != AvisosDispositivoAplicando.Todos_Ok)
                await MessageDialog.ShowAsync(alterarDispositivoAplicando.ToString(), null, EventLevel.Error, MessageDialogResult.Ok).WithSync();
        }
        else
        {
            await MessageDialog.ShowAsync(aviso.ToString(),
                LanguageResourcesVeiculo.ErroObterDispositivoAplicando, EventLevel.Error, MessageDialogResult.Ok).WithSync();
        }
    }

    /// <summary>
    /// Maps the application language to a culture. A null device, or any language not listed, falls
    /// back to `pt-BR`.
    /// </summary>
    private CultureInfo ObterCultureInfo(DispositivoAplicativo<ParametrosAplicativoVeiculo> dispApp)
    {
        if (dispApp != null)
        {
            switch (dispApp.Parametros.Idioma)
            {
                case EnumIdioma.PortuguêsSudestePadrao:
                // Both Portuguese variants, including the accessibility package, share `pt-BR`.
                case EnumIdioma.PortuguêsSudestePadrao_Pacote_Acessibilidade:
                    {
                        return new CultureInfo("pt-BR");
                    }
                case EnumIdioma.InglêsAmericanoPadrão:
                    {
                        return new CultureInfo("en-US");
                    }
                case EnumIdioma.EspanholOestePadrão:
                    {
                        return new CultureInfo("es-AR");
                    }
            }
        }

        return new CultureInfo("pt-BR");
    }

    #endregion
}
