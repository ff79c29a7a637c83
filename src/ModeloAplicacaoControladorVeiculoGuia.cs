/*
 * Drives a vehicle guidance screen. Operator commands become bus messages that ask the controller
 * to create AB lines, free curves, border contours, realignments and manoeuvres, and the bus
 * events that come back become map layers and light-bar values. Three observable layer collections
 * have their slots addressed through the private IndexLinha, IndexPolygon and IndexPontos enums,
 * so InitializeCollections must fill them before any handler writes a slot. Handlers switch to the
 * stored SynchronizationContext before touching bound state. The guide-line list, the selected and
 * zero line indexes and the free-curve and imported-pattern flags are shared: creation events fill
 * them, selection events read them to pick the lines drawn, and the realign commands read them to
 * pick a reference line.
 */
namespace Solribex.Maquina.Controladores.ModeloAplicacao.Veiculo
{
	using Solribex.Maquina.Mensagens.ModuloCapacidade.Trabalhos.Eventos;
	using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Controladores;
	using Solribex.Maquina.Controladores.Mensagens;
	using Solribex.Maquina.Controladores.Mensagens.Controladores;
	using Solribex.Maquina.Controladores.Mensagens.Controladores.Eventos;
	using Solribex.Maquina.Controladores.Mensagens.Indicadores;
	using Solribex.Maquina.Controladores.Mensagens.Veiculo;
	using Solribex.Maquina.Controladores.Mensagens.Veiculo.ControlandoVeiculoGuia;
	using Solribex.Maquina.Controladores.Mensagens.Veiculo.Enum;
	using Solribex.Maquina.Controladores.Mensagens.Veiculo.Eventos;
	using Solribex.Maquina.Cadastro.DominioControlador.Mensagens;
	using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.Controladores;
	using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloVeiculo.Indicadores;
	using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloVeiculo.Sensores;
	using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.TelemetriasContinua;
	using Solribex.Maquina.Mensagens.ModuloCapacidade.Trabalhos;
	using Solribex.Maquina.Mensagens.ModuloCapacidade.Trabalhos.Dados;
	using Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDeTrabalho.Dados;
	using Solribex.Maquina.Mensagens.ModuloControlador.TiposControlador.Dados;
	using Solribex.Framework.Aplicacao.Messaging;
	using Solribex.Mathematics.Model.Drawing;
	using Solribex.Mathematics.Model.Dimensions.PlaneAngle;
	using Solribex.Mathematics.Model.Geographic;
	using Solribex.Mathematics.Model.Geometry.DoublePrecision;
	using Solribex.Mathematics.Model.TimeDate;
	using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Trabalhos.Dados;
	using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloVeiculo.Dados;
	using Solribex.Maquina.Mensagens.ModuloCapacidade.Indicadores.Dados;
	using Solribex.Mathematics.Infraestrutura.Shapefile;
	using System;
	using System.Collections.ObjectModel;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.IO;
	using System.Linq;
	using System.Threading;
	using System.Threading.Tasks;
	using System.Windows.Input;
	using Solribex.Mathematics.Model.GeoMapping;
	using Solribex.Mathematics.Model.Dimensions.Length;
	using Solribex.Mathematics.Model.Dimensions.Speed;
	using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Trabalhos;
	using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloVeiculo.Sensores;
	using Solribex.Maquina.Mensagens.ModuloControlador.Veiculo;
	using Solribex.Maquina.Mensagens.ModuloCapacidade.Veiculo.Indicadores;
	using Solribex.Maquina.Mensagens.ModuloBase;
	using Solribex.Presentation.View;
	using Solribex.Presentation.View.XamarinForms;
	using Solribex.Threading;

	/// <summary>
	/// Specialises the base vehicle application model: each lifecycle hook below forwards to a
	/// generic base method closed over AvisosVeiculoGuia, and ComandoVeiculo exposes the guidance
	/// command held here.
	/// </summary>
	public class ModeloAplicacaoControladorVeiculoGuia : ModeloAplicacaoControladorVeiculo
	{
		#region Fields

		/// <summary>
		/// Holds every bus handler registration made in the constructor as one disposable
		/// container.
		/// </summary>
		private readonly IDisposable disposable;
		/// <summary>
		/// Index into todasAsLinhasGuia of the line being followed; FuncaoComandoRealinharCentro
		/// reads the line at this index. ResetVariables and the start of a free-curve recording set
		/// it back to 0.
		/// </summary>
		private int currentSelectedLineIndex = 0;
		/// <summary>
		/// Kept with currentSelectedLineIndex so a selection event that repeats both values is
		/// ignored, and used to derive LineNumber as selected minus zero, e.g. 7 - 5 = 2.
		/// </summary>
		private int zeroLineIndex = 0;
		/// <summary>
		/// Set by the line-type commands and passed on in later create-line commands;
		/// FuncaoComandoMarcarPontoA only sends a command when this is LinhaReta or LinhaCurva.
		/// </summary>
		private TipoDeLinha currentTipoDeLinha = TipoDeLinha.Nenhum;
		/// <summary>
		/// Set true when point A is marked or free-curve recording starts, and false when recording
		/// stops.
		/// </summary>
		private bool criandoLinha = false;
		/// <summary>
		/// When true, selection events draw a window of about one line on each side of the selected
		/// line instead of three; it is set when a LinhaCurvaLivre line is created or a recording
		/// ends.
		/// </summary>
		private bool curvaLivreCriada = false;
		/// <summary>
		/// True between a start and a finish of border recording; it blocks a second start and
		/// changes what FuncaoComandoMostrarEsconderBuffer does.
		/// </summary>
		private bool recordingBordadura;
		/// <summary>
		/// Flipped on each pause command and sent with the current recording flag.
		/// </summary>
		private bool bordaduraPausada;
		/// <summary>
		/// When true, selection events draw every guide line instead of a window around the
		/// selected one; set after a successful line import and cleared by ResetVariables and by
		/// free-curve recording.
		/// </summary>
		private bool linhasPatternImportadas = false;
		private OpenShapeFileDialog openShapeFileDialog;
		private int currentContornoIndex = 0;
		private Collection<GeoPolygon2D> contornosComOffset = new();
		/// <summary>
		/// Full guide-line list from the last EventoVeiculoLinhasGuiaCriadas; the drawn windows are
		/// sliced from it, and while it is empty selection events and the centre, left and right
		/// realign commands do nothing.
		/// </summary>
		private List<GeoPolyLine2D> todasAsLinhasGuia = new();
		/// <summary>
		/// Saved curves from the last non-empty EventoVeiculoLinhasAbSalvas; their names are
		/// mirrored into LinhasAbGuardadas and a selected name is looked up here.
		/// </summary>
		private InformacaoCurvaAB informacaoLinhasAbGuardadas = new();

		#region Estilos das Linhas/Poligonos

		/// <summary>
		/// Reassigned with the same colour and stroke by FuncaoEventoVeiculoLinhaAbCriada, so the
		/// follow-line layers built after that use the new instance.
		/// </summary>
		private LegendWithPaint legendaLinhaASeguir = new LegendaFixa(Colors.Red, new Paint(0.6f, Colors.Red));
		private LegendWithPaint legendaLinhasGuia = new LegendaFixa(Colors.Black, new Paint(0.6f, new Color(50, 50, 50)));
		private LegendWithPaint legendaLinhaAb = new LegendaFixa(Colors.Orange, new Paint(1.7f, Colors.Orange));
		private LegendWithPaint legendaLinhaBordadura = new LegendaFixa(Colors.Purple, new Paint(1f, Colors.Purple));
		private LegendWithPaint legendaBordadura = new LegendaFixa(new Color(70, 150, 70, 0), new Paint(1f, new Color(70, 150, 70, 0), isFilled: true));
		private LegendWithPaint legendaPontoDeslocaBordadura = new LegendaFixa(new Color(80, 165, 42, 42), new Paint(2f, new Color(80, 165, 42, 42)));
		private LegendWithPaint legendaPintarTrajetoria = new LegendaFixa(new Color(80, 120, 151, 32), new Paint(0f, new Color(0, 120, 151, 32), true));
		private LegendWithPaint legendaPontosTeste = new LegendaFixa(Colors.Blue, new Paint(1f, Colors.Blue));
		private LegendWithPaint legendaLinhaTeste = new LegendaFixa(Colors.Purple, new Paint(1.1f, Colors.Red));

		#endregion Estilos das Linhas/Poligonos

		/// <summary>
		/// Layer of the active section polygons; FuncaoTelemetriaContinuaAlterada refills it and
		/// places it in the Pintura slot, and InitializeCollections replaces it with a layer
		/// holding one empty polygon.
		/// </summary>
		private InformacaoShapePoligono contornoSecao = new InformacaoShapePoligono();

		private SolribexEpochDateTime timerInvalidateDraw = SolribexEpochDateTime.Now;
		private SolribexEpochDateTime timerPintarTrayetoria = SolribexEpochDateTime.Now;

		#region Enums

		/// <summary>
		/// Slot positions in ColecaoDeInformacaoShapeLinhaMutable; the order must match the five
		/// entries InitializeCollections creates. Some handlers write the literal indexes 0, 1 and
		/// 2, which are LinhaAb, LinhasGuia and LinhaToFollow.
		/// </summary>
		private enum IndexLinha
		{
			LinhaAb,
			LinhasGuia,
			LinhaToFollow,
			LinhaBordadura,
			LinhaTeste
		}

		/// <summary>
		/// Slot positions in ColecaoDeInformacaoShapePolygonMutable, matching the two entries
		/// InitializeCollections creates.
		/// </summary>
		private enum IndexPolygon
		{
			Bordadura,
			Pintura
		}

		/// <summary>
		/// Slot positions in ColecaoDeInformacaoShapePontoMutable, matching the three entries
		/// InitializeCollections creates.
		/// </summary>
		private enum IndexPontos
		{
			PontosAb,
			PontosTest,
			PontosBordadura
		}

		#endregion Enums

		#endregion Fields

		#region Constructors

