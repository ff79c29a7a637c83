/*
 * Base presentation model for a GPS configuration screen that offers antenna types, serial ports
 * and baud rates for selection. Subclasses supply the real work by overriding
 * InicializarDadosConfiguracaoGps and TaskAlterarSensorPreciso; ComandoSalvar runs the latter on
 * save. InicializarValores must be called to fill the port list. It reads the system port names,
 * posts the list update to the stored synchronization context and then awaits the subclass
 * initialisation.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Framework.Infraestrutura.Native;
using Solribex.Maquina.Controladores.Mensagens.DispositivosTrabalhandoPorAplicacao;
using Solribex.Maquina.Controladores.ModeloAplicacao.Veiculo.ModeloAplicacaoControlador;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SensoresPosicao.Dados;
using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;

namespace Solribex.Maquina.Controladores.ModeloAplicacao.Veiculo.Configuracao.GPS;

public abstract class ModeloApresentacaoConfiguracaoGpsOld : PresentationModelBase<Void, Void>
{
    private readonly ModeloAplicacaoControladorVeiculoGuia modeloAplicacaoControladorVeiculoGuia;
    private TipoSensorPosicao tipoAntenaSelecionado;
    private ObservableCollection<string> listaPortasSeriais;
    private string portaSerialSelecionada = null!;
    /// <summary>
    /// Starts as 0, which is not one of the ListaBaundrate values, until a subclass or the view
    /// selects one.
    /// </summary>
    private uint baundrateSelecionado;
    private ICommand comandoSalvar = null!;
    private MonitorDispositivos monitorDispositivos = null!;

    protected ModeloApresentacaoConfiguracaoGpsOld(Bus bus, MessageDialog messageDialog, SynchronizationContext synchronizationContext, MonitorDispositivos monitorDispositivos,
                                                   ModeloAplicacaoControladorVeiculoGuia modeloAplicacaoControladorVeiculoGuia, SerialPortFactory serialPortFactory)
    {
        SerialPortFactory = serialPortFactory;
        Bus = bus;
        MessageDialog = messageDialog;
        SynchronizationContext = synchronizationContext;
        MonitorDispositivos = monitorDispositivos;
        this.modeloAplicacaoControladorVeiculoGuia = modeloAplicacaoControladorVeiculoGuia;
        // Saving goes through TaskSalvar, which only awaits the TaskAlterarSensorPreciso override;
        // the base version completes without doing anything.
        ComandoSalvar = new SynchronizedCommand(TaskSalvar);
        // Seeds a selection and a one-item list so the view has values before InicializarValores
        // runs. BuscarPortaSeriais later clears that list but leaves this selection as it is.
        PortaSerialSelecionada = "cu.usbserial-1410";
        ListaPortasSeriais = [PortaSerialSelecionada];
        // Every member of TipoSensorPosicao is offered, in the order Enum.GetValues returns them.
        ListaTipoAntena = Enum.GetValues<TipoSensorPosicao>().ToList();
        ListaBaundrate = new List<uint> { 9600, 14400, 19200, 38400, 57600, 115200, 230400 };
    }

    public ModeloAplicacaoControladorVeiculoGuia ModeloAplicacaoControladorVeiculoGuia => modeloAplicacaoControladorVeiculoGuia;
    
    public IReadOnlyCollection<TipoSensorPosicao> ListaTipoAntena { get; }

    public TipoSensorPosicao TipoAntenaSelecionado
    {
        get => tipoAntenaSelecionado;
        set
        {
            if (tipoAntenaSelecionado == value) return;
            tipoAntenaSelecionado = value;
            OnPropertyChanged(nameof(TipoAntenaSelecionado));
        }
    }

    public ObservableCollection<string> ListaPortasSeriais
    {
        get => listaPortasSeriais;
        private set
        {
            if (Equals(listaPortasSeriais, value)) return;
            listaPortasSeriais = value;
            OnPropertyChanged(nameof(ListaPortasSeriais));
        }
    }

    public string PortaSerialSelecionada
    {
        get => portaSerialSelecionada;
        set
        {
            if (string.Equals(portaSerialSelecionada, value, StringComparison.Ordinal)) return;
            portaSerialSelecionada = value;
            OnPropertyChanged(nameof(PortaSerialSelecionada));
        }
    }

    public IReadOnlyCollection<uint> ListaBaundrate { get; }

    public uint BaundrateSelecionado
    {
        get => baundrateSelecionado;
        set
        {
            if (baundrateSelecionado == value) return;
            baundrateSelecionado = value;
            OnPropertyChanged(nameof(BaundrateSelecionado));
        }
    }

    public ICommand ComandoSalvar
    {
        get => comandoSalvar;
        set
        {
            if (Equals(comandoSalvar, value)) return;
            comandoSalvar = value;
            OnPropertyChanged(nameof(ComandoSalvar));
        }
    }

    public MonitorDispositivos MonitorDispositivos
    {
        get => monitorDispositivos;
        set
        {
            if (Equals(monitorDispositivos, value)) return;
            monitorDispositivos = value;
            OnPropertyChanged(nameof(MonitorDispositivos));
        }
    }

    /// <summary>
    /// Being async void, this cannot be awaited by callers. The port list is only posted to the
    /// synchronization context, so it may still hold the old names when
    /// InicializarDadosConfiguracaoGps starts.
    /// </summary>
    public async void InicializarValores()
    {
        BuscarPortaSeriais();
        await InicializarDadosConfiguracaoGps().WithSync();
    }

    protected override Task OnRunStarting(Void input) => Task.CompletedTask;

    protected override Task OnRunFinishing() => Task.CompletedTask;

    protected virtual Task InicializarDadosConfiguracaoGps() => Task.CompletedTask;

    protected virtual Task TaskAlterarSensorPreciso() => Task.CompletedTask;

    protected SerialPortFactory SerialPortFactory {get;}
    protected Bus Bus { get; }
    protected MessageDialog MessageDialog { get; }
    protected SynchronizationContext SynchronizationContext { get; }
    
    private async Task TaskSalvar()
    {
        await TaskAlterarSensorPreciso().WithSync();
    }

    private void BuscarPortaSeriais()
    {
        // Any exception from GetPortNames is swallowed, and a fixed set of five names is used
        // instead.
        List<string> nomesPortas = [];
        try
        {
            nomesPortas.AddRange(SerialPortFactory.GetPortNames());
        }
        catch
        {
            nomesPortas.AddRange(new[]
                {
                    "/dev/cu.usbserial-14410",
                    "COM1",
                    "COM2",
                    "/dev/ttyHSL0",
                    "/dev/ttyHSL1",
                }
            );
        }

        // ListaPortasSeriais raises collection-change notifications, so it is changed on the
        // synchronization context rather than the calling thread. The name list is passed as the
        // state argument and cast back inside the callback.
        SynchronizationContext.Post(x =>
        {
                ListaPortasSeriais.Clear();
                List<string> nomesPortas = (List<string>)x;
                foreach (string nome in nomesPortas)
                {
                    ListaPortasSeriais.Add(nome);
                }

                // An empty system result raises no exception, so it gets the same five fallback
                // names here; the list is never left empty after this callback.
                if (ListaPortasSeriais.Count == 0)
                {
                    ListaPortasSeriais.Add("/dev/cu.usbserial-14410");
                    ListaPortasSeriais.Add("COM1");
                    ListaPortasSeriais.Add("COM2");
                    ListaPortasSeriais.Add("/dev/ttyHSL0");
                    ListaPortasSeriais.Add("/dev/ttyHSL1");
                }
        }, nomesPortas);
    }
}
