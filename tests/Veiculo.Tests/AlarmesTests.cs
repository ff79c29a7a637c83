/*
 * Tests the vehicle alarm handling through Ambiente, which starts a terminal, runs text commands
 * the way the example does, and reads guide and screen state inside LerAsync. DuziaNaTelaAsync
 * raises a fixed set of twelve alarms and opens the alarm list screen. PaginaAsync takes a
 * snapshot of the current page, and Nomes reduces rows to their names. The tests check which
 * alarms are kept, paging, sorting, filtering and list resets. Each test disposes its own
 * environment with await using, so no state is shared between tests.
 */
using Microsoft.Extensions.DependencyInjection;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloVeiculo.Sensores;
using Solribex.Maquina.Controladores.ModeloAplicacao.Veiculo.Configuracao.Dados;
using Solribex.Maquina.Controladores.ModeloAplicacao.Veiculo.Utils;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Dispositivos.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.Alarmes.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.TiposAplicacao.Dados;
using Xunit;

namespace Veiculo.Tests;

/// <summary>Live alarms, the alarm history and the alarm list screen, driven as the example drives them.</summary>
public class AlarmesTests
{
    /// <summary>
    /// Passed to the "abrir" command, and matches the screen type that DuziaNaTelaAsync asserts the
    /// navigation lands on.
    /// </summary>
    private const string Tela = "ModeloApresentacaoListaDeAlarmesHidraulico";

    /// <summary>
    /// A dozen alarms of mixed kinds, oldest first ("r" = summarised). Newest first they are:
    /// 0 4 7 3r 2r | 6 9 5r 3 8r | 3 1, i.e. the pages below.
    /// </summary>
    private static readonly string[] Duzia = ["1", "3", "8r", "3", "5r", "9", "6", "2r", "3r", "7", "4", "0"];

    /// <summary>
    /// From the mapping the pages imply, 0 is Nenhum, 4 is SaiuDaBordadura, 7 is
    /// QuantidadeBaixasDeSatelite, 3 is DesvioTrajetoria and 2 is VelocidadeAngularMaxima, so page
    /// 1 shows 0 4 7 3r 2r. Page 3 holds the oldest two, 3 and 1, where 1 is VelocidadeMaxima.
    /// </summary>
    private static readonly string[] Pagina1 = ["Nenhum", "SaiuDaBordadura", "QuantidadeBaixasDeSatelite", "DesvioTrajetoria", "VelocidadeAngularMaxima"];
    private static readonly string[] Pagina3 = ["DesvioTrajetoria", "VelocidadeMaxima"];

    /// <summary>Raises the dozen as the example's <c>alarme N [resumido]</c> does, then opens the alarm list.</summary>
    private static async Task<(Ambiente Ambiente, ModeloApresentacaoListaDeAlarmesHidraulico Tela)> DuziaNaTelaAsync()
    {
        var ambiente = await Ambiente.IniciarAsync();
        // The first character is the alarm id, so ids must be single digits, and a trailing 'r'
        // raises the summarised kind.
        foreach (var alarme in Duzia)
            await ambiente.Terminal.LevantarAlarmeAsync(int.Parse(alarme[..1]), alarme.EndsWith('r'));
        // The screen is opened only after all twelve alarms exist, so its first page already
        // reflects the full dozen.
        await ambiente.ExecutarAsync("abrir " + Tela);
        // If the navigation is not on the list screen, IsType fails here, inside the helper,
        // before any test assertion runs.
        var tela = await ambiente.LerAsync(() => Assert.IsType<ModeloApresentacaoListaDeAlarmesHidraulico>(ambiente.Terminal.Navegacao.Current));
        return (ambiente, tela);
    }

    /// <summary>
    /// All three values are read in one LerAsync call so they describe the same moment, and ToArray
    /// copies the rows so later commands cannot change the snapshot.
    /// </summary>
    private static Task<(int Pagina, int Total, AlarmData[] Linhas)> PaginaAsync(Ambiente ambiente, ModeloApresentacaoListaDeAlarmesHidraulico tela) =>
        ambiente.LerAsync(() => (tela.CurrentPage, tela.TotalPages, tela.PaginacaoAlarmes.ToArray()));

    private static string[] Nomes(AlarmData[] linhas) => linhas.Select(l => l.Name).ToArray();

