/*
 * Distance bands; each value is the band's lower bound in meters, except the first (1).
 */
using System;

namespace Shared.Dto.Device
{
[Serializable]
public enum BluetoothRangeDto
{
    LessThanTenMeters = 1,
    TenToThirtyMeters = 10,
    ThirtyToFiftyMeters = 30,
    FiftyToHundredMeters = 50,
    OverHundredMeters = 100
}
}
