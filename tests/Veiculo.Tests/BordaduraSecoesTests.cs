/*
 * Exercises the guide controller end to end through an Ambiente: each test starts its own
 * environment, feeds it text commands with ExecutarAsync and reads guide state through LerAsync,
 * so every read runs on the environment's own context. Expected geometry is built with Ponto,
 * which projects a point along a rhumb line, and checked with Perto, which accepts a small rhumb
 * distance instead of exact equality. SecoesAsync stores section widths and restarts the guide
 * before a test relies on them. EstadosPublicados records the section states carried by
 * ControladorAlterado events, so a test can assert what the controller published and in what
 * order. The nested RegraDaSecao class shares one four-section environment across all of its
 * cases.
 */
using System.Windows.Input;
using Microsoft.Extensions.DependencyInjection;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.ComponentesTeorico;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloVeiculo.DispositivosControlando;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloVeiculo.TiposControlador;
using Solribex.Maquina.Controladores.Mensagens.Controladores;
using Solribex.Maquina.Controladores.Mensagens.Veiculo.ControlandoVeiculoGuia;
using Solribex.Maquina.Controladores.Mensagens.Veiculo.Eventos.VeiculoGuia;
using Solribex.Maquina.Controladores.ModeloAplicacao;
using Solribex.Maquina.Controladores.ModeloAplicacao.Veiculo.Enums;
using Solribex.Maquina.Controladores.ModeloAplicacao.Veiculo.ModeloAplicacaoControlador;
using Solribex.Mathematics.Model.Dimensions.Length;
using Solribex.Mathematics.Model.Dimensions.PlaneAngle;
using Solribex.Mathematics.Model.Geographic;
using Xunit;

namespace Veiculo.Tests;

/// <summary>
/// The guide controller's boundary, realign-to-boundary, flag, manoeuvre, section, base-action and coverage jobs,
/// driven as the example drives them. The vehicle starts at (-23.5, -47.5) heading north.
/// </summary>
public class BordaduraSecoesTests
{
    /// <summary>
    /// Every expected point in these tests is projected from this start, where the vehicle heads
    /// north.
    /// </summary>
    private static readonly Position2D Inicio = new(-23.5, -47.5);

    // Layer positions of MAC's map collections (IndexLinha / IndexPolygon).
    private const int LinhaASeguir = 2, LinhaBordadura = 3, PoligonoBordadura = 0, PoligonosKdTree = 2;

    /// <summary>
    /// Four corners in the import command's syntax. The tests expect them back in this same order,
    /// with no closing point repeated.
    /// </summary>
    private const string Quadrado = "poligono -23.5,-47.5 -23.499,-47.5 -23.499,-47.499 -23.5,-47.499";

    /// <summary>
    /// Bearings are degrees clockwise from north. With the vehicle heading north, 90 is its right
    /// and 270 its left, which is how the boundary offsets below are built.
    /// </summary>
    private static Position2D Ponto(Position2D origem, double metros, double graus) =>
        origem.RhumbDestinationPoint(new Metre(metros), new ArcDegree(graus));

    /// <summary>
    /// Compares by rhumb distance below 0.01 rather than by equality, because projected points pick
    /// up floating-point rounding. On failure the message shows both points.
    /// </summary>
    private static void Perto(Position2D esperado, Position2D real) =>
        Assert.True(esperado.RhumbDistanceTo(real) < 0.01, $"esperado {esperado}, obtido {real}");

    /// <summary>Stores the guide's sections with these widths, then restarts the guide as a person does.</summary>
    internal static async Task SecoesAsync(Ambiente ambiente, params double[] larguras)
    {
        var dispositivo = ambiente.Terminal.Veiculo.Dispositivo;
        // Passes one Metre per width, so SecoesAsync(ambiente, 1.5, 2.5) stores two sections whose
        // implement totals 4 m.
        var obtido = await RepositorioDispositivoControlandoVeiculo.ObterOuInicializar(ambiente.Terminal.Bus, dispositivo, dispositivo,
            IdentidadeTipoControladorVeiculo.Guia, larguras.Select(l => new Metre(l)).ToArray());
        // The test stops here unless the repository returned a value. The guide is then never
        // restarted on a failed store.
        Assert.True(obtido.TryGetValue(out _, out _));
        // Restarts only after the store has succeeded, so the steps that follow run against the
        // new sections.
        await ambiente.ReiniciarGuiaAsync();
    }

