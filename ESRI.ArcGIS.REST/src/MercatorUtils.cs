/*
 * Converts between spherical Mercator metres and degrees on a sphere of radius 6378137, and uses
 * those conversions to turn an envelope's bounds into longitude and latitude.
 */
using System;
using ESRI.ArcGIS.ADF.ArcGISServer;

namespace ESRI.ArcGIS.REST
{
    internal static class MercatorUtils
    {
        public static EnvelopeN Project(EnvelopeN ext)
        {
            // A geographic envelope is returned as the same object; any other spatial reference is
            // assumed to be in Mercator metres.
            if (ext.SpatialReference is GeographicCoordinateSystem)
            {
                return ext;
            }
            EnvelopeN projected = RestUtils.Copy<EnvelopeN>(ext);
            projected.XMax = XToLongitude(projected.XMax);
            projected.XMin = XToLongitude(projected.XMin);
            projected.YMax = YToLatitude(projected.YMax);
            projected.YMin = YToLatitude(projected.YMin);
            return projected;
        }

        public static double XToLongitude(double x)
        {
            double rad = x / radius;
            double degrees = RadiansToDegrees(rad);
            // Wraps the result into [-180, 180). For example, 190 degrees gives turns = floor(370
            // / 360) = 1 and returns -170.
            double turns = Math.Floor((degrees + 180.0) / 360.0);
            return degrees - turns * 360.0;
        }

        public static double LongitudeToX(double longitude)
        {
            return DegreesToRadians(longitude) * radius;
        }

        public static double YToLatitude(double y)
        {
            int earthRadius = 6378137;
            // Inverse of LatitudeToY. For example, y = 0 gives pi/2 - 2*atan(1) = 0 degrees.
            double rad = Math.PI / 2 - 2.0 * Math.Atan(Math.Exp(-1.0 * y / earthRadius));
            return RadiansToDegrees(rad);
        }

        public static double LatitudeToY(double latitude)
        {
            double rad = DegreesToRadians(latitude);
            // At 90 or -90 degrees one side of the ratio reaches zero, giving an infinite y.
            return radius / 2.0 * Math.Log((1.0 + Math.Sin(rad)) / (1.0 - Math.Sin(rad)));
        }

        public static double RadiansToDegrees(double rad)
        {
            return rad * degreesPerRadians;
        }

        public static double DegreesToRadians(double degree)
        {
            return degree * radiansPerDegrees;
        }

        private static double degreesPerRadians = 57.29577951308232;
        private static double radiansPerDegrees = 0.017453292519943;
        private static int radius = 6378137;
    }
}
