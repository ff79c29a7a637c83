// Stand-in for the vehicle controller (the terminal's guidance host): start and stop, live state, sections, serial receiver, boundary, flags, manoeuvre and coverage.
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.DispositivosTrabalhandoPorAplicacao;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Trabalhos.Dados;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloVeiculo.DispositivoAplicativos;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.Controladores;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.TiposAplicacao;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloVeiculo.DispositivosAplicando;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloVeiculo.DispositivosControlando;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloVeiculo.Indicadores;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloVeiculo.Sensores;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloVeiculo.TiposControlador;
using Solribex.Maquina.Controladores.Mensagens.Controladores;
using Solribex.Maquina.Controladores.Mensagens.Veiculo.ComandoVeiculoGuiaEspecifico;
using Solribex.Maquina.Controladores.Mensagens.Veiculo.ControlandoVeiculoGuia;
using Solribex.Maquina.Controladores.Mensagens.Veiculo.Enum;
using Solribex.Maquina.Controladores.Mensagens.Veiculo.Eventos;
using Solribex.Maquina.Controladores.Mensagens.Veiculo.Eventos.VeiculoGuia;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloSimulado;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloSimulado.ModuloBasico;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Dispositivos.Dados;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Trabalhos.Eventos;
using Solribex.Maquina.Mensagens.ModuloControlador.Controladores.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando.Eventos;
using Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDeTrabalho.Dados;
using Solribex.Mathematics.Model.Dimensions.Length;
using Solribex.Mathematics.Model.Dimensions.PlaneAngle;
using Solribex.Mathematics.Model.Dimensions.Speed;
using Solribex.Mathematics.Model.Dimensions.Time;
using Solribex.Mathematics.Model.Geographic;

namespace Solribex.Maquina.Hosts;

/// <summary>
/// The vehicle controller on the bus. The host moves the vehicle (<see cref="Mover"/>, <see cref="Andar"/>,
/// <see cref="Rumo"/>, <see cref="Velocidade"/>); while a controller mode runs, every change is published as
/// <see cref="ControladorAlterado"/>. It answers the base class's start, stop and alter requests, the serial
/// receiver command and the guide commands (this part: boundary, flags, manoeuvre; the guide lines are in
/// <c>ControladorVeiculoSimulado.Linhas.cs</c>). The vehicle keeps one job, whose outline is the last boundary
/// created, and the area worked on it.
/// </summary>
public sealed partial class ControladorVeiculoSimulado : IDisposable
{
    private static readonly uint[] BaudratesUsuais = [4800, 9600, 14400, 19200, 38400, 57600, 115200, 230400, 460800, 921600];

    private readonly object trava = new();
    private readonly Bus bus;
    private readonly ArmazemDeRegistros registros;
    private readonly DisposableContainer inscricoes = new();
    private readonly SessaoDoDispositivo sessaoDoDispositivo;
    private readonly IdentidadeTrabalho identidadeTrabalho = new(Guid.NewGuid());
    private readonly Guid equipe = Guid.NewGuid();
    private readonly List<GeoPolygon2D> areaTrabalhada = [];
    private readonly List<Position2D> bandeiras = [];
    private readonly List<Position2D> pontosBordadura = [];
    private readonly List<Position2D> trajetoGravado = [];

    private Position2D posicao = new(-23.5, -47.5);
    private double rumo;
    private float velocidade;

    // The running controller; identidade is null while stopped.
    private IdentidadeControlador? identidade;
    private ConfiguracaoControlador? configuracao;
    private IReadOnlyList<Secao> secoes = [];
    private bool[] secoesLigadas = [];
    private bool status;
    private bool corteSecao;
    private ComandoVeiculoGuia comando = new();
    private TipoGravacao gravacao;
    private bool gravacaoPausada;
    // Up to when the session's indicator times are counted.
    private DateTime contadoAte;

    // Without a boundary the outline holds a zero point, which the guide reads as "not set".
    private Contorno contorno = new(new GeoPolyLine2D(Position2D.Zero));
    private EstadoBordadura estadoBordadura;
    private double deslocamentoBordadura;

    private bool receptorLido;
    private bool receptorAberto;

