/* Stand-in for Google Play services' Android.Gms.Common, Android.Gms.Maps and
 * Android.Gms.Maps.Model (not served): availability from the host; a GoogleMap that keeps its map
 * type, UI settings, camera and markers and raises CameraChange when the camera moves; the map
 * fragment hands its map to GetMapAsync callers once its view exists. SimulateUserCameraMove and
 * SimulateMyLocation let the host driver play the user's pan and the GPS. */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Host;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Android.Gms.Common
{
    public class ConnectionResult : Java.Lang.Object
    {
        public const int Success = 0;
        public const int ServiceMissing = 1;
        public const int ServiceVersionUpdateRequired = 2;
        public const int ServiceDisabled = 3;
        public const int ServiceInvalid = 9;
    }

    public class GoogleApiAvailability : Java.Lang.Object
    {
        private GoogleApiAvailability()
        {
        }

        public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();

        /// <summary>
        /// The context is ignored and the result is whatever the host's status holds, whereas the
        /// real class checks the services installed on the device.
        /// </summary>
        public int IsGooglePlayServicesAvailable(Context context)
        {
            return AndroidHost.GooglePlayServicesStatus;
        }

        public bool IsUserResolvableError(int errorCode)
        {
            return errorCode == ConnectionResult.ServiceMissing
                || errorCode == ConnectionResult.ServiceVersionUpdateRequired
                || errorCode == ConnectionResult.ServiceDisabled
                || errorCode == ConnectionResult.ServiceInvalid;
        }

        /// <summary>
        /// Only the five codes declared on the ConnectionResult here have names; any other code,
        /// including ones the real class names, comes back as UNKNOWN_ERROR_CODE(n).
        /// </summary>
        public string GetErrorString(int errorCode)
        {
            switch (errorCode)
            {
                case ConnectionResult.Success:
                    return "SUCCESS";
                case ConnectionResult.ServiceMissing:
                    return "SERVICE_MISSING";
                case ConnectionResult.ServiceVersionUpdateRequired:
                    return "SERVICE_VERSION_UPDATE_REQUIRED";
                case ConnectionResult.ServiceDisabled:
                    return "SERVICE_DISABLED";
                case ConnectionResult.ServiceInvalid:
                    return "SERVICE_INVALID";
                default:
                    return "UNKNOWN_ERROR_CODE(" + errorCode + ")";
            }
        }

        /// <summary>
        /// The requestCode is ignored, and the dialog only shows a title and the error's name with
        /// no action. The real dialog offers to resolve the error and reports back with that
        /// requestCode.
        /// </summary>
        public Dialog GetErrorDialog(Activity activity, int errorCode, int requestCode)
        {
            var dialog = new Android.App.AlertDialog(activity);
            dialog.SetTitle("Google Play services");
            dialog.SetMessage(GetErrorString(errorCode));
            return dialog;
        }
    }
}

namespace Android.Gms.Maps.Model
{
    public class LatLng : Java.Lang.Object
    {
        public LatLng(double latitude, double longitude)
        {
            Latitude = Math.Max(-90, Math.Min(90, latitude));
            // Longitude is stored as given, so 190 stays 190. The real LatLng wraps longitude into
            // the range from -180 up to 180.
            Longitude = longitude;
        }

        public double Latitude { get; }

        public double Longitude { get; }

        public override string ToString()
        {
            return FormattableString.Invariant($"lat/lng: ({Latitude},{Longitude})");
        }
    }

    public class CameraPosition : Java.Lang.Object
    {
        /// <summary>
        /// All four values are stored as given. The real class rejects a tilt outside 0 to 90 and
        /// brings the bearing into 0 to 360.
        /// </summary>
        public CameraPosition(LatLng target, float zoom, float tilt, float bearing)
        {
            Target = target;
            Zoom = zoom;
            Tilt = tilt;
            Bearing = bearing;
        }

        public LatLng Target { get; }

        public float Zoom { get; }

        public float Tilt { get; }

        public float Bearing { get; }
    }

    public class BitmapDescriptor : Java.Lang.Object
    {
        internal BitmapDescriptor(Bitmap bitmap, int resourceId)
        {
            Bitmap = bitmap;
            ResourceId = resourceId;
        }