    /// <summary>
    /// ToArray copies the points at read time, so later changes to the layer do not alter what the
    /// test compares.
    /// </summary>
    private static Task<Position2D[]> PoligonosAsync(Ambiente ambiente, int camada, int indice = 0) => ambiente.LerAsync(() =>
        ambiente.Terminal.Guia.ColecaoDeInformacaoShapePolygonMutable[camada].Poligonos[indice].Poligono.Points.ToArray());

    /// <summary>
    /// Single fails the test when the follow layer holds no line or more than one.
    /// </summary>
    private static Task<Position2D[]> LinhaASeguirAsync(Ambiente ambiente) => ambiente.LerAsync(() =>
        ambiente.Terminal.Guia.ColecaoDeInformacaoShapeLinhaMutable[LinhaASeguir].Linhas.Single().Linha.Points.ToArray());

    /// <summary>The section states the vehicle controller publishes, in order.</summary>
    internal static List<bool[]> EstadosPublicados(Ambiente ambiente)
    {
        // The handler fills this list and the caller reads it. Adds are made under a lock on the
        // list because events may arrive on other threads.
        var estados = new List<bool[]>();
        // Only events published after this call are captured, so callers register it after their
        // setup steps.
        ambiente.Terminal.Bus.RegisterEventHandler<ControladorAlterado>((evento, _) =>
        {
            // Events without sections are skipped, so every entry is a full section snapshot.
            if (evento.Secoes != null)
                lock (estados) estados.Add(evento.Secoes.Select(s => s.Status).ToArray());
            return Task.CompletedTask;
        });
        return estados;
    }

    [Fact]
    public async Task Bordadura_GravadaADireitaComPausa_FechadaDesenhaOPoligonoEAvisa()
    {
        await using var ambiente = await Ambiente.IniciarAsync();
        var guia = ambiente.Terminal.Guia;
        var criadas = 0;
        // Counts the created notification so the test can check that closing raises it exactly
        // once.
        guia.NotifyBoraduraCriada += () => criadas++;
        await SecoesAsync(ambiente, 1.5, 2.5);

        // Records on the right side: 100 m north, turn east, 100 m, then pause.
        await ambiente.ExecutarAsync("ComandoIniciarMenuBordadura", "BufferBordadura=Direita", "ComandoIniciarBordadura",
            "andar 100", "rumo 90", "andar 100", "ComandoPausarGravacao");
        Assert.True(await ambiente.LerAsync(() => guia.BordaduraPausada));
        // The 50 m is driven while paused; the second ComandoPausarGravacao resumes recording.
        await ambiente.ExecutarAsync("andar 50", "ComandoPausarGravacao");
        Assert.False(await ambiente.LerAsync(() => guia.BordaduraPausada));
        await ambiente.ExecutarAsync("rumo 180", "andar 100", "ComandoFecharBordadura");

        // Half the 4 m implement to the right of the heading at each recorded position; the 50 m driven while
        // paused leaves no point. The polygon is closed.
        var a = Ponto(Inicio, 100, 0);
        var b = Ponto(a, 100, 90);
        // d is where the vehicle ends after the paused 50 m east and the 100 m south leg. The
        // paused stretch moves the vehicle but adds no vertex.
        var d = Ponto(Ponto(b, 50, 90), 100, 180);
        // Each vertex is offset 2 m (half of 1.5 + 2.5) to the right of the heading at that
        // moment: east at Inicio and a, south at b (heading east), west at d (heading south). The
        // polygon then closes on its first point.
        Position2D[] esperado = [Ponto(Inicio, 2, 90), Ponto(a, 2, 90), Ponto(b, 2, 180), Ponto(d, 2, 270), Ponto(Inicio, 2, 90)];
        var poligono = await PoligonosAsync(ambiente, PoligonoBordadura);
        // Lengths are checked first so the loop below never indexes past the end of the recorded
        // polygon.
        Assert.Equal(esperado.Length, poligono.Length);
        for (var i = 0; i < esperado.Length; i++)
            Perto(esperado[i], poligono[i]);
        Assert.True(await ambiente.LerAsync(() => guia.BordaduraCriada));
        Assert.Equal(1, await ambiente.LerAsync(() => criadas));
    }

