/*
 * Checks the vehicle information screens and the resource language on a running terminal. Each
 * test opens a screen by type name through the script, or resolves it from the terminal's
 * services. It then changes speed, indicators, devices or the stored language and reads the
 * screen's values on the terminal's context. The report test pins its changes to the start of a
 * wall-clock second because the report recomputes at most once per second. The language test
 * resets a static culture afterwards. Both reasons keep this collection out of parallel runs.
 */
using System.Globalization;
using Exemplo;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.DispositivosTrabalhandoPorAplicacao;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloVeiculo.Aplicativos;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloVeiculo.DispositivoAplicativos;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloVeiculo.Indicadores;
using Solribex.Maquina.Controladores.Mensagens.DispositivosTrabalhandoPorAplicacao;
using Solribex.Maquina.Controladores.ModeloAplicacao.Veiculo.Assets;
using Solribex.Maquina.Controladores.ModeloAplicacao.Veiculo.Configuracao.Dados;
using Solribex.Maquina.Controladores.ModeloAplicacao.Veiculo.Configuracao.GPS;
using Solribex.Maquina.Controladores.ModeloAplicacao.Veiculo.Configuracao.MeuAplicativo;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Dispositivos.Dados;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.TiposAplicacao;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.Mapa.Mapeamento;
using Solribex.Mathematics.Model.Dimensions.Time;
using Solribex.Mathematics.Model.Drawing;
using Solribex.Mathematics.Model.Legends;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Veiculo.Tests;

/// <summary>
/// Every terminal start sets the static LanguageResourcesVeiculo.Culture and the report throttles by wall-clock
/// second, so these tests run alone, after the parallel ones.
/// </summary>
[CollectionDefinition(nameof(InformacoesTests), DisableParallelization = true)]
public sealed class InformacoesSemParalelismo;

/// <summary>
/// The attribute places the class in the collection defined above, which xUnit runs with
/// parallelization off.
/// </summary>
[Collection(nameof(InformacoesTests))]
public class InformacoesTests
{
    /// <summary>
    /// Current screen cast to the asked type; any other screen throws InvalidCastException.
    /// </summary>
    private static T Tela<T>(Ambiente ambiente) => (T)ambiente.Terminal.Navegacao.Current!;

    [Fact]
    public async Task InformacoesGps_VelocidadeSegueOControlador_AbaixoDe1MostraZero()
    {
        await using var ambiente = await Ambiente.IniciarAsync();
        // Opens the GPS information screen directly and sets the speed to 1, which is shown as 1.
        await ambiente.ExecutarAsync("abrir ModeloApresentacaoConfiguracaoInformacoesGps", "velocidade 1");
        Assert.Equal(1F, await ambiente.LerAsync(() => Tela<ModeloApresentacaoConfiguracaoInformacoesGps>(ambiente).VelocidadeInformacaoGps));

        await ambiente.ExecutarAsync("velocidade 0.6");
        // 0.6 is below 1, so the screen shows 0 instead of 0.6.
        Assert.Equal(0F, await ambiente.LerAsync(() => Tela<ModeloApresentacaoConfiguracaoInformacoesGps>(ambiente).VelocidadeInformacaoGps));
    }

    /// <summary>The serial number the host answers on the bus; without one (an error answer) the text stays empty.</summary>
    [Theory]
    [InlineData("VG-0042", "VG-0042")]
    [InlineData("", "")]
    public async Task InformacaoSistema_MostraONumeroDeSerieRespondidoNoBus(string numeroSerie, string esperado)
    {
        // Starts a Terminal directly rather than through Ambiente, so the host answers the given
        // serial number; using disposes it.
        using var terminal = await Terminal.IniciarAsync(numeroSerie);
        // A script interpreter over that terminal opens the system information screen.
        await new Interpretador(terminal).ExecutarAsync("abrir ModeloApresentacaoConfiguracaoInformacaoSistema");

        var mostrado = string.Empty;
        // Reads the shown serial number on the terminal's context into a local.
        await terminal.Contexto.Executar(() =>
        {
            mostrado = ((ModeloApresentacaoConfiguracaoInformacaoSistema)terminal.Navegacao.Current!).NumeroSerieDispositivo;
            return Task.CompletedTask;
        });
        Assert.Equal(esperado, mostrado);
    }

