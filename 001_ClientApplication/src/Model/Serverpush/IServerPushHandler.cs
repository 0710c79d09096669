/*
 * Exposes a single event that hands server-pushed observation collections to subscribers.
 */
using Shared.Dto.Locator;

namespace ClientApplication.Model.Serverpush
{
    public interface IServerPushHandler
    {
        event UserDevicesObservedEvent UserDevicesObserved;
    }
}
