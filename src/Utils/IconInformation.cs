/*
 * Groups an SVG string, geographic position, width, anchor and colour for an icon. The constructor
 * stores them in private read-only fields with no public accessor.
 */
namespace Solribex.Maquina.Controladores.ModeloAplicacao.Veiculo.Utils;

using Solribex.Mathematics.Model.Drawing;
using Solribex.Mathematics.Model.Geographic;

public class IconInformation
{
    private readonly string svg;

    private readonly Position2D position;

    private readonly float width;

    private readonly IconAnchor anchor;

    private readonly Color color;

    public IconInformation(string svg, Position2D position, float width, IconAnchor anchor, Color color)
    {
        this.svg = svg;
        this.position = position;
        this.width = width;
        this.anchor = anchor;
        this.color = color;
    }
}
