/*
 * Lets the user choose a serial port, baud rate and antenna type for the position sensor, then
 * applies them to a vehicle controller. When the run starts, it lists the ports the factory
 * reports and loads the saved device parameters into the bound properties. On confirm, the flow
 * has four steps: close the sensor with the stored values, copy the screen values into the device
 * parameters, save them, then reopen the sensor and restart the controller. Property setters raise
 * change notifications only when the value really changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Solribex.Threading;
using Solribex.Threading.CompilerServices;
using System.Windows.Input;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Framework.Infraestrutura.Native;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.DispositivosAplicativo;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloVeiculo.Aplicativos;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloVeiculo.DispositivoAplicativos;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SensoresPosicao.Dados;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloSimulado;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloSimulado.ModuloBasico;
using Solribex.Maquina.Mensagens.ModuloCapacidade.DispositivosAplicativo;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando.Dados;
using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;
using Solribex.Maquina.Controladores.ModeloAplicacao.Veiculo.ModeloAplicacaoControlador;

namespace Solribex.Maquina.Controladores.ModeloAplicacao.Veiculo
{
	public class ModeloApresentacaoConfiguracoesGps : ModeloApresentacaoConfiguracaoVeiculo<ModeloAplicacaoControladorVeiculoGuia>, IDisposable
	{
		/// <summary>
		/// Both commands wrap private async methods; they are disposed in Dispose before the base
		/// class is disposed.
		/// </summary>
		private readonly SynchronizedCommand comandoBtnConfirmar;
		private readonly SynchronizedCommand comandoBtnVoltar;
		private readonly SerialPortFactory serialPortFactory;
		/// <summary>
		/// This field holds the antenna choice; it starts as the plain GPS type and is overwritten
		/// by the saved value when one exists.
		/// </summary>
		TipoSensorPosicao tipoSensorPosicao;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string porta;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private ObservableCollection<string> portasSeriais;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private uint baudrateSelecionado;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private DispositivoAplicativo<ParametrosAplicativoVeiculo> dispositivoAplicativo;

		public ModeloApresentacaoConfiguracoesGps(
			SerialPortFactory serialPortFactory,
			Bus bus,
			MessageDialog messageDialog,
			SynchronizationContext synchronizatonContext,
			NavigationController navigationController,
			ModeloAplicacaoControladorVeiculoGuia modeloAplicacaoControladorVeiculo
			) : base(bus, messageDialog, synchronizatonContext, navigationController, modeloAplicacaoControladorVeiculo)
		{
			this.comandoBtnConfirmar = new SynchronizedCommand(this.TaskBtnConfirmar);
			this.comandoBtnVoltar = new SynchronizedCommand(this.TaskBtnVoltar);

			this.serialPortFactory = serialPortFactory;
			// The default port is also added to the list, so the selection has a matching entry
			// before any scan finishes.
			this.ParametroNomeDaPortaSerial = "/dev/cu.usbserial-1410";
			this.PortasSeriaisDetectadas = new ObservableCollection<string>();
			this.PortasSeriaisDetectadas.Add(this.ParametroNomeDaPortaSerial);
			this.tipoSensorPosicao = TipoSensorPosicao.U_Blox_EVK_8_GPS;
			// 115200 is one of the entries in ListaBaundratePadrao, so the default shows as a
			// valid choice.
			this.BaundrateSelecionado = 115200;

			this.ListaTipoSimulacao = new List<TipoSensorPosicao>()
			{
				TipoSensorPosicao.U_Blox_EVK_8_GNSS,
				TipoSensorPosicao.U_Blox_EVK_8_GPS_QZSS_SBAS,
				TipoSensorPosicao.U_Blox_EVK_8_GLONASS,
				TipoSensorPosicao.U_Blox_EVK_8_GPS,
				TipoSensorPosicao.U_Blox_EVK_8_BeiDou,
				TipoSensorPosicao.U_Blox_EVK_8_GPS_GLONASS,
				TipoSensorPosicao.U_Blox_EVK_8_GPS_SBAS,
				TipoSensorPosicao.U_Blox_EVK_8_GALILEO,
				TipoSensorPosicao.U_Blox_EVK_8_GPS_BEIDOU,
				TipoSensorPosicao.U_Blox_EVK_8_GPS_GALILEO,
				TipoSensorPosicao.U_Blox_EVK_8_GLONASS_GALILEO_BEIDOU
			};

			this.ListaBaundratePadrao = new List<uint>()
			{
				9600,
				14400,
				19200,
				38400,
				57600,
				115200,
				230400
			};
		}

		public Type TipoSimulacaoType => typeof(TipoSensorPosicao);
		public IReadOnlyCollection<TipoSensorPosicao> ListaTipoSimulacao { get; }
		public TipoSensorPosicao TipoAntenaSelecionado
		{
			get
			{
				return this.tipoSensorPosicao;
			}
			set
			{
				// The first check already returns on an equal value, so the notification fires
				// only on a real change.
				if (this.tipoSensorPosicao == value)
					return;

				if (this.TipoAntenaSelecionado != value)
				{
					this.tipoSensorPosicao = value;
					this.OnPropertyChanged(nameof(this.TipoAntenaSelecionado));
				}
			}
		}
		public string ParametroNomeDaPortaSerial
		{
			get => this.porta;
			set
			{
				// An ordinal comparison means names that differ only by case, such as "COM1" and
				// "com1", count as different ports and raise a notification.
				if (String.Equals(this.porta, value, StringComparison.Ordinal))
					return;

				this.porta = value;
				this.OnPropertyChanged(nameof(this.ParametroNomeDaPortaSerial));
			}
		}
		public IReadOnlyCollection<uint> ListaBaundratePadrao { get; }
		public uint BaundrateSelecionado
		{
			get => this.baudrateSelecionado;
			set
			{
				if (this.baudrateSelecionado == value)
					return;

				this.baudrateSelecionado = value;
				this.OnPropertyChanged(nameof(this.BaundrateSelecionado));
			}
		}
		public ObservableCollection<string> PortasSeriaisDetectadas
		{
			get => this.portasSeriais;
			private set
			{
				// ObservableCollection does not override Equals, so this compares references;
				// replacing the list with a different instance that has the same items still
				// notifies.
				if (Object.Equals(this.PortasSeriaisDetectadas, value))
					return;

				this.portasSeriais = value;
				this.OnPropertyChanged(nameof(this.PortasSeriaisDetectadas));
			}
		}
		public ICommand BtnConfirmar => this.comandoBtnConfirmar;
		public ICommand BtnVoltar => this.comandoBtnVoltar;
		private DispositivoAplicativo<ParametrosAplicativoVeiculo> DispositivoAplicativo
		{
			get => this.dispositivoAplicativo;
			set
			{
				if (this.DispositivoAplicativo == value)
					return;

				this.dispositivoAplicativo = value;
				this.OnPropertyChanged(nameof(this.DispositivoAplicativo));
			}
		}

		public void Dispose()
		{
			this.comandoBtnConfirmar.Dispose();
			this.comandoBtnVoltar.Dispose();
			base.Dispose();
		}

		/// <summary>
		/// Doing nothing here means the screen is left only through the two commands, which both
		/// call PopAsync.
		/// </summary>
		protected override void VoltarComBackButtonPress() { return; }

		protected override async Task OnRunStarting(Maquina.Mensagens.ModuloControlador.TiposControlador.Dados.IdentidadeTipoControlador[] input)
		{
			// The base start runs first; the port scan is then posted to the synchronization
			// context, so its list may fill before or after the saved settings load.
			await base.OnRunStarting(input).WithSync();
			this.BuscarPortaSeriais();
			await this.InicializarDadosConfiguracaoGps().WithSync();
		}
		protected override Task OnRunFinishing()
		{
			return Task.CompletedTask;
		}

		private async Task TaskBtnConfirmar()
		{
			await this.TaskAlterarSensorPreciso().WithSync();

			// The navigation pop is moved back onto the synchronization context, because the apply
			// step may finish on another thread.
			await this.SynchronizationContext.SwitchTo();
			await this.NavigationController.PopAsync(this).WithSync();
		}
		private async Task InicializarDadosConfiguracaoGps()
		{
			// NoSync lets the continuation run off the UI context, which is why the code switches
			// back before it sets any bound property.
			var aviso = await RepositorioDispositivoAplicativoVeiculo.ObterOuInicializar(this.Bus, this.ModeloAplicacaoControladorVeiculo.SessaoDoDispositivo.Identidade.IdentidadeDispositivo, this.ModeloAplicacaoControladorVeiculo.SessaoDoDispositivo.Identidade.IdentidadeDispositivo).NoSync();
			if (aviso.TryGetValue(out var dispositivoAplicativo, out var falha))
			{
				this.DispositivoAplicativo = dispositivoAplicativo;
				await this.SynchronizationContext.SwitchTo();
				// Each missing saved value falls back to the constructor default. For example, a
				// null Baudrate yields 115200.
				this.ParametroNomeDaPortaSerial = dispositivoAplicativo.Parametros.Porta ?? "/dev/cu.usbserial-1410";
				this.TipoAntenaSelecionado = dispositivoAplicativo.Parametros.TipoAntena ?? TipoSensorPosicao.U_Blox_EVK_8_GPS;
				this.BaundrateSelecionado = dispositivoAplicativo.Parametros.Baudrate ?? 115200;
			}
		}

		private async Task TaskAlterarSensorPreciso()
		{
			// If either is null, nothing is closed, saved or restarted, but the Confirm command
			// still pops the screen.
			if (this.ModeloAplicacaoControladorVeiculo.Controlador == null || this.DispositivoAplicativo == null)
				return;

			// This close uses the previously stored parameters rather than the screen values, so
			// the port that was open under the old settings is the one addressed. A null Porta is
			// passed as it is.
			var aviso = await this.Bus.Send(new AlterarSensorPosicaoPrecisoSerial(this.ModeloAplicacaoControladorVeiculo.SessaoDoDispositivo.Identidade.IdentidadeDispositivo, false, this.DispositivoAplicativo.Parametros.Porta, this.DispositivoAplicativo.Parametros.Baudrate ?? 115200, true, this.DispositivoAplicativo.Parametros.TipoAntena ?? TipoSensorPosicao.U_Blox_EVK_8_GPS)).WithSync();

			// The error is only shown; the method goes on to save and reopen even after it.
			if (aviso != AvisosComponenteSimulado.Todos_Ok)
			{
				await this.MessageDialog.ShowAsync(aviso.ToString(), "Erro ao Finalizar a porta Serial", EventLevel.Error).WithSync();
			}

			// The screen values are copied into the device parameters only after the close, so the
			// close still saw the old values.
			this.DispositivoAplicativo.Parametros.Porta = this.ParametroNomeDaPortaSerial;
			this.DispositivoAplicativo.Parametros.Baudrate = this.BaundrateSelecionado;
			this.DispositivoAplicativo.Parametros.TipoAntena = this.TipoAntenaSelecionado;

			// The settings are saved before reopening, so they persist even if the reopen fails. A
			// failed save is reported like a failed close or reopen.
			var aviso2 = await RepositorioDispositivoAplicativoVeiculo.Alterar(this.Bus, this.ModeloAplicacaoControladorVeiculo.SessaoDoDispositivo.Identidade.IdentidadeDispositivo, this.DispositivoAplicativo).WithSync();
			if (aviso2 != AvisosDispositivoAplicativo.Todos_Ok)
			{
				await this.MessageDialog.ShowAsync(aviso2.ToString(), "Erro ao Salvar a configuracao do GPS", EventLevel.Error).WithSync();
			}

			// The reopen uses the screen values directly, which now match what was just saved.
			var aviso3 = await this.Bus.Send(new AlterarSensorPosicaoPrecisoSerial(this.ModeloAplicacaoControladorVeiculo.SessaoDoDispositivo.Identidade.IdentidadeDispositivo, true, this.ParametroNomeDaPortaSerial, this.BaundrateSelecionado, true, this.TipoAntenaSelecionado)).WithSync();
			if (aviso3 != AvisosComponenteSimulado.Todos_Ok)
			{
				await this.MessageDialog.ShowAsync(aviso3.ToString(), "Erro ao Inicializar a porta Serial", EventLevel.Error).WithSync();
			}

			// The controller restarts even when closing, saving or opening reported an error.
			await this.ReiniciarControlador(CancellationToken.None);
		}

		/// <summary>
		/// Going back discards any edits; nothing is saved or sent.
		/// </summary>
		private async Task TaskBtnVoltar() => await this.NavigationController.PopAsync(this).WithSync();

		private void BuscarPortaSeriais()
		{
			// The port names are read on the calling thread and passed as the Post state. Only the
			// bound collection is changed inside the callback, on the synchronization context.
			var portaSerial = new List<string>();
			portaSerial.AddRange(this.serialPortFactory.GetPortNames());

			this.SynchronizationContext.Post(async x =>
			{
				// Clearing removes the constructor default, so the list shows only the detected
				// ports, or the fallback entries.
				this.PortasSeriaisDetectadas.Clear();
				var portaSeriais = (List<string>)x;
				foreach (var porta in portaSeriais)
				{
					this.PortasSeriaisDetectadas.Add(porta);
				}

				// When nothing is detected, the dialog is awaited first, and then a fixed set of
				// common port names is offered so the user still has choices.
				if (this.PortasSeriaisDetectadas.Count == 0)
				{
					await this.MessageDialog.ShowAsync("Nenhum porta encontrada, exibindo as portas seriais padrao", null, EventLevel.Error).WithSync();
					this.PortasSeriaisDetectadas.Add("/dev/cu.usbserial-14410");
					this.PortasSeriaisDetectadas.Add("COM1");
					this.PortasSeriaisDetectadas.Add("COM2");
					this.PortasSeriaisDetectadas.Add("/dev/ttyHSL0");
					this.PortasSeriaisDetectadas.Add("/dev/ttyHSL1");
				}
			}, portaSerial);
		}
	}
}
