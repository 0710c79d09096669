/*
 * Holds a raw Bluetooth identifier and compares two of them byte by byte, ignoring the inherited
 * Id.
 */
using System;

namespace Shared.Dto.Common
{
    [Serializable]
    public class  BluetoothIdentifierDto : ModelDto, IEquatable<BluetoothIdentifierDto>
    {
        public byte[] Identifier {get; set;}
        public bool Equals(BluetoothIdentifierDto other)
        {
            // Equality needs both arrays present and exactly six bytes long; otherwise, even for
            // identical arrays, the result is false.
            if (other?.Identifier != null
                && this.Identifier != null
                && other.Identifier.Length == this.Identifier.Length
                && this.Identifier.Length == 6)
            {
                for (int i = 0; i < Identifier.Length; i++)
                {
                    if (this.Identifier[i] != other.Identifier[i])
                    {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }
    }
}
