/*
 * Tests the Filter over a device repository and an observation repository that both use fake
 * proxies. The test class is also the server-push handler: the observation repository is given
 * `this`, so Push feeds observations in the way a server push would. Each test starts with one
 * device, Keys, seen 10 minutes, 2 days and 100 days ago. The tests then check which of these the
 * filter keeps, by age and by selected device, and when it notifies its listener.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ClientApplication.Controller.Persistence.Storage;
using ClientApplication.Model.Common;
using ClientApplication.Model.Devcice;
using ClientApplication.Model.Filter;
using ClientApplication.Model.Location;
using ClientApplication.Model.Serverpush;
using Shared.Dto.Common;
using Shared.Dto.Locator;
using Xunit;

namespace Tests.ClientApplication
{
    public class FilterTests : IServerPushHandler
    {
        public event UserDevicesObservedEvent UserDevicesObserved;

        private static readonly BluetoothIdentifier Keys = BluetoothIdentifier.CreateFromHexString("01:02:03:04:05:06");
        private static readonly BluetoothIdentifier Bike = BluetoothIdentifier.CreateFromHexString("0a:0b:0c:0d:0e:0f");

        private readonly DeviceRepository devices = new DeviceRepository(new LocalStorageManager(), new FakeProxies());
        private readonly ObservationRepository observations;
        private readonly Filter filter;

        public FilterTests()
        {
            // Set here rather than in a field initializer because it passes `this`, which an
            // initializer can't reference. It has to exist before the first Push so that the
            // pushes reach it.
            observations = new ObservationRepository(new LocalStorageManager(), this, new FakeProxies());
            // Wait blocks because a constructor can't await, so Keys is held before the Filter is
            // built and before its observations arrive.
            devices.AddModel(new Device { Name = "Keys", BluetoothIdentifier = Keys }).Wait();
            filter = new Filter(devices, observations);
            // With the default interval the 100-day-old observation is left out, as the count of 2
            // in the first test shows.
            Push(Keys, DateTime.Now.AddMinutes(-10), DateTime.Now.AddDays(-2), DateTime.Now.AddDays(-100));
        }

        private void Push(BluetoothIdentifier id, params DateTime[] times)
        {
            // Without a subscriber the null-conditional call does nothing. One ObservationDto is
            // built per time, each with the same single identifier and location, and its time is
            // converted to UTC.
            UserDevicesObserved?.Invoke(new ObservationCollectionDto
            {
                Observations = times.Select(time => new ObservationDto
                {
                    BluetoothIdentifiers = new[] { new BluetoothIdentifierDto { Identifier = id.Identifier } },
                    Location = new LocationDto { Latitude = 48.1, Longitude = 11.5 },
                    Time = time.ToUniversalTime()
                }).ToList()
            });
        }

        [Fact]
        public void TimeIntervalsSelectByAgeNewestFirst()
        {
            Assert.Equal(2, filter.GetFilteredModel().Count);
            Assert.True(filter.GetFilteredModel()[0].Time > filter.GetFilteredModel()[1].Time);

            filter.OnFinishSelectTimeIntervalDialog((int)TimeIntervals.LastDay);
            Assert.Single(filter.GetFilteredModel());

            // These are counts per interval index for the three observations (10 minutes, 2 days,
            // 100 days). Indices 0–1 catch one, 2–4 catch two and 5–6 catch all three, so higher
            // indices cover older observations. Index 7 gives 0.
            Assert.Equal(new[] { 1, 1, 2, 2, 2, 3, 3 }, Enumerable.Range(0, 7).Select(filter.CalculateNumberOfObservationsForTimeInterval));
            Assert.Equal(0, filter.CalculateNumberOfObservationsForTimeInterval(7));
            // Keys holds three observations but counts 1 here, with LastDay selected.
            Assert.Equal(1, filter.CalculateNumberOfObservationsForDevice(devices.GetModelById(Keys)));
        }

        [Fact]
        public async Task DeviceSelectionFollowsIdentifiersAndNewDevicesAreSelected()
        {
            var changes = new List<int>();
            // Records the filtered count at each change notification, so the list shows both how
            // many notifications came and what each one saw.
            filter.SetFilterChangedListener(new Listener(() => changes.Add(filter.GetFilteredModel().Count)));

            await devices.AddModel(new Device { Name = "Bike", BluetoothIdentifier = Bike });
            Push(Bike, DateTime.Now.AddMinutes(-5));
            // Adding Bike notifies while only Keys's two observations pass. The push then notifies
            // with Bike's observation included, so a device added later is selected without any
            // dialog.
            Assert.Equal(new[] { 2, 3 }, changes);

            // A freshly parsed identifier still finds Bike, since identifiers compare by value.
            filter.RetrieveSelectedDevicesById(new List<BluetoothIdentifier> { BluetoothIdentifier.CreateFromHexString("0a:0b:0c:0d:0e:0f") });
            Assert.Equal(Bike, filter.GetFilteredModel().Single().BluetoothIdentifier);

            filter.RetrieveSelectedDevicesById(new List<BluetoothIdentifier> { BluetoothIdentifier.CreateFromHexString("ff:ff:ff:ff:ff:ff") });
            // An identifier that matches no device leaves both held devices selected rather than
            // none.
            Assert.Equal(2, filter.SelectedDevices.Count());

            // An empty selection from the device dialog filters out every observation.
            filter.OnFinishSelectDevicesDialog(new List<Device>());
            Assert.Empty(filter.GetFilteredModel());
        }

        /// <summary>
        /// Adapts a delegate to FilterChangedListener so a test can observe notifications inline.
        /// </summary>
        private class Listener : FilterChangedListener
        {
            private readonly Action action;
            public Listener(Action action) { this.action = action; }
            public void FilterChanged() => action();
        }
    }
}
