using System.Globalization;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloVeiculo.Sensores;
using Solribex.Maquina.Controladores.Mensagens.Veiculo.Eventos;
using Solribex.Maquina.Mensagens.ModuloControlador.Alarmes.Dados;
using Solribex.Mathematics.Model.Geographic;
using Xunit;

namespace Veiculo.Tests;

/// <summary>
/// The guide controller's guidance lines, run from the example: start and stop, AB lines, free curves, lines along a
/// heading, realign, saved and imported lines, and the windows of guide lines it draws.
/// </summary>
public class LinhasGuiaTests
{
    // The vehicle starts here, heading north. At 23.5° S on WGS84: 110 751.06 m per degree of latitude, 102 141.04 m
    // per degree of longitude.
    private static readonly Position2D Origem = new(-23.5, -47.5);

    /// <summary>The whole list of guide lines the controller last announced, as the guide model receives it.</summary>
    private sealed class Anunciadas : IDisposable
    {
        private readonly IDisposable inscricao;

        public Anunciadas(Ambiente ambiente) =>
            inscricao = ambiente.Terminal.Bus.RegisterEventHandler<EventoVeiculoLinhasGuiaCriadas>((e, _) =>
            {
                Ultima = e;
                return Task.CompletedTask;
            });

        public EventoVeiculoLinhasGuiaCriadas? Ultima { get; private set; }

        public GeoPolyLine2D[] Linhas => Ultima!.LinhasGuia.ToArray();

        public int Zero => Ultima!.ZeroLineIndex;

        /// <summary>The line spacing, measured at the last vertex between the zero line and the next.</summary>
        public double Espacamento => Linhas[Zero].Points[^1].RhumbDistanceTo(Linhas[Zero + 1].Points[^1]);

        public void Dispose() => inscricao.Dispose();
    }

    private record Mapa(GeoPolyLine2D[] Guias, GeoPolyLine2D[] Seguir, int Numero);

    /// <summary>The guide-lines layer, the line-to-follow layer and the line number, as the views read them.</summary>
    private static Task<Mapa> MapaAsync(Ambiente ambiente)
    {
        var guia = ambiente.Terminal.Guia;
        return ambiente.LerAsync(() => new Mapa(
            guia.ColecaoDeInformacaoShapeLinhaMutable[1].Linhas.Select(l => l.Linha).ToArray(),
            guia.ColecaoDeInformacaoShapeLinhaMutable[2].Linhas.Select(l => l.Linha).ToArray(),
            guia.LineNumber));
    }

    /// <summary>The map draws <paramref name="quantidade"/> lines from <paramref name="inicio"/> and follows <paramref name="selecionada"/>.</summary>
    private static void Janela(GeoPolyLine2D[] todas, int inicio, int quantidade, int selecionada, int numero, Mapa mapa)
    {
        Assert.Equal(todas.Skip(inicio).Take(quantidade), mapa.Guias);
        Assert.Same(todas[selecionada], Assert.Single(mapa.Seguir));
        Assert.Equal(numero, mapa.Numero);
    }

    private static string Andar(double metros) => string.Create(CultureInfo.InvariantCulture, $"andar {metros}");

    private static void Perto(Position2D esperado, Position2D real, double graus = 1e-7)
    {
        Assert.InRange(real.Latitude, esperado.Latitude - graus, esperado.Latitude + graus);
        Assert.InRange(real.Longitude, esperado.Longitude - graus, esperado.Longitude + graus);
    }

