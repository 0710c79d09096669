/*
 * A latitude and longitude pair that compares by exact double equality, with a hash built from
 * both values and a readable text form.
 */
using System;

namespace ClientApplication.Model.Common
{
    public class GeoLocation : IEquatable<GeoLocation>
    {
        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public override bool Equals(object obj)
        {
            return Equals(obj as GeoLocation);
        }

        public bool Equals(GeoLocation other)
        {
            return other != null &&
                   Latitude == other.Latitude &&
                   Longitude == other.Longitude;
        }

        public override int GetHashCode()
        {
            int hashCode = -1416534245;
            // Each value's hash is mixed in turn, so equal coordinates always give equal hashes,
            // in line with Equals.
            hashCode = hashCode * -1521134295 + Latitude.GetHashCode();
            hashCode = hashCode * -1521134295 + Longitude.GetHashCode();
            return hashCode;
        }

        public override string ToString()
        {
            return "latitude: " + Latitude + " longitude: " + Longitude;
        }
    }
}
