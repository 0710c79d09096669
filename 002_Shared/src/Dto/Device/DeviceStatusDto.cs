/*
 * Two search states; NotSearched is 0, so it is the enum default.
 */
using System;

namespace Shared.Dto.Device
{
[Serializable]
public enum DeviceStatusDto
{
    Searched = 1,
    NotSearched = 0
}
}