    [Fact]
    public async Task FinalizarEInicializar_ParamEIniciamOControladorPeloModeloBase()
    {
        await using var ambiente = await Ambiente.IniciarAsync();
        var guia = ambiente.Terminal.Guia;
        var veiculo = ambiente.Terminal.Veiculo;
        var identidade = veiculo.Identidade;
        Assert.NotNull(identidade);
        var trabalho = ambiente.Trabalho();

        // The screens wait up to 2 s for the controller to be gone; the example's line waits 0.3 s.
        await ambiente.ExecutarAsync("guia ComandoFinalizar");
        Assert.Null(await ambiente.LerAsync(() => guia.Controlador));
        Assert.Null(veiculo.Identidade);
        // An alarm of the work raised while stopped is not shown live.
        await ambiente.Terminal.Alarmes.LevantarAlarme(veiculo.Dispositivo, trabalho, new IdentidadeAlarme(3), new SensoresVeiculo());
        Assert.Empty(await ambiente.LerAsync(() => guia.ListaApontamentoAlarmes.ToArray()));

        await ambiente.ExecutarAsync("guia ComandoInicializar");
        await ambiente.LerAsync(() =>
        {
            Assert.Equal(identidade, guia.Controlador?.Identidade);
            Assert.Equal(identidade, guia.Identidade);
            Assert.Equal(veiculo.Dispositivo, guia.SessaoDoDispositivo?.Identidade.IdentidadeDispositivo);
            // ControladorInicializado loaded the alarms of the selected work.
            Assert.Equal(3, Assert.Single(guia.ListaApontamentoAlarmes).Identidade.IdentidadeAlarme.Valor);
            return 0;
        });
        Assert.Equal(identidade, veiculo.Identidade);
    }

    [Fact]
    public async Task RetaAb_MarcaAeB_DesenhaSeteLinhasEmVoltaDaSelecionada_EASelecaoSegueOVeiculo()
    {
        await using var ambiente = await Ambiente.IniciarAsync();
        using var anunciadas = new Anunciadas(ambiente);
        var guia = ambiente.Terminal.Guia;

        await ambiente.ExecutarAsync("ComandoTipoDeLinhaRetaAb", "ComandoMarcarPontoA", "andar 50", "ComandoMarcarPontoB");

        Perto(Origem, await ambiente.LerAsync(() => guia.PontoA));
        // 50 m north: 50 / 110 751.06 = 0.00045146°.
        Perto(new Position2D(-23.49954854, -47.5), await ambiente.LerAsync(() => guia.PontoB));
        var todas = anunciadas.Linhas;
        var zero = anunciadas.Zero;
        Perto(Origem, todas[zero].Points[0]);
        Perto(new Position2D(-23.49954854, -47.5), todas[zero].Points[^1]);
        Janela(todas, zero - 3, 7, zero, 0, await MapaAsync(ambiente));

        // Across the lines to the right (east): 2.2 spacings from the AB line is nearest line +2, then 1.2 to the left is -1.
        var espacamento = anunciadas.Espacamento;
        await ambiente.ExecutarAsync("rumo 90", Andar(2.2 * espacamento));
        Janela(todas, zero - 1, 7, zero + 2, 2, await MapaAsync(ambiente));
        await ambiente.ExecutarAsync(Andar(-3.4 * espacamento));
        Janela(todas, zero - 4, 7, zero - 1, -1, await MapaAsync(ambiente));

        // On the outermost lines (10 each side), and when the lines come again there, the window holds the lines there are.
        await ambiente.ExecutarAsync(Andar(11.4 * espacamento));
        Janela(todas, zero + 7, 4, zero + 10, 10, await MapaAsync(ambiente));
        await ambiente.ExecutarAsync("ComandoRealinharDireita");
        Janela(anunciadas.Linhas, zero + 7, 4, zero + 10, 10, await MapaAsync(ambiente));
        await ambiente.ExecutarAsync(Andar(-20.4 * espacamento));
        Janela(anunciadas.Linhas, 0, 4, 0, -10, await MapaAsync(ambiente));
    }

