/*
 * Exercises the vehicle utility types with xUnit: a fixed-capacity circular buffer and a heading
 * buffer that averages its contents, the MathUtils helpers that decide polyline simplification and
 * convert geographic positions to metric points in a UTM-zone frame, and small view-model types
 * for sections, command buttons and alarms. Most buffer tests build their state with the Buffer
 * helper, so every expected sequence can be traced slot by slot from the values 1..n. Tests share
 * no state; each builds its own objects.
 */
using System.Collections.Immutable;
using System.ComponentModel;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.ComponentesTeorico;
using Solribex.Maquina.Controladores.ModeloAplicacao.Veiculo.Utils;
using Solribex.Maquina.Mensagens.ModuloControlador.Alarmes.Dados;
using Solribex.Mathematics.Model.Dimensions.PlaneAngle;
using Solribex.Mathematics.Model.Geographic;
using Solribex.Mathematics.Model.Geometry.SinglePrecision;
using Xunit;

namespace Veiculo.Tests;

public class UtilsTests
{
    /// <summary>
    /// Adds 1 through quantidade with Add, so once quantidade exceeds capacidade the oldest values
    /// are already overwritten: Buffer(3, 4) holds 2, 3, 4 with the start at slot 1.
    /// </summary>
    private static CircularBuffer<int> Buffer(int capacidade, int quantidade)
    {
        var buffer = new CircularBuffer<int>(capacidade);
        for (var i = 1; i <= quantidade; i++)
        {
            buffer.Add(i);
        }

        return buffer;
    }

    [Fact]
    public void CircularBuffer_Add_FillsThenOverwritesOldest()
    {
        var buffer = Buffer(3, 2);
        // Assert.Equal enumerates the buffer, so this checks oldest-first order, and that a partly
        // filled buffer yields only its two added values.
        Assert.Equal(new[] { 1, 2 }, buffer);

        // 4, 5 and 6 overwrite slots 0..2, so the start wraps back to 0; 7 moves it to 1.
        for (var i = 3; i <= 7; i++)
        {
            buffer.Add(i);
        }

        Assert.Equal(3, buffer.Length);
        Assert.Equal(new[] { 5, 6, 7 }, buffer);

        // With capacity zero, Add must not fail and the buffer stays empty.
        var vazio = new CircularBuffer<int>(0);
        vazio.Add(1);
        Assert.Empty(vazio);
    }

    [Fact]
    public void CircularBuffer_ToArrayToListAndGetLast_FollowLogicalOrder()
    {
        // Capacity 3 after 1..4: storage [4, 2, 3], start 1.
        var buffer = Buffer(3, 4);
        var copia = buffer.ToArray();
        Assert.Equal(new[] { 2, 3, 4 }, copia);
        Assert.Equal(4, buffer.GetLast());

        // Changing the returned array must leave the buffer unchanged, so ToArray returns a copy
        // and not the storage itself.
        copia[0] = 99;
        Assert.Equal(new[] { 2, 3, 4 }, buffer);

        // A partly filled buffer lists only its filled slots.
        Assert.Equal(new[] { 1, 2 }, Buffer(4, 2).ToList());
    }

    [Fact]
    public void CircularBuffer_AddToLastPosition_WhenFull_ShiftsAndWritesLast()
    {
        var buffer = new CircularBuffer<int>(3);
        foreach (var i in new[] { 1, 2, 3, 4 })
        {
            // Once the buffer is full, adding 4 shifts 1 out and writes 4 into the last logical
            // position, keeping oldest-first order.
            buffer.AddToLastPosition(i);
        }

        Assert.Equal(new[] { 2, 3, 4 }, buffer);
    }

