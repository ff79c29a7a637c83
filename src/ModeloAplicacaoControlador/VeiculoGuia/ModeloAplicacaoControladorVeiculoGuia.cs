/*
 * Bindable controller model for a guidance vehicle. Its commands turn user actions into bus
 * messages to the controller, and the bus events that come back update the bound state: AB points,
 * guide lines, boundary polygons, flags, speed and manoeuvre. Three observable collections hold
 * fixed slots for points, lines and polygons; the private Index enums give each slot's position
 * and InitializeCollections fills them. Line creation is a sequence of commands (choose a type,
 * mark A and B or record a free curve) that the controller answers with events. Guide-line events
 * store the full line list and the selected and zero indices, and realign commands and later
 * selection changes read them. Finalizar empties the collections, and handlers that find any of
 * them empty rebuild them before writing.
 */
#region Using

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using PropertyChanged;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Framework.Modelo.Bindings.Attributes.Enderecamento;
using Solribex.Framework.Modelo.Bindings.Attributes.Formatacao;
using Solribex.Framework.Modelo.Bindings.Attributes.Interatividade;
using Solribex.Framework.Modelo.Collections.Generic;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Trabalhos.Dados;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloControladores.Veiculo.Dados.Sensor;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloVeiculo.Dados;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.Controladores;
using Solribex.Maquina.Controladores.Mensagens.Veiculo;
using Solribex.Maquina.Controladores.Mensagens.Veiculo.ControlandoVeiculoGuia;
using Solribex.Maquina.Controladores.Mensagens.Veiculo.Eventos;
using Solribex.Maquina.Controladores.Mensagens.Veiculo.Eventos.VeiculoGuia;
using Solribex.Maquina.Controladores.Mensagens.Veiculo.ComandoVeiculoGuiaEspecifico;
using Solribex.Maquina.Controladores.Mensagens.Veiculo.Enum;
using Solribex.Maquina.Controladores.Mensagens.Veiculo.Support;
using Solribex.Maquina.Controladores.ModeloAplicacao.Veiculo.Enums;
using Solribex.Maquina.Controladores.ModeloAplicacao.Veiculo.Utils;
using Solribex.Maquina.Mensagens.ModuloControlador.TiposControlador.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDeTrabalho.Dados;
using Solribex.Mathematics.Model.Algebra.SinglePrecision;
using Solribex.Mathematics.Model.Drawing;
using Solribex.Mathematics.Model.Dimensions.Length;
using Solribex.Mathematics.Model.Dimensions.PlaneAngle;
using Solribex.Mathematics.Model.Dimensions.Speed;
using Solribex.Mathematics.Model.Geographic;
using Solribex.Mathematics.Model.Geometry;
using Solribex.Mathematics.Model.Geometry.DoublePrecision;
using Solribex.Mathematics.Model.Geometry.SinglePrecision;
using Solribex.Mathematics.Model.Legends;
using Solribex.Mathematics.Model.SolribexPath;
using Solribex.Presentation.View;
using Solribex.Threading;
using ConfiguracaoSecao =
	Solribex.Maquina.Mensagens.ModuloControlador.TiposControlador.Dados.IdentificacaoSecaoDispositivo;

#endregion

namespace Solribex.Maquina.Controladores.ModeloAplicacao.Veiculo.ModeloAplicacaoControlador.VeiculoGuia
{
	public partial class ModeloAplicacaoControladorVeiculoGuia : ModeloAplicacaoControladorVeiculo
	{
		private const float VelocidadeMinima = 1.5f;

		/// <summary>
		/// Slot positions in ColecaoDeInformacaoShapeLinhaMutable. They must match the order of the
		/// array in InitializeCollections: 0 "Linha AB", 1 "Linhas Guia", 2 "Linha to follow", 3
		/// "Linha Bordadura", 4 "Linha Teste". Reordering either side makes the handlers write into
		/// the wrong entry.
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
		/// Slot positions in ColecaoDeInformacaoShapePolygonMutable, matching
		/// InitializeCollections: 0 "Bordadura", 1 "Pintura", 2 "PoligonosKdTree".
		/// IsBordaduraVisible reads index 0 directly, so Bordadura has to stay first.
		/// </summary>
		private enum IndexPolygon
		{
			Bordadura,
			Pintura,
			PoligonosKdTree
		}

		/// <summary>
		/// Slot positions in ColecaoDeInformacaoShapePontoMutable, in the same order as
		/// InitializeCollections: "Pontos AB", "PontosTest", then "Ponto Deslocamento Bordadura".
		/// </summary>
		private enum IndexPontos
		{
			PontosAb,
			PontosTest,
			PontosBordadura
		}

		/// <summary>
		/// Holds the container that collects every bus event registration made in the constructor.
		/// </summary>
		private readonly DisposableContainer disposable;

		private readonly LegendWithPaint legendaLinhaASeguir =
			new LegendaFixa(Colors.Red, new Paint(0.6f, new Color(226, 6, 19)));

		private readonly LegendWithPaint legendaLinhasGuia =
			new LegendaFixa(Colors.Black, new Paint(0.6f, new Color(244, 244, 244)));

		/// <summary>
		/// This legend is shared by the "Pontos AB" point slot and the "Linha AB" line slot, so
		/// changing it restyles both.
		/// </summary>
		private readonly LegendWithPaint legendaLinhaAb = new LegendaFixa(Colors.Orange, new Paint(1.2f, Colors.Orange));

		private readonly LegendWithPaint legendaLinhaBordadura =
			new LegendaFixa(Colors.Purple, new Paint(1f, Colors.Purple));

		private readonly LegendWithPaint legendaBordadura =
			new LegendaFixa(new Color(190, 255, 237, 178), new Paint(0f, Colors.Transparent, true));

		private readonly LegendWithPaint legendaPontoDeslocaBordadura =
			new LegendaFixa(new Color(80, 165, 42, 42), new Paint(2f, new Color(80, 165, 42, 42)));

		private readonly LegendWithPaint legendaPintarTrajetoria =
			new LegendaFixa(new Color(150, 118, 253, 158), new Paint(0f, new Color(0, 118, 253, 158), true));

		private readonly LegendWithPaint legendaPintarPoligonosKdTree =
			new LegendaFixa(Colors.Red, new Paint(0f, new Color(0, 118, 253, 158), true));

		/// <summary>
		/// Paint given to every ManobraInfo built from a manoeuvre event; the constructor's
		/// placeholder uses black instead.
		/// </summary>
		private readonly Paint corManobra = new Paint(0.6f, new Color(244, 244, 244));

		private readonly LegendWithPaint legendaPontosTeste = new LegendaFixa(Colors.Blue, new Paint(1f, Colors.Blue));

		private readonly LegendWithPaint legendaLinhaTeste =
			new LegendaFixa(Colors.Purple, new Paint(1.1f, Colors.Red));

		/// <summary>
		/// Index of the followed guide line, taken from the last guide-line or selection event.
		/// FuncaoComandoRealinharCentro uses it to choose the line it sends, and it must stay
		/// inside todasAsLinhasGuia.
		/// </summary>
		private int currentSelectedLineIndex;
		/// <summary>
		/// Zero-line index from the last line event. Together with currentSelectedLineIndex it lets
		/// FuncaoEventoVeiculoLinhaSelecionadaMudada skip notifications that change neither value.
		/// </summary>
		private int zeroLineIndex;

		/// <summary>
		/// Names of the saved AB curves that are visible, or of all saved curves when ShowAllLines
		/// is set. The list is rebuilt from informacaoLinhasAbGuardadas.
		/// </summary>
		public ObservableCollection<string> LinhasAbGuardadas { get; } = new ObservableCollection<string>();

		/// <summary>
		/// Line type chosen by the last start command. When it is TipoLivreGravada, marking A and
		/// closing the compass leave the AB, guide and follow slots as they are.
		/// </summary>
		private TipoDeLinha currentTipoDeLinha;
		private bool criandoLinha;
		/// <summary>
		/// Chooses the guide-line window: when true, three lines around the selection are drawn;
		/// when false, seven. Stopping a free-curve recording sets it, and so does painting a saved
		/// name containing "CurvaLivre". Marking A outside free mode clears it, and so does
		/// removing a painted name containing "Livre".
		/// </summary>
		private bool curvaLivreCriada;

		/// <summary>
		/// Half of this width shifts the boundary start sideways when the buffer is left or right.
		/// </summary>
		private Metre larguraImplemento;

		/// <summary>
		/// Full guide-line list from the last FuncaoEventoVeiculoLinhasGuiaCriadas. ResetVariables
		/// empties it, and while it is empty the centre, left and right realign commands do nothing
		/// and selection-change events are ignored.
		/// </summary>
		private List<GeoPolyLine2D> todasAsLinhasGuia = new List<GeoPolyLine2D>();

		/// <summary>
		/// Last set of saved curves received from the bus.
		/// FuncaoComandoPintarLinhaAbGuardadaSelecionada looks names up here, so LinhasAbGuardadas
		/// and this field must come from the same notification.
		/// </summary>
		private InformacaoCurvaAB informacaoLinhasAbGuardadas = new InformacaoCurvaAB();

