/*
 * Keeps a filtered view of the stored observations, limited to the selected devices and a chosen
 * time interval, and tells registered listeners when the view changes. It subscribes to change
 * events from the device and observation repositories and also acts as listener for the device and
 * time-interval selection dialogs. Every path that changes data or selection ends in
 * InitateChanges, which rebuilds the filtered list first and then notifies listeners. Observations
 * are kept sorted newest first, so the filtered list and the counts read them in that order.
 */
using ClientApplication.Model.Common;
using ClientApplication.Model.Devcice;
using ClientApplication.Model.Location;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ClientApplication.Model.Filter
{
    public class Filter : IFilter, SelectDevicesDialogListener, SelectTimeIntervalDialogListener
    {
        private IDeviceRepository deviceRepository;
        private IObservationRepository observationRepository;

        /// <summary>
        /// All observations, reloaded and sorted newest first by UpdateObservations.
        /// </summary>
        private List<Observation> observations;
        /// <summary>
        /// Devices known at the last device change. OnDeviceModelChanged compares against this to
        /// spot newly added devices.
        /// </summary>
        private IEnumerable<Device> currentDevices = new List<Device>();

        /// <summary>
        /// Read as a TimeIntervals value. An index that matches no case filters out every
        /// observation.
        /// </summary>
        public int IndexSelectedTimeInterval { get; set; }
        public IEnumerable<Device> SelectedDevices { get; set; }

        /// <summary>
        /// The same list instance is cleared and refilled, so a reference from GetFilteredModel
        /// sees each later update.
        /// </summary>
        private List<Observation> filteredObservations = new List<Observation>();

        private List<FilterChangedListener> filterChangedListeners = new List<FilterChangedListener>();

        public Filter(IDeviceRepository deviceRepository, IObservationRepository observationRepository)
        {
            this.deviceRepository = deviceRepository;
            this.observationRepository = observationRepository;

            deviceRepository.ModelChanged += OnDeviceModelChanged;
            observationRepository.ModelChanged += OnObservationModelChanged;

            // Every known device starts out selected.
            currentDevices = deviceRepository.GetModels();
            // The last 30 days are selected by default; see the switch in
            // IsInSelectedTimeInterval.
            IndexSelectedTimeInterval = (int)TimeIntervals.LastMonth;
            SelectedDevices = deviceRepository.GetModels();

            // Observations must be loaded before filtering, because UpdateFilteredObservations
            // iterates them.
            UpdateObservations();
            UpdateFilteredObservations();
        }

        /// <summary>
        /// A null id collection selects all devices. Ids that match no known device are skipped,
        /// and if none match, all devices are selected. For example, with only device A known, ids
        /// {A, X} select [A], while {X} alone selects every device.
        /// </summary>
        public void RetrieveSelectedDevicesById(ICollection<BluetoothIdentifier> selectedDevicesId)
        {
            List<Device> devices = deviceRepository.GetModels().ToList();

            if (selectedDevicesId == null)
            {
                SelectedDevices = devices;
            }
            else
            {
                bool used = false;
                List<Device> selectedDevices = new List<Device>();

                foreach (BluetoothIdentifier bluetoothId in selectedDevicesId)
                {
                    foreach (Device device in devices)
                    {
                        // An id listed twice adds its device twice.
                        if (device.BluetoothIdentifier.Equals(bluetoothId))
                        {
                            selectedDevices.Add(device);
                            used = true;
                        }
                    }
                }

                if (used)
                {
                    SelectedDevices = selectedDevices;
                }
                else
                {
                    SelectedDevices = devices;
                }
            }
            InitateChanges();
        }

        public List<Observation> GetFilteredModel()
        {
            // Returns the internal list itself, not a copy.
            return filteredObservations;
        }

        private void NotifyFilterChangedListeners()
        {
            foreach (FilterChangedListener listener in filterChangedListeners)
            {
                listener.FilterChanged();
            }
        }

        private void UpdateFilteredObservations()
        {
            filteredObservations.Clear();
            foreach (Observation observation in observations)
            {
                if (IsDeviceSelected(observation.BluetoothIdentifier) && IsInSelectedTimeInterval(observation.Time))
                {
                    filteredObservations.Add(observation);
                }
            }
        }

        private bool IsDeviceSelected(BluetoothIdentifier Id)
        {
            foreach (Device device in SelectedDevices)
            {
                // Identifiers are compared by byte content through BluetoothIdentifier.Equals.
                if (Id.Equals(device.BluetoothIdentifier))
                {
                    return true;
                }
            }
            return false;
        }

        private bool IsInSelectedTimeInterval(DateTime date)
        {
            return IsInSelectedTimeInterval(date, IndexSelectedTimeInterval);
        }

        /// <summary>
        /// Bounds are strict and measured back from the current local time. An observation 36 hours
        /// old is 1.5 days old, so it passes LastWeek but fails LastDay.
        /// </summary>
        private bool IsInSelectedTimeInterval(DateTime date, int indexTimeInterval)
        {
            switch (indexTimeInterval)
            {
                case (int)TimeIntervals.LastHour: return DateTime.Now.Subtract(date).TotalHours < 1;
                case (int)TimeIntervals.LastDay: return DateTime.Now.Subtract(date).TotalDays < 1;
                case (int)TimeIntervals.LastWeek: return DateTime.Now.Subtract(date).TotalDays < 7;
                case (int)TimeIntervals.LastMonth: return DateTime.Now.Subtract(date).TotalDays < 30;
                case (int)TimeIntervals.LastThreeMonths: return DateTime.Now.Subtract(date).TotalDays < 90;
                case (int)TimeIntervals.LastSixMonths: return DateTime.Now.Subtract(date).TotalDays < 180;
                case (int)TimeIntervals.AllTime: return true;
                default: return false;
            }
        }

        public void SetFilterChangedListener(FilterChangedListener filterChangedListener)
        {
            // Registering an already present listener does nothing, so each listener is notified
            // once per change.
            if (!filterChangedListeners.Contains(filterChangedListener))
            {
                filterChangedListeners.Add(filterChangedListener);
            }
        }

        public void RemoveAllFilterChangedListener()
        {
            filterChangedListeners.Clear();
        }

        /// <summary>
        /// Reloads all observations before refiltering, so the filtered list reflects the
        /// repository's current content.
        /// </summary>
        public void OnObservationModelChanged()
        {
            UpdateObservations();
            InitateChanges();
        }

        /// <summary>
        /// Devices in the repository but absent from currentDevices are new and become selected on
        /// top of the previous selection. For example, with current {A,B}, selected {A} and
        /// repository {A,B,C}, the selection becomes [C, A].
        /// </summary>
        public void OnDeviceModelChanged()
        {
            List<Device> newDevises = new List<Device>();

            foreach (Device device in deviceRepository.GetModels())
            {
                bool used = false;
                foreach (Device device1 in currentDevices)
                {
                    if (device.Equals(device1))
                    {
                        used = true;
                    }
                }

                if (!used)
                {
                    newDevises.Add(device);
                }
            }

            foreach (Device device in SelectedDevices)
            {
                newDevises.Add(device);
            }

            SelectedDevices = newDevises;

            // The snapshot is refreshed only after the comparison, so the next change is compared
            // against this state.
            currentDevices = deviceRepository.GetModels();
            InitateChanges();
        }

        private void UpdateObservations()
        {
            observations = observationRepository.GetModels().ToList();
            // Comparing y against x sorts in descending time order, newest first.
            observations.Sort((x, y) => y.Time.CompareTo(x.Time));
        }

        private void InitateChanges()
        {
            UpdateFilteredObservations();
            NotifyFilterChangedListeners();
        }

        /// <summary>
        /// Counts within the current interval for the given device, whether or not that device is
        /// selected.
        /// </summary>
        public int CalculateNumberOfObservationsForDevice(Device device)
        {
            int returnValue = 0;
            foreach (Observation observation in observations)
            {
                if (device.BluetoothIdentifier.Equals(observation.BluetoothIdentifier) && IsInSelectedTimeInterval(observation.Time))
                {
                    returnValue++;
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Uses the interval passed in instead of the stored one, so counts for any interval can be
        /// asked for without changing the filter.
        /// </summary>
        public int CalculateNumberOfObservationsForTimeInterval(int indexTimeInterval)
        {
            int numberOfObservation = 0;

            foreach (Observation observation in observations)
            {
                if (IsDeviceSelected(observation.BluetoothIdentifier) && IsInSelectedTimeInterval(observation.Time, indexTimeInterval))
                {
                    numberOfObservation++;
                }
            }

            return numberOfObservation;
        }

        public void OnFinishSelectDevicesDialog(List<Device> selected)
        {
            // The dialog's list replaces the selection as given.
            SelectedDevices = selected;
            InitateChanges();
        }

        public void OnFinishSelectTimeIntervalDialog(int selected)
        {
            IndexSelectedTimeInterval = selected;
            InitateChanges();
        }
    }
}