        public Bitmap Bitmap { get; }

        public int ResourceId { get; }
    }

    public static class BitmapDescriptorFactory
    {
        public static BitmapDescriptor FromBitmap(Bitmap image)
        {
            return new BitmapDescriptor(image, 0);
        }
    }

    public sealed class MarkerOptions : Java.Lang.Object
    {
        public LatLng Position { get; private set; }

        public string Title { get; private set; }

        public string Snippet { get; private set; }

        public BitmapDescriptor Icon { get; private set; }

        public bool IsDraggable { get; private set; }

        public float AnchorU { get; private set; } = 0.5f;

        public float AnchorV { get; private set; } = 1f;

        public MarkerOptions SetPosition(LatLng latlng)
        {
            Position = latlng;
            return this;
        }

        public MarkerOptions SetTitle(string title)
        {
            Title = title;
            return this;
        }

        public MarkerOptions SetIcon(BitmapDescriptor icon)
        {
            Icon = icon;
            return this;
        }

        public MarkerOptions Draggable(bool draggable)
        {
            IsDraggable = draggable;
            return this;
        }

        public MarkerOptions Anchor(float u, float v)
        {
            AnchorU = u;
            AnchorV = v;
            return this;
        }
    }

    public sealed class Marker : Java.Lang.Object
    {
        private readonly Maps.GoogleMap _map;

        internal Marker(Maps.GoogleMap map, MarkerOptions options)
        {
            _map = map;
            // A marker added without a position lands at (0,0) here. The real map refuses
            // MarkerOptions that have no position.
            Position = options.Position ?? new LatLng(0, 0);
            Title = options.Title;
            Snippet = options.Snippet;
            Icon = options.Icon;
            Draggable = options.IsDraggable;
        }

        public LatLng Position { get; set; }

        public string Title { get; set; }

        public string Snippet { get; set; }

        public BitmapDescriptor Icon { get; private set; }

        public bool Draggable { get; set; }

        public bool Visible { get; set; } = true;

        public void SetIcon(BitmapDescriptor icon)
        {
            Icon = icon;
        }

        public void Remove()
        {
            _map.RemoveMarker(this);
        }
    }
}

namespace Android.Gms.Maps
{
    using Android.Gms.Maps.Model;

    public interface IOnMapReadyCallback : IJavaObject
    {
        void OnMapReady(GoogleMap googleMap);
    }

    public sealed class CameraUpdate : Java.Lang.Object
    {
        internal CameraUpdate(LatLng target, float? zoom, CameraPosition position)
        {
            Target = target;
            Zoom = zoom;
            Position = position;
        }

        internal LatLng Target { get; }

        internal float? Zoom { get; }

        internal CameraPosition Position { get; }

        internal CameraPosition Apply(CameraPosition current)
        {
            if (Position != null)
            {
                return Position;
            }

            return new CameraPosition(Target ?? current.Target, Zoom ?? current.Zoom, current.Tilt, current.Bearing);
        }
    }

    public static class CameraUpdateFactory
    {
        public static CameraUpdate NewLatLng(LatLng latLng)
        {
            return new CameraUpdate(latLng, null, null);
        }

        public static CameraUpdate NewLatLngZoom(LatLng latLng, float zoom)
        {
            return new CameraUpdate(latLng, zoom, null);
        }
    }

    public sealed class UiSettings : Java.Lang.Object
    {
        public bool TiltGesturesEnabled { get; set; } = true;

        public bool RotateGesturesEnabled { get; set; } = true;

        public bool MapToolbarEnabled { get; set; } = true;
    }

    public sealed class GoogleMap : Java.Lang.Object
    {
        public const int MapTypeNone = 0;
        public const int MapTypeNormal = 1;
        public const int MapTypeSatellite = 2;
        public const int MapTypeTerrain = 3;
        public const int MapTypeHybrid = 4;

        private readonly List<Marker> _markers = new List<Marker>();

        internal GoogleMap()
        {
            CameraPosition = new CameraPosition(new LatLng(0, 0), 2, 0, 0);
        }

        public event EventHandler<CameraChangeEventArgs> CameraChange;

        public event EventHandler<MyLocationChangeEventArgs> MyLocationChange;

        public int MapType { get; set; } = MapTypeNormal;

