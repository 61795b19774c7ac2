// Stand-in of Google Play services (maps, fused location, places) and of Android's location and
// sensor services for running the app off-device: the map is a model (camera, markers, info
// window), locations come from the device's GPS, places from places.json, heading from the device.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.Gms.Common;
using Android.Gms.Common.Apis;
using Android.Gms.Maps.Model;
using Android.OS;
using Android.Views;
using Newtonsoft.Json.Linq;

namespace Android.Locations
{
    public enum Availability { OutOfService = 0, TemporarilyUnavailable = 1, Available = 2 }

    public interface ILocationListener
    {
        void OnLocationChanged(Location location);
        void OnProviderDisabled(string provider);
        void OnProviderEnabled(string provider);
        void OnStatusChanged(string provider, Availability status, Bundle extras);
    }

    public class Location : Java.Lang.Object
    {
        public Location(string provider) { }

        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double Altitude { get; set; }

        // Great-circle distance in metres (mean earth radius).
        public static void DistanceBetween(double startLatitude, double startLongitude, double endLatitude, double endLongitude, float[] results)
        {
            double ToRadians(double degrees) => degrees * Math.PI / 180;
            double dLat = ToRadians(endLatitude - startLatitude), dLng = ToRadians(endLongitude - startLongitude);
            double a = Math.Pow(Math.Sin(dLat / 2), 2) + Math.Cos(ToRadians(startLatitude)) * Math.Cos(ToRadians(endLatitude)) * Math.Pow(Math.Sin(dLng / 2), 2);
            // Only results[0] is written. Android also writes the initial and final bearings to
            // results[1] and results[2] when the array is long enough, and it measures on the
            // WGS84 ellipsoid, so its distances differ slightly from this sphere.
            results[0] = (float)(6371008.8 * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a)));
        }
    }

    public class LocationManager : Java.Lang.Object
    {
        public const string GpsProvider = "gps";
        public const string NetworkProvider = "network";

        /// <summary>
        /// The provider is ignored, so gps and network both report the device's single location
        /// switch.
        /// </summary>
        public bool IsProviderEnabled(string provider) => Device.Current.LocationOn;
    }
}

namespace Android.Hardware
{
    public enum SensorType { RotationVector = 11 }
    public enum SensorStatus { Unreliable = 0, AccuracyHigh = 3 }
    public enum SensorDelay { Ui = 2 }

    public interface ISensorEventListener
    {
        void OnAccuracyChanged(Sensor sensor, SensorStatus accuracy);
        void OnSensorChanged(SensorEvent e);
    }

    public class Sensor : Java.Lang.Object
    {
        public SensorType Type { get; set; }
    }

    public class SensorEvent : Java.Lang.Object
    {
        public Sensor Sensor { get; set; }
        public IList<float> Values { get; set; }
    }

    public class SensorManager : Java.Lang.Object
    {
        static readonly Dictionary<ISensorEventListener, Action<float>> listeners = new Dictionary<ISensorEventListener, Action<float>>();

        /// <summary>
        /// Always returns a sensor, whereas Android returns null when the device has none of that
        /// type.
        /// </summary>
        public Sensor GetDefaultSensor(SensorType type) => new Sensor { Type = type };

        // The device's heading (clockwise from north) as a rotation vector: a turn about the z axis.
        public bool RegisterListener(ISensorEventListener listener, Sensor sensor, SensorDelay rate)
        {
            UnregisterListener(listener);
            listeners[listener] = heading =>
            {
                // The rate is ignored, and events come only when the device heading changes. Only
                // a turn about z is sent, so pitch and roll stay zero. Heading 90 gives half =
                // -π/4 and values (0, 0, -0.707, 0.707), which GetRotationMatrixFromVector and
                // GetOrientation turn back into an azimuth of π/2.
                double half = -heading * Math.PI / 360;
                listener.OnSensorChanged(new SensorEvent { Sensor = sensor, Values = new[] { 0f, 0f, (float)Math.Sin(half), (float)Math.Cos(half) } });
            };
            Device.Current.HeadingChanged += listeners[listener];
            return true;
        }

