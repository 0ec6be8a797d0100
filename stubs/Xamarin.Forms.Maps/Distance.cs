// Stands in for Xamarin.Forms.Maps.Distance: a length on the earth's surface.
using System;

namespace Xamarin.Forms.Maps
{
    /// <summary>
    /// Lacks Miles, FromMiles and BetweenPositions, which the Xamarin.Forms.Maps struct has.
    /// </summary>
    public struct Distance : IEquatable<Distance>
    {
        const double MetersPerKilometer = 1000.0;

        public Distance(double meters)
        {
            Meters = meters;
        }

        public double Meters { get; }

        public double Kilometers => Meters / MetersPerKilometer;

        public static Distance FromMeters(double meters) => new Distance(meters);

        public static Distance FromKilometers(double kilometers) => new Distance(kilometers * MetersPerKilometer);

        public bool Equals(Distance other) => Meters.Equals(other.Meters);

        public override bool Equals(object obj) => obj is Distance other && Equals(other);

        public override int GetHashCode() => Meters.GetHashCode();

        public static bool operator ==(Distance left, Distance right) => left.Equals(right);

        public static bool operator !=(Distance left, Distance right) => !left.Equals(right);

        public override string ToString() => $"{Meters:0.##} m";
    }
}