		/// <summary>
		/// Name of the saved line last sent to the controller as the AB line. Removing a saved line
		/// compares against it to decide whether the drawn lines must be wiped too.
		/// </summary>
		private string linhaPintada = string.Empty;
		private string linhaAbGuardadaSelecionada = string.Empty;
		private bool ultimaBandeiraCarregada;

		/// <summary>
		/// FuncaoEventoVeiculoBordaduraNaoCriada raises one of the two boundary events, always on
		/// the synchronization context.
		/// </summary>
		public event Action ShowPopupBordaduraNaoCriada;
		public event Action NotifyBordaduraCriada;
		public event Action NotifyLinhaCriada;

		/// <summary>
		/// Builds every command as an asynchronous SynchronizedCommand, fills the shape
		/// collections, then subscribes the event handlers on the bus. The collections exist before
		/// the first subscription, so a handler that runs early already finds its slots.
		/// </summary>
		public ModeloAplicacaoControladorVeiculoGuia(
			Bus bus,
			OpenShapeFileDialog openFileDialog,
			MessageDialog messageDialog,
			SynchronizationContext synchronizationContext) :
			base(bus, openFileDialog, messageDialog, synchronizationContext)
		{
			// Starts with an empty guidance command. ComandoControladorAlterado replaces it when
			// the controller reports its own command.
			ComandoAtualGuia = new ComandoVeiculoGuia();

			ComandoCancelar =
				new SynchronizedCommand(FuncaoComandoCancelar, SynchronizationBehavior.Async, synchronizada: true);
			ComandoTipoDeLinhaRetaAb = new SynchronizedCommand(FuncaoComandoIniciarRetaAb,
				SynchronizationBehavior.Async,
				synchronizada: true);
			ComandoTipoDeLinhaCurvaAb = new SynchronizedCommand(FuncaoComandoIniciarCurvaAb,
				SynchronizationBehavior.Async,
				synchronizada: true);
			ComandoTipoDeLinhaCurvaLivre = new SynchronizedCommand(FuncaoComandoTipoDeLinhaCurvaLivre,
				SynchronizationBehavior.Async,
				synchronizada: true);
			ComandoMarcarPontoA =
				new SynchronizedCommand(FuncaoComandoMarcarPontoA, SynchronizationBehavior.Async, synchronizada: true);
			ComandoMarcarPontoB =
				new SynchronizedCommand(FuncaoComandoMarcarPontoB, SynchronizationBehavior.Async, synchronizada: true);
			ComandoGravarCurvaLivre = new SynchronizedCommand(FuncaoComandoGravarCurvaLivre,
				SynchronizationBehavior.Async,
				synchronizada: true);

			ComandoAlinharTiroReto = new SynchronizedCommand(FuncaoComandoAlinharTiroReto,
				SynchronizationBehavior.Async,
				synchronizada: true);
			ComandoAbrirBussolaTiroRecto = new SynchronizedCommand(FuncaoComandoAbrirBussolaTiroRecto,
				SynchronizationBehavior.Async,
				synchronizada: true);
			ComandoFecharBussolaTiroRecto = new SynchronizedCommand(FuncaoComandoFecharBussolaTiroRecto,
				SynchronizationBehavior.Async,
				synchronizada: true);
			ComandoRealinharCentro = new SynchronizedCommand(FuncaoComandoRealinharCentro,
				SynchronizationBehavior.Async,
				synchronizada: true);
			ComandoRealinharDireita = new SynchronizedCommand(FuncaoComandoRealinharDireita,
				SynchronizationBehavior.Async,
				synchronizada: true);
			ComandoRealinharEsquerda = new SynchronizedCommand(FuncaoComandoRealinharEsquerda,
				SynchronizationBehavior.Async,
				synchronizada: true);
			ComandoRealinharZero =
				new SynchronizedCommand(FuncaoComandoRealinharZero, SynchronizationBehavior.Async, synchronizada: true);
			ComandoIniciarMenuBordadura = new SynchronizedCommand(FuncaoComandoIniciarMenuBordadura,
				SynchronizationBehavior.Async,
				synchronizada: true);
			ComandoIniciarBordadura =
				new SynchronizedCommand(FuncaoComandoIniciarBordadura, SynchronizationBehavior.Async, synchronizada: true);
			ComandoFecharBordadura =
				new SynchronizedCommand(FuncaoComandoFecharBordadura, SynchronizationBehavior.Async, synchronizada: true);
			ComandoCancelarBordadura = new SynchronizedCommand(FuncaoComandoCancelarBordadura,
				SynchronizationBehavior.Async,
				synchronizada: true);
			ComandoPausarGravacao = new SynchronizedCommand(FuncaoComandoPausarDespausarGravacao,
				SynchronizationBehavior.Async,
				synchronizada: true);
			ComandoPintarLinhaAbGuardadaSelecionada = new SynchronizedCommand(
				FuncaoComandoPintarLinhaAbGuardadaSelecionada,
				SynchronizationBehavior.Async,
				synchronizada: true);

			// The command parameter is unboxed to bool, so it must be a boxed bool: null or any
			// other type throws before FuncaoComandoMostrarEsconderBordadura runs.
			ComandoMostrarEsconderBordadura = new SynchronizedCommand(isVisible =>
				{
					FuncaoComandoMostrarEsconderBordadura((bool)isVisible);
				},
				SynchronizationBehavior.Async,
				synchronizada: true);
			ComandoMarcarBandeira = new SynchronizedCommand(FuncaoComandoMarcarBandeira,
				SynchronizationBehavior.Async,
				synchronizada: true);
			ComandoRealinharBordaduraFrente = new SynchronizedCommand(FuncaoComandoRealinharBordaduraFrente,
				SynchronizationBehavior.Async,
				synchronizada: true);
			ComandoRealinharBordaduraTraz = new SynchronizedCommand(FuncaoComandoRealinharBordaduraTraz,
				SynchronizationBehavior.Async,
				synchronizada: true);
			ComandoRealinharBordaduraEsquerda = new SynchronizedCommand(FuncaoComandoRealinharBordaduraEsquerda,
				SynchronizationBehavior.Async,
				synchronizada: true);
			ComandoRealinharBordaduraDireita = new SynchronizedCommand(FuncaoComandoRealinharBordaduraDireita,
				SynchronizationBehavior.Async,
				synchronizada: true);
			ComandoRealinharBordaduraCentro = new SynchronizedCommand(FuncaoComandoRealinharBordaduraCentro,
				SynchronizationBehavior.Async,
				synchronizada: true);

			ComandoManobraEsquerda = new SynchronizedCommand(FuncaoComandoManobraEsquerda,
				SynchronizationBehavior.Async,
				synchronizada: true);
			ComandoManobraDireita = new SynchronizedCommand(FuncaoComandoManobraDireita,
				SynchronizationBehavior.Async,
				synchronizada: true);

			ComandoRemoverLinhaGuardadaSelecionada = new SynchronizedCommand(FuncaoComandoRemoverLinhaGuardadaSelecionada,
				SynchronizationBehavior.Async,
				synchronizada: true);

			InitializeCollections();

			// Every registration returned by RegisterEventHandler goes into this local container.
			// The container is then stored in the disposable field, which keeps all subscriptions
			// in one place.
			var disposable = new DisposableContainer();

			disposable.Add(bus.RegisterEventHandler<EventoVeiculoLinhaAbCriada>(
				new TransientEventMessageHandler<EventoVeiculoLinhaAbCriada>(FuncaoEventoVeiculoLinhaAbCriada)));

			disposable.Add(bus.RegisterEventHandler<EventoVeiculoLinhasGuiaCriadas>(
				new TransientEventMessageHandler<EventoVeiculoLinhasGuiaCriadas>(FuncaoEventoVeiculoLinhasGuiaCriadas)));

			disposable.Add(bus.RegisterEventHandler<EventoVeiculoBordaduraCriada>(
				new TransientEventMessageHandler<EventoVeiculoBordaduraCriada>(FuncaoEventoVeiculoBordaduraCriada)));

			disposable.Add(bus.RegisterEventHandler<EventoVeiculoLinhaSelecionadaMudada>(
				new TransientEventMessageHandler<EventoVeiculoLinhaSelecionadaMudada>(
					FuncaoEventoVeiculoLinhaSelecionadaMudada)));

			disposable.Add(bus.RegisterEventHandler<EventoVeiculoLinhasAbSalvas>(
				new TransientEventMessageHandler<EventoVeiculoLinhasAbSalvas>(FuncaoEventoVeiculoLinhasAbSalvas)));

			disposable.Add(bus.RegisterEventHandler<EventoVeiculoManobraCriada>(
				new TransientEventMessageHandler<EventoVeiculoManobraCriada>(FuncaoEventoVeiculoManobraCriada)));

			disposable.Add(bus.RegisterEventHandler<EventoVeiculoMarcarA>(
				new TransientEventMessageHandler<EventoVeiculoMarcarA>(FuncaoEventoMarcarA)));

			disposable.Add(bus.RegisterEventHandler<EventoVeiculoMarcarB>(
				new TransientEventMessageHandler<EventoVeiculoMarcarB>(FuncaoEventoMarcarB)));

			disposable.Add(bus.RegisterEventHandler<EventoVeiculoBandeiraCriada>(
				new TransientEventMessageHandler<EventoVeiculoBandeiraCriada>(FuncaoEventoBandeiraCriada)));

			disposable.Add(bus.RegisterEventHandler<EventoVeiculoPoligonosKdTree>(
				new TransientEventMessageHandler<EventoVeiculoPoligonosKdTree>(FuncaoEventoVeiculoPoligonosKdTree)));

			disposable.Add(bus.RegisterEventHandler<EventoVeiculoVelocidadeMudada>(
				new TransientEventMessageHandler<EventoVeiculoVelocidadeMudada>(FuncaoEventoVeiculoVelocidadeMudada)));

			disposable.Add(bus.RegisterEventHandler<EventoVeiculoBordaduraCriadaNaoCriada>(
				new TransientEventMessageHandler<EventoVeiculoBordaduraCriadaNaoCriada>(
					FuncaoEventoVeiculoBordaduraNaoCriada)));

			this.disposable?.Dispose();
			this.disposable = disposable;

			// Placeholder manoeuvre with zero size, position and angle.
			// FuncaoEventoVeiculoManobraCriada replaces it.
			ManobraInfo = new ManobraInfo(Metre.Zero, false, Position2D.Zero, ArcDegree.Zero, new Paint(Colors.Black));
		}

