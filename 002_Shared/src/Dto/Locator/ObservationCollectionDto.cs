/*
 * Bundles several observations with an app secret string, as passed to
 * IServerLocatorController.ReportLocations.
 */
using System;
using System.Collections.Generic;

namespace  Shared.Dto.Locator
{
    [Serializable]
    public class ObservationCollectionDto : ModelDto
    {
        public string AppSecret {get; set;}

        public ICollection<ObservationDto> Observations {get; set;}
    }


}