        public UiSettings UiSettings { get; } = new UiSettings();

        /// <summary>
        /// Setting this needs no location permission here, while the real map throws a
        /// SecurityException without it.
        /// </summary>
        public bool MyLocationEnabled { get; set; }

        public CameraPosition CameraPosition { get; private set; }

        /// <summary>Stand-in only: the markers on the map.</summary>
        public IReadOnlyList<Marker> Markers => _markers.ToArray();

        /// <summary>Stand-in only: the last position reported to MyLocationChange.</summary>
        public Android.Locations.Location MyLocation { get; private set; }

        public Marker AddMarker(MarkerOptions options)
        {
            var marker = new Marker(this, options);
            _markers.Add(marker);
            return marker;
        }

        internal void RemoveMarker(Marker marker)
        {
            _markers.Remove(marker);
        }

        public void Clear()
        {
            _markers.Clear();
        }

        public void MoveCamera(CameraUpdate update)
        {
            SetCamera(update.Apply(CameraPosition));
        }

        /// <summary>The animation ends at once.</summary>
        public void AnimateCamera(CameraUpdate update)
        {
            SetCamera(update.Apply(CameraPosition));
        }

        /// <summary>Stand-in only: the user pans (and zooms) the map.</summary>
        public void SimulateUserCameraMove(LatLng target, float? zoom = null)
        {
            SetCamera(new CameraPosition(target, zoom ?? CameraPosition.Zoom, CameraPosition.Tilt, CameraPosition.Bearing));
        }

        /// <summary>Stand-in only: the GPS reports a position; raised only while MyLocationEnabled.</summary>
        public void SimulateMyLocation(double latitude, double longitude, float accuracy = 5f)
        {
            if (!MyLocationEnabled)
            {
                return;
            }

            MyLocation = new Android.Locations.Location("gps") { Latitude = latitude, Longitude = longitude, Accuracy = accuracy };
            MyLocationChange?.Invoke(this, new MyLocationChangeEventArgs(MyLocation));
        }

        private void SetCamera(CameraPosition position)
        {
            CameraPosition = position;
            CameraChange?.Invoke(this, new CameraChangeEventArgs(position));
        }

        public class CameraChangeEventArgs : EventArgs
        {
            public CameraChangeEventArgs(CameraPosition position)
            {
                Position = position;
            }

            public CameraPosition Position { get; }
        }

        public class MyLocationChangeEventArgs : EventArgs
        {
            public MyLocationChangeEventArgs(Android.Locations.Location location)
            {
                Location = location;
            }

            public Android.Locations.Location Location { get; }
        }
    }

    /// <summary>The map's view; GetMapAsync callers get the map once the view exists (posted to the UI thread).</summary>
    public class MapView : FrameLayout
    {
        private readonly GoogleMap _map = new GoogleMap();

        public MapView(Context context)
            : base(context)
        {
        }

        public MapView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        public GoogleMap Map => _map;

        public void GetMapAsync(IOnMapReadyCallback callback)
        {
            // The callback is posted whatever the view's lifecycle state and from any thread. The
            // real MapView must be called on the main thread and gives out its map only after
            // OnCreate has been forwarded to it.
            AndroidHost.RunOnUiThread(() => callback.OnMapReady(_map));
        }
    }

    public class SupportMapFragment : Android.Support.V4.App.Fragment
    {
        private readonly List<IOnMapReadyCallback> _pending = new List<IOnMapReadyCallback>();
        private MapView _mapView;

        public SupportMapFragment()
        {
        }

        protected SupportMapFragment(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public static SupportMapFragment NewInstance()
        {
            return new SupportMapFragment();
        }

        /// <summary>Stand-in only: the map, once the fragment's view exists.</summary>
        public GoogleMap Map => _mapView?.Map;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            _mapView = new MapView(Activity);
            return _mapView;
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            var pending = _pending.ToArray();
            _pending.Clear();
            foreach (var callback in pending)
            {
                _mapView.GetMapAsync(callback);
            }
        }

        public void GetMapAsync(IOnMapReadyCallback callback)
        {
            if (_mapView != null)
            {
                _mapView.GetMapAsync(callback);
            }
            else
            {
                _pending.Add(callback);
            }
        }
    }
}