    [Fact]
    public async Task CurvaAb_DesenhaSeteLinhas_CurvaLivre_GravaEDesenhaAJanelaEstreita()
    {
        await using var ambiente = await Ambiente.IniciarAsync();
        using var anunciadas = new Anunciadas(ambiente);
        var guia = ambiente.Terminal.Guia;

        await ambiente.ExecutarAsync("ComandoTipoDeLinhaCurvaAb", "ComandoMarcarPontoA", "andar 20", "rumo 30", "andar 20", "ComandoMarcarPontoB");
        var todas = anunciadas.Linhas;
        var zero = anunciadas.Zero;
        // The line follows the path driven from A through the bend to B.
        Assert.Equal(3, todas[zero].Length);
        Assert.Equal(["CurvaAB 1"], await ambiente.LerAsync(() => guia.LinhasAbGuardadas.ToArray()));
        Janela(todas, zero - 3, 7, zero, 0, await MapaAsync(ambiente));

        await ambiente.ExecutarAsync("ComandoTipoDeLinhaCurvaLivre", "ComandoGravarCurvaLivre");
        Assert.True(await ambiente.LerAsync(() => guia.Recording));
        await ambiente.ExecutarAsync("andar 20", "rumo 60", "andar 20", "ComandoGravarCurvaLivre");
        Assert.False(await ambiente.LerAsync(() => guia.Recording));
        Assert.Contains("CurvaLivre 2", await ambiente.LerAsync(() => guia.LinhasAbGuardadas.ToArray()));
        todas = anunciadas.Linhas;
        zero = anunciadas.Zero;
        Assert.Equal(3, todas[zero].Length);
        // The free curve is marked before the finishing command: the lines announced in answer get 3.
        Janela(todas, zero - 1, 3, zero, 0, await MapaAsync(ambiente));

        // From then on: right of the zero line the selected and next line, left of it the previous and selected, on it 3.
        var espacamento = anunciadas.Espacamento;
        await ambiente.ExecutarAsync("rumo 150", Andar(1.2 * espacamento));
        Janela(todas, zero + 1, 2, zero + 1, 1, await MapaAsync(ambiente));
        await ambiente.ExecutarAsync(Andar(-2.4 * espacamento));
        Janela(todas, zero - 2, 2, zero - 1, -1, await MapaAsync(ambiente));
        await ambiente.ExecutarAsync(Andar(1.2 * espacamento));
        Janela(todas, zero - 1, 3, zero, 0, await MapaAsync(ambiente));
        // On the outermost lines only the selected one is left.
        await ambiente.ExecutarAsync(Andar(10.2 * espacamento));
        Janela(todas, zero + 10, 1, zero + 10, 10, await MapaAsync(ambiente));
        await ambiente.ExecutarAsync(Andar(-20.4 * espacamento));
        Janela(todas, zero - 10, 1, zero - 10, -10, await MapaAsync(ambiente));
        await ambiente.ExecutarAsync(Andar(10.2 * espacamento));

        // New lines of a free curve (line +1 made the zero line) get the 3-line window around the selected one.
        await ambiente.ExecutarAsync(Andar(espacamento), "ComandoRealinharZero");
        Assert.Same(todas[zero + 1], anunciadas.Linhas[anunciadas.Zero]);
        Janela(anunciadas.Linhas, anunciadas.Zero - 1, 3, anunciadas.Zero, 0, await MapaAsync(ambiente));
    }

    [Fact]
    public async Task TiroReto_AoLongoDoRumo_EPelaBussola_SoCriaLinhaAoFecharComTrue()
    {
        await using var ambiente = await Ambiente.IniciarAsync();
        using var anunciadas = new Anunciadas(ambiente);
        var guia = ambiente.Terminal.Guia;

        await ambiente.ExecutarAsync("rumo 45", "ComandoAlinharTiroReto");
        // 25 m at 45°: 17.678 m north (0.00015962°) and east (0.00017307°).
        var b = new Position2D(-23.49984038, -47.49982693);
        Perto(Origem, await ambiente.LerAsync(() => guia.PontoA));
        Perto(b, await ambiente.LerAsync(() => guia.PontoB));
        var linha = anunciadas.Linhas[anunciadas.Zero];
        Assert.Equal(2, linha.Length);
        Perto(Origem, linha.Points[0]);
        Perto(b, linha.Points[1]);
        Assert.Same(linha, Assert.Single((await MapaAsync(ambiente)).Seguir));

        // The compass opens at the heading; closing with false or with nothing creates no line.
        await ambiente.ExecutarAsync("ComandoAbrirBussolaTiroRecto");
        Assert.Equal((true, 45F), await ambiente.LerAsync(() => (guia.IsBussolaVisible, guia.TiroRetoAngle)));
        var anunciada = anunciadas.Ultima;
        await ambiente.ExecutarAsync("TiroRetoAngle=90", "ComandoFecharBussolaTiroRecto false");
        Assert.False(await ambiente.LerAsync(() => guia.IsBussolaVisible));
        await ambiente.ExecutarAsync("ComandoAbrirBussolaTiroRecto", "ComandoFecharBussolaTiroRecto");
        Assert.False(await ambiente.LerAsync(() => guia.IsBussolaVisible));
        Assert.Same(anunciada, anunciadas.Ultima);

        // With true: 25 m at 90° extended 100 000 m at both ends: 100 000 m west and 100 025 m east along the parallel.
        await ambiente.ExecutarAsync("ComandoAbrirBussolaTiroRecto", "TiroRetoAngle=90", "ComandoFecharBussolaTiroRecto true");
        Assert.False(await ambiente.LerAsync(() => guia.IsBussolaVisible));
        linha = anunciadas.Linhas[anunciadas.Zero];
        Assert.Equal(2, linha.Length);
        Perto(new Position2D(-23.5, -48.47903844), linha.Points[0], 1e-6);
        Perto(new Position2D(-23.5, -46.52071680), linha.Points[1], 1e-6);
        Janela(anunciadas.Linhas, anunciadas.Zero - 3, 7, anunciadas.Zero, 0, await MapaAsync(ambiente));
        Assert.Equal(2, await ambiente.LerAsync(() => guia.LinhasAbGuardadas.Count));
    }