		public override IdentidadeTipoControlador IdentidadeTipoControlador =>
			new IdentidadeTipoControlador(IdentidadeTipoAplicacao, 1);

		/// <summary>
		/// The base class sees the current guidance command as its vehicle command, so every read
		/// follows later replacements of ComandoAtualGuia.
		/// </summary>
		public override ComandoVeiculo ComandoVeiculo => ComandoAtualGuia;

		public bool LinhaAbCriada { get; private set; }

		public bool BordaduraPausada { get; set; }

		public bool CriandoBordadura { get; set; }

		public bool ExibirImagemBandeira { get; set; }

		public ComandoVeiculoGuia ComandoAtualGuia { get; private set; }

		public bool UpdateFloorLines { get; set; }

		public bool Recording { get; private set; }

		public Position2D PontoA { get; private set; }

		public Position2D PontoB { get; private set; }

		public Position2D Bandeira { get; private set; } = Position2D.Zero;

		public bool IsBussolaVisible { get; set; }

		public float TiroRetoAngle { get; set; }

		public double DistanciaAteBandeira { get; set; }

		public double DistanciaCriacaoAb { get; set; }

		public double AngleAteBandeira { get; set; }

		public KilometrePerHour Velocidade { get; private set; }

		public int ArrowOn { get; private set; }

		/// <summary>
		/// Selected line number relative to the zero line (SelectedLineIndex minus ZeroLineIndex).
		/// The line events only assign it when the value differs.
		/// </summary>
		public int LineNumber { get; set; }

		public float DistanceToLine { get; private set; }

		public bool GerenciarAbLinhaSelecionada { get; set; }

		/// <summary>
		/// True only when the polygon collection holds slots and the boundary slot has polygons.
		/// The Any() guard keeps it false, without indexing, after Finalizar has cleared the
		/// collections.
		/// </summary>
		public bool BordaduraCriada => ColecaoDeInformacaoShapePolygonMutable.Any() &&
									   ColecaoDeInformacaoShapePolygonMutable[(int)IndexPolygon.Bordadura]
										  .Poligonos.Any();

		/// <summary>
		/// Name of the saved AB line chosen in the list. An ordinal-equal value is ignored.
		/// Otherwise GerenciarAbLinhaSelecionada becomes true for a non-empty name and false for
		/// null or an empty string.
		/// </summary>
		public string LinhaAbGuardadaSelecionada
		{
			get => linhaAbGuardadaSelecionada;
			set
			{
				if (string.Equals(linhaAbGuardadaSelecionada, value, StringComparison.Ordinal))
				{
					return;
				}

				linhaAbGuardadaSelecionada = value;
				GerenciarAbLinhaSelecionada = !string.IsNullOrEmpty(linhaAbGuardadaSelecionada);
			}
		}

		public ManobraInfo ManobraInfo { get; set; }

		public ObservableCollection<InformacaoShapePonto> ColecaoDeInformacaoShapePontoMutable { get; private set; } = new();

		public ObservableCollection<InformacaoShapeLinha>
			ColecaoDeInformacaoShapeLinhaMutable { get; private set; } = new();

		public ObservableCollection<InformacaoShapePoligono> ColecaoDeInformacaoShapePolygonMutable { get; private set; } = new();

		public bool ShowAllLines { get; set; }

		/// <summary>
		/// Buffer side for the next boundary. It defaults to Centro, which gives
		/// FuncaoComandoIniciarBordadura a zero offset. Assigning the current value returns before
		/// the field is written.
		/// </summary>
		public BufferBordadura BufferBordadura
		{
			get => bufferBordadura;
			set
			{
				if (bufferBordadura == value)
				{
					return;
				}

				bufferBordadura = value;
			}
		}

		/// <summary>
		/// Reads the first polygon slot (Bordadura) directly, with no emptiness check.
		/// </summary>
		public bool IsBordaduraVisible => ColecaoDeInformacaoShapePolygonMutable[0].Visivel;

		/// <summary>
		/// Backing field for BufferBordadura, marked with the PropertyChanged library's DoNotNotify
		/// attribute.
		/// </summary>
		[DoNotNotify]
		private BufferBordadura bufferBordadura = BufferBordadura.Centro;

		/// <summary>
		/// Changes a section's status manually, only when the change keeps the rule below. Returns
		/// false for a non-section argument, a missing controller or an inactive controller status,
		/// and also when no branch accepts the change.
		/// </summary>
		public async Task<bool> AlterarStatusSecaoManual(object arg)
		{
			var secoe = arg as ConfiguracaoSecao;
			if (secoe is null ||
				Controlador is null ||
				!Controlador.StatusControlador.Status)
			{
				return false;
			}

			// With three or more sections a change is allowed only at an edge between on and off
			// sections. With one or two sections every change goes through.
			if (StatusDasSessoes.Count > 2)
			{
				// A name that is not found gives -1, which none of the branches accepts, so the
				// method returns false.
				var indexSecoe = StatusDasSessoes.IndexOf(x => x.Nome == secoe.Nome);
				// For a section whose Status is true, the first is accepted if all sections are on
				// or section 1 is off. The last is accepted if all are on or its left neighbour is
				// off. An inner one is accepted if either neighbour is off. Example: five sections
				// [on,on,on,off,off]: index 2 is accepted, index 1 is not.
				if (secoe.Status)
				{
					if (indexSecoe == 0 &&
						(StatusDasSessoes.All(x => x.Status) == true || StatusDasSessoes[1].Status == false))
					{
						await AlterarStatusSecao<AvisosVeiculoGuia>(arg).WithSync();
						return true;
					}

					if (indexSecoe == StatusDasSessoes.Count - 1 &&
						(StatusDasSessoes.All(x => x.Status) == true ||
						 StatusDasSessoes[indexSecoe - 1].Status == false))
					{
						await AlterarStatusSecao<AvisosVeiculoGuia>(arg).WithSync();
						return true;
					}

					if (indexSecoe > 0 &&
						indexSecoe < StatusDasSessoes.Count - 1 &&
						(!StatusDasSessoes[indexSecoe - 1].Status || !StatusDasSessoes[indexSecoe + 1].Status))
					{
						await AlterarStatusSecao<AvisosVeiculoGuia>(arg).WithSync();
						return true;
					}
				}
				else
				{
					// Mirror rule for a section whose Status is false: the first or last is
					// accepted if all are off or its single neighbour is on, and an inner one if
					// either neighbour is on. Example: [on,on,off,off,off] accepts index 2 and
					// rejects index 3.
					if (indexSecoe == 0 &&
						(StatusDasSessoes.All(x => x.Status == false) || StatusDasSessoes[1].Status))
					{
						await AlterarStatusSecao<AvisosVeiculoGuia>(arg).WithSync();
						return true;
					}

					if (indexSecoe == StatusDasSessoes.Count - 1 &&
						(StatusDasSessoes.All(x => x.Status == false) || StatusDasSessoes[indexSecoe - 1].Status))
					{
						await AlterarStatusSecao<AvisosVeiculoGuia>(arg).WithSync();
						return true;
					}

					if (indexSecoe > 0 &&
						indexSecoe < StatusDasSessoes.Count - 1 &&
						(StatusDasSessoes[indexSecoe - 1].Status || StatusDasSessoes[indexSecoe + 1].Status))
					{
						await AlterarStatusSecao<AvisosVeiculoGuia>(arg).WithSync();
						return true;
					}
				}
			}
			else
			{
				await AlterarStatusSecao<AvisosVeiculoGuia>(arg).WithSync();
				return true;
			}

			// Reached only by a rejected change with three or more sections; no status message is
			// sent.
			return false;
		}

