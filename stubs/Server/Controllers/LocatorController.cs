// Part of the replacement server (stubs/Server): reported observations.
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Shared.Dto.Common;
using Shared.Dto.Locator;
using Shared.ServerController;

namespace Server.Controllers
{
    [Route("api/locator")]
    public class LocatorController : StoreController, IServerLocatorController<IActionResult, IActionResult>
    {
        private readonly NotificationHub hub;
        private readonly string appSecret;

        public LocatorController(Store store, NotificationHub hub, IConfiguration configuration) : base(store)
        {
            this.hub = hub;
            this.appSecret = configuration["AppSecret"] ?? "YOUR_APP_SECRET";
        }

        /// <summary>
        /// Keeps an observation for each reported identifier that belongs to a registered device,
        /// and pushes the kept batch to every connected client.
        /// </summary>
        [HttpPost("report")]
        public IActionResult ReportLocations(ObservationCollectionDto locations)
        {
            if (locations?.AppSecret != appSecret)
            {
                return Unauthorized();
            }
            var kept = new List<Store.Sighting>();
            lock (store.Lock)
            {
                foreach (var observation in locations.Observations ?? new List<ObservationDto>())
                {
                    foreach (var identifier in observation.BluetoothIdentifiers ?? Enumerable.Empty<BluetoothIdentifierDto>())
                    {
                        if (store.FindDevice(identifier?.Identifier) != null)
                        {
                            kept.Add(new Store.Sighting
                            {
                                Identifier = identifier.Identifier,
                                Latitude = observation.Location?.Latitude ?? 0,
                                Longitude = observation.Location?.Longitude ?? 0,
                                Time = observation.Time.ToUniversalTime()
                            });
                        }
                    }
                }
                store.Sightings.AddRange(kept);
            }
            if (kept.Count > 0)
            {
                hub.Push(new ObservationCollectionDto { Observations = kept.Select(ToDto).ToList() });
            }
            return Ok();
        }

        [HttpGet("location/retrieve/list")]
        public IActionResult RetrieveLocations()
        {
            return Authorized(account =>
                Ok(store.Sightings.Where(sighting => store.FindDevice(sighting.Identifier)?.Owner == account).Select(ToDto).ToList()));
        }

        private static ObservationDto ToDto(Store.Sighting sighting)
        {
            return new ObservationDto
            {
                BluetoothIdentifiers = new[] { new BluetoothIdentifierDto { Identifier = sighting.Identifier } },
                Location = new LocationDto { Latitude = sighting.Latitude, Longitude = sighting.Longitude },
                Time = sighting.Time
            };
        }
    }
}