    [Theory]
    [InlineData(BufferBordadura.Esquerda, 2.0, 270.0)]
    [InlineData(BufferBordadura.Centro, 0.0, 0.0)]
    public async Task Bordadura_OutrosLados_DeslocamentoDeMetadeDoImplementoOuNenhum(BufferBordadura lado, double metros, double graus)
    {
        await using var ambiente = await Ambiente.IniciarAsync();
        await SecoesAsync(ambiente, 1.5, 2.5);

        // Records three vertices: the start, 20 m north, and 20 m further east.
        await ambiente.ExecutarAsync("ComandoIniciarMenuBordadura", $"BufferBordadura={lado}", "ComandoIniciarBordadura",
            "andar 20", "rumo 90", "andar 20", "ComandoFecharBordadura");

        var poligono = await PoligonosAsync(ambiente, PoligonoBordadura);
        // Left side: 2 m at 270, which is west of the north heading. Centre: 0 m, so no offset.
        Perto(Ponto(Inicio, metros, graus), poligono[0]);
        // Vertex 2 is recorded while heading east, so the side bearing turns 90 degrees. On the
        // left this gives 360, which is north; on the centre the distance is still 0.
        Perto(Ponto(Ponto(Ponto(Inicio, 20, 0), 20, 90), metros, graus + 90), poligono[2]);
    }

    [Theory]
    [InlineData(false, "ComandoIniciarMenuBordadura", "ComandoIniciarBordadura", "andar 10", "ComandoFecharBordadura")]
    [InlineData(true, "ComandoIniciarMenuBordadura", "ComandoIniciarBordadura", "andar 10", "andar 10", "ComandoCancelarBordadura", "ComandoFecharBordadura")]
    public async Task Bordadura_PoucosPontosOuCancelada_NaoCriadaComPopup(bool cancelada, params string[] linhas)
    {
        await using var ambiente = await Ambiente.IniciarAsync();
        var guia = ambiente.Terminal.Guia;
        int naoCriadas = 0, criadas = 0;
        guia.ShowPopupBordaduraNaoCriada += () => naoCriadas++;
        guia.NotifyBoraduraCriada += () => criadas++;

        // Case one drives only 10 m before closing. Case two drives 20 m but cancels first.
        // Neither may yield a boundary.
        await ambiente.ExecutarAsync(linhas);

        // All three values are read in one LerAsync, so they come from the same moment.
        var (criada, poligonos, nomeLinha) = await ambiente.LerAsync(() => (guia.BordaduraCriada,
            guia.ColecaoDeInformacaoShapePolygonMutable[PoligonoBordadura].Poligonos.Count,
            guia.ColecaoDeInformacaoShapeLinhaMutable[LinhaBordadura].Nome));
        Assert.Equal((1, 0), (naoCriadas, criadas));
        Assert.False(criada);
        Assert.Equal(0, poligonos);
        // Cancelling replaces the boundary line layer with an empty, unnamed one.
        Assert.Equal(cancelada ? null : "Linha Bordadura", nomeLinha);
    }

