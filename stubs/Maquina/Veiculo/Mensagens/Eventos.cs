// Stand-in for the program's vehicle-controller messages: the events the vehicle controller publishes for every guide mode.
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloVeiculo.Dados;
using Solribex.Mathematics.Model.Dimensions.Length;
using Solribex.Mathematics.Model.Dimensions.PlaneAngle;
using Solribex.Mathematics.Model.Geographic;

namespace Solribex.Maquina.Controladores.Mensagens.Veiculo.Eventos;

/// <summary>An AB line was set or cleared.</summary>
public class EventoVeiculoLinhaAbCriada;

/// <summary>
/// The guide lines changed. <see cref="SelectedLineIndex"/> is the line nearest the vehicle and
/// <see cref="ZeroLineIndex"/> the AB line itself, both indexes into <see cref="LinhasGuia"/>.
/// </summary>
public class EventoVeiculoLinhasGuiaCriadas(IEnumerable<GeoPolyLine2D> linhasGuia, bool planejamentoCompleto, int selectedLineIndex, int zeroLineIndex)
{
    public IEnumerable<GeoPolyLine2D> LinhasGuia { get; } = linhasGuia;

    public bool PlanejamentoCompleto { get; } = planejamentoCompleto;

    public int SelectedLineIndex { get; } = selectedLineIndex;

    public int ZeroLineIndex { get; } = zeroLineIndex;
}

/// <summary>A boundary was closed or imported.</summary>
public class EventoVeiculoBordaduraCriada(GeoPolygon2D bordadura)
{
    public GeoPolygon2D Bordadura { get; } = bordadura;
}

/// <summary>
/// The line nearest the vehicle changed. <see cref="LinhasParalelasCount"/> is the count of the
/// guide lines the indexes refer to.
/// </summary>
public class EventoVeiculoLinhaSelecionadaMudada(int selectedLineIndex, int zeroLineIndex, int linhasParalelasCount, bool linhasPatternImportadas)
{
    public int SelectedLineIndex { get; } = selectedLineIndex;

    public int ZeroLineIndex { get; } = zeroLineIndex;

    public int LinhasParalelasCount { get; } = linhasParalelasCount;

    public bool LinhasPatternImportadas { get; } = linhasPatternImportadas;
}

/// <summary>The saved AB lines changed.</summary>
public class EventoVeiculoLinhasAbSalvas(InformacaoCurvaAB curvasSalvas)
{
    public InformacaoCurvaAB CurvasSalvas { get; } = curvasSalvas;
}

/// <summary>A headland turn was planned.</summary>
public class EventoVeiculoManobraCriada(Metre size, bool direita, Position2D position, ArcDegree angle)
{
    public Metre Size { get; } = size;

    public bool Direita { get; } = direita;

    public Position2D Position { get; } = position;

    public ArcDegree Angle { get; } = angle;
}