    [Fact]
    public async Task AlarmeAoVivo_DoVeiculo_EntraNaListaEAbrePopup_DeOutroDispositivoOuAplicacaoEIgnorado()
    {
        await using var ambiente = await Ambiente.IniciarAsync();
        var guia = ambiente.Terminal.Guia;
        var popups = new List<int>();
        var popupsResumidos = new List<int>();
        // Popup handlers record only the alarm id, so the test can compare popups against the
        // lists directly.
        guia.ShowPopupAlarme += n => popups.Add(n.ApontamentoAlarme.Identidade.IdentidadeAlarme.Valor);
        guia.ShowPopupAlarmeResumido += n => popupsResumidos.Add(n.ApontamentoAlarmeResumido.Identidade.IdentidadeAlarme.Valor);

        // Alarms 3 and 5 take the normal path for the vehicle and the current job, and they are
        // the only ones expected to show up anywhere.
        await ambiente.ExecutarAsync("alarme 3", "alarme 5 resumido");
        var trabalho = ambiente.Trabalho();
        var veiculo = ambiente.Terminal.Veiculo.Dispositivo;
        var outroDispositivo = new IdentidadeDispositivo(Guid.NewGuid());
        // The with-expression copies the job and changes only the application type, so alarm 7
        // differs from a valid alarm in nothing else.
        var outraAplicacao = trabalho with { IdentidadeTipoAplicacao = new IdentidadeTipoAplicacao("Pulverizador") };
        await ambiente.Terminal.Alarmes.LevantarAlarme(outroDispositivo, trabalho, new IdentidadeAlarme(4), new SensoresVeiculo());
        await ambiente.Terminal.Alarmes.LevantarAlarmeResumido(outroDispositivo, trabalho, new IdentidadeAlarme(6), new SensoresVeiculo());
        await ambiente.Terminal.Alarmes.LevantarAlarme(veiculo, outraAplicacao, new IdentidadeAlarme(7), new SensoresVeiculo());
        // The assertions run after AguardarAsync, once the three direct raises for alarms 4, 6 and
        // 7 have been issued.
        await ambiente.Terminal.AguardarAsync();

        var (alarmes, resumidos) = await ambiente.LerAsync(() => (
            guia.ListaApontamentoAlarmes.Select(a => a.Identidade.IdentidadeAlarme.Valor).ToArray(),
            guia.ListaApontamentoAlarmesResumido.Select(a => a.Identidade.IdentidadeAlarme.Valor).ToArray()));
        // Each list and each popup event holds exactly one entry, so the alarms from the other
        // device and the other application reached none of them.
        Assert.Equal([3], alarmes);
        Assert.Equal([5], resumidos);
        Assert.Equal([3], popups);
        Assert.Equal([5], popupsResumidos);
    }

    [Fact]
    public async Task Historico_AoReiniciarOGuia_ObterAlarmesCarregaAsDuasListasDoArmazem()
    {
        await using var ambiente = await Ambiente.IniciarAsync();
        var guia = ambiente.Terminal.Guia;
        await ambiente.ExecutarAsync("alarme 1", "alarme 8 resumido");
        var trabalho = ambiente.Trabalho();
        // Stops the guide, so the raise that follows only goes to the store.
        await ambiente.ExecutarAsync("ComandoFinalizar");

        // Raised while the guide is stopped: stored, but not taken live.
        await ambiente.Terminal.Alarmes.LevantarAlarme(ambiente.Terminal.Veiculo.Dispositivo, trabalho, new IdentidadeAlarme(6), new SensoresVeiculo());
        await ambiente.Terminal.AguardarAsync();
        // A count of 1 means the live list still holds only alarm 1, and alarm 6 was not taken
        // live.
        Assert.Equal(1, await ambiente.LerAsync(() => guia.ListaApontamentoAlarmes.Count));

        await ambiente.ExecutarAsync("ComandoInicializar");

        var (alarmes, resumidos) = await ambiente.LerAsync(() => (
            guia.ListaApontamentoAlarmes.Select(a => a.Identidade.IdentidadeAlarme.Valor).ToArray(),
            guia.ListaApontamentoAlarmesResumido.Select(a => a.Identidade.IdentidadeAlarme.Valor).ToArray()));
        // After restart both lists come from the store, in the order the alarms were raised: 1,
        // then 6.
        Assert.Equal([1, 6], alarmes);
        Assert.Equal([8], resumidos);

        // The list screen follows: each reload resets its own kind and adds the stored records back,
        // newest first, with no duplicates; the summarised list is reloaded last, so it comes on top.
        var tela = ambiente.Terminal.Servicos.GetRequiredService<ModeloApresentacaoListaDeAlarmesHidraulico>();
        var (_, _, linhas) = await PaginaAsync(ambiente, tela);
        Assert.Equal(["Bandeira", "PerdaDeSinalGPS", "VelocidadeMaxima"], Nomes(linhas));
        // Bandeira is alarm 8, the summarised one, and it is at the top. PerdaDeSinalGPS (6) and
        // VelocidadeMaxima (1) follow, newest first.
        Assert.Equal([true, false, false], linhas.Select(l => l.AlarmeResumido));
    }