		/// <summary>
		/// Binds each public command to its handler, fills the layer collections and then
		/// subscribes to the bus events that feed them.
		/// </summary>
		public ModeloAplicacaoControladorVeiculoGuia(Bus bus, MessageDialog messageDialog, SynchronizationContext synchronizationContext) : base(bus, messageDialog, synchronizationContext)
		{
			ComandoAtualGuia = new ComandoVeiculoGuia();
			ComandoTipoDeLinhaRetaAb = new SynchronizedCommand(FuncaoComandoTipoDeLinhaRetaAb);
			ComandoTipoDeLinhaCurvaAb = new SynchronizedCommand(FuncaoComandoTipoDeLinhaCurvaAb);

			ComandoTipoDeLinhaCurvaLivre = new SynchronizedCommand(FuncaoComandoTipoDeLinhaCurvaLivre);
			ComandoMarcarPontoA = new SynchronizedCommand(FuncaoComandoMarcarPontoA);
			ComandoMarcarPontoB = new SynchronizedCommand(FuncaoComandoMarcarPontoB);
			ComandoGravarCurvaLivre = new SynchronizedCommand(FuncaoComandoGravarCurvaLivre);

			ComandoAlinharTiroReto = new SynchronizedCommand(FuncaoComandoAlinharTiroReto);
			ComandoAbrirBussolaTiroRecto = new SynchronizedCommand(FuncaoComandoAbrirBussolaTiroRecto);
			ComandoFecharBussolaTiroRecto = new SynchronizedCommand(FuncaoComandoFecharBussolaTiroRecto);

			ComandoExibirTipoDeLinha = new SynchronizedCommand(FuncaoComandoExhibirTipoDeLinha);

			ComandoRealinharCentro = new SynchronizedCommand(FuncaoComandoRealinharCentro);
			ComandoRealinharDireita = new SynchronizedCommand(FuncaoComandoRealinharDireita);
			ComandoRealinharEsquerda = new SynchronizedCommand(FuncaoComandoRealinharEsquerda);
			ComandoRealinharZero = new SynchronizedCommand(FuncaoComandoRealinharZero);

			ComandoIniciarBordadura = new SynchronizedCommand(FuncaoComandoIniciarBordadura);
			ComandoFinalizarBordadura = new SynchronizedCommand(FuncaoComandoFinalizarBordadura);
			ComandoPausarBordadura = new SynchronizedCommand(FuncaoComandoPausarDespausarBordadura);
			ComandoMostrarEsconderBuffer = new SynchronizedCommand(FuncaoComandoMostrarEsconderBuffer);

			ComandoImportarBordadura = new SynchronizedCommand(FuncaoComandoImportarBordadura);
			ComandoImportarLinhas = new SynchronizedCommand(FuncaoComandoImportarLinhas);

			ComandoPintarLinhaAbGuardadaSelecionada = new SynchronizedCommand(FuncaoComandoPintarLinhaAbGuardadaSelecionada);
			ComandoMostrarEsconderBordadura = new SynchronizedCommand(FuncaoComandoMostrarEsconderBordadura);

			ComandoMarcarBandera = new SynchronizedCommand(FuncaoComandoMarcarBandeira);

			ComandoRealinharBordaduraFrente = new SynchronizedCommand(FuncaoComandoRealinharBordaduraFrente);
			ComandoRealinharBordaduraTraz = new SynchronizedCommand(FuncaoComandoRealinharBordaduraTraz);
			ComandoRealinharBordaduraEsquerda = new SynchronizedCommand(FuncaoComandoRealinharBordaduraEsquerda);
			ComandoRealinharBordaduraDireita = new SynchronizedCommand(FuncaoComandoRealinharBordaduraDireita);
			ComandoRealinharBordaduraCentro = new SynchronizedCommand(FuncaoComandoRealinharBordaduraCentro);

			ComandoTesoura = new SynchronizedCommand(FuncaoComandoTesoura);

			ComandoManobraEsquerda = new SynchronizedCommand(FuncaoComandoManobraEsquerda);
			ComandoManobraDireita = new SynchronizedCommand(FuncaoComandoManobraDireita);

			// Runs before any handler is registered, so an event handled afterwards finds every
			// layer slot it indexes.
			InitializeCollections();

			DisposableContainer disposables = new();
			disposables.Add(Bus.RegisterEventHandler<EventoVeiculoLinhaAbCriada>(FuncaoEventoVeiculoLinhaAbCriada));
			disposables.Add(Bus.RegisterEventHandler<EventoVeiculoLinhasGuiaCriadas>(FuncaoEventoVeiculoLinhasGuiaCriadas));
			disposables.Add(Bus.RegisterEventHandler<EventoVeiculoBordaduraCriada>(FuncaoEventoVeiculoBordaduraCriada));
			disposables.Add(Bus.RegisterEventHandler<EventoVeiculoLinhaSelecionadaMudada>(FuncaoEventoVeiculoLinhaSelecionadaMudada));
			disposables.Add(Bus.RegisterEventHandler<EventoVeiculoLinhasAbSalvas>(FuncaoEventoVeiculoLinhasAbSalvas));
			disposables.Add(Bus.RegisterEventHandler<EventoVeiculoManobraCriada>(FuncaoEventoVeiculoManobraCriada));
			disposables.Add(Bus.RegisterEventHandler<EventoVeiculoPolygonTrajetoriaMudado>(FuncaoEventoVeiculoPolygonTrajetoriaMudado));
			disposables.Add(Bus.RegisterEventHandler<TrabalhoAlterado>(FuncaoTrabalhoAlterado));
			disposables.Add(Bus.RegisterEventHandler<StatusControladorAlterado>(FuncaoStatusControladorAlterado));
			disposables.Add(Bus.RegisterEventHandler<TelemetriaContinuaAlterada<SensoresVeiculo>>(FuncaoTelemetriaContinuaAlterada));

			disposable?.Dispose();
			// From here on the registrations live as long as this container does.
			disposable = disposables;

			// Empty handlers let ApagarLinhas and FuncaoEventoVeiculoLinhaAbCriada invoke these
			// events directly without a null check when nobody has subscribed.
			PontoACriado += delegate { };
			PontoBCriado += delegate { };
			openShapeFileDialog = new XamarinFormsOpenShapeFileDialog();

			// Starts with a zero-size, zero-angle manoeuvre so the bound property is not null
			// before the first EventoVeiculoManobraCriada.
			ManobraInfo = new ManobraInfo(Metre.Zero, false, Position2D.Zero, ArcDegree.Zero, new Paint(Colors.Black));
		}

		#endregion Constructors

		#region Events

		#region PontoCriado

		/// <summary>
		/// Signature of the notifications raised with the position at which a point A or B was set;
		/// Position2D.Zero is passed when the points are cleared.
		/// </summary>
		public delegate void PontoCriado(Position2D posPonto);

		public event PontoCriado PontoACriado;

		public event PontoCriado PontoBCriado;

		#endregion PontoCriado

		#endregion Events

		#region Properties

		/// <summary>
		/// Builds a new identity on each read from the application type identity and a fixed second
		/// argument.
		/// </summary>
		public override IdentidadeTipoControlador IdentidadeTipoControlador => new(IdentidadeTipoAplicacao, 1);

		/// <summary>
		/// Lets the base class send and compare the guidance command through its general vehicle
		/// command type.
		/// </summary>
		public override ComandoVeiculo ComandoVeiculo => ComandoAtualGuia;

		private ComandoVeiculoGuia comandoVeiculoGuia;
		public ComandoVeiculoGuia ComandoAtualGuia
		{
			get => comandoVeiculoGuia;
			private set
			{
				// Skips the notifications when the same command is assigned again; otherwise both
				// property names are raised because ComandoVeiculo reads this value.
				if (Equals(comandoVeiculoGuia, value))
					return;

				comandoVeiculoGuia = value;
				OnPropertyChanged(nameof(ComandoVeiculo));
				OnPropertyChanged(nameof(ComandoAtualGuia));
			}
		}

		public ICommand ComandoTipoDeLinhaRetaAb { get; }

		public ICommand ComandoTipoDeLinhaCurvaAb { get; }

		public ICommand ComandoTipoDeLinhaCurvaLivre { get; }

		public ICommand ComandoMarcarBandera { get; }

		public ICommand ComandoMarcarPontoA { get; }

		public ICommand ComandoMarcarPontoB { get; }

		public ICommand ComandoGravarCurvaLivre { get; }

		public ICommand ComandoAlinharTiroReto { get; }

		public ICommand ComandoAbrirBussolaTiroRecto { get; }

		public ICommand ComandoFecharBussolaTiroRecto { get; }

		/// <summary>
		/// Its handler sets the line type to TipoDeLinha.Nenhum and sends that to the controller
		/// with no points.
		/// </summary>
		public ICommand ComandoExibirTipoDeLinha { get; }

		public ICommand ComandoRealinharCentro { get; }

		public ICommand ComandoRealinharEsquerda { get; }

		public ICommand ComandoRealinharDireita { get; }

		public ICommand ComandoRealinharZero { get; }

		public ICommand ComandoIniciarBordadura { get; }

		public ICommand ComandoFinalizarBordadura { get; }

		public ICommand ComandoMostrarEsconderBordadura { get; }

		/// <summary>
		/// Its handler toggles the pause flag on each run, so the same command pauses and resumes.
		/// </summary>
		public ICommand ComandoPausarBordadura { get; }

		public ICommand ComandoMostrarEsconderBuffer { get; }

		public ICommand ComandoImportarBordadura { get; }

		public ICommand ComandoImportarLinhas { get; }

		public ICommand ComandoPintarLinhaAbGuardadaSelecionada { get; }

		public ICommand ComandoRealinharBordaduraFrente { get; }

		public ICommand ComandoRealinharBordaduraTraz { get; }

		public ICommand ComandoRealinharBordaduraEsquerda { get; }

		public ICommand ComandoRealinharBordaduraDireita { get; }

		public ICommand ComandoRealinharBordaduraCentro { get; }

		public ICommand ComandoManobraEsquerda { get; }

		public ICommand ComandoManobraDireita { get; }

		public ICommand ComandoTesoura { get; }

		/// <summary>
		/// Names of the saved curves, cleared and rebuilt by FuncaoEventoVeiculoLinhasAbSalvas;
		/// FuncaoComandoPintarLinhaAbGuardadaSelecionada finds a curve by exact name match against
		/// these.
		/// </summary>
		public ObservableCollection<string> LinhasAbGuardadas { get; } = new();