    [Fact]
    public void CircularBuffer_Indexer_ReadsAndWritesByLogicalPosition_AndRefusesUnfilledSlots()
    {
        // Capacity 4 after 1..6: storage [5, 6, 3, 4], start 2, so index 3 is slot 1.
        var buffer = Buffer(4, 6);
        Assert.Equal(3, buffer[0]);
        Assert.Equal(6, buffer[3]);

        // Logical 0 is slot 2 and logical 3 is slot 1, so enumeration from the start slot reads
        // 30, 4, 5, 60.
        buffer[0] = 30;
        buffer[3] = 60;
        Assert.Equal(new[] { 30, 4, 5, 60 }, buffer);

        var parcial = Buffer(4, 2);
        parcial[1] = 20;
        Assert.Equal(new[] { 1, 20 }, parcial);
        // Index 2 is within capacity 4 but beyond Length 2, so the setter throws instead of
        // extending the buffer.
        Assert.Throws<ArgumentException>(() => parcial[2] = 3);
    }

    /// <summary>
    /// Row one traced: capacity 3 after 1..4 holds 2, 3, 4 wrapped at slot 1, and growing to 5 must
    /// unwrap them oldest-first; the shrinking rows keep the oldest values and drop the newest,
    /// e.g. 3, 4, 5, 6 shrunk to 3 gives 3, 4, 5.
    /// </summary>
    [Theory]
    [InlineData(3, 4, 5, new[] { 2, 3, 4 })] // wrapped, grown
    [InlineData(4, 3, 2, new[] { 1, 2 })]    // not wrapped, shrunk below Length
    [InlineData(4, 6, 3, new[] { 3, 4, 5 })] // wrapped (start 2), shrunk
    [InlineData(3, 2, 0, new int[0])]        // zero empties it
    public void CircularBuffer_Resize_KeepsOldestFirst_AndUsesNewCapacity(int capacidade, int quantidade, int novoTamanho, int[] esperado)
    {
        var buffer = Buffer(capacidade, quantidade);

        buffer.Resize(novoTamanho);

        Assert.Equal(esperado, buffer);

        // The new capacity decides when Add starts overwriting the oldest.
        buffer.Add(99);
        // Appending 99 and keeping the last novoTamanho values models overwrite at the new
        // capacity: row three gives 4, 5, 99, and with size 0 the buffer stays empty.
        Assert.Equal(esperado.Append(99).TakeLast(novoTamanho), buffer);
    }

    [Fact]
    public void CircularBuffer_Clear_EmptiesAndRestartsFromSlotZero()
    {
        var buffer = Buffer(3, 4);

        buffer.Clear();
        Assert.Empty(buffer);
        Assert.Equal(0, buffer.Length);

        // After Clear, new values fill from slot zero, so no earlier content or start offset leaks
        // into the enumeration.
        buffer.Add(7);
        buffer.Add(8);
        Assert.Equal(new[] { 7, 8 }, buffer);
    }

    [Fact]
    public void CircularBuffer_NotifiesEveryChange_UnlessSuspended()
    {
        var buffer = new CircularBuffer<int>(3);
        var nomes = new List<string?>();
        // Other property names may also be raised, so the count below filters on the
        // "CircularBuffer" name only.
        buffer.PropertyChanged += (_, e) => nomes.Add(e.PropertyName);

        buffer.Add(1);
        buffer.AddToLastPosition(2);
        buffer[0] = 3;
        buffer.Resize(3);
        buffer.Clear();
        // One notification per mutating call: Add, AddToLastPosition, the indexer setter, Resize
        // (even to the same size 3) and Clear make five.
        Assert.Equal(5, nomes.Count(n => n == "CircularBuffer"));

        // Suspended means silent: no notification of any name.
        buffer.IsPropertyChangedNotificationDisabled = true;
        nomes.Clear();
        buffer.Add(1);
        buffer.AddToLastPosition(2);
        buffer[0] = 3;
        // Growing and then shrinking covers both Resize paths while notifications are off.
        buffer.Resize(5);
        buffer.Resize(1);
        buffer.Clear();
        Assert.Empty(nomes);
    }

