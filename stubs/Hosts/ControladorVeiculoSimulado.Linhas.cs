// Stand-in for the vehicle controller (the terminal's guidance host): guidance lines, realign, saved lines, import.
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloVeiculo.Dados;
using Solribex.Maquina.Controladores.Mensagens.Veiculo.ComandoVeiculoGuiaEspecifico;
using Solribex.Maquina.Controladores.Mensagens.Veiculo.ControlandoVeiculoGuia;
using Solribex.Maquina.Controladores.Mensagens.Veiculo.Enum;
using Solribex.Maquina.Controladores.Mensagens.Veiculo.Eventos;
using Solribex.Maquina.Controladores.Mensagens.Veiculo.Eventos.VeiculoGuia;
using Solribex.Mathematics.Model.Dimensions.Length;
using Solribex.Mathematics.Model.Dimensions.PlaneAngle;
using Solribex.Mathematics.Model.Geographic;

namespace Solribex.Maquina.Hosts;

/// <summary>
/// The guide lines. An AB line (marked, recorded, given or saved) becomes the zero line of
/// <see cref="LinhasPorLado"/> parallels on each side at the line spacing, indexed from left to right
/// as seen along the line. The selected line is the one nearest the vehicle. Imported lines are used as
/// they are. Line state has its own lock; the vehicle's state is read before taking it and the events
/// are published after releasing it.
/// </summary>
public sealed partial class ControladorVeiculoSimulado
{
    /// <summary>Parallels generated on each side of the zero line.</summary>
    private const int LinhasPorLado = 10;

    /// <summary>Step of a left, right, forward or back realign: a fixed 0.1 m nudge.</summary>
    private const double PassoRealinhamento = 0.1;

    /// <summary>A recorded position closer than this to the previous one is not kept.</summary>
    private const double DistanciaMinimaGravacao = 0.5;

    /// <summary>An AB line shorter than this has no usable direction.</summary>
    private const double ComprimentoMinimoLinha = 1.0;

    private readonly object travaLinhas = new object();
    private readonly List<ShapeCurva> linhasSalvas = new List<ShapeCurva>();
    private int numeroLinhaSalva;

    // State machine of line creation.
    private TipoDeLinha tipoEmCriacao;
    private Position2D? pontoA;
    private List<Position2D>? trajeto;

    // Current guide lines; the list is replaced, never changed in place.
    private List<GeoPolyLine2D> linhasGuia = new List<GeoPolyLine2D>();
    private int linhaZero;
    private int linhaSelecionada;
    private bool padraoImportado;

    partial void RegistrarLinhas(Bus bus, DisposableContainer registros)
    {
        registros.Add(bus.RegisterRequestHandler<ComandoVeiculoCriarLinhaAb, AvisosVeiculoGuia>((comando, _) => SeAtivo(comando, () => CriarLinhaAb(comando.Linha))));
        registros.Add(bus.RegisterRequestHandler<ComandoVeiculoImportarLinhas, AvisosVeiculoGuia>((comando, _) => SeAtivo(comando, () => ImportarLinhas(comando.Linhas, comando.HasPattern))));
        registros.Add(bus.RegisterRequestHandler<ComandoVeiculoRealinhar, AvisosVeiculoGuia>((comando, _) => SeAtivo(comando, () => Realinhar(comando.Direcao, comando.Linha))));
        registros.Add(bus.RegisterRequestHandler<ComandoVeiculoApagarLinhaGuardada, AvisosVeiculoGuia>((comando, _) => SeAtivo(comando, () => ApagarLinhaGuardada(comando.Nome))));
    }

    private partial async Task AoMoverLinhas()
    {
        var posicao = Posicao;
        var ativo = Identidade is not null;
        EventoVeiculoLinhaSelecionadaMudada? evento = null;
        lock (travaLinhas)
        {
            if (trajeto is { } gravando && (gravando.Count == 0 || gravando[^1].RhumbDistanceTo(posicao) >= DistanciaMinimaGravacao))
                gravando.Add(posicao);

            if (ativo && linhasGuia.Count > 0)
            {
                var maisProxima = MaisProxima(posicao);
                if (maisProxima != linhaSelecionada)
                {
                    linhaSelecionada = maisProxima;
                    evento = SelecaoAtual();
                }
            }
        }

        if (evento is not null)
            await Publicar(evento);
    }