		private bool recording;
		/// <summary>
		/// True while a free curve is being recorded; FuncaoComandoGravarCurvaLivre flips it on
		/// each press and ResetVariables sets it false.
		/// </summary>
		public bool Recording
		{
			get => recording;
			private set
			{
				if (recording == value)
					return;

				recording = value;
				OnPropertyChanged();
			}
		}

		private Position2D pontoA;
		/// <summary>
		/// Start of the current line; Position2D.Zero means no point is set. It is also the
		/// end-point input when a free-curve recording stops and the anchor of the UTM zone in
		/// FuncaoComandoMostrarEsconderBuffer.
		/// </summary>
		public Position2D PontoA
		{
			get => pontoA;

			private set
			{
				if (EqualityComparer<Position2D>.Default.Equals(pontoA, value))
					return;

				pontoA = value;
				OnPropertyChanged();
			}
		}

		private Position2D pontoB;
		public Position2D PontoB
		{
			get => pontoB;
			private set
			{
				if (EqualityComparer<Position2D>.Default.Equals(pontoB, value))
					return;

				pontoB = value;
				OnPropertyChanged();
			}
		}

		private bool isBussolaVisible;
		/// <summary>
		/// Opened by FuncaoComandoAbrirBussolaTiroRecto outside perspective mode and closed by
		/// FuncaoComandoFecharBussolaTiroRecto.
		/// </summary>
		public bool IsBussolaVisible
		{
			get => isBussolaVisible;
			set
			{
				if (isBussolaVisible == value)
					return;

				isBussolaVisible = value;
				OnPropertyChanged();
			}
		}

		private float tiroRetoAngle;
		/// <summary>
		/// Heading in degrees for the straight shot; seeded from the heading sensor when the
		/// compass opens and read as an ArcDegree when it closes with a line request.
		/// </summary>
		public float TiroRetoAngle
		{
			get => tiroRetoAngle;
			set
			{
				if (tiroRetoAngle == value)
					return;

				tiroRetoAngle = value;
				OnPropertyChanged();
			}
		}

		private double distanciaAteBandeira;
		public double DistanciaAteBandeira
		{
			get => distanciaAteBandeira;
			set
			{
				if (distanciaAteBandeira == value)
					return;

				distanciaAteBandeira = value;
				OnPropertyChanged();
			}
		}

		private int arrowOn;
		/// <summary>
		/// Light-bar value that line creation and the resets set to 0.
		/// </summary>
		public int ArrowOn
		{
			get => arrowOn;
			set
			{
				if (arrowOn == value)
					return;

				arrowOn = value;
				OnPropertyChanged();
			}
		}

		private int lineNumber;
		/// <summary>
		/// Signed offset of the selected line from the zero line, e.g. selected 3 and zero 5 give
		/// -2.
		/// </summary>
		public int LineNumber
		{
			get => lineNumber;
			set
			{
				if (lineNumber == value)
					return;

				lineNumber = value;
				OnPropertyChanged();
			}
		}

		private bool invalidateDrawBoolean;
		/// <summary>
		/// Set false by each handler before it rewrites a map layer.
		/// </summary>
		public bool InvalidateDrawBoolean
		{
			get => invalidateDrawBoolean;
			set
			{
				if (invalidateDrawBoolean == value)
					return;

				invalidateDrawBoolean = value;
				OnPropertyChanged();
			}
		}

		private float distanceToLine;
		public float DistanceToLine
		{
			get => distanceToLine;
			set
			{
				if (distanceToLine == value)
					return;

				distanceToLine = value;
				OnPropertyChanged();
			}
		}

		private double rotacaoBussola;
		public double RotacaoBussola
		{
			get => rotacaoBussola;
			set
			{
				if (rotacaoBussola == value)
					return;

				rotacaoBussola = value;
				OnPropertyChanged();
			}
		}

		private string linhaAbGuardadaSelecionada = string.Empty;
		/// <summary>
		/// Compared ordinally, so names differing only in case count as a change.
		/// </summary>
		public string LinhaAbGuardadaSelecionada
		{
			get => linhaAbGuardadaSelecionada;
			set
			{
				if (string.Equals(linhaAbGuardadaSelecionada, value, StringComparison.Ordinal))
					return;

				linhaAbGuardadaSelecionada = value;
				OnPropertyChanged();
			}
		}

		private ManobraInfo manobraInfo;
		/// <summary>
		/// Replaced whole on each EventoVeiculoManobraCriada; the equality check skips notifying
		/// when an equal value is assigned.
		/// </summary>
		public ManobraInfo ManobraInfo
		{
			get => manobraInfo;
			set
			{
				if (Equals(manobraInfo, value))
					return;

				manobraInfo = value;
				OnPropertyChanged(nameof(ManobraInfo));
			}
		}

		private ObservableCollection<InformacaoShapePonto> colecaoDeInformacaoShapePontoMutable = new();
		/// <summary>
		/// Point layers, in IndexPontos order; InitializeCollections replaces the whole collection
		/// through this setter, and the equality check compares collection instances.
		/// </summary>
		public ObservableCollection<InformacaoShapePonto> ColecaoDeInformacaoShapePontoMutable
		{
			get => colecaoDeInformacaoShapePontoMutable;
			private set
			{
				if (Equals(ColecaoDeInformacaoShapePontoMutable, value))
					return;

				colecaoDeInformacaoShapePontoMutable = value;
				OnPropertyChanged();
			}
		}

		private ObservableCollection<InformacaoShapeLinha> colecaoDeInformacaoShapeLinhaMutable = new();
		/// <summary>
		/// Line layers, in IndexLinha order; handlers replace single slots, and only
		/// InitializeCollections replaces the collection.
		/// </summary>
		public ObservableCollection<InformacaoShapeLinha> ColecaoDeInformacaoShapeLinhaMutable
		{
			get => colecaoDeInformacaoShapeLinhaMutable;
			private set
			{
				if (Equals(ColecaoDeInformacaoShapeLinhaMutable, value))
					return;

				colecaoDeInformacaoShapeLinhaMutable = value;
				OnPropertyChanged();
			}
		}

		private ObservableCollection<InformacaoShapePoligono> colecaoDeInformacaoShapePolygonMutable = new();
		/// <summary>
		/// Polygon layers, in IndexPolygon order: Bordadura holds the border contour and Pintura
		/// the painted trajectory or section polygons.
		/// </summary>
		public ObservableCollection<InformacaoShapePoligono> ColecaoDeInformacaoShapePolygonMutable
		{
			get => colecaoDeInformacaoShapePolygonMutable;
			private set
			{
				if (Equals(ColecaoDeInformacaoShapePolygonMutable, value))
					return;

				colecaoDeInformacaoShapePolygonMutable = value;
				OnPropertyChanged();
			}
		}

		#endregion Properties

		#region Methods

		/// <summary>
		/// Clears the AB, guide and follow layers, the points and the shared line state, then asks
		/// the controller to clear its line with the current line type and no points. Being async
		/// void, callers cannot await it or observe its exceptions, and the layer collection must
		/// hold at least three slots.
		/// </summary>
		public async void ApagarLinhas()
		{
			await ContextSwitcher.SwitchTo(SynchronizationContext);

			InvalidateDrawBoolean = false;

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
			ColecaoDeInformacaoShapeLinhaMutable[(int)IndexLinha.LinhaToFollow] = new InformacaoShapeLinha
			{
				Nome = "Linha to follow",
				Legenda = legendaLinhaASeguir
			};

			PontoA = Position2D.Zero;
			PontoB = Position2D.Zero;

			// Subscribers learn of the cleared points through the same events that announce new
			// ones, with Position2D.Zero.
			PontoACriado(Position2D.Zero);
			PontoBCriado(Position2D.Zero);

			ResetVariables();

			// The local state is cleared even when no controller is set; only the bus request
			// depends on it.
			if (Controlador != null)
			{
				ComandoVeiculoCriarLinhaAb comando = new(Controlador.Identidade.IdentidadeDispositivo, Controlador.Identidade, currentTipoDeLinha, false,
															 Position2D.Zero, Position2D.Zero, null);

				await Bus.Send(comando).WithSync();
			}
		}

		protected override async Task Inicializar()
		{
			// The && short-circuits, so AlinharComControlador runs only when the first alignment
			// reports true; the result is discarded.
			_ = (await AlinharEntreControladorEModelAplicacao<AvisosVeiculoGuia>())
				&& (await AlinharComControlador<ComandoVeiculoGuia>());
		}

		protected override async Task Finalizar()
		{
			_ = await Finalizar<AvisosVeiculoGuia>().WithSync();
		}

		/// <summary>
		/// This and the following overrides forward to the generic base implementation, fixing its
		/// type argument to AvisosVeiculoGuia.
		/// </summary>
		protected override Task AlterarCorteSecao()
		{
			return AlterarCorteSecao<AvisosVeiculoGuia>();
		}

		protected override Task AlterarComando()
		{
			return AlterarComando(ComandoAtualGuia);
		}

		protected override async Task AlterarStatus()
		{
			// Without a controller there is no status to send.
			if (Controlador == null)
				return;

			_ = await AlterarStatus<AvisosVeiculoGuia>()
				.WithSync();
		}

		protected override Task AlterarStatusSecao(object arg)
		{
			return AlterarStatusSecao<AvisosVeiculoGuia>(arg);
		}

		protected override Task AlterarParametros()
		{
			return AlterarParametros<AvisosVeiculoGuia>();
		}

		protected override Task AlterarContorno()
		{
			return AlterarContorno<AvisosVeiculoGuia>();
		}

		protected override Task AlterarLinha()
		{
			return AlterarLinha<AvisosVeiculoGuia>();
		}

		protected override Task AlterarReta()
		{
			return AlterarReta<AvisosVeiculoGuia>();
		}

		protected override Task PausarLinha()
		{
			return PausarLinha<AvisosVeiculoGuia>();
		}

		protected override Task CancelarLinha()
		{
			return CancelarLinha<AvisosVeiculoGuia>();
		}

