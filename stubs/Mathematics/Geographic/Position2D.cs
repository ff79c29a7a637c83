// Stand-in for the maker's maths library: a geographic position (WGS84 latitude and longitude in degrees) with rhumb-line navigation.
using System.Globalization;
using Solribex.Mathematics.Model.Dimensions.Length;
using Solribex.Mathematics.Model.Dimensions.PlaneAngle;

namespace Solribex.Mathematics.Model.Geographic;

/// <summary>
/// A latitude and longitude in degrees on WGS84. <c>default</c> equals <see cref="Zero"/>, which
/// callers read as "not set". Rhumb lines (constant bearing) are computed on the WGS84 ellipsoid, so
/// their metres agree with the UTM frames of <see cref="UtmZoneRelative"/> up to its scale factor.
/// </summary>
public readonly struct Position2D : IEquatable<Position2D>
{
    /// <summary>Below this change of isometric latitude a line counts as east-west.</summary>
    private const double LimiteLesteOeste = 1e-6;

    public static Position2D Zero => default;

    public Position2D(double latitude, double longitude)
    {
        Latitude = latitude;
        Longitude = longitude;
    }

    /// <summary>Degrees, positive north.</summary>
    public double Latitude { get; }

    /// <summary>Degrees, positive east.</summary>
    public double Longitude { get; }

    /// <summary>
    /// The point reached by travelling <paramref name="distance"/> along the rhumb line of constant
    /// <paramref name="bearing"/> (degrees clockwise from north).
    /// </summary>
    public Position2D RhumbDestinationPoint(Metre distance, ArcDegree bearing)
    {
        var theta = GrausParaRadianos(bearing.Value);
        var phi1 = GrausParaRadianos(Latitude);

        // The north component is walked along the meridian; past a pole the path comes back down.
        var quadrante = ElipsoideWgs84.RaioRetificante * Math.PI / 2;
        var arco2 = ElipsoideWgs84.ArcoMeridiano(phi1) + distance.Value * Math.Cos(theta);
        if (Math.Abs(arco2) > quadrante)
            arco2 = Math.Sign(arco2) * 2 * quadrante - arco2;
        var phi2 = ElipsoideWgs84.LatitudeDoArco(arco2);

        var q = RaioPorLatitudeIsometrica(phi1, phi2);
        var deltaLambda = distance.Value * Math.Sin(theta) / q;

        return new Position2D(RadianosParaGraus(phi2), NormalizarLongitude(Longitude + RadianosParaGraus(deltaLambda)));
    }

    /// <summary>Rhumb-line distance in metres to <paramref name="other"/>.</summary>
    public double RhumbDistanceTo(Position2D other)
    {
        var phi1 = GrausParaRadianos(Latitude);
        var phi2 = GrausParaRadianos(other.Latitude);
        var deltaArco = ElipsoideWgs84.ArcoMeridiano(phi2) - ElipsoideWgs84.ArcoMeridiano(phi1);
        var leste = RaioPorLatitudeIsometrica(phi1, phi2) * DiferencaLongitude(other);

        return Math.Sqrt(deltaArco * deltaArco + leste * leste);
    }

    /// <summary>Rhumb-line bearing to <paramref name="other"/>, degrees clockwise from north in [0, 360).</summary>
    public double RhumbBearingTo(Position2D other)
    {
        var deltaPsi = ElipsoideWgs84.LatitudeIsometrica(GrausParaRadianos(other.Latitude))
            - ElipsoideWgs84.LatitudeIsometrica(GrausParaRadianos(Latitude));

        var graus = RadianosParaGraus(Math.Atan2(DiferencaLongitude(other), deltaPsi));
        return (graus + 360) % 360;
    }

    public static bool operator ==(Position2D left, Position2D right) => left.Equals(right);

    public static bool operator !=(Position2D left, Position2D right) => !left.Equals(right);

    public bool Equals(Position2D other) => Latitude.Equals(other.Latitude) && Longitude.Equals(other.Longitude);

    public override bool Equals(object? obj) => obj is Position2D other && Equals(other);

    public override int GetHashCode() => HashCode.Combine(Latitude, Longitude);

    public override string ToString() =>
        string.Format(CultureInfo.InvariantCulture, "({0:0.#########}, {1:0.#########})", Latitude, Longitude);

    /// <summary>
    /// Metres east per radian of longitude along the rhumb line between two latitudes: the meridian
    /// arc over the isometric latitude, or the radius of the middle parallel for an east-west line.
    /// </summary>
    private static double RaioPorLatitudeIsometrica(double phi1, double phi2)
    {
        var deltaPsi = ElipsoideWgs84.LatitudeIsometrica(phi2) - ElipsoideWgs84.LatitudeIsometrica(phi1);
        return Math.Abs(deltaPsi) > LimiteLesteOeste
            ? (ElipsoideWgs84.ArcoMeridiano(phi2) - ElipsoideWgs84.ArcoMeridiano(phi1)) / deltaPsi
            : ElipsoideWgs84.RaioParalelo((phi1 + phi2) / 2);
    }

    /// <summary>Longitude difference in radians, the short way round the antimeridian.</summary>
    private double DiferencaLongitude(Position2D other) => GrausParaRadianos(NormalizarLongitude(other.Longitude - Longitude));

    private static double NormalizarLongitude(double graus) => ((graus + 540) % 360 + 360) % 360 - 180;

    private static double GrausParaRadianos(double graus) => graus * Math.PI / 180;

    private static double RadianosParaGraus(double radianos) => radianos * 180 / Math.PI;
}