    public ControladorVeiculoSimulado(Bus bus, ArmazemDeRegistros registros, IdentidadeDispositivo dispositivo)
    {
        this.bus = bus;
        this.registros = registros;
        Dispositivo = dispositivo;
        sessaoDoDispositivo = new SessaoDoDispositivo(new IdentidadeSessaoDoDispositivo(dispositivo, Guid.NewGuid()));

        inscricoes.Add(bus.RegisterRequestHandler<IniciarControlador, Result<RespostaIniciarControlador, AvisosControlador>>(Iniciar));
        inscricoes.Add(bus.RegisterRequestHandler<PararControlador<AvisosVeiculoGuia>, AvisosVeiculoGuia>(Parar));
        inscricoes.Add(bus.RegisterRequestHandler<AlterarComandoControlador<ComandoVeiculoGuia>, System.Enum>(AlterarComando));
        inscricoes.Add(bus.RegisterRequestHandler<AlterarSensorPosicaoPrecisoSerial, AvisosComponenteSimulado>(AlterarReceptor));
        inscricoes.Add(bus.RegisterEventHandler<DispositivoControlandoAlterado>(AoAlterarRegistro));

        RegistrarAlteracao<AlterarStatusControlador<AvisosVeiculoGuia>>(p => Aplicar(() => status = p.Status));
        RegistrarAlteracao<AlterarCorteSecaoControlador<AvisosVeiculoGuia>>(p => Aplicar(() => corteSecao = p.CorteSecao));
        RegistrarAlteracao<AlterarStatusSecaoControlador<AvisosVeiculoGuia>>(AlterarSecao, comSecoes: true);
        RegistrarAlteracao<AlterarParametrosControlador<AvisosVeiculoGuia>>(_ => LerParametros());
        RegistrarAlteracao<AlterarContornoControlador<AvisosVeiculoGuia>>(_ => IniciarGravacao(TipoGravacao.Contorno));
        RegistrarAlteracao<AlterarLinhaControlador<AvisosVeiculoGuia>>(_ => IniciarGravacao(TipoGravacao.Linha));
        RegistrarAlteracao<AlterarRetaControlador<AvisosVeiculoGuia>>(_ => IniciarGravacao(TipoGravacao.Reta));
        RegistrarAlteracao<PausarLinhaControlador<AvisosVeiculoGuia>>(_ => Gravando(() => gravacaoPausada = !gravacaoPausada));
        RegistrarAlteracao<CancelarLinhaControlador<AvisosVeiculoGuia>>(_ => Gravando(CancelarGravacao));

        RegistrarComando<ComandoVeiculoGuiaComandoMaquinaDeEstados>(MaquinaDeEstados);
        RegistrarComando<ComandoVeiculoIniciarBordadura>(IniciarBordadura);
        RegistrarComando<ComandoVeiculoCriarBordadura>(CriarBordadura);
        RegistrarComando<ComandoVeiculoTrocarBordaduraBuffer>(TrocarBordaduraBuffer);
        RegistrarComando<ComandoVeiculoCriarBandeira>(CriarBandeira);
        RegistrarComando<ComandoVeiculoMostrarUltimaBandeira>(MostrarUltimaBandeira);
        RegistrarComando<ComandoVeiculoManobra>(Manobra);

        RegistrarLinhas(bus, inscricoes);
    }

    private enum TipoGravacao { Nenhuma, Contorno, Linha, Reta }

    private enum EstadoBordadura { Parada, Pronta, Gravando, Pausada }

    public IdentidadeDispositivo Dispositivo { get; }

    /// <summary>The running controller; null while stopped.</summary>
    public IdentidadeControlador? Identidade { get { lock (trava) return identidade; } }

    public Position2D Posicao { get { lock (trava) return posicao; } }

    /// <summary>Heading, degrees clockwise from north.</summary>
    public double RumoGraus { get { lock (trava) return rumo; } }

    #region Host

    /// <summary>Puts the vehicle at <paramref name="posicao"/>; the heading follows a move of more than 0.5 m.</summary>
    public void Mover(Position2D posicao) => Atualizar(() =>
    {
        if (this.posicao.RhumbDistanceTo(posicao) > 0.5)
            rumo = this.posicao.RhumbBearingTo(posicao);
        this.posicao = posicao;
    });