    [Fact]
    public async Task BordaduraImportada_Desenhada_MostrarEsconderSoAlternaComBordadura()
    {
        await using var ambiente = await Ambiente.IniciarAsync();
        var guia = ambiente.Terminal.Guia;
        // The layer object is taken once, before the import. The later visibility checks read this
        // same object, so they pass only if the import fills this layer rather than swapping in a
        // new one.
        var camada = await ambiente.LerAsync(() => guia.ColecaoDeInformacaoShapePolygonMutable[PoligonoBordadura]);

        // With no boundary yet, the toggle leaves the layer visible.
        await ambiente.ExecutarAsync("ComandoMostrarEsconderBordadura");
        Assert.True(await ambiente.LerAsync(() => camada.Visivel));

        await ambiente.ExecutarAsync("ComandoImportarBordadura " + Quadrado);
        // The imported corners are compared exactly, in input order, with no closing point added.
        Assert.Equal([Inicio, new(-23.499, -47.5), new(-23.499, -47.499), new(-23.5, -47.499)], await PoligonosAsync(ambiente, PoligonoBordadura));
        Assert.True(await ambiente.LerAsync(() => guia.BordaduraCriada));

        await ambiente.ExecutarAsync("ComandoMostrarEsconderBordadura");
        Assert.False(await ambiente.LerAsync(() => camada.Visivel));
        await ambiente.ExecutarAsync("ComandoMostrarEsconderBordadura");
        Assert.True(await ambiente.LerAsync(() => camada.Visivel));
    }

    [Fact]
    public async Task RealinharBordadura_ComOContornoDoTrabalho_GuiaSegueABordaduraEDeslocaNasQuatroDirecoes()
    {
        await using var ambiente = await Ambiente.IniciarAsync();
        var guia = ambiente.Terminal.Guia;
        // The job has no outline yet: nothing is sent.
        await ambiente.ExecutarAsync("ComandoRealinharBordaduraCentro");
        Assert.Empty(await ambiente.LerAsync(() => guia.ColecaoDeInformacaoShapeLinhaMutable[LinhaASeguir].Linhas));

        // The imported boundary becomes the job's outline at once; the guide follows it, minus the closing point.
        await ambiente.ExecutarAsync("ComandoImportarBordadura " + Quadrado, "ComandoRealinharBordaduraCentro");
        Assert.Equal([Inicio, new(-23.499, -47.5), new(-23.499, -47.499), new(-23.5, -47.499)], await LinhaASeguirAsync(ambiente));
        // Realigning resets the guide's line number to 0.
        Assert.Equal(0, await ambiente.LerAsync(() => guia.LineNumber));

        // Each direction nudges the guide 0.1 m relative to the heading (north).
        var anterior = Inicio;
        foreach (var (comando, graus) in new[] { ("Frente", 0.0), ("Direita", 90.0), ("Traz", 180.0), ("Esquerda", 270.0) })
        {
            await ambiente.ExecutarAsync("ComandoRealinharBordadura" + comando);
            var primeiro = (await LinhaASeguirAsync(ambiente))[0];
            Perto(Ponto(anterior, 0.1, graus), primeiro);
            anterior = primeiro;
        }
    }

    [Fact]
    public async Task Bandeiras_MarcarSoDepoisDeMostrar_AUltimaMarcadaVoltaAoMostrar()
    {
        await using var ambiente = await Ambiente.IniciarAsync();
        var guia = ambiente.Terminal.Guia;

        // No flag received yet: marking sends nothing, so the first flag shown is where the vehicle is.
        await ambiente.ExecutarAsync("ComandoMarcarBandeira", "andar 20", "ComandoMostrarUltimaBandeira");
        // The vehicle has moved 20 m north, so the first flag shown sits there.
        var primeira = Ponto(Inicio, 20, 0);
        Perto(primeira, await ambiente.LerAsync(() => guia.Bandeira));

        // Marked there, the flag stays the last one after the vehicle moves on.
        await ambiente.ExecutarAsync("ComandoMarcarBandeira", "andar 30", "ComandoMostrarUltimaBandeira");
        // The flag is still the 20 m point, not the vehicle's new spot 30 m further on.
        Perto(primeira, await ambiente.LerAsync(() => guia.Bandeira));
    }

