/*
 * Lets the user pick a location on a full-width map dialog and save it into the view model. The
 * camera's target becomes NmtLocation, the latitude and longitude labels follow every camera move,
 * and my-location fixes go to GpsLocation. Setup runs in order: OnCreate sets the style and
 * subscribes to connectivity, OnCreateView builds the views and the map-ready callback, and
 * OnActivityCreated finds or adds the map child fragment and requests the map; OnResume retries
 * the request. Save and Discard both dismiss the dialog and then run their command, and the
 * connectivity subscription toggles only the Save button.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Text.Method;
using Android.Views;
using Android.Widget;
using PRIROLOR.TELLERA.NoiseSentinel.OpenApi.CoreContracts.V1;
using Cheesebaron.MvxPlugins.Connectivity;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platform;
using MvvmCross.Platform.UI;
using SetupCompanion.Core.ViewModels;
using Android.Graphics.Drawables;
using MvvmCross.Droid.Support.V7.AppCompat;
using Android.Support.Graphics.Drawable;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using SetupCompanion.Core.Resources;
using SetupCompanion.Droid.CustomDrawables;
using MvvmCross.Droid.Support.V7.Fragging.Fragments;
using MvvmCross.Platform.WeakSubscription;
using System.ComponentModel;

namespace SetupCompanion.Droid.Views.Fragments
{
    public class LocationDialogFragment : NMTSetupDialogFragment<LocationViewModel>
    {
        View _crosshairView;
        TextView _latTextView;
        TextView _lonTextView;
        /// <summary>
        /// Starts false, so the first camera change this fragment sees is skipped. Every later
        /// change, including user pans, writes NmtLocation.
        /// </summary>
        Boolean _nextCameraChangeIsManual;
        /// <summary>
        /// One callback object is reused by every GetMapAsync request.
        /// </summary>
        MyOnMapReady _mapReady;
        GoogleMap _map;
        /// <summary>
        /// True while a GetMapAsync request is pending, so the calls from OnActivityCreated and
        /// OnResume do not both request the map.
        /// </summary>
        Boolean _gettingMap;
        private IDisposable _connectionChangedSubscription;
        private IConnectivity _connectivity;
        private Button _saveButton;
        private Button _discardButton;

        public override void OnStart()
        {
            base.OnStart();
            // Dialog can be null, for example when the fragment is not shown as a dialog; there is
            // then no window to size.
            if (Dialog == null)
            {
                return;
            }

            // The window exists only after base.OnStart. Assigning Attributes back applies the
            // full width.
            WindowManagerLayoutParams lp = Dialog.Window.Attributes;
            lp.Width = WindowManagerLayoutParams.MatchParent;
            Dialog.Window.Attributes = lp;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // SetStyle must run before the dialog is created, which is why it is in OnCreate.
            SetStyle((int)DialogFragmentStyle.NoTitle, Resource.Style.GPSTheme);

            _connectivity = Mvx.Resolve<IConnectivity>();
            _connectionChangedSubscription = _connectivity.WeakSubscribe<Boolean>(() => _connectivity.IsConnected,
                                                                                 OnConnectionChanged);
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            _connectionChangedSubscription.Dispose();
            _connectivity = null;
        }

        private void OnConnectionChanged(Object sender, PropertyChangedEventArgs args)
        {
            // Only Save follows connectivity, and only when IsConnected changes. Discard stays
            // usable.
            _saveButton.Enabled = _connectivity.IsConnected;

        }
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container,
                                          Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            // The root is null because the dialog hosts the layout.
            View view = this.BindingInflate(Resource.Layout.dialog_gpsposition, null);
            _crosshairView = view.FindViewById(Resource.Id.crosshairView);
            CrosshairDrawable drawable = new CrosshairDrawable(null, null, drawBackgroundStroke: true, strokeWidth: 3, backgroundStrokeWidth: 5);
            _crosshairView.Background = drawable;

            _latTextView = view.FindViewById<TextView>(Resource.Id.latitudeTextView);
            _lonTextView = view.FindViewById<TextView>(Resource.Id.longitudeTextView);

            _mapReady = new MyOnMapReady
            {
                MapReady = map =>
                {
                    _map = map;

                    _map.UiSettings.TiltGesturesEnabled = false;
                    _map.UiSettings.RotateGesturesEnabled =false;
                    _map.MapType = GoogleMap.MapTypeHybrid;
                    // With LocationPermission false, the my-location layer is off and
                    // MapOnMyLocationChange receives no fixes.
                    _map.MyLocationEnabled = ViewModel.LocationPermission;
                    _map.MyLocationChange += MapOnMyLocationChange;
                    _map.CameraChange += (s, e) =>
                    {
                        // The labels update on every camera change, including the skipped first
                        // one.
                        var latitude = e.Position.Target.Latitude;
                        var longitude = e.Position.Target.Longitude;
                        _latTextView.Text = $"{latitude}";
                        _lonTextView.Text = $"{longitude}";
                        // Trace: the map-ready callback animates to the stored NmtLocation at zoom
                        // 13. The first change only flips the flag, so the stored value is not
                        // overwritten. When the user then drags, each new target becomes
                        // NmtLocation.
                        if (!_nextCameraChangeIsManual)
                        {
                            _nextCameraChangeIsManual = true;
                            return;
                        }
                        ViewModel.NmtLocation = new GeoPositionV1
                        {
                            Latitude = latitude,
                            Longitude = longitude
                        };
                    };

                    // Fills the labels from the initial camera before any camera change arrives.
                    _latTextView.Text = $"{_map.CameraPosition.Target.Latitude}";
                    _lonTextView.Text = $"{_map.CameraPosition.Target.Longitude}";

                    // If there is no view model, the callback returns before animating and leaves
                    // _gettingMap true; GetMapIfNeeded still stops because _map is already set.
                    if (ViewModel == null)
                    {
                        return;
                    }

                    // ViewModel.NmtLocation must be non-null here.
                    LatLng currentPosition = new LatLng(ViewModel.NmtLocation.Latitude, ViewModel.NmtLocation.Longitude);
                    _map.AnimateCamera(CameraUpdateFactory.NewLatLngZoom(currentPosition, 13));
                    _gettingMap = false;
                }
            };

            _saveButton = view.FindViewById<Button>(Resource.Id.saveButton);
            _saveButton.Click += OnSave;
            _discardButton = view.FindViewById<Button>(Resource.Id.discardButton);
            _discardButton.Click += OnDiscard;

            return view;
        }

        private void OnSave(Object sender, EventArgs args)
        {
            // Dismiss is requested before the command runs. Discard follows the same order.
            Dismiss();
            ViewModel.SaveLocationCommand.Execute(null);
        }


        private void OnDiscard(Object sender, EventArgs args)
        {
            Dismiss();
            ViewModel.ResetToOrigLocationCommand.Execute(null);
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();

            // OnCreateView attaches fresh handlers, so removing them here keeps a recreated view
            // from getting duplicate handlers.
            _saveButton.Click -= OnSave;
            _discardButton.Click -= OnDiscard;
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);
            // The map fragment is looked up by container id. When it is missing, a new one is
            // added under the tag "loco", which is the tag GetMapIfNeeded searches for.
            SupportMapFragment mapFragment = ChildFragmentManager.FindFragmentById(Resource.Id.map).JavaCast<SupportMapFragment>();

          if(mapFragment == null)
            {
                mapFragment = SupportMapFragment.NewInstance();
                // Commit is asynchronous, so the lookup by tag right after may not find the
                // fragment yet. In that case GetMapIfNeeded returns, and OnResume tries again.
                ChildFragmentManager.BeginTransaction()
                        .Replace(Resource.Id.map, mapFragment, "loco")
                        .Commit();
            }

            GetMapIfNeeded();

        }

        /// <summary>
        /// Each my-location fix replaces GpsLocation and marks HasGpsLocation true.
        /// </summary>
        private void MapOnMyLocationChange(object sender, GoogleMap.MyLocationChangeEventArgs e)
        {
            var location = new GeoPositionV1
            {
                Latitude = e.Location.Latitude,
                Longitude = e.Location.Longitude
            };
            ViewModel.GpsLocation = location;
            ViewModel.HasGpsLocation = true;
        }

        public override void OnResume()
        {
            base.OnResume();

            GetMapIfNeeded();
    
        }

        private void GetMapIfNeeded()
        {
            // Stops when the map is already held or a request is pending.
            if (_map != null || _gettingMap)
            {
                return;
            }
            
            SupportMapFragment mapFragment = ChildFragmentManager.FindFragmentByTag("loco").JavaCast<SupportMapFragment>();

            if(mapFragment == null)
            {
                return;
            }

            // Set before the request so that a second call made before the callback arrives
            // returns early.
            _gettingMap = true;
            
            mapFragment.GetMapAsync(_mapReady);
        }
    }
}
