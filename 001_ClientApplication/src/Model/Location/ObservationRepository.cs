/*
 * Caches observations, fills the cache from the locator proxy when RestoreModel runs, and extends
 * it live from server pushes. The constructor subscribes to the push handler's UserDevicesObserved
 * event. Because both are registered as singletons, one handler feeds one repository. Pushed DTOs
 * are mapped and added by Id, so sightings already cached are dropped. ModelChanged fires only
 * when something new arrived.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ClientApplication.Controller.Persistence.ServerConnector;
using ClientApplication.Controller.Persistence.Storage;
using ClientApplication.Model.Common;
using ClientApplication.Model.Serverpush;
using Shared.Dto.Locator;

namespace ClientApplication.Model.Location
{
    public class ObservationRepository: ModelRepository<string,Observation>, IObservationRepository
    {
        private readonly IServerPushHandler serverPushHandler;
        private readonly ILocatorRemoteProxy locatorRemoteProxy;
        
        public ObservationRepository(ILocalStorageManager localStorageManager, IServerPushHandler serverPushHandler, ILocatorRemoteProxy locatorRemoteProxy) : base(localStorageManager)
        {
            this.serverPushHandler = serverPushHandler;
            this.locatorRemoteProxy = locatorRemoteProxy;
            this.RegisterEventListener();
        }

        public override Task<ResultOrError<IEnumerable<Observation>>> GetModelsFromServerAsync()
        {
            // A null task result or null content falls back to an empty list with status TimeOut.
            // RestoreModel then loads from local storage instead of clearing the cache.
            return locatorRemoteProxy.RetrieveLocations().ContinueWith(resultOrError =>
                 new ResultOrError<IEnumerable<Observation>>(
                    resultOrError.Result?.Result?.Select(this.MapDto) ?? new List<Observation>(),
                    resultOrError.Result?.Status ?? ServerResponseStatus.TimeOut));
        }

        private void RegisterEventListener()
        {
            // Removing before adding keeps the handler from being attached twice to the same
            // event.
            this.serverPushHandler.UserDevicesObserved -= this.OnDeviceObserved;
            this.serverPushHandler.UserDevicesObserved += this.OnDeviceObserved;
        }
 
        private void OnDeviceObserved(ObservationCollectionDto observationCollection)
        {
            // Count forces the lazy query, so TryAdd runs for every observation and only new Ids
            // are counted. Example: three pushed, one already cached, so added is 2.
            var added = observationCollection.Observations.Select(this.MapDto).Select(observation => modelCollection.TryAdd(observation.Id, observation)).Count(x => x == true);
            if (added > 0)
            {
                this.OnModelChanged();
            }
        }
        
        /// <summary>
        /// Only the first Bluetooth identifier of the DTO is used, and First needs at least one.
        /// The DTO time is treated as UTC and converted to local time.
        /// </summary>
        private Observation MapDto(ObservationDto dto)
        {
            return new Observation
            {
                BluetoothIdentifier = new BluetoothIdentifier { Identifier = dto.BluetoothIdentifiers.First().Identifier },
                Location = new GeoLocation
                {
                    Latitude = dto.Location.Latitude, Longitude = dto.Location.Longitude
                },
                Time = TimeZoneInfo.ConvertTimeFromUtc(dto.Time, TimeZoneInfo.Local)
            };
        }
    }
}