    /// <summary>Drives <paramref name="metros"/> along the heading (negative: backwards).</summary>
    public void Andar(double metros) => Atualizar(() => posicao = posicao.RhumbDestinationPoint(new Metre(metros), new ArcDegree(rumo)));

    public void Rumo(double graus) => Atualizar(() => rumo = (graus % 360 + 360) % 360);

    public void Velocidade(float kmh) => Atualizar(() => velocidade = kmh, velocidadeMudada: true);

    /// <summary>
    /// Applies the change, records the new position (boundary, line, worked area), then publishes and
    /// returns once every handler has run.
    /// </summary>
    private void Atualizar(Action mudar, bool velocidadeMudada = false)
    {
        Controlador? instantaneo;
        GeoPolygon2D[]? area = null;
        float kmh;
        lock (trava)
        {
            ContarTempos();
            var anterior = posicao;
            mudar();
            if (posicao != anterior)
            {
                GravarPosicao();
                area = Cobrir(anterior);
            }

            instantaneo = identidade is null ? null : Instantaneo();
            kmh = velocidade;
        }

        AoAtualizar(instantaneo, area, velocidadeMudada ? kmh : null).GetAwaiter().GetResult();
    }

    private async Task AoAtualizar(Controlador? instantaneo, GeoPolygon2D[]? area, float? kmh)
    {
        if (kmh.HasValue)
            await Publicar(new EventoVeiculoVelocidadeMudada(new KilometrePerHour(kmh.Value)));
        if (instantaneo is not null)
            await Publicar(new ControladorAlterado(instantaneo));
        if (area is not null)
            await Publicar(new EventoVeiculoPoligonosKdTree(area));
        await AoMoverLinhas();
    }

    private void GravarPosicao()
    {
        if (estadoBordadura == EstadoBordadura.Gravando)
            Acrescentar(pontosBordadura, Lateral(posicao, rumo, deslocamentoBordadura));
        if (gravacao != TipoGravacao.Nenhuma && !gravacaoPausada)
            Acrescentar(trajetoGravado, posicao);
    }

    /// <summary>
    /// With the application on and a section on, the rectangle swept between the two positions by the active
    /// sections (from the left edge of the leftmost to the right edge of the rightmost, the boom centred on the
    /// vehicle) joins the worked area; the whole area is returned.
    /// </summary>
    private GeoPolygon2D[]? Cobrir(Position2D anterior)
    {
        if (identidade is null || !status || !secoesLigadas.Contains(true))
            return null;

        var borda = -secoes.Sum(s => s.Largura.Value) / 2;
        double? esquerda = null;
        var direita = 0.0;
        for (var i = 0; i < secoes.Count; i++)
        {
            var fim = borda + secoes[i].Largura.Value;
            if (secoesLigadas[i])
            {
                esquerda ??= borda;
                direita = fim;
            }

            borda = fim;
        }

        var sentido = anterior.RhumbBearingTo(posicao);
        areaTrabalhada.Add(new GeoPolygon2D([
            Lateral(anterior, sentido, esquerda!.Value), Lateral(posicao, sentido, esquerda.Value),
            Lateral(posicao, sentido, direita), Lateral(anterior, sentido, direita)]));
        return [.. areaTrabalhada];
    }

    #endregion

    #region Iniciar e parar