    [Fact]
    public void HeadingBuffer_AveragesFilledHeadingsAfterEachInsert_AndClearResets()
    {
        var buffer = new HeadingBuffer(2);
        var medias = new List<double>();
        // Records AverageHeading after every step, so the list below traces how the average tracks
        // each insert and the Clear.
        void Registrar() => medias.Add(buffer.AverageHeading.Value);

        buffer.Add(new ArcDegree(10)); Registrar();
        buffer.Add(new ArcDegree(20)); Registrar();
        buffer.Add(new ArcDegree(60)); Registrar(); // 10 overwritten
        buffer.Clear(); Registrar();
        buffer.AddToLastPosition(new ArcDegree(30)); Registrar();
        buffer.AddToLastPosition(new ArcDegree(50)); Registrar();
        buffer.AddToLastPosition(new ArcDegree(70)); Registrar(); // 30 shifted out

        // Traced with capacity 2: 10 gives 10; 10, 20 give 15; 20, 60 give 40; Clear gives 0; 30
        // gives 30; 30, 50 give 40; 50, 70 give 60. Only filled slots count, and an empty buffer
        // averages to 0.
        Assert.Equal(new double[] { 10, 15, 40, 0, 30, 40, 60 }, medias, (a, b) => Math.Abs(a - b) < 1e-9);

        // Headings either side of north average to north, not south.
        buffer.Clear();
        buffer.Add(new ArcDegree(350));
        buffer.Add(new ArcDegree(10));
        // The arithmetic mean of 350 and 10 is 180, so expecting 0 modulo 360 shows the average is
        // taken on the circle; the remainder accepts either 0 or 360.
        Assert.Equal(0, Math.IEEERemainder(buffer.AverageHeading.Value, 360), 1e-9);
    }

    [Theory]
    [InlineData(0, 1, 90)]
    [InlineData(0, -1, 270)]
    public void MathUtils_GetVectorAngle_IsDegreesInZeroTo360(double x, double y, double esperado)
    {
        var angulo = MathUtils.GetVectorAngle(x, y);

        // The remainder comparison accepts equivalent angles; the next assertion pins the result
        // into [0, 360), so the negative-y case must come out as 270 and not -90.
        Assert.Equal(0, Math.IEEERemainder(angulo - esperado, 360), 1e-9);
        Assert.True(angulo >= 0 && angulo < 360, $"{angulo} is outside [0, 360)");
    }

    [Theory]
    [InlineData(new float[] { 0, 0, 1, 1, 2, 0 }, 0.5f, true)]  // middle point 1 away
    [InlineData(new float[] { 0, 0, 1, 1, 2, 0 }, 1f, false)]   // exactly at tolerance
    [InlineData(new float[] { 0, 0, 5, 5 }, 0f, false)]         // no inner point
    public void MathUtils_MustBeSimplified_Points_ComparesInnerPointsWithTheChordLine(float[] xy, float tolerancia, bool esperado)
    {
        // Pairs the flat array as x, y coordinates: the first rows give (0,0), (1,1), (2,0), whose
        // middle point lies 1 from the chord along the x axis.
        var pontos = Enumerable.Range(0, xy.Length / 2).Select(i => new Point2D(xy[2 * i], xy[2 * i + 1])).ToList();

        // Distance 1 with tolerance 0.5 is true but with tolerance 1 false, so the point must be
        // strictly farther than the tolerance; two points have no inner point and give false even
        // at tolerance 0.
        Assert.Equal(esperado, MathUtils.MustBeSimplified(pontos, tolerancia));
    }

