/*
 * One observation: the Bluetooth identifiers grouped under a single location and DateTime,
 * collected for reporting by ObservationCollectionDto.
 */
using System;
using System.Collections.Generic;
using Shared.Dto.Common;

namespace Shared.Dto.Locator
{
    [Serializable]
    public class ObservationDto : ModelDto
    {
        public IEnumerable<BluetoothIdentifierDto> BluetoothIdentifiers {get; set;}
        public LocationDto Location {get; set;}
        public DateTime Time {get; set;}
    }
}
