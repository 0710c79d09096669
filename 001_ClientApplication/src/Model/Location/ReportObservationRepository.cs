/*
 * Reports observations to the locator service. The add commands given to the ModelRepository base
 * group observations by time and location into ObservationDtos. They wrap these with the app
 * secret and send them through the locator proxy, blocking a worker task until it replies. A
 * status other than Successful clears the repository's model collection. A single observation is
 * sent as a list of one.
 */
using ClientApplication.Controller.Persistence.ServerConnector;
using ClientApplication.Controller.Persistence.Storage;
using ClientApplication.Resources.Url;
using Shared.Dto.Common;
using Shared.Dto.Locator;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ClientApplication.Model.Location
{
    public class ReportObservationRepository : ModelRepository<string, Observation>, IReportObservationRepository
    {
        private readonly ILocatorRemoteProxy locatorRemoteProxy;

        public ReportObservationRepository(ILocalStorageManager localStorageManager, ILocatorRemoteProxy locatorRemoteProxy) : base(localStorageManager)
        {
            this.locatorRemoteProxy = locatorRemoteProxy;
        }

        protected override Task<ServerResponseStatus> CreateAddListOfModelsCommand(IEnumerable<Observation> modelsToAdd)
        {
            return Task<ServerResponseStatus>.Factory.StartNew(() =>
            {
                // Groups the observations passed in by equal time and location, so each group
                // becomes one report listing all identifiers seen together at that place and moment.
                List<ObservationDto> observations = new List<ObservationDto>(modelsToAdd.
                            GroupBy(observation =>
                            { return new LocationDateGroup { Date = observation.Time, Location = observation.Location }; }).
                            Select(group => new ObservationDto
                            {
                                Location = new LocationDto { Latitude = group.Key.Location.Latitude, Longitude = group.Key.Location.Longitude },
                                Time = group.Key.Date,
                                BluetoothIdentifiers = group.Select(observation => new BluetoothIdentifierDto { Identifier = observation.BluetoothIdentifier.Identifier })
                            }));
                ObservationCollectionDto observationsDto = new ObservationCollectionDto
                {
                    AppSecret = Resources.Url.Resources.AppSecret,
                    Observations = observations
                };

                Task<ResultOrError<VoidResponse>> task = locatorRemoteProxy.ReportLocations(observationsDto);
                task.Wait();

                // On any status other than Successful, every locally held model is dropped.
                if (task.Result.Status != ServerResponseStatus.Successful)
                {
                    modelCollection.Clear();
                }

                return task.Result.Status;
            });
        }

        /// <summary>
        /// A single observation goes through the list path as a list of one.
        /// </summary>
        protected override Task<ServerResponseStatus> CreateAddModelCommand(Observation modelToAdd)
        {
            return CreateAddListOfModelsCommand(new List<Observation> { modelToAdd });
        }
    }
}