    private async Task<Result<RespostaIniciarControlador, AvisosControlador>> Iniciar(IniciarControlador pedido, CancellationToken cancellationToken)
    {
        var tipo = pedido.IdentidadeTipoControlador;
        if (pedido.IdentidadeDispositivo is not null && pedido.IdentidadeDispositivo != Dispositivo)
            return Falha(AvisosControlador.Dispositivo_Desconhecido);
        if (tipo.IdentidadeTipoAplicacao != FabricaIdentidadeTipoAplicacao.Veiculo || !System.Enum.IsDefined((IdentidadeTipoControladorVeiculo)tipo.Valor))
            return Falha(AvisosControlador.Tipo_Controlador_Desconhecido);
        if (Identidade is not null)
            return Falha(AvisosControlador.Controlador_Ja_Iniciado);

        await LerReceptor(cancellationToken);
        var obtido = await RepositorioDispositivoControlandoVeiculo.ObterOuInicializar(bus, Dispositivo, Dispositivo,
            (IdentidadeTipoControladorVeiculo)tipo.Valor, [], cancellationToken);
        if (!obtido.TryGetValue(out var controlando, out _))
            return Falha(AvisosControlador.Dispositivo_Desconhecido);
        var aplicando = await RepositorioDispositivoAplicandoVeiculo.Obter(bus, Dispositivo, Dispositivo, cancellationToken);
        aplicando.TryGetValue(out var metas, out _);

        var sessao = new SessaoDeTrabalho(Guid.NewGuid(), equipe, identidadeTrabalho, controlando.Secoes, []);
        Controlador instantaneo;
        IReadOnlyList<EstadoSecao> estados;
        Trabalho trabalho;
        lock (trava)
        {
            if (identidade is not null)
                return Falha(AvisosControlador.Controlador_Ja_Iniciado);

            identidade = new IdentidadeControlador(Dispositivo, tipo);
            configuracao = new ConfiguracaoControlador(sessao, true, new Licenca(Dispositivo.Valor.ToString("N")),
                metas?.MetasSensor.ListarMetas() ?? [], metas?.MetasAlarme.ListarMetas() ?? [], metas?.MetasIndicador.ListarMetas() ?? [],
                controlando.Parametros.ListarParametros(), new IdentidadeMicrocontrolador(Dispositivo.Valor.ToString()));
            secoes = controlando.Secoes;
            secoesLigadas = secoes.Select(_ => true).ToArray();
            status = false;
            corteSecao = false;
            contadoAte = DateTime.UtcNow;
            CancelarGravacao();
            Bordadura(EstadoBordadura.Parada);
            instantaneo = Instantaneo();
            estados = EstadosSecoes();
            trabalho = TrabalhoAtual();
        }

        await Publicar(new ControladorIniciado(instantaneo.Identidade, sessao,
            new DispositivoTrabalhandoPorAplicacao(Dispositivo, tipo.IdentidadeTipoAplicacao)));
        return Result<RespostaIniciarControlador, AvisosControlador>.FromValue(
            new RespostaIniciarControlador(instantaneo, sessaoDoDispositivo, trabalho, estados));
    }

    private static Result<RespostaIniciarControlador, AvisosControlador> Falha(AvisosControlador aviso)
        => Result<RespostaIniciarControlador, AvisosControlador>.FromAvisos(aviso);

    private async Task<AvisosVeiculoGuia> Parar(PararControlador<AvisosVeiculoGuia> pedido, CancellationToken cancellationToken)
    {
        lock (trava)
        {
            if (!Equals(identidade, pedido.Identidade))
                return AvisosVeiculoGuia.Controlador_Nao_Inicializado;
            identidade = null;
            configuracao = null;
            CancelarGravacao();
            Bordadura(EstadoBordadura.Parada);
        }

        await Publicar(new ControladorFinalizado(pedido.Identidade));
        return AvisosVeiculoGuia.Todos_Ok;
    }

    #endregion

    #region Alteracoes

    /// <summary>
    /// Registers an alter request of the running controller: <paramref name="alterar"/> runs under the lock and,
    /// when it answers OK, the new snapshot is published (with the sections when <paramref name="comSecoes"/>).
    /// </summary>
    private void RegistrarAlteracao<TPedido>(Func<TPedido, AvisosVeiculoGuia> alterar, bool comSecoes = false)
        where TPedido : RequisicaoControlador<AvisosVeiculoGuia>
        => inscricoes.Add(bus.RegisterRequestHandler<TPedido, AvisosVeiculoGuia>(async (pedido, _) =>
        {
            Controlador instantaneo;
            IReadOnlyList<EstadoSecao>? estados;
            lock (trava)
            {
                if (!Equals(identidade, pedido.Identidade))
                    return AvisosVeiculoGuia.Controlador_Nao_Inicializado;
                ContarTempos();
                var aviso = alterar(pedido);
                if (aviso != AvisosVeiculoGuia.Todos_Ok)
                    return aviso;
                instantaneo = Instantaneo();
                estados = comSecoes ? EstadosSecoes() : null;
            }

            await Publicar(new ControladorAlterado(instantaneo, estados));
            return AvisosVeiculoGuia.Todos_Ok;
        }));