    [Fact]
    public async Task Janelas_CurvaLivreTresLinhas_LinhaRetaFeitaOuPintadaDepoisSete()
    {
        await using var ambiente = await Ambiente.IniciarAsync();
        using var anunciadas = new Anunciadas(ambiente);

        async Task JanelaAsync(int quantidade) => Janela(anunciadas.Linhas, anunciadas.Zero - quantidade / 2, quantidade,
            anunciadas.Zero, 0, await MapaAsync(ambiente));

        await ambiente.ExecutarAsync("ComandoTipoDeLinhaCurvaLivre", "ComandoGravarCurvaLivre", "andar 15", "rumo 30", "andar 15", "ComandoGravarCurvaLivre");
        await JanelaAsync(3);
        await ambiente.ExecutarAsync("ComandoAlinharTiroReto");
        await JanelaAsync(7);
        await ambiente.ExecutarAsync("LinhaAbGuardadaSelecionada=CurvaLivre 1", "ComandoPintarLinhaAbGuardadaSelecionada");
        await JanelaAsync(3);
        await ambiente.ExecutarAsync("ComandoAbrirBussolaTiroRecto", "TiroRetoAngle=120", "ComandoFecharBussolaTiroRecto true");
        await JanelaAsync(7);
    }

    [Fact]
    public async Task Realinhar_CentroEZeroFazemDaSelecionadaAZero_DireitaEEsquerdaDeslocamAsLinhas()
    {
        await using var ambiente = await Ambiente.IniciarAsync();
        using var anunciadas = new Anunciadas(ambiente);

        await ambiente.ExecutarAsync("ComandoTipoDeLinhaRetaAb", "ComandoMarcarPontoA", "andar 50", "ComandoMarcarPontoB");
        var espacamento = anunciadas.Espacamento;
        await ambiente.ExecutarAsync("rumo 90", Andar(1.2 * espacamento));
        var antes = anunciadas.Linhas;
        Assert.Equal(1, (await MapaAsync(ambiente)).Numero);

        // Centro sends the selected line; it comes back as the zero line.
        await ambiente.ExecutarAsync("ComandoRealinharCentro");
        Assert.Same(antes[anunciadas.Zero + 1], anunciadas.Linhas[anunciadas.Zero]);
        Janela(anunciadas.Linhas, anunciadas.Zero - 3, 7, anunciadas.Zero, 0, await MapaAsync(ambiente));

        // Zero: the controller makes its selected line the zero line.
        await ambiente.ExecutarAsync(Andar(espacamento));
        antes = anunciadas.Linhas;
        Assert.Equal(1, (await MapaAsync(ambiente)).Numero);
        await ambiente.ExecutarAsync("ComandoRealinharZero");
        Assert.Same(antes[anunciadas.Zero + 1], anunciadas.Linhas[anunciadas.Zero]);
        Assert.Equal(0, (await MapaAsync(ambiente)).Numero);

        // Driving along the lines (north), right moves them 0.1 m east (0.1 / 102 141.04 = 9.79e-7°), left back.
        var seguida = Assert.Single((await MapaAsync(ambiente)).Seguir).Points[0];
        await ambiente.ExecutarAsync("rumo 0", "ComandoRealinharDireita");
        var mapa = await MapaAsync(ambiente);
        Janela(anunciadas.Linhas, anunciadas.Zero - 3, 7, anunciadas.Zero, 0, mapa);
        Perto(new Position2D(seguida.Latitude, seguida.Longitude + 9.79e-7), mapa.Seguir[0].Points[0], 1e-9);
        await ambiente.ExecutarAsync("ComandoRealinharEsquerda");
        Perto(seguida, Assert.Single((await MapaAsync(ambiente)).Seguir).Points[0], 1e-9);
    }