		/// <summary>
		/// Returns the planar A-to-B vector, its heading and the planar distance for a geographic
		/// edge.
		/// </summary>
		private Tuple<Vector2D, ArcDegree, double> GetAngleAndMagnitudeFromEdge(GeoEdge2D edge)
		{
			// Both ends are projected through one zone built from the end point, so A and B share
			// a single planar frame and the vector and distance are comparable.
			var utmZone = new UtmZoneRelative(ref edge.EndPoint);
			var pointA = utmZone.ConvertGeoToUtm(edge.StartPoint).ToMetrePoint().ToSinglePrecision();
			var pointB = utmZone.ConvertGeoToUtm(edge.EndPoint).ToMetrePoint().ToSinglePrecision();
			var vetorAB = new Vector2D(pointA, pointB);
			// Heading of A to B in degrees, clockwise from north (+Y), in the range 0 to 360,
			// built from Sign and Atan without Atan2. Example: vector (1,0) gives 90 and (0,-1)
			// gives 180.
			// When A equals B the Atan term divides 0 by 0 and gives NaN.
			var angle = 180 / Math.PI * Math.Abs(Math.PI / 2 *
				((1 + Math.Sign(vetorAB.X)) *
					(1 - Math.Sign(Math.Pow(vetorAB.Y, 2))) - 2) +
				Math.PI / 4 *
				((2 + Math.Sign(vetorAB.X)) * Math.Sign(vetorAB.Y)) +
				Math.Sign(vetorAB.X * vetorAB.Y) *
				Math.Atan((Math.Abs(vetorAB.X) - Math.Abs(vetorAB.Y)) /
								  (Math.Abs(vetorAB.X) + Math.Abs(vetorAB.Y))));

			return new Tuple<Vector2D, ArcDegree, double>(vetorAB, new ArcDegree(angle), pointA.Distance(pointB));
		}

		/// <summary>
		/// Fills each collection only if it is empty, using the fixed names and legends in Index
		/// enum order. A collection that already has entries is kept as it is, even if another one
		/// is rebuilt.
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
					new InformacaoShapePonto
						{ Nome = "Ponto Deslocamento Bordadura", Legenda = legendaPontoDeslocaBordadura }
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

		/// <summary>
		/// Zeroes the distance, arrow and line-number readouts, so nothing is left over from a
		/// previous line.
		/// </summary>
		private void SetDataBarraDeLuzToZero()
		{
			DistanceToLine = 0;
			ArrowOn = 0;
			LineNumber = 0;
		}

		/// <summary>
		/// Clears the state of the current line session. Emptying todasAsLinhasGuia makes the
		/// realign commands and selection-change events inactive until a new guide-line event
		/// arrives.
		/// </summary>
		private void ResetVariables()
		{
			linhaPintada = string.Empty;
			todasAsLinhasGuia.Clear();
			Recording = false;
			currentSelectedLineIndex = 0;
			SetDataBarraDeLuzToZero();
		}

		/// <summary>
		/// Sends an empty AB line to the controller when there is one, then resets the local AB,
		/// guide and follow slots whatever the outcome. The boundary and test line slots are left
		/// untouched.
		/// </summary>
		private async Task ApagarLinhas()
		{
			if (Controlador is object)
			{
				await Bus.Send(
					new ComandoVeiculoCriarLinhaAb(Controlador.Identidade.IdentidadeDispositivo,
						Controlador.Identidade,
						GeoPolyLine2D.Zero)).WithSync();
			}

			ColecaoDeInformacaoShapeLinhaMutable[(int)IndexLinha.LinhaAb] =
				new InformacaoShapeLinha { Nome = "Linha AB", Legenda = legendaLinhaAb };
			ColecaoDeInformacaoShapeLinhaMutable[(int)IndexLinha.LinhasGuia] =
				new InformacaoShapeLinha { Nome = "Linhas Guia", Legenda = legendaLinhasGuia };
			ColecaoDeInformacaoShapeLinhaMutable[(int)IndexLinha.LinhaToFollow] =
				new InformacaoShapeLinha { Nome = "Linha to follow", Legenda = legendaLinhaASeguir };
			PontoA = Position2D.Zero;
			PontoB = Position2D.Zero;
			LinhaAbCriada = false;
			linhaPintada = string.Empty;
			ResetVariables();
		}

		/// <summary>
		/// Angle of (x, y) in degrees, counter-clockwise from +X, shifted into 0 to 360. Example:
		/// (0,-1) gives -90, which becomes 270. (0,0) gives 0.
		/// </summary>
		private double GetVectorAngle(double x, double y)
		{
			var rad = Math.Atan2(y, x);
			var deg = rad * (180 / Math.PI);
			if (deg < 0.0)
			{
				deg += 360.0;
			}

			return deg;
		}

		/// <summary>
		/// Rebuilds the list of saved names after the ShowAllLines filter changes. Hidden curves
		/// are only listed when ShowAllLines is true, and linhaPintada moves to the first listed
		/// name, or empty when none is listed.
		/// </summary>
		private void OnShowAllLinesChanged()
		{
			LinhasAbGuardadas.Clear();
			foreach (var shapeCurva in informacaoLinhasAbGuardadas.Curvas
										.Where(shapeCurva => shapeCurva.IsVisible || ShowAllLines))
			{
				LinhasAbGuardadas.Add(shapeCurva.Nome);
			}

			linhaPintada = LinhasAbGuardadas.Any()
				? LinhasAbGuardadas[0]
				: string.Empty;
		}

		protected override Task Inicializar() => base.Inicializar();

		/// <summary>
		/// Runs the base and generic finalizers first, then empties the shape collections and line
		/// state. Later event handlers that find an empty collection call InitializeCollections
		/// before writing.
		/// </summary>
		protected override async Task Finalizar()
		{
			await base.Finalizar().WithSync();
			await Finalizar<AvisosVeiculoGuia>().WithSync();

			ColecaoDeInformacaoShapePontoMutable.Clear();
			ColecaoDeInformacaoShapeLinhaMutable.Clear();
			ColecaoDeInformacaoShapePolygonMutable.Clear();

			LinhasAbGuardadas.Clear();
			CriandoBordadura = false;
			criandoLinha = false;
			LinhaAbCriada = false;
			informacaoLinhasAbGuardadas = new InformacaoCurvaAB();
			Bandeira = Position2D.Zero;
			ExibirImagemBandeira = false;
		}

		protected override Task AlterarCorteSecao() => AlterarCorteSecao<AvisosVeiculoGuia>();

		protected override async Task AlterarCorteSecaoSecao(object arg)
		{
			await AlterarCorteSecaoSecao<AvisosVeiculoGuia>(arg).WithSync();
		}

		protected override Task AlterarComando() => AlterarComando(ComandoAtualGuia);

		protected override async Task AlterarStatus()
		{
			await AlterarStatus<AvisosVeiculoGuia>().WithSync();
		}

		/// <summary>
		/// Section status changes pass through AlterarStatusSecaoManual so that the edge rule
		/// applies. Its bool result is not used here.
		/// </summary>
		protected override async Task AlterarStatusSecao(object arg)
		{
			await AlterarStatusSecaoManual(arg).WithSync();
		}

		protected override Task AlterarParametros() => AlterarParametros<AvisosVeiculoGuia>();

		protected override Task AlterarContorno() => AlterarContorno<AvisosVeiculoGuia>();

		protected override Task AlterarLinha() => AlterarLinha<AvisosVeiculoGuia>();

		protected override Task AlterarReta() => AlterarReta<AvisosVeiculoGuia>();

		protected override Task PausarLinha() => PausarLinha<AvisosVeiculoGuia>();

		protected override Task CancelarLinha() => CancelarLinha<AvisosVeiculoGuia>();

		/// <summary>
		/// Takes a Clone of the command only when it is a ComandoVeiculoGuia. Any other command
		/// type is ignored and the current guidance command stays.
		/// </summary>
		protected override void ComandoControladorAlterado<TComando>(TComando comando)
		{
			if (comando is ComandoVeiculoGuia comandoVeiculoGuia)
			{
				ComandoAtualGuia = comandoVeiculoGuia.Clone();
			}
		}

		#region Comandos

		public ICommand ComandoCancelar { get; }

		public ICommand ComandoTipoDeLinhaRetaAb { get; }

		public ICommand ComandoTipoDeLinhaCurvaAb { get; }

		public ICommand ComandoTipoDeLinhaCurvaLivre { get; }

		public ICommand ComandoMarcarBandeira { get; }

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

		#endregion

