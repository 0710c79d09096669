/*
 * A date paired with a location that compares by value, equal when both the date and the location
 * match, so it can key dictionaries or remove duplicates in sets.
 */
using System;
using ClientApplication.Model.Common;

namespace ClientApplication.Model.Location
{
    public class LocationDateGroup : IEquatable<LocationDateGroup>
    {
        public DateTime Date { get; set; }
        public GeoLocation Location { get; set; }
        
        public override bool Equals(object obj)
        {
            return Equals(obj as LocationDateGroup);
        }

        public bool Equals(LocationDateGroup other)
        {
            // Location of this instance must be non-null, since its Equals is called directly.
            return other != null &&
                   Date == other.Date &&
                   this.Location.Equals(other.Location);
        }

        public override int GetHashCode()
        {
            // Mixes each field into the hash with a fixed multiplier, so equal pairs always give
            // equal hashes.
            var hashCode = -1871103705;
            hashCode = hashCode * -1521134295 + Date.GetHashCode();
            hashCode = hashCode * -1521134295 + this.Location.GetHashCode();
            return hashCode;
        }
    }
}
