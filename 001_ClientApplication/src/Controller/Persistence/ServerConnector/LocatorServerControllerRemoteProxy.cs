using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using ClientApplication.Model.Location;
using ClientApplication.Resources.Url;
using Newtonsoft.Json;
using Shared.Dto.Locator;

namespace ClientApplication.Controller.Persistence.ServerConnector
{
    /// <summary>
    /// The locator remote proxy implements a locator controller at client side
    /// </summary>
    public class LocatorServerControllerRemoteProxy : ServerControllerRemoteProxy<ObservationDto>,
        ILocatorRemoteProxy
    {
        /// <summary>
        /// A client model connector used for communication with the server
        /// </summary>
        private readonly IClientModelConnector clientModelConnector;

        /// <summary>
        /// A resource manager for the URLs used by the extension methods
        /// </summary>
        private readonly System.Resources.ResourceManager resourceManager = Resources.Url.Resources.ResourceManager;
        
        /// <summary>
        /// Create object from type <see cref="LocatorServerControllerRemoteProxy"/>
        /// </summary>
        /// <param name="clientModelConnector">A client model connector used for communication with the server</param>
        public LocatorServerControllerRemoteProxy(IClientModelConnector clientModelConnector)
        {
            // Reporting and fetching locations go through the same connector, and therefore share
            // one token.
            this.clientModelConnector = clientModelConnector;
        }
        
        /// <inheritdoc />
        public virtual async Task<ResultOrError<VoidResponse>> ReportLocations(ObservationCollectionDto locations)
        {
            // create objects in system
            String endpoint = resourceManager.GetString("locator_report");
            // Reports are sent without the token, so locations can be reported while no user is
            // logged in.
            var message = clientModelConnector.PostModelToServer(endpoint, locations, false);
            return await Task.Factory.StartNew(() => ParseResponseAsVoid(message));
        }
        
        /// <inheritdoc />
        public virtual async Task<ResultOrError<IEnumerable<ObservationDto>>> RetrieveLocations()
        {
            // send the request
            String endpoint = resourceManager.GetString("locator_retrieve");
            // Fetching locations is always authenticated, unlike reporting.
            var message = clientModelConnector.GetModelFromServer(endpoint);
            return await Task.Factory.StartNew(() => ParseResponseAsEnumerable(message));
        }
    }
}