		/// <summary>
		/// Creates a straight AB line from the vehicle's heading. Without a controller or a heading
		/// value nothing is sent.
		/// </summary>
		private async Task FuncaoComandoAlinharTiroReto()
		{
			if (Controlador is null || Sensores.Heading is null)
			{
				return;
			}

			var pos1 = Controlador.StatusControlador.Posicao;
			// Second point, 25 m from the current position along a rhumb line at the sensor
			// heading.
			var pos2 = pos1.RhumbDestinationPoint(new Metre(25), new ArcDegree(Sensores.Heading.Value));
			var newLine = new GeoPolyLine2D(new[] { pos1, pos2 });

			var comandoCriarLinhaAb =
				new ComandoVeiculoCriarLinhaAb(Controlador.Identidade.IdentidadeDispositivo,
					Controlador.Identidade,
					newLine);
			await Bus.Send(comandoCriarLinhaAb).WithSync();
			// PontoA and PontoB are set locally here after the send, rather than through the
			// MarcarA and MarcarB events.
			PontoA = pos1;
			PontoB = pos2;
		}

		/// <summary>
		/// Opens the straight-line compass seeded with the current heading. In perspective mode the
		/// compass is forced hidden instead.
		/// </summary>
		private void FuncaoComandoAbrirBussolaTiroRecto()
		{
			if (Controlador is null || Sensores.Heading is null)
			{
				return;
			}

			if (PerspectiveMode)
			{
				IsBussolaVisible = false;
				return;
			}

			IsBussolaVisible = true;
			TiroRetoAngle = Sensores.Heading.Value;
		}

		/// <summary>
		/// Closes the compass and, when the argument is true, creates an AB line along
		/// TiroRetoAngle. A null argument counts as false. A non-null argument that is not a bool
		/// throws at the cast.
		/// </summary>
		private async Task FuncaoComandoFecharBussolaTiroRecto(object? criarLinha)
		{
			if (Controlador is null)
			{
				return;
			}

			criarLinha ??= false;
			IsBussolaVisible = false;

			if (!(bool)criarLinha)
			{
				return;
			}

			// The 25 m seed segment is extended by 100 000 m with trimEnd set, giving the line its
			// length.
			var distanciaExtensao = new Metre(100000);

			var pos1 = Controlador.StatusControlador.Posicao;
			var pos2 = pos1.RhumbDestinationPoint(new Metre(25), new ArcDegree(TiroRetoAngle));

			var currentLinhaTiroReto =
				new GeoPolyLine2D(new[] { pos1, pos2 }).Extend(distanciaExtensao, trimEnd: true);

			// In free-curve mode the drawn AB, guide and follow slots are kept; in other modes
			// they are reset before the new line is sent.
			if (currentTipoDeLinha != TipoDeLinha.TipoLivreGravada)
			{
				ColecaoDeInformacaoShapeLinhaMutable[(int)IndexLinha.LinhaAb] =
					new InformacaoShapeLinha { Nome = "Linha AB", Legenda = legendaLinhaAb };
				ColecaoDeInformacaoShapeLinhaMutable[(int)IndexLinha.LinhasGuia] =
					new InformacaoShapeLinha { Nome = "Linhas Guia", Legenda = legendaLinhasGuia };
				ColecaoDeInformacaoShapeLinhaMutable[(int)IndexLinha.LinhaToFollow] =
					new InformacaoShapeLinha { Nome = "Linha to follow", Legenda = legendaLinhaASeguir };
			}

			var comandoCriarLinhaAb =
				new ComandoVeiculoCriarLinhaAb(Controlador.Identidade.IdentidadeDispositivo,
					Controlador.Identidade,
					currentLinhaTiroReto);

			await Bus.Send(comandoCriarLinhaAb).WithSync();
		}

		/// <summary>
		/// Realigns to the zero line. Unlike the centre, left and right commands, it does not
		/// require any guide lines to be loaded.
		/// </summary>
		private async Task FuncaoComandoRealinharZero()
		{
			if (Controlador is null)
			{
				return;
			}

			await Bus.Send(
				new ComandoVeiculoRealinhar(Controlador.Identidade.IdentidadeDispositivo,
					Controlador.Identidade,
					DirecaoDeRealinhamento.AlinharPorZero,
					GeoPolyLine2D.Zero)).WithSync();
		}

		/// <summary>
		/// Realigns on the centre of the followed guide line, which is taken from todasAsLinhasGuia
		/// at currentSelectedLineIndex.
		/// </summary>
		private async Task FuncaoComandoRealinharCentro()
		{
			if (Controlador is null || todasAsLinhasGuia.Count == 0)
			{
				return;
			}

			await Bus.Send(
				new ComandoVeiculoRealinhar(Controlador.Identidade.IdentidadeDispositivo,
					Controlador.Identidade,
					DirecaoDeRealinhamento.AlinharPorCentro,
					todasAsLinhasGuia[currentSelectedLineIndex])).WithSync();
		}

		/// <summary>
		/// Left and right realign send an empty line; they only require that guide lines exist.
		/// </summary>
		private async Task FuncaoComandoRealinharDireita()
		{
			if (Controlador is null || todasAsLinhasGuia.Count == 0)
			{
				return;
			}

			await Bus.Send(
				new ComandoVeiculoRealinhar(Controlador.Identidade.IdentidadeDispositivo,
					Controlador.Identidade,
					DirecaoDeRealinhamento.AlinharPorDireita,
					GeoPolyLine2D.Zero)).WithSync();
		}

		private async Task FuncaoComandoRealinharEsquerda()
		{
			if (Controlador is null || todasAsLinhasGuia.Count == 0)
			{
				return;
			}

			await Bus.Send(
				new ComandoVeiculoRealinhar(Controlador.Identidade.IdentidadeDispositivo,
					Controlador.Identidade,
					DirecaoDeRealinhamento.AlinharPorEsquerda,
					GeoPolyLine2D.Zero)).WithSync();
		}

		/// <summary>
		/// Boundary realign commands refuse to run without a selected job or when any contour point
		/// equals Position2D.Zero.
		/// </summary>
		private async Task FuncaoComandoRealinharBordaduraCentro()
		{
			if (Controlador is null || TrabalhoSelecionado is null ||
				TrabalhoSelecionado.Contorno.GeoPolyLine2D.Points.Any(x => x == Position2D.Zero))
			{
				return;
			}

			// The contour's last point is removed in place before sending, so each call removes
			// one more point from that same contour.
			TrabalhoSelecionado.Contorno.GeoPolyLine2D.RemovePointAt(TrabalhoSelecionado.Contorno.GeoPolyLine2D
				.Length -
																	 1);

			await Bus.Send(
				new ComandoVeiculoRealinhar(Controlador.Identidade.IdentidadeDispositivo,
					Controlador.Identidade,
					DirecaoDeRealinhamento.AlinharPorCentro,
					TrabalhoSelecionado.Contorno.GeoPolyLine2D)).WithSync();
		}

		/// <summary>
		/// Front and back realign send the boundary-specific directions with an empty line.
		/// </summary>
		private async Task FuncaoComandoRealinharBordaduraFrente()
		{
			if (Controlador is null || TrabalhoSelecionado is null ||
				TrabalhoSelecionado.Contorno.GeoPolyLine2D.Points.Any(x => x == Position2D.Zero))
			{
				return;
			}

			await Bus.Send(
				new ComandoVeiculoRealinhar(Controlador.Identidade.IdentidadeDispositivo,
					Controlador.Identidade,
					DirecaoDeRealinhamento.AlinharBordaduraPorFrente,
					GeoPolyLine2D.Zero)).WithSync();
		}

		private async Task FuncaoComandoRealinharBordaduraTraz()
		{
			if (Controlador is null || TrabalhoSelecionado is null ||
				TrabalhoSelecionado.Contorno.GeoPolyLine2D.Points.Any(x => x == Position2D.Zero))
			{
				return;
			}

			await Bus.Send(
				new ComandoVeiculoRealinhar(Controlador.Identidade.IdentidadeDispositivo,
					Controlador.Identidade,
					DirecaoDeRealinhamento.AlinharBordaduraPorTraz,
					GeoPolyLine2D.Zero)).WithSync();
		}

		/// <summary>
		/// The left and right boundary commands send the same directions (AlinharPorEsquerda and
		/// AlinharPorDireita) as the guide-line realign commands.
		/// </summary>
		private async Task FuncaoComandoRealinharBordaduraEsquerda()
		{
			if (Controlador is null || TrabalhoSelecionado is null ||
				TrabalhoSelecionado.Contorno.GeoPolyLine2D.Points.Any(x => x == Position2D.Zero))
			{
				return;
			}

			await Bus.Send(
				new ComandoVeiculoRealinhar(Controlador.Identidade.IdentidadeDispositivo,
					Controlador.Identidade,
					DirecaoDeRealinhamento.AlinharPorEsquerda,
					GeoPolyLine2D.Zero)).WithSync();
		}

		private async Task FuncaoComandoRealinharBordaduraDireita()
		{
			if (Controlador is null || TrabalhoSelecionado is null ||
				TrabalhoSelecionado.Contorno.GeoPolyLine2D.Points.Any(x => x == Position2D.Zero))
			{
				return;
			}

			await Bus.Send(
				new ComandoVeiculoRealinhar(Controlador.Identidade.IdentidadeDispositivo,
					Controlador.Identidade,
					DirecaoDeRealinhamento.AlinharPorDireita,
					GeoPolyLine2D.Zero)).WithSync();
		}