    private partial async Task<AvisosVeiculoGuia> ComandoLinhas(ComandoMaquinaDeEstados comando)
    {
        var posicao = Posicao;
        var espacamento = EspacamentoEntreLinhas().Value;
        var eventos = new List<Func<Task>>();
        AvisosVeiculoGuia aviso;
        lock (travaLinhas)
        {
            aviso = comando switch
            {
                ComandoMaquinaDeEstados.IniciarReta => IniciarCriacao(TipoDeLinha.RetaAB),
                ComandoMaquinaDeEstados.IniciarCurva => IniciarCriacao(TipoDeLinha.CurvaAB),
                ComandoMaquinaDeEstados.IniciandoCriacaoCurvaLivre => IniciarCriacao(TipoDeLinha.CurvaLivre),
                ComandoMaquinaDeEstados.Cancelar => IniciarCriacao(TipoDeLinha.Indefinido),
                ComandoMaquinaDeEstados.MarcarA => MarcarA(posicao, eventos),
                ComandoMaquinaDeEstados.MarcarB => MarcarB(posicao, espacamento, eventos),
                ComandoMaquinaDeEstados.MarcarInicioCurvaLivre => IniciarGravacaoCurvaLivre(posicao),
                ComandoMaquinaDeEstados.FinalizarCriacaoCurvaLivre => FinalizarCurvaLivre(posicao, espacamento, eventos),
                _ => AvisosVeiculoGuia.Comando_Invalido_No_Estado
            };
        }

        await PublicarTodos(eventos);
        return aviso;
    }

    #region Commands

    private async Task<AvisosVeiculoGuia> SeAtivo(ComandoVeiculoGuiaBase comando, Func<Task<AvisosVeiculoGuia>> acao) =>
        Identidade is { } identidade && identidade == comando.Controlador
            ? await acao()
            : AvisosVeiculoGuia.Controlador_Nao_Inicializado;

    /// <summary>Adopts the line as the AB line; an empty line clears the guide.</summary>
    private async Task<AvisosVeiculoGuia> CriarLinhaAb(GeoPolyLine2D? linha)
    {
        if (linha is { Length: > 0 } && !LinhaValida(linha))
            return AvisosVeiculoGuia.Linha_Invalida;

        var posicao = Posicao;
        var espacamento = EspacamentoEntreLinhas().Value;
        var eventos = new List<Func<Task>>();
        lock (travaLinhas)
        {
            pontoA = null;
            trajeto = null;
            if (linha is null || linha.Length == 0)
            {
                linhasGuia = new List<GeoPolyLine2D>();
                linhaZero = linhaSelecionada = 0;
                padraoImportado = false;
                eventos.Add(() => Publicar(new EventoVeiculoLinhaAbCriada()));
                eventos.Add(() => Publicar(new EventoVeiculoLinhasGuiaCriadas(Array.Empty<GeoPolyLine2D>(), false, 0, 0)));
            }
            else
            {
                // A saved line painted again is not saved a second time.
                var salva = linhasSalvas.Any(s => s.Curva.Points.SequenceEqual(linha.Points));
                var tipo = linha.Length == 2 ? TipoDeLinha.RetaAB : TipoDeLinha.CurvaAB;
                AdotarLinhaAb(linha, salva ? null : tipo, posicao, espacamento, eventos);
            }
        }

        await PublicarTodos(eventos);
        return AvisosVeiculoGuia.Todos_Ok;
    }

    /// <summary>The imported lines are the guide lines as they are, with line 0 as the zero line.</summary>
    private async Task<AvisosVeiculoGuia> ImportarLinhas(GeoPolyLine2D[]? linhas, bool hasPattern)
    {
        if (linhas is null || linhas.Length == 0 || linhas.Any(l => l is null || !LinhaValida(l)))
            return AvisosVeiculoGuia.Linha_Invalida;

        var posicao = Posicao;
        var eventos = new List<Func<Task>>();
        lock (travaLinhas)
        {
            linhasGuia = linhas.ToList();
            linhaZero = 0;
            padraoImportado = hasPattern;
            linhaSelecionada = MaisProxima(posicao);
            var criadas = LinhasCriadasAtual();
            var selecao = SelecaoAtual();
            eventos.Add(() => Publicar(criadas));
            eventos.Add(() => Publicar(selecao));
        }

        await PublicarTodos(eventos);
        return AvisosVeiculoGuia.Todos_Ok;
    }

