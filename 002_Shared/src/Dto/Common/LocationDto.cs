/*
 * Carries a latitude and longitude pair as doubles, plus the inherited Id.
 */
using System;

namespace Shared.Dto.Common
{
    [Serializable]
    public class LocationDto : ModelDto
    {
        public double Latitude { get;set;}
        public double Longitude { get;set; }
    }
}