    [Fact]
    public async Task LinhasGuardadas_PintarRedesenha_RemoverApagaEApagaOMapaSoSeEraAPintada()
    {
        await using var ambiente = await Ambiente.IniciarAsync();
        using var anunciadas = new Anunciadas(ambiente);
        var guia = ambiente.Terminal.Guia;

        // Line 1 north from the origin to B, line 2 east from B: the vehicle, at B, is on both.
        await ambiente.ExecutarAsync("ComandoTipoDeLinhaRetaAb", "ComandoMarcarPontoA", "andar 50", "ComandoMarcarPontoB");
        var linha1 = anunciadas.Linhas[anunciadas.Zero];
        await ambiente.ExecutarAsync("rumo 90", "ComandoAlinharTiroReto");
        Assert.NotSame(linha1, anunciadas.Linhas[anunciadas.Zero]);
        Assert.Equal(["RetaAB 1", "RetaAB 2"], (await ambiente.LerAsync(() => guia.LinhasAbGuardadas.ToArray())).Order());

        await ambiente.ExecutarAsync("LinhaAbGuardadaSelecionada=RetaAB 1", "ComandoPintarLinhaAbGuardadaSelecionada");
        Assert.Same(linha1, anunciadas.Linhas[anunciadas.Zero]);
        Janela(anunciadas.Linhas, anunciadas.Zero - 3, 7, anunciadas.Zero, 0, await MapaAsync(ambiente));

        await ambiente.ExecutarAsync("LinhaAbGuardadaSelecionada=RetaAB 2", "ComandoRemoverLinhaGuardadaSelecionada");
        Assert.Equal(["RetaAB 1"], await ambiente.LerAsync(() => guia.LinhasAbGuardadas.ToArray()));
        Assert.Same(linha1, Assert.Single((await MapaAsync(ambiente)).Seguir));

        await ambiente.ExecutarAsync("LinhaAbGuardadaSelecionada=RetaAB 1", "ComandoRemoverLinhaGuardadaSelecionada");
        Assert.Empty(await ambiente.LerAsync(() => guia.LinhasAbGuardadas.ToArray()));
        var mapa = await MapaAsync(ambiente);
        Assert.Empty(mapa.Guias);
        Assert.Empty(mapa.Seguir);
        Assert.Equal((Position2D.Zero, Position2D.Zero), await ambiente.LerAsync(() => (guia.PontoA, guia.PontoB)));
        Assert.Empty(anunciadas.Linhas);
    }