    private async Task<AvisosVeiculoGuia> Realinhar(DirecaoDeRealinhamento direcao, GeoPolyLine2D? linha)
    {
        var posicao = Posicao;
        var rumo = RumoGraus;
        var espacamento = EspacamentoEntreLinhas().Value;
        var eventos = new List<Func<Task>>();
        lock (travaLinhas)
        {
            // Realigning onto a given line (the boundary's outline) needs no guide lines yet.
            if (linhasGuia.Count == 0 && direcao != DirecaoDeRealinhamento.Atual)
                return AvisosVeiculoGuia.Sem_Linhas_Guia;

            switch (direcao)
            {
                case DirecaoDeRealinhamento.Zero when padraoImportado:
                    linhaZero = linhaSelecionada;
                    break;
                case DirecaoDeRealinhamento.Zero:
                    // The selected line becomes the zero line, with a full set of parallels around it.
                    GerarLinhas(linhasGuia[linhaSelecionada], espacamento, posicao);
                    break;
                case DirecaoDeRealinhamento.Atual:
                    if (linha is null || !LinhaValida(linha))
                        return AvisosVeiculoGuia.Linha_Invalida;
                    GerarLinhas(linha, espacamento, posicao);
                    break;
                default:
                    // Sideways to the right or left of the heading, or along it forward or back.
                    var desvio = direcao switch
                    {
                        DirecaoDeRealinhamento.Direita => 90,
                        DirecaoDeRealinhamento.Esquerda => -90,
                        DirecaoDeRealinhamento.Traz => 180,
                        _ => 0
                    };
                    var passo = new Metre(PassoRealinhamento);
                    var sentido = new ArcDegree((rumo + desvio + 360) % 360);
                    linhasGuia = linhasGuia.Select(l => new GeoPolyLine2D(l.Points.Select(p => p.RhumbDestinationPoint(passo, sentido)))).ToList();
                    linhaSelecionada = MaisProxima(posicao);
                    break;
            }

            var criadas = LinhasCriadasAtual();
            var selecao = SelecaoAtual();
            eventos.Add(() => Publicar(criadas));
            eventos.Add(() => Publicar(selecao));
        }

        await PublicarTodos(eventos);
        return AvisosVeiculoGuia.Todos_Ok;
    }

    /// <summary>
    /// Deletes the saved line without announcing the list: the guide drops the name from its own list and
    /// compares it with the line it painted.
    /// </summary>
    private Task<AvisosVeiculoGuia> ApagarLinhaGuardada(string? nome)
    {
        lock (travaLinhas)
            return Task.FromResult(linhasSalvas.RemoveAll(s => s.Nome == nome) == 0
                ? AvisosVeiculoGuia.Linha_Guardada_Nao_Encontrada
                : AvisosVeiculoGuia.Todos_Ok);
    }

    #endregion

    #region State machine (called under the lock)

    /// <summary>Chooses the type of the next line (Indefinido cancels) and drops any half-made one.</summary>
    private AvisosVeiculoGuia IniciarCriacao(TipoDeLinha tipo)
    {
        tipoEmCriacao = tipo;
        pontoA = null;
        trajeto = null;
        return AvisosVeiculoGuia.Todos_Ok;
    }

    private AvisosVeiculoGuia MarcarA(Position2D posicao, List<Func<Task>> eventos)
    {
        if (tipoEmCriacao is not (TipoDeLinha.RetaAB or TipoDeLinha.CurvaAB))
            return AvisosVeiculoGuia.Comando_Invalido_No_Estado;

        pontoA = posicao;
        // A curve AB keeps every position the vehicle goes through until B.
        trajeto = tipoEmCriacao == TipoDeLinha.CurvaAB ? new List<Position2D> { posicao } : null;
        eventos.Add(() => Publicar(new EventoVeiculoMarcarA(posicao)));
        return AvisosVeiculoGuia.Todos_Ok;
    }

    private AvisosVeiculoGuia MarcarB(Position2D posicao, double espacamento, List<Func<Task>> eventos)
    {
        if (pontoA is not { } a)
            return AvisosVeiculoGuia.Comando_Invalido_No_Estado;

        var pontos = trajeto is null ? new List<Position2D> { a } : trajeto.ToList();
        if (pontos[^1] != posicao)
            pontos.Add(posicao);
        var linha = new GeoPolyLine2D(pontos);
        // Too short: A stays marked, so B can be marked again further on.
        if (!LinhaValida(linha))
            return AvisosVeiculoGuia.Linha_Invalida;

        eventos.Add(() => Publicar(new EventoVeiculoMarcarB(posicao)));
        AdotarLinhaAb(linha, tipoEmCriacao, posicao, espacamento, eventos);
        return AvisosVeiculoGuia.Todos_Ok;
    }