        public void UnregisterListener(ISensorEventListener listener)
        {
            if (listeners.Remove(listener, out var handler)) { Device.Current.HeadingChanged -= handler; }
        }

        public static bool GetRotationMatrixFromVector(float[] R, float[] rotationVector)
        {
            float q1 = rotationVector[0], q2 = rotationVector[1], q3 = rotationVector[2];
            float q0 = rotationVector.Length > 3 ? rotationVector[3] : (float)Math.Sqrt(Math.Max(0, 1 - q1 * q1 - q2 * q2 - q3 * q3));
            float[] m =
            {
                1 - 2 * q2 * q2 - 2 * q3 * q3, 2 * q1 * q2 - 2 * q3 * q0, 2 * q1 * q3 + 2 * q2 * q0,
                2 * q1 * q2 + 2 * q3 * q0, 1 - 2 * q1 * q1 - 2 * q3 * q3, 2 * q2 * q3 - 2 * q1 * q0,
                2 * q1 * q3 - 2 * q2 * q0, 2 * q2 * q3 + 2 * q1 * q0, 1 - 2 * q1 * q1 - 2 * q2 * q2
            };
            int size = R.Length == 16 ? 4 : 3;
            Array.Clear(R, 0, R.Length);
            for (int row = 0; row < 3; row++)
            {
                for (int col = 0; col < 3; col++) { R[row * size + col] = m[row * 3 + col]; }
            }
            if (size == 4) { R[15] = 1; }
            return true;
        }

        public static float[] GetOrientation(float[] R, float[] values)
        {
            int size = R.Length == 16 ? 4 : 3;
            values[0] = (float)Math.Atan2(R[1], R[size + 1]);
            values[1] = (float)Math.Asin(-R[2 * size + 1]);
            values[2] = (float)Math.Atan2(-R[2 * size], R[2 * size + 2]);
            return values;
        }
    }

    // Magnetic declination from a dipole model: the angle at the point between true north and
    // the direction of the geomagnetic north pole (80.7 N, 72.7 W).
    public class GeomagneticField : Java.Lang.Object
    {
        public GeomagneticField(float gdLatitudeDeg, float gdLongitudeDeg, float altitudeMeters, long timeMillis)
        {
            double ToRadians(double degrees) => degrees * Math.PI / 180;
            // Altitude and time are ignored here; Android uses the World Magnetic Model, which
            // depends on both, so its declination differs from this one.
            double lat = ToRadians(gdLatitudeDeg), poleLat = ToRadians(80.7), dLng = ToRadians(-72.7 - gdLongitudeDeg);
            double y = Math.Sin(dLng) * Math.Cos(poleLat);
            double x = Math.Cos(lat) * Math.Sin(poleLat) - Math.Sin(lat) * Math.Cos(poleLat) * Math.Cos(dLng);
            Declination = (float)(Math.Atan2(y, x) * 180 / Math.PI);
        }

        public float Declination { get; }
    }
}

namespace Android.Gms.Common
{
    public class ConnectionResult : Java.Lang.Object
    {
        public const int Success = 0;
    }

    public class GoogleApiAvailability : Java.Lang.Object
    {
        public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();

        /// <summary>
        /// Always Success, whereas Android reports codes such as SERVICE_MISSING when Play services
        /// is absent or outdated.
        /// </summary>
        public int IsGooglePlayServicesAvailable(Context context) => ConnectionResult.Success;
        public bool IsUserResolvableError(int errorCode) => false;
        public string GetErrorString(int errorCode) => "SERVICE_MISSING";
    }
}

namespace Android.Gms.Common.Data
{
    public abstract class AbstractDataBuffer : Java.Lang.Object
    {
        public Android.Gms.Common.Apis.Statuses Status { get; } = new Android.Gms.Common.Apis.Statuses();
        public void Release() { }
    }
}

namespace Android.Gms.Common.Apis
{
    public class Api : Java.Lang.Object { }

