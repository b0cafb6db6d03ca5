/*
 * An activity that shows one location's details. It has a collapsing toolbar whose expanded title
 * colour is sampled from the app bar image, a Google map with a marker at the view model's
 * location, and cards that open the description and location edit dialogs. The constructor
 * prepares the map-ready callback, and OnCreate finds the views, requests the map and applies the
 * current connectivity state. OnStart attaches the view-model subscriptions and click handlers and
 * starts the picture download, and OnStop detaches them again. Connectivity changes refresh the
 * options menu and show an indefinite snackbar while offline.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content.PM;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Support.Design.Widget;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Android.Support.V7.App;
using Android.Support.V7.Graphics;
using Android.Support.V7.Widget;
using Android.Transitions;
using Android.Util;
using Android.Views;
using SetupCompanion.Core.Resources;
using PRIROLOR.SSO.Droid;
using Cheesebaron.MvxPlugins.Connectivity;
using Java.Lang;
using MvvmCross.Core.ViewModels;
using MvvmCross.Droid.Support.V7.AppCompat;
using MvvmCross.Droid.Support.V7.RecyclerView;
using MvvmCross.Platform;
using MvvmCross.Platform.WeakSubscription;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using SetupCompanion.Core.Models;
using SetupCompanion.Core.ViewModels;
using SetupCompanion.Droid.Controls;
using SetupCompanion.Droid.Extensions;
using SetupCompanion.Droid.Views.Fragments;
using Exception = System.Exception;
using INotifyPropertyChanged = System.ComponentModel.INotifyPropertyChanged;
using PropertyChangedEventArgs = System.ComponentModel.PropertyChangedEventArgs;
using Object = Java.Lang.Object;
using Permission = Plugin.Permissions.Abstractions.Permission;

namespace SetupCompanion.Droid.Views
{
    [Activity(Label = "Home", ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize, Theme="@style/Theme.Oblavel.NoTitle", WindowSoftInputMode = SoftInput.AdjustResize)]
    public class HomeView : MvxAppCompatActivity<HomeViewModel>
    {
        private Toolbar _toolbar;
        private CollapsingToolbarLayout _collapsingToolbarLayout;
        private GoogleMap _map;
        private MyOnMapReady _mapReady;
        /// <summary>
        /// Set to true just before the asynchronous map request, so repeated GetMapIfNeeded calls
        /// do not ask the fragment twice while _map is still null.
        /// </summary>
        private bool _gettingMap;
        /// <summary>
        /// A null token means not subscribed; HookUpEventHandlersAndSubscriptions only creates a
        /// subscription when its token is null, and the unhook method nulls each one after
        /// disposing it.
        /// </summary>
        private IDisposable _pictureWeakSubToken;
        private IDisposable _locationWeakSubToken;
        private IDisposable _showProgressWeakSubToken;
        private IDisposable _connectionChangedSubscription;
        private Marker _marker;
        private ProgressDialog _progressDialog;
        private View _descriptionCard;
        private ViewGroup _descriptionEditButton;
        private View _locationCard;
        private ViewGroup _locationEditButton;
        /// <summary>
        /// Stays transparent until a palette has been generated from an app bar bitmap.
        /// </summary>
        private Color _sampledColor = Color.Transparent;
        private BitmapAwareImageView _appBarImage;
        private IConnectivity _connectivity;
        private CoordinatorLayout _root;
        /// <summary>
        /// Kept so a reconnect can dismiss it, and so repeated offline notifications do not stack a
        /// second snackbar on one that is still shown.
        /// </summary>
        private Snackbar _currentSnackbar;
        /// <summary>
        /// The dialog fields are kept only to check Showing, so a second tap does not open another
        /// copy over a visible one.
        /// </summary>
        private LocationDialogFragment _locationDialogFragment;
        private DescriptionDialogFragment _descriptionDialog;

        /// <summary>
        /// Created lazily on first access and then reused. It cannot be cancelled by the user, so
        /// only the IsLoading subscription dismisses it, and that handler resets the message before
        /// each show.
        /// </summary>
        private ProgressDialog ProgressDialog
        {
            get
            {
                if (_progressDialog != null) return _progressDialog;

                _progressDialog = new ProgressDialog(this)
                {
                    Indeterminate = true
                };
                _progressDialog.SetIndeterminateDrawable(new CircularProgressDrawable(new Color(ContextCompat.GetColor(this, Resource.Color.violet)), 10));
                _progressDialog.SetMessage(AppStrings.LoadingResource);
                _progressDialog.SetCancelable(false);

                return _progressDialog;
            }
        }

        /// <summary>
        /// The callback reads ViewModel only when the map fragment reports ready, which happens
        /// after GetMapIfNeeded runs in OnCreate.
        /// </summary>
        public HomeView()
        {
            _mapReady = new MyOnMapReady
            {
                MapReady = async map =>
                {
                    _map = map;
                    // Any other MapType value leaves the map on its default type.
                    switch (ViewModel.MapType)
                    {
                        case MapType.Normal:
                            _map.MapType = GoogleMap.MapTypeNormal;
                            break;
                        case MapType.Hybrid:
                            _map.MapType = GoogleMap.MapTypeHybrid;
                            break;
                        case MapType.Satellite:
                            _map.MapType = GoogleMap.MapTypeSatellite;
                            break;
                    }

                    _map.UiSettings.MapToolbarEnabled = false;

                    var loc = ViewModel.Location.OrigNmtLocation;

                    // 45 dip converted to pixels for the current density; for example, a density
                    // of 2.0 gives a 90 by 90 px marker bitmap.
                    var imageSize = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, 45, Resources.DisplayMetrics);
                    using (var bitmap = Bitmap.CreateBitmap(imageSize, imageSize, Bitmap.Config.Argb8888))
                    {
                        using (var canvas = new Canvas(bitmap))
                        {
                            // Alpha 210 of 255 makes the backing circle slightly translucent.
                            using (var paint = new Paint(PaintFlags.AntiAlias) {Color = Color.Argb(210, 204, 222, 204)})
                            {
                                using (var drawable = Android.Support.V4.Content.Res.ResourcesCompat.GetDrawable(Resources, Resource.Drawable.picker, Theme))
                                {
                                    // The circle is centred with a radius of half the size, so it
                                    // fills the square; at 90 px that is centre (45, 45) with
                                    // radius 45. The picker drawable is then drawn over the full
                                    // bounds on top of it.
                                    canvas.DrawCircle(imageSize/2f, imageSize/2f, imageSize/2f, paint);
                                    drawable.SetBounds(0, 0, imageSize, imageSize);
                                    drawable.Draw(canvas);
                                    var image = BitmapDescriptorFactory.FromBitmap(bitmap);

                                    // Anchor (0.5, 0.5) centres the round icon on the coordinate.
                                    var markerOptions = new MarkerOptions()
                                        .Anchor(0.5f, 0.5f)
                                        .SetPosition(new LatLng(loc.Latitude, loc.Longitude))
                                        .SetIcon(image)
                                        .Draggable(true);
                                    _marker = _map.AddMarker(markerOptions);
                                    _map.MoveCamera(CameraUpdateFactory.NewLatLng(_marker.Position));
                                }
                            }
                        }
                    }
                    // Runs after the marker is placed, so the map shows before the permission
                    // prompt. The single result is stored on the location view model and also
                    // turns the my-location layer on or off.
                    _map.MyLocationEnabled = ViewModel.Location.LocationPermission = await AskLocationPermission();
                }
            };
        }

        /// <summary>
        /// On explicit disposal it releases the map callback and the marker and detaches everything
        /// that HookUpEventHandlersAndSubscriptions attached.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _mapReady?.Dispose();
                _mapReady = null;
                _marker?.Dispose();
                _marker = null;

                UnhookEventHandlersAndSubscriptions();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Skips null bitmaps, bitmaps whose native handle is gone, and bitmaps under 8 bytes (a
        /// 1x1 ARGB bitmap is only 4), before starting asynchronous palette generation.
        /// </summary>
        private void OnBitmapSet(object sender, Bitmap bitmap)
        {
            if (bitmap == null || bitmap.Handle == IntPtr.Zero || bitmap.ByteCount < 8)
            {
                return;
            }

            var paletteListener = new MyPaletteAsyncListener
            {
                Generated = palette =>
                {
                    if (palette == null)
                    {
                        return;
                    }

                    //keep trying till we get a color
                    if (palette.DarkVibrantSwatch != null)
                    {
                        _sampledColor = new Color(palette.DarkVibrantSwatch.TitleTextColor) {A = 255};
                    }
                    else if (palette.LightVibrantSwatch != null)
                    {
                        _sampledColor = new Color(palette.LightVibrantSwatch.TitleTextColor) {A = 255};
                    }
                    else if (palette.MutedSwatch != null)
                    {
                        _sampledColor = new Color(palette.MutedSwatch.TitleTextColor) {A = 255};
                    }
                    else if (palette.VibrantSwatch != null)
                    {
                        _sampledColor = new Color(palette.VibrantSwatch.TitleTextColor) {A = 255};
                    }
                    else
                    {
                        _sampledColor = new Color(ContextCompat.GetColor(this, Resource.Color.default_Text));
                    }

                    // Only the expanded title uses the sampled colour; the collapsed title keeps
                    // its style.
                    _collapsingToolbarLayout.SetExpandedTitleColor((int)_sampledColor);
                }
            };

            Palette.From(bitmap).Generate(paletteListener);
        }

        /// <summary>
        /// Does nothing until the map-ready callback has created both _map and _marker, so location
        /// updates that arrive earlier are not applied here. The initial placement in the callback
        /// reads the same location.
        /// </summary>
        private void UpdateAndMoveMarker()
        {
            if (ViewModel?.Location?.OrigNmtLocation == null) return;
            if (_marker == null) return;
            if (_map == null) return;
            var loc = ViewModel.Location.OrigNmtLocation;
            _marker.Position = new LatLng(loc.Latitude, loc.Longitude);
            _map.MoveCamera(CameraUpdateFactory.NewLatLng(_marker.Position));
        }

        /// <summary>
        /// Derives from Java.Lang.Object so it can be handed to the Java palette API, and forwards
        /// the generated palette to the Generated delegate.
        /// </summary>
        protected class MyPaletteAsyncListener : Object, Palette.IPaletteAsyncListener
        {
            public Action<Palette> Generated;
            public void OnGenerated(Palette palette)
            {
                Generated?.Invoke(palette);
            }
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // Window transitions are configured before the layout is inflated.
            InitActivityTransitions();
            SetContentView(Resource.Layout.homeView);

            _root = FindViewById<CoordinatorLayout>(Resource.Id.root);
            _toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(_toolbar);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            _collapsingToolbarLayout = FindViewById<CollapsingToolbarLayout>(Resource.Id.collapsingToolBar);
            // The title is set once from the view model here and is not updated afterwards in this
            // class.
            _collapsingToolbarLayout.SetTitle(ViewModel.Info.LocationName);
            _collapsingToolbarLayout.SetExpandedTitleTextAppearance(Resource.Style.expandedappbar);

            _appBarImage = FindViewById<BitmapAwareImageView>(Resource.Id.appbarImage);
            // Called after SetContentView because the map fragment is part of the inflated layout.
            GetMapIfNeeded();

            _descriptionCard = FindViewById(Resource.Id.descriptionCard);
            _descriptionEditButton = FindViewById<ViewGroup>(Resource.Id.descriptionEditButton);

            _locationCard = FindViewById(Resource.Id.locationCard);
            _locationEditButton = FindViewById<ViewGroup>(Resource.Id.locationEditButton);

            var list = FindViewById<MvxRecyclerView>(Resource.Id.logList);
            // Turning nested scrolling off keeps the list from taking nested scroll events, so it
            // scrolls along with the surrounding scrolling content.
            list.NestedScrollingEnabled = false;

            _connectivity = Mvx.Resolve<IConnectivity>();
            // Applies the current connection state once. The handler ignores its arguments, and
            // the property-change subscription is only attached later in OnStart.
            ConnectedChanged(null, null);
        }



        /// <summary>
        /// Both the location card and its edit button route here; a click is ignored while a
        /// location dialog is already visible.
        /// </summary>
        private void OnLocationEditClick(object sender, EventArgs args)
        {
            if (_locationDialogFragment != null && _locationDialogFragment.Showing)
            {
                return;
            }
            _locationDialogFragment = new LocationDialogFragment
            {
                ViewModel = ViewModel.Location
            };
            _locationDialogFragment.Show(SupportFragmentManager, "location");
        }

        private void OnDescriptionEditClick(object sender, EventArgs args)
        {
            if (_descriptionDialog != null && _descriptionDialog.Showing)
            {
                return;
            }
            _descriptionDialog = new DescriptionDialogFragment
            {
                ViewModel = ViewModel.Description
            };
            _descriptionDialog.Show(SupportFragmentManager, "description");
        }

        /// <summary>
        /// If the map fragment is missing, it returns without setting _gettingMap, so a later call
        /// can still try again.
        /// </summary>
        private void GetMapIfNeeded()
        {
            if (_map != null || _gettingMap)
            {
                return;
            }
            var mapFrag = SupportFragmentManager.FindFragmentById(Resource.Id.map).JavaCast<SupportMapFragment>();
            if (mapFrag == null)
            {
                return;
            }

            // The map view itself is made non-clickable.
            mapFrag.View.Clickable = false;
            _gettingMap = true;
            mapFrag.GetMapAsync(_mapReady);
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.homeView, menu);

            return base.OnCreateOptionsMenu(menu);
        }

        /// <summary>
        /// Re-run whenever the menu is invalidated, for example by ConnectedChanged. Refresh and
        /// picture editing follow connectivity, while the vmt item follows ViewModel.IsVMT.
        /// </summary>
        public override bool OnPrepareOptionsMenu(IMenu menu)
        {
            var connected = _connectivity.IsConnected;
            var refreshItem = menu.FindItem(Resource.Id.refresh);
            refreshItem.SetTitle(AppStrings.Refresh);
            refreshItem.SetEnabled(connected, this, Resource.Drawable.ic_refresh, Color.DimGray);
            var pictureItem = menu.FindItem(Resource.Id.picture);
            pictureItem.SetTitle(AppStrings.EditPicture);
            pictureItem.SetEnabled(connected);
            var vmtItem = menu.FindItem(Resource.Id.vmt);
            vmtItem.SetTitle(AppStrings.VMTControl);
            vmtItem.SetEnabled(ViewModel.IsVMT);
            return true;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                // The toolbar up arrow and the close item both behave exactly like the back
                // button.
                case Android.Resource.Id.Home:
                case Resource.Id.close:
                    OnBackPressed();
                    return true;
                case Resource.Id.refresh:
                    ViewModel.RefreshResourceCommand.Execute(null);
                    return true;
                case Resource.Id.picture:
                    new Android.Support.V7.App.AlertDialog.Builder(this)
                        .SetTitle(AppStrings.EditPicture)
                        .SetIcon(Resource.Drawable.info)
                        .SetItems(new string[] {AppStrings.TakePicture, AppStrings.PickPicture}, (sender, args) =>
                        {
                            // Index 0 is the first list entry (take a picture); any other index
                            // browses for one.
                            if (args.Which == 0)
                            {
                                ViewModel.Picture.TakePictureCommand.Execute(null);
                            }
                            else
                            {
                                ViewModel.Picture.BrowsePictureCommand.Execute(null);
                            }
                        })
                        .Create()
                        .Show();
                    return true;
                case Resource.Id.vmt:
                    ViewModel.GoToVmtControlCommand.Execute(null);
                    return true;
                default:
                    return base.OnOptionsItemSelected(item);
            }
        }

        /// <summary>
        /// The base call finishes the activity first, then the view model is closed, disposed and
        /// cleared. After this, ViewModel is null, and the unhook path that OnStop and Dispose take
        /// touches only stored tokens and views.
        /// </summary>
        public override void OnBackPressed()
        {
            base.OnBackPressed();
            ViewModel.CloseCommand.Execute(null);
            ViewModel.Dispose();
            ViewModel = null;
        }

        private void InitActivityTransitions()
        {
            // Transitions need API 21 (Lollipop); older devices skip them.
            if (Build.VERSION.SdkInt < BuildVersionCodes.Lollipop) return;
            var transition = new Slide();
            // The status bar background is excluded so it does not slide with the content.
            transition.ExcludeTarget(Android.Resource.Id.StatusBarBackground, true);
            Window.EnterTransition = transition;
            Window.ReturnTransition = transition;
        }

        /// <summary>
        /// Subscriptions are attached before RaiseAllPropertiesChanged, so bound views refresh from
        /// current picture state. The picture download is started every time the activity becomes
        /// visible.
        /// </summary>
        protected override void OnStart()
        {
            base.OnStart();
            HookUpEventHandlersAndSubscriptions();
            ViewModel.Picture.RaiseAllPropertiesChanged();
            ViewModel.Picture.DownloadPictureCommand.Execute(null);
        }
        protected override void OnStop()
        {
            UnhookEventHandlersAndSubscriptions();
            base.OnStop();
        }

        private void HookUpEventHandlersAndSubscriptions()
        {
            // The ?? keeps an existing subscription instead of adding a second one. The handler
            // hops to the UI thread because the dialog must be touched there.
            _showProgressWeakSubToken = _showProgressWeakSubToken ??
                                        ViewModel.WeakSubscribe(() => ViewModel.IsLoading,
                                            (sender, args) => RunOnUiThread(() =>
                                            {
                                                // The dialog is shown only when loading with a
                                                // non-empty message; loading with an empty message
                                                // dismisses it just like not loading.
                                                if (ViewModel.IsLoading && !string.IsNullOrEmpty(ViewModel.LoadingMessage))
                                                {
                                                    ProgressDialog.SetMessage(ViewModel.LoadingMessage);
                                                    ProgressDialog.Show();
                                                }
                                                else
                                                {
                                                    ProgressDialog.Dismiss();
                                                }
                                                
                                            }));
            _locationWeakSubToken = _locationWeakSubToken ??
                                    ViewModel.Location.WeakSubscribe(() => ViewModel.Location.OrigNmtLocation,
                                        (sender, args) =>
                                        {
                                            UpdateAndMoveMarker();
                                        });
            // When HasImage changes and the picture is marked dirty, it is saved right away
            // without asking the user.
            _pictureWeakSubToken = _pictureWeakSubToken ??
                                   ViewModel.Picture.WeakSubscribe(() => ViewModel.Picture.HasImage,
                                       (sender, args) =>
                                       {
                                           if (ViewModel.Picture.HasImage && ViewModel.Picture.IsDirty)
                                           {
                                               ViewModel.Picture.SavePictureCommand.Execute(null);
                                           }
                                       });

            // Each += here is matched by a -= in UnhookEventHandlersAndSubscriptions, so
            // OnStart/OnStop cycles do not stack duplicate handlers.
            if (_descriptionEditButton != null)
            {
                _descriptionEditButton.Click += OnDescriptionEditClick;
            }

            if (_descriptionCard != null)
            {
                _descriptionCard.Click += OnDescriptionEditClick;
            }

            if (_locationCard != null)
            {
                _locationCard.Click += OnLocationEditClick;
            }
            if (_locationEditButton != null)
            {
                _locationEditButton.Click += OnLocationEditClick;
            }
            if (_appBarImage != null)
            {
                _appBarImage.BitmapSet += OnBitmapSet;
            }

            // Unlike the view-model tokens, this subscription is created on every hook, without a
            // null check.
            _connectionChangedSubscription = _connectivity.WeakSubscribe(() => _connectivity.IsConnected,
                ConnectedChanged);
        }

        private void ConnectedChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            // Invalidating the menu makes OnPrepareOptionsMenu re-evaluate the enabled state of
            // the refresh and picture items.
            InvalidateOptionsMenu();
            var connected = _connectivity.IsConnected;
            _descriptionEditButton?.SetEnabled(connected);
            _locationEditButton?.SetEnabled(connected);

            if (connected)
            {
                _currentSnackbar?.Dismiss();
            }
            else
            {
                // Avoids stacking a new snackbar while one is still visible. An indefinite
                // snackbar stays until the connected branch dismisses it.
                if (_currentSnackbar != null && _currentSnackbar.IsShown) return;

                _currentSnackbar = Snackbar.Make(_root, AppStrings.NoInternetConnection, Snackbar.LengthIndefinite);
                _currentSnackbar.Show();
            }
        }

        /// <summary>
        /// Nulling each token lets the next HookUpEventHandlersAndSubscriptions call create fresh
        /// subscriptions through its ?? checks.
        /// </summary>
        private void UnhookEventHandlersAndSubscriptions()
        {
            if (_pictureWeakSubToken != null)
            {
                _pictureWeakSubToken.Dispose();
                _pictureWeakSubToken = null;
            }
            if (_locationWeakSubToken != null)
            {
                _locationWeakSubToken.Dispose();
                _locationWeakSubToken = null;
            }
            if (_showProgressWeakSubToken != null)
            {
                _showProgressWeakSubToken.Dispose();
                _showProgressWeakSubToken = null;
            }

            if (_descriptionEditButton != null)
            {
                _descriptionEditButton.Click -= OnDescriptionEditClick;
            }

            if (_descriptionCard != null)
            {
                _descriptionCard.Click -= OnDescriptionEditClick;
            }

            if (_locationCard != null)
            {
                _locationCard.Click -= OnLocationEditClick;
            }
            if (_locationEditButton != null)
            {
                _locationEditButton.Click -= OnLocationEditClick;
            }
            if (_appBarImage != null)
            {
                _appBarImage.BitmapSet -= OnBitmapSet;
            }

            _connectionChangedSubscription?.Dispose();
        }

        /// <summary>
        /// Returns true only if the location permission is granted, either already or after the
        /// request.
        /// </summary>
        private async Task<bool> AskLocationPermission()
        {
            const Permission permissionType = Permission.Location;

            var status = await CrossPermissions.Current.CheckPermissionStatusAsync(permissionType);
            if (status != PermissionStatus.Granted)
            {
                var shouldShowDialog = await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(permissionType);
                // When the platform asks for a rationale, the explanation dialog is awaited before
                // the system request is made.
                if (shouldShowDialog)
                {
                    await new Android.Support.V7.App.AlertDialog.Builder(this)
                        .SetTitle(AppStrings.LocationPermission)
                        .SetMessage(AppStrings.LocationPermissionDescription)
                        .SetIcon(Android.Resource.Drawable.IcDialogAlert)
                        .ShowAsync();
                }

                var results = await CrossPermissions.Current.RequestPermissionsAsync(permissionType);

                // The request result for this permission replaces the earlier status.
                status = results[permissionType];
            }
            return status == PermissionStatus.Granted;
        }

        /// <summary>
        /// Forwards the results to the permissions plugin, which completes the awaited
        /// RequestPermissionsAsync call in AskLocationPermission.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }
    }

    /// <summary>
    /// Derives from Java.Lang.Object so it can be passed to GetMapAsync, and forwards the ready map
    /// to the MapReady delegate that HomeView assigns.
    /// </summary>
    public class MyOnMapReady : Object, IOnMapReadyCallback
    {
        public Action<GoogleMap> MapReady;

        public void OnMapReady(GoogleMap googleMap)
        {
            MapReady?.Invoke(googleMap);
        }
    }
}