    private AvisosVeiculoGuia IniciarGravacaoCurvaLivre(Position2D posicao)
    {
        if (tipoEmCriacao != TipoDeLinha.CurvaLivre)
            return AvisosVeiculoGuia.Comando_Invalido_No_Estado;

        trajeto = new List<Position2D> { posicao };
        return AvisosVeiculoGuia.Todos_Ok;
    }

    private AvisosVeiculoGuia FinalizarCurvaLivre(Position2D posicao, double espacamento, List<Func<Task>> eventos)
    {
        if (tipoEmCriacao != TipoDeLinha.CurvaLivre || trajeto is null)
            return AvisosVeiculoGuia.Comando_Invalido_No_Estado;

        var pontos = trajeto.ToList();
        if (pontos[^1] != posicao)
            pontos.Add(posicao);
        var linha = new GeoPolyLine2D(pontos);
        if (!LinhaValida(linha))
        {
            trajeto = null;
            return AvisosVeiculoGuia.Linha_Invalida;
        }

        AdotarLinhaAb(linha, TipoDeLinha.CurvaLivre, posicao, espacamento, eventos);
        return AvisosVeiculoGuia.Todos_Ok;
    }

    /// <summary>
    /// Makes the line the AB line: saves it under a name carrying <paramref name="tipoSalvar"/> (unless
    /// null), then generates the parallels. Queues LinhasAbSalvas, LinhaAbCriada and LinhasGuiaCriadas.
    /// </summary>
    private void AdotarLinhaAb(GeoPolyLine2D linha, TipoDeLinha? tipoSalvar, Position2D posicao, double espacamento, List<Func<Task>> eventos)
    {
        pontoA = null;
        trajeto = null;
        if (tipoSalvar is { } tipo)
        {
            // Newest first: the guide takes the first line announced as the one painted.
            linhasSalvas.Insert(0, new ShapeCurva($"{tipo} {++numeroLinhaSalva}", linha));
            var salvas = LinhasSalvasAtual();
            eventos.Add(() => Publicar(salvas));
        }

        GerarLinhas(linha, espacamento, posicao);
        var criadas = LinhasCriadasAtual();
        eventos.Add(() => Publicar(new EventoVeiculoLinhaAbCriada()));
        eventos.Add(() => Publicar(criadas));
    }

    #endregion

    #region Geometry (called under the lock)

    /// <summary>The zero line and its parallels, left (index 0) to right, and the nearest one selected.</summary>
    private void GerarLinhas(GeoPolyLine2D linhaAb, double espacamento, Position2D posicao)
    {
        linhasGuia = Enumerable.Range(-LinhasPorLado, 2 * LinhasPorLado + 1)
            .Select(k => k == 0 ? linhaAb : Deslocar(linhaAb, k * espacamento))
            .ToList();
        linhaZero = LinhasPorLado;
        padraoImportado = false;
        linhaSelecionada = MaisProxima(posicao);
    }

    /// <summary>
    /// The line moved <paramref name="metros"/> to its right (negative: left): each vertex along the mean
    /// of the normals of its two segments, lengthened so both segments stay at that distance. Directions
    /// are rhumb bearings, so a straight (rhumb) line of any length gets exact parallels at its ends.
    /// </summary>
    private static GeoPolyLine2D Deslocar(GeoPolyLine2D linha, double metros)
    {
        var p = linha.Points;
        var normais = Enumerable.Range(0, p.Count - 1)
            .Select(i => p[i] == p[i + 1] ? (X: 0.0, Y: 0.0) : Direita(p[i].RhumbBearingTo(p[i + 1])))
            .ToArray();

        var pontos = new Position2D[p.Count];
        for (var i = 0; i < p.Count; i++)
        {
            var anterior = i > 0 ? normais[i - 1] : (X: 0.0, Y: 0.0);
            var seguinte = i < normais.Length ? normais[i] : (X: 0.0, Y: 0.0);
            var (nx, ny) = (anterior.X + seguinte.X, anterior.Y + seguinte.Y);
            var modulo = Math.Sqrt(nx * nx + ny * ny);
            if (modulo < 1e-9)
            {
                pontos[i] = p[i];
                continue;
            }

            (nx, ny) = (nx / modulo, ny / modulo);
            var lado = seguinte.X != 0 || seguinte.Y != 0 ? seguinte : anterior;
            var distancia = metros / Math.Max(0.5, nx * lado.X + ny * lado.Y);
            var rumo = Math.Atan2(nx, ny) * 180 / Math.PI + (distancia < 0 ? 180 : 0);
            pontos[i] = p[i].RhumbDestinationPoint(new Metre(Math.Abs(distancia)), new ArcDegree((rumo + 360) % 360));
        }

        return new GeoPolyLine2D(pontos);
    }