		/// <summary>
		/// Only guidance commands are adopted; a clone is stored rather than the instance received,
		/// and other command types are ignored.
		/// </summary>
		protected override void ComandoControladorAlterado<TComando>(TComando comando)
		{
			if (comando is ComandoVeiculoGuia comandoVeiculoLinha)
			{
				ComandoAtualGuia = comandoVeiculoLinha.Clone();
			}
		}

		private async Task FuncaoTelemetriaContinuaAlterada(TelemetriaContinuaAlterada<SensoresVeiculo> notification, CancellationToken cancellationtoken)
		{
			// Ignores telemetry unless a controller is set, its status is on, and the notification
			// comes from that controller's device.
			if (Controlador is not { StatusControlador.Status: true } || notification.IdentidadeDispositivoAplicando.IdentidadeDispositivo != Controlador.Identidade.IdentidadeDispositivo)
				return;

			await ContextSwitcher.SwitchTo(SynchronizationContext);

			InvalidateDrawBoolean = false;
			contornoSecao.Poligonos.Clear();

			// Select runs after Where, so indexes count only active sections: statuses true,
			// false, true give polygons with indexes 0 and 1. Each gets the current speed, or 0
			// when the sensor has no value.
			IEnumerable<ShapePoligono> poligonos = Controlador.Secoes.Where(a => a.Status).Select((y, i) => new ShapePoligono(y.Geometria, i, Sensores.Velocidade?.Value ?? 0f, 0f, 0f, 0f));
			foreach (ShapePoligono poligono in poligonos)
				contornoSecao.Poligonos.Add(poligono);

			// Before the collections are filled there is no Pintura slot, so the rebuilt layer is
			// only kept in contornoSecao.
			if (ColecaoDeInformacaoShapePolygonMutable.Any())
			{
				ColecaoDeInformacaoShapePolygonMutable[(int)IndexPolygon.Pintura] = contornoSecao;
			}
		}

		/// <summary>
		/// Reloads the work through the base load command with a default parameter and completes
		/// without waiting for it.
		/// </summary>
		private Task FuncaoTrabalhoAlterado(TrabalhoAlterado notification, CancellationToken cancellationtoken)
		{
			ComandoCarregarTrabalho.Execute(default);
			return Task.CompletedTask;
		}

		/// <summary>
		/// Reacts to a new AB line: records whether it is a free curve, sets the points, clears the
		/// three line layers and zeroes the light bar.
		/// </summary>
		private async Task FuncaoEventoVeiculoLinhaAbCriada(EventoVeiculoLinhaAbCriada notification, CancellationToken cancellationtoken)
		{
			await ContextSwitcher.SwitchTo(SynchronizationContext);

			InvalidateDrawBoolean = false;

			if (notification.TipoDeLinha == TipoDeLinha.LinhaCurvaLivre)
			{
				curvaLivreCriada = true;
				// An empty list makes selection events and the centre, left and right realign
				// commands do nothing until new guide lines arrive.
				todasAsLinhasGuia.Clear();
			}
			else
			{
				curvaLivreCriada = false;
			}


			// A zero second point means only A exists, so A is taken from the controller's current
			// position and announced through PontoACriado; otherwise both points come from the
			// event.
			if (notification.Ponto2 == Position2D.Zero)
			{
				if (Controlador != null)
				{
					PontoA = Controlador.StatusControlador.Posicao;
					PontoB = Position2D.Zero;
					this.legendaLinhaASeguir = new LegendaFixa(Colors.Red, new Paint(0.6f, Colors.Red));

					PontoACriado(posPonto: Controlador.StatusControlador.Posicao);
				}
			}
			else if (notification.Ponto2 != Position2D.Zero)
			{
				PontoA = notification.Ponto1;
				PontoB = notification.Ponto2;
				this.legendaLinhaASeguir = new LegendaFixa(Colors.Red, new Paint(0.6f, Colors.Red));
			}

			ArrowOn = 0;
			DistanceToLine = 0;

			if (ColecaoDeInformacaoShapeLinhaMutable.Any())
			{
				// Indexes 0, 1 and 2 are the AB, guide and follow-line slots.
				ColecaoDeInformacaoShapeLinhaMutable[0] = new InformacaoShapeLinha
				{
					Nome = "Linha AB",
					Legenda = legendaLinhaAb
				};
				ColecaoDeInformacaoShapeLinhaMutable[1] = new InformacaoShapeLinha
				{
					Nome = "Linhas Guia",
					Legenda = legendaLinhasGuia
				};
				ColecaoDeInformacaoShapeLinhaMutable[2] = new InformacaoShapeLinha
				{
					Nome = "Linha to follow",
					Legenda = legendaLinhaASeguir
				};
			}

			SetDataBarraDeLuzToZero();
		}

		/// <summary>
		/// Stores the new guide lines and draws them with the selected line highlighted, then
		/// stores the indexes and the line number.
		/// </summary>
		private async Task FuncaoEventoVeiculoLinhasGuiaCriadas(EventoVeiculoLinhasGuiaCriadas notification, CancellationToken cancellationtoken)
		{
			await ContextSwitcher.SwitchTo(SynchronizationContext);

			InvalidateDrawBoolean = false;

			// Refills any collection that is still empty so the slot writes below have somewhere
			// to go.
			if (!ColecaoDeInformacaoShapePontoMutable.Any() || !ColecaoDeInformacaoShapeLinhaMutable.Any() || !ColecaoDeInformacaoShapePolygonMutable.Any())
			{
				InitializeCollections();
			}

			IEnumerable<GeoPolyLine2D> linhasGuia = notification.LinhasGuia;

			// With no lines the guide and follow layers are emptied and the method returns before
			// the stored indexes and LineNumber change.
			if (!linhasGuia.Any())
			{
				ColecaoDeInformacaoShapeLinhaMutable[1] = new InformacaoShapeLinha
				{
					Nome = "Linhas Guia",
					Legenda = legendaLinhasGuia
				};
				ColecaoDeInformacaoShapeLinhaMutable[2] = new InformacaoShapeLinha
				{
					Nome = "Linha to follow",
					Legenda = legendaLinhaASeguir
				};
				todasAsLinhasGuia = linhasGuia.ToList();
				return;
			}
			else
			{
				todasAsLinhasGuia = linhasGuia.ToList();
				List<ShapeLinha> linesToShow;

				// The window around the selected line keeps only the lines that exist near either end.
				if (!notification.PlanejamentoCompleto && todasAsLinhasGuia.Count >= 3)
				{
					// Take(sel + 4).Skip(sel - 3) keeps indexes sel - 3 to sel + 3: with sel 5 and
					// ten lines, Take 9 keeps 0–8 and Skip 2 leaves 2–8. Near the start sel 1
					// gives Skip(-2), which skips nothing, leaving 0–4. Free curves keep sel - 1
					// to sel + 1.
					if (!curvaLivreCriada)
						linesToShow = todasAsLinhasGuia.Select(x => new ShapeLinha(x, 0, 0, 0, 0, 0)).Take(notification.SelectedLineIndex + 4).Skip(notification.SelectedLineIndex - 3).ToList();
					else
						linesToShow = todasAsLinhasGuia.Select(x => new ShapeLinha(x, 0, 0, 0, 0, 0)).Take(notification.SelectedLineIndex + 2).Skip(notification.SelectedLineIndex - 1).ToList();
				}
				else
				{
					// A complete plan, or fewer than three lines, draws every line.
					linesToShow = todasAsLinhasGuia.Select(x => new ShapeLinha(x, 0, 0, 0, 0, 0)).ToList();
				}

				ColecaoDeInformacaoShapeLinhaMutable[(int)IndexLinha.LinhasGuia] = new InformacaoShapeLinha(linesToShow, legenda: legendaLinhasGuia);

				// SelectedLineIndex must be within the list; an index past the end throws while
				// building the follow line.
				InformacaoShapeLinha lineToFollow = new(new[] { new ShapeLinha(linhasGuia.ToArray()[notification.SelectedLineIndex], 0, 0, 0, 0, 0) }, "Linhas Guia", legenda: legendaLinhaASeguir);

				ColecaoDeInformacaoShapeLinhaMutable[(int)IndexLinha.LinhaToFollow] = lineToFollow;
			}

			currentSelectedLineIndex = notification.SelectedLineIndex;
			zeroLineIndex = notification.ZeroLineIndex;
			// E.g. selected 4 and zero 2 give line number 2.
			int lineNumber = notification.SelectedLineIndex - notification.ZeroLineIndex;
			if (LineNumber != lineNumber)
			{
				LineNumber = lineNumber;
			}
		}