    [Theory]
    [InlineData(1.5f, true)]
    [InlineData(2.5f, false)]
    public void MathUtils_MustBeSimplified_Positions_ComparesToleranceInMetres(float tolerancia, bool esperado)
    {
        // Chord along the central meridian of zone 23 (45° W); the middle point is 2e-5° east,
        // about 103 km/° * 2e-5 = 2.06 m off it.
        var posicoes = new[]
        {
            new Position2D(-22, -45),
            new Position2D(-21.9995, -44.99998),
            new Position2D(-21.999, -45),
        };

        // With the middle point about 2.06 m off the chord, tolerance 1.5 gives true and 2.5
        // false, so the tolerance is compared in metres, not degrees.
        Assert.Equal(esperado, MathUtils.MustBeSimplified(posicoes, tolerancia));
    }

    [Fact]
    public void MathUtils_MustBeSimplified_IsAlwaysTrueFrom1000Points()
    {
        // These points are collinear, so no inner point exceeds the tolerance; the switch from
        // false at 999 to true at 1000 comes from the count alone.
        List<Point2D> Pontos(int n) => Enumerable.Range(0, n).Select(i => new Point2D(i, 0)).ToList();
        List<Position2D> Posicoes(int n) => Enumerable.Range(0, n).Select(i => new Position2D(-22 + i * 1e-6, -45)).ToList();

        Assert.False(MathUtils.MustBeSimplified(Pontos(999), 0.01f));
        Assert.True(MathUtils.MustBeSimplified(Pontos(1000), 0.01f));
        Assert.False(MathUtils.MustBeSimplified(Posicoes(999), 0.01f));
        Assert.True(MathUtils.MustBeSimplified(Posicoes(1000), 0.01f));
    }

    [Fact]
    public void MathUtils_Position2DToPoint2D_GivesMetresFromReference_AndRoundTripsWithinCentimetres()
    {
        var referencia = new Position2D(-22.5, -45);
        // The frame is built from the reference position, so the reference itself maps to the
        // origin checked below.
        var frame = (UtmZoneRelative)referencia;
        var posicoes = ImmutableArray.Create(
            referencia,
            new Position2D(-22.491, -45),
            new Position2D(-22.49, -44.99),
            new Position2D(-22.6, -45.2));

        var pontos = MathUtils.Position2DToPoint2D(posicoes, frame);

        Assert.Equal(0, pontos[0].X, 1e-3);
        Assert.Equal(0, pontos[0].Y, 1e-3);

        // 0.009° north on the central meridian: meridian radius at 22.4955° S is 6 344 764 m,
        // so 6344764 * 0.009 * π/180 * 0.9996 = 996.23 m north, none east.
        Assert.Equal(0, pontos[1].X, 1e-3);
        Assert.Equal(996.23, pontos[1].Y, 0.05);

        // Converts the metric points back through the same frame; every position must return
        // within the tolerance below.
        var ida = MathUtils.Point2DToPosition2D(pontos, frame);

        Assert.Equal(posicoes.Length, ida.Length);
        for (var i = 0; i < posicoes.Length; i++)
        {
            // 1e-7° is about 1 cm at this latitude.
            Assert.Equal(posicoes[i].Latitude, ida[i].Latitude, 1e-7);
            Assert.Equal(posicoes[i].Longitude, ida[i].Longitude, 1e-7);
        }
    }

    [Fact]
    public void ConfiguracaoSecaoModel_ZeroBasedIndexBecomesSectionOne()
    {
        var comDistancia = new ConfiguracaoSecaoModel(0, 2.5f, System.Drawing.Color.Black);
        var semDistancia = new ConfiguracaoSecaoModel(0, System.Drawing.Color.Black);

        // Index 0 maps to Secao1 in both constructors, but only the one taking a distance sets a
        // name.
        Assert.Equal(LocalControlador.Secao1, comDistancia.Local);
        Assert.Equal("Seção 1", comDistancia.Nome);
        Assert.Equal(LocalControlador.Secao1, semDistancia.Local);
        Assert.Equal(string.Empty, semDistancia.Nome);
    }