    public class Statuses : Java.Lang.Object
    {
        public bool IsSuccess => true;
        public string StatusMessage => null;
    }

    public interface IPendingResult
    {
        void SetResultCallback<T>(Action<T> callback);
    }

    // A result computed at once and handed to the callback on the UI thread.
    public class PendingResult : Java.Lang.Object, IPendingResult
    {
        readonly object result;

        public PendingResult(object result) { this.result = result; }

        public void SetResultCallback<T>(Action<T> callback) => Device.Current.Loop.Post(() => callback((T)result));
    }

    public class GoogleApiClient : Java.Lang.Object
    {
        public interface IConnectionCallbacks
        {
            void OnConnected(Bundle connectionHint);
            void OnConnectionSuspended(int cause);
        }

        public interface IOnConnectionFailedListener
        {
            void OnConnectionFailed(ConnectionResult result);
        }

        public class Builder
        {
            readonly GoogleApiClient client = new GoogleApiClient();

            public Builder(Context context) { }

            public Builder(Context context, IConnectionCallbacks callbacks, IOnConnectionFailedListener listener)
            {
                AddConnectionCallbacks(callbacks);
            }

            public Builder AddConnectionCallbacks(IConnectionCallbacks callbacks) { client.callbacks.Add(callbacks); return this; }
            /// <summary>
            /// The listener is dropped, so OnConnectionFailed is never called here, while a real
            /// connection can fail.
            /// </summary>
            public Builder AddOnConnectionFailedListener(IOnConnectionFailedListener listener) => this;
            public Builder AddApi(Api api) => this;
            public GoogleApiClient Build() => client;
        }

        readonly List<IConnectionCallbacks> callbacks = new List<IConnectionCallbacks>();

        public bool IsConnected { get; private set; }

        public void Connect()
        {
            // Connecting never fails here: each added callback gets OnConnected on a later turn of
            // the UI loop.
            Device.Current.Loop.Post(() =>
            {
                if (IsConnected) { return; }
                IsConnected = true;
                callbacks.ForEach(c => c.OnConnected(null));
            });
        }

        public void Disconnect() => IsConnected = false;
    }
}

namespace Android.Gms.Location
{
    using Android.Locations;

    public class LocationRequest : Java.Lang.Object
    {
        /// <summary>
        /// The three setters ignore their values, so updates follow the device's GPS changes
        /// whatever the priority or interval.
        /// </summary>
        public LocationRequest SetPriority(int priority) => this;
        public LocationRequest SetFastestInterval(long millis) => this;
        public LocationRequest SetInterval(long millis) => this;
    }

    public static class LocationServices
    {
        public static Api API { get; } = new Api();
        public static FusedLocationProviderApi FusedLocationApi { get; } = new FusedLocationProviderApi();
    }

    public class FusedLocationProviderApi
    {
        readonly Dictionary<ILocationListener, Action<double, double>> listeners = new Dictionary<ILocationListener, Action<double, double>>();

        static Location At(double latitude, double longitude) => new Location("fused") { Latitude = latitude, Longitude = longitude };

        // The device's GPS position, a new object each time; null while location is off.
        public Location GetLastLocation(GoogleApiClient client) => Device.Current.LocationOn ? At(Device.Current.Latitude, Device.Current.Longitude) : null;

        /// <summary>
        /// The client is not checked here, whereas Play services throws when the client is not
        /// connected yet.
        /// </summary>
        public IPendingResult RequestLocationUpdates(GoogleApiClient client, LocationRequest request, ILocationListener listener)
        {
            RemoveListener(listener);
            listeners[listener] = (latitude, longitude) => { if (Device.Current.LocationOn) { listener.OnLocationChanged(At(latitude, longitude)); } };
            Device.Current.GpsChanged += listeners[listener];
            return new PendingResult(new Statuses());
        }

        public Task RemoveLocationUpdates(GoogleApiClient client, ILocationListener listener)
        {
            RemoveListener(listener);
            return Task.CompletedTask;
        }