    /// <summary>
    /// Stopped, then travelling at 8 km/h with the application off: the report shows the shares of the vehicle's times
    /// that the guide model holds now, and the indicators screen shows that same guide model.
    /// </summary>
    [Fact]
    public async Task Relatorio_MostraAsPorcentagensDosTemposDoVeiculo()
    {
        await using var ambiente = await Ambiente.IniciarAsync();
        // Speed 8, a wait of 1100 ms, then movement; the wait is why the travel time is at least
        // 1.1 s.
        await ambiente.ExecutarAsync("abrir ModeloApresentacaoConfiguracaoRelatorio", "velocidade 8", "esperar 1100", "andar 5");

        var (translado, trabalhado, parado, indicadores) = await ambiente.LerAsync(() =>
        {
            var relatorio = Tela<ModeloApresentacaoConfiguracaoRelatorio>(ambiente);
            return (relatorio.EnTransladoPorcentagem, relatorio.TrabalhadoPorcentagem, relatorio.ParadoPorcentagem, ambiente.Terminal.Guia.Indicadores);
        });

        // The application is off, so no working time is recorded at all: null, not zero.
        Assert.Null(indicadores.TempoTrabalhando);
        var emTranslado = indicadores.TempoTranslado!.Value.Value;
        // Total is travel plus stopped time, since the working time is absent.
        var total = emTranslado + indicadores.TempoParado!.Value.Value;
        Assert.InRange(emTranslado, 1.1F, 10F);
        Assert.Matches(@"^\d+\.\d\d%$", translado);
        // Travel share within half a point: for example 2 s travelling and 2 s stopped give
        // 50.00%.
        Assert.Equal(100 * emTranslado / total, Porcentagem(translado), 0.5);
        Assert.Equal("0.00%", trabalhado);
        // Each share is rounded to two decimals, so their sum can miss 100 by up to 0.01; the
        // tolerance allows 0.02.
        Assert.Equal(100, Porcentagem(translado) + Porcentagem(parado), 0.02);

        await ambiente.ExecutarAsync("abrir ModeloApresentacaoConfiguracaoIndicadores");
        // The indicators screen shows the terminal's guide model itself.
        Assert.Same(ambiente.Terminal.Guia, await ambiente.LerAsync(() => Tela<ModeloApresentacaoConfiguracaoIndicadores>(ambiente).ModeloAplicacaoControladorVeiculoGuia));
    }

    /// <summary>
    /// Strips the percent sign and parses with a dot as separator: "33.33%" gives 33.33.
    /// </summary>
    private static double Porcentagem(string texto) => double.Parse(texto.TrimEnd('%'), CultureInfo.InvariantCulture);

