/*
 * Holds the editable state of a GPS serial configuration screen: antenna type, serial port and
 * baud rate, and each setter raises a property-change notification only when the value differs.
 * The constructor stores the injected services, builds the save command and fills fixed option
 * lists from the position-sensor enum and a set of rates. InicializarValores first refreshes the
 * port list by posting the update to the synchronization context, then awaits an overridable
 * loading hook. The save command awaits another overridable hook, so subclasses supply loading and
 * saving while this base class owns the bindable state.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Framework.Infraestrutura.Native;
using Solribex.Maquina.Controladores.ModeloAplicacao.Veiculo.ModeloAplicacaoControlador;
using Solribex.Maquina.Controladores.Mensagens.DispositivosTrabalhandoPorAplicacao;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SensoresPosicao.Dados;
using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;
using Void = Solribex.Void;
using SendOrPostCallback = System.Threading.SendOrPostCallback;
using SynchronizationContext = System.Threading.SynchronizationContext;

namespace Solribex.Maquina.Controladores.ModeloAplicacao.Veiculo.Configuracao.GPS
{
    public abstract class ModeloApresentacaoConfiguracaoGps :
        PresentationModelBase<Void, Void>
    {
        /// <summary>
        /// Set only in the constructor and exposed read-only through the property below.
        /// </summary>
        private readonly ModeloAplicacaoControladorVeiculoGuia modeloAplicacaoControladorVeiculoGuia;
        #region Propriedades

        public ModeloAplicacaoControladorVeiculoGuia ModeloAplicacaoControladorVeiculoGuia => modeloAplicacaoControladorVeiculoGuia;
        // Lista de tipos de antena disponíveis
        public IReadOnlyCollection<TipoSensorPosicao> ListaTipoAntena { get; }
        
        // Tipo de antena selecionado
        public TipoSensorPosicao TipoAntenaSelecionado
        {
            get => tipoAntenaSelecionado;
            set
            {
                // Returning early on an equal value keeps bound views from receiving a change
                // notification when nothing changed.
                if (tipoAntenaSelecionado == value)
                    return;
                tipoAntenaSelecionado = value;
                OnPropertyChanged(nameof(TipoAntenaSelecionado));
            }
        }

        // Lista de portas seriais disponíveis
        public ObservableCollection<string> ListaPortasSeriais
        {
            get => listaPortasSeriais;
            private set
            {
                // The collection is compared by reference, so assigning a different collection
                // with the same items still notifies.
                if (Equals(listaPortasSeriais, value))
                    return;
                listaPortasSeriais = value;
                OnPropertyChanged(nameof(ListaPortasSeriais));
            }
        }
        
        // Porta serial selecionada
        public string PortaSerialSelecionada
        {
            get => portaSerialSelecionada;
            set
            {
                // Ordinal comparison is case-sensitive, so changing only the letter case counts as
                // a change and notifies.
                if (StringComparer.Ordinal.Equals(portaSerialSelecionada, value))
                    return;
                portaSerialSelecionada = value;
                OnPropertyChanged(nameof(PortaSerialSelecionada));
            }
        }

        // Lista de baundrates disponíveis
        public IReadOnlyCollection<uint> ListaBaundrate { get; }
        
        // Baundrate selecionado
        public uint BaundrateSelecionado
        {
            get => baundrateSelecionado;
            set
            {
                if (baundrateSelecionado == value)
                    return;
                baundrateSelecionado = value;
                OnPropertyChanged(nameof(BaundrateSelecionado));
            }
        }
        
        public ICommand ComandoSalvar
        {
            get => comandoSalvar;
            set
            {
                if (Equals(comandoSalvar, value))
                    return;
                comandoSalvar = value;
                OnPropertyChanged(nameof(ComandoSalvar));
            }
        }
        
        // Monitor de dispositivos
        public MonitorDispositivos MonitorDispositivos
        {
            get => monitorDispositivosAtual;
            set
            {
                if (Equals(monitorDispositivosAtual, value))
                    return;
                monitorDispositivosAtual = value;
                OnPropertyChanged(nameof(MonitorDispositivos));
            }
        }

        #endregion

        #region Construtor

        protected ModeloApresentacaoConfiguracaoGps(
            Bus bus,
            MessageDialog messageDialog,
            SynchronizationContext synchronizationContext,
            MonitorDispositivos monitorDispositivos,
            ModeloAplicacaoControladorVeiculoGuia modeloAplicacaoControladorVeiculoGuia,
            SerialPortFactory serialPortFactory)
        {
            SerialPortFactory = serialPortFactory;
            Bus = bus;
            MessageDialog = messageDialog;
            SynchronizationContext = synchronizationContext;
            MonitorDispositivos = monitorDispositivos;
            this.modeloAplicacaoControladorVeiculoGuia = modeloAplicacaoControladorVeiculoGuia;
            // Executing this command runs TaskSalvar, which awaits the TaskAlterarSensorPreciso
            // hook.
            ComandoSalvar = new SynchronizedCommand(TaskSalvar, SynchronizationBehavior.Ignore, true);

            // Inicializa valores padrão
            PortaSerialSelecionada = "cu.usbserial-1410";
            ListaPortasSeriais = new ObservableCollection<string> { PortaSerialSelecionada };

            // Offers every member of TipoSensorPosicao, ordered by underlying value as
            // Enum.GetValues returns them.
            ListaTipoAntena = System.Enum
                .GetValues(typeof(TipoSensorPosicao))
                .Cast<TipoSensorPosicao>()
                .ToList();

            // Lista fixa de baundrates: the standard serial rates from 9600 to 230400.
            // BaundrateSelecionado is not initialized from this list and stays 0 until set.
            ListaBaundrate = new List<uint> { 9600, 14400, 19200, 38400, 57600, 115200, 230400 };
        }
        #endregion

        #region Métodos de inicialização

        /// <summary>
        /// Callers cannot await this method; the port list change is only posted, so it may be
        /// applied after the loading hook has started.
        /// </summary>
        public async void InicializarValores()
        {
            BuscarPortaSeriais();
            await InicializarDadosConfiguracaoGps().WithSync();
        }

        /// <summary>
        /// The run lifecycle hooks do no work here; values are loaded through InicializarValores.
        /// </summary>
        protected override Task OnRunStarting(Void input)
        {
            return Task.CompletedTask;
        }

        protected override Task OnRunFinishing()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Awaited by InicializarValores after the port refresh has been posted; the base version
        /// completes immediately.
        /// </summary>
        protected virtual Task InicializarDadosConfiguracaoGps()
        {
            return Task.CompletedTask;
        }

        #endregion

        #region Comandos

        /// <summary>
        /// With the base hook this completes at once and saves nothing.
        /// </summary>
        private async Task TaskSalvar()
        {
            await TaskAlterarSensorPreciso().WithSync();
        }

        /// <summary>
        /// Extension point awaited by the save command; the base version does nothing.
        /// </summary>
        protected virtual Task TaskAlterarSensorPreciso()
        {
            return Task.CompletedTask;
        }

        #endregion


        private void BuscarPortaSeriais()
        {
            List<string> portNames = new List<string>();
            // Any exception from port enumeration is swallowed and replaced by a fixed list of
            // names, so a failure still leaves choices.
            try
            {
                portNames.AddRange(SerialPortFactory.GetPortNames());
            }
            catch
            {
                portNames.AddRange(new List<string>()
                {
                    "/dev/cu.usbserial-14410",
                    "COM1", "COM2", "/dev/ttyHSL0", "/dev/ttyHSL1"
                });
           
            }
            // The collection is changed inside the posted callback so that bound views see the
            // change on the context's thread; the names travel as the state argument.
            SynchronizationContext.Post(x =>
                {
                    // Clearing drops the initial default entry, but PortaSerialSelecionada is left
                    // unchanged, so it may no longer be one of the listed names.
                    ListaPortasSeriais.Clear();
                    // The cast holds because the state passed below is always the List<string>
                    // built above.
                    List<string> portas = (List<string>)x;

                    foreach (string item in portas)
                    {
                        ListaPortasSeriais.Add(item);
                    }
                    // Enumeration can succeed and return no ports; for example, zero names found
                    // still yields these five entries.
                    if (ListaPortasSeriais.Count == 0)
                    {
                        ListaPortasSeriais.Add("/dev/cu.usbserial-14410");
                        ListaPortasSeriais.Add("COM1");
                        ListaPortasSeriais.Add("COM2");
                        ListaPortasSeriais.Add("/dev/ttyHSL0");
                        ListaPortasSeriais.Add("/dev/ttyHSL1");
                    }
                    
                }, portNames
            );
        }

        /// <summary>
        /// Used in this class only by BuscarPortaSeriais.
        /// </summary>
        protected Solribex.Framework.Infraestrutura.Native.SerialPortFactory SerialPortFactory { get; }

        protected Solribex.Framework.Aplicacao.Messaging.Bus Bus { get; }

        protected Solribex.Presentation.View.MessageDialog MessageDialog { get; }

        /// <summary>
        /// Target of the Post call that applies port list updates.
        /// </summary>
        protected SynchronizationContext SynchronizationContext { get; }
        
        /// <summary>
        /// These fields back the notifying properties above; tipoAntenaSelecionado starts at the
        /// enum's default value.
        /// </summary>
        private TipoSensorPosicao tipoAntenaSelecionado;
        private ObservableCollection<string> listaPortasSeriais;
        private string portaSerialSelecionada;
        private uint baundrateSelecionado;
        private ICommand comandoSalvar;
        private MonitorDispositivos monitorDispositivosAtual;
    }
}
