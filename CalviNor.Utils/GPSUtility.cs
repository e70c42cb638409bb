// Distances in metres between geographic (longitude X, latitude Y in degrees) positions.
using System;

namespace CalviNor.Utils
{
    public static class GPSUtility
    {
        /// <summary>Mean earth radius, in metres.</summary>
        public const double EarthRadius = 6371000.0;

        /// <summary>Great-circle (haversine) distance.</summary>
        public static double CalculateDistanceBetweenGPSCoordinates(Coordinate from, Coordinate to)
        {
            double lat1 = from.Y * Math.PI / 180.0;
            double lat2 = to.Y * Math.PI / 180.0;
            double dLat = lat2 - lat1;
            double dLon = (to.X - from.X) * Math.PI / 180.0;
            double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) +
                       Math.Cos(lat1) * Math.Cos(lat2) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            return EarthRadius * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
        }

        public static double CalculateDistanceBetweenGPSCoordinates(IPoint from, IPoint to)
        {
            return CalculateDistanceBetweenGPSCoordinates(from.Coordinate, to.Coordinate);
        }

        /// <summary>Great-circle distance for geographic coordinates, else plane distance.</summary>
        public static double CalculateDistanceBetweenCoordinates(IPoint from, IPoint to, bool geographic)
        {
            return geographic ? CalculateDistanceBetweenGPSCoordinates(from, to) : from.Coordinate.Distance(to.Coordinate);
        }

        /// <summary>Sum of the great-circle lengths of the line's segments.</summary>
        public static double CalculateDistanceAlongGPSLine(ILineString line)
        {
            double length = 0;
            var coordinates = line.Coordinates;
            for (int i = 1; i < coordinates.Length; i++)
                length += CalculateDistanceBetweenGPSCoordinates(coordinates[i - 1], coordinates[i]);
            return length;
        }
    }
}
