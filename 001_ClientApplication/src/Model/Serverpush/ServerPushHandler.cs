/*
 * Opens a SignalR hub connection when constructed and relays each pushed ObservationCollectionDto
 * to the UserDevicesObserved event. The hub URL, hub name and method name come from resources.
 */
using System.Diagnostics.CodeAnalysis;
using ClientApplication.Resources.Url;
using Microsoft.AspNet.SignalR.Client;
using Shared.Dto.Locator;

namespace ClientApplication.Model.Serverpush
{
    [ExcludeFromCodeCoverage]
    public class ServerPushHandler: IServerPushHandler
    {
        public event UserDevicesObservedEvent UserDevicesObserved;

        public ServerPushHandler()
        {
            var connection = new HubConnection(Resources.Url.Resources.BaseUrl + Resources.Url.Resources.NotificationHub);
            var hub = connection.CreateHubProxy(Resources.Url.Resources.NotificationHubName);
            hub.On<ObservationCollectionDto>(Resources.Url.Resources.NotificationHubMethod, OnUserDevicesObserved);
            // Start is not awaited, so the constructor returns before the connection is up.
            connection.Start();
        }
        
        private void OnUserDevicesObserved(ObservationCollectionDto observationCollection)
        {
            // A push that arrives while no listener is subscribed is dropped.
            this.UserDevicesObserved?.Invoke(observationCollection);   
        }
    }
}