		/// <summary>
		/// The bool in ComandoVeiculoManobra is false for the left manoeuvre and true for the right
		/// one.
		/// </summary>
		private async Task FuncaoComandoManobraEsquerda()
		{
			if (Controlador is null)
			{
				return;
			}

			await Bus.Send(
				new ComandoVeiculoManobra(Controlador.Identidade.IdentidadeDispositivo,
					Controlador.Identidade,
					false)).WithSync();
		}

		private async Task FuncaoComandoManobraDireita()
		{
			if (Controlador is null)
			{
				return;
			}

			await Bus.Send(
				new ComandoVeiculoManobra(Controlador.Identidade.IdentidadeDispositivo,
					Controlador.Identidade,
					true)).WithSync();
		}

		/// <summary>
		/// Asks the controller to delete the selected saved line. When that line is the one
		/// currently painted, the drawn lines are also wiped.
		/// </summary>
		private async Task FuncaoComandoRemoverLinhaGuardadaSelecionada()
		{
			if (Controlador is null || LinhaAbGuardadaSelecionada is null)
			{
				return;
			}

			await Bus.Send(
				new ComandoVeiculoApagarLinhaGuardada(Controlador.Identidade.IdentidadeDispositivo,
					Controlador.Identidade,
					LinhaAbGuardadaSelecionada)).WithSync();

			// A name containing "Livre" (case-sensitive) also clears curvaLivreCriada, so later
			// guide lines use the seven-line window again.
			if (LinhaAbGuardadaSelecionada == linhaPintada)
			{
				if (linhaPintada.Contains("Livre", StringComparison.InvariantCulture))
				{
					curvaLivreCriada = false;
				}

				await ApagarLinhas().WithSync();
			}
		}

		/// <summary>
		/// Asks the controller to show the last flag.
		/// </summary>
		private async Task FuncaoComandoMostrarUltimaBandeira()
		{
			if (Controlador is null)
			{
				return;
			}

			var comandoMostrarUltimaBandeira =
				new ComandoVeiculoMostrarUltimaBandeira(Controlador.Identidade.IdentidadeDispositivo,
					Controlador.Identidade);
			await Bus.Send(comandoMostrarUltimaBandeira).WithSync();
		}

		/// <summary>
		/// Each line-type command sends its state-machine step first and records currentTipoDeLinha
		/// only after the send has completed.
		/// </summary>
		private async Task FuncaoComandoIniciarRetaAb()
		{
			if (Controlador is null)
			{
				return;
			}

			var comandoMaquinaDeEstados = new ComandoVeiculoGuiaComandoMaquinaDeEstados(
				Controlador.Identidade.IdentidadeDispositivo,
				Controlador.Identidade,
				ComandoMaquinaDeEstados.IniciarPlanejamentoLinhaReta);
			await Bus.Send(comandoMaquinaDeEstados).WithSync();
			currentTipoDeLinha = TipoDeLinha.TipoReta;
		}

		private async Task FuncaoComandoIniciarCurvaAb()
		{
			if (Controlador is null)
			{
				return;
			}

			var comandoMaquinaDeEstados = new ComandoVeiculoGuiaComandoMaquinaDeEstados(
				Controlador.Identidade.IdentidadeDispositivo,
				Controlador.Identidade,
				ComandoMaquinaDeEstados.IniciarPlanejamentoLinhaCurva);
			await Bus.Send(comandoMaquinaDeEstados).WithSync();
			currentTipoDeLinha = TipoDeLinha.TipoCurva;
		}

		private async Task FuncaoComandoTipoDeLinhaCurvaLivre()
		{
			if (Controlador is null)
			{
				return;
			}

			// Recording is cleared before the free-line step is sent, so the next
			// FuncaoComandoGravarCurvaLivre starts a recording.
			Recording = false;
			var comandoMaquinaDeEstados = new ComandoVeiculoGuiaComandoMaquinaDeEstados(
				Controlador.Identidade.IdentidadeDispositivo,
				Controlador.Identidade,
				ComandoMaquinaDeEstados.TipoLinhaLivre);
			await Bus.Send(comandoMaquinaDeEstados).WithSync();
			currentTipoDeLinha = TipoDeLinha.TipoLivreGravada;
		}

		/// <summary>
		/// Cancels line creation in the controller, then clears the local recording and
		/// boundary-creation flags.
		/// </summary>
		private async Task FuncaoComandoCancelar()
		{
			if (Controlador is null)
			{
				return;
			}

			var comandoMaquinaDeEstados = new ComandoVeiculoGuiaComandoMaquinaDeEstados(
				Controlador.Identidade.IdentidadeDispositivo,
				Controlador.Identidade,
				ComandoMaquinaDeEstados.CancelarLinha);
			await Bus.Send(comandoMaquinaDeEstados).WithSync();
			Recording = false;
			CriandoBordadura = false;
		}

		/// <summary>
		/// Marks point A through the state machine. The point itself arrives later through
		/// FuncaoEventoMarcarA.
		/// </summary>
		private async Task FuncaoComandoMarcarPontoA()
		{
			if (Controlador is null)
			{
				return;
			}

			// Outside free-curve mode the free-curve flag is cleared, so the new line's guide
			// lines use the seven-line window.
			if (currentTipoDeLinha != TipoDeLinha.TipoLivreGravada)
			{
				curvaLivreCriada = false;
			}

			criandoLinha = true;

			var comandoMaquinaDeEstados = new ComandoVeiculoGuiaComandoMaquinaDeEstados(
				Controlador.Identidade.IdentidadeDispositivo,
				Controlador.Identidade,
				ComandoMaquinaDeEstados.MarcarA);

			await Bus.Send(comandoMaquinaDeEstados).WithSync();

			if (currentTipoDeLinha != TipoDeLinha.TipoLivreGravada)
			{
				ColecaoDeInformacaoShapeLinhaMutable[(int)IndexLinha.LinhaAb] =
					new InformacaoShapeLinha { Nome = "Linha AB", Legenda = legendaLinhaAb };
				ColecaoDeInformacaoShapeLinhaMutable[(int)IndexLinha.LinhasGuia] =
					new InformacaoShapeLinha { Nome = "Linhas Guia", Legenda = legendaLinhasGuia };
				ColecaoDeInformacaoShapeLinhaMutable[(int)IndexLinha.LinhaToFollow] =
					new InformacaoShapeLinha { Nome = "Linha to follow", Legenda = legendaLinhaASeguir };
			}

			// ResetVariables runs last and empties todasAsLinhasGuia, which disables realignment
			// until new guide lines arrive.
			ResetVariables();
		}

		/// <summary>
		/// Marks point B. PontoB is set only when FuncaoEventoMarcarB arrives.
		/// </summary>
		private async Task FuncaoComandoMarcarPontoB()
		{
			if (Controlador is null)
			{
				return;
			}

			criandoLinha = false;

			var comandoMaquinaDeEstados = new ComandoVeiculoGuiaComandoMaquinaDeEstados(
				Controlador.Identidade.IdentidadeDispositivo,
				Controlador.Identidade,
				ComandoMaquinaDeEstados.MarcarB);
			await Bus.Send(comandoMaquinaDeEstados).WithSync();
		}

		/// <summary>
		/// Starts a boundary offset sideways by half the implement width plus the session's X
		/// displacement. Example: width 6 m and displacement X 0.5 m give -2.5 m on the left, 3.5 m
		/// on the right and 0 in the centre.
		/// </summary>
		private async Task FuncaoComandoIniciarBordadura()
		{
			if (Controlador is null)
			{
				return;
			}

			var deslocamento = Metre.Zero;

			// Centro, and any value without a case, keeps the zero offset.
			switch (BufferBordadura)
			{
				case BufferBordadura.Esquerda:
					deslocamento = -larguraImplemento / 2 + Controlador.ConfiguracaoControlador.SessaoDeTrabalho
						.Deslocamento.X;
					break;
				case BufferBordadura.Direita:
					deslocamento = larguraImplemento / 2 + Controlador.ConfiguracaoControlador.SessaoDeTrabalho
						.Deslocamento.X;
					break;
			}

			var comandoIniciarBordadura =
				new ComandoVeiculoIniciarBordadura(Controlador.Identidade.IdentidadeDispositivo,
					Controlador.Identidade,
					deslocamento);
			await Bus.Send(comandoIniciarBordadura).WithSync();
			BordaduraPausada = false;
		}

		/// <summary>
		/// Closes the boundary through the state machine and clears the local pause flag.
		/// </summary>
		private async Task FuncaoComandoFecharBordadura()
		{
			if (Controlador is null)
			{
				return;
			}

			var comandoMaquinaDeEstados = new ComandoVeiculoGuiaComandoMaquinaDeEstados(
				Controlador.Identidade.IdentidadeDispositivo,
				Controlador.Identidade,
				ComandoMaquinaDeEstados.FecharBordadura);
			await Bus.Send(comandoMaquinaDeEstados).WithSync();
			BordaduraPausada = false;
		}

