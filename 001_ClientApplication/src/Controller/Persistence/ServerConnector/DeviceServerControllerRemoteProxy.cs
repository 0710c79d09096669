using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Mime;
using System.Text;
using System.Threading.Tasks;
using ClientApplication.Resources.Url;
using Newtonsoft.Json;
using Shared.Dto;
using Shared.Dto.Device;

namespace ClientApplication.Controller.Persistence.ServerConnector
{
    /// <summary>
    /// The device remote proxy implements a device controller at client side
    /// </summary>
    public class DeviceServerControllerRemoteProxy : ServerControllerRemoteProxy<DeviceDto>, 
        IDeviceRemoteProxy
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
        /// Create object from type <see cref="DeviceServerControllerRemoteProxy"/>
        /// </summary>
        /// <param name="clientModelConnector">A client model connector used for communication with the server</param>
        public DeviceServerControllerRemoteProxy(IClientModelConnector clientModelConnector)
        {
            // All proxies share the same connector, so they also share the token stored by the
            // login call.
            this.clientModelConnector = clientModelConnector;
        }

        /// <inheritdoc />
        public virtual async Task<ResultOrError<VoidResponse>> AddDevice(DeviceDto device)
        {
            // send the request
            String endpoint = resourceManager.GetString("device_register");
            // The request starts here and is not awaited, so it runs while the parse below is
            // being scheduled.
            var message = clientModelConnector.PostModelToServer(endpoint, device, true);
            // Parsing blocks on the request, so it runs on a pool thread rather than on the
            // caller's thread.
            return await Task.Factory.StartNew(() => ParseResponseAsVoid(message));
        }

        /// <inheritdoc />
        public virtual async Task<ResultOrError<VoidResponse>> ChangeDeviceName(DeviceDto device)
        {
            // send the request
            String endpoint = resourceManager.GetString("device_changename");
            var message = clientModelConnector.PostModelToServer(endpoint, device, true);
            return await Task.Factory.StartNew(() => ParseResponseAsVoid(message));
        }
        
        /// <inheritdoc />
        public virtual async Task<ResultOrError<VoidResponse>> RemoveDevice(DeviceDto device)
        {
            // send the request
            String endpoint = resourceManager.GetString("device_delete");
            // Device removal is sent as a POST with the device as body, not through the DELETE
            // helper.
            var message = clientModelConnector.PostModelToServer(endpoint, device, true);
            return await Task.Factory.StartNew(() => ParseResponseAsVoid(message));
        }

        /// <inheritdoc />
        public virtual async Task<ResultOrError<IEnumerable<DeviceDto>>> RetrieveDevices()
        {
            // send the request
            String endpoint = resourceManager.GetString("device_retrieve");
            // Reading devices needs the token, so it only succeeds after a login.
            var message = clientModelConnector.GetModelFromServer(endpoint);
            return await Task.Factory.StartNew(() => ParseResponseAsEnumerable(message));
        }

        /// <inheritdoc />
        public virtual async Task<ResultOrError<VoidResponse>> ToggleDeviceState(DeviceDto device)
        {
            // send the request
            String endpoint = resourceManager.GetString("device_toggle");
            // The toggle posts the whole device; which state the server records depends on the
            // body that is sent.
            var message = clientModelConnector.PostModelToServer(endpoint, device, true);
            return await Task.Factory.StartNew(() => ParseResponseAsVoid(message));
        }

        
    }
}
