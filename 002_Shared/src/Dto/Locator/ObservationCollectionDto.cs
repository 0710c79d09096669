using System;
using System.Collections.Generic;

namespace  Shared.Dto.Locator
{
    [Serializable]
    public class ObservationCollectionDto : ModelDto
    {
        /// <summary>
        /// Sent together with a batch of sightings in a single report.
        /// </summary>
        public System.String AppSecret {get; set;}

        public System.Collections.Generic.ICollection<ObservationDto> Observations {get; set;}
    }


}