		private async Task FuncaoEventoVeiculoLinhaSelecionadaMudada(EventoVeiculoLinhaSelecionadaMudada notification, CancellationToken cancellationtoken)
		{
			// The list and the bound collections are read and replaced on the UI context only.
			await ContextSwitcher.SwitchTo(SynchronizationContext);

			// Nothing to redraw without lines or when both indexes are unchanged.
			if (!todasAsLinhasGuia.Any() || (currentSelectedLineIndex == notification.SelectedLineIndex && zeroLineIndex == notification.ZeroLineIndex))
			{
				return;
			}
			
			// A count that differs from the event's line count means the stored list does not
			// match the one the event refers to, so the event is skipped.
			if (todasAsLinhasGuia.Count != notification.LinhasParalelasCount)
			{
				return;
			}

			if (!ColecaoDeInformacaoShapePontoMutable.Any() || !ColecaoDeInformacaoShapeLinhaMutable.Any() || !ColecaoDeInformacaoShapePolygonMutable.Any())
			{
				InitializeCollections();
			}

			// Computed before the stored indexes change; for free curves its sign picks the window
			// below.
			int lineNumber = notification.SelectedLineIndex - notification.ZeroLineIndex;

			currentSelectedLineIndex = notification.SelectedLineIndex;
			zeroLineIndex = notification.ZeroLineIndex;

			linhasPatternImportadas = notification.LinhasPatternImportadas;
			List<ShapeLinha> linesToShow;
			// Each window keeps only the lines that exist near either end of the list.
			if (linhasPatternImportadas)
				linesToShow = todasAsLinhasGuia.Select(x => new ShapeLinha(x, 0, 0, 0, 0, 0)).ToList();
			else if (!curvaLivreCriada)
				linesToShow = todasAsLinhasGuia.Select(x => new ShapeLinha(x, 0, 0, 0, 0, 0))
					.Take(notification.SelectedLineIndex + 4).Skip(notification.SelectedLineIndex - 3).ToList();
			else
			{
				if (lineNumber > 0)
					linesToShow = todasAsLinhasGuia.Select(x => new ShapeLinha(x, 0, 0, 0, 0, 0))
						.Take(notification.SelectedLineIndex + 2).Skip(notification.SelectedLineIndex).ToList();
				else if (lineNumber < 0)
					linesToShow = todasAsLinhasGuia.Select(x => new ShapeLinha(x, 0, 0, 0, 0, 0))
						.Take(notification.SelectedLineIndex + 1).Skip(notification.SelectedLineIndex - 1).ToList();
				else linesToShow = todasAsLinhasGuia.Select(x => new ShapeLinha(x, 0, 0, 0, 0, 0)).Take(notification.SelectedLineIndex + 2).Skip(notification.SelectedLineIndex - 1).ToList();
			}

			// Throws if the selected index is past the end of the stored list.
			InformacaoShapeLinha lineToFollow = new(new[] { new ShapeLinha(todasAsLinhasGuia[notification.SelectedLineIndex], 0, 0, 0, 0, 0) }, legenda: legendaLinhaASeguir);

			InvalidateDrawBoolean = false;
			ColecaoDeInformacaoShapeLinhaMutable[(int)IndexLinha.LinhasGuia] = new InformacaoShapeLinha(linesToShow, legenda: legendaLinhasGuia);

			ColecaoDeInformacaoShapeLinhaMutable[(int)IndexLinha.LinhaToFollow] = lineToFollow;

			if (LineNumber != lineNumber)
			{
				LineNumber = lineNumber;
			}
		}

		/// <summary>
		/// A new border clears every line layer and both polygon layers to empty named entries and
		/// zeroes the light bar; the stored guide-line list is left as it is.
		/// </summary>
		private async Task FuncaoEventoVeiculoBordaduraCriada(EventoVeiculoBordaduraCriada notification, CancellationToken cancellationtoken)
		{
			await ContextSwitcher.SwitchTo(SynchronizationContext);

			InvalidateDrawBoolean = false;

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
			ColecaoDeInformacaoShapeLinhaMutable[(int)IndexLinha.LinhaToFollow] = new InformacaoShapeLinha
			{
				Nome = "Linha to follow",
				Legenda = legendaLinhaASeguir
			};
			ColecaoDeInformacaoShapePolygonMutable[(int)IndexPolygon.Bordadura] = new InformacaoShapePoligono
			{
				Nome = "Bordadura",
				Legenda = legendaBordadura
			};
			ColecaoDeInformacaoShapePolygonMutable[(int)IndexPolygon.Pintura] = new InformacaoShapePoligono
			{
				Nome = "Pintura",
				Legenda = legendaPintarTrajetoria
			};

			SetDataBarraDeLuzToZero();
		}

		/// <summary>
		/// Builds each layer collection only while it is empty, with one named, styled entry per
		/// enum slot in enum order, and assigns through the setters so bindings are notified.
		/// </summary>
		private void InitializeCollections()
		{
			ContextSwitcher.SwitchTo(SynchronizationContext);

			if (!ColecaoDeInformacaoShapePontoMutable.Any())
			{
				ColecaoDeInformacaoShapePontoMutable = new ObservableCollection<InformacaoShapePonto>
				{
					new()
					{
						Nome = "Pontos AB",
						Legenda = legendaLinhaAb
					},
					new()
					{
						Nome = "PontosTest",
						Legenda = legendaPontosTeste
					},
					new()
					{
						Nome = "Ponto Deslocamento Bordadura",
						Legenda = legendaPontoDeslocaBordadura
					},
				};
			}

			if (!ColecaoDeInformacaoShapeLinhaMutable.Any())
			{
				ColecaoDeInformacaoShapeLinhaMutable = new ObservableCollection<InformacaoShapeLinha>
				{
					new()
					{
						Nome = "Linha AB",
						Legenda = legendaLinhaAb
					},
					new()
					{
						Nome = "Linhas Guia",
						Legenda = legendaLinhasGuia
					},
					new()
					{
						Nome = "Linha to follow",
						Legenda = legendaLinhaASeguir
					},
					new()
					{
						Nome = "Linha Bordadura",
						Legenda = legendaLinhaBordadura
					},
					new()
					{
						Nome = "Linha Teste",
						Legenda = legendaLinhaTeste
					}
				};
			}
			if (!ColecaoDeInformacaoShapePolygonMutable.Any())
			{
				ColecaoDeInformacaoShapePolygonMutable = new ObservableCollection<InformacaoShapePoligono>
				{
					new()
					{
						Nome = "Bordadura",
						Legenda = legendaBordadura
					},
					new()
					{
						Nome = "Pintura",
						Legenda = legendaPintarTrajetoria
					}
				};
			}

			// Runs on each call, so any section polygons gathered so far are replaced by a layer
			// with one empty polygon.
			contornoSecao = new InformacaoShapePoligono(new ShapePoligono[] { new() }, legenda: legendaPintarTrajetoria);
		}

		/// <summary>
		/// Zeroes the three light-bar values shown to the operator.
		/// </summary>
		private void SetDataBarraDeLuzToZero()
		{
			ContextSwitcher.SwitchTo(SynchronizationContext);
			DistanceToLine = 0;
			ArrowOn = 0;
			LineNumber = 0;
		}

		/// <summary>
		/// Clears the shared line state used by the selection and realign code; zeroLineIndex and
		/// the map layers are left unchanged.
		/// </summary>
		private void ResetVariables()
		{
			todasAsLinhasGuia.Clear();
			curvaLivreCriada = false;
			linhasPatternImportadas = false;
			Recording = false;
			currentSelectedLineIndex = 0;
			SetDataBarraDeLuzToZero();
		}

		/// <summary>
		/// Redraws a saved curve: the selected name must be non-empty, must not contain the text of
		/// TipoDeLinha.Nenhum, and is resolved to its curve, which is sent with type Nenhum and no
		/// points.
		/// </summary>
		private async Task FuncaoComandoPintarLinhaAbGuardadaSelecionada()
		{
			if (Controlador == null || LinhasAbGuardadas.Count == 0 || string.IsNullOrEmpty(LinhaAbGuardadaSelecionada)
				|| LinhaAbGuardadaSelecionada.Contains(TipoDeLinha.Nenhum.ToString())) return;

			ResetVariables();

			// First throws when no saved curve carries the selected name.
			ShapeCurva linhaAb = informacaoLinhasAbGuardadas.Curvas.First(shapeCurva => shapeCurva.Nome == LinhaAbGuardadaSelecionada);

			_ = await Bus.Send(new ComandoVeiculoCriarLinhaAb(Controlador.Identidade.IdentidadeDispositivo, Controlador.Identidade, TipoDeLinha.Nenhum, false,
															  Position2D.Zero, Position2D.Zero, linhaAb.Curva))
				.NoSync();
		}

		private void FuncaoComandoMostrarEsconderBordadura()
		{
			// Toggles only a border layer that holds at least one polygon; slot 0 is the Bordadura
			// slot.
			if (Controlador == null || !ColecaoDeInformacaoShapePolygonMutable.Any() || !ColecaoDeInformacaoShapePolygonMutable[0].Poligonos.Any()) return;

			ColecaoDeInformacaoShapePolygonMutable[0].Visivel = !ColecaoDeInformacaoShapePolygonMutable[0].Visivel;
		}

		private async Task FuncaoComandoMarcarBandeira()
		{
		}

		/// <summary>
		/// Marks point A at the vehicle's current position, resets the shared line state, and for
		/// straight or curved types asks the controller to start a line there.
		/// </summary>
		private async Task FuncaoComandoMarcarPontoA()
		{
			if (Controlador == null)
				return;

			criandoLinha = true;
			ResetVariables();

			Position2D pontoA = Controlador.StatusControlador.Posicao;
			switch (currentTipoDeLinha)
			{
				// Other line types get no bus command here; the local point and layers are still
				// updated.
				case TipoDeLinha.LinhaReta or TipoDeLinha.LinhaCurva:
					{
						ComandoVeiculoCriarLinhaAb comandoCriarLinhaAb = new(Controlador.Identidade.IdentidadeDispositivo, Controlador.Identidade, currentTipoDeLinha, true,
																			 pontoA, Position2D.Zero, default);

						_ = await Bus.Send(comandoCriarLinhaAb).WithSync();
						break;
					}
			}

			PontoACriado?.Invoke(posPonto: Controlador.StatusControlador.Posicao);
			await ContextSwitcher.SwitchTo(SynchronizationContext);

			InvalidateDrawBoolean = false;
			PontoA = pontoA;
			PontoB = Position2D.Zero;
			ArrowOn = 0;
			DistanceToLine = 0;

			// In free-curve mode the line layers are left as drawn.
			if (ColecaoDeInformacaoShapeLinhaMutable.Any() && currentTipoDeLinha != TipoDeLinha.LinhaCurvaLivre)
			{
				ColecaoDeInformacaoShapeLinhaMutable[0] = new InformacaoShapeLinha
				{
					Nome = "Linha AB",
					Legenda = legendaLinhaAb
				};
				ColecaoDeInformacaoShapeLinhaMutable[1] = new InformacaoShapeLinha
				{
					Nome = "Linhas Guia",
					Legenda = legendaLinhasGuia
				};
				ColecaoDeInformacaoShapeLinhaMutable[2] = new InformacaoShapeLinha
				{
					Nome = "Linha to follow",
					Legenda = legendaLinhaASeguir
				};
			}

			SetDataBarraDeLuzToZero();
		}

		private async Task FuncaoComandoMarcarPontoB()
		{
		}