    private static AvisosVeiculoGuia Aplicar(Action acao)
    {
        acao();
        return AvisosVeiculoGuia.Todos_Ok;
    }

    private AvisosVeiculoGuia AlterarSecao(AlterarStatusSecaoControlador<AvisosVeiculoGuia> pedido)
    {
        if (pedido.Indice < 0 || pedido.Indice >= secoesLigadas.Length)
            return AvisosVeiculoGuia.Comando_Invalido_No_Estado;
        secoesLigadas[pedido.Indice] = pedido.Status;
        return AvisosVeiculoGuia.Todos_Ok;
    }

    /// <summary>Takes the parameters stored in the controlling-device record of the running mode.</summary>
    private AvisosVeiculoGuia LerParametros()
    {
        var registro = registros.ObterDispositivoControlando(Dispositivo, Dispositivo, TipoAtual());
        if (registro is null)
            return AvisosVeiculoGuia.Controlador_Nao_Inicializado;
        configuracao = ComParametros(registro.Parametros.ListarParametros());
        return AvisosVeiculoGuia.Todos_Ok;
    }

    private AvisosVeiculoGuia IniciarGravacao(TipoGravacao tipo)
    {
        CancelarGravacao();
        gravacao = tipo;
        trajetoGravado.Add(posicao);
        return AvisosVeiculoGuia.Todos_Ok;
    }

    private AvisosVeiculoGuia Gravando(Action acao)
    {
        if (gravacao == TipoGravacao.Nenhuma)
            return AvisosVeiculoGuia.Comando_Invalido_No_Estado;
        acao();
        return AvisosVeiculoGuia.Todos_Ok;
    }

    private void CancelarGravacao()
    {
        gravacao = TipoGravacao.Nenhuma;
        gravacaoPausada = false;
        trajetoGravado.Clear();
    }

    private async Task<System.Enum> AlterarComando(AlterarComandoControlador<ComandoVeiculoGuia> pedido, CancellationToken cancellationToken)
    {
        ComandoVeiculoGuia novo;
        lock (trava)
        {
            if (!Equals(identidade, pedido.Identidade))
                return AvisosVeiculoGuia.Controlador_Nao_Inicializado;
            comando = pedido.Comando.Clone();
            novo = comando.Clone();
        }

        await Publicar(new ComandoControladorAlterado(pedido.Identidade, novo));
        return AvisosVeiculoGuia.Todos_Ok;
    }

    /// <summary>A saved controlling-device record of the running mode: its parameters reach the running controller.</summary>
    private Task AoAlterarRegistro(DispositivoControlandoAlterado evento, CancellationToken cancellationToken)
    {
        var registro = evento.DispositivoControlando;
        Controlador instantaneo;
        lock (trava)
        {
            if (identidade is null || registro.Dispositivo != Dispositivo || registro.IdentidadeTipoControlador != identidade.IdentidadeTipoControlador
                || configuracao!.ColecaoParametros.SequenceEqual(registro.ColecaoParametros))
                return Task.CompletedTask;
            configuracao = ComParametros(registro.ColecaoParametros);
            instantaneo = Instantaneo();
        }

        return Publicar(new ControladorAlterado(instantaneo));
    }

    #endregion

    #region Receptor serial

    /// <summary>The receiver starts open on the port of the stored application record, or closed without one.</summary>
    private async Task LerReceptor(CancellationToken cancellationToken)
    {
        if (receptorLido)
            return;
        var obtido = await RepositorioDispositivoAplicativoVeiculo.ObterOuInicializar(bus, Dispositivo, Dispositivo, cancellationToken);
        if (!obtido.TryGetValue(out var registro, out _))
            return;
        lock (trava)
        {
            if (receptorLido)
                return;
            receptorLido = true;
            receptorAberto = !string.IsNullOrEmpty(registro.Parametros.Porta);
        }
    }

