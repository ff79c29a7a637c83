// Stand-in for the program's vehicle-controller messages: the events only the guide mode publishes.
using Solribex.Mathematics.Model.Dimensions.Speed;
using Solribex.Mathematics.Model.Geographic;

namespace Solribex.Maquina.Controladores.Mensagens.Veiculo.Eventos.VeiculoGuia;

/// <summary>Point A was marked at the vehicle's position.</summary>
public class EventoVeiculoMarcarA(Position2D pontoA)
{
    public Position2D PontoA { get; } = pontoA;
}

/// <summary>Point B was marked at the vehicle's position.</summary>
public class EventoVeiculoMarcarB(Position2D pontoB)
{
    public Position2D PontoB { get; } = pontoB;
}

/// <summary>A flag was created or shown again.</summary>
public class EventoVeiculoBandeiraCriada(Position2D posicaoBandeira)
{
    public Position2D PosicaoBandeira { get; } = posicaoBandeira;
}

/// <summary>The worked area near the vehicle changed.</summary>
public class EventoVeiculoPoligonosKdTree(IEnumerable<GeoPolygon2D> poligonosTrajetoria)
{
    public IEnumerable<GeoPolygon2D> PoligonosTrajetoria { get; } = poligonosTrajetoria;
}

public class EventoVeiculoVelocidadeMudada(KilometrePerHour velocidade)
{
    public KilometrePerHour Velocidade { get; } = velocidade;
}

/// <summary>Closing a boundary succeeded (true) or failed (false).</summary>
public class EventoVeiculoBordaduraCriadaNaoCriada(bool bordaduraCriada)
{
    public bool BordaduraCriada { get; } = bordaduraCriada;
}