		private async Task FuncaoComandoCancelarBordadura()
		{
			if (Controlador is null)
			{
				return;
			}

			var comandoMaquinaDeEstados = new ComandoVeiculoGuiaComandoMaquinaDeEstados(
				Controlador.Identidade.IdentidadeDispositivo,
				Controlador.Identidade,
				ComandoMaquinaDeEstados.CancelarBordadura);
			await Bus.Send(comandoMaquinaDeEstados).WithSync();

			// The boundary line slot is replaced with an empty entry that has only the legend and
			// no Nome.
			ColecaoDeInformacaoShapeLinhaMutable[(int)IndexLinha.LinhaBordadura] =
				new InformacaoShapeLinha { Legenda = legendaLinhaBordadura };
			CriandoBordadura = false;
			BordaduraPausada = false;
		}

		/// <summary>
		/// Toggles a free-curve recording: the first call starts it, the next call stops it.
		/// </summary>
		private async Task FuncaoComandoGravarCurvaLivre()
		{
			if (Controlador is null)
			{
				return;
			}

			Recording = !Recording;

			if (Recording)
			{
				// The selection restarts at index 0 and the readouts are zeroed for the new
				// recording.
				currentSelectedLineIndex = 0;

				criandoLinha = true;

				var comandoMaquinaDeEstados = new ComandoVeiculoGuiaComandoMaquinaDeEstados(
					Controlador.Identidade.IdentidadeDispositivo,
					Controlador.Identidade,
					ComandoMaquinaDeEstados.IniciarGravacaoLinhaLivre);
				await Bus.Send(comandoMaquinaDeEstados).WithSync();

				SetDataBarraDeLuzToZero();
			}
			else
			{
				criandoLinha = false;
				// After a stop, the free-curve flag switches the guide-line window to three lines.
				curvaLivreCriada = true;

				var comandoMaquinaDeEstados = new ComandoVeiculoGuiaComandoMaquinaDeEstados(
					Controlador.Identidade.IdentidadeDispositivo,
					Controlador.Identidade,
					ComandoMaquinaDeEstados.PararGravacaoLinhaLivre);
				await Bus.Send(comandoMaquinaDeEstados).WithSync();
			}
		}

		/// <summary>
		/// Clears the local boundary flags before asking the controller for the boundary screen.
		/// </summary>
		private async Task FuncaoComandoIniciarMenuBordadura()
		{
			if (Controlador is null)
			{
				return;
			}

			CriandoBordadura = false;
			BordaduraPausada = false;

			var comandoMaquinaDeEstados = new ComandoVeiculoGuiaComandoMaquinaDeEstados(
				Controlador.Identidade.IdentidadeDispositivo,
				Controlador.Identidade,
				ComandoMaquinaDeEstados.TelaAbrirBordadura);

			await Bus.Send(comandoMaquinaDeEstados).WithSync();
		}

		private async Task FuncaoComandoPausarDespausarGravacao()
		{
			if (Controlador is null)
			{
				return;
			}

			var comandoMaquinaDeEstados =
				new ComandoVeiculoGuiaComandoMaquinaDeEstados(Controlador.Identidade.IdentidadeDispositivo,
					Controlador.Identidade,
					ComandoMaquinaDeEstados.BordaduraPausarRetomarGravacao);
			// The pause flag is flipped before the send, so it has already changed if the send
			// throws.
			BordaduraPausada = !BordaduraPausada;
			await Bus.Send(comandoMaquinaDeEstados).WithSync();
		}

		/// <summary>
		/// Sends the selected saved curve to the controller as the AB line.
		/// </summary>
		private async Task FuncaoComandoPintarLinhaAbGuardadaSelecionada()
		{
			// Does nothing without a controller, an empty list, an empty selection, or a name
			// containing the text of TipoDeLinha.NaoCriada.
			if (Controlador is null ||
				LinhasAbGuardadas.Count == 0 ||
				string.IsNullOrEmpty(LinhaAbGuardadaSelecionada) ||
				LinhaAbGuardadaSelecionada.Contains(TipoDeLinha.NaoCriada.ToString(),
					StringComparison.InvariantCulture))
			{
				return;
			}

			ResetVariables();

			// First throws when the selected name is not in informacaoLinhasAbGuardadas, so the
			// selection must come from the current saved list.
			var linhaAb =
				informacaoLinhasAbGuardadas.Curvas.First(shapeCurva => shapeCurva.Nome == LinhaAbGuardadaSelecionada);

			await Bus.Send(new ComandoVeiculoCriarLinhaAb(Controlador.Identidade.IdentidadeDispositivo,
				Controlador.Identidade,
				linhaAb.Curva)).WithSync();
			linhaPintada = LinhaAbGuardadaSelecionada;
			// The window choice follows the name: a case-insensitive "CurvaLivre" match selects
			// the three-line window.
			curvaLivreCriada = linhaAb.Nome.Contains("CurvaLivre", StringComparison.InvariantCultureIgnoreCase);
		}

		/// <summary>
		/// Shows or hides the boundary polygon slot; it does nothing until a boundary exists.
		/// </summary>
		private void FuncaoComandoMostrarEsconderBordadura(bool isVisible = false)
		{
			if (Controlador is null || !BordaduraCriada)
			{
				return;
			}

			ColecaoDeInformacaoShapePolygonMutable[(int)IndexPolygon.Bordadura].Visivel = isVisible;
		}

		private async Task FuncaoComandoMarcarBandeira()
		{
			if (Controlador is null)
			{
				return;
			}

			// The flag is placed at the current controller position, with no offset applied.
			var posicaoDeslocadaParaFrente = Controlador.StatusControlador.Posicao;
			var comandoMarcarBandeira = new ComandoVeiculoCriarBandeira(
				Controlador.Identidade.IdentidadeDispositivo,
				Controlador.Identidade,
				posicaoDeslocadaParaFrente);

			await Bus.Send(comandoMarcarBandeira).WithSync();
		}

		/// <summary>
		/// Posts to the synchronization context and raises NotifyBordaduraCriada or
		/// ShowPopupBordaduraNaoCriada depending on the notification. Returns at once without
		/// waiting for the post to run.
		/// </summary>
		private Task FuncaoEventoVeiculoBordaduraNaoCriada(
			EventoVeiculoBordaduraCriadaNaoCriada notification,
			CancellationToken cancellationtoken)
		{
			SynchronizationContext.Post(_ =>
			{
				if (notification.BordaduraCriada)
				{
					NotifyBordaduraCriada?.Invoke();
				}
				else
				{
					ShowPopupBordaduraNaoCriada?.Invoke();
				}
			}, null);
			return Task.CompletedTask;
		}

		private Task FuncaoEventoVeiculoLinhasAbSalvas(
			EventoVeiculoLinhasAbSalvas notification,
			CancellationToken cancellationtoken)
		{
			// The field is assigned on the calling thread. The bound list is rebuilt later on the
			// synchronization context with the same filter as OnShowAllLinesChanged.
			informacaoLinhasAbGuardadas = notification.CurvasSalvas;
			SynchronizationContext.Post(_ =>
			{
				LinhasAbGuardadas.Clear();
				foreach (var shapeCurva in informacaoLinhasAbGuardadas.Curvas
											.Where(shapeCurva => shapeCurva.IsVisible || ShowAllLines))
				{
					LinhasAbGuardadas.Add(shapeCurva.Nome);
				}

				linhaPintada = LinhasAbGuardadas.Any()
					? LinhasAbGuardadas[0]
					: string.Empty;
			}, null);
			return Task.CompletedTask;
		}

		/// <summary>
		/// Replaces ManobraInfo with the event's size, side, position and angle, always drawn with
		/// corManobra.
		/// </summary>
		private Task FuncaoEventoVeiculoManobraCriada(
			EventoVeiculoManobraCriada notification,
			CancellationToken cancellationtoken)
		{
			ManobraInfo = new ManobraInfo(notification.Size,
				notification.Direita,
				notification.Position,
				notification.Angle,
				corManobra);
			return Task.CompletedTask;
		}

		private Task FuncaoEventoBandeiraCriada(
			EventoVeiculoBandeiraCriada notification,
			CancellationToken cancellationtoken)
		{
			Bandeira = notification.PosicaoBandeira;
			return Task.CompletedTask;
		}

		/// <summary>
		/// Sets PontoA or PontoB from the controller's reply to the MarcarA and MarcarB commands.
		/// </summary>
		private Task FuncaoEventoMarcarA(
			EventoVeiculoMarcarA notification,
			CancellationToken cancellationToken)
		{
			PontoA = notification.PontoA;
			return Task.CompletedTask;
		}

		private Task FuncaoEventoMarcarB(
			EventoVeiculoMarcarB notification,
			CancellationToken cancellationToken)
		{
			PontoB = notification.PontoB;
			return Task.CompletedTask;
		}

		/// <summary>
		/// Switches to the synchronization context before assigning Velocidade.
		/// </summary>
		private async Task FuncaoEventoVeiculoVelocidadeMudada(
			EventoVeiculoVelocidadeMudada notification,
			CancellationToken cancellationtoken)
		{
			await ContextSwitcher.SwitchTo(SynchronizationContext);
			Velocidade = notification.Velocidade;
		}