    /// <summary>Unit vector (east, north) pointing to the right of a bearing in degrees.</summary>
    private static (double X, double Y) Direita(double rumoGraus)
    {
        var radianos = rumoGraus * Math.PI / 180;
        return (Math.Cos(radianos), -Math.Sin(radianos));
    }

    /// <summary>Index of the line nearest the position (each line taken as running on past its ends).</summary>
    private int MaisProxima(Position2D posicao)
    {
        if (linhasGuia.Count == 0)
            return 0;

        var distancias = linhasGuia
            .Select(l => DistanciaDaOrigem(l.Points.Select(p => Mercator(p, posicao)).ToArray()))
            .ToArray();
        return Array.IndexOf(distancias, distancias.Min());
    }

    /// <summary>
    /// The position in metres east and north of <paramref name="referencia"/>, in the WGS84 Mercator plane
    /// scaled true at the reference: rhumb lines, straight AB lines included, are straight in it.
    /// </summary>
    private static (double X, double Y) Mercator(Position2D posicao, Position2D referencia)
    {
        static double Isometrica(double graus) => ElipsoideWgs84.LatitudeIsometrica(graus * Math.PI / 180);

        var escala = ElipsoideWgs84.RaioParalelo(referencia.Latitude * Math.PI / 180);
        var deltaLongitude = ((posicao.Longitude - referencia.Longitude + 540) % 360 + 360) % 360 - 180;
        return (deltaLongitude * Math.PI / 180 * escala, (Isometrica(posicao.Latitude) - Isometrica(referencia.Latitude)) * escala);
    }

    /// <summary>Distance from (0, 0) to the polyline, its first and last segments prolonged without end.</summary>
    private static double DistanciaDaOrigem((double X, double Y)[] p)
    {
        var menor = Math.Sqrt(p[0].X * p[0].X + p[0].Y * p[0].Y);
        for (var i = 0; i < p.Length - 1; i++)
        {
            var (dx, dy) = (p[i + 1].X - p[i].X, p[i + 1].Y - p[i].Y);
            var quadrado = dx * dx + dy * dy;
            if (quadrado < 1e-12)
                continue;

            var t = -(p[i].X * dx + p[i].Y * dy) / quadrado;
            if (i > 0) t = Math.Max(t, 0);
            if (i < p.Length - 2) t = Math.Min(t, 1);
            var (x, y) = (p[i].X + t * dx, p[i].Y + t * dy);
            menor = Math.Min(menor, Math.Sqrt(x * x + y * y));
        }

        return menor;
    }

    /// <summary>At least two points and <see cref="ComprimentoMinimoLinha"/> long.</summary>
    private static bool LinhaValida(GeoPolyLine2D linha) =>
        linha.Length >= 2 && linha.Points.Zip(linha.Points.Skip(1), (a, b) => a.RhumbDistanceTo(b)).Sum() >= ComprimentoMinimoLinha;

    private EventoVeiculoLinhasGuiaCriadas LinhasCriadasAtual() =>
        new EventoVeiculoLinhasGuiaCriadas(linhasGuia.ToArray(), padraoImportado, linhaSelecionada, linhaZero);

    private EventoVeiculoLinhaSelecionadaMudada SelecaoAtual() =>
        new EventoVeiculoLinhaSelecionadaMudada(linhaSelecionada, linhaZero, linhasGuia.Count, padraoImportado);

    private EventoVeiculoLinhasAbSalvas LinhasSalvasAtual() =>
        new EventoVeiculoLinhasAbSalvas(new InformacaoCurvaAB(linhasSalvas.ToArray()));

    #endregion

    private static async Task PublicarTodos(List<Func<Task>> eventos)
    {
        foreach (var publicar in eventos)
            await publicar();
    }
}