    [Fact]
    public async Task Manobras_EsquerdaEDireita_ManobraInfoDoEventoDoControlador()
    {
        await using var ambiente = await Ambiente.IniciarAsync();
        var guia = ambiente.Terminal.Guia;

        // Drives 10 m on a 45 degree heading, so both manoeuvres start at that point with that
        // angle.
        await ambiente.ExecutarAsync("rumo 45", "andar 10", "ComandoManobraEsquerda");
        var esquerda = await ambiente.LerAsync(() => guia.ManobraInfo);
        await ambiente.ExecutarAsync("ComandoManobraDireita");
        var direita = await ambiente.LerAsync(() => guia.ManobraInfo);

        // One line spacing wide (3 m without sections), from the vehicle's position and heading.
        foreach (var (manobra, lado) in new[] { (esquerda, false), (direita, true) })
        {
            Assert.Equal(lado, manobra.Direita);
            Assert.Equal(3, manobra.Size.Value);
            Perto(Ponto(Inicio, 10, 45), manobra.Position);
            // The angle is compared to 6 decimal places.
            Assert.Equal(45, manobra.Angle.Value, 6);
        }
    }

    [Fact]
    public async Task Secoes_DaTelaDeSecoes_CorteAutomaticoDesligadoAntes_StatusDasSessoesSegueOControlador()
    {
        await using var ambiente = await Ambiente.IniciarAsync();
        var guia = ambiente.Terminal.Guia;
        // The section screen with no count set stores 3 sections and restarts the guide.
        await ambiente.ExecutarAsync("BtnConfigVeiculo", "BtnConfigSecoes", "ComandoConfirmar", "esperar 2500", "ComandoAlterarStatus", "ComandoAlterarCorteSecao");
        var cortes = new List<(bool? Corte, bool ComSecoes)>();
        // Registered after setup, so it sees only the events raised by the section toggle below.
        ambiente.Terminal.Bus.RegisterEventHandler<ControladorAlterado>((evento, _) =>
        {
            lock (cortes) cortes.Add((evento.Controlador.StatusControlador.CorteSecao, evento.Secoes != null));
            return Task.CompletedTask;
        });
        var estados = EstadosPublicados(ambiente);

        await ambiente.ExecutarAsync("ComandoAlterarStatusSecao secao 0");

        // The toggle produces two events: the first has no sections, the second carries them. The
        // cut is false in both.
        Assert.Equal([(false, false), (false, true)], cortes);
        // Exactly one section snapshot is published: section 0 off while sections 1 and 2 stay on.
        Assert.Equal([false, true, true], Assert.Single(estados));
        var secoes = await ambiente.LerAsync(() => guia.StatusDasSessoes.Select(s => s.Status).ToArray());
        // The guide's own section list ends in the same state that was published.
        Assert.Equal([false, true, true], secoes);
    }

    [Fact]
    public async Task RegraDaSecao_DuasSecoesTudoPassa_AplicacaoDesligadaNada()
    {
        await using var ambiente = await Ambiente.IniciarAsync();
        await SecoesAsync(ambiente, 2, 2);
        var estados = EstadosPublicados(ambiente);

        // With the application off, the toggle publishes nothing.
        await ambiente.ExecutarAsync("ComandoAlterarStatusSecao secao 0");
        Assert.Empty(estados);

        // Section 0 was left off by the view's toggle: switching it on is sent as it is.
        await ambiente.ExecutarAsync("ComandoAlterarStatus", "ComandoAlterarStatusSecao secao 0", "ComandoAlterarStatusSecao secao 1",
            "ComandoAlterarStatusSecao secao 0", "ComandoAlterarStatusSecao secao 1");
        // Trace: section 0 goes on and [true, true] is sent; section 1 goes off, giving [true,
        // false]; section 0 goes off, giving [false, false]; section 1 goes back on, giving
        // [false, true].
        Assert.Equal<bool[]>([[true, true], [true, false], [false, false], [false, true]], estados);
    }

