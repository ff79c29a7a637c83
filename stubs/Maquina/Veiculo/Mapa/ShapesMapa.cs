// Stand-in for the program's map data: the shapes and layers the guide controller draws.
using System.Collections.ObjectModel;
using Solribex.Mathematics.Model.Dimensions.Length;
using Solribex.Mathematics.Model.Dimensions.PlaneAngle;
using Solribex.Mathematics.Model.Drawing;
using Solribex.Mathematics.Model.Geographic;

namespace Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloVeiculo.Dados;

/// <summary>
/// One drawn line. The index in the layer and the legend values are taken but not kept: nothing reads them.
/// </summary>
public class ShapeLinha
{
    public ShapeLinha(GeoPolyLine2D linha, int indice, float valor1, float valor2, float valor3, float valor4)
    {
        Linha = linha;
    }

    public GeoPolyLine2D Linha { get; }
}

/// <summary>
/// One drawn polygon. The index in the layer and the legend values are taken but not kept: nothing reads them.
/// </summary>
public class ShapePoligono
{
    public ShapePoligono(GeoPolygon2D poligono, int indice, float valor1, float valor2, float valor3, float valor4)
    {
        Poligono = poligono;
    }

    public GeoPolygon2D Poligono { get; }
}

/// <summary>A named point layer.</summary>
public class InformacaoShapePonto
{
    public string? Nome { get; set; }

    public LegendWithPaint? Legenda { get; set; }
}

/// <summary>A named line layer. Built without lines it draws nothing.</summary>
public class InformacaoShapeLinha
{
    public InformacaoShapeLinha()
    {
        Linhas = [];
    }

    public InformacaoShapeLinha(IEnumerable<ShapeLinha> linhas, string? nome = null, LegendWithPaint? legenda = null)
    {
        Linhas = [.. linhas];
        Nome = nome;
        Legenda = legenda;
    }

    public IReadOnlyList<ShapeLinha> Linhas { get; }

    public string? Nome { get; set; }

    public LegendWithPaint? Legenda { get; set; }

    public override string ToString() => $"{Nome}[{Linhas.Count}]" + (Linhas.Count > 0 && Linhas[0].Linha.Length > 0 ? $" {Linhas[0].Linha.Points[0]}" : "");
}

/// <summary>A named polygon layer, visible by default; its polygons are refilled in place.</summary>
public class InformacaoShapePoligono
{
    public string? Nome { get; set; }

    public LegendWithPaint? Legenda { get; set; }

    public bool Visivel { get; set; } = true;

    public ObservableCollection<ShapePoligono> Poligonos { get; } = [];

    public override string ToString() => $"{Nome}[{Poligonos.Count}]" + (Visivel ? "" : " oculta") + (Poligonos.Count > 0 ? $" {Poligonos[0].Poligono.Points.Count} pontos" : "");
}

/// <summary>A saved AB line. Its name carries the line type (see TipoDeLinha).</summary>
public class ShapeCurva(string nome, GeoPolyLine2D curva)
{
    public string Nome { get; } = nome;

    public GeoPolyLine2D Curva { get; } = curva;
}

/// <summary>The saved AB lines; none by default.</summary>
public class InformacaoCurvaAB
{
    public InformacaoCurvaAB()
    {
        Curvas = [];
    }

    public InformacaoCurvaAB(IEnumerable<ShapeCurva> curvas)
    {
        Curvas = [.. curvas];
    }

    public IEnumerable<ShapeCurva> Curvas { get; }
}

/// <summary>Headland-turn drawing data, equal when every value is equal.</summary>
public class ManobraInfo(Metre size, bool direita, Position2D position, ArcDegree angle, Paint paint) : IEquatable<ManobraInfo>
{
    public Metre Size { get; } = size;

    public bool Direita { get; } = direita;

    public Position2D Position { get; } = position;

    public ArcDegree Angle { get; } = angle;

    public Paint Paint { get; } = paint;

    public bool Equals(ManobraInfo? other) =>
        other is not null
        && Size.Equals(other.Size)
        && Direita == other.Direita
        && Position.Equals(other.Position)
        && Angle.Equals(other.Angle)
        && Equals(Paint, other.Paint);

    public override bool Equals(object? obj) => Equals(obj as ManobraInfo);

    public override int GetHashCode() => HashCode.Combine(Size, Direita, Position, Angle, Paint);

    public override string ToString() => $"{(Direita ? "direita" : "esquerda")} {Size} em {Position} rumo {Angle}";
}
