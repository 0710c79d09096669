/*
 * Implements the three remote proxy interfaces and the push handler in memory. Every call that
 * sends data records its body in Sent and completes at once with the current Status and an empty
 * VoidResponse. The two retrieve calls return copies of ServerDevices or ServerObservations with
 * that same status. Status is shared by all methods, so setting it changes the answer to every
 * later call, whatever its kind.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ClientApplication.Controller.Persistence.ServerConnector;
using ClientApplication.Model.Serverpush;
using Shared.Dto.Device;
using Shared.Dto.Locator;
using Shared.Dto.User;

namespace Tests.ClientApplication
{
    /// <summary>
    /// Proxies that answer with a status the test sets and keep what they were sent, and a push
    /// handler that pushes nothing.
    /// </summary>
    public class FakeProxies : IDeviceRemoteProxy, ILocatorRemoteProxy, IUserRemoteProxy, IServerPushHandler
    {
        /// <summary>
        /// Subscriptions are dropped, so no push event ever fires.
        /// </summary>
        public event UserDevicesObservedEvent UserDevicesObserved { add { } remove { } }

        /// <summary>
        /// Successful by default; tests set it before the call they want to fail.
        /// </summary>
        public ServerResponseStatus Status { get; set; } = ServerResponseStatus.Successful;
        public List<DeviceDto> ServerDevices { get; } = new List<DeviceDto>();
        public List<ObservationDto> ServerObservations { get; } = new List<ObservationDto>();
        public List<object> Sent { get; } = new List<object>();

        /// <summary>
        /// Task.FromResult returns an already completed task, so awaiting code continues without
        /// waiting.
        /// </summary>
        private Task<ResultOrError<VoidResponse>> Answer(object body)
        {
            Sent.Add(body);
            return Task.FromResult(new ResultOrError<VoidResponse>(new VoidResponse(), Status));
        }

        public Task<ResultOrError<VoidResponse>> AddDevice(DeviceDto device) => Answer(device);
        public Task<ResultOrError<VoidResponse>> RemoveDevice(DeviceDto device) => Answer(device);
        public Task<ResultOrError<VoidResponse>> ToggleDeviceState(DeviceDto device) => Answer(device);
        public Task<ResultOrError<VoidResponse>> ChangeDeviceName(DeviceDto device) => Answer(device);
        /// <summary>
        /// ToList copies the list, so changing ServerDevices later doesn't change an answer already
        /// given.
        /// </summary>
        public Task<ResultOrError<IEnumerable<DeviceDto>>> RetrieveDevices() =>
            Task.FromResult(new ResultOrError<IEnumerable<DeviceDto>>(ServerDevices.ToList(), Status));

        public Task<ResultOrError<VoidResponse>> ReportLocations(ObservationCollectionDto locations) => Answer(locations);
        public Task<ResultOrError<IEnumerable<ObservationDto>>> RetrieveLocations() =>
            Task.FromResult(new ResultOrError<IEnumerable<ObservationDto>>(ServerObservations.ToList(), Status));

        public Task<ResultOrError<VoidResponse>> RegisterUser(UserDto user) => Answer(user);
        public Task<ResultOrError<VoidResponse>> LoginUser(UserDto user) => Answer(user);
        /// <summary>
        /// There is no body to record here, so null is added to Sent.
        /// </summary>
        public Task<ResultOrError<VoidResponse>> DeleteUserAccount() => Answer(null);
        public Task<ResultOrError<VoidResponse>> ResetUserPassword(UserDto user) => Answer(user);
        public Task<ResultOrError<VoidResponse>> ChangeUserPassword(UserDto updatedUser) => Answer(updatedUser);
        public Task<ResultOrError<VoidResponse>> ChangeUserMail(UserDto updatedUser) => Answer(updatedUser);
    }
}
