/*
 * Drives a screen that sets the sideways offset of the GPS antenna: the operator picks centre,
 * right or left, types a value on a numeric keypad, and saves it to the guidance controller. Each
 * of the three selection commands sets one check flag and one image flag, clears the other two of
 * each, shows or hides the keypad, and calls SelectLabel, which loads the chosen side's label text
 * into TextoKeyboard. TaskSalvar then reads TextoKeyboard and the check flags together, so the
 * selection must happen before the save for the sign to come out right. All state is held in
 * bindable properties that raise change notification only when the value actually changes.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows.Input;
using Solribex.Maquina.Controladores.ModeloAplicacao.Veiculo.ModeloAplicacaoControlador;
using Solribex.Mathematics.Model.Dimensions.Length;
using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;
using Solribex;
using Void = Solribex.Void;

namespace Solribex.Maquina.Controladores.ModeloAplicacao.Veiculo.Configuracao.GPS
{
    [UsedImplicitly]
    public class ModeloApresentacaoConfiguracaoDeslocamentoAntenaGpsOld : PresentationModelBase<Void, Void>
    {
        /// <summary>
        /// The shared controller: TaskSalvar writes to its ParametrosEditavel and then runs its
        /// ComandoAlteraParametro. It is also exposed read-only through the property of the same
        /// name.
        /// </summary>
        private readonly ModeloAplicacaoControladorVeiculoGuia modeloAplicacaoControladorVeiculoGuia;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _checkButtonCentro;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _checkButtonDireita;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _checkButtonEsquerda;
        /// <summary>
        /// Records which side's label feeds the keypad. It starts as Nenhum and is overwritten by
        /// SelectLabel on every selection command, but the save never reads it.
        /// </summary>
        private LabelSelectedConfigAntenaGps labelSelectedConfigAntenaGps = LabelSelectedConfigAntenaGps.Nenhum;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _imagemCentro;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _imagemDireita;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _imagemEsquerda;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _tecladoNum;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _isSaveButtonEnabled;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ICommand _comandoSalvar;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ICommand _comandoTrocaCentro;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ICommand _comandoTrocaDireita;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ICommand _comandoTrocaEsquerda;
        /// <summary>
        /// Offsets shown beside each side, both starting at "0". SelectLabel copies one of them
        /// into TextoKeyboard when that side is chosen, so a side picked before anything is typed
        /// starts the keypad at "0".
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _textoLabelDireita = "0";
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _textoLabelEsquerda = "0";

        public ModeloApresentacaoConfiguracaoDeslocamentoAntenaGpsOld(ModeloAplicacaoControladorVeiculoGuia modeloAplicacaoControladorVeiculoGuia)
        {
            this.modeloAplicacaoControladorVeiculoGuia = modeloAplicacaoControladorVeiculoGuia;
            // Each command wraps a Task-returning method in SynchronizedCommand. TaskSalvar is the
            // only one that touches the controller; the other three change only flags and keypad
            // text.
            ComandoSalvar = new SynchronizedCommand(TaskSalvar);
            ComandoTrocaCentro = new SynchronizedCommand(TrocaImagemCentro);
            ComandoTrocaEsquerda = new SynchronizedCommand(TrocarImagemEsquerda);
            ComandoTrocaDireita = new SynchronizedCommand(TrocarImagemDireita);
        }

        #region Public Properties

        /// <summary>
        /// CheckButtonCentro, CheckButtonDireita and CheckButtonEsquerda are kept mutually
        /// exclusive by the selection commands. TaskSalvar tests centre first, then right, and
        /// treats every other case as left.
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

        public bool CheckButtonDireita
        {
            get => _checkButtonDireita;
            set
            {
                if (_checkButtonDireita == value)
                    return;
                _checkButtonDireita = value;
                OnPropertyChanged();
            }
        }

        public bool CheckButtonEsquerda
        {
            get => _checkButtonEsquerda;
            set
            {
                if (_checkButtonEsquerda == value)
                    return;
                _checkButtonEsquerda = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The image flags mirror the check flags one to one and are set in the same commands; they
        /// change only what the view shows.
        /// </summary>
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

        public bool ImagemDireita
        {
            get => _imagemDireita;
            set
            {
                if (_imagemDireita == value)
                    return;
                _imagemDireita = value;
                OnPropertyChanged();
            }
        }

        public bool ImagemEsquerda
        {
            get => _imagemEsquerda;
            set
            {
                if (_imagemEsquerda == value)
                    return;
                _imagemEsquerda = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// True while a side is chosen, so the keypad is shown. Centre hides it because the centre
        /// branch of the save ignores the text.
        /// </summary>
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

        /// <summary>
        /// The ordinal comparison means any textual difference raises a notification, so "1.0" and
        /// "1" count as different values.
        /// </summary>
        public string TextoLabelEsquerda
        {
            get => _textoLabelEsquerda;
            set
            {
                if (string.Equals(_textoLabelEsquerda, value, StringComparison.Ordinal))
                    return;
                _textoLabelEsquerda = value;
                OnPropertyChanged();
            }
        }

        public string TextoLabelDireita
        {
            get => _textoLabelDireita;
            set
            {
                if (string.Equals(_textoLabelDireita, value, StringComparison.Ordinal))
                    return;
                _textoLabelDireita = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Raw keypad text, parsed only when saving. It starts at "0", so a save with nothing typed
        /// parses to zero.
        /// </summary>
        private string textoKeyboard = "0";


        public string TextoKeyboard
        {
            get
            {
                return textoKeyboard;
            }
            set
            {
                if (textoKeyboard == value)
                    return;
                textoKeyboard = value;
                OnPropertyChanged(nameof(TextoKeyboard));
                // Any change to the keypad text enables saving, including changes made by
                // SelectLabel when a side is chosen; choosing centre enables it too. Nothing here
                // turns saving off again.
                IsSaveButtonEnabled = true;
            }
        }

        /// <summary>
        /// Starts false, and only the TextoKeyboard setter and the centre command set it true.
        /// </summary>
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

        public ICommand ComandoTrocaDireita
        {
            get => _comandoTrocaDireita;
            set
            {
                if (Equals(_comandoTrocaDireita, value))
                    return;
                _comandoTrocaDireita = value;
                OnPropertyChanged();
            }
        }

        public ICommand ComandoTrocaEsquerda
        {
            get => _comandoTrocaEsquerda;
            set
            {
                if (Equals(_comandoTrocaEsquerda, value))
                    return;
                _comandoTrocaEsquerda = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region Task

        /// <summary>
        /// Envia os dados do campo Direita e Esquerda e aplica o novo deslocamento
        /// </summary>
        public Task TaskSalvar()
        {
            // Parsing uses the invariant culture with NumberStyles.Float, so a dot is the decimal
            // separator and a comma or empty text fails. On failure the method returns without
            // touching the controller.
            if (!float.TryParse(TextoKeyboard, NumberStyles.Float, CultureInfo.InvariantCulture,
                out var deslocamento))
            {
                return Task.CompletedTask;
            }

            // The typed value is divided by 100 before being stored as metres, so 35 becomes 0.35.
            deslocamento /= 100;

            // Centre stores Metre.Zero whatever was typed. Right keeps the sign, and any other
            // state, including no choice at all, negates it. For example, "35" with right checked
            // stores 0.35 m, and with left it stores -0.35 m.
            ModeloAplicacaoControladorVeiculoGuia.ParametrosEditavel.DeslocamentoAntenaX =
                CheckButtonCentro ? Metre.Zero : new Metre(CheckButtonDireita
                    ? deslocamento
                    : deslocamento * -1);

            // Runs after the assignment so the command acts on the new DeslocamentoAntenaX; it is
            // passed a default argument.
            ModeloAplicacaoControladorVeiculoGuia.ComandoAlteraParametro.Execute(default);

            return Task.CompletedTask;
        }

        #endregion

        /// <summary>
        /// Both lifecycle hooks complete at once with no work.
        /// </summary>
        protected override Task OnRunStarting(Void input)
        {
            return Task.CompletedTask;
        }

        protected override Task OnRunFinishing()
        {
            return Task.CompletedTask;
        }

        #region TrocaImagemTickBox

        /// <summary>
        /// Choosing centre hides the keypad and selects no label, but leaves TextoKeyboard
        /// unchanged. The save still works because the centre branch ignores the text, and it is
        /// enabled here since no text need be typed.
        /// </summary>
        private Task TrocaImagemCentro()
        {
            CheckButtonCentro = true;
            IsSaveButtonEnabled = true;
            ImagemCentro = true;
            ImagemEsquerda = false;
            ImagemDireita = false;
            CheckButtonDireita = false;
            CheckButtonEsquerda = false;
            TecladoNum = false;
            SelectLabel(LabelSelectedConfigAntenaGps.Nenhum);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Left and right differ only in which flags and label they select. The sign is decided
        /// later in TaskSalvar from CheckButtonDireita.
        /// </summary>
        private Task TrocarImagemEsquerda()
        {
            CheckButtonEsquerda = true;
            ImagemEsquerda = true;
            ImagemDireita = false;
            ImagemCentro = false;
            CheckButtonCentro = false;
            CheckButtonDireita = false;
            // The keypad is shown before SelectLabel loads the side's text into it.
            TecladoNum = true;
            SelectLabel(LabelSelectedConfigAntenaGps.CampoTextEsquerda);

            return Task.CompletedTask;
        }

        private Task TrocarImagemDireita()
        {
            CheckButtonDireita = true;
            ImagemDireita = true;
            ImagemCentro = false;
            ImagemEsquerda = false;
            CheckButtonCentro = false;
            CheckButtonEsquerda = false;
            TecladoNum = true;
            SelectLabel(LabelSelectedConfigAntenaGps.CampoTextDireita);

            return Task.CompletedTask;
        }

        #endregion

        #region KeyboardDefinicoes

        /// <summary>
        /// The copy into TextoKeyboard goes through its setter, so choosing a side whose text
        /// differs from the current keypad text enables saving. Nenhum and unlisted values leave
        /// the keypad text unchanged.
        /// </summary>
        private void SelectLabel(LabelSelectedConfigAntenaGps newLabelSelected)
        {
            labelSelectedConfigAntenaGps = newLabelSelected;
            switch (labelSelectedConfigAntenaGps)
            {
                case LabelSelectedConfigAntenaGps.Nenhum:
                    break;
                case LabelSelectedConfigAntenaGps.CampoTextEsquerda:
                    TextoKeyboard = TextoLabelEsquerda;
                    break;
                case LabelSelectedConfigAntenaGps.CampoTextDireita:
                    TextoKeyboard = TextoLabelDireita;
                    break;
                default:
                    break;
            }
        }

        #endregion
    }
}