		/// <summary>
		/// Each press flips Recording: the first starts a free curve at the current position with B
		/// unset, the next ends it using the stored PontoA as start and the current position as
		/// end. The command is sent after the local state is updated.
		/// </summary>
		private async Task FuncaoComandoGravarCurvaLivre()
		{
			if (Controlador == null)
				return;

			Recording = !Recording;
			Position2D pos = Controlador.StatusControlador.Posicao;

			ComandoVeiculoCriarLinhaAb comandoVeiculo;

			if (Recording)
			{
				criandoLinha = true;
				// The old guide lines are dropped as recording starts, so selection and realign
				// use nothing until new lines arrive.
				todasAsLinhasGuia.Clear();
				curvaLivreCriada = false;
				comandoVeiculo = new ComandoVeiculoCriarLinhaAb(Controlador.Identidade.IdentidadeDispositivo, Controlador.Identidade, TipoDeLinha.LinhaCurvaLivre, true, pos,
																Position2D.Zero, default);
				currentSelectedLineIndex = 0;

				await ContextSwitcher.SwitchTo(SynchronizationContext);
				InvalidateDrawBoolean = false;
				PontoA = pos;
				PontoB = Position2D.Zero;
				ArrowOn = 0;
				DistanceToLine = 0;
				SetDataBarraDeLuzToZero();
			}
			else
			{
				criandoLinha = false;
				curvaLivreCriada = true;
				comandoVeiculo = new ComandoVeiculoCriarLinhaAb(Controlador.Identidade.IdentidadeDispositivo, Controlador.Identidade, TipoDeLinha.LinhaCurvaLivre, false,
																PontoA, pos, default);
				await ContextSwitcher.SwitchTo(SynchronizationContext);
				PontoB = pos;
			}

			_ = await Bus.Send(comandoVeiculo).WithSync();
			linhasPatternImportadas = false;
		}

		private async Task FuncaoComandoIniciarBordadura()
		{
			// A second start while recording is ignored.
			if (Controlador == null || recordingBordadura)
				return;

			recordingBordadura = true;
			bordaduraPausada = false;

			// Arguments are start recording, not paused and no polygon.
			ComandoVeiculoCriarBordadura comando = new(Controlador.Identidade.IdentidadeDispositivo, Controlador.Identidade, true, false, default);
			_ = await Bus.Send(comando)
				.WithSync();
		}

		private async Task FuncaoComandoFinalizarBordadura()
		{
			// Finishing is ignored unless a recording is running.
			if (Controlador == null || !recordingBordadura)
				return;

			recordingBordadura = false;

			ComandoVeiculoCriarBordadura comando = new(Controlador.Identidade.IdentidadeDispositivo, Controlador.Identidade, false, false, default);
			_ = await Bus.Send(comando)
				.WithSync();

			contornosComOffset.Clear();
		}

		private async Task FuncaoComandoPausarDespausarBordadura()
		{
			if (Controlador == null)
				return;

			// Flips even when no recording is running; the command carries the current recording
			// flag with the new pause flag.
			bordaduraPausada = !bordaduraPausada;

			ComandoVeiculoCriarBordadura comando = new(Controlador.Identidade.IdentidadeDispositivo, Controlador.Identidade, recordingBordadura, bordaduraPausada, default);
			_ = await Bus.Send(comando)
				.WithSync();
		}

		/// <summary>
		/// Outside recording, computes the border buffer and sends it to the controller as the
		/// border polygon; in every case that reaches the end it flips the border layer's
		/// visibility.
		/// </summary>
		private async Task FuncaoComandoMostrarEsconderBuffer()
		{
			if (Controlador == null)
				return;

			if (!recordingBordadura)
			{
				// Offset distance is Bitola times (sum of active section widths / 100 - 0.5):
				// Bitola 2 with active widths 300 and 200 gives 2 × (3 + 2 - 0.5) = 9.
				double deslocaBordadura = Controlador.StatusControlador.Bitola * (Controlador.StatusControlador.Secoes.Where(a => a.Status).Sum(a => a.LarguraSecao / 100) - 0.5);
				// The point layer is reset to a line with one default position before anything is
				// computed.
				ShapeLinha linha = new(new GeoPolyLine2D(new Position2D[1]));
				ColecaoDeInformacaoShapePontoMutable[(int)IndexPontos.PontosBordadura] = new InformacaoShapePonto(linha, legenda: legendaPontoDeslocaBordadura);
				bool usarContornoDoControlador;

				// An invalid controller contour ends the method here, before any visibility
				// change.
				if (!Controlador.StatusControlador.Contorno.IsValid)
				{
					return;
				}

				if (ColecaoDeInformacaoShapePolygonMutable[(int)IndexPolygon.Bordadura].Poligonos.Any())
				{
					GeoPolygon2D poligono = ColecaoDeInformacaoShapePolygonMutable[(int)IndexPolygon.Bordadura].Poligonos[0].Poligono;

					// The polygon is offset in UTM coordinates of a zone derived from PontoA and
					// then converted back to geographic positions.
					UtmZoneRelative zone = new(PontoA);
					Point2D[] points = poligono.GeoPolyLine2D.Points.Select(x => ((UtmZone)zone).ConvertGeoToUtm(x).ToMetrePoint()).ToArray();
					if (points.Length == 0)
					{
						// An existing polygon with no points falls back to the controller's
						// contour.
						usarContornoDoControlador = true;
					}
					else
					{
						// ContornoOffset decides on which side of the contour the offset line is
						// built.
						bool Externo = Controlador.StatusControlador.ContornoOffset == VeiculoContornoOffset.Externo;
						PolyLine2D bufferOffsetado = PolyLine2DExtensions.CreateOffsetPolyline(points, deslocaBordadura, Externo);

						IEnumerable<Position2D> contornoOffset = bufferOffsetado.Points.Select(point => ((UtmZone)zone).ConvertUtmToGeo(new PositionUtm2D(new Metre(point.X), new Metre(point.Y))));
						// The first offset, built from the polyline points, only feeds the point
						// layer.
						ShapeLinha shape = new(new GeoPolyLine2D(contornoOffset.ToArray()));

						ColecaoDeInformacaoShapePontoMutable[(int)IndexPontos.PontosBordadura] = new InformacaoShapePonto(shape, legenda: legendaPontoDeslocaBordadura);

						// The polygon sent to the controller is built from a second offset of the
						// polygon points with the first point skipped.
						points = poligono.Points.Skip(1).Select(x => ((UtmZone)zone).ConvertGeoToUtm(x).ToMetrePoint()).ToArray();
						bufferOffsetado = PolyLine2DExtensions.CreateOffsetPolyline(points, deslocaBordadura, Externo);
						IEnumerable<Position2D> contornoOffsetPolyline = bufferOffsetado.Points.Select(point => ((UtmZone)zone).ConvertUtmToGeo(new PositionUtm2D(new Metre(point.X), new Metre(point.Y))));
						GeoPolygon2D poligonoOffsetado = new(contornoOffsetPolyline.ToArray());

						ColecaoDeInformacaoShapePolygonMutable[(int)IndexPolygon.Bordadura] = new InformacaoShapePoligono(new[] { new ShapePoligono(poligonoOffsetado) }, legenda: legendaLinhaTeste);
						usarContornoDoControlador = false;

						_ = await Bus.Send(new ComandoVeiculoCriarBordadura(Identidade.IdentidadeDispositivo, Identidade, false, false, poligonoOffsetado))
								  .WithSync();
					}
				}
				else
				{
					usarContornoDoControlador = true;
				}

				// The controller's contour is drawn and sent unchanged when no usable border
				// polygon exists.
				if (usarContornoDoControlador)
				{
					ColecaoDeInformacaoShapePolygonMutable[(int)IndexPolygon.Bordadura] = new InformacaoShapePoligono(new[] { new ShapePoligono(Controlador.StatusControlador.Contorno) }, legenda: legendaLinhaTeste);

					_ = await Bus.Send(new ComandoVeiculoCriarBordadura(Identidade.IdentidadeDispositivo, Identidade, false, false, Controlador.StatusControlador.Contorno))
							  .WithSync();
				}
			}

			// The flip also happens while recording; only outside recording does the point layer
			// follow the polygon's visibility.
			ColecaoDeInformacaoShapePolygonMutable[(int)IndexPolygon.Bordadura].Visivel = !ColecaoDeInformacaoShapePolygonMutable[(int)IndexPolygon.Bordadura].Visivel;
			if (!recordingBordadura)
			{
				ColecaoDeInformacaoShapePontoMutable[(int)IndexPontos.PontosBordadura].Visivel = ColecaoDeInformacaoShapePolygonMutable[(int)IndexPolygon.Bordadura].Visivel;
			}
		}

		/// <summary>
		/// Reads a shapefile pair from the dialog and sends its single polygon as the border; files
		/// with no polygons or with several contours produce an error dialog.
		/// </summary>
		private async Task FuncaoComandoImportarBordadura()
		{
			ValueTuple<Stream, Stream> shape = await this.openShapeFileDialog.OpenShapeFileAsync().WithSync();
			using Stream shp = shape.Item1, dbf = shape.Item2;
			try
			{
				// Nothing happens unless both streams are returned; the using declaration disposes
				// them when the method ends.
				if (shape.Item1 != null && shape.Item2 != null)

				{
					ShapeMap shapeMap = ShapefileParser.ReadShapeFile(shape.Item1, shape.Item2);

					List<PolygonShape> listOfPolygons = shapeMap.Shapes.OfType<PolygonShape>().ToList();
					if (listOfPolygons.Any())
					{
						IEnumerable<GeoPolygon2D> geoPolygons = new List<GeoPolygon2D>();
						try
						{
							InformacaoShapePoligono informacaoShapePoligono = shapeMap.ToInformacaoShapePoligono();
							// Select is lazy, so the projection runs at the ToArray in the finally
							// block, and a failure there reaches the outer catch rather than the
							// fallback.
							geoPolygons = informacaoShapePoligono.Poligonos.Select(x => x.Poligono);
						}
						catch (Exception)
						{
							// Fallback conversion used when the parser's conversion throws: each
							// raw point becomes a position with X as the first ArcDegree and Y as
							// the second.
							geoPolygons = listOfPolygons
							   .SelectMany<PolygonShape, GeoPolygon2D>(p => p.Polygons
								   .Select(x => new GeoPolygon2D(x.PolyLine2D.Points
										   .Select(point => new Position2D(new ArcDegree(point.X), new ArcDegree(point.Y))).ToArray())));
						}
						finally
						{
							GeoPolygon2D[] geoPolygonsArray = geoPolygons as GeoPolygon2D[] ?? geoPolygons.ToArray();
							if (geoPolygonsArray.Any())
							{
								// Exactly one polygon is sent; an empty result shows nothing.
								if (geoPolygonsArray.Count() == 1)
								{

									_ = await Bus.Send(new ComandoVeiculoCriarBordadura(Identidade.IdentidadeDispositivo, Identidade, false, false, geoPolygonsArray[0]))
										  .NoSync();
								}
								else
								{
									_ = await MessageDialog.ShowAsync("O arquivo tem mais de um contorno", "Erro", EventLevel.Error, MessageDialogResult.OK)
										.WithSync();
								}
							}
						}

					}
					else
					{
						_ = await MessageDialog.ShowAsync("O arquivo não é um contorno", "Erro", EventLevel.Error, MessageDialogResult.OK)
							.WithSync();
					}
				}
			}
			catch (Exception e)
			{
				// Any parse or send failure is shown with the full exception text.
				_ = await MessageDialog.ShowAsync($"{e}", "Erro, Arquivo Invalido", EventLevel.Error, MessageDialogResult.OK)
							  .WithSync();
			}
		}

