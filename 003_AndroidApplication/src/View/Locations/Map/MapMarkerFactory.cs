using System;
using System.Linq;
using ClientApplication.Model.Common;
using ClientApplication.Model.Devcice;
using ClientApplication.Model.Location;
using OsmSharp.Math.Geo;
using OsmSharp.UI.Map.Layers;
using OsmSharp.Math.Geo.Projections;
using System.Collections.Generic;
using OsmSharp.Android.UI;
using Unity;

namespace AndroidApplication.View.Locations.Map
{
    /// <summary>
    /// Builds the map primitives for one device's observations; a device is identified by its index
    /// in the current drawing pass, which picks its color.
    /// </summary>
    public class MapMarkerFactory
    {
        private IDeviceRepository _deviceRepository;
        // Colors that can be assigned to a marker based off of index
        private readonly int[] ColorsInt = new int[]
        {
            System.Drawing.Color.Red.ToArgb(),
            System.Drawing.Color.DarkBlue.ToArgb(),
            System.Drawing.Color.Green.ToArgb(),
            System.Drawing.Color.Yellow.ToArgb(),
            System.Drawing.Color.MistyRose.ToArgb(),
            System.Drawing.Color.Orange.ToArgb(),
            System.Drawing.Color.Magenta.ToArgb(),
            System.Drawing.Color.Blue.ToArgb(),
            System.Drawing.Color.Violet.ToArgb(),
            System.Drawing.Color.Cyan.ToArgb()
        };
        // Transparent colors that can be assigned to a marker based off of index
        private readonly int[] ColorsTransparentInt = new int[]
        {
            System.Drawing.Color.FromArgb(85, System.Drawing.Color.Red).ToArgb(),
            System.Drawing.Color.FromArgb(85, System.Drawing.Color.DarkBlue).ToArgb(),
            System.Drawing.Color.FromArgb(85, System.Drawing.Color.Green).ToArgb(),
            System.Drawing.Color.FromArgb(85, System.Drawing.Color.Yellow).ToArgb(),
            System.Drawing.Color.FromArgb(85, System.Drawing.Color.MistyRose).ToArgb(),
            System.Drawing.Color.FromArgb(85, System.Drawing.Color.Orange).ToArgb(),
            System.Drawing.Color.FromArgb(85, System.Drawing.Color.Magenta).ToArgb(),
            System.Drawing.Color.FromArgb(85, System.Drawing.Color.Blue).ToArgb(),
            System.Drawing.Color.FromArgb(85, System.Drawing.Color.Violet).ToArgb(),
            System.Drawing.Color.FromArgb(85, System.Drawing.Color.Cyan).ToArgb()
        };
        public MapMarkerFactory()
        {
            _deviceRepository = MainApplication.DIContainer.Resolve<IDeviceRepository>();
        }

        /** Adds a new Location point to the primitivesLayer
         *  Particularly used when show user_location_path
        */
        public void AddLocationPointToLayer(LayerPrimitives layerToDrawPoint, Observation observation, int deviceIndex)
        {
            GeoCoordinate geoCoord = new GeoCoordinate(observation.Location.Latitude, observation.Location.Longitude);
            // Points are drawn with size 3 in the device's solid color; the modulo keeps any
            // device index inside the table.
            layerToDrawPoint.AddPoint(geoCoord, 3, ColorsInt[deviceIndex % ColorsInt.Length]);
        }

        /** The latest user_location_path is shown by displaying a marker on the map
        */
        public MapMarker CreateLatestLocationMarker(Android.Content.Context context, Observation observation, int deviceIndex)
        {
            GeoCoordinate geoCoord = new GeoCoordinate(observation.Location.Latitude, observation.Location.Longitude);
            // The marker itself carries no device color; deviceIndex is accepted but not used
            // here.
            MapMarker latestLocation = new MapMarker(context, geoCoord);

            return latestLocation;
        }

        /** Connects all Location points from the list of observations with a PolyLine and adds it to the primitivesLayer
         **/
        public void AddPolyLineToLayer(LayerPrimitives layer, IEnumerable<Observation> locations, int deviceIndex)
        {
            // The sequence is lazy and is enumerated twice by the Zip below, so the observations
            // must not change while the lines are added.
            IEnumerable<GeoCoordinate> coords = locations.Select(observation => { return new GeoCoordinate(observation.Location.Latitude, observation.Location.Longitude); });
            // Pairs each coordinate with the next one, so n observations give n-1 segments; zero
            // or one observation draws no line.
            IEnumerable<(GeoCoordinate, GeoCoordinate)> tuples = coords.Zip(coords.Skip(1), (a, b) => (a, b));
            foreach ((GeoCoordinate begin, GeoCoordinate end) in tuples)
            {
                layer.AddLine(begin, end, 2, ColorsInt[deviceIndex % ColorsInt.Length]);
            }
        }

        /** Converts the meters to mapCoordinates to get the right size of the CircleMarker
         *  First it calculates how many meters there are for a degree in latitude
         *  The it calculates the y differenz between the real meters and the center
         */
        public void AddRangeIndicatorCirleToLayer(IProjection projection, LayerPrimitives layer, Observation observation, BluetoothRange range, int deviceIndex)
        {
            GeoCoordinate geoCoord = new GeoCoordinate(observation.Location.Latitude, observation.Location.Longitude);
            // The transparent table is indexed with the solid table's length, which is only
            // correct while both tables have the same size.
            layer.AddPoint(geoCoord, ConvertMetersToDisplayCoords((int)range, projection, geoCoord), ColorsTransparentInt[deviceIndex % ColorsInt.Length]);
        }

        // Constructs the text that goes along with a marker
        private string GetObservationString(Observation observation)
        {
            // Not called by any of the code shown; it assumes the repository finds a device for
            // the identifier.
            string name = _deviceRepository.GetModelById(observation.BluetoothIdentifier).Name;
            string values = "GPS Coordinates:" + observation.Location.Latitude + ", " + observation.Location.Longitude;
            return name + "\n" + values;
        }

        // Gets the right display coordinates from a approximate real distance
        private float ConvertMetersToDisplayCoords(int meters, IProjection projection, GeoCoordinate center)
        {
            // One degree of latitude is roughly 111 km, so meters / 111,000 is the offset in
            // degrees; 100 m gives about 0.0009 degrees.
            double offset = meters / 111000d;
            double latitude = center.Latitude + offset;
            double centerLat = projection.LatitudeToY(center.Latitude);
            double offsetLat = projection.LatitudeToY(latitude);
            // The radius is the vertical distance in projected units between the center and a
            // point shifted north by the offset; Abs keeps it positive either way.
            float dif = (float)Math.Abs(centerLat - offsetLat);

            return dif;
        }
    }
}
