/*
 * Drives the GPS menu and the receiver settings screen. IniciarAsync clears the messages left from
 * startup, the screen is opened with AbrirConfiguracoes, its properties are set by name, and
 * BtnConfirmar saves them. Saving stores the values in the device's application record, restarts
 * the controller and returns to the GPS menu. Because that return finishes after the command,
 * tests wait in AguardarMenuGpsAsync before reading. Dialog messages are read through Mensagens,
 * which copies the shared list under its lock and can clear it, and stored values are read back
 * with RegistroAsync.
 */
using Solribex.Framework.Infraestrutura.Native;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloVeiculo.Aplicativos;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloVeiculo.DispositivoAplicativos;
using Solribex.Maquina.Controladores.Mensagens.Controladores;
using Solribex.Maquina.Controladores.ModeloAplicacao.Veiculo;
using Solribex.Maquina.Controladores.ModeloAplicacao.Veiculo.Configuracao;
using Solribex.Maquina.Controladores.ModeloAplicacao.Veiculo.Configuracao.GPS;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SensoresPosicao.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.TiposControlador.Dados;
using Solribex.Presentation.View.UseCase;
using Xunit;

namespace Veiculo.Tests;

/// <summary>The GPS menu and the receiver settings screen, driven as the example drives them.</summary>
public class ConfiguracaoGpsTests
{
    /// <summary>
    /// The port list the screen must offer when none is detected, compared entry for entry.
    /// </summary>
    private static readonly string[] PortasPadrao = ["/dev/cu.usbserial-14410", "COM1", "COM2", "/dev/ttyHSL0", "/dev/ttyHSL1"];
    /// <summary>
    /// The exact warning text shown when no serial port is found.
    /// </summary>
    private const string SemPortas = "Nenhum porta encontrada, exibindo as portas seriais padrao";

    /// <summary>From the installation menu: the GPS menu, then its settings screen.</summary>
    private static readonly string[] AbrirConfiguracoes = ["BtnConfigGps", "BtnConfigGps"];

    private static async Task<Ambiente> IniciarAsync()
    {
        var ambiente = await Ambiente.IniciarAsync();
        // Startup messages are dropped so each test sees only the messages its own steps produce.
        Mensagens(ambiente, limpar: true);
        return ambiente;
    }

    private static string[] Mensagens(Ambiente ambiente, bool limpar = false)
    {
        var lista = ambiente.Terminal.Dialogo.Mensagens;
        // The copy and the optional clear happen under one lock on the list.
        lock (lista)
        {
            var copia = lista.ToArray();
            // The copy is taken before clearing, so the caller still gets what was there.
            if (limpar) lista.Clear();
            return copia;
        }
    }

    /// <summary>Opens the settings screen and drops what it showed on opening (on a machine with no serial port, that it found none).</summary>
    private static async Task AbrirConfiguracoesAsync(Ambiente ambiente, params string[] botoes)
    {
        await ambiente.ExecutarAsync(botoes);
        Mensagens(ambiente, limpar: true);
    }

    private static Task<object?> TelaAsync(Ambiente ambiente) => ambiente.LerAsync(() => ambiente.Terminal.Navegacao.Current);

    /// <summary>
    /// IsType fails the test when any other screen is on top.
    /// </summary>
    private static Task<ModeloApresentacaoConfiguracoesGps> ConfiguracoesAsync(Ambiente ambiente) =>
        ambiente.LerAsync(() => Assert.IsType<ModeloApresentacaoConfiguracoesGps>(ambiente.Terminal.Navegacao.Current));

    /// <summary>Confirm ends by going back to the GPS menu, after the controller restart.</summary>
    private static async Task AguardarMenuGpsAsync(Ambiente ambiente)
    {
        // Polls up to 50 times, 100 ms apart, which is about 5 s. The IsType below fails if the
        // menu never appears.
        for (var i = 0; i < 50 && await TelaAsync(ambiente) is not ModeloApresentacaoTelaSelecaoConfiguracaoGps; i++)
            await Task.Delay(100);
        Assert.IsType<ModeloApresentacaoTelaSelecaoConfiguracaoGps>(await TelaAsync(ambiente));
    }

    private static async Task<ParametrosAplicativoVeiculo> RegistroAsync(Ambiente ambiente) => (await ambiente.AplicativoAsync()).Parametros;