    [Fact]
    public async Task TelaDeAlarmes_UmaDuzia_CincoPorPaginaMaisNovoPrimeiro_PaginasDentroDosLimites()
    {
        var (ambiente, tela) = await DuziaNaTelaAsync();
        await using var descarte = ambiente;

        var (pagina, total, linhas) = await PaginaAsync(ambiente, tela);
        // Twelve rows at five per page make three pages of 5, 5 and 2.
        Assert.Equal((1, 3), (pagina, total));
        Assert.Equal(Pagina1, Nomes(linhas));
        Assert.Equal([false, false, false, true, true], linhas.Select(l => l.AlarmeResumido));

        // A row is the AlarmData of its record: name, date, time and priority.
        var maisNovo = await ambiente.LerAsync(() => ambiente.Terminal.Guia.ListaApontamentoAlarmes[^1]);
        // The newest row is alarm 0, the last raised and an instant one, so it equals an AlarmData
        // built from id 0, that record's time, and false for summarised.
        Assert.Equal(new AlarmData(new IdentidadeAlarme(0), maisNovo.Identidade.DataHora.ToDateTime(), false), linhas[0]);

        // Each new name is offered once, in order of arrival, after the no-filter entry.
        Assert.Equal(["---", "VelocidadeMaxima", "DesvioTrajetoria", "Bandeira", "TipoDeSinalGPS", "GanhaSinhalGPS", "PerdaDeSinalGPS",
            "VelocidadeAngularMaxima", "QuantidadeBaixasDeSatelite", "SaiuDaBordadura", "Nenhum"], await ambiente.LerAsync(() => tela.TiposDeAlarme.ToArray()));

        // Going back from the first page leaves it at 1 rather than moving below the range.
        await ambiente.ExecutarAsync("ComandoPreviousPage");
        Assert.Equal(1, (await PaginaAsync(ambiente, tela)).Pagina);

        await ambiente.ExecutarAsync("ComandoNextPage");
        (pagina, _, linhas) = await PaginaAsync(ambiente, tela);
        Assert.Equal(2, pagina);
        Assert.Equal(["PerdaDeSinalGPS", "GanhaSinhalGPS", "TipoDeSinalGPS", "DesvioTrajetoria", "Bandeira"], Nomes(linhas));

        // LastPage reaches 3, and the extra NextPage leaves it there.
        await ambiente.ExecutarAsync("ComandoLastPage", "ComandoNextPage");
        (pagina, _, linhas) = await PaginaAsync(ambiente, tela);
        Assert.Equal(3, pagina);
        Assert.Equal(Pagina3, Nomes(linhas));

        await ambiente.ExecutarAsync("ComandoFirstPage");
        (pagina, _, linhas) = await PaginaAsync(ambiente, tela);
        Assert.Equal(1, pagina);
        Assert.Equal(Pagina1, Nomes(linhas));
    }