    [Fact]
    public async Task AcoesDaBase_NoGuia_EnviamEMostramOAvisoQueNaoEOk()
    {
        await using var ambiente = await Ambiente.IniciarAsync();
        var guia = ambiente.Terminal.Guia;
        var alterados = 0;
        var comandos = 0;
        // Interlocked is used because handlers may run concurrently with each other and with the
        // test.
        ambiente.Terminal.Bus.RegisterEventHandler<ControladorAlterado>((_, _) => { Interlocked.Increment(ref alterados); return Task.CompletedTask; });
        ambiente.Terminal.Bus.RegisterEventHandler<ComandoControladorAlterado>((_, _) => { Interlocked.Increment(ref comandos); return Task.CompletedTask; });

        // Eleven commands, among them two pauses and two cancels of the line.
        await ambiente.ExecutarAsync("ComandoAlterarStatus", "ComandoAlterarCorteSecao", "ComandoAlterarParametros", "ComandoAlterarComando",
            "ComandoPausarLinha", "ComandoAlterarLinha", "ComandoPausarLinha", "ComandoCancelarLinha", "ComandoCancelarLinha",
            "ComandoAlterarContorno", "ComandoAlterarReta");

        // Nine requests answered OK, each publishing the new snapshot (the command its own event); pausing and
        // cancelling with no line being recorded are refused and shown.
        var controlador = await ambiente.LerAsync(() => guia.Controlador!.StatusControlador);
        // Status and section cut were each toggled once, so both end true.
        Assert.True(controlador.Status);
        Assert.True(controlador.CorteSecao);
        Assert.Equal((8, 1), (alterados, comandos));
        // Each refusal is shown as its message key, in the order it happened.
        Assert.Equal(["Comando_Invalido_No_Estado", "Comando_Invalido_No_Estado"], ambiente.Terminal.Dialogo.Mensagens);
    }

    [Fact]
    public async Task AcoesDaBase_NenhumEPiloto_NaoFazemNada()
    {
        await using var ambiente = await Ambiente.IniciarAsync();
        var guia = ambiente.Terminal.Guia;
        var antes = await ambiente.LerAsync(() => guia.Controlador);

        foreach (var modo in new ModeloAplicacaoControlador[]
                 {
                     ambiente.Terminal.Servicos.GetRequiredService<ModeloAplicacaoControladorVeiculoNenhum>(),
                     ambiente.Terminal.Servicos.GetRequiredService<ModeloAplicacaoControladorVeiculoPiloto>()
                 })
        {
            // Every command the mode exposes, from initialising to finishing.
            ICommand[] acoes = [modo.ComandoInicializar, modo.ComandoAlterarStatus, modo.ComandoAlterarCorteSecao, modo.ComandoAlterarComando,
                modo.ComandoAlterarStatusSecao, modo.ComandoAlterarParametros, modo.ComandoAlterarContorno, modo.ComandoAlterarLinha, modo.ComandoAlterarReta,
                modo.ComandoPausarLinha, modo.ComandoCancelarLinha, modo.ComandoFinalizar];
            // The commands run on the environment's context. The lambda returns 0 only so LerAsync
            // has a value to hand back.
            await ambiente.LerAsync(() => { foreach (var acao in acoes) acao.Execute(null); return 0; });
            // Lets queued work finish before the mode is inspected.
            await ambiente.Terminal.AguardarAsync();
            Assert.Null(await ambiente.LerAsync(() => modo.Controlador));
        }

        // The guide keeps the very same controller instance, so neither mode touched it.
        Assert.Same(antes, await ambiente.LerAsync(() => guia.Controlador));
        Assert.Empty(ambiente.Terminal.Dialogo.Mensagens);
    }

    [Fact]
    public async Task Cobertura_AreaTrabalhadaDoControlador_SubstituiACamadaPoligonosKdTree()
    {
        await using var ambiente = await Ambiente.IniciarAsync();
        await SecoesAsync(ambiente, 2, 2);
        // Each event overwrites this, so after driving it holds the polygons of the last event.
        GeoPolygon2D[] ultima = [];
        ambiente.Terminal.Bus.RegisterEventHandler<EventoVeiculoPoligonosKdTree>((evento, _) =>
        {
            ultima = evento.PoligonosTrajetoria.ToArray();
            return Task.CompletedTask;
        });

        // Turns the application on, then drives 20 m in two steps so coverage is reported.
        await ambiente.ExecutarAsync("ComandoAlterarStatus", "andar 10", "andar 10");

        // Two sections were stored, and two polygons are expected.
        Assert.Equal(2, ultima.Length);
        var camada = await ambiente.LerAsync(() => ambiente.Terminal.Guia.ColecaoDeInformacaoShapePolygonMutable[PoligonosKdTree].Poligonos
            .Select(p => p.Poligono.Points.ToArray()).ToArray());
        // The layer matches the last event point for point, so each event replaces the layer
        // instead of adding to it.
        Assert.Equal(ultima.Select(p => p.Points.ToArray()), camada);
    }

