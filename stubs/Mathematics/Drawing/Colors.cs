// Stand-in for the maker's maths library: named drawing colours.
namespace Solribex.Mathematics.Model.Drawing;

/// <summary>
/// Named opaque colours, plus Transparent: white with zero alpha.
/// </summary>
public static class Colors
{
    public static Color Red { get; } = new Color(255, 0, 0);

    public static Color Black { get; } = new Color(0, 0, 0);

    public static Color Orange { get; } = new Color(255, 165, 0);

    public static Color Purple { get; } = new Color(128, 0, 128);

    public static Color Transparent { get; } = new Color(0, 255, 255, 255);

    public static Color Blue { get; } = new Color(0, 0, 255);

    public static Color Yellow { get; } = new Color(255, 255, 0);
}