    [Fact]
    public async Task ImportarLinhas_DesenhaTodas_EASelecaoSegueOVeiculoSemJanela()
    {
        await using var ambiente = await Ambiente.IniciarAsync();
        double[] longitudes = [-47.5, -47.4999, -47.4998, -47.4997];

        // Four lines north, 0.0001° (10.21 m) apart; the vehicle is on the first.
        await ambiente.ExecutarAsync("ComandoImportarLinhas linhas " +
            string.Join(" ; ", longitudes.Select(l => string.Create(CultureInfo.InvariantCulture, $"-23.5,{l} -23.49,{l}"))));
        var mapa = await MapaAsync(ambiente);
        Assert.Equal(longitudes, mapa.Guias.Select(l => l.Points[0].Longitude));
        Assert.Equal(-47.5, Assert.Single(mapa.Seguir).Points[0].Longitude);
        Assert.Equal(0, mapa.Numero);

        // 21 m east is 0.6 m from the third line.
        await ambiente.ExecutarAsync("rumo 90", "andar 21");
        mapa = await MapaAsync(ambiente);
        Assert.Equal(longitudes, mapa.Guias.Select(l => l.Points[0].Longitude));
        Assert.Equal(-47.4998, Assert.Single(mapa.Seguir).Points[0].Longitude);
        Assert.Equal(2, mapa.Numero);
    }

    [Fact]
    public async Task Cancelar_ParaAGravacaoNoModeloENoControlador_VelocidadeSegueOControlador()
    {
        await using var ambiente = await Ambiente.IniciarAsync();
        var guia = ambiente.Terminal.Guia;

        await ambiente.ExecutarAsync("ComandoTipoDeLinhaCurvaLivre", "ComandoGravarCurvaLivre", "andar 20", "ComandoCancelar");
        Assert.False(await ambiente.LerAsync(() => guia.Recording));
        // Recording again after the cancel makes no curve: the controller left free-curve creation.
        await ambiente.ExecutarAsync("ComandoGravarCurvaLivre", "andar 20", "ComandoGravarCurvaLivre");
        Assert.Empty(await ambiente.LerAsync(() => guia.LinhasAbGuardadas.ToArray()));
        Assert.Empty((await MapaAsync(ambiente)).Guias);

        await ambiente.ExecutarAsync("velocidade 8");
        Assert.Equal(8F, await ambiente.LerAsync(() => guia.Velocidade.Value));
    }

    [Fact]
    public async Task LinhaSelecionadaMudada_SemLinhas_ComOutraContagem_OuSemMudanca_EIgnorada_PoucasLinhasTodasDesenhadas()
    {
        await using var ambiente = await Ambiente.IniciarAsync();
        var guia = ambiente.Terminal.Guia;
        Task Publicar<T>(T evento) => ambiente.Terminal.Contexto.Executar(() => ambiente.Terminal.Bus.Publish(evento));
        Task<object> Camada() => ambiente.LerAsync<object>(() => guia.ColecaoDeInformacaoShapeLinhaMutable[1]);

        // No lines held: ignored (a window over an empty list would throw).
        var camada = await Camada();
        await Publicar(new EventoVeiculoLinhaSelecionadaMudada(5, 2, 0, false));
        Assert.Same(camada, await Camada());

        var linhas = Enumerable.Range(0, 9)
            .Select(i => new GeoPolyLine2D(new Position2D(-23.5, -47.5 + i * 1e-4), new Position2D(-23.49, -47.5 + i * 1e-4)))
            .ToArray();
        await Publicar(new EventoVeiculoLinhasGuiaCriadas(linhas, false, 4, 4));
        camada = await Camada();
        Janela(linhas, 1, 7, 4, 0, await MapaAsync(ambiente));

        // A count other than the list's (another set of lines), and the same indices, leave the map as drawn.
        await Publicar(new EventoVeiculoLinhaSelecionadaMudada(5, 4, 8, false));
        await Publicar(new EventoVeiculoLinhaSelecionadaMudada(4, 4, 9, false));
        Assert.Same(camada, await Camada());
        Assert.Equal(0, (await MapaAsync(ambiente)).Numero);

        await Publicar(new EventoVeiculoLinhaSelecionadaMudada(5, 4, 9, false));
        Janela(linhas, 2, 7, 5, 1, await MapaAsync(ambiente));

        // Fewer than seven lines: the window holds the lines there are.
        await Publicar(new EventoVeiculoLinhasGuiaCriadas(linhas[..4], false, 1, 1));
        Janela(linhas, 0, 4, 1, 0, await MapaAsync(ambiente));
        await Publicar(new EventoVeiculoLinhaSelecionadaMudada(3, 1, 4, false));
        Janela(linhas, 0, 4, 3, 2, await MapaAsync(ambiente));
    }
}