    /// <summary>
    /// MAC's edge rule with four sections and the application on: a toggle is sent when the section, in its new state,
    /// has a neighbour in the other state (the first and last section look only at their one neighbour), or when every
    /// section would then share that state (first and last only). The start state is set on the controller itself.
    /// </summary>
    public class RegraDaSecao(RegraDaSecao.Quatro quatro) : IClassFixture<RegraDaSecao.Quatro>
    {
        /// <summary>
        /// Built once for every case in RegraDaSecao. Each case starts from whatever the previous
        /// one left, which is why Alternar sets all four states first.
        /// </summary>
        public sealed class Quatro : IAsyncLifetime
        {
            public Ambiente Ambiente { get; private set; } = null!;
            public List<bool[]> Estados { get; private set; } = null!;

            public async Task InitializeAsync()
            {
                Ambiente = await Ambiente.IniciarAsync();
                // Stores four 1 m sections, turns the application on, and only then starts
                // collecting. The setup itself therefore publishes nothing into Estados.
                await SecoesAsync(Ambiente, 1, 1, 1, 1);
                await Ambiente.ExecutarAsync("ComandoAlterarStatus");
                Estados = EstadosPublicados(Ambiente);
            }

            public async Task DisposeAsync() => await Ambiente.DisposeAsync();
        }

        [Theory]
        [InlineData("1111", 0, true)]   // first off, neighbour on
        [InlineData("1000", 0, true)]   // first off, all off then
        [InlineData("1011", 0, false)]  // first off, neighbour off
        [InlineData("0011", 0, true)]   // first on, neighbour off
        [InlineData("0111", 0, true)]   // first on, all on then
        [InlineData("0101", 0, false)]  // first on, neighbour on
        [InlineData("1111", 3, true)]   // last off, neighbour on
        [InlineData("1101", 3, false)]  // last off, neighbour off
        [InlineData("1110", 3, true)]   // last on, all on then
        [InlineData("1010", 3, false)]  // last on, neighbour on
        [InlineData("1100", 2, true)]   // inner on, next one off
        [InlineData("0101", 2, false)]  // inner on, both neighbours on
        [InlineData("0111", 1, true)]   // inner off, next one on
        [InlineData("0101", 1, false)]  // inner off, both neighbours off
        public async Task Alternar(string inicial, int indice, bool enviado)
        {
            var ambiente = quatro.Ambiente;
            var guia = ambiente.Terminal.Guia;
            // Reads each character: '1' is on, anything else is off.
            var estado = inicial.Select(c => c == '1').ToArray();
            var identidade = await ambiente.LerAsync(() => guia.Controlador!.Identidade);
            for (var i = 0; i < estado.Length; i++)
                Assert.Equal(AvisosVeiculoGuia.Todos_Ok, await ambiente.Terminal.Bus.Send(
                    new AlterarStatusSecaoControlador<AvisosVeiculoGuia>(identidade, i, (LocalControlador)(i + 1), estado[i])));
            Assert.Equal(estado, await ambiente.LerAsync(() => guia.StatusDasSessoes.Select(s => s.Status).ToArray()));
            // The snapshot count before the toggle; the result is judged by how it changes.
            var publicados = quatro.Estados.Count;

            await ambiente.ExecutarAsync($"ComandoAlterarStatusSecao secao {indice}");

            if (!enviado)
            {
                Assert.Equal(publicados, quatro.Estados.Count);
                return;
            }

            // Example: "1100" with index 2 turns section 2 on next to an off section 3. One
            // snapshot, [true, true, true, false], is expected.
            estado[indice] = !estado[indice];
            Assert.Equal(publicados + 1, quatro.Estados.Count);
            Assert.Equal(estado, quatro.Estados[^1]);
        }
    }
}
