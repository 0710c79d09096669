using System.Collections.Generic;
using ClientApplication.Model.Common;
using ClientApplication.Model.Devcice;
using ClientApplication.Model.Location;

namespace ClientApplication.Model.Filter
{
    /// <summary>
    /// The selected time interval is held as an index rather than a TimeIntervals value, so the
    /// index is expected to line up with that enum's order.
    /// </summary>
    public interface IFilter
    {
        /// <summary>
        /// Index of selected time interval for filter from the UI.
        /// </summary>
        int IndexSelectedTimeInterval { get; set; }

        /// <summary>
        /// Selected devices to filter by.
        /// </summary>
        IEnumerable<Device> SelectedDevices { get; set; }

        /// <summary>
        /// Retrieve the selected devices by the id's given - so we would be able to keep the list of objects synced.
        /// </summary>
        /// <param name="selectedDevicesId">List of id's of the selected devices.</param>
        void RetrieveSelectedDevicesById(ICollection<BluetoothIdentifier> selectedDevicesId);

        /// <summary>
        /// Returns the observation model whose observations are all filtered.
        /// </summary>
        List<Observation> GetFilteredModel();

        /// <summary>
        /// Register a listener to be notified when the filter was changed.
        /// </summary>
        void SetFilterChangedListener(FilterChangedListener filterChangedListener);

        /// <summary>
        /// Clears every registered listener, so any listener that still needs change notices has to
        /// be registered again afterwards.
        /// </summary>
        void RemoveAllFilterChangedListener();

        /// <summary>
        /// Method that's implemented by the observable, respondible for notifying the filter that the observation model was updated.
        /// The filter will automatically update the location model.
        /// </summary>
        void OnObservationModelChanged();

        /// <summary>
        /// Method that's implemented by the observble, responsible for notifying the filter that the device model was updated.
        /// The filter will automatically update the location model.
        /// </summary>
        void OnDeviceModelChanged();

        /// <summary>
        /// Checking how many observation the device have made for the current filter.
        /// </summary>
        /// <param name="device">The device to check against.</param>
        int CalculateNumberOfObservationsForDevice(Device device);

        /// <summary>
        /// Checking how many observation were made in a specific time interval, by filtering all the observations for all the devices.
        /// </summary>
        /// <param name="indexTimeInterval">The time interval to check.</param>
        int CalculateNumberOfObservationsForTimeInterval(int indexTimeInterval);

        /// <summary>
        /// Matches SelectDevicesDialogListener, so an implementation can also serve as that
        /// dialog's callback.
        /// </summary>
        void OnFinishSelectDevicesDialog(List<Device> selected);

        /// <summary>
        /// The selected int is an index into the time interval list, like
        /// IndexSelectedTimeInterval.
        /// </summary>
        void OnFinishSelectTimeIntervalDialog(int selected);
    }
}
