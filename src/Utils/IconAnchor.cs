/*
 * Lists nine anchor points; TopCenter, not Center, is zero and so the default.
 */
namespace Solribex.Maquina.Controladores.ModeloAplicacao.Veiculo.Utils
{
    public enum IconAnchor
    {
        TopCenter,
        RightCenter,
        BottomCenter,
        LeftCenter,
        TopRight,
        BottomRight,
        BottomLeft,
        TopLeft,
        Center
    }
}