    private async Task<AvisosComponenteSimulado> AlterarReceptor(AlterarSensorPosicaoPrecisoSerial pedido, CancellationToken cancellationToken)
    {
        if (pedido.Dispositivo != Dispositivo)
            return AvisosComponenteSimulado.Dispositivo_Nao_Encontrado;
        await LerReceptor(cancellationToken);
        lock (trava)
        {
            if (receptorAberto == pedido.Abrir)
                return pedido.Abrir ? AvisosComponenteSimulado.Componente_Ja_Aberto : AvisosComponenteSimulado.Componente_Nao_Aberto;
            if (pedido.Abrir && string.IsNullOrWhiteSpace(pedido.Porta))
                return AvisosComponenteSimulado.Porta_Nao_Encontrada;
            if (pedido.Abrir && !BaudratesUsuais.Contains(pedido.Baudrate))
                return AvisosComponenteSimulado.Baudrate_Invalido;

            receptorAberto = pedido.Abrir;
            return AvisosComponenteSimulado.Todos_Ok;
        }
    }

    #endregion

    #region Comandos guia

    /// <summary>Registers a guide command; it is handled only for the running controller.</summary>
    private void RegistrarComando<TComando>(Func<TComando, Task<AvisosVeiculoGuia>> tratar) where TComando : ComandoVeiculoGuiaBase
        => inscricoes.Add(bus.RegisterRequestHandler<TComando, AvisosVeiculoGuia>((comando, _) =>
            Equals(Identidade, comando.Controlador) ? tratar(comando) : Task.FromResult(AvisosVeiculoGuia.Controlador_Nao_Inicializado)));

    private Task<AvisosVeiculoGuia> MaquinaDeEstados(ComandoVeiculoGuiaComandoMaquinaDeEstados pedido) => pedido.Comando switch
    {
        ComandoMaquinaDeEstados.IniciarMenuBordadura => Responder(() => Bordadura(EstadoBordadura.Pronta)),
        ComandoMaquinaDeEstados.PausarBordadura => Responder(() => estadoBordadura switch
        {
            EstadoBordadura.Gravando => Bordadura(EstadoBordadura.Pausada, manterPontos: true),
            EstadoBordadura.Pausada => Bordadura(EstadoBordadura.Gravando, manterPontos: true),
            _ => AvisosVeiculoGuia.Comando_Invalido_No_Estado,
        }),
        ComandoMaquinaDeEstados.FecharBordadura => FecharBordadura(),
        ComandoMaquinaDeEstados.CancelarBordadura => Responder(() => Bordadura(EstadoBordadura.Parada)),
        _ => ComandoLinhas(pedido.Comando),
    };

    private Task<AvisosVeiculoGuia> Responder(Func<AvisosVeiculoGuia> alterar)
    {
        lock (trava)
            return Task.FromResult(alterar());
    }

    private AvisosVeiculoGuia Bordadura(EstadoBordadura estado, bool manterPontos = false)
    {
        estadoBordadura = estado;
        if (!manterPontos)
            pontosBordadura.Clear();
        return AvisosVeiculoGuia.Todos_Ok;
    }

    /// <summary>Starts recording from the vehicle's position, each point offset to the side by the offset given.</summary>
    private Task<AvisosVeiculoGuia> IniciarBordadura(ComandoVeiculoIniciarBordadura pedido) => Responder(() =>
    {
        if (estadoBordadura != EstadoBordadura.Pronta)
            return AvisosVeiculoGuia.Comando_Invalido_No_Estado;
        deslocamentoBordadura = pedido.Deslocamento.Value;
        Bordadura(EstadoBordadura.Gravando);
        pontosBordadura.Add(Lateral(posicao, rumo, deslocamentoBordadura));
        return AvisosVeiculoGuia.Todos_Ok;
    });

    private Task<AvisosVeiculoGuia> TrocarBordaduraBuffer(ComandoVeiculoTrocarBordaduraBuffer pedido) => Responder(() =>
    {
        if (estadoBordadura is not (EstadoBordadura.Gravando or EstadoBordadura.Pausada))
            return AvisosVeiculoGuia.Comando_Invalido_No_Estado;
        deslocamentoBordadura = pedido.Direita ? Math.Abs(deslocamentoBordadura) : -Math.Abs(deslocamentoBordadura);
        return AvisosVeiculoGuia.Todos_Ok;
    });