    [Fact]
    public async Task SortColumnName_OutraColunaComecaCrescente_AMesmaColunaInverteAOrdem()
    {
        var (ambiente, tela) = await DuziaNaTelaAsync();
        await using var descarte = ambiente;

        // The first sort by name is ascending: all three DesvioTrajetoria rows fall between
        // Bandeira and GanhaSinhalGPS.
        await ambiente.ExecutarAsync("SortColumnName=Name");
        Assert.Equal(["Bandeira", "DesvioTrajetoria", "DesvioTrajetoria", "DesvioTrajetoria", "GanhaSinhalGPS"],
            Nomes((await PaginaAsync(ambiente, tela)).Linhas));

        // A new column after an ascending one is ascending too; ties keep the previous (name) order.
        await ambiente.ExecutarAsync("SortColumnName=Prioridade");
        var linhas = (await PaginaAsync(ambiente, tela)).Linhas;
        Assert.Equal(["DesvioTrajetoria", "DesvioTrajetoria", "DesvioTrajetoria", "PerdaDeSinalGPS", "QuantidadeBaixasDeSatelite"], Nomes(linhas));
        // Every row on page 1 has high priority, and within that priority the rows keep their name
        // order.
        Assert.All(linhas, l => Assert.Equal(PrioridadesAlarmes.AltaPrioridade, l.Prioridade));

        // Choosing the same column again flips the priority order, so medium comes before low.
        // Inside each priority the names still run ascending.
        await ambiente.ExecutarAsync("SortColumnName=Prioridade");
        linhas = (await PaginaAsync(ambiente, tela)).Linhas;
        Assert.Equal(["TipoDeSinalGPS", "VelocidadeAngularMaxima", "VelocidadeMaxima", "Bandeira", "GanhaSinhalGPS"], Nomes(linhas));
        Assert.Equal([PrioridadesAlarmes.MediaPrioridade, PrioridadesAlarmes.MediaPrioridade, PrioridadesAlarmes.MediaPrioridade,
            PrioridadesAlarmes.BaixaPrioridade, PrioridadesAlarmes.BaixaPrioridade], linhas.Select(l => l.Prioridade));
    }

    [Fact]
    public async Task TipoDeAlarmeSelecionado_FiltraPeloNomeDesdeAPrimeiraPagina_TracosMostraTodos()
    {
        var (ambiente, tela) = await DuziaNaTelaAsync();
        await using var descarte = ambiente;

        // LastPage is run first so that the filter's jump back to page 1 can be seen: three
        // matches fit on one page, giving (1, 1).
        await ambiente.ExecutarAsync("ComandoLastPage", "TipoDeAlarmeSelecionado=DesvioTrajetoria");
        var (pagina, total, linhas) = await PaginaAsync(ambiente, tela);
        Assert.Equal((1, 1), (pagina, total));
        Assert.Equal(["DesvioTrajetoria", "DesvioTrajetoria", "DesvioTrajetoria"], Nomes(linhas));
        // The matches are newest first: 3r was raised after both instant 3s, so only the first row
        // is summarised.
        Assert.Equal([true, false, false], linhas.Select(l => l.AlarmeResumido));

        // "---" removes the filter, so paging returns to three pages and the unfiltered first
        // page.
        await ambiente.ExecutarAsync("TipoDeAlarmeSelecionado=---");
        (_, total, linhas) = await PaginaAsync(ambiente, tela);
        Assert.Equal(3, total);
        Assert.Equal(Pagina1, Nomes(linhas));
    }

    [Theory]
    [InlineData(false, 1, new[] { "DesvioTrajetoria", "VelocidadeAngularMaxima", "TipoDeSinalGPS", "Bandeira" })]
    [InlineData(true, 2, new[] { "Nenhum", "SaiuDaBordadura", "QuantidadeBaixasDeSatelite", "PerdaDeSinalGPS", "GanhaSinhalGPS" })]
    public async Task ResetDeUmaLista_TiraDaTelaSoOsAlarmesDoSeuTipo(bool resumidos, int paginas, string[] pagina1)
    {
        var (ambiente, tela) = await DuziaNaTelaAsync();
        await using var descarte = ambiente;
        var guia = ambiente.Terminal.Guia;

        // 8 instant and 4 summarised: clearing one list leaves the other kind (4 or 8 rows).
        await ambiente.LerAsync(() =>
        {
            if (resumidos) guia.ListaApontamentoAlarmesResumido.Clear();
            else guia.ListaApontamentoAlarmes.Clear();
            // LerAsync is always given a lambda that returns a value, so this clearing lambda
            // returns 0.
            return 0;
        });

        var (_, total, linhas) = await PaginaAsync(ambiente, tela);
        Assert.Equal(paginas, total);
        Assert.Equal(pagina1, Nomes(linhas));
        // Every row left on the screen is of the other kind from the list that was cleared.
        Assert.All(linhas, l => Assert.Equal(!resumidos, l.AlarmeResumido));
    }
}
