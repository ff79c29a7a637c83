// Stand-in for the maker's maths library: a UTM frame (WGS84) taken relative to a reference point.
using Solribex.Mathematics.Model.Dimensions.Length;

namespace Solribex.Mathematics.Model.Geographic;

/// <summary>
/// Universal Transverse Mercator on the WGS84 ellipsoid, in the zone and hemisphere of the
/// reference point, with coordinates shifted so that the reference point is (0, 0).
/// The projection uses Krüger's series to sixth order in n (Karney 2011), accurate to well under a
/// millimetre within a zone; the inverse solves the conformal latitude by Newton's method.
/// </summary>
public class UtmZoneRelative
{
    private const double FatorEscala = 0.9996;
    private const double FalsoLeste = 500000.0;
    private const double FalsoNorteSul = 10000000.0;

    private static readonly double Excentricidade = ElipsoideWgs84.Excentricidade;
    private static readonly double RaioRetificante = ElipsoideWgs84.RaioRetificante;
    private static readonly double[] Alfa;
    private static readonly double[] Beta;

    private readonly double meridianoCentral;
    private readonly double falsoNorte;
    private readonly double lesteReferencia;
    private readonly double norteReferencia;

    static UtmZoneRelative()
    {
        var n = ElipsoideWgs84.N;
        var n2 = n * n;
        var n3 = n2 * n;
        var n4 = n3 * n;
        var n5 = n4 * n;
        var n6 = n5 * n;

        Alfa =
        [
            0,
            n / 2 - 2.0 / 3 * n2 + 5.0 / 16 * n3 + 41.0 / 180 * n4 - 127.0 / 288 * n5 + 7891.0 / 37800 * n6,
            13.0 / 48 * n2 - 3.0 / 5 * n3 + 557.0 / 1440 * n4 + 281.0 / 630 * n5 - 1983433.0 / 1935360 * n6,
            61.0 / 240 * n3 - 103.0 / 140 * n4 + 15061.0 / 26880 * n5 + 167603.0 / 181440 * n6,
            49561.0 / 161280 * n4 - 179.0 / 168 * n5 + 6601661.0 / 7257600 * n6,
            34729.0 / 80640 * n5 - 3418889.0 / 1995840 * n6,
            212378941.0 / 319334400 * n6,
        ];

        Beta =
        [
            0,
            n / 2 - 2.0 / 3 * n2 + 37.0 / 96 * n3 - 1.0 / 360 * n4 - 81.0 / 512 * n5 + 96199.0 / 604800 * n6,
            1.0 / 48 * n2 + 1.0 / 15 * n3 - 437.0 / 1440 * n4 + 46.0 / 105 * n5 - 1118711.0 / 3870720 * n6,
            17.0 / 480 * n3 - 37.0 / 840 * n4 - 209.0 / 4480 * n5 + 5569.0 / 90720 * n6,
            4397.0 / 161280 * n4 - 11.0 / 504 * n5 - 830251.0 / 7257600 * n6,
            4583.0 / 161280 * n5 - 108847.0 / 3991680 * n6,
            20648693.0 / 638668800 * n6,
        ];
    }

    public UtmZoneRelative(ref Position2D reference)
    {
        // Zones are 6° wide from 180° W; the longitude is wrapped into [-180, 180) first.
        var longitude = ((reference.Longitude + 540) % 360 + 360) % 360 - 180;
        var zona = Math.Clamp((int)Math.Floor((longitude + 180) / 6) + 1, 1, 60);

        meridianoCentral = (zona - 1) * 6 - 180 + 3;
        falsoNorte = reference.Latitude < 0 ? FalsoNorteSul : 0;

        Projetar(reference, out lesteReferencia, out norteReferencia);
    }

    public static explicit operator UtmZoneRelative(Position2D reference) => new UtmZoneRelative(ref reference);

    /// <summary>Metres east (X) and north (Y) of the reference point.</summary>
    public PositionUtm2D ConvertGeoToUtm(Position2D position) => ConvertGeoToUtm(ref position);

