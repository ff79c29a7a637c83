// Stand-in for the maker's maths library: the WGS84 ellipsoid shared by the rhumb-line and UTM code.
namespace Solribex.Mathematics.Model.Geographic;

/// <summary>
/// WGS84 constants, isometric latitude and meridian arc length (series in the third flattening n,
/// to n^4, refined by one Newton step in the inverse).
/// </summary>
internal static class ElipsoideWgs84
{
    public const double SemiEixoMaior = 6378137.0;
    public const double Achatamento = 1 / 298.257223563;

    /// <summary>First eccentricity e.</summary>
    public static readonly double Excentricidade = Math.Sqrt(Achatamento * (2 - Achatamento));

    /// <summary>Third flattening n = f / (2 − f).</summary>
    public static readonly double N = Achatamento / (2 - Achatamento);

    /// <summary>Radius of the rectifying sphere: the meridian quadrant is RaioRetificante·π/2.</summary>
    public static readonly double RaioRetificante =
        SemiEixoMaior / (1 + N) * (1 + N * N / 4 + Math.Pow(N, 4) / 64 + Math.Pow(N, 6) / 256);

    /// <summary>Isometric latitude ψ of a geodetic latitude φ (radians).</summary>
    public static double LatitudeIsometrica(double phi) =>
        Math.Asinh(Math.Tan(phi)) - Excentricidade * Math.Atanh(Excentricidade * Math.Sin(phi));

    /// <summary>Distance in metres along the meridian from the equator to latitude φ (radians).</summary>
    public static double ArcoMeridiano(double phi)
    {
        var n = N;
        var n2 = n * n;
        var n3 = n2 * n;
        var n4 = n3 * n;
        var mu = phi
            - (3 * n / 2 - 9 * n3 / 16) * Math.Sin(2 * phi)
            + (15 * n2 / 16 - 15 * n4 / 32) * Math.Sin(4 * phi)
            - 35 * n3 / 48 * Math.Sin(6 * phi)
            + 315 * n4 / 512 * Math.Sin(8 * phi);
        return RaioRetificante * mu;
    }

    /// <summary>The latitude (radians) whose meridian arc from the equator is <paramref name="arco"/> metres.</summary>
    public static double LatitudeDoArco(double arco)
    {
        var n = N;
        var n2 = n * n;
        var n3 = n2 * n;
        var n4 = n3 * n;
        var mu = arco / RaioRetificante;
        var phi = mu
            + (3 * n / 2 - 27 * n3 / 32) * Math.Sin(2 * mu)
            + (21 * n2 / 16 - 55 * n4 / 32) * Math.Sin(4 * mu)
            + 151 * n3 / 96 * Math.Sin(6 * mu)
            + 1097 * n4 / 512 * Math.Sin(8 * mu);

        // One Newton step on m(φ) = arco, with dm/dφ the meridian radius of curvature.
        var e2 = Excentricidade * Excentricidade;
        var w = 1 - e2 * Math.Sin(phi) * Math.Sin(phi);
        var raioMeridiano = SemiEixoMaior * (1 - e2) / (w * Math.Sqrt(w));
        return phi - (ArcoMeridiano(phi) - arco) / raioMeridiano;
    }

    /// <summary>Radius in metres of the parallel at latitude φ (radians).</summary>
    public static double RaioParalelo(double phi)
    {
        var e2 = Excentricidade * Excentricidade;
        return SemiEixoMaior * Math.Cos(phi) / Math.Sqrt(1 - e2 * Math.Sin(phi) * Math.Sin(phi));
    }
}
