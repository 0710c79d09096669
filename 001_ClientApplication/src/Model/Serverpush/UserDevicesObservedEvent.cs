/*
 * Delegate signature for the server-push event, delivering one ObservationCollectionDto per call.
 */
using Shared.Dto.Locator;

namespace ClientApplication.Model.Serverpush
{
    public delegate void UserDevicesObservedEvent(ObservationCollectionDto models);
}
