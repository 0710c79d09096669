/*
 * Wraps the byte array that identifies a Bluetooth device. It compares identifiers by byte
 * content, prints them as colon-separated lowercase hex and parses that text form back into an
 * identifier.
 */
using System;
using System.Linq;

namespace ClientApplication.Model.Common
{
    public class BluetoothIdentifier : IEquatable<BluetoothIdentifier>
    {
        public byte[] Identifier { get; set; }

        public override bool Equals(object obj)
        {
            return Equals(obj as BluetoothIdentifier);
        }

        public bool Equals(BluetoothIdentifier other)
        {
            // The same array reference, including both arrays being null, counts as equal.
            // Otherwise the arrays must have equal length and equal bytes at each index.
            if (other != null && Identifier == other.Identifier)
            {
                return true;
            }
            if (Identifier != null)
            {
                if (other?.Identifier != null && Identifier.Length == other.Identifier.Length)
                {
                    for (int i = 0; i < Identifier.Length; ++i)
                    {
                        if (Identifier[i] != other.Identifier[i])
                        {
                            return false;
                        }
                    }

                    return true;
                }
            }
            return false;
        }

        public override int GetHashCode()
        {
            // Summing bytes keeps equal contents on equal hashes. Arrays with the same bytes in
            // another order collide, for example {1,2} and {2,1}, which both add 3.
            return 1186239758 + (Identifier?.Sum(x => x) ?? 0);
        }

        public override string ToString()
        {
            // Each byte becomes two hex digits, so {0x0A, 0xFF} prints as "0a:ff".
            return string.Join(":", Identifier.Select(b => $"{b:x2}"));
        }

        public static BluetoothIdentifier CreateFromHexString(string id)
        {
            // Each colon-separated part is parsed as a base-16 byte, so "01:02:03:04:05:06" gives
            // six bytes. A part that is not hex makes Convert.ToByte throw before the length
            // check.
            byte[] idArray = id.Split(':').Select(x => Convert.ToByte(x, 16)).ToArray();

            if (idArray.Length != 6)
            {
                throw new InvalidOperationException("The bluetooth id should be of length 6.");
            }

            return new BluetoothIdentifier { Identifier = idArray };
        }
    }
}
