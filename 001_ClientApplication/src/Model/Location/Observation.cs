using System;
using Newtonsoft.Json;
using ClientApplication.Model.Common;

namespace ClientApplication.Model.Location
{
    public class Observation : Model<string>, IEquatable<Observation>
    {
        public DateTime Time { get; set; }
        public BluetoothIdentifier BluetoothIdentifier { get; set; }
        public GeoLocation Location { get; set; }

        /// <summary>
        /// Derived and read-only. Two sightings of one tag at the same place and time share an Id,
        /// so the repository keeps only the first. Not stored, as it cannot be set.
        /// </summary>
        [JsonIgnore]
        public override string Id
        {
            get => this.BluetoothIdentifier + " seen near " + this.Location + " at " + this.Time;
            set => throw new System.InvalidOperationException();
        }

        /// <summary>
        /// Tag plus time, without location. DateTime.ToString follows the current culture, so the
        /// text differs between cultures. Not stored, as it cannot be set.
        /// </summary>
        [JsonIgnore]
        public string UniqueString
        {
            get => this.BluetoothIdentifier.ToString() + this.Time.ToString();
            set => throw new System.InvalidOperationException();
        }


        public override bool Equals(object obj)
        {
            return Equals(obj as Observation);
        }

        public bool Equals(Observation other)
        {
            // BluetoothIdentifier and Location must be non-null on this instance.
            return other != null && this.Time.Equals(other.Time) && this.Location.Equals(other.Location) && BluetoothIdentifier.Equals(other.BluetoothIdentifier);
        }

        public override int GetHashCode()
        {
            var hashCode = 912510736;
            hashCode = hashCode * -1521134295 + this.Time.GetHashCode();
            hashCode = hashCode * -1521134295 + BluetoothIdentifier.GetHashCode();
            hashCode = hashCode * -1521134295 + this.Location.GetHashCode();
            return hashCode;
        }
    }
}