    [Fact]
    public void BotaoDireitaInfo_Command_QueuesClicksDuringARunAndRunsThemInOrder()
    {
        var registro = new List<string>();
        var corridas = 0;
        // Declared before construction so the action can call the button's own command while it
        // runs.
        BotaoDireitaInfo botao = null!;
        botao = new BotaoDireitaInfo("b", "t", Array.Empty<byte>(), () =>
        {
            var n = ++corridas;
            registro.Add("início " + n);
            // Only the first run clicks again, twice; later runs do not, so the queue drains and
            // the test ends.
            if (n == 1)
            {
                botao.Command.Execute(null);
                botao.Command.Execute(null);
            }

            registro.Add("fim " + n);
        }, true);

        botao.Command.Execute(null);

        // Run 1 finishes before run 2 starts, so clicks made during a run are queued and run in
        // order afterwards, not nested.
        Assert.Equal(new[] { "início 1", "fim 1", "início 2", "fim 2", "início 3", "fim 3" }, registro);
    }

    [Fact]
    public void BotaoDireitaInfo3D_Command_DiscardsClicksDuringARun()
    {
        var corridas = 0;
        BotaoDireitaInfo3D botao = null!;
        botao = new BotaoDireitaInfo3D("b", () =>
        {
            // The click made during the first run must be dropped, not queued.
            if (++corridas == 1)
            {
                botao.Command.Execute(null);
            }

            return Task.CompletedTask;
        });

        botao.Command.Execute(null);
        Assert.Equal(1, corridas);

        // Once the run is over the next click runs again.
        botao.Command.Execute(null);
        Assert.Equal(2, corridas);
    }

    [Fact]
    public void Botoes_SettingAPropertyRaisesPropertyChanged()
    {
        var botao = new BotaoDireitaInfo("b", "t", Array.Empty<byte>(), () => { }, true);
        var botao3D = new BotaoDireitaInfo3D("b", () => Task.CompletedTask);
        var nomes = new List<string?>();
        ((INotifyPropertyChanged)(object)botao).PropertyChanged += (_, e) => nomes.Add(e.PropertyName);
        ((INotifyPropertyChanged)(object)botao3D).PropertyChanged += (_, e) => nomes.Add(e.PropertyName);

        botao.Text = "novo";
        botao.IsVisible = false;
        botao3D.IsEnabled = false;

        // Each setter raises PropertyChanged once, with the property's own name, in the order the
        // setters were called.
        Assert.Equal(new[] { "Text", "IsVisible", "IsEnabled" }, nomes);
    }

    [Theory]
    [InlineData(1, "VelocidadeMaxima", "Média Prioridade")]
    [InlineData(3, "DesvioTrajetoria", "Alta Prioridade")]
    [InlineData(9, "GanhaSinhalGPS", "Baixa Prioridade")]
    public void AlarmData_NameFollowsIdentityValue_AndPriorityFollowsName(int valor, string nome, string prioridade)
    {
        var alarme = new AlarmData(new IdentidadeAlarme(valor), DateTime.Now, false);

        // The identity value chooses the name, and the priority text is chosen from that name.
        Assert.Equal(nome, alarme.Name);
        Assert.Equal(prioridade, alarme.Prioridade);
    }

    [Fact]
    public void AlarmData_UnknownIdentityValueThrows()
    {
        // Value 10 lies outside the known alarm values, so the constructor throws
        // ArgumentOutOfRangeException.
        Assert.Throws<ArgumentOutOfRangeException>(() => new AlarmData(new IdentidadeAlarme(10), DateTime.Now, false));
    }

    [Fact]
    public void AlarmData_DateAndTimeTextAreUnpadded()
    {
        var alarme = new AlarmData(new IdentidadeAlarme(0), new DateTime(2024, 3, 5, 9, 5, 7), true);

        // Single-digit day, month, hour, minute and second appear without leading zeros, with the
        // day before the month.
        Assert.Equal("5/3/2024", alarme.Date);
        Assert.Equal("9:5:7", alarme.Time);
    }
}
