/*
 * Reporting observations returns T and retrieving locations returns S, both chosen by
 * implementers.
 */
using Shared.Dto.Common;
using Shared.Dto.Locator;

namespace Shared.ServerController {
    public interface IServerLocatorController<S, T> {
        T ReportLocations (ObservationCollectionDto locations);

        S RetrieveLocations ();
    }
}