		private Task FuncaoEventoVeiculoPoligonosKdTree(
			EventoVeiculoPoligonosKdTree notification,
			CancellationToken cancellationtoken)
		{
			// Any empty collection means Finalizar has run; the empty ones are rebuilt so that the
			// slot index below exists.
			if (!ColecaoDeInformacaoShapePontoMutable.Any() ||
				!ColecaoDeInformacaoShapeLinhaMutable.Any() ||
				!ColecaoDeInformacaoShapePolygonMutable.Any())
			{
				InitializeCollections();
			}

			var shapePoligonos = notification.PoligonosTrajetoria.Select(x => new ShapePoligono(x));

			// The KD-tree polygon slot is emptied and refilled, so each event replaces the
			// previous set rather than adding to it.
			ColecaoDeInformacaoShapePolygonMutable[(int)IndexPolygon.PoligonosKdTree].Poligonos.Clear();
			ColecaoDeInformacaoShapePolygonMutable[(int)IndexPolygon.PoligonosKdTree].Poligonos
															   .AddRange(shapePoligonos);
			return Task.CompletedTask;
		}

		/// <summary>
		/// Stores the new guide lines, draws a window of them around the selection plus the
		/// followed line, and updates the selection indices and LineNumber.
		/// </summary>
		private Task FuncaoEventoVeiculoLinhasGuiaCriadas(
			EventoVeiculoLinhasGuiaCriadas notification,
			CancellationToken cancellationtoken)
		{
			if (!ColecaoDeInformacaoShapePontoMutable.Any() ||
				!ColecaoDeInformacaoShapeLinhaMutable.Any() ||
				!ColecaoDeInformacaoShapePolygonMutable.Any())
			{
				InitializeCollections();
			}

			// The lines are materialised once, so the emptiness check and the stored list read the
			// same items.
			var geoPolyLines2Ds = notification.LinhasGuia.ToArray();

			// With no lines, the guide and follow slots are reset and the list is emptied. The
			// indices and LineNumber keep their previous values.
			if (!geoPolyLines2Ds.Any())
			{
				ColecaoDeInformacaoShapeLinhaMutable[(int)IndexLinha.LinhasGuia] =
					new InformacaoShapeLinha { Nome = "Linhas Guia", Legenda = legendaLinhasGuia };
				ColecaoDeInformacaoShapeLinhaMutable[(int)IndexLinha.LinhaToFollow] =
					new InformacaoShapeLinha { Nome = "Linha to follow", Legenda = legendaLinhaASeguir };

				todasAsLinhasGuia = geoPolyLines2Ds.ToList();
				return Task.CompletedTask;
			}

			todasAsLinhasGuia = geoPolyLines2Ds.ToList();

			List<ShapeLinha> shapeLinhas;
			// The window of lines is only taken when planning is incomplete and there are at least
			// 3 guide lines; otherwise every line is drawn. Near either end of the list the window
			// keeps only the lines that exist.
			if (!notification.PlanejamentoCompleto && !(todasAsLinhasGuia.Count < 3))
			{
				// A straight or AB curve pattern shows 7 lines centred on the selected one
				// (index-3 to index+3). A free curve shows only 3 (index-1 to index+1). Example:
				// SelectedLineIndex 10 shows lines 7 to 13, and SelectedLineIndex 1 lines 0 to 4.
				if (!curvaLivreCriada)
				{
					// normal LinhasGuia
					shapeLinhas = todasAsLinhasGuia
								 .Select(x => new ShapeLinha(x))
								 .Take(notification.SelectedLineIndex + 4)
								 .Skip(notification.SelectedLineIndex - 3)
								 .ToList();
				}
				else
				{
					// curva livre lines
					shapeLinhas = todasAsLinhasGuia
								 .Select(x => new ShapeLinha(x))
								 .Take(notification.SelectedLineIndex + 2)
								 .Skip(notification.SelectedLineIndex - 1)
								 .ToList();
				}
			}
			else
			{
				shapeLinhas = todasAsLinhasGuia
							 .Select(x => new ShapeLinha(x))
							 .ToList();
			}

			ColecaoDeInformacaoShapeLinhaMutable[(int)IndexLinha.LinhasGuia] =
				new InformacaoShapeLinha(shapeLinhas, legenda: legendaLinhasGuia);

			// The followed line is indexed straight from the notification, so SelectedLineIndex
			// must be inside todasAsLinhasGuia or this throws.
			var selectedLine = new InformacaoShapeLinha(new[]
															{
																	new ShapeLinha(
																		todasAsLinhasGuia[notification
																							 .SelectedLineIndex])
																},
														"Linhas Guia",
														legenda: legendaLinhaASeguir);

			ColecaoDeInformacaoShapeLinhaMutable[(int)IndexLinha.LinhaToFollow] = selectedLine;

			// These indices are what FuncaoEventoVeiculoLinhaSelecionadaMudada compares against to
			// skip duplicate notifications.
			currentSelectedLineIndex = notification.SelectedLineIndex;
			zeroLineIndex = notification.ZeroLineIndex;
			// Example: SelectedLineIndex 12 and ZeroLineIndex 10 give LineNumber 2;
			// SelectedLineIndex 8 gives -2.
			var linhaRelativaAoZero = notification.SelectedLineIndex - notification.ZeroLineIndex;

			if (LineNumber != linhaRelativaAoZero)
			{
				LineNumber = linhaRelativaAoZero;
			}

			return Task.CompletedTask;
		}

		/// <summary>
		/// Redraws the guide-line window and the followed line when the selection or the zero line
		/// moves over the same set of lines.
		/// </summary>
		private Task FuncaoEventoVeiculoLinhaSelecionadaMudada(
			EventoVeiculoLinhaSelecionadaMudada notification,
			CancellationToken cancellationtoken)
		{
			// Ignored when no lines are stored, when neither index changed, or when the event's
			// line count differs from the stored list, which means the event refers to a different
			// set of lines.
			if (todasAsLinhasGuia.Count == 0 ||
				(currentSelectedLineIndex == notification.SelectedLineIndex &&
				 zeroLineIndex == notification.ZeroLineIndex) ||
				todasAsLinhasGuia.Count != notification.LinhasParalelasCount)
			{
				return Task.CompletedTask;
			}

			if (!ColecaoDeInformacaoShapePontoMutable.Any() ||
				!ColecaoDeInformacaoShapeLinhaMutable.Any() ||
				!ColecaoDeInformacaoShapePolygonMutable.Any())
			{
				InitializeCollections();
			}

			// The relative number is computed from the notification before the stored indices are
			// overwritten.
			var linhaRelativaAoZero = notification.SelectedLineIndex - notification.ZeroLineIndex;
			currentSelectedLineIndex = notification.SelectedLineIndex;
			zeroLineIndex = notification.ZeroLineIndex;

			List<ShapeLinha> shapeLinhas;

			// Imported patterns always draw every line. Here there is no check for
			// PlanejamentoCompleto or for fewer than three lines.
			if (notification.LinhasPatternImportadas)
			{
				shapeLinhas = todasAsLinhasGuia
							 .Select(x => new ShapeLinha(x))
							 .ToList();
			}
			else
			{
				// Same window rule as in FuncaoEventoVeiculoLinhasGuiaCriadas: 7 lines centred on
				// the selection, or 3 for a free curve, cut short at either end of the list.
				if (!curvaLivreCriada)
				{
					shapeLinhas = todasAsLinhasGuia
								 .Select(x => new ShapeLinha(x))
								 .Take(notification.SelectedLineIndex + 4)
								 .Skip(notification.SelectedLineIndex - 3)
								 .ToList();
				}
				else
				{
					shapeLinhas = todasAsLinhasGuia
								 .Select(x => new ShapeLinha(x))
								 .Take(notification.SelectedLineIndex + 2)
								 .Skip(notification.SelectedLineIndex - 1)
								 .ToList();
				}
			}

			// The followed line is indexed straight from SelectedLineIndex, so it must be inside
			// todasAsLinhasGuia; the count check above only ensures the list matches the event's
			// size.
			var selectedLine = new InformacaoShapeLinha(new[]
															{
																new ShapeLinha(todasAsLinhasGuia[notification
																		 .SelectedLineIndex])
															},
														legenda: legendaLinhaASeguir);

			ColecaoDeInformacaoShapeLinhaMutable[(int)IndexLinha.LinhasGuia] =
				new InformacaoShapeLinha(shapeLinhas, legenda: legendaLinhasGuia);

			ColecaoDeInformacaoShapeLinhaMutable[(int)IndexLinha.LinhaToFollow] = selectedLine;

			// LineNumber is only written when it differs, as in
			// FuncaoEventoVeiculoLinhasGuiaCriadas.
			if (LineNumber != linhaRelativaAoZero)
			{
				LineNumber = linhaRelativaAoZero;
			}

			return Task.CompletedTask;
		}
	}
}
