/*
 * Geometry helpers for paths. They turn a vector into a degree angle, convert between degrees and
 * radians, and project geographic positions to metre points around a UTM reference and back. They
 * also test whether a path needs simplifying by measuring every interior point against the line
 * joining its first and last points.
 */
namespace Solribex.Maquina.Controladores.ModeloAplicacao.Veiculo.Utils;

using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Solribex.Mathematics.Model.Geographic;
using Solribex.Mathematics.Model.Geometry;
using Solribex.Mathematics.Model.Geometry.SinglePrecision;
using Solribex.Validation;

public static class MathUtils
{
    /// <summary>
    /// Atan2(y, x) measures counter-clockwise from the positive x axis. For example, (0, 1) gives
    /// 90, and (1, -1) gives -45, which is shifted to 315.
    /// </summary>
    public static double GetVectorAngle(double x, double y)
    {
        var rad = Math.Atan2(y, x);

        // Convert to degrees
        var deg = rad * (180 / Math.PI);

        // Adjust the angle to be within the range of 0 to 360 degrees
        if (deg < 0)
        {
            deg += 360;
        }

        return deg;
    }

    /// <summary>
    /// Perpendicular distance from the point to the infinite line through lineStart and lineEnd,
    /// not to the segment. When the two ends coincide, as on a closed path, it is the distance to
    /// that point.
    /// </summary>
    private static float DistancePointToLine(Point2D point, Point2D lineStart, Point2D lineEnd)
    {
        var x1 = lineStart.X;
        var y1 = lineStart.Y;

        var x2 = lineEnd.X;
        var y2 = lineEnd.Y;

        var x0 = point.X;
        var y0 = point.Y;

        if (x1 == x2 && y1 == y2)
        {
            return (float)Math.Sqrt(Math.Pow(x0 - x1, 2) + Math.Pow(y0 - y1, 2));
        }

        // Cross-product form divided by the line's length. For example, point (0, 1) against the
        // line through (0, 0) and (2, 0) gives |0 - 2 + 0 - 0| / 2 = 1.
        return (float)Math.Abs(((y2 - y1) * x0) - ((x2 - x1) * y0) + (x2 * y1) - (y2 * x1)) / (float)Math.Sqrt(Math.Pow(y2 - y1, 2) + Math.Pow(x2 - x1, 2));
    }

    /// <summary>
    /// Returns true for 1000 or more points without measuring. Otherwise it is true as soon as any
    /// interior point lies farther than tolerance from the end-to-end line. Fewer than three points
    /// leave no interior point and give false.
    /// </summary>
    public static bool MustBeSimplified(IReadOnlyList<Point2D> points, float tolerance)
    {
        Requires.NotNull(points, nameof(points));

        if (points.Count >= 1000)
        {
            return true;
        }

        var endIndex = points.Count - 1;

        for (var i = 1; i < endIndex; i++)
        {
            var distanceToLine = DistancePointToLine(points[i], points[0], points[endIndex]);

            if (distanceToLine > tolerance)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// The 1000-count test runs before any projection. After it, every position is projected around
    /// a UTM reference built from the first position, so tolerance is compared with projected
    /// distances.
    /// </summary>
    public static bool MustBeSimplified(IReadOnlyList<Position2D> positions, float tolerance)
    {
        Requires.NotNull(positions, nameof(positions));

        if (positions.Count >= 1000)
        {
            return true;
        }

        var referencePoint = (UtmZoneRelative)positions[0];

        var points = Position2DToPoint2D(positions.ToImmutableArray(), referencePoint).ToList();

        var endIndex = points.Count - 1;

        for (var i = 1; i < endIndex; i++)
        {
            var distanceToLine = DistancePointToLine(points[i], points[0], points[endIndex]);

            if (distanceToLine > tolerance)
            {
                return true;
            }
        }

        return false;
    }

    public static float RadToDeg(float rad) => rad * (180f / MathF.PI);

    public static float DegToRad(float deg) => deg * (MathF.PI / 180f);

    /// <summary>
    /// Each position is projected to UTM around the reference, turned into a metre point and then
    /// narrowed to a single-precision Point2D.
    /// </summary>
    public static ImmutableArray<Point2D> Position2DToPoint2D(ImmutableArray<Position2D> positions, UtmZoneRelative referencePoint)
        => positions.Select(x =>
        {
            // Project from geographic coords to UTM coords
            var utmPoint = referencePoint.ConvertGeoToUtm(x);

            var translatedUtmPoint = utmPoint.ToMetrePoint();

            var translatedSinglePrecisionPoint = Point2DConversion.ToSinglePrecision(translatedUtmPoint);

            return translatedSinglePrecisionPoint;
        }).ToImmutableArray();

    public static ImmutableArray<Position2D> Point2DToPosition2D(ImmutableArray<Point2D> points, UtmZoneRelative referencePoint)
        => points.Select(x =>
        {
            // Inverse of Position2DToPoint2D: X and Y are read as metres relative to the same
            // reference and converted back to geographic positions.
            var utmPoint = new PositionUtm2D(new Mathematics.Model.Dimensions.Length.Metre(x.X), new Mathematics.Model.Dimensions.Length.Metre(x.Y));

            var geoPosition = referencePoint.ConvertUtmToGeo(utmPoint);

            return geoPosition;
        }).ToImmutableArray();
}