    /// <summary>With at least 3 recorded points the closed polygon becomes the boundary; either way the recording ends.</summary>
    private async Task<AvisosVeiculoGuia> FecharBordadura()
    {
        GeoPolygon2D? poligono = null;
        lock (trava)
        {
            if (pontosBordadura.Count >= 3)
                poligono = AdotarBordadura(pontosBordadura);
            Bordadura(EstadoBordadura.Parada);
        }

        if (poligono is null)
        {
            await Publicar(new EventoVeiculoBordaduraCriadaNaoCriada(false));
            return AvisosVeiculoGuia.Bordadura_Invalida;
        }

        await Publicar(new TrabalhoAlterado(TrabalhoAtual()));
        await Publicar(new EventoVeiculoBordaduraCriada(poligono));
        await Publicar(new EventoVeiculoBordaduraCriadaNaoCriada(true));
        return AvisosVeiculoGuia.Todos_Ok;
    }

    /// <summary>
    /// Not recording (the import): the polygon becomes the boundary. Recording: the polygon's points become the
    /// recording, paused or not.
    /// </summary>
    private async Task<AvisosVeiculoGuia> CriarBordadura(ComandoVeiculoCriarBordadura pedido)
    {
        if (pedido.Poligono.Points.Count < 3)
            return AvisosVeiculoGuia.Bordadura_Invalida;
        lock (trava)
        {
            if (pedido.Gravando || pedido.Pausada)
            {
                Bordadura(pedido.Pausada ? EstadoBordadura.Pausada : EstadoBordadura.Gravando);
                pontosBordadura.AddRange(pedido.Poligono.Points);
                return AvisosVeiculoGuia.Todos_Ok;
            }

            AdotarBordadura(pedido.Poligono.Points);
            Bordadura(EstadoBordadura.Parada);
        }

        await Publicar(new TrabalhoAlterado(TrabalhoAtual()));
        await Publicar(new EventoVeiculoBordaduraCriada(pedido.Poligono));
        return AvisosVeiculoGuia.Todos_Ok;
    }

    /// <summary>The job with its outline as it is now.</summary>
    private Trabalho TrabalhoAtual()
    {
        lock (trava)
            return new Trabalho(identidadeTrabalho, contorno);
    }

    /// <summary>The closed polygon of the points; it becomes the job's outline, announced with <see cref="TrabalhoAlterado"/>.</summary>
    private GeoPolygon2D AdotarBordadura(IReadOnlyList<Position2D> pontos)
    {
        Position2D[] fechado = pontos[0] == pontos[^1] ? [.. pontos] : [.. pontos, pontos[0]];
        contorno = new Contorno(new GeoPolyLine2D(fechado));
        return new GeoPolygon2D(fechado);
    }

    private async Task<AvisosVeiculoGuia> CriarBandeira(ComandoVeiculoCriarBandeira pedido)
    {
        lock (trava)
            bandeiras.Add(pedido.Posicao);
        await Publicar(new EventoVeiculoBandeiraCriada(pedido.Posicao));
        return AvisosVeiculoGuia.Todos_Ok;
    }

    /// <summary>The last flag placed; before any, the vehicle's position, where the guide's mark then places the first.</summary>
    private async Task<AvisosVeiculoGuia> MostrarUltimaBandeira(ComandoVeiculoMostrarUltimaBandeira pedido)
    {
        Position2D ultima;
        lock (trava)
            ultima = bandeiras.Count == 0 ? posicao : bandeiras[^1];

        await Publicar(new EventoVeiculoBandeiraCriada(ultima));
        return AvisosVeiculoGuia.Todos_Ok;
    }

    /// <summary>A headland turn one line spacing wide, from the vehicle's position and heading.</summary>
    private async Task<AvisosVeiculoGuia> Manobra(ComandoVeiculoManobra pedido)
    {
        var tamanho = EspacamentoEntreLinhas();
        Position2D origem;
        double sentido;
        lock (trava)
        {
            origem = posicao;
            sentido = rumo;
        }

        await Publicar(new EventoVeiculoManobraCriada(tamanho, pedido.Direita, origem, new ArcDegree(sentido)));
        return AvisosVeiculoGuia.Todos_Ok;
    }