		/// <summary>
		/// Reads a shapefile pair of polylines and sends all of them to the controller; later
		/// selection events then draw every line.
		/// </summary>
		private async Task FuncaoComandoImportarLinhas()
		{
			ValueTuple<Stream, Stream> shape = await this.openShapeFileDialog.OpenShapeFileAsync().WithSync();
			using Stream shp = shape.Item1, dbf = shape.Item2;
			try
			{
				if (shape.Item1 != null && shape.Item2 != null)
				{
					ShapeMap shapeMap = ShapefileParser.ReadShapeFile(shape.Item1, shape.Item2);

					List<PolyLineShape> listOfPolylines = shapeMap.Shapes.OfType<PolyLineShape>().ToList();

					if (listOfPolylines.Any())
					{
						IEnumerable<GeoPolyLine2D> geoPolylines = new List<GeoPolyLine2D>();
						try
						{
							InformacaoShapeLinha informacaoShapeLinha = shapeMap.ToInformacaoShapeLinha();
							// Lazy like the border import: a failing projection surfaces at the
							// ToArray and goes to the outer catch.
							geoPolylines = informacaoShapeLinha.Linhas.Select(x => x.Linha);
						}
						catch (Exception)
						{
							geoPolylines = listOfPolylines
							 .SelectMany<PolyLineShape, GeoPolyLine2D>(p => p.PolyLines
								 .Select(x => new GeoPolyLine2D(x.Points
										 .Select(point => new Position2D(new ArcDegree(point.X), new ArcDegree(point.Y))).ToArray())));
						}
						finally
						{
							GeoPolyLine2D[] geoPolylinesArray = geoPolylines as GeoPolyLine2D[] ?? geoPolylines.ToArray();
							if (geoPolylinesArray.Any())
							{

								_ = await Bus.Send(new ComandoVeiculoImportarLinhas(Identidade.IdentidadeDispositivo, Identidade, geoPolylinesArray, true))
									 .NoSync();

								// Set only after the send completes; a failure before it goes to
								// the catch and leaves the flag unchanged.
								linhasPatternImportadas = true;
							}
						}

					}
					else
					{
						_ = await MessageDialog.ShowAsync("O arquivo não são linhas", "Erro", EventLevel.Error, MessageDialogResult.OK)
							.WithSync();
					}
				}
			}
			catch (Exception e)
			{
				_ = await MessageDialog.ShowAsync($"{e}", "Erro, Arquivo Invalido", EventLevel.Error, MessageDialogResult.OK)
							  .WithSync();
			}
		}

		private async Task FuncaoComandoAlinharTiroReto()
		{
			// Without a heading value there is no direction for the line.
			if (Controlador == null || !Sensores.Heading.HasValue)
				return;

			const double tamanhoMarcacao = 25d;
			Position2D pos1 = Controlador.StatusControlador.Posicao;
			// Point B is 25 m from the vehicle along the heading on a rhumb line.
			Position2D pos2 = pos1.RhumbDestinationPoint(new Metre(tamanhoMarcacao), Sensores.Heading.Value);
			GeoPolyLine2D newLine = new(new[] { pos1, pos2 });
			ComandoVeiculoCriarLinhaAb comandoCriarLinhaAb = new(Controlador.Identidade.IdentidadeDispositivo, Controlador.Identidade, TipoDeLinha.LinhaRetaAlinhamento, false,
																 pos1, pos2, newLine);
			_ = await Bus.Send(comandoCriarLinhaAb).WithSync();

			await ContextSwitcher.SwitchTo(SynchronizationContext);

			InvalidateDrawBoolean = false;

			PontoA = pos1;
			PontoB = pos2;
		}

		private void FuncaoComandoAbrirBussolaTiroRecto()
		{
			if (Controlador == null)
				return;

			if (Sensores.Heading.HasValue == false)
				return;

			// In perspective mode the compass is hidden instead of opened.
			if (PerspectiveMode)
				IsBussolaVisible = false;
			else
			{
				IsBussolaVisible = true;
				// Heading.Value.Value reads the numeric degrees from the heading value.
				TiroRetoAngle = (float)Sensores.Heading.Value.Value;
			}
		}

		/// <summary>
		/// Closes the compass and, when the argument is true, creates a straight line along
		/// TiroRetoAngle through the vehicle position; null counts as false and any other non-bool
		/// throws on the cast.
		/// </summary>
		private async Task FuncaoComandoFecharBussolaTiroRecto(object criarLinha)
		{
			if (Controlador == null) return;

			criarLinha ??= false;
			IsBussolaVisible = false;

			if ((bool)criarLinha == false)
				return;

			const double tamanhoMarcacao = 25d;
			Metre distanciaExtensao = new(100000d);

			Position2D pos1 = Controlador.StatusControlador.Posicao;
			// Starts with a 25 m segment along the compass angle.
			Position2D pos2 = pos1.RhumbDestinationPoint(new Metre(tamanhoMarcacao), new ArcDegree(TiroRetoAngle));
			// The segment is extended with a 100 000 m extension before its first and last points
			// are sent.
			GeoPolyLine2D currentLinhaTiroReto = new GeoPolyLine2D(new[] { pos1, pos2 }).Extend(distanciaExtensao, true, true);

			await ContextSwitcher.SwitchTo(SynchronizationContext);

			InvalidateDrawBoolean = false;
			if (ColecaoDeInformacaoShapeLinhaMutable.Any() && currentTipoDeLinha != TipoDeLinha.LinhaCurvaLivre)
			{
				ColecaoDeInformacaoShapeLinhaMutable[0] = new InformacaoShapeLinha
				{
					Nome = "Linha AB",
					Legenda = legendaLinhaAb
				};
				ColecaoDeInformacaoShapeLinhaMutable[1] = new InformacaoShapeLinha
				{
					Nome = "Linhas Guia",
					Legenda = legendaLinhasGuia
				};
				ColecaoDeInformacaoShapeLinhaMutable[2] = new InformacaoShapeLinha
				{
					Nome = "Linha to follow",
					Legenda = legendaLinhaASeguir
				};
			}

			// The current line type is sent with the extended line and its end points.
			ComandoVeiculoCriarLinhaAb comandoCriarLinhaAb = new(Controlador.Identidade.IdentidadeDispositivo, Controlador.Identidade, currentTipoDeLinha, false,
																 currentLinhaTiroReto[0], currentLinhaTiroReto.Last(), currentLinhaTiroReto);
			_ = await Bus.Send(comandoCriarLinhaAb).WithSync();
		}

		private async Task FuncaoComandoExhibirTipoDeLinha()
		{
			if (Controlador == null)
				return;

			// The type is reset locally before the controller is told.
			currentTipoDeLinha = TipoDeLinha.Nenhum;

			_ = await Bus.Send(new ComandoVeiculoCriarLinhaAb(Controlador.Identidade.IdentidadeDispositivo, Controlador.Identidade, currentTipoDeLinha, false,
															  Position2D.Zero, Position2D.Zero, default)).NoSync();
		}

		private async Task FuncaoComandoTipoDeLinhaRetaAb()
		{
			if (Controlador == null)
				return;

			// Only the type is sent; the points stay zero until point A is marked.
			currentTipoDeLinha = TipoDeLinha.LinhaReta;

			_ = await Bus.Send(new ComandoVeiculoCriarLinhaAb(Controlador.Identidade.IdentidadeDispositivo, Controlador.Identidade, currentTipoDeLinha, false,
															  Position2D.Zero, Position2D.Zero, default)).NoSync();
		}

		private async Task FuncaoComandoTipoDeLinhaCurvaAb()
		{
			if (Controlador == null)
				return;

			currentTipoDeLinha = TipoDeLinha.LinhaCurva;

			_ = await Bus.Send(new ComandoVeiculoCriarLinhaAb(Controlador.Identidade.IdentidadeDispositivo, Controlador.Identidade, currentTipoDeLinha, false,
															  Position2D.Zero, Position2D.Zero, default)).NoSync();
		}

		private async Task FuncaoComandoTipoDeLinhaCurvaLivre()
		{
			if (Controlador == null)
				return;

			currentTipoDeLinha = TipoDeLinha.LinhaCurvaLivre;

			_ = await Bus.Send(new ComandoVeiculoCriarLinhaAb(Controlador.Identidade.IdentidadeDispositivo, Controlador.Identidade, currentTipoDeLinha, false,
															  Position2D.Zero, Position2D.Zero, default)).NoSync();
		}

		private async Task FuncaoComandoRealinharZero()
		{
			if (Controlador == null)
				return;

			// Realigning to zero needs no guide lines and carries no reference line.
			ComandoVeiculoRealinhar comando = new(Controlador.Identidade.IdentidadeDispositivo, Controlador.Identidade, DirecaoDeRealinhamento.Zero,
												  GeoPolyLine2D.Zero);

			_ = await Bus.Send(comando).NoSync();
		}