        void RemoveListener(ILocationListener listener)
        {
            if (listeners.Remove(listener, out var handler)) { Device.Current.GpsChanged -= handler; }
        }
    }
}

namespace Android.Gms.Location.Places
{
    using Android.Gms.Common.Data;

    public class AutocompleteFilter : Java.Lang.Object
    {
        public const int TypeFilterGeocode = 1007;

        public class Builder
        {
            public Builder SetTypeFilter(int typeFilter) => this;
            public AutocompleteFilter Build() => new AutocompleteFilter();
        }
    }

    public interface IAutocompletePrediction
    {
        string PlaceId { get; }
        string GetPrimaryTextFormatted(Android.Text.Style.CharacterStyle characterStyle);
        string GetSecondaryTextFormatted(Android.Text.Style.CharacterStyle characterStyle);
    }

    public interface IPlace
    {
        LatLng LatLng { get; }
    }

    // A place of places.json: an address, its district and city, and its position.
    public class Place : Java.Lang.Object, IAutocompletePrediction, IPlace
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Area { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }

        public string PlaceId => Id;
        public LatLng LatLng => new LatLng(Latitude, Longitude);
        /// <summary>
        /// The style is ignored and a plain string is returned; Android returns text with the
        /// matched parts styled.
        /// </summary>
        public string GetPrimaryTextFormatted(Android.Text.Style.CharacterStyle characterStyle) => Name;
        public string GetSecondaryTextFormatted(Android.Text.Style.CharacterStyle characterStyle) => Area;
    }

    public class AutocompletePredictionBuffer : AbstractDataBuffer
    {
        internal List<Place> Places { get; set; }
        public int Count => Places.Count;
        public Java.Lang.Object Get(int index) => Places[index];
    }

    public class PlaceBuffer : AbstractDataBuffer, IEnumerable
    {
        internal List<Place> Places { get; set; }
        public int Count => Places.Count;
        public IEnumerator GetEnumerator() => Places.GetEnumerator();
    }

    public static class PlacesClass
    {
        public static Api GEO_DATA_API { get; } = new Api();
        public static GeoDataApi GeoDataApi { get; } = new GeoDataApi();
    }

    public class GeoDataApi
    {
        static List<Place> places;

        static List<Place> Places => places ??= JArray.Parse(File.ReadAllText(Path.Combine(Path.GetDirectoryName(typeof(GeoDataApi).Assembly.Location), "places.json"))).ToObject<List<Place>>();

        static string Fold(string text) => new string(text.Normalize(System.Text.NormalizationForm.FormD).Where(c => CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark).ToArray()).ToLowerInvariant();

        // Places whose words start with every typed word, inside the bounds first.
        public IPendingResult GetAutocompletePredictions(GoogleApiClient client, string query, LatLngBounds bounds, AutocompleteFilter filter)
        {
            var typed = Fold(query).Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
            var matches = Places.Where(p =>
            {
                var words = Fold(p.Name + " " + p.Area).Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
                return typed.All(t => words.Any(w => w.StartsWith(t)));
            }).OrderBy(p => bounds.Contains(p.LatLng) ? 0 : 1).Take(5).ToList();
            return new PendingResult(new AutocompletePredictionBuffer { Places = matches });
        }

        public IPendingResult GetPlaceById(GoogleApiClient client, params string[] placeIds)
        {
            return new PendingResult(new PlaceBuffer { Places = Places.Where(p => placeIds.Contains(p.Id)).ToList() });
        }
    }
}

namespace Android.Gms.Maps.Model
{
    public class LatLng : Java.Lang.Object
    {
        public LatLng(double latitude, double longitude) { Latitude = latitude; Longitude = longitude; }
        public double Latitude { get; }
        public double Longitude { get; }
    }

    public class LatLngBounds : Java.Lang.Object
    {
        public class Builder
        {
            readonly List<LatLng> points = new List<LatLng>();

            public Builder Include(LatLng point) { points.Add(point); return this; }