    /// <summary>Metres east (X) and north (Y) of the reference point.</summary>
    public PositionUtm2D ConvertGeoToUtm(ref Position2D position)
    {
        Projetar(position, out var leste, out var norte);
        return new PositionUtm2D(new Metre(leste - lesteReferencia), new Metre(norte - norteReferencia));
    }

    /// <summary>The geographic position of a point given in metres from the reference point.</summary>
    public Position2D ConvertUtmToGeo(PositionUtm2D position)
    {
        var e = Excentricidade;
        var x = position.X.Value + lesteReferencia - FalsoLeste;
        var y = position.Y.Value + norteReferencia - falsoNorte;

        var xi = y / (FatorEscala * RaioRetificante);
        var eta = x / (FatorEscala * RaioRetificante);

        var xiLinha = xi;
        var etaLinha = eta;
        for (var j = 1; j <= 6; j++)
        {
            xiLinha -= Beta[j] * Math.Sin(2 * j * xi) * Math.Cosh(2 * j * eta);
            etaLinha -= Beta[j] * Math.Cos(2 * j * xi) * Math.Sinh(2 * j * eta);
        }

        var sinhEtaLinha = Math.Sinh(etaLinha);
        var sinXiLinha = Math.Sin(xiLinha);
        var cosXiLinha = Math.Cos(xiLinha);

        // τ' = tan of the conformal latitude; Newton's method finds τ = tan φ.
        var tauLinha = sinXiLinha / Math.Sqrt(sinhEtaLinha * sinhEtaLinha + cosXiLinha * cosXiLinha);
        var tau = tauLinha;
        for (var i = 0; i < 20; i++)
        {
            var sigma = Math.Sinh(e * Math.Atanh(e * tau / Math.Sqrt(1 + tau * tau)));
            var tauI = tau * Math.Sqrt(1 + sigma * sigma) - sigma * Math.Sqrt(1 + tau * tau);
            var delta = (tauLinha - tauI) / Math.Sqrt(1 + tauI * tauI)
                * (1 + (1 - e * e) * tau * tau) / ((1 - e * e) * Math.Sqrt(1 + tau * tau));
            tau += delta;
            if (Math.Abs(delta) < 1e-14)
                break;
        }

        var latitude = Math.Atan(tau) * 180 / Math.PI;
        var longitude = meridianoCentral + Math.Atan2(sinhEtaLinha, cosXiLinha) * 180 / Math.PI;

        return new Position2D(latitude, longitude);
    }

    /// <summary>Absolute UTM easting and northing of a position, in this frame's zone and hemisphere.</summary>
    private void Projetar(Position2D position, out double leste, out double norte)
    {
        var e = Excentricidade;
        var phi = position.Latitude * Math.PI / 180;
        var deltaLongitude = position.Longitude - meridianoCentral;
        deltaLongitude = ((deltaLongitude + 540) % 360 + 360) % 360 - 180;
        var lambda = deltaLongitude * Math.PI / 180;

        var cosLambda = Math.Cos(lambda);
        var tau = Math.Tan(phi);
        var sigma = Math.Sinh(e * Math.Atanh(e * tau / Math.Sqrt(1 + tau * tau)));
        var tauLinha = tau * Math.Sqrt(1 + sigma * sigma) - sigma * Math.Sqrt(1 + tau * tau);

        var xiLinha = Math.Atan2(tauLinha, cosLambda);
        var etaLinha = Math.Asinh(Math.Sin(lambda) / Math.Sqrt(tauLinha * tauLinha + cosLambda * cosLambda));

        var xi = xiLinha;
        var eta = etaLinha;
        for (var j = 1; j <= 6; j++)
        {
            xi += Alfa[j] * Math.Sin(2 * j * xiLinha) * Math.Cosh(2 * j * etaLinha);
            eta += Alfa[j] * Math.Cos(2 * j * xiLinha) * Math.Sinh(2 * j * etaLinha);
        }

        leste = FalsoLeste + FatorEscala * RaioRetificante * eta;
        norte = falsoNorte + FatorEscala * RaioRetificante * xi;
    }
}
