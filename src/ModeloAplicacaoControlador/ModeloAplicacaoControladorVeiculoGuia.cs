/*
 * Keeps the on-screen state of a vehicle guidance controller: the guide lines, AB line, border
 * polygon, light bar, flag, manoeuvre and alarm lists that the view binds to. Bus events come in
 * through the handlers registered in the constructor and are written into three observable shape
 * collections, which are addressed by the private IndexLinha and IndexPolygon enums, and into
 * notifying properties. User commands run through SynchronizedCommand wrappers, and most of them
 * send a state-machine or creation command for the current controller over the bus. The commands
 * and handlers share several fields: todasAsLinhasGuia, currentSelectedLineIndex, zeroLineIndex,
 * curvaLivreCriada and currentTipoDeLinha. Commands set these fields and the guide-line handlers
 * read them to pick which lines to draw. The constructor fills the shape collections before
 * registering any handler, and the handlers that write by index refill any collection that has
 * become empty.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Solribex;
using Solribex.Framework;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Mathematics.Model;
using Solribex.Mathematics.Model.Algebra.SinglePrecision;
using Solribex.Mathematics.Model.Dimensions;
using Solribex.Mathematics.Model.Drawing;
using Solribex.Mathematics.Model.Geographic;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Trabalhos.Dados;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloVeiculo.Dados;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloVeiculo.Sensores;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.ApontamentosAlarme;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.ApontamentosAlarmeResumido;
using Solribex.Maquina.Controladores.Mensagens.Veiculo.ComandoVeiculoGuiaEspecifico;
using Solribex.Maquina.Controladores.Mensagens.Veiculo.ControlandoVeiculoGuia;
using Solribex.Maquina.Controladores.Mensagens.Veiculo.Enum;
using Solribex.Maquina.Controladores.Mensagens.Veiculo.Eventos;
using Solribex.Maquina.Controladores.Mensagens.Veiculo.Eventos.VeiculoGuia;
using Solribex.Maquina.Controladores.ModeloAplicacao.Veiculo.Enums;
using Solribex.Maquina.Controladores.ModeloAplicacao.Veiculo.Utils;
using Solribex.Maquina.Mensagens.ModuloOperacao.ApontamentosAlarme;
using Solribex.Maquina.Mensagens.ModuloOperacao.ApontamentosAlarme.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.ApontamentosAlarmeResumido;
using Solribex.Maquina.Mensagens.ModuloOperacao.ApontamentosAlarmeResumido.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDeTrabalho.Dados;
using Solribex.Presentation.View;
using Solribex.Presentation.View.Extensions;
using Solribex.Threading;
using Color = Solribex.Mathematics.Model.Drawing.Color;
using Legends = Solribex.Mathematics.Model.Legends;
using Length = Solribex.Mathematics.Model.Dimensions.Length;
using Speed = Solribex.Mathematics.Model.Dimensions.Speed;

namespace Solribex.Maquina.Controladores.ModeloAplicacao.Veiculo.ModeloAplicacaoControlador
{
    public partial class ModeloAplicacaoControladorVeiculoGuia : ModeloAplicacaoControladorVeiculo
    {
        private const float VelocidadeMinima = 1.5F;

        /// <summary>
        /// Holds the handles returned by each RegisterEventHandler call in the constructor, kept
        /// together in one container.
        /// </summary>
        private readonly DisposableContainer disposable;
        /// <summary>
        /// Index into todasAsLinhasGuia of the line the vehicle follows. Both guide-line handlers
        /// set it, and ResetVariables and the start of a free-curve recording set it back to 0.
        /// FuncaoComandoRealinharCentro uses it to pick the line to send, so it must stay below
        /// todasAsLinhasGuia.Count.
        /// </summary>
        private int currentSelectedLineIndex;
        /// <summary>
        /// Index of the line that counts as number zero. The shown line number is the selected
        /// index minus this one: with selected 7 and zero 5, LineNumber is 2.
        /// </summary>
        private int zeroLineIndex;
        /// <summary>
        /// Set by the three line-type commands after their send finishes. MarcarPontoA and the
        /// compass close command read it, and leave the drawn lines alone while it is CurvaLivre.
        /// </summary>
        private TipoDeLinha currentTipoDeLinha;
        /// <summary>
        /// True between the press that starts a free-curve recording and the press that stops it in
        /// FuncaoComandoGravarCurvaLivre.
        /// </summary>
        private bool criandoLinha;
        /// <summary>
        /// Selects the narrower free-curve window of drawn guide lines, three lines instead of
        /// seven. It becomes true when a recording stops or when a saved line whose name contains
        /// CurvaLivre is painted. It is cleared by straight-shot alignment, by the compass line, by
        /// marking A for a non-free-curve type, and by removing the painted saved line when its
        /// name contains Livre.
        /// </summary>
        private bool curvaLivreCriada;
        /// <summary>
        /// Total implement width, summed over all section widths each time a border is started;
        /// half of it becomes the side offset.
        /// </summary>
        private Length.Metre larguraImplemento;

        /// <summary>
        /// Each legend pairs a colour with a Paint. The shape groups built in InitializeCollections
        /// take these legends, and the handlers put the same legend back whenever they replace a
        /// group, so a cleared group keeps its look.
        /// </summary>
        private readonly LegendWithPaint legendaLinhaASeguir = new Legends.LegendaFixa(Colors.Red, new Paint(.6F, new Color(226, 6, 19)));
        private readonly LegendWithPaint legendaLinhasGuia = new Legends.LegendaFixa(Colors.Black, new Paint(.6F, new Color(244, 244, 244)));
        private readonly LegendWithPaint legendaLinhaAb = new Legends.LegendaFixa(Colors.Orange, new Paint(1.2F, Colors.Orange));
        private readonly LegendWithPaint legendaLinhaBordadura = new Legends.LegendaFixa(Colors.Purple, new Paint(1F, Colors.Purple));

        /// <summary>
        /// The polygon legends use fill paints, so the border, painted path and KD-tree polygons
        /// are drawn as filled areas.
        /// </summary>
        private readonly LegendWithPaint legendaBordadura = new Legends.LegendaFixa(new Color(140, 150, 70, 0), new Paint(0F, Colors.Transparent, fill: true));
        private readonly LegendWithPaint legendaPontoDeslocaBordadura = new Legends.LegendaFixa(new Color(80, 165, 42, 42), new Paint(2F, new Color(80, 165, 42, 42)));
        private readonly LegendWithPaint legendaPintarTrajetoria = new Legends.LegendaFixa(new Color(150, 118, 253, 158), new Paint(0F, new Color(150, 118, 253, 158), fill: true));
        private readonly LegendWithPaint legendaPintarPoligonosKdTree = new Legends.LegendaFixa(Colors.Red, new Paint(0F, new Color(0, 118, 253, 158), fill: true));

        /// <summary>
        /// Paint given to every ManobraInfo built from a manoeuvre event.
        /// </summary>
        private readonly Paint corManobra = new Paint(.6F, new Color(244, 244, 244));

        /// <summary>
        /// Legends for the test point and test line groups created in InitializeCollections.
        /// </summary>
        private readonly LegendWithPaint legendaPontosTeste = new Legends.LegendaFixa(Colors.Blue, new Paint(1F, Colors.Blue));
        private readonly LegendWithPaint legendaLinhaTeste = new Legends.LegendaFixa(Colors.Purple, new Paint(1.1F, Colors.Red));


        /// <summary>
        /// Full list of guide lines from the latest LinhasGuiaCriadas event; the drawn windows are
        /// cut from it. While it is empty, the selection handler and the centre, left and right
        /// realign commands do nothing. ResetVariables clears this list in place; each guide-line
        /// event replaces it with a new list.
        /// </summary>
        private List<GeoPolyLine2D> todasAsLinhasGuia = new List<GeoPolyLine2D>();

        /// <summary>
        /// Filled from the bus query in ObterAlarmes, and appended by the alarm handlers on the
        /// synchronization context.
        /// </summary>
        public ObservableCollection<ApontamentoAlarme> ListaApontamentoAlarmes { get; } = new ObservableCollection<ApontamentoAlarme>();
        public ObservableCollection<ApontamentoAlarmeResumido> ListaApontamentoAlarmesResumido { get; } = new ObservableCollection<ApontamentoAlarmeResumido>();

        /// <summary>
        /// A new identity is built on every read, from the application type identity and the
        /// constant 1.
        /// </summary>
        public override Solribex.Maquina.Mensagens.ModuloControlador.TiposControlador.Dados.IdentidadeTipoControlador IdentidadeTipoControlador => new Solribex.Maquina.Mensagens.ModuloControlador.TiposControlador.Dados.IdentidadeTipoControlador(IdentidadeTipoAplicacao, 1);

        /// <summary>
        /// Returns ComandoAtualGuia, which is why that property's setter also raises the change
        /// notice for ComandoVeiculo.
        /// </summary>
        public override Solribex.Maquina.Controladores.Mensagens.Veiculo.ComandoVeiculo ComandoVeiculo => ComandoAtualGuia;

        /// <summary>
        /// Set to false when a border is started, closed, cancelled or its menu opened. The pause
        /// command flips it before sending.
        /// </summary>
        public bool BordaduraPausada { get => m_BordaduraPausada; set { if (m_BordaduraPausada != value) { m_BordaduraPausada = value; OnPropertyChanged(nameof(BordaduraPausada)); } } }
        bool m_BordaduraPausada;

        /// <summary>
        /// Cleared by the cancel, border-cancel and border-menu commands; nothing in the shown code
        /// sets it true.
        /// </summary>
        public bool CriandoBordadura { get => m_CriandoBordadura; set { if (m_CriandoBordadura != value) { m_CriandoBordadura = value; OnPropertyChanged(nameof(CriandoBordadura)); } } }
        bool m_CriandoBordadura;

        public bool ExibirImagemBandeira { get => m_ExibirImagemBandeira; set { if (m_ExibirImagemBandeira != value) { m_ExibirImagemBandeira = value; OnPropertyChanged(nameof(ExibirImagemBandeira)); } } }
        bool m_ExibirImagemBandeira;

        /// <summary>
        /// The Equals check skips notices when the same command is set again. A new value raises
        /// PropertyChanged for ComandoVeiculo and ComandoAtualGuia, so bindings on either name
        /// refresh.
        /// </summary>
        public ComandoVeiculoGuia ComandoAtualGuia { get => comandoAtualGuia; private set { if (Equals(comandoAtualGuia, value)) return; comandoAtualGuia = value; OnPropertyChanged(nameof(ComandoVeiculo)); OnPropertyChanged(nameof(ComandoAtualGuia)); } }
        ComandoVeiculoGuia comandoAtualGuia;


        // Comandos de controle
        public ICommand ComandoCancelar { get; }
        public ICommand ComandoTipoDeLinhaRetaAb { get; }
        public ICommand ComandoTipoDeLinhaCurvaAb { get; }
        public ICommand ComandoTipoDeLinhaCurvaLivre { get; }
        public ICommand ComandoMarcarBandeira { get; }
        public ICommand ComandoMostrarUltimaBandeira { get; }
        public ICommand ComandoMarcarPontoA { get; }
        public ICommand ComandoMarcarPontoB { get; }
        public ICommand ComandoGravarCurvaLivre { get; }
        public ICommand ComandoAlinharTiroReto { get; }
        public ICommand ComandoAbrirBussolaTiroRecto { get; }
        public ICommand ComandoFecharBussolaTiroRecto { get; }
        public ICommand ComandoRealinharCentro { get; }
        public ICommand ComandoRealinharEsquerda { get; }
        public ICommand ComandoRealinharDireita { get; }
        public ICommand ComandoRealinharZero { get; }
        public ICommand ComandoIniciarMenuBordadura { get; }
        public ICommand ComandoIniciarBordadura { get; }
        public ICommand ComandoFecharBordadura { get; }
        public ICommand ComandoCancelarBordadura { get; }
        public ICommand ComandoMostrarEsconderBordadura { get; }
        public ICommand ComandoPausarGravacao { get; }
        public ICommand ComandoPintarLinhaAbGuardadaSelecionada { get; }
        public ICommand ComandoRealinharBordaduraFrente { get; }
        public ICommand ComandoRealinharBordaduraTraz { get; }
        public ICommand ComandoRealinharBordaduraEsquerda { get; }
        public ICommand ComandoRealinharBordaduraDireita { get; }
        public ICommand ComandoRealinharBordaduraCentro { get; }
        public ICommand ComandoManobraEsquerda { get; }
        public ICommand ComandoManobraDireita { get; }
        public ICommand ComandoRemoverLinhaGuardadaSelecionada { get; }
        /// <summary>
        /// Runs with the command parameter, which must be a GeoPolygon2D; any other parameter is
        /// ignored.
        /// </summary>
        public ICommand ComandoImportarBordadura { get; }
        /// <summary>
        /// Runs with the command parameter, which must be a GeoPolyLine2D array; any other
        /// parameter is ignored.
        /// </summary>
        public ICommand ComandoImportarLinhas { get; }

        public bool UpdateFloorLines { get => m_UpdateFloorLines; set { if (m_UpdateFloorLines != value) { m_UpdateFloorLines = value; OnPropertyChanged(nameof(UpdateFloorLines)); } } }
        bool m_UpdateFloorLines;

        /// <summary>
        /// Toggled by FuncaoComandoGravarCurvaLivre, and set false by cancel, by choosing the
        /// free-curve type and by ResetVariables.
        /// </summary>
        public bool Recording { get => m_Recording; private set { if (m_Recording != value) { m_Recording = value; OnPropertyChanged(nameof(Recording)); } } }
        bool m_Recording;

        /// <summary>
        /// Set from the MarcarA event or by straight-shot alignment, and set to Position2D.Zero by
        /// ApagarLinhas.
        /// </summary>
        public Position2D PontoA { get => pontoA; private set { if (EqualityComparer<Position2D>.Default.Equals(pontoA, value)) return; pontoA = value; OnPropertyChanged(nameof(PontoA)); } }
        Position2D pontoA;

        public Position2D PontoB { get => pontoB; private set { if (EqualityComparer<Position2D>.Default.Equals(pontoB, value)) return; pontoB = value; OnPropertyChanged(nameof(PontoB)); } }
        Position2D pontoB;

        /// <summary>
        /// Starts at Position2D.Zero, and FuncaoComandoMarcarBandeira does nothing while it still
        /// has that value. The flag event replaces it.
        /// </summary>
        public Position2D Bandeira { get => bandeira; private set { if (EqualityComparer<Position2D>.Default.Equals(bandeira, value)) return; bandeira = value; OnPropertyChanged(nameof(Bandeira)); } }
        Position2D bandeira = Position2D.Zero;

        /// <summary>
        /// Shown by the compass open command unless the view is in perspective mode, and hidden by
        /// every call of the close command.
        /// </summary>
        public bool IsBussolaVisible { get => isBussolaVisible; set { if (isBussolaVisible == value) return; isBussolaVisible = value; OnPropertyChanged(nameof(IsBussolaVisible)); } }
        bool isBussolaVisible;

        /// <summary>
        /// Bearing in degrees for the compass straight line. Opening the compass seeds it from the
        /// sensor heading, and closing it with a true parameter builds the line along this bearing.
        /// </summary>
        public float TiroRetoAngle { get => tiroRetoAngle; set { if (tiroRetoAngle == value) return; tiroRetoAngle = value; OnPropertyChanged(nameof(TiroRetoAngle)); } }
        float tiroRetoAngle;

        public double DistanciaAteBandeira { get => m_DistanciaAteBandeira; set { if (m_DistanciaAteBandeira == value) return; m_DistanciaAteBandeira = value; OnPropertyChanged(nameof(DistanciaAteBandeira)); } }
        double m_DistanciaAteBandeira;

        public double AngleAteBandeira { get => m_AngleAteBandeira; set { if (m_AngleAteBandeira == value) return; m_AngleAteBandeira = value; OnPropertyChanged(nameof(AngleAteBandeira)); } }
        double m_AngleAteBandeira;

        /// <summary>
        /// Updated from each speed event.
        /// </summary>
        public Speed.KilometrePerHour Velocidade { get => velocidade; set { if (velocidade == value) return; velocidade = value; OnPropertyChanged(nameof(Velocidade)); } }
        Speed.KilometrePerHour velocidade;

        /// <summary>
        /// ArrowOn, LineNumber and DistanceToLine feed the light bar; SetDataBarraDeLuzToZero puts
        /// all three back to 0.
        /// </summary>
        public int ArrowOn { get => m_ArrowOn; set { if (m_ArrowOn == value) return; m_ArrowOn = value; OnPropertyChanged(nameof(ArrowOn)); } }
        int m_ArrowOn;

        /// <summary>
        /// Selected line index minus zero line index, so lines on the other side of the zero line
        /// get negative numbers.
        /// </summary>
        public int LineNumber { get => lineNumber; set { if (lineNumber == value) return; lineNumber = value; OnPropertyChanged(nameof(LineNumber)); } }
        int lineNumber;

        public float DistanceToLine { get => distanceToLine; set { if (distanceToLine == value) return; distanceToLine = value; OnPropertyChanged(nameof(DistanceToLine)); } }
        float distanceToLine;

        /// <summary>
        /// Names of the saved curves in the order of the last saved-lines event; the painting
        /// command uses the selected name to find its curve.
        /// </summary>
        public ObservableCollection<string> LinhasAbGuardadas { get; } = new ObservableCollection<string>();

        public Solribex.Mathematics.Model.Dimensions.PlaneAngle.ArcDegree SelectedVehicleGpsHeading { get => selectedVehicleGpsHeading; set { if (selectedVehicleGpsHeading == value) return; selectedVehicleGpsHeading = value; OnPropertyChanged(nameof(SelectedVehicleGpsHeading)); } }
        Solribex.Mathematics.Model.Dimensions.PlaneAngle.ArcDegree selectedVehicleGpsHeading;

        /// <summary>
        /// Compared ordinally and starts empty. Painting needs a non-empty name that does not
        /// contain the text of TipoDeLinha.Indefinido.
        /// </summary>
        public string LinhaAbGuardadaSelecionada { get => m_LinhaAbGuardadaSelecionada; set { if (string.Equals(m_LinhaAbGuardadaSelecionada, value, StringComparison.Ordinal)) return; m_LinhaAbGuardadaSelecionada = value; OnPropertyChanged(nameof(LinhaAbGuardadaSelecionada)); } }
        string m_LinhaAbGuardadaSelecionada = string.Empty;

        /// <summary>
        /// Replaced on each manoeuvre event; the constructor sets a zero-size value so bindings
        /// never see null before the first event.
        /// </summary>
        public ManobraInfo ManobraInfo { get => manobraInfo; set { if (Equals(manobraInfo, value)) return; manobraInfo = value; OnPropertyChanged(nameof(ManobraInfo)); } }
        ManobraInfo manobraInfo;

        /// <summary>
        /// Each of the three shape collections is replaced as a whole by InitializeCollections when
        /// it is empty, which raises PropertyChanged for the property. The handlers replace single
        /// items through the indexer, which raises a Replace collection change.
        /// </summary>
        public ObservableCollection<InformacaoShapePonto> ColecaoDeInformacaoShapePontoMutable { get => informacaoShapePonto; private set { if (Equals(informacaoShapePonto, value)) return; informacaoShapePonto = value; OnPropertyChanged(nameof(ColecaoDeInformacaoShapePontoMutable)); } }
        ObservableCollection<InformacaoShapePonto> informacaoShapePonto = new ObservableCollection<InformacaoShapePonto>();

        public ObservableCollection<InformacaoShapeLinha> ColecaoDeInformacaoShapeLinhaMutable { get => informacaoShapeLinha; private set { if (Equals(informacaoShapeLinha, value)) return; informacaoShapeLinha = value; OnPropertyChanged(nameof(ColecaoDeInformacaoShapeLinhaMutable)); } }
        ObservableCollection<InformacaoShapeLinha> informacaoShapeLinha = new ObservableCollection<InformacaoShapeLinha>();

        public ObservableCollection<InformacaoShapePoligono> ColecaoDeInformacaoShapePolygonMutable { get => informacaoShapePoligon; private set { if (Equals(informacaoShapePoligon, value)) return; informacaoShapePoligon = value; OnPropertyChanged(nameof(ColecaoDeInformacaoShapePolygonMutable)); } }
        ObservableCollection<InformacaoShapePoligono> informacaoShapePoligon = new ObservableCollection<InformacaoShapePoligono>();

        /// <summary>
        /// Last CurvasSalvas received. Its curve names fill LinhasAbGuardadas, and painting looks a
        /// curve up here with First, which throws when no curve has exactly the selected name.
        /// </summary>
        InformacaoCurvaAB informacaoLinhasAbGuardadas = new InformacaoCurvaAB();

        /// <summary>
        /// Name of the saved line now painted. Each saved-lines event sets it to the first name,
        /// painting sets it, and ResetVariables empties it. Removal compares against it to decide
        /// whether to erase the drawn lines.
        /// </summary>
        string linhaPintada = string.Empty;

        /// <summary>
        /// Side of the border offset. Centro gives none; Esquerda and Direita give minus or plus
        /// half the implement width in FuncaoComandoIniciarBordadura. Starts at Centro.
        /// </summary>
        public BufferBordadura BufferBordadura { get => m_BufferBordadura; set { if (m_BufferBordadura == value) return; m_BufferBordadura = value; OnPropertyChanged(nameof(BufferBordadura)); } }
        BufferBordadura m_BufferBordadura = BufferBordadura.Centro;

        /// <summary>
        /// Set only by the border polygon handler, which sets it to true.
        /// </summary>
        public bool BordaduraCriada { get => m_BordaduraCriada; private set { if (m_BordaduraCriada == value) return; m_BordaduraCriada = value; OnPropertyChanged(nameof(BordaduraCriada)); } }
        bool m_BordaduraCriada;

        /// <summary>
        /// The alarm events are raised inside the callbacks posted to SynchronizationContext, right
        /// after the new record is added to its list.
        /// </summary>
        public event Action<ApontamentoAlarmeAlterada<SensoresVeiculo>>? ShowPopupAlarme;
        public event Action<ApontamentoAlarmeResumidoAlterada<SensoresVeiculo>>? ShowPopupAlarmeResumido;
        /// <summary>
        /// Exactly one of these two is raised on the synchronization context for each
        /// border-created-or-not event, chosen by its BordaduraCriada flag.
        /// </summary>
        public event Action? ShowPopupBordaduraNaoCriada;
        public event Action? NotifyBoraduraCriada;

        /// <summary>
        /// The order matters: the commands are created first, then InitializeCollections fills the
        /// shape groups, and only then are the bus handlers registered. This way the first event
        /// that arrives already finds the indexed groups in place.
        /// </summary>
        public ModeloAplicacaoControladorVeiculoGuia(
            Bus bus,
            MessageDialog messageDialog,
            SynchronizationContext synchronizationContext)
            : base(bus, messageDialog, synchronizationContext)
        {
            // Starts with an empty guidance command; ComandoControladorAlterado later replaces it
            // with a clone of each incoming guidance command.
            ComandoAtualGuia = new ComandoVeiculoGuia();
            // Each command wraps one handler. The compass close handler and the two import
            // handlers take the command parameter; the others ignore it.
            ComandoCancelar = new SynchronizedCommand(FuncaoComandoCancelar);
            ComandoTipoDeLinhaRetaAb = new SynchronizedCommand(FuncaoComandoIniciarRetaAb);
            ComandoTipoDeLinhaCurvaAb = new SynchronizedCommand(FuncaoComandoIniciarCurvaAb);
            ComandoTipoDeLinhaCurvaLivre = new SynchronizedCommand(FuncaoComandoTipoDeLinhaCurvaLivre);
            ComandoMarcarPontoA = new SynchronizedCommand(FuncaoComandoMarcarPontoA);
            ComandoMarcarPontoB = new SynchronizedCommand(FuncaoComandoMarcarPontoB);
            ComandoGravarCurvaLivre = new SynchronizedCommand(FuncaoComandoGravarCurvaLivre);
            ComandoAlinharTiroReto = new SynchronizedCommand(FuncaoComandoAlinharTiroReto);
            ComandoAbrirBussolaTiroRecto = new SynchronizedCommand(FuncaoComandoAbrirBussolaTiroRecto);
            ComandoFecharBussolaTiroRecto = new SynchronizedCommand(FuncaoComandoFecharBussolaTiroRecto);
            ComandoRealinharCentro = new SynchronizedCommand(FuncaoComandoRealinharCentro);
            ComandoRealinharDireita = new SynchronizedCommand(FuncaoComandoRealinharDireita);
            ComandoRealinharEsquerda = new SynchronizedCommand(FuncaoComandoRealinharEsquerda);
            ComandoRealinharZero = new SynchronizedCommand(FuncaoComandoRealinharZero);
            ComandoIniciarMenuBordadura = new SynchronizedCommand(FuncaoComandoIniciarMenuBordadura);
            ComandoIniciarBordadura = new SynchronizedCommand(FuncaoComandoIniciarBordadura);
            ComandoFecharBordadura = new SynchronizedCommand(FuncaoComandoFecharBordadura);
            ComandoCancelarBordadura = new SynchronizedCommand(FuncaoComandoCancelarBordadura);
            ComandoPausarGravacao = new SynchronizedCommand(FuncaoComandoPausarDespausarGravacao);
            ComandoPintarLinhaAbGuardadaSelecionada = new SynchronizedCommand(FuncaoComandoPintarLinhaAbGuardadaSelecionada);
            ComandoMostrarEsconderBordadura = new SynchronizedCommand(FuncaoComandoMostrarEsconderBordadura);
            ComandoMarcarBandeira = new SynchronizedCommand(FuncaoComandoMarcarBandeira);
            ComandoMostrarUltimaBandeira = new SynchronizedCommand(FuncaoComandoMostrarUltimaBandeira);
            ComandoRealinharBordaduraFrente = new SynchronizedCommand(FuncaoComandoRealinharBordaduraFrente);
            ComandoRealinharBordaduraTraz = new SynchronizedCommand(FuncaoComandoRealinharBordaduraTraz);
            ComandoRealinharBordaduraEsquerda = new SynchronizedCommand(FuncaoComandoRealinharBordaduraEsquerda);
            ComandoRealinharBordaduraDireita = new SynchronizedCommand(FuncaoComandoRealinharBordaduraDireita);
            ComandoRealinharBordaduraCentro = new SynchronizedCommand(FuncaoComandoRealinharBordaduraCentro);
            ComandoImportarBordadura = new SynchronizedCommand(FuncaoComandoImportarBordadura);
            ComandoImportarLinhas = new SynchronizedCommand(FuncaoComandoImportarLinhas);
            ComandoManobraEsquerda = new SynchronizedCommand(FuncaoComandoManobraEsquerda);
            ComandoManobraDireita = new SynchronizedCommand(FuncaoComandoManobraDireita);
            ComandoRemoverLinhaGuardadaSelecionada = new SynchronizedCommand(FuncaoComandoRemoverLinhaGuardadaSelecionada);

            // Must run before the registrations below so that indexing by IndexLinha or
            // IndexPolygon in the first event finds filled groups.
            InitializeCollections();


            // The registrations go into a local container, which is stored in the readonly field
            // only at the end of the constructor.
            var disposable = new Solribex.DisposableContainer();

            // Each handler returns a completed task. Most update state directly; the alarm
            // handlers and the border-not-created handler post their work to
            // SynchronizationContext instead.
            disposable.Add(bus.RegisterEventHandler<EventoVeiculoLinhaAbCriada>(FuncaoEventoVeiculoLinhaAbCriada));

            disposable.Add(bus.RegisterEventHandler<EventoVeiculoLinhasGuiaCriadas>(FuncaoEventoVeiculoLinhasGuiaCriadas));

            disposable.Add(bus.RegisterEventHandler<EventoVeiculoBordaduraCriada>(FuncaoEventoVeiculoBordaduraCriada));

            disposable.Add(bus.RegisterEventHandler<EventoVeiculoLinhaSelecionadaMudada>(FuncaoEventoVeiculoLinhaSelecionadaMudada));

            disposable.Add(bus.RegisterEventHandler<EventoVeiculoLinhasAbSalvas>(FuncaoEventoVeiculoLinhasAbSalvas));

            disposable.Add(bus.RegisterEventHandler<EventoVeiculoManobraCriada>(FuncaoEventoVeiculoManobraCriada));

            disposable.Add(bus.RegisterEventHandler<EventoVeiculoMarcarA>(FuncaoMarcarA));

            disposable.Add(bus.RegisterEventHandler<EventoVeiculoMarcarB>(FuncaoMarcarB));

            disposable.Add(bus.RegisterEventHandler<EventoVeiculoBandeiraCriada>(FuncaoBandeiraCriada));

            disposable.Add(bus.RegisterEventHandler<EventoVeiculoPoligonosKdTree>(FuncaoEventoVeiculoPoligonosKdTree));

            disposable.Add(bus.RegisterEventHandler<EventoVeiculoVelocidadeMudada>(FuncaoEventoVeiculoVelocidadeMudada));

            disposable.Add(bus.RegisterEventHandler<ApontamentoAlarmeAlterada<SensoresVeiculo>>(FuncaoEventoApontamentoAlarmeAlterada));

            disposable.Add(bus.RegisterEventHandler<ApontamentoAlarmeResumidoAlterada<SensoresVeiculo>>(FuncaoEventoApontamentoAlarmeResumidoAlterada));

            disposable.Add(bus.RegisterEventHandler<EventoVeiculoBordaduraCriadaNaoCriada>(FuncaoEventoVeiculoBordaduraNaoCriada));

            this.disposable?.Dispose();
            this.disposable = disposable;

            // Seed value: zero size, Direita false, zero position and angle, black paint.
            ManobraInfo = new ManobraInfo(Length.Metre.Zero, false, Position2D.Zero, Solribex.Mathematics.Model.Dimensions.PlaneAngle.ArcDegree.Zero, new Paint(Colors.Black));
        }




        /// <summary>
        /// Forwards to the generic base finalizer with AvisosVeiculoGuia as the warning type and
        /// waits for it.
        /// </summary>
        protected override async Task Finalizar()
        {
            await Finalizar<AvisosVeiculoGuia>().WithSync();
        }

        #region Comandos

        /// <summary>
        /// The overrides in this region forward to the generic base methods with AvisosVeiculoGuia
        /// as the type argument, except AlterarComando, which passes the current guidance command.
        /// </summary>
        protected override Task AlterarCorteSecao()
        {
            return base.AlterarCorteSecao<AvisosVeiculoGuia>();
        }

        protected override Task AlterarComando()
        {
            return base.AlterarComando(ComandoAtualGuia);
        }

        protected override async Task AlterarStatus()
        {
            await base.AlterarStatus<AvisosVeiculoGuia>().WithSync();
        }

        /// <summary>
        /// Allows a change to a section's status only when the rules below accept it; any other
        /// case returns a completed task and changes nothing. Accepted cases go through
        /// CheckCorteAutomaticoAlterarStatusSecao.
        /// </summary>
        protected override Task AlterarStatusSecao(object arg)
        {
            // The argument must be a ConfiguracaoSecao, and the controller must exist with
            // StatusControlador.Status true.
            if (arg is not ConfiguracaoSecao configSec) return Task.CompletedTask;
            if (Controlador == null || !Controlador.StatusControlador.Status) return Task.CompletedTask;
            // With two or fewer sections there is no neighbour rule, and every change goes ahead.
            if (StatusDasSessoes.Count <= 2) return CheckCorteAutomaticoAlterarStatusSecao(arg);
            // IndexOf gives -1 for a section not in the list. No branch below matches -1 because
            // there are at least three sections here, so nothing changes.
            var sectionIndex = StatusDasSessoes.IndexOf(configSec);
            // For a section with Status true: an end section goes ahead when all sections are on
            // or its one neighbour is off, and an inner section goes ahead when at least one
            // neighbour is off. With [on, on, on, off, off], section 2 goes ahead (its right
            // neighbour is off) and section 1 does not (both neighbours are on).
            if (configSec.Status)
            {
                if (sectionIndex == 0 && (StatusDasSessoes.All(x => x.Status) || !StatusDasSessoes[1].Status))
                    return CheckCorteAutomaticoAlterarStatusSecao(arg);
                if (sectionIndex == StatusDasSessoes.Count - 1 && (StatusDasSessoes.All(x => x.Status) || !StatusDasSessoes[sectionIndex - 1].Status))
                    return CheckCorteAutomaticoAlterarStatusSecao(arg);
                if (sectionIndex > 0 && sectionIndex < StatusDasSessoes.Count - 1 && (!StatusDasSessoes[sectionIndex - 1].Status || !StatusDasSessoes[sectionIndex + 1].Status))
                    return CheckCorteAutomaticoAlterarStatusSecao(arg);
            }
            else
            {
                // For a section with Status false: an end section goes ahead when all sections are
                // off or its neighbour is on, and an inner section goes ahead when at least one
                // neighbour is on. With [on, on, on, off, off], section 3 goes ahead (its left
                // neighbour is on) and section 4 does not.
                if (sectionIndex == 0 && (StatusDasSessoes.All(x => !x.Status) || StatusDasSessoes[1].Status))
                    return CheckCorteAutomaticoAlterarStatusSecao(arg);
                if (sectionIndex == StatusDasSessoes.Count - 1 && (StatusDasSessoes.All(x => !x.Status) || StatusDasSessoes[sectionIndex - 1].Status))
                    return CheckCorteAutomaticoAlterarStatusSecao(arg);
                if (sectionIndex > 0 && sectionIndex < StatusDasSessoes.Count - 1 && (StatusDasSessoes[sectionIndex - 1].Status || StatusDasSessoes[sectionIndex + 1].Status))
                    return CheckCorteAutomaticoAlterarStatusSecao(arg);
            }

            return Task.CompletedTask;
        }

        protected override Task AlterarParametros()
        {
            return base.AlterarParametros<AvisosVeiculoGuia>();
        }

        protected override Task AlterarContorno()
        {
            return base.AlterarContorno<AvisosVeiculoGuia>();
        }

        protected override Task AlterarLinha()
        {
            return base.AlterarLinha<AvisosVeiculoGuia>();
        }

        protected override Task AlterarReta()
        {
            return base.AlterarReta<AvisosVeiculoGuia>();
        }

        protected override Task PausarLinha()
        {
            return base.PausarLinha<AvisosVeiculoGuia>();
        }

        protected override Task CancelarLinha()
        {
            return base.CancelarLinha<AvisosVeiculoGuia>();
        }

        /// <summary>
        /// Loads the stored alarm records once the base initialization has run.
        /// </summary>
        protected override void ControladorInicializado() { base.ControladorInicializado(); ObterAlarmes(); }

        protected override void ControladorFinalizado() { }

        /// <summary>
        /// Only guidance commands are taken; any other command type leaves ComandoAtualGuia as it
        /// was.
        /// </summary>
        protected override void ComandoControladorAlterado<TComando>(TComando comando)
        {
            if (comando is ComandoVeiculoGuia comandoVeiculoGuia)
            {
                ComandoAtualGuia = comandoVeiculoGuia.Clone();
            }
        }

        #endregion

        /// <summary>
        /// async void, so callers cannot await it and an exception here is not returned to them. It
        /// needs a controller and a selected job. Each of the two queries refills its list only
        /// when the reply succeeds and holds at least one item; a failed or empty reply leaves the
        /// list as it was.
        /// </summary>
        private async void ObterAlarmes()
        {
            if (Controlador == null || TrabalhoSelecionado == null) return;

            // Asks for the alarm records of this device for the selected job under this
            // application type.
            var comandoObterTodosAlarmes = new ObterTodasApontamentosAlarmePorTrabalhoPorAplicacao(Controlador.Identidade.IdentidadeDispositivo, new Solribex.Maquina.Mensagens.ModuloCapacidade.TrabalhosPorAplicacao.Dados.IdentidadeTrabalhoPorAplicacao(TrabalhoSelecionado.Identidade, IdentidadeTipoAplicacao), 0, int.MaxValue, false);

            var retornoObterTodosAlarmes = await Bus.Send(comandoObterTodosAlarmes).WithSync();

            if (retornoObterTodosAlarmes.TryGetValue(out var alarmes, out var _))
            {
                if (alarmes.Itens.Length != 0)
                {
                    ListaApontamentoAlarmes.Clear();

                    foreach (ApontamentoAlarme apontamentoAlarme in alarmes.Itens)
                    {
                        ListaApontamentoAlarmes.Add(apontamentoAlarme);
                    }
                }
            }

            var comandoObterTodosAlarmesResumidos = new ObterTodasApontamentosAlarmeResumidoPorTrabalhoPorAplicacao(Controlador.Identidade.IdentidadeDispositivo, new Solribex.Maquina.Mensagens.ModuloCapacidade.TrabalhosPorAplicacao.Dados.IdentidadeTrabalhoPorAplicacao(TrabalhoSelecionado.Identidade, IdentidadeTipoAplicacao), 0, int.MaxValue, false);

            var retornoObterTodosAlarmesResumidos = await Bus.Send(comandoObterTodosAlarmesResumidos).WithSync();

            if (retornoObterTodosAlarmesResumidos.TryGetValue(out var alarmesResumidos, out var _))
            {
                if (alarmesResumidos.Itens.Length != 0)
                {
                    ListaApontamentoAlarmesResumido.Clear();

                    foreach (ApontamentoAlarmeResumido apontamentoAlarmeResumido in alarmesResumidos.Itens)
                    {
                        ListaApontamentoAlarmesResumido.Add(apontamentoAlarmeResumido);
                    }
                }
            }
        }

        #region Area Common Methods

        /// <summary>
        /// Section cut is changed first, and only while the controller has CorteSecao set. After
        /// that the status of the section is changed.
        /// </summary>
        private async Task CheckCorteAutomaticoAlterarStatusSecao(object arg)
        {
            // Comparing with true means a null controller or status skips the section cut and only
            // the status change runs.
            if (Controlador?.StatusControlador?.CorteSecao == true)
                await AlterarCorteSecao().WithSync();

            await base.AlterarStatusSecao<AvisosVeiculoGuia>(arg).WithSync();
        }

        #endregion


        private Tuple<Vector2D, Solribex.Mathematics.Model.Dimensions.PlaneAngle.ArcDegree, double> GetAngleAndMagnitudeFromEdge(GeoEdge2D edge)
        {
            var zone = new UtmZoneRelative(ref edge.EndPoint);
            var startPoint = zone.ConvertGeoToUtm(ref edge.StartPoint).ToMetrePoint().ToSinglePrecision();
            var endPoint = zone.ConvertGeoToUtm(ref edge.EndPoint).ToMetrePoint().ToSinglePrecision();

            var vector = new Vector2D(ref startPoint, ref endPoint);
            Solribex.Mathematics.Model.Dimensions.PlaneAngle.ArcDegree angle = Solribex.Mathematics.Model.Dimensions.PlaneAngle.ArcDegree.FromGeographicOrientation(float.Atan(vector.X / vector.Y));
            var distance = startPoint.Distance(ref endPoint);

            return new Tuple<Vector2D, Solribex.Mathematics.Model.Dimensions.PlaneAngle.ArcDegree, double>(vector, angle, distance);
        }

        #region Handles Mensagens

        private Task FuncaoMarcarA(EventoVeiculoMarcarA notification, System.Threading.CancellationToken cancellationToken)
        {
            // Only stores the point; the drawn AB shapes are not touched here.
            PontoA = notification.PontoA;
            return Task.CompletedTask;
        }

        private Task FuncaoMarcarB(EventoVeiculoMarcarB notification, System.Threading.CancellationToken cancellationToken)
        {
            PontoB = notification.PontoB;
            return Task.CompletedTask;
        }

        // Recebe evento com a velocidade
        private Task FuncaoEventoVeiculoVelocidadeMudada(EventoVeiculoVelocidadeMudada notification, CancellationToken cancellationtoken)
        {
            Velocidade = notification.Velocidade;
            return Task.CompletedTask;
        }

        // Recebe evento com os poligonos filtrados pelo KD-trees
        private Task FuncaoEventoVeiculoPoligonosKdTree(EventoVeiculoPoligonosKdTree notification, CancellationToken cancellationtoken)
        {
            // Refill any empty shape group first, because the next lines index by IndexPolygon.
            if (!ColecaoDeInformacaoShapePontoMutable.Any() || !ColecaoDeInformacaoShapeLinhaMutable.Any() || !ColecaoDeInformacaoShapePolygonMutable.Any())
                InitializeCollections();

            // Select is lazy, so the ShapePoligono wrappers are built while AddRange runs, after
            // the old KD-tree polygons have been cleared.
            var novosPoligonosFiltragem = notification.PoligonosTrajetoria.Select(x => new ShapePoligono(x, 0, 0, 0, 0, 0));
            ColecaoDeInformacaoShapePolygonMutable[(int)IndexPolygon.PoligonosKdTree].Poligonos.Clear();
            ColecaoDeInformacaoShapePolygonMutable[(int)IndexPolygon.PoligonosKdTree].Poligonos.AddRange(novosPoligonosFiltragem);


            return Task.CompletedTask;
        }

        // Recebe o evento LinhaAbCriada e limpa as linhas e a barra de luz
        private Task FuncaoEventoVeiculoLinhaAbCriada(EventoVeiculoLinhaAbCriada notification, CancellationToken cancellationtoken)
        {
            // A new AB line invalidates everything drawn. The AB, guide and follow groups are
            // reset to empty with their names and legends, and the light bar returns to zero.
            if (!ColecaoDeInformacaoShapePontoMutable.Any() || !ColecaoDeInformacaoShapeLinhaMutable.Any() || !ColecaoDeInformacaoShapePolygonMutable.Any())
                InitializeCollections();

            ColecaoDeInformacaoShapeLinhaMutable[(int)IndexLinha.LinhaAb] = new InformacaoShapeLinha
            {
                Nome = "Linha AB",
                Legenda = legendaLinhaAb
            };
            ColecaoDeInformacaoShapeLinhaMutable[(int)IndexLinha.LinhasGuia] = new InformacaoShapeLinha
            {
                Nome = "Linhas Guia",
                Legenda = legendaLinhasGuia
            };
            ColecaoDeInformacaoShapeLinhaMutable[(int)IndexLinha.LinhaASeguir] = new InformacaoShapeLinha
            {
                Nome = "Linha to follow",
                Legenda = legendaLinhaASeguir
            };
            SetDataBarraDeLuzToZero();

            return Task.CompletedTask;
        }

        // Recebe o evento LinhasGuiaCriadas e atualiza as linhas
        private Task FuncaoEventoVeiculoLinhasGuiaCriadas(EventoVeiculoLinhasGuiaCriadas notification, CancellationToken cancellationtoken)
        {
            if (!ColecaoDeInformacaoShapePontoMutable.Any() || !ColecaoDeInformacaoShapeLinhaMutable.Any() || !ColecaoDeInformacaoShapePolygonMutable.Any())
                InitializeCollections();

            // Stores the new guide lines and redraws them. It also records the selected and zero
            // indices that the selection handler compares against.
            var totalLineList = notification.LinhasGuia;
            // Reuses the array when the event already holds one, so the lines are enumerated only
            // once.
            var lineList = totalLineList as GeoPolyLine2D[] ?? totalLineList.ToArray();
            // With no lines, both line groups are emptied and the stored list becomes empty. The
            // selection fields and LineNumber keep their previous values.
            if (!lineList.Any())
            {
                ColecaoDeInformacaoShapeLinhaMutable[(int)IndexLinha.LinhasGuia] = new InformacaoShapeLinha
                {
                    Nome = "Linhas Guia",
                    Legenda = legendaLinhasGuia
                };
                ColecaoDeInformacaoShapeLinhaMutable[(int)IndexLinha.LinhaASeguir] = new InformacaoShapeLinha
                {
                    Nome = "Linha to follow",
                    Legenda = legendaLinhaASeguir
                };
                todasAsLinhasGuia = lineList.ToList();
                return Task.CompletedTask;
            }

            todasAsLinhasGuia = lineList.ToList();

            List<ShapeLinha> linesToShow;
            // While planning is not complete, only a window of lines around the selected one is
            // drawn. A straight or AB line gets seven lines (selected −3 … +3). A free curve gets
            // three (selected −1 … +1). For example, with selected 5 the seven-line window is
            // lines 2 to 8. Near either end, or with fewer lines, the window keeps only the lines
            // that exist: with selected 1 it is lines 0 to 4.
            if (!notification.PlanejamentoCompleto && todasAsLinhasGuia.Count >= 3)
            {
                if(!curvaLivreCriada)
                {
                    linesToShow = todasAsLinhasGuia.Select(x => new ShapeLinha(x, 0, 0, 0, 0, 0)).Take(notification.SelectedLineIndex + 4).Skip(notification.SelectedLineIndex - 3).ToList();
                }
                else
                {
                    linesToShow = todasAsLinhasGuia.Select(x => new ShapeLinha(x, 0, 0, 0, 0, 0)).Take(notification.SelectedLineIndex + 2).Skip(notification.SelectedLineIndex - 1).ToList();
                }
            }
            else
            {
                // Once planning is complete, or with fewer than three lines, every line is drawn.
                linesToShow = todasAsLinhasGuia.Select(x => new ShapeLinha(x, 0, 0, 0, 0, 0)).ToList();
            }

            ColecaoDeInformacaoShapeLinhaMutable[(int)IndexLinha.LinhasGuia] = new InformacaoShapeLinha(
                linesToShow,
                legenda: legendaLinhasGuia);

            // The followed line is taken by absolute index from the event's lines, so
            // SelectedLineIndex must be inside the list.
            var linhaSeguir = new InformacaoShapeLinha(
                new[]
                {
                    new ShapeLinha (lineList[notification.SelectedLineIndex], 0, 0, 0, 0, 0)
                },
                nome: "Linhas Guia",
                legenda: legendaLinhaASeguir);

            ColecaoDeInformacaoShapeLinhaMutable[(int)IndexLinha.LinhaASeguir] = linhaSeguir;
            // Storing both indices lets the selection handler ignore events that repeat the same
            // selection.
            currentSelectedLineIndex = notification.SelectedLineIndex;
            zeroLineIndex = notification.ZeroLineIndex;
            // With selected 3 and zero 5, LineNumber becomes -2, meaning two lines to the negative
            // side of the zero line.
            var selectedLineNumber = notification.SelectedLineIndex - notification.ZeroLineIndex;
            if (LineNumber != selectedLineNumber)
            {
                LineNumber = selectedLineNumber;
            }

            return Task.CompletedTask;
        }

        // Recebe evento com o poligono da bordadura
        private Task FuncaoEventoVeiculoBordaduraCriada(EventoVeiculoBordaduraCriada notification, CancellationToken cancellationtoken)
        {
            if (!ColecaoDeInformacaoShapePontoMutable.Any() || !ColecaoDeInformacaoShapeLinhaMutable.Any() || !ColecaoDeInformacaoShapePolygonMutable.Any())
                InitializeCollections();

            ColecaoDeInformacaoShapePolygonMutable[(int)IndexPolygon.Bordadura].Poligonos.Clear();
            ColecaoDeInformacaoShapePolygonMutable[(int)IndexPolygon.Bordadura].Poligonos.Add(new ShapePoligono(notification.Bordadura, 0, 0, 0, 0, 0));
            BordaduraCriada = true;

            return Task.CompletedTask;
        }

        // Recebe evento com a linha mais próxima do veículo
        private Task FuncaoEventoVeiculoLinhaSelecionadaMudada(EventoVeiculoLinhaSelecionadaMudada notification, CancellationToken cancellationtoken)
        {
            // Ignored when no guide lines are stored, when both indices match the stored ones, or
            // when the event counts a different number of parallel lines than the stored list
            // holds.
            if (todasAsLinhasGuia.Count == 0 ||
                currentSelectedLineIndex == notification.SelectedLineIndex && zeroLineIndex == notification.ZeroLineIndex ||
                todasAsLinhasGuia.Count != notification.LinhasParalelasCount
                )
            {
                return Task.CompletedTask;
            }

            if (!ColecaoDeInformacaoShapePontoMutable.Any() || !ColecaoDeInformacaoShapeLinhaMutable.Any() || !ColecaoDeInformacaoShapePolygonMutable.Any())
                InitializeCollections();

            // Line number relative to the zero line; its sign picks the free-curve window below
            // and it becomes LineNumber.
            var selectedIndex = notification.SelectedLineIndex - notification.ZeroLineIndex;
            currentSelectedLineIndex = notification.SelectedLineIndex;
            zeroLineIndex = notification.ZeroLineIndex;
            List<ShapeLinha> linesToShow;
            // Imported pattern lines are all drawn, whatever the selection.
            if (notification.LinhasPatternImportadas)
            {
                linesToShow = todasAsLinhasGuia.Select(x => new ShapeLinha(x, 0, 0, 0, 0, 0)).ToList();
            }
            else if (!curvaLivreCriada)
            {
                // Same seven-line window as in LinhasGuiaCriadas, cut short at either end of the
                // list.
                linesToShow = todasAsLinhasGuia.Select(x => new ShapeLinha(x, 0, 0, 0, 0, 0)).Take(notification.SelectedLineIndex + 4).Skip(notification.SelectedLineIndex - 3).ToList();
            }
            else
            {
                // For a free curve, the window depends on which side of the zero line the
                // selection is. Positive: the selected line and the next one. Negative: the
                // previous line and the selected one. Zero: one line on each side. At either end
                // of the list only the lines that exist are drawn.
                if(selectedIndex > 0)
                {
                    linesToShow = todasAsLinhasGuia.Select(x => new ShapeLinha(x, 0, 0, 0, 0, 0)).Take(notification.SelectedLineIndex + 2).Skip(notification.SelectedLineIndex).ToList();
                }
                else if(selectedIndex < 0)
                {
                    linesToShow = todasAsLinhasGuia.Select(x => new ShapeLinha(x, 0, 0, 0, 0, 0)).Take(notification.SelectedLineIndex + 1).Skip(notification.SelectedLineIndex - 1).ToList();
                }
                else
                {
                    linesToShow = todasAsLinhasGuia.Select(x => new ShapeLinha(x, 0, 0, 0, 0, 0)).Take(notification.SelectedLineIndex + 2).Skip(notification.SelectedLineIndex - 1).ToList();
                }
            }

            // The followed line comes from the full stored list by absolute index, not from the
            // drawn window.
            var linhaASeguir = new InformacaoShapeLinha(
                new[]
                {
                    new ShapeLinha(todasAsLinhasGuia[notification.SelectedLineIndex], 0, 0, 0, 0, 0)
                },
                legenda: legendaLinhaASeguir);

            ColecaoDeInformacaoShapeLinhaMutable[(int)IndexLinha.LinhasGuia] = new InformacaoShapeLinha(
                linesToShow,
                legenda: legendaLinhasGuia);

            ColecaoDeInformacaoShapeLinhaMutable[(int)IndexLinha.LinhaASeguir] = linhaASeguir;

            if (LineNumber != selectedIndex)
            {
                LineNumber = selectedIndex;
            }

            return Task.CompletedTask;
        }

        // Recebe evento com as posições do AB guardados
        private Task FuncaoEventoVeiculoLinhasAbSalvas(EventoVeiculoLinhasAbSalvas notification, CancellationToken cancellationtoken)
        {
            // Replaces the saved curves and rebuilds the name list in the same order, then marks
            // the first name as painted, or none when the list is empty.
            informacaoLinhasAbGuardadas = notification.CurvasSalvas;
            LinhasAbGuardadas.Clear();
            foreach (var shapeCurva in informacaoLinhasAbGuardadas.Curvas)
            {
                LinhasAbGuardadas.Add(shapeCurva.Nome);
            }

            linhaPintada = LinhasAbGuardadas.Any() ? LinhasAbGuardadas[0] : string.Empty;
            return Task.CompletedTask;
        }

        // Recebe o evento de manobra 
        private Task FuncaoEventoVeiculoManobraCriada(EventoVeiculoManobraCriada notification, CancellationToken cancellationtoken)
        {
            // Each event builds a new ManobraInfo from its size, side, position and angle, always
            // with corManobra as the paint.
            ManobraInfo = new ManobraInfo(notification.Size, notification.Direita, notification.Position, notification.Angle, corManobra);

            return Task.CompletedTask;
        }

        // Recebe evento com a posição da Bandeira
        private Task FuncaoBandeiraCriada(EventoVeiculoBandeiraCriada notification, CancellationToken cancellationtoken)
        {
            Bandeira = notification.PosicaoBandeira;
            return Task.CompletedTask;
        }

        #endregion

        /// <summary>
        /// Calls ContextSwitcher.SwitchTo with SynchronizationContext, then rebuilds only the
        /// groups that are empty. Item order must match the enums: the line group's third entry,
        /// "Linha to follow", is IndexLinha.LinhaASeguir (2). A group that is not empty is left as
        /// it is.
        /// </summary>
        private void InitializeCollections()
        {
            ContextSwitcher.SwitchTo(SynchronizationContext);

            if (!ColecaoDeInformacaoShapePontoMutable.Any())
            {
                ColecaoDeInformacaoShapePontoMutable = new ObservableCollection<InformacaoShapePonto>(new[]
                {
                    new InformacaoShapePonto { Nome = "Pontos AB", Legenda = legendaLinhaAb },
                    new InformacaoShapePonto { Nome = "PontosTest", Legenda = legendaPontosTeste },
                    new InformacaoShapePonto { Nome = "Ponto Deslocamento Bordadura", Legenda = legendaPontoDeslocaBordadura }
                });
            }

            if (!ColecaoDeInformacaoShapeLinhaMutable.Any())
            {
                ColecaoDeInformacaoShapeLinhaMutable = new ObservableCollection<InformacaoShapeLinha>(new[]
                {
                    new InformacaoShapeLinha { Nome = "Linha AB", Legenda = legendaLinhaAb },
                    new InformacaoShapeLinha { Nome = "Linhas Guia", Legenda = legendaLinhasGuia },
                    new InformacaoShapeLinha { Nome = "Linha to follow", Legenda = legendaLinhaASeguir },
                    new InformacaoShapeLinha { Nome = "Linha Bordadura", Legenda = legendaLinhaBordadura },
                    new InformacaoShapeLinha { Nome = "Linha Teste", Legenda = legendaLinhaTeste }
                });
            }

            if (!ColecaoDeInformacaoShapePolygonMutable.Any())
            {
                ColecaoDeInformacaoShapePolygonMutable = new ObservableCollection<InformacaoShapePoligono>(new[]
                {
                    new InformacaoShapePoligono { Nome = "Bordadura", Legenda = legendaBordadura },
                    new InformacaoShapePoligono { Nome = "Pintura", Legenda = legendaPintarTrajetoria },
                    new InformacaoShapePoligono { Nome = "PoligonosKdTree", Legenda = legendaPintarPoligonosKdTree }
                });
            }
        }

        #region Metodos privados de resetar variaveis e Tiro Reto

        /// <summary>
        /// async void, and not awaited by its caller. It empties the AB, guide and follow groups,
        /// zeroes both points, resets the shared fields, and then sends an AB line of
        /// GeoPolyLine2D.Zero when a controller exists.
        /// </summary>
        private async void ApagarLinhas()
        {
            ColecaoDeInformacaoShapeLinhaMutable[(int)IndexLinha.LinhaAb] = new InformacaoShapeLinha
            {
                Nome = "Linha AB",
                Legenda = legendaLinhaAb
            };
            ColecaoDeInformacaoShapeLinhaMutable[(int)IndexLinha.LinhasGuia] = new InformacaoShapeLinha
            {
                Nome = "Linhas Guia",
                Legenda = legendaLinhasGuia
            };
            ColecaoDeInformacaoShapeLinhaMutable[(int)IndexLinha.LinhaASeguir] = new InformacaoShapeLinha
            {
                Nome = "Linha to follow",
                Legenda = legendaLinhaASeguir
            };
            PontoA = Position2D.Zero;
            PontoB = Position2D.Zero;
            ResetVariables();

            if (Controlador != null)
            {
                var comandoCriarLinhaAb = new ComandoVeiculoCriarLinhaAb(Controlador.Identidade.IdentidadeDispositivo, Controlador.Identidade, GeoPolyLine2D.Zero);
                await Bus.Send(comandoCriarLinhaAb).WithSync();
            }
        }

        private void SetDataBarraDeLuzToZero()
        {
            DistanceToLine = 0;
            ArrowOn = 0;
            LineNumber = 0;
        }

        /// <summary>
        /// Leaves zeroLineIndex and curvaLivreCriada unchanged; callers that need those reset do it
        /// themselves.
        /// </summary>
        private void ResetVariables()
        {
            linhaPintada = string.Empty;
            todasAsLinhasGuia.Clear();
            Recording = false;
            currentSelectedLineIndex = 0;
            SetDataBarraDeLuzToZero();
        }

        #endregion 

        #region Comandos

        /// <summary>
        /// Draws a saved line again by sending its stored curve as a new AB line. linhaPintada is
        /// assigned after ResetVariables because that call empties it. The free-curve flag follows
        /// the saved name (case-insensitive CurvaLivre), so the next guide-line events use the
        /// matching window.
        /// </summary>
        private async Task FuncaoComandoPintarLinhaAbGuardadaSelecionada()
        {
            if (Controlador is null || LinhasAbGuardadas.Count == 0 || string.IsNullOrEmpty(LinhaAbGuardadaSelecionada) || LinhaAbGuardadaSelecionada.Contains(TipoDeLinha.Indefinido.ToString(), StringComparison.InvariantCulture)) return;

            ResetVariables();
            linhaPintada = LinhaAbGuardadaSelecionada;

            var linhaAb = informacaoLinhasAbGuardadas.Curvas.First(shapeCurva => shapeCurva.Nome == LinhaAbGuardadaSelecionada);

            curvaLivreCriada = linhaAb.Nome.Contains("CurvaLivre", StringComparison.InvariantCultureIgnoreCase);

            await Bus.Send(new ComandoVeiculoCriarLinhaAb(Controlador.Identidade.IdentidadeDispositivo, Controlador.Identidade, linhaAb.Curva)).WithSync();
        }

        private void FuncaoComandoMostrarEsconderBordadura()
        {
            // Only acts when the border group holds at least one polygon; each call flips its
            // visibility.
            if (Controlador is null || !ColecaoDeInformacaoShapePolygonMutable.Any() || !ColecaoDeInformacaoShapePolygonMutable[(int)IndexPolygon.Bordadura].Poligonos.Any()) return;
            ColecaoDeInformacaoShapePolygonMutable[(int)IndexPolygon.Bordadura].Visivel = !ColecaoDeInformacaoShapePolygonMutable[(int)IndexPolygon.Bordadura].Visivel;

        }

        private async Task FuncaoComandoMarcarBandeira()
        {
            // Sends the stored flag position; does nothing while the flag is still
            // Position2D.Zero.
            if (Controlador is null || Bandeira == Position2D.Zero) return;

            var comandoCriarBandeira = new ComandoVeiculoCriarBandeira(Controlador.Identidade.IdentidadeDispositivo, Controlador.Identidade, Bandeira);
            await Bus.Send(comandoCriarBandeira).WithSync();
        }

        private async Task FuncaoComandoVeiculoTrocarBordaduraBuffer()
        {
            if (Controlador is null || BufferBordadura == BufferBordadura.Centro) return;

            bool direita = BufferBordadura == BufferBordadura.Direita;
            var comandoVeiculoTrocarBordaduraBuffer = new ComandoVeiculoTrocarBordaduraBuffer(Controlador.Identidade.IdentidadeDispositivo, Controlador.Identidade, direita);

            BufferBordadura = BufferBordadura.Centro;

            await Bus.Send(comandoVeiculoTrocarBordaduraBuffer).WithSync();
        }

        /// <summary>
        /// async void, so the send is not awaited by the command.
        /// </summary>
        private async void FuncaoComandoMostrarUltimaBandeira()
        {
            if (Controlador is null) return;
            
            var comando = new ComandoVeiculoMostrarUltimaBandeira(Controlador.Identidade.IdentidadeDispositivo, Controlador.Identidade);
            await Bus.Send(comando).WithSync();
        }

        /// <summary>
        /// The line type is recorded only after the send has finished, so a send that throws leaves
        /// the previous type in place.
        /// </summary>
        private async Task FuncaoComandoIniciarRetaAb()
        {
            if (Controlador is null) return;
            var comandoMaquinaDeEstados = new ComandoVeiculoGuiaComandoMaquinaDeEstados(Controlador.Identidade.IdentidadeDispositivo, Controlador.Identidade, ComandoMaquinaDeEstados.IniciarReta);
            await Bus.Send(comandoMaquinaDeEstados).WithSync();
            currentTipoDeLinha = TipoDeLinha.RetaAB;
        }

        private async Task FuncaoComandoIniciarCurvaAb()
        {
            if (Controlador is null) return;
            var comandoMaquinaDeEstados = new ComandoVeiculoGuiaComandoMaquinaDeEstados(Controlador.Identidade.IdentidadeDispositivo, Controlador.Identidade, ComandoMaquinaDeEstados.IniciarCurva);
            await Bus.Send(comandoMaquinaDeEstados).WithSync();
            currentTipoDeLinha = TipoDeLinha.CurvaAB;
        }

        private async Task FuncaoComandoTipoDeLinhaCurvaLivre()
        {
            if (Controlador is null) return;
            // Any recording in progress is marked stopped before the free-curve state is entered.
            Recording = false;
            var comandoMaquinaDeEstados = new ComandoVeiculoGuiaComandoMaquinaDeEstados(Controlador.Identidade.IdentidadeDispositivo, Controlador.Identidade, ComandoMaquinaDeEstados.IniciandoCriacaoCurvaLivre);
            await Bus.Send(comandoMaquinaDeEstados).WithSync();
            currentTipoDeLinha = TipoDeLinha.CurvaLivre;
        }

        private async Task FuncaoComandoCancelar()
        {
            if (Controlador is null) return;
            var comandoMaquinaDeEstados = new ComandoVeiculoGuiaComandoMaquinaDeEstados(Controlador.Identidade.IdentidadeDispositivo, Controlador.Identidade, ComandoMaquinaDeEstados.Cancelar);
            await Bus.Send(comandoMaquinaDeEstados).WithSync();
            Recording = false;
            CriandoBordadura = false;
        }

        /// <summary>
        /// For any type other than a free curve, the free-curve window is turned off and the drawn
        /// AB, guide and follow groups are cleared after A is sent. ResetVariables runs for every
        /// type, which also sets Recording false.
        /// </summary>
        private async Task FuncaoComandoMarcarPontoA()
        {
            if (Controlador is null) return;

            if(currentTipoDeLinha != TipoDeLinha.CurvaLivre)
            {                
                curvaLivreCriada = false;
            }

            var comandoMaquinaDeEstados = new ComandoVeiculoGuiaComandoMaquinaDeEstados(Controlador.Identidade.IdentidadeDispositivo, Controlador.Identidade, ComandoMaquinaDeEstados.MarcarA);
            await Bus.Send(comandoMaquinaDeEstados).WithSync();

            if (ColecaoDeInformacaoShapeLinhaMutable.Any() && currentTipoDeLinha != TipoDeLinha.CurvaLivre)
            {
                ColecaoDeInformacaoShapeLinhaMutable[(int)IndexLinha.LinhaAb] = new InformacaoShapeLinha
                {
                    Nome = "Linha AB",
                    Legenda = legendaLinhaAb
                };
                ColecaoDeInformacaoShapeLinhaMutable[(int)IndexLinha.LinhasGuia] = new InformacaoShapeLinha
                {
                    Nome = "Linhas Guia",
                    Legenda = legendaLinhasGuia
                };
                ColecaoDeInformacaoShapeLinhaMutable[(int)IndexLinha.LinhaASeguir] = new InformacaoShapeLinha
                {
                    Nome = "Linha to follow",
                    Legenda = legendaLinhaASeguir
                };
            }
            ResetVariables();
        }

        private async Task FuncaoComandoMarcarPontoB()
        {
            if (Controlador is null) return;

            var comandoMaquinaDeEstados = new ComandoVeiculoGuiaComandoMaquinaDeEstados(Controlador.Identidade.IdentidadeDispositivo, Controlador.Identidade, ComandoMaquinaDeEstados.MarcarB);
            await Bus.Send(comandoMaquinaDeEstados).WithSync();
        }

        /// <summary>
        /// Sends the border start with a side offset of half the implement width. Example: four
        /// sections of 3 m give 12 m, so Esquerda sends -6 m, Direita +6 m and Centro 0.
        /// </summary>
        private async Task FuncaoComandoIniciarBordadura()
        {
            if (Controlador is null) return;

            larguraImplemento = new Length.Metre(Controlador.ConfiguracaoControlador.SessaoDeTrabalho.Secoes.Sum(x => x.Largura.Value));
            var deslocamento = Length.Metre.Zero;
            switch (BufferBordadura)
            {
                case BufferBordadura.Esquerda:
                    deslocamento = -larguraImplemento / 2;
                    break;
                case BufferBordadura.Direita:
                    deslocamento = larguraImplemento / 2;
                    break;
            }

            var comandoIniciarBordadura = new ComandoVeiculoIniciarBordadura(Controlador.Identidade.IdentidadeDispositivo, Controlador.Identidade, deslocamento);
            await Bus.Send(comandoIniciarBordadura).WithSync();
            BordaduraPausada = false;
        }

        private async Task FuncaoComandoFecharBordadura()
        {
            if (Controlador is null) return;
            var comandoMaquinaDeEstados = new ComandoVeiculoGuiaComandoMaquinaDeEstados(Controlador.Identidade.IdentidadeDispositivo, Controlador.Identidade, ComandoMaquinaDeEstados.FecharBordadura);
            await Bus.Send(comandoMaquinaDeEstados).WithSync();
            BordaduraPausada = false;
        }

        /// <summary>
        /// After the cancel is sent, the border line group is replaced by an empty one with only
        /// its legend, and both border flags are cleared.
        /// </summary>
        private async Task FuncaoComandoCancelarBordadura()
        {
            if (Controlador is null) return;

            var comandoMaquinaDeEstados = new ComandoVeiculoGuiaComandoMaquinaDeEstados(Controlador.Identidade.IdentidadeDispositivo, Controlador.Identidade, ComandoMaquinaDeEstados.CancelarBordadura);
            await Bus.Send(comandoMaquinaDeEstados).WithSync();

            ColecaoDeInformacaoShapeLinhaMutable[(int)IndexLinha.LinhaBordadura] = new InformacaoShapeLinha { Legenda = legendaLinhaBordadura };
            CriandoBordadura = false;
            BordaduraPausada = false;
        }

        /// <summary>
        /// First press: sets Recording, sends the start mark, and zeroes the selection and light
        /// bar. Second press: sets curvaLivreCriada before the finish command goes out, so the
        /// following guide-line events use the three-line window.
        /// </summary>
        private async Task FuncaoComandoGravarCurvaLivre()
        {
            if (Controlador is null) return;

            Recording = !Recording;

            if (Recording)
            {
                var comandoMaquinaDeEstados = new ComandoVeiculoGuiaComandoMaquinaDeEstados(Controlador.Identidade.IdentidadeDispositivo, Controlador.Identidade, ComandoMaquinaDeEstados.MarcarInicioCurvaLivre);
                await Bus.Send(comandoMaquinaDeEstados).WithSync();

                currentSelectedLineIndex = 0;
                SetDataBarraDeLuzToZero();

                criandoLinha = true;
            }
            else
            {
                curvaLivreCriada = true;
                var comandoMaquinaDeEstados = new ComandoVeiculoGuiaComandoMaquinaDeEstados(Controlador.Identidade.IdentidadeDispositivo, Controlador.Identidade, ComandoMaquinaDeEstados.FinalizarCriacaoCurvaLivre);
                await Bus.Send(comandoMaquinaDeEstados).WithSync();
                criandoLinha = false;
            }
        }

        private async Task FuncaoComandoIniciarMenuBordadura()
        {
            if (Controlador is null) return;

            // Both border flags are cleared before the menu state is requested.
            CriandoBordadura = false;
            BordaduraPausada = false;
            var comandoMaquinaDeEstados = new ComandoVeiculoGuiaComandoMaquinaDeEstados(Controlador.Identidade.IdentidadeDispositivo, Controlador.Identidade, ComandoMaquinaDeEstados.IniciarMenuBordadura);
            await Bus.Send(comandoMaquinaDeEstados).WithSync();
        }

        /// <summary>
        /// The same PausarBordadura command is sent for pause and resume; only the local flag,
        /// flipped before the send, tells them apart.
        /// </summary>
        private async Task FuncaoComandoPausarDespausarGravacao()
        {
            if (Controlador is null) return;

            var comandoMaquinaDeEstados = new ComandoVeiculoGuiaComandoMaquinaDeEstados(Controlador.Identidade.IdentidadeDispositivo, Controlador.Identidade, ComandoMaquinaDeEstados.PausarBordadura);
            BordaduraPausada = !BordaduraPausada;

            await Bus.Send(comandoMaquinaDeEstados).WithSync();
        }

        private async void FuncaoComandoImportarBordadura(object obj)
        {
            if (Controlador is null) return;
            if (obj is not GeoPolygon2D geoPolygon2D) return;

            var comando = new ComandoVeiculoCriarBordadura(
                Controlador.Identidade.IdentidadeDispositivo,
                Controlador.Identidade, false, false, geoPolygon2D);

            await Bus.Send(comando).WithSync();
        }

        private async void FuncaoComandoImportarLinhas(object obj)
        {
            if (Controlador is null)
                return;

            if (obj is not GeoPolyLine2D[] lines)
                return;

            // The lines are passed as a new collection built from the array, with hasPattern set
            // to true.
            var comando = new ComandoVeiculoImportarLinhas(Identidade.IdentidadeDispositivo, Identidade, [.. lines], hasPattern: true);

            await Bus.Send(comando).WithSync();
        }

        private async Task FuncaoComandoAlinharTiroReto()
        {
            // Needs a controller and a sensor heading.
            if (Controlador == null || !Sensores.Heading.HasValue) return;

            var pos1 = Controlador.StatusControlador.Posicao;
            // B lies 25 m from the vehicle's current position along the heading on a rhumb line,
            // and A is that position.
            var pos2 = pos1.RhumbDestinationPoint(new Length.Metre(25), Sensores.Heading.Value);

            var newLine = new GeoPolyLine2D(pos1, pos2);
            curvaLivreCriada = false;

            var comandoCriarLinhaAb = new ComandoVeiculoCriarLinhaAb(Controlador.Identidade.IdentidadeDispositivo, Controlador.Identidade, newLine);

            await Bus.Send(comandoCriarLinhaAb).WithSync();

            // The points are set only after the send completes.
            PontoA = pos1;
            PontoB = pos2;
        }

        private void FuncaoComandoAbrirBussolaTiroRecto()
        {
            if (Controlador == null || !Sensores.Heading.HasValue) return;

            // In perspective mode the compass stays hidden; otherwise it opens with its angle
            // seeded from the current heading.
            if (PerspectiveMode)
            {
                IsBussolaVisible = false;
            }
            else
            {
                IsBussolaVisible = true;
                TiroRetoAngle = (float)Sensores.Heading.Value.Value;
            }
        }

        private async Task FuncaoComandoFecharBussolaTiroRecto(object? criarLinha)
        {
            if (Controlador == null) return;
            // A null parameter counts as false, so the compass only closes and no line is made.
            if (criarLinha == null) criarLinha = false;

            IsBussolaVisible = false;

            if (!(bool)criarLinha) return;

            // The 25 m segment along TiroRetoAngle is extended by 100000 m before being sent as
            // the AB line.
            var distanciaExtensao = new Length.Metre(100000);

            var pos1 = Controlador.StatusControlador.Posicao;
            var pos2 = pos1.RhumbDestinationPoint(new Length.Metre(25), new Solribex.Mathematics.Model.Dimensions.PlaneAngle.ArcDegree(TiroRetoAngle));

            var currentLinhaTiroReto = new GeoPolyLine2D(pos1, pos2).Extend(distanciaExtensao, true);

            // Drawn line groups are cleared unless the current type is a free curve.
            if (ColecaoDeInformacaoShapeLinhaMutable.Any() && !(currentTipoDeLinha == TipoDeLinha.CurvaLivre))
            {
                ColecaoDeInformacaoShapeLinhaMutable[(int)IndexLinha.LinhaAb] = new InformacaoShapeLinha
                {
                    Nome = "Linha AB",
                    Legenda = legendaLinhaAb
                };
                ColecaoDeInformacaoShapeLinhaMutable[(int)IndexLinha.LinhasGuia] = new InformacaoShapeLinha
                {
                    Nome = "Linhas Guia",
                    Legenda = legendaLinhasGuia
                };
                ColecaoDeInformacaoShapeLinhaMutable[(int)IndexLinha.LinhaASeguir] = new InformacaoShapeLinha
                {
                    Nome = "Linha to follow",
                    Legenda = legendaLinhaASeguir
                };
            }

            curvaLivreCriada = false;
            var comandoCriarLinhaAb = new ComandoVeiculoCriarLinhaAb(Controlador.Identidade.IdentidadeDispositivo, Controlador.Identidade, currentLinhaTiroReto);

            await Bus.Send(comandoCriarLinhaAb).WithSync();
        }

        private async Task FuncaoComandoRealinharZero()
        {
            if (Controlador is null) return;

            // Sends only the Zero direction, with no line, and does not need stored guide lines.
            var comandoRealinhar = new ComandoVeiculoRealinhar(Controlador.Identidade.IdentidadeDispositivo, Controlador.Identidade, DirecaoDeRealinhamento.Zero, GeoPolyLine2D.Zero);
            await Bus.Send(comandoRealinhar).WithSync();

        }

        private async Task FuncaoComandoRealinharCentro()
        {
            if (Controlador is null || todasAsLinhasGuia.Count == 0) return;

            // Sends the followed guide line by its stored index as the line to realign to.
            var comandoRealinhar = new ComandoVeiculoRealinhar(Controlador.Identidade.IdentidadeDispositivo, Controlador.Identidade, DirecaoDeRealinhamento.Atual, todasAsLinhasGuia[currentSelectedLineIndex]);
            await Bus.Send(comandoRealinhar).WithSync();
        }

        private async Task FuncaoComandoRealinharDireita()
        {
            if (Controlador is null || todasAsLinhasGuia.Count == 0) return;

            var comandoRealinhar = new ComandoVeiculoRealinhar(Controlador.Identidade.IdentidadeDispositivo, Controlador.Identidade, DirecaoDeRealinhamento.Direita, GeoPolyLine2D.Zero);
            await Bus.Send(comandoRealinhar).WithSync();
        }

        private async Task FuncaoComandoRealinharEsquerda()
        {
            if (Controlador is null || todasAsLinhasGuia.Count == 0) return;

            var comandoRealinhar = new ComandoVeiculoRealinhar(Controlador.Identidade.IdentidadeDispositivo, Controlador.Identidade, DirecaoDeRealinhamento.Esquerda, GeoPolyLine2D.Zero);
            await Bus.Send(comandoRealinhar).WithSync();
        }

        private async Task FuncaoComandoRealinharBordaduraCentro()
        {
            // Border realignments need a selected job whose contour holds no point equal to
            // Position2D.Zero.
            if (Controlador is null || TrabalhoSelecionado is null || TrabalhoSelecionado.Contorno.GeoPolyLine2D.Points.Any(x => x == Position2D.Zero)) return;

            // Sends the contour without the point at index Length − 1.
            var polyline = TrabalhoSelecionado.Contorno.GeoPolyLine2D.RemovePointAt(TrabalhoSelecionado.Contorno.GeoPolyLine2D.Length - 1);
            var comandoRealinhar = new ComandoVeiculoRealinhar(Controlador.Identidade.IdentidadeDispositivo, Controlador.Identidade, DirecaoDeRealinhamento.Atual, polyline);
            await Bus.Send(comandoRealinhar).WithSync();
        }

        private async Task FuncaoComandoRealinharBordaduraFrente()
        {
            if (Controlador is null || TrabalhoSelecionado is null || TrabalhoSelecionado.Contorno.GeoPolyLine2D.Points.Any(x => x == Position2D.Zero)) return;

            var comandoRealinhar = new ComandoVeiculoRealinhar(Controlador.Identidade.IdentidadeDispositivo, Controlador.Identidade, DirecaoDeRealinhamento.Frente, GeoPolyLine2D.Zero);
            await Bus.Send(comandoRealinhar).WithSync();
        }

        private async Task FuncaoComandoRealinharBordaduraTraz()
        {
            if (Controlador is null || TrabalhoSelecionado is null || TrabalhoSelecionado.Contorno.GeoPolyLine2D.Points.Any(x => x == Position2D.Zero)) return;

            var comandoRealinhar = new ComandoVeiculoRealinhar(Controlador.Identidade.IdentidadeDispositivo, Controlador.Identidade, DirecaoDeRealinhamento.Traz, GeoPolyLine2D.Zero);
            await Bus.Send(comandoRealinhar).WithSync();
        }

        private async Task FuncaoComandoRealinharBordaduraEsquerda()
        {
            if (Controlador is null || TrabalhoSelecionado is null || TrabalhoSelecionado.Contorno.GeoPolyLine2D.Points.Any(x => x == Position2D.Zero)) return;

            var comandoRealinhar = new ComandoVeiculoRealinhar(Controlador.Identidade.IdentidadeDispositivo, Controlador.Identidade, DirecaoDeRealinhamento.Esquerda, GeoPolyLine2D.Zero);
            await Bus.Send(comandoRealinhar).WithSync();
        }

        private async Task FuncaoComandoRealinharBordaduraDireita()
        {
            if (Controlador is null || TrabalhoSelecionado is null || TrabalhoSelecionado.Contorno.GeoPolyLine2D.Points.Any(x => x == Position2D.Zero)) return;

            var comandoRealinhar = new ComandoVeiculoRealinhar(Controlador.Identidade.IdentidadeDispositivo, Controlador.Identidade, DirecaoDeRealinhamento.Direita, GeoPolyLine2D.Zero);
            await Bus.Send(comandoRealinhar).WithSync();
        }

        private async void FuncaoComandoManobraEsquerda()
        {
            if (Controlador is null) return;

            // false here and true in the right-hand command select the side of the manoeuvre.
            var comando = new ComandoVeiculoManobra(Controlador.Identidade.IdentidadeDispositivo, Controlador.Identidade, false);
            await Bus.Send(comando).WithSync();
        }

        private async void FuncaoComandoManobraDireita()
        {
            if (Controlador is null) return;

            var comando = new ComandoVeiculoManobra(Controlador.Identidade.IdentidadeDispositivo, Controlador.Identidade, true);
            await Bus.Send(comando).WithSync();

        }

        /// <summary>
        /// async void. The deletion is sent first. If the removed name is the painted one, the
        /// free-curve flag is cleared when the name contains Livre (case-sensitive), and
        /// ApagarLinhas erases the drawn lines without being awaited. The name is then dropped from
        /// the local list.
        /// </summary>
        private async void FuncaoComandoRemoverLinhaGuardadaSelecionada()
        {
            if (Controlador == null || LinhaAbGuardadaSelecionada is null) return;

            var comando = new ComandoVeiculoApagarLinhaGuardada(Controlador.Identidade.IdentidadeDispositivo, Controlador.Identidade, LinhaAbGuardadaSelecionada);
            await Bus.Send(comando).WithSync();

            if (LinhaAbGuardadaSelecionada == linhaPintada)
            {
                if(linhaPintada.Contains("Livre", StringComparison.InvariantCulture))
                {
                    curvaLivreCriada = false;
                }

                ApagarLinhas();
            }

            LinhasAbGuardadas.Remove(LinhaAbGuardadaSelecionada);

        }

        #endregion

        #region Eventos

        private Task FuncaoEventoApontamentoAlarmeAlterada(ApontamentoAlarmeAlterada<SensoresVeiculo> notification, CancellationToken cancellationtoken)
        {
            // Alarms for another device or another application type are ignored.
            if (Controlador is null || notification.ApontamentoAlarme.Identidade.IdentidadeDispositivoAplicando.IdentidadeDispositivo != Controlador.Identidade.IdentidadeDispositivo || notification.ApontamentoAlarme.Identidade.IdentidadeDispositivoAplicando.IdentidadeTipoAplicacao != IdentidadeTipoAplicacao) return Task.CompletedTask;

            // The list change and popup run later on SynchronizationContext; the handler returns
            // without waiting for them.
            SynchronizationContext.Post(_ =>
            {
                ListaApontamentoAlarmes.Add(notification.ApontamentoAlarme.CriarApontamentoAlarme());
                ShowPopupAlarme?.Invoke(notification);
            }, null);

            return Task.CompletedTask;
        }

        private Task FuncaoEventoApontamentoAlarmeResumidoAlterada(ApontamentoAlarmeResumidoAlterada<SensoresVeiculo> notification, CancellationToken cancellationtoken)
        {
            // Same device and application-type filter as the full alarm handler.
            if (Controlador is null || notification.ApontamentoAlarmeResumido.Identidade.IdentidadeDispositivoAplicando.IdentidadeDispositivo != Controlador.Identidade.IdentidadeDispositivo || notification.ApontamentoAlarmeResumido.Identidade.IdentidadeDispositivoAplicando.IdentidadeTipoAplicacao != IdentidadeTipoAplicacao) return Task.CompletedTask;

            SynchronizationContext.Post(_ =>
            {
                ListaApontamentoAlarmesResumido.Add(notification.ApontamentoAlarmeResumido.CriarApontamentoAlarmeResumido());
                ShowPopupAlarmeResumido?.Invoke(notification);
            }, null);

            return Task.CompletedTask;
        }


        /// <summary>
        /// Positions of the line groups; they must match the order in which InitializeCollections
        /// builds the line collection.
        /// </summary>
        private enum IndexLinha
        {
            LinhaAb = 0,
            LinhasGuia = 1,
            LinhaASeguir = 2,
            LinhaBordadura = 3,
            LinhaTeste = 4
        }

        private enum IndexPontos
        {
            PontosAb = 0,
            PontosTest = 1,
            PontosBordadura = 2
        }

        /// <summary>
        /// Positions of the polygon groups, matching the order in InitializeCollections: Bordadura
        /// 0, Pintura 1, PoligonosKdTree 2.
        /// </summary>
        private enum IndexPolygon
        {
            Bordadura = 0,
            Pintura = 1,
            PoligonosKdTree = 2
        }

        /// <summary>
        /// Recebe o pedido de bordadura não criada
        /// </summary>
        private Task FuncaoEventoVeiculoBordaduraNaoCriada(EventoVeiculoBordaduraCriadaNaoCriada notification, CancellationToken cancellationtoken)
        {
            // Both outcomes run on SynchronizationContext: a true flag raises NotifyBoraduraCriada
            // and stops, and a false flag shows the not-created popup.
            SynchronizationContext.Post(_ =>
            {
                if (notification.BordaduraCriada)
                {
                    NotifyBoraduraCriada?.Invoke();
                    return;
                }

                ShowPopupBordaduraNaoCriada?.Invoke();
            }, null);

            return Task.CompletedTask;
        }

        #endregion
    }
}