		private async Task FuncaoComandoRealinharCentro()
		{
			if (Controlador == null || !todasAsLinhasGuia.Any()) return;

			// The followed line is the reference; currentSelectedLineIndex must be within the
			// current list.
			ComandoVeiculoRealinhar comando = new(Controlador.Identidade.IdentidadeDispositivo, Controlador.Identidade, DirecaoDeRealinhamento.Centro,
												  todasAsLinhasGuia[currentSelectedLineIndex]);

			_ = await Bus.Send(comando).NoSync();
		}

		private async Task FuncaoComandoRealinharDireita()
		{
			if (Controlador == null || !todasAsLinhasGuia.Any()) return;

			// Left and right need guide lines present but send no line of their own.
			ComandoVeiculoRealinhar comando = new(Controlador.Identidade.IdentidadeDispositivo, Controlador.Identidade, DirecaoDeRealinhamento.Direita, GeoPolyLine2D.Zero);

			_ = await Bus.Send(comando).NoSync();
		}

		private async Task FuncaoComandoRealinharEsquerda()
		{
			if (Controlador == null || !todasAsLinhasGuia.Any()) return;

			ComandoVeiculoRealinhar comando = new(Controlador.Identidade.IdentidadeDispositivo, Controlador.Identidade, DirecaoDeRealinhamento.Esquerda, GeoPolyLine2D.Zero);

			_ = await Bus.Send(comando).NoSync();
		}

		private async Task FuncaoComandoRealinharBordaduraCentro()
		{
			// Requires a selected work whose contour has no default point.
			if (Controlador == null || TrabalhoSelecionado == null || TrabalhoSelecionado.Contorno.Any(a => (a == default))) return;
			// Drops the last point of the contour polyline before sending it as the centre
			// reference.
			GeoPolyLine2D polyline = TrabalhoSelecionado.Contorno.GeoPolyLine2D.RemovePointAt(TrabalhoSelecionado.Contorno.GeoPolyLine2D.Length - 1);
			ComandoVeiculoRealinhar comando = new(Controlador.Identidade.IdentidadeDispositivo, Controlador.Identidade, DirecaoDeRealinhamento.Centro, polyline);

			_ = await Bus.Send(comando).NoSync();
		}

		private async Task FuncaoComandoRealinharBordaduraFrente()
		{
			if (Controlador == null || TrabalhoSelecionado == null || TrabalhoSelecionado.Contorno.Any(a => (a == default))) return;

			// Front, back, left and right border realignments pass only the direction, under the
			// same contour check.
			ComandoVeiculoRealinhar comando = new(Controlador.Identidade.IdentidadeDispositivo, Controlador.Identidade, DirecaoDeRealinhamento.Frente, GeoPolyLine2D.Zero);

			_ = await Bus.Send(comando).NoSync();
		}

		private async Task FuncaoComandoRealinharBordaduraTraz()
		{
			if (Controlador == null || TrabalhoSelecionado == null || TrabalhoSelecionado.Contorno.Any(a => (a == default))) return;

			ComandoVeiculoRealinhar comando = new(Controlador.Identidade.IdentidadeDispositivo, Controlador.Identidade, DirecaoDeRealinhamento.Traz, GeoPolyLine2D.Zero);

			_ = await Bus.Send(comando).NoSync();
		}

		private async Task FuncaoComandoRealinharBordaduraEsquerda()
		{
			if (Controlador == null || TrabalhoSelecionado == null || TrabalhoSelecionado.Contorno.Any(a => (a == default))) return;

			ComandoVeiculoRealinhar comando = new(Controlador.Identidade.IdentidadeDispositivo, Controlador.Identidade, DirecaoDeRealinhamento.Esquerda,
												  GeoPolyLine2D.Zero);

			_ = await Bus.Send(comando).NoSync();
		}

		private async Task FuncaoComandoRealinharBordaduraDireita()
		{
			if (Controlador == null || TrabalhoSelecionado == null || TrabalhoSelecionado.Contorno.Any(a => (a == default))) return;

			ComandoVeiculoRealinhar comando = new(Controlador.Identidade.IdentidadeDispositivo, Controlador.Identidade, DirecaoDeRealinhamento.Direita, GeoPolyLine2D.Zero);

			_ = await Bus.Send(comando).NoSync();
		}

		private async Task FuncaoComandoTesoura()
		{
			if (Controlador == null)
			{
				return;
			}

			// Requests the opposite of the controller's current automatic section-cut state.
			AlterarCorteSecaoAutomaticoControlador comandoCorteSecao = new(SessaoDoDispositivo.Identidade.IdentidadeDispositivo, SessaoDoDispositivo.Identidade.IdentidadeDispositivo,
				IdentidadeTipoControlador, !Controlador.StatusControlador.CorteSecao, false, true);

			AvisosControlador result = await Bus.Send(comandoCorteSecao).WithSync();
			// Results other than success or state-already-in-use stop here.
			if (result is not AvisosControlador.Sucesso and not AvisosControlador.EstadoJaUtilizado)
			{
				return;
			}

			// Reads the status after the send; Debug.WriteLine is compiled only into debug builds.
			Debug.WriteLine(!Controlador.StatusControlador.CorteSecao ? "Ligado" : "Desligado", "Corte de Seção, Controlador:" + Controlador.StatusControlador.CorteSecao);
		}

		/// <summary>
		/// Async void, so the caller cannot await it; the direction flag is false here and true in
		/// FuncaoComandoManobraDireita.
		/// </summary>
		private async void FuncaoComandoManobraEsquerda()
		{
			if (Controlador == null)
				return;

			_ = await Bus.Send(new ComandoVeiculoManobra(Controlador.Identidade.IdentidadeDispositivo, Controlador.Identidade, false)).NoSync();
		}

		private async void FuncaoComandoManobraDireita()
		{
			if (Controlador == null)
				return;

			_ = await Bus.Send(new ComandoVeiculoManobra(Controlador.Identidade.IdentidadeDispositivo, Controlador.Identidade, true)).NoSync();
		}

		private async Task FuncaoEventoVeiculoLinhasAbSalvas(EventoVeiculoLinhasAbSalvas notification, CancellationToken cancellationtoken)
		{
			// The controller check applies only once the list has names; while it is empty a
			// notification from any controller is accepted.
			if (LinhasAbGuardadas.Any())
			{
				if (Controlador == null || Controlador.Identidade != notification.IdentidadeDispositivoControlando)
					return;
			}

			// An empty set of saved curves is ignored, keeping the current list.
			if (!notification.CurvasSalvas.Curvas.Any())
				return;

			await ContextSwitcher.SwitchTo(SynchronizationContext);

			// The store and the name list are replaced together so each name can be found in the
			// store.
			informacaoLinhasAbGuardadas = notification.CurvasSalvas;

			LinhasAbGuardadas.Clear();

			foreach (ShapeCurva curva in informacaoLinhasAbGuardadas.Curvas)
			{
				LinhasAbGuardadas.Add(curva.Nome);
			}
		}

		private async Task FuncaoEventoVeiculoManobraCriada(EventoVeiculoManobraCriada notification, CancellationToken cancellationtoken)
		{
			await ContextSwitcher.SwitchTo(SynchronizationContext);

			// The manoeuvre is drawn with a fixed thin grey stroke.
			ManobraInfo = new ManobraInfo(notification.Size, notification.Direita, notification.Position, notification.Angle, new Paint(0.6f, new Color(50, 50, 50)));
		}

		/// <summary>
		/// Updates the painted trajectory: the whole layer is replaced when it is empty or its
		/// polygon count differs, otherwise only the last polygon is swapped.
		/// </summary>
		private async Task FuncaoEventoVeiculoPolygonTrajetoriaMudado(EventoVeiculoPolygonTrajetoriaMudado notification, CancellationToken cancellationtoken)
		{
			if (Controlador == null || !ColecaoDeInformacaoShapePolygonMutable.Any()) return;

			await ContextSwitcher.SwitchTo(SynchronizationContext);

			InformacaoShapePoligono newInfo = notification.PolygonTrajetoria.Clone();

			// E.g. layer with 5 polygons and a notification with 5 updates only index 4; a
			// notification with 6 replaces the layer.
			if (!ColecaoDeInformacaoShapePolygonMutable[(int)IndexPolygon.Pintura].Poligonos.Any()
				|| ColecaoDeInformacaoShapePolygonMutable[(int)IndexPolygon.Pintura].Poligonos.Count != notification.PolygonTrajetoria.Poligonos.Count)
			{
				newInfo.Legenda = legendaPintarTrajetoria;

				ColecaoDeInformacaoShapePolygonMutable[(int)IndexPolygon.Pintura] = newInfo;
			}
			else
			{
				ColecaoDeInformacaoShapePolygonMutable[(int)IndexPolygon.Pintura].Poligonos[^1] = newInfo.Poligonos[^1];
			}
		}

		/// <summary>
		/// Clears the section polygons and empties the painted layer when this model's controller
		/// reports its status off; on status on nothing changes.
		/// </summary>
		private async Task FuncaoStatusControladorAlterado(StatusControladorAlterado notification, CancellationToken cancellationtoken)
		{
			if (Controlador == null || Identidade != notification.IdentidadeDispositivoControlando) return;

			//Se status controlador passar a false 
			if (!notification.Status)
			{
				await ContextSwitcher.SwitchTo(SynchronizationContext);

				contornoSecao.Poligonos.Clear();

				ColecaoDeInformacaoShapePolygonMutable[(int)IndexPolygon.Pintura] = new InformacaoShapePoligono
				{
					Nome = "Pintura",
					Legenda = legendaPintarTrajetoria
				};
			}
		}

		/// <summary>
		/// Copies the work session from the notification into the local controller configuration
		/// and rebuilds Indicadores from that session's indicator values.
		/// </summary>
		private Task EventoControladorAlteradoTest(PosicaoControladorAlterada notification, CancellationToken cancellationtoken)
		{
			if (Controlador == null)
			{
				return Task.CompletedTask;
			}

			Controlador.ConfiguracaoControlador.SessaoDeTrabalho = notification.Controlador.ConfiguracaoControlador.SessaoDeTrabalho;

			Indicadores = IndicadoresVeiculo.Criar(Controlador.ConfiguracaoControlador.SessaoDeTrabalho.ColecaoValorIndicador);
			return Task.CompletedTask;
		}

		#endregion Methods
	}
}
