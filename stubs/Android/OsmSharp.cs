// Stand-in for the OsmSharp map view that the app draws on (OsmSharp.Android.UI with the parts of
// OsmSharp.UI and OsmSharp.Math that it uses; no package of them is served). The view is a
// renderer: it records and prints what is drawn and fetches no tiles. The projection does the
// real Web Mercator arithmetic.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Android.Content;
using AndroidStandIn;
using OsmSharp.Math.Geo;
using OsmSharp.Math.Geo.Projections;
using OsmSharp.UI.Map.Layers;

namespace OsmSharp.Math.Geo
{
    public class GeoCoordinate
    {
        public GeoCoordinate(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }

        public double Longitude { get; }

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0:0.#####},{1:0.#####}", Latitude, Longitude);
    }
}

namespace OsmSharp.Math.Geo.Projections
{
    public interface IProjection
    {
        double LatitudeToY(double latitude);

        double LongitudeToX(double longitude);
    }

    /// <summary>
    /// Spherical Web Mercator (EPSG:3857) in meters.
    /// </summary>
    public class WebMercator : IProjection
    {
        private const double EarthRadius = 6378137;

        public double LatitudeToY(double latitude) =>
            EarthRadius * System.Math.Log(System.Math.Tan(System.Math.PI / 4 + latitude * System.Math.PI / 360));

        public double LongitudeToX(double longitude) => EarthRadius * longitude * System.Math.PI / 180;
    }
}

namespace OsmSharp.UI.Map.Layers
{
    public abstract class Layer
    {
    }

    public class LayerTile : Layer
    {
        public LayerTile(string tilesURL)
        {
        }
    }

    /// <summary>
    /// Points and lines on the map; a point's size and a line's width in display units.
    /// </summary>
    public class LayerPrimitives : Layer
    {
        internal readonly List<string> Drawn = new List<string>();

        /// <summary>
        /// The projection argument is dropped: points and lines are kept only as latitude,longitude
        /// text for printing, and nothing is projected or rendered as OsmSharp's layer would be.
        /// </summary>
        public LayerPrimitives(IProjection projection)
        {
        }

        public void AddPoint(GeoCoordinate coordinate, float sizePixels, int color) =>
            Drawn.Add(string.Format(CultureInfo.InvariantCulture, "point {0} size {1:0.##} colour #{2:x8}", coordinate, sizePixels, color));

        public void AddLine(GeoCoordinate point1, GeoCoordinate point2, float sizePixels, int color) =>
            Drawn.Add(string.Format(CultureInfo.InvariantCulture, "line {0} to {1} width {2:0.##} colour #{3:x8}", point1, point2, sizePixels, color));

        public void Clear() => Drawn.Clear();
    }
}

namespace OsmSharp.UI.Map
{
    public class Map
    {
        internal readonly List<Layer> Layers = new List<Layer>();

        public IProjection Projection { get; } = new WebMercator();

        public LayerTile AddLayerTile(string tilesURL)
        {
            var layer = new LayerTile(tilesURL);
            Layers.Add(layer);
            return layer;
        }

        public void AddLayer(Layer layer) => Layers.Add(layer);
    }
}

namespace OsmSharp.Android.UI
{
    public static class Native
    {
        public static void Initialize()
        {
        }
    }

    public class MapViewSurface : global::Android.Views.View
    {
        public MapViewSurface(Context context) : base(context)
        {
        }
    }

    public class MapMarker : global::Android.Views.View
    {
        public MapMarker(Context context, GeoCoordinate location) : base(context)
        {
            Location = location;
        }

        public GeoCoordinate Location { get; }
    }

    public class MapView : global::Android.Widget.FrameLayout
    {
        private readonly List<MapMarker> markers = new List<MapMarker>();

        /// <summary>
        /// The surface is dropped and the map properties are only stored for printing. OsmSharp's
        /// view draws the map on that surface.
        /// </summary>
        public MapView(Context context, MapViewSurface surface) : base(context)
        {
        }

        public float MapTilt { get; set; }
        public GeoCoordinate MapCenter { get; set; }
        public float MapZoom { get; set; }
        public bool MapAllowZoom { get; set; }
        public float MapMaxZoomLevel { get; set; }
        public float MapMinZoomLevel { get; set; }
        public OsmSharp.UI.Map.Map Map { get; set; }

        public void AddMarker(MapMarker marker) => markers.Add(marker);

        public void ClearMarkers() => markers.Clear();

        internal override void Describe(Screen screen)
        {
            screen.Line($"map centre {MapCenter} zoom {MapZoom}");
            screen.Indented(() =>
            {
                markers.ForEach(marker => screen.Line($"marker {marker.Location}"));
                foreach (var layer in Map?.Layers ?? new List<Layer>())
                {
                    (layer as LayerPrimitives)?.Drawn.ForEach(screen.Line);
                }
            });
        }
    }
}