    /// <summary>
    /// Replacing Indicadores recomputes from the new object; a second change in the same wall-clock second is ignored;
    /// the replaced object is no longer heard; a null time counts as zero; two decimals with a dot in any culture.
    /// </summary>
    [Fact]
    public async Task Relatorio_SegueOsIndicadoresAtuais_NoMaximoUmaVezPorSegundo()
    {
        await using var ambiente = await Ambiente.IniciarAsync();
        var guia = ambiente.Terminal.Guia;
        // The report screen resolved from the terminal's services.
        var relatorio = ambiente.Terminal.Servicos.GetRequiredService<ModeloApresentacaoConfiguracaoRelatorio>();
        // Equal times give 33.33% each; 30, 60, 10 would give 30%, 60% and 10%.
        var antigo = Indicadores(1, 1, 1);
        var atual = Indicadores(30, 60, 10);

        // Waits until about 20 ms into the next wall-clock second, so every change the action
        // makes falls in one second. For example, at 300 ms it waits 720 ms. The action runs on
        // the terminal's context under pt-BR, the previous culture is put back even on failure,
        // and the three texts are returned.
        async Task<string[]> NoInicioDoProximoSegundo(Action acao)
        {
            await Task.Delay(1020 - DateTime.Now.Millisecond);
            return await ambiente.LerAsync(() =>
            {
                var cultura = CultureInfo.CurrentCulture;
                CultureInfo.CurrentCulture = new CultureInfo("pt-BR");
                try { acao(); }
                finally { CultureInfo.CurrentCulture = cultura; }
                return new[] { relatorio.EnTransladoPorcentagem, relatorio.TrabalhadoPorcentagem, relatorio.ParadoPorcentagem };
            });
        }

        // Only the first assignment is computed: antigo's 1, 1, 1 gives 33.33% each, and atual's
        // assignment in the same second is ignored.
        Assert.Equal(new[] { "33.33%", "33.33%", "33.33%" }, await NoInicioDoProximoSegundo(() =>
        {
            guia.Indicadores = antigo;
            guia.Indicadores = atual;
        }));

        // Had antigo still been heard, its 1, 1, 5 would show 14.29%, 14.29% and 71.43%. Instead
        // atual, with its stopped time null, counts 30, 60 and 0 of 90. That gives 33.33%, 66.67%
        // and 0.00%.
        Assert.Equal(new[] { "33.33%", "66.67%", "0.00%" }, await NoInicioDoProximoSegundo(() =>
        {
            antigo.TempoParado = new Second(5);
            atual.TempoParado = null;
        }));

        // Past midnight the seconds of the day start again below the last update's; the report still follows.
        typeof(ModeloApresentacaoConfiguracaoRelatorio).GetField("timeIndicador", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)!
            .SetValue(relatorio, 86400);
        // No wait here: 60 travelling, 60 working and no stopped time give 50.00%, 50.00% and
        // 0.00%.
        Assert.Equal(new[] { "50.00%", "50.00%", "0.00%" }, await ambiente.LerAsync(() =>
        {
            atual.TempoTranslado = new Second(60);
            return new[] { relatorio.EnTransladoPorcentagem, relatorio.TrabalhadoPorcentagem, relatorio.ParadoPorcentagem };
        }));
    }

    /// <summary>
    /// Indicators with all three times set, in seconds.
    /// </summary>
    private static IndicadoresVeiculo Indicadores(float translado, float trabalhando, float parado) => new()
    {
        TempoTranslado = new Second(translado), TempoTrabalhando = new Second(trabalhando), TempoParado = new Second(parado),
    };

    /// <summary>
    /// The device the start added after SetMonitorDispositivos has the fixed legends; so do devices added or put in place
    /// of another later, while one already there when the monitor was handed in gets none.
    /// </summary>
    [Fact]
    public async Task DadosMapaTrabalho_DaAsLegendasFixasAosDispositivosQueEntram()
    {
        await using var ambiente = await Ambiente.IniciarAsync();
        var tela = ambiente.Terminal.Servicos.GetRequiredService<ModeloApresentacaoConfiguracaoDadosMapaTrabalho>();
        // The start added exactly one device to the terminal's monitor.
        var iniciado = Assert.Single(ambiente.Terminal.Monitor.MonitorDispositivosTrabalhandoPorAplicacao.DispositivosTrabalhandoPorAplicacao);
        AssertLegendas(iniciado);

        // A second monitor on the same bus, disposed at the end; a device is put in it before the
        // screen receives it.
        using var monitor = new MonitorDispositivos(ambiente.Terminal.Bus);
        var colecao = monitor.MonitorDispositivosTrabalhandoPorAplicacao.DispositivosTrabalhandoPorAplicacao;
        var existente = Dispositivo();
        colecao.Add(existente);
        await ambiente.LerAsync(() =>
        {
            // After handing over the monitor: add a device, replace the existing one at index 0
            // with a new one, then remove the added one at index 1, leaving only the replacement.
            tela.SetMonitorDispositivos(monitor);
            colecao.Add(Dispositivo());
            colecao[0] = Dispositivo();
            colecao.RemoveAt(1);
            return 0;
        });

        // The device present when the monitor was handed in never gets a legend.
        Assert.Null(existente.ColecaoApontamentoAlarme.Legenda);
        AssertLegendas(Assert.Single(colecao));
    }