            /// <summary>
            /// Longitude uses a plain min and max, so points on both sides of the 180° meridian
            /// give bounds that span the long way round. Android's builder picks the narrower span,
            /// and its Contains handles such wrapped bounds.
            /// </summary>
            public LatLngBounds Build() => new LatLngBounds(
                new LatLng(points.Min(p => p.Latitude), points.Min(p => p.Longitude)),
                new LatLng(points.Max(p => p.Latitude), points.Max(p => p.Longitude)));
        }

        public LatLngBounds(LatLng southwest, LatLng northeast) { Southwest = southwest; Northeast = northeast; }

        public LatLng Southwest { get; }
        public LatLng Northeast { get; }
        public LatLng Center => new LatLng((Southwest.Latitude + Northeast.Latitude) / 2, (Southwest.Longitude + Northeast.Longitude) / 2);

        public bool Contains(LatLng point) => point.Latitude >= Southwest.Latitude && point.Latitude <= Northeast.Latitude
            && point.Longitude >= Southwest.Longitude && point.Longitude <= Northeast.Longitude;
    }

    public class CameraPosition : Java.Lang.Object
    {
        public class Builder
        {
            LatLng target;
            float zoom, bearing;

            public Builder() { }
            public Builder(CameraPosition camera) { target = camera.Target; zoom = camera.Zoom; bearing = camera.Bearing; }

            public Builder Target(LatLng location) { target = location; return this; }
            public Builder Zoom(float zoom) { this.zoom = zoom; return this; }
            public Builder Bearing(float bearing) { this.bearing = bearing; return this; }
            public CameraPosition Build() => new CameraPosition(target, zoom, bearing);
        }

        public CameraPosition(LatLng target, float zoom, float bearing) { Target = target; Zoom = zoom; Bearing = bearing; }

        public LatLng Target { get; }
        public float Zoom { get; }
        public float Bearing { get; }
    }

    public class BitmapDescriptor : Java.Lang.Object
    {
        public float Hue { get; set; }
    }

    public static class BitmapDescriptorFactory
    {
        public const float HueRed = 0f;
        public const float HueGreen = 120f;
        public const float HueAzure = 210f;

        public static BitmapDescriptor DefaultMarker(float hue) => new BitmapDescriptor { Hue = hue };
    }

    public class MarkerOptions : Java.Lang.Object
    {
        public LatLng Position { get; private set; }
        public string Title { get; private set; }

        public MarkerOptions SetPosition(LatLng position) { Position = position; return this; }
        public MarkerOptions SetTitle(string title) { Title = title; return this; }
    }

    public class Marker : Java.Lang.Object
    {
        public LatLng Position { get; set; }
        public string Title { get; set; }
        public float Hue { get; private set; } = BitmapDescriptorFactory.HueRed;
        public string HueName => Hue == BitmapDescriptorFactory.HueAzure ? "azure" : Hue == BitmapDescriptorFactory.HueGreen ? "green" : Hue == BitmapDescriptorFactory.HueRed ? "red" : Hue.ToString(CultureInfo.InvariantCulture);

        public void SetIcon(BitmapDescriptor icon) => Hue = icon.Hue;
    }
}

namespace Android.Gms.Maps
{
    using Android.Gms.Maps.Model;

    public interface IOnMapReadyCallback
    {
        void OnMapReady(GoogleMap googleMap);
    }

    public class CameraUpdate : Java.Lang.Object
    {
        internal Func<CameraPosition, CameraPosition> Apply { get; set; }
    }

    public static class CameraUpdateFactory
    {
        public static CameraUpdate NewCameraPosition(CameraPosition camera) => new CameraUpdate { Apply = old => camera };
        public static CameraUpdate NewLatLng(LatLng latLng) => new CameraUpdate { Apply = old => new CameraPosition(latLng, old.Zoom, old.Bearing) };