    #endregion

    #region Apoio

    /// <summary>The snapshot of the running controller (under the lock).</summary>
    private Controlador Instantaneo() => new(identidade!,
        new StatusControlador(status, corteSecao, posicao, new KilometrePerHour(velocidade),
            new SensoresVeiculo { Heading = new ArcDegree(rumo) }.ListarSensores()),
        configuracao!, secoes);

    /// <summary>
    /// Before a change (under the lock): adds the time since the last count to the session's indicators, as working
    /// when moving with the application and a section on, travelling when moving otherwise, stopped when not moving.
    /// </summary>
    private void ContarTempos()
    {
        if (identidade is null)
            return;
        var agora = DateTime.UtcNow;
        var decorrido = new Second((float)(agora - contadoAte).TotalSeconds);
        contadoAte = agora;
        var indicadores = IndicadoresVeiculo.Criar(configuracao!.SessaoDeTrabalho.ColecaoValorIndicador);
        if (velocidade <= 0)
            indicadores.TempoParado = (indicadores.TempoParado ?? Second.Zero) + decorrido;
        else if (status && secoesLigadas.Contains(true))
            indicadores.TempoTrabalhando = (indicadores.TempoTrabalhando ?? Second.Zero) + decorrido;
        else
            indicadores.TempoTranslado = (indicadores.TempoTranslado ?? Second.Zero) + decorrido;
        configuracao.SessaoDeTrabalho.ColecaoValorIndicador = indicadores.ListarValores();
    }

    private IReadOnlyList<EstadoSecao> EstadosSecoes()
        => secoes.Select((s, i) => new EstadoSecao(s.Local, (float)s.Largura.Value, s.Local.ToString(), secoesLigadas[i])).ToArray();

    private ConfiguracaoControlador ComParametros(IReadOnlyList<ValorNomeado> parametros)
    {
        var atual = configuracao!;
        return new ConfiguracaoControlador(atual.SessaoDeTrabalho, atual.Configurado, atual.Licenca, atual.ColecaoMetaSensor,
            atual.ColecaoMetaAlarme, atual.ColecaoMetaIndicador, parametros, atual.IdentidadeMicrocontrolador);
    }

    private IdentidadeTipoControladorVeiculo TipoAtual()
        => (IdentidadeTipoControladorVeiculo)(Identidade?.IdentidadeTipoControlador.Valor ?? (int)IdentidadeTipoControladorVeiculo.Guia);

    /// <summary>The stored spacing between guide lines, else the implement width (sum of the sections), else 3 m.</summary>
    private Metre EspacamentoEntreLinhas()
    {
        var registro = registros.ObterDispositivoControlando(Dispositivo, Dispositivo, TipoAtual());
        if (registro?.Parametros.DistanciaEntreLinhas is { Value: > 0 } distancia)
            return distancia;
        var largura = registro?.Secoes.Sum(s => s.Largura.Value) ?? 0;
        return new Metre(largura > 0 ? largura : 3);
    }

    /// <summary>The point <paramref name="metros"/> to the right of <paramref name="ponto"/> (negative: left) across <paramref name="sentido"/>.</summary>
    private static Position2D Lateral(Position2D ponto, double sentido, double metros)
        => metros == 0 ? ponto : ponto.RhumbDestinationPoint(new Metre(metros), new ArcDegree(sentido + 90));

    private static void Acrescentar(List<Position2D> pontos, Position2D ponto)
    {
        if (pontos.Count == 0 || pontos[^1] != ponto)
            pontos.Add(ponto);
    }

    private Task Publicar<T>(T evento) => bus.Publish(evento);

    #endregion

    /// <summary>V2 registers the guide-line request handlers here (called in the constructor).</summary>
    partial void RegistrarLinhas(Bus bus, DisposableContainer registros);

    /// <summary>V2: recomputes the line nearest the vehicle after a change of position, heading or speed.</summary>
    private partial Task AoMoverLinhas();

    /// <summary>V2: the line steps of the state machine (every value but the four boundary ones).</summary>
    private partial Task<AvisosVeiculoGuia> ComandoLinhas(ComandoMaquinaDeEstados comando);

    public void Dispose() => inscricoes.Dispose();
}
