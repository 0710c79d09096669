using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using ClientApplication.Model.Devcice;
using ClientApplication.Model.Filter;
using ClientApplication.Model.Location;
using OsmSharp.Android.UI;
using OsmSharp.Math.Geo;
using OsmSharp.UI.Map;
using OsmSharp.UI.Map.Layers;
using System;
using System.Collections.Generic;
using Unity;

namespace AndroidApplication.View.Locations.Map
{
    /// <summary>
    /// Draws every filtered observation on an OpenStreetMap tile map and redraws whenever the
    /// filter changes.
    /// </summary>
    public class ObservationMapFragment : Fragment, FilterChangedListener
    {

        private IDeviceRepository _deviceRepository;
        private List<Observation> _observationList;
        private IFilter _filter;

        private MapView _mapView;
        private LayerTile _osmMapLayer;
        private LayerPrimitives _primitivesMapLayer;

        private global::Android.Content.Context context;

        private MapMarkerFactory _mapMarkerFactory;

        public override global::Android.Views.View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            _mapMarkerFactory = new MapMarkerFactory();
            _deviceRepository = MainApplication.DIContainer.Resolve<IDeviceRepository>();
            _filter = MainApplication.DIContainer.Resolve<IFilter>();
            // Kept so marker creation can use the context captured when the view was created.
            context = Context;
            try
            {
                //Creade a new MapView
                OsmSharp.Android.UI.Native.Initialize();

                _mapView = new MapView(Context, new MapViewSurface(Context))
                {
                    MapTilt = 0,
                    MapCenter = new GeoCoordinate(49.01235, 8.41581),
                    MapZoom = 17,
                    MapAllowZoom = true,
                    Map = new global::OsmSharp.UI.Map.Map(),
                    MapMaxZoomLevel = 18,
                    MapMinZoomLevel = 3
                };

                //Add Osm Map Layer
                //Url for openstreetmap tiles
                _osmMapLayer = _mapView.Map.AddLayerTile("https://a.tile.openstreetmap.org/{0}/{1}/{2}.png");

                //Add Layer to draw points and lines
                _primitivesMapLayer = new LayerPrimitives(_mapView.Map.Projection);

                // Added after the tile layer so points and lines are drawn above the map tiles.
                _mapView.Map.AddLayer(_primitivesMapLayer);
            }
            catch (Exception e)
            {
                // Any setup error is only logged; _mapView or the primitives layer may then be
                // null, and FilterChanged below would fail.
                Console.WriteLine(e);
            }
            // Draws the current filter result right away, before the view is returned.
            FilterChanged();

            return _mapView;
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();
            GC.Collect();
        }

        /**
         *  Shows the MapMarker for every filtered observation
         */
        public void FilterChanged()
        {
            // Gets the List that is filtered
            _observationList = _filter.GetFilteredModel();
            //Update the map
            UpdateMap();
        }

        /**
         *  Updates the map with all current Locations
         *  for each Bluetooth Device stored in the filtered List
         */
        private void UpdateMap()
        {

            // Both the primitives and the markers are cleared so each redraw starts from an empty
            // map.
            _primitivesMapLayer.Clear();
            _mapView.ClearMarkers();

            //Create list with every IBluetoothIdentifier from the List
            List<byte[]> idList = new List<byte[]>();
            // Collects distinct identifiers in the order they first appear; byte arrays are
            // compared by content because Equals on arrays only compares references.
            foreach (Observation observation in _observationList)
            {
                if (!idList.Exists(x => ByteArrayCompare(x, observation.BluetoothIdentifier.Identifier)))
                {
                    idList.Add(observation.BluetoothIdentifier.Identifier);
                }
            }

            //Then for every device
            int deviceIndex = 0;
            foreach (byte[] id in idList)
            {
                //Create List of Locations
                //Filter the List with the current BluetoothIdentifier
                List<Observation> observationListFiltered = _observationList.FindAll(x => ByteArrayCompare(id, x.BluetoothIdentifier.Identifier));
                //Delete all Locations without valid Locations
                observationListFiltered.RemoveAll(obs => obs.Location.Latitude == 0 && obs.Location.Longitude == 0);

                if (observationListFiltered.Count > 0)
                {
                    //Foreach Location with a valid Location a point is being drawn in the primitivesLayer
                    foreach (Observation observation in observationListFiltered)
                    {

                        // The first observation in the list gets the marker, the range circle and
                        // the map center; the identifier check repeats the filter above and is
                        // always true here.
                        if (ByteArrayCompare(id, observation.BluetoothIdentifier.Identifier) && observation.Equals(observationListFiltered[0]))
                        {
                            // The first Location point is being set as a marker
                            MapMarker markerLastLocation = _mapMarkerFactory.CreateLatestLocationMarker(context, observation, deviceIndex);
                            _mapView.AddMarker(markerLastLocation);

                            _mapMarkerFactory.AddLocationPointToLayer(_primitivesMapLayer, observation, deviceIndex);

                            //The range of the bluetooth device is being drawn
                            BluetoothRange range = _deviceRepository.GetModelById(observation.BluetoothIdentifier).BluetoothRange;
                            _mapMarkerFactory.AddRangeIndicatorCirleToLayer(_mapView.Map.Projection, _primitivesMapLayer, observation, range, deviceIndex);
                            // The map ends up centered on the first observation of the last device
                            // drawn.
                            _mapView.MapCenter = new GeoCoordinate(observation.Location.Latitude, observation.Location.Longitude);
                        }
                        else if (ByteArrayCompare(id, observation.BluetoothIdentifier.Identifier))
                        {
                            _mapMarkerFactory.AddLocationPointToLayer(_primitivesMapLayer, observation, deviceIndex);
                        }

                    }
                    //Connecting all points with a Line
                    _mapMarkerFactory.AddPolyLineToLayer(_primitivesMapLayer, observationListFiltered, deviceIndex);
                    deviceIndex++;
                }
            }
        }

        /// <summary>
        /// Byte-wise equality; equal lengths and equal bytes in every position are required.
        /// </summary>
        private bool ByteArrayCompare(byte[] a1, byte[] a2)
        {
            if (a1.Length != a2.Length)
                return false;

            for (int i = 0; i < a1.Length; i++)
                if (a1[i] != a2[i])
                    return false;

            return true;
        }
    }
}