        // Centre on the bounds, zoomed so that they fit a phone screen (a 256-pixel tile per zoom step).
        public static CameraUpdate NewLatLngBounds(LatLngBounds bounds, int padding) => new CameraUpdate
        {
            Apply = old =>
            {
                double span = Math.Max(bounds.Northeast.Latitude - bounds.Southwest.Latitude, bounds.Northeast.Longitude - bounds.Southwest.Longitude);
                // Android fits the bounds to the map view's size in pixels and throws if the map
                // is not laid out yet; here no view size is used. With padding 0 and a span of
                // 0.01, zoom = log2(129600 / 256 / 0.01) = log2(50625) ≈ 15.6.
                float zoom = span <= 0 ? 21 : (float)Math.Min(21, Math.Log2(360 * (360 - 2 * padding / 2.0) / 256 / span));
                return new CameraPosition(bounds.Center, zoom, old.Bearing);
            }
        };
    }

    public class UiSettings : Java.Lang.Object
    {
        public bool ZoomControlsEnabled { get; set; }
    }

    public class GoogleMap : Java.Lang.Object
    {
        public interface IInfoWindowAdapter
        {
            View GetInfoWindow(Marker marker);
            View GetInfoContents(Marker marker);
        }

        public interface ICancelableCallback
        {
            void OnCancel();
            void OnFinish();
        }

        public class CameraChangeEventArgs : EventArgs { }

        public class InfoWindowClickEventArgs : EventArgs
        {
            public InfoWindowClickEventArgs(Marker marker) { Marker = marker; }
            public Marker Marker { get; }
        }

        IInfoWindowAdapter infoWindowAdapter;

        public CameraPosition CameraPosition { get; private set; } = new CameraPosition(new LatLng(0, 0), 2, 0);
        public UiSettings UiSettings { get; } = new UiSettings();
        public bool MyLocationEnabled { get; set; }
        public List<Marker> Markers { get; } = new List<Marker>();
        public View InfoWindow { get; private set; }

        public event EventHandler<CameraChangeEventArgs> CameraChange;
        public event EventHandler<InfoWindowClickEventArgs> InfoWindowClick;

        public void SetInfoWindowAdapter(IInfoWindowAdapter adapter) => infoWindowAdapter = adapter;

        public void MoveCamera(CameraUpdate update)
        {
            CameraPosition = update.Apply(CameraPosition);
            CameraChange?.Invoke(this, new CameraChangeEventArgs());
        }

        public void AnimateCamera(CameraUpdate update) => AnimateCamera(update, null);

        // The animation ends on a later turn of the UI thread.
        public void AnimateCamera(CameraUpdate update, ICancelableCallback callback)
        {
            // No frames are drawn here, and OnCancel is never called, because nothing can
            // interrupt the move.
            Device.Current.Loop.Post(() =>
            {
                MoveCamera(update);
                callback?.OnFinish();
            });
        }

        public Marker AddMarker(MarkerOptions options)
        {
            var marker = new Marker { Position = options.Position, Title = options.Title };
            Markers.Add(marker);
            return marker;
        }

        public void Clear()
        {
            Markers.Clear();
            InfoWindow = null;
        }

        internal void ShowInfoWindow(int index) => InfoWindow = infoWindowAdapter?.GetInfoWindow(Markers[index]) ?? infoWindowAdapter?.GetInfoContents(Markers[index]);

        internal void ClickInfoWindow(int index) => InfoWindowClick?.Invoke(this, new InfoWindowClickEventArgs(Markers[index]));
    }

    // The view of the map fragment, holding its GoogleMap.
    public class MapView : Android.Widget.FrameLayout
    {
        public MapView(Context context) : base(context) { }
        public GoogleMap Map { get; } = new GoogleMap();
    }

    public class SupportMapFragment : Android.Support.V4.App.Fragment
    {
        MapView mapView;

        public static SupportMapFragment NewInstance() => new SupportMapFragment();

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => mapView ??= new MapView(Activity);

        public void GetMapAsync(IOnMapReadyCallback callback)
        {
            Device.Current.Loop.Post(() =>
            {
                mapView ??= new MapView(Activity);
                callback.OnMapReady(mapView.Map);
            });
        }
    }
}