    [Fact]
    public async Task MenuGps_AbreConfiguracoesComOTipo_AntenaSemEntrada_EVolta()
    {
        await using var ambiente = await IniciarAsync();
        // The expected type pairs the guide's application type with index 0.
        var tipo = new IdentidadeTipoControlador(ambiente.Terminal.Guia.IdentidadeTipoControlador.IdentidadeTipoAplicacao, 0);

        await ambiente.ExecutarAsync(AbrirConfiguracoes);
        var configuracoes = await ConfiguracoesAsync(ambiente);
        Assert.Equal(new[] { tipo }, configuracoes.IdentidadesTipoControlador);

        // Two back steps, one from the settings screen and one from the GPS menu, reach the
        // installation menu.
        await ambiente.ExecutarAsync("BtnVoltar", "ComandoVoltar");
        Assert.IsType<ModeloApresentacaoTelaSelecaoInstalacaoVeiculo>(await TelaAsync(ambiente));

        // From the GPS menu the antenna option opens the antenna offset screen.
        await ambiente.ExecutarAsync("BtnConfigGps", "BtnConfigAntena");
        Assert.IsType<ModeloApresentacaoConfiguracaoDeslocamentoAntenaGpsOld>(await TelaAsync(ambiente));
    }

    /// <summary>
    /// A factory that reports no serial ports, to reach the screen's fallback path.
    /// </summary>
    private sealed class SemPortasSeriais : SerialPortFactory
    {
        public override IEnumerable<string> GetPortNames() => [];
    }

    [Fact]
    public async Task Configuracoes_SemPortaDetectada_AvisaEOfereceAsPortasPadrao()
    {
        await using var ambiente = await IniciarAsync();
        var terminal = ambiente.Terminal;
        // The terminal's container holds the real factory, so this screen is built with the terminal's own services.
        var tela = new ModeloApresentacaoConfiguracoesGps(new SemPortasSeriais(), terminal.Bus, terminal.Dialogo, terminal.Contexto,
            terminal.Navegacao, terminal.Guia);
        // Wraps the screen so it can be pushed; the guide's type identity is its input.
        var apresentador = new PresenterBase<ModeloApresentacaoConfiguracoesGps, IdentidadeTipoControlador[], Solribex.Void>(tela);

        // Pushes on the terminal's context, then waits for the screen's loading work to finish.
        await terminal.Contexto.Executar(() => terminal.Navegacao.PushAsync(apresentador, [terminal.Guia.IdentidadeTipoControlador]));
        await terminal.AguardarAsync();

        // With no ports found, the screen offers the default list and shows the warning once.
        Assert.Equal(PortasPadrao, await ambiente.LerAsync(() => tela.PortasSeriaisDetectadas.ToArray()));
        Assert.Equal(new[] { SemPortas }, Mensagens(ambiente));
    }

    [Fact]
    public async Task Configuracoes_CarregamOsValoresGuardados()
    {
        await using var ambiente = await IniciarAsync();
        var registro = await ambiente.AplicativoAsync();
        // These values are stored before the screen opens, so it must load them from the record.
        registro.Parametros.Porta = "COM9";
        registro.Parametros.Baudrate = 38400;
        registro.Parametros.TipoAntena = TipoSensorPosicao.U_Blox_EVK_8_GLONASS;
        await RepositorioDispositivoAplicativoVeiculo.Alterar(ambiente.Terminal.Bus, ambiente.Terminal.Veiculo.Dispositivo, registro);

        await ambiente.ExecutarAsync(AbrirConfiguracoes);

        var configuracoes = await ConfiguracoesAsync(ambiente);
        Assert.Equal(("COM9", 38400u, TipoSensorPosicao.U_Blox_EVK_8_GLONASS), await ambiente.LerAsync(() =>
            (configuracoes.ParametroNomeDaPortaSerial, configuracoes.BaundrateSelecionado, configuracoes.TipoAntenaSelecionado)));
    }

