/*
 * Drives a screen that sets the GPS implement offset: the operator picks centre, up or down, types
 * a value on a numeric keypad, and saves. The selection commands set the check and image flags
 * and, through SelectLabel, copy the chosen label text into TextoKeyboard. Saving parses that
 * text, updates the selected working session over the bus when one exists, writes the offset with
 * the three direction flags to the guidance controller, and then stops and restarts the
 * controller. SetMonitorDispositivos must be called before saving for the session update and the
 * restart to happen; without it only the parameter is written.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows.Input;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Controladores.Mensagens.DispositivosTrabalhandoPorAplicacao;
using Solribex.Maquina.Controladores.ModeloAplicacao.Veiculo.Assets;
using Solribex.Maquina.Controladores.ModeloAplicacao.Veiculo.ModeloAplicacaoControlador;
using Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDeTrabalho;
using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;
using Solribex;
using Void = Solribex.Void;

namespace Solribex.Maquina.Controladores.ModeloAplicacao.Veiculo.Configuracao.GPS
{
    /// <summary>
    /// Dependencies come through the constructor, except the device monitor, which stays null until
    /// SetMonitorDispositivos is called.
    /// </summary>
    [UsedImplicitly]
    public class ModeloApresentacaoConfiguracaoDeslocamentoImplementoGpsOld : PresentationModelBase<Void, Void>
    {
        /// <summary>
        /// The bus carries the working-session change, and messageDialog shows the error when the
        /// restart times out.
        /// </summary>
        private readonly Bus bus;
        private readonly MessageDialog messageDialog;
        private readonly ModeloAplicacaoControladorVeiculoGuia modeloAplicacaoControladorVeiculoGuia;
        /// <summary>
        /// The only dependency that can change. Every use checks it for null, and while it is null
        /// the save skips both the session message and the restart.
        /// </summary>
        private MonitorDispositivos monitorDispositivos;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _checkButtonCentro;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _tecladoNum;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _checkButtonUp;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _checkButtonDown;
        /// <summary>
        /// Set by SelectLabel to the label feeding the keypad; nothing in the save reads it.
        /// </summary>
        private LabelSelectedConfigImplementoGps labelSelectedConfigImplementoGps = LabelSelectedConfigImplementoGps.Nenhum;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _imagemCentro;
        /// <summary>
        /// ImagemFrente is set with up and ImagemTras with down, and centre clears both, so the
        /// view shows a front or rear picture in addition to the up or down one.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _imagemFrente;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _imagemTras;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _imagemUp;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _imagemDown;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _isSaveButtonEnabled;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ICommand _comandoTrocaCentro;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ICommand _comandoTrocaUp;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ICommand _comandoTrocaDown;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ICommand _comandoSalvar;
        /// <summary>
        /// Label texts start at "0". SelectLabel copies TextoLabelCima for up and TexoLabelBaixo
        /// for down into the keypad text.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _textoLabelCima = "0";
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _texoLabelBaixo = "0";

        public ModeloApresentacaoConfiguracaoDeslocamentoImplementoGpsOld(Bus bus, MessageDialog messageDialog, ModeloAplicacaoControladorVeiculoGuia modeloAplicacaoControladorVeiculoGuia)
        {
            this.bus = bus;
            this.messageDialog = messageDialog;
            this.modeloAplicacaoControladorVeiculoGuia = modeloAplicacaoControladorVeiculoGuia;
            ComandoTrocaCentro = new SynchronizedCommand(TrocaImagemCentro);
            ComandoTrocaUp = new SynchronizedCommand(TrocarImagemUp);
            ComandoTrocaDown = new SynchronizedCommand(TrocarImagemDown);
            ComandoSalvar = new SynchronizedCommand(TaskSalvar);
        }

        #region Public Properties

        /// <summary>
        /// CheckButtonCentro, CheckButtonUp and CheckButtonDown are kept mutually exclusive by the
        /// selection commands. All three are passed to the controller on save instead of being
        /// turned into a sign here.
        /// </summary>
        public bool CheckButtonCentro
        {
            get => _checkButtonCentro;
            set
            {
                if (_checkButtonCentro == value)
                    return;
                _checkButtonCentro = value;
                OnPropertyChanged();
            }
        }

        public bool TecladoNum
        {
            get => _tecladoNum;
            set
            {
                if (_tecladoNum == value)
                    return;
                _tecladoNum = value;
                OnPropertyChanged();
            }
        }

        public bool CheckButtonUp
        {
            get => _checkButtonUp;
            set
            {
                if (_checkButtonUp == value)
                    return;
                _checkButtonUp = value;
                OnPropertyChanged();
            }
        }

        public bool CheckButtonDown
        {
            get => _checkButtonDown;
            set
            {
                if (_checkButtonDown == value)
                    return;
                _checkButtonDown = value;
                OnPropertyChanged();
            }
        }

        public bool ImagemCentro
        {
            get => _imagemCentro;
            set
            {
                if (_imagemCentro == value)
                    return;
                _imagemCentro = value;
                OnPropertyChanged();
            }
        }

        public bool ImagemFrente
        {
            get => _imagemFrente;
            set
            {
                if (_imagemFrente == value)
                    return;
                _imagemFrente = value;
                OnPropertyChanged();
            }
        }

        public bool ImagemTras
        {
            get => _imagemTras;
            set
            {
                if (_imagemTras == value)
                    return;
                _imagemTras = value;
                OnPropertyChanged();
            }
        }

        public bool ImagemUp
        {
            get => _imagemUp;
            set
            {
                if (_imagemUp == value)
                    return;
                _imagemUp = value;
                OnPropertyChanged();
            }
        }

        public bool ImagemDown
        {
            get => _imagemDown;
            set
            {
                if (_imagemDown == value)
                    return;
                _imagemDown = value;
                OnPropertyChanged();
            }
        }
        
        public string TextoLabelCima
        {
            get => _textoLabelCima;
            set
            {
                if (string.Equals(_textoLabelCima, value, StringComparison.Ordinal))
                    return;
                _textoLabelCima = value;
                OnPropertyChanged();
            }
        }

        public string TexoLabelBaixo
        {
            get => _texoLabelBaixo;
            set
            {
                if (string.Equals(_texoLabelBaixo, value, StringComparison.Ordinal))
                    return;
                _texoLabelBaixo = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Keypad text parsed on save. It starts at "0", so a save with nothing typed writes zero.
        /// </summary>
        private string textoKeyboard = "0";

        public string TextoKeyboard
        {
            get { return textoKeyboard; }
            set
            {
                if (textoKeyboard == value)
                    return;
                textoKeyboard = value;
                OnPropertyChanged(nameof(TextoKeyboard));
                // Any change to the text enables saving, including the copy made by SelectLabel.
                // The shown code never sets it back to false.
                IsSaveButtonEnabled = true;
            }
        }

        public bool IsSaveButtonEnabled
        {
            get => _isSaveButtonEnabled;
            set
            {
                if (_isSaveButtonEnabled == value)
                    return;
                _isSaveButtonEnabled = value;
                OnPropertyChanged();
            }
        }

        public ModeloAplicacaoControladorVeiculoGuia ModeloAplicacaoControladorVeiculoGuia
        {
            get { return modeloAplicacaoControladorVeiculoGuia; }
        }

        public ICommand ComandoTrocaCentro
        {
            get => _comandoTrocaCentro;
            set
            {
                if (Equals(_comandoTrocaCentro, value))
                    return;
                _comandoTrocaCentro = value;
                OnPropertyChanged();
            }
        }

        public ICommand ComandoTrocaUp
        {
            get => _comandoTrocaUp;
            set
            {
                if (Equals(_comandoTrocaUp, value))
                    return;
                _comandoTrocaUp = value;
                OnPropertyChanged();
            }
        }

        public ICommand ComandoTrocaDown
        {
            get => _comandoTrocaDown;
            set
            {
                if (Equals(_comandoTrocaDown, value))
                    return;
                _comandoTrocaDown = value;
                OnPropertyChanged();
            }
        }

        public ICommand ComandoSalvar
        {
            get => _comandoSalvar;
            set
            {
                if (Equals(_comandoSalvar, value))
                    return;
                _comandoSalvar = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region Métodos - Públicos

        /// <summary>
        /// Must be called before saving: TaskSalvar reads the selected working session from this
        /// monitor, and ReiniciarControlador uses it to wait for the controller to stop.
        /// </summary>
        public void SetMonitorDispositivos(MonitorDispositivos monitor)
        {
            monitorDispositivos = monitor;
        }

        /// <summary>
        /// Public, so the view can also pick a label directly. The assignment goes through the
        /// TextoKeyboard setter, so saving is enabled when the text changes, while Nenhum leaves
        /// the keypad text as it was.
        /// </summary>
        public void SelectLabel(LabelSelectedConfigImplementoGps newLabelSelected)
        {
            labelSelectedConfigImplementoGps = newLabelSelected;
            switch (labelSelectedConfigImplementoGps)
            {
                case LabelSelectedConfigImplementoGps.Nenhum:
                    break;
                case LabelSelectedConfigImplementoGps.TextoLabelCima:
                    TextoKeyboard = TextoLabelCima;
                    break;
                case LabelSelectedConfigImplementoGps.TextoLabelBaixo:
                    TextoKeyboard = TexoLabelBaixo;
                    break;
            }

        }

        #endregion

        #region Metodos - Protected

        protected override Task OnRunStarting(Void input)
        {
            return Task.CompletedTask;
        }

        protected override Task OnRunFinishing()
        {
            return Task.CompletedTask;
        }
        #endregion

        #region Task

        /// <summary>
        /// Envia os dados do campo Cima e Baixo e aplica o novo deslocamento
        /// </summary>
        private async Task TaskSalvar()
        {
            // Uses the invariant culture with NumberStyles.Float, so a dot is the decimal
            // separator and a comma or empty text fails. Failure returns before any message,
            // parameter change or restart.
            if (!float.TryParse(TextoKeyboard, NumberStyles.Float, CultureInfo.InvariantCulture, out var deslocamento))
            {
                return;
            }

            // Null when no monitor was set or no working session is selected; in either case no
            // session message is sent.
            var sessaoDeTrabalho = monitorDispositivos?.MonitorDispositivosTrabalhando.Selecionado;
            if (sessaoDeTrabalho != null)
            {
                // The message carries the session's team id and id, with the four remaining
                // arguments left at their defaults.
                var alterarSessaoDeTrabalho = new AlterarSessaoDeTrabalho(sessaoDeTrabalho.EquipeId.Value,
                    sessaoDeTrabalho.Id, default, default, default, default);

                // Awaited so the session change is sent before the parameter is written and the
                // controller is restarted.
                await bus.SendAsync(alterarSessaoDeTrabalho).WithSync();
            }

            // The typed value is divided by 100, so 25 becomes 0.25.
            deslocamento = deslocamento / 100;

            // The tuple keeps the value unsigned and passes the flags in the order centre, down,
            // up. For "25" with down chosen it is (0.25, false, true, false).
            ModeloAplicacaoControladorVeiculoGuia.ParametrosEditavel.DeslocamentoAntena = (deslocamento, CheckButtonCentro, CheckButtonDown, CheckButtonUp);
            ModeloAplicacaoControladorVeiculoGuia.ComandoAlteraParametro.Execute(default);
            // The restart reloads the stored parameters, so it must follow the save for the
            // controller to start with the new offset.
            await ReiniciarControlador().WithSync();
        }

        #endregion

        #region TrocaImagemTickBox
        /// <summary>
        /// Centre clears every other image, including front and rear, and hides the keypad because
        /// the offset it saves is the reset text.
        /// </summary>
        private Task TrocaImagemCentro()
        {
            CheckButtonCentro = true;
            ImagemCentro = true;
            ImagemFrente = false;
            ImagemDown = false;
            ImagemTras = false;
            ImagemUp = false;
            CheckButtonDown = false;
            CheckButtonUp = false;
            TecladoNum = false;
            // Centre resets the keypad text to "0" and enables saving (the setter does not when the
            // text was "0" already), so a centre save then writes zero.
            TextoKeyboard = "0";
            IsSaveButtonEnabled = true;
            SelectLabel(LabelSelectedConfigImplementoGps.Nenhum);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Up also shows the front image and loads TextoLabelCima into the keypad; down mirrors it
        /// with the rear image and TexoLabelBaixo.
        /// </summary>
        private Task TrocarImagemUp()
        {
            CheckButtonUp = true;
            ImagemUp = true;
            ImagemDown = false;
            ImagemTras = false;
            ImagemFrente = true;
            ImagemCentro = false;
            CheckButtonCentro = false;
            CheckButtonDown = false;
            TecladoNum = true;
            SelectLabel(LabelSelectedConfigImplementoGps.TextoLabelCima);
            return Task.CompletedTask;
        }

        private Task TrocarImagemDown()
        {
            CheckButtonDown = true;
            ImagemDown = true;
            ImagemCentro = false;
            ImagemUp = false;
            ImagemTras = true;
            ImagemFrente = false;
            CheckButtonCentro = false;
            CheckButtonUp = false;
            TecladoNum = true;
            SelectLabel(LabelSelectedConfigImplementoGps.TextoLabelBaixo);
            return Task.CompletedTask;
        }
        /// <summary>
        /// Stops the controller and waits for the selected working session to clear before starting
        /// it again. Without a monitor it does nothing, so the new parameter stays written but the
        /// controller is not restarted.
        /// </summary>
        private async Task ReiniciarControlador()
        {
            if (monitorDispositivos == null)
                return;
            // After ComandoFinalizar, the loop below polls until the monitor has no selected
            // session.
            ModeloAplicacaoControladorVeiculoGuia.ComandoFinalizar.Execute(default);
            int cont = 0;
            while (monitorDispositivos.MonitorDispositivosTrabalhando.Selecionado != null)
            {
                // Polls every 500 ms and counts polls in cont. Polls 1 to 9 keep waiting, and the
                // tenth, about five seconds after finishing, takes the error path.
                await Task.Delay(500).WithSync();
                cont++;
                if (cont < 10)
                    continue;
                // On timeout the user sees the error, the screen finishes, and Environment.Exit(0)
                // ends the whole process, so the loop never runs again and ComandoInicializar is
                // not reached.
                await messageDialog.ShowAsync(LanguageResourcesVeiculo.ErroDeslocadoImplementoFechandoAplicacao).WithSync();
                await Finish(Void.Value).WithSync();
                Environment.Exit(0);
            }
            // Reached only once the selection has cleared, starting the controller again after the
            // parameter was written.
            ModeloAplicacaoControladorVeiculoGuia.ComandoInicializar.Execute(default);
        }
        #endregion
    }
}