    /// <summary>
    /// A device with a new random id and the vehicle application type.
    /// </summary>
    private static DispositivoTrabalhandoPorAplicacao Dispositivo() => new(new IdentidadeDispositivo(Guid.NewGuid()), FabricaIdentidadeTipoAplicacao.Veiculo);

    private static void AssertLegendas(DispositivoTrabalhandoPorAplicacao dispositivo)
    {
        // A legend that is not LegendaFixa maps to the default tuple, so a missing legend fails
        // the equality checks below.
        static (Color, float, Color) L(ColecaoMapeamento colecao) => colecao.Legenda is LegendaFixa l ? (l.LegendColour, l.Paint.Width, l.Paint.Color) : default;
        var continua = new Color(150, 118, 253, 158);
        Assert.Equal((Colors.Red, 1F, Colors.Red), L(dispositivo.ColecaoApontamentoAlarme));
        Assert.Equal((Colors.Blue, 1F, Colors.Blue), L(dispositivo.ColecaoTelemetriaPontual));
        // The summarised point collection shares the very same legend object, not just an equal
        // one.
        Assert.Same(dispositivo.ColecaoTelemetriaPontual.Legenda, dispositivo.ColecaoTelemetriaPontualResumida.Legenda);
        Assert.Equal((Colors.Yellow, 1F, Colors.Yellow), L(dispositivo.ColecaoTelemetriaIntermitente));
        Assert.Same(dispositivo.ColecaoTelemetriaIntermitente.Legenda, dispositivo.ColecaoTelemetriaIntermitenteResumida.Legenda);
        // The continuous collection's paint width is zero.
        Assert.Equal((continua, 0F, continua), L(dispositivo.ColecaoTelemetriaContinua));
        // The summarised continuous legend differs only in the paint colour's first component.
        Assert.Equal((continua, 0F, new Color(0, 118, 253, 158)), L(dispositivo.ColecaoTelemetriaContinuaResumida));
    }

    /// <summary>Each start of the controller sets the resource language from the stored application record.</summary>
    [Fact]
    public async Task Idioma_AoIniciarOControlador_VemDoRegistroDoAplicativo()
    {
        await using var ambiente = await Ambiente.IniciarAsync();
        // The finally block resets the static culture to null, so later tests do not inherit it.
        try
        {
            // The first start gives pt-BR.
            Assert.Equal("pt-BR", LanguageResourcesVeiculo.Culture?.Name);
            // Each language maps to a culture; 99 is no named value and falls back to pt-BR.
            foreach (var (idioma, cultura) in new[]
                     {
                         (EnumIdioma.InglêsAmericanoPadrão, "en-US"), (EnumIdioma.PortuguêsSudestePadrao_Pacote_Acessibilidade, "pt-BR"),
                         (EnumIdioma.EspanholOestePadrão, "es-AR"), ((EnumIdioma)99, "pt-BR"),
                     })
            {
                // Reads the stored application record, changes its language, saves it through the
                // repository and restarts the guide controller, so the new start reads it.
                var registro = await ambiente.AplicativoAsync();
                registro.Parametros.Idioma = idioma;
                await RepositorioDispositivoAplicativoVeiculo.Alterar(ambiente.Terminal.Bus, ambiente.Terminal.Veiculo.Dispositivo, registro);
                await ambiente.ReiniciarGuiaAsync();

                Assert.Equal(cultura, LanguageResourcesVeiculo.Culture?.Name);
                // Under en-US the resource string comes back in English.
                if (cultura == "en-US")
                    Assert.Equal("Error getting the controlling device", LanguageResourcesVeiculo.ErroObterDispositivoControlando);
            }
        }
        finally
        {
            LanguageResourcesVeiculo.Culture = null;
        }
    }
}