    [Fact]
    public async Task Confirmar_GuardaReiniciaOControladorEVolta_EAoReabrirMostraOsValores()
    {
        await using var ambiente = await IniciarAsync();
        var inicios = 0;
        var finais = 0;
        // Both handlers are disposed when the test ends. The counts are kept with Interlocked
        // because events may arrive on other threads.
        using var _i = ambiente.Terminal.Bus.RegisterEventHandler<ControladorIniciado>((_, _) => { Interlocked.Increment(ref inicios); return Task.CompletedTask; });
        using var _f = ambiente.Terminal.Bus.RegisterEventHandler<ControladorFinalizado>((_, _) => { Interlocked.Increment(ref finais); return Task.CompletedTask; });

        await AbrirConfiguracoesAsync(ambiente, AbrirConfiguracoes);
        await ambiente.ExecutarAsync(["ParametroNomeDaPortaSerial=COM2", "BaundrateSelecionado=57600", "TipoAntenaSelecionado=U_Blox_EVK_8_GALILEO", "BtnConfirmar"]);
        await AguardarMenuGpsAsync(ambiente);

        // The receiver had no port yet, so closing it answers that it was not open; reopening it succeeds.
        Assert.Equal(new[] { "Erro ao Finalizar a porta Serial: Componente_Nao_Aberto" }, Mensagens(ambiente, limpar: true));
        var guardado = await RegistroAsync(ambiente);
        Assert.Equal(("COM2", (uint?)57600, (TipoSensorPosicao?)TipoSensorPosicao.U_Blox_EVK_8_GALILEO),
            (guardado.Porta, guardado.Baudrate, guardado.TipoAntena));
        // One finish and one start: confirming restarts the controller exactly once.
        Assert.Equal((1, 1), (finais, inicios));
        Assert.NotNull(await ambiente.LerAsync(() => ambiente.Terminal.Guia.Controlador));

        // From the GPS menu, a single BtnConfigGps reopens the settings screen.
        await ambiente.ExecutarAsync("BtnConfigGps");
        var configuracoes = await ConfiguracoesAsync(ambiente);
        Assert.Equal(("COM2", 57600u, TipoSensorPosicao.U_Blox_EVK_8_GALILEO), await ambiente.LerAsync(() =>
            (configuracoes.ParametroNomeDaPortaSerial, configuracoes.BaundrateSelecionado, configuracoes.TipoAntenaSelecionado)));
    }

    [Fact]
    public async Task Confirmar_RegistroSemBaudrateNemAntena_GuardaOsValoresDaTela()
    {
        await using var ambiente = await IniciarAsync();
        var registro = await ambiente.AplicativoAsync();
        // Clearing both values checks that confirming fills them from the screen.
        registro.Parametros.Baudrate = null;
        registro.Parametros.TipoAntena = null;
        await RepositorioDispositivoAplicativoVeiculo.Alterar(ambiente.Terminal.Bus, ambiente.Terminal.Veiculo.Dispositivo, registro);

        await AbrirConfiguracoesAsync(ambiente, AbrirConfiguracoes);
        await ambiente.ExecutarAsync("BaundrateSelecionado=57600", "BtnConfirmar");
        await AguardarMenuGpsAsync(ambiente);

        var guardado = await RegistroAsync(ambiente);
        // The baud rate comes from the edited field. The antenna is stored as U_Blox_EVK_8_GPS,
        // the selection the screen showed.
        Assert.Equal(((uint?)57600, (TipoSensorPosicao?)TipoSensorPosicao.U_Blox_EVK_8_GPS), (guardado.Baudrate, guardado.TipoAntena));
    }

    [Fact]
    public async Task Confirmar_MostraSoAsRespostasDoReceptorQueNaoSaoTodosOk()
    {
        await using var ambiente = await IniciarAsync();
        // A first confirm opens the receiver, so the next close succeeds.
        await ambiente.ExecutarAsync([.. AbrirConfiguracoes, "ParametroNomeDaPortaSerial=COM2", "BtnConfirmar"]);
        await AguardarMenuGpsAsync(ambiente);

        // The receiver is open now: closing answers Todos_Ok (nothing shown); an unusual baud rate fails the reopen,
        // which is shown, while the value is still stored.
        await AbrirConfiguracoesAsync(ambiente, "BtnConfigGps");
        await ambiente.ExecutarAsync("BaundrateSelecionado=1234", "BtnConfirmar");
        await AguardarMenuGpsAsync(ambiente);

        // Only the failed reopen is shown; the successful close adds no message.
        Assert.Equal(new[] { "Erro ao Inicializar a porta Serial: Baudrate_Invalido" }, Mensagens(ambiente));
        // The failing baud rate is stored all the same.
        Assert.Equal((uint?)1234, (await RegistroAsync(ambiente)).Baudrate);
    }

    [Fact]
    public async Task Configuracoes_VoltarDoAparelhoNadaFaz_BtnVoltarVoltaSemGuardar()
    {
        await using var ambiente = await IniciarAsync();

        // The device back key leaves the settings screen open.
        await ambiente.ExecutarAsync([.. AbrirConfiguracoes, "BaundrateSelecionado=9600", "voltar"]);
        Assert.IsType<ModeloApresentacaoConfiguracoesGps>(await TelaAsync(ambiente));

        await ambiente.ExecutarAsync("BtnVoltar");
        Assert.IsType<ModeloApresentacaoTelaSelecaoConfiguracaoGps>(await TelaAsync(ambiente));
        // The edited 9600 was never saved: the record still holds 115200.
        Assert.Equal((uint?)115200, (await RegistroAsync(ambiente)).Baudrate);
    }
}
