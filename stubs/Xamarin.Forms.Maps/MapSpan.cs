// Stands in for Xamarin.Forms.Maps.MapSpan: a region around a centre, in degrees of latitude and longitude.
using System;

namespace Xamarin.Forms.Maps
{
    public sealed class MapSpan
    {
        // Mean circumference of the earth; one degree of latitude is 1/360 of it.
        const double EarthCircumferenceMeters = 40030173.59;
        const double MetersPerDegree = EarthCircumferenceMeters / 360.0;
        // About one metre of latitude: a span never collapses to nothing.
        const double MinimumRangeDegrees = 1.0 / MetersPerDegree;

        public MapSpan(Position center, double latitudeDegrees, double longitudeDegrees)
        {
            Center = center;
            LatitudeDegrees = Math.Min(Math.Max(latitudeDegrees, MinimumRangeDegrees), 90.0);
            LongitudeDegrees = Math.Min(Math.Max(longitudeDegrees, MinimumRangeDegrees), 180.0);
        }

        public Position Center { get; }

        /// <summary>Height of the region, from its bottom to its top edge.</summary>
        public double LatitudeDegrees { get; }

        /// <summary>Width of the region, from its left to its right edge.</summary>
        public double LongitudeDegrees { get; }

        /// <summary>Half the shorter side of the region, measured at the centre's latitude.</summary>
        public Distance Radius
        {
            get
            {
                var latitudeMeters = LatitudeDegrees * MetersPerDegree;
                var longitudeMeters = LongitudeDegrees * MetersPerDegree * Math.Cos(ToRadians(Center.Latitude));
                return Distance.FromMeters(Math.Min(latitudeMeters, longitudeMeters) / 2);
            }
        }

        /// <summary>
        /// The region that reaches the given distance from the centre in every direction: a
        /// degree of longitude shrinks with the cosine of the latitude, so it takes more of them.
        /// </summary>
        public static MapSpan FromCenterAndRadius(Position center, Distance radius)
        {
            var latitudeDegrees = 2 * radius.Meters / MetersPerDegree;
            var longitudeDegrees = latitudeDegrees / Math.Cos(ToRadians(center.Latitude));
            return new MapSpan(center, latitudeDegrees, longitudeDegrees);
        }

        static double ToRadians(double degrees) => degrees * Math.PI / 180.0;

        public override string ToString() =>
            $"centre {Center}, {LatitudeDegrees:0.####}° × {LongitudeDegrees:0.####}°";
    }
}
