/*
 * Lets the user view and change the map position stored for the current resource's location, and
 * compares the edited position with the last saved one. OrigNmtLocation holds the saved position
 * and NmtLocation the edited one; IsDirty compares them, and both are reset from the resource in
 * OnResourceSet and from any LocationUpdateMessage. Saving sends the edited position to the
 * service. If it differed, a LocationUpdateMessage is published that this view model also
 * receives, which makes the edited position the new original and clears IsDirty. The location
 * permission and the map type are kept in settings.
 */
using System;
using System.Windows.Input;
using PRIROLOR.TELLERA.NoiseSentinel.OpenApi.CoreContracts.V1;
using PRIROLOR.TELLERA.NoiseSentinel.OpenApi.NMTSetupContracts.V1;
using Cheesebaron.MvxPlugins.Connectivity;
using Cheesebaron.MvxPlugins.Settings.Interfaces;
using MvvmCross.Core.ViewModels;
using MvvmCross.Plugins.Messenger;
using SetupCompanion.Core.Models;
using SetupCompanion.Core.Resources;
using SetupCompanion.Core.Services;

namespace SetupCompanion.Core.ViewModels
{
  public class LocationViewModel : ChildViewModel
  {
    private GeoPositionV1 _gpsLocation;
    private GeoPositionV1 _nmtLocation;
    private GeoPositionV1 _origNmtLocation;
    private bool _hasGpsLocation;
    /// <summary>
    /// The tokens are kept in fields because the messenger drops a subscription once its token is
    /// collected or disposed.
    /// </summary>
    private IDisposable _locationUpdateToken;
    private IDisposable _settingsChangedToken;

    public LocationViewModel(INmtSetupClientService service, IMvxMessenger messenger, ISettings settings, IConnectivity connectivity, IAppVersion appVersion) 
      : base(service, messenger, settings, connectivity, appVersion)
    {
      _locationUpdateToken = Messenger.SubscribeOnMainThread<LocationUpdateMessage>(message =>
      {
        // Handled on the main thread; a message without a position is ignored. Both positions get
        // the same value, so IsDirty turns false, and the resource's own location is kept in step
        // when one is loaded.
        if (message?.NewPosition == null) return;

        OrigNmtLocation = message.NewPosition;
        NmtLocation = message.NewPosition;
        if (Resource?.Location == null) return;
        Resource.Location.Position = message.NewPosition;
      });

      _settingsChangedToken = Messenger.Subscribe<SettingsChangedMessage>(s =>
      {
        // The value itself is read from settings on each get, so only the binding needs
        // refreshing.
        RaisePropertyChanged(() => LocationPermission);
      });
    }

    public override void OnResourceSet()
    {
      base.OnResourceSet();
      IsLoading = false;
      // Without a loaded location, both positions keep their old values.
      if (Resource?.Location == null) return;
      OrigNmtLocation = Resource.Location.Position;
      NmtLocation = Resource.Location.Position;
    }

    public bool HasGpsLocation
    {
      get => _hasGpsLocation;
      set
      {
        _hasGpsLocation = value;
        RaisePropertyChanged(() => HasGpsLocation);
      }
    }

    public bool LocationPermission
    {
      // Read from settings on every get and defaults to true when the key has never been written;
      // ContainsLocationPermission tells whether it has.
      get => Settings.GetValue("location", true);
      set
      {
        Settings.AddOrUpdateValue("location", value);
        RaisePropertyChanged(() => LocationPermission);
        // This instance also subscribes to this message, so it raises LocationPermission once more
        // while other subscribers refresh their own bindings.
        Messenger.Publish(new SettingsChangedMessage(this));
      }
    }

    public bool ContainsLocationPermission => Settings.Contains("location");

    public GeoPositionV1 OrigNmtLocation
    {
      get => _origNmtLocation;
      private set
      {
        _origNmtLocation = value;
        RaisePropertyChanged(() => OrigNmtLocation);
        RaisePropertyChanged(() => IsDirty);
      }
    }

    public GeoPositionV1 NmtLocation
    {
      get => _nmtLocation;
      set
      {
        // Null is ignored, so resetting to a missing original leaves the edited position as it
        // was.
        if (value == null) return;

        _nmtLocation = value;
        RaisePropertyChanged(() => NmtLocation);
        RaisePropertyChanged(() => IsDirty);
      }
    }

    public GeoPositionV1 GpsLocation
    {
      get => _gpsLocation;
      set
      {
        _gpsLocation = value;
        RaisePropertyChanged(() => GpsLocation);
      }
    }

    public bool IsDirty
    {
      get
      {
        // With either position missing there is nothing to save, so the view model is not dirty.
        if (OrigNmtLocation == null || NmtLocation == null) return false;

        return !AlmostEqual(OrigNmtLocation.Longitude, NmtLocation.Longitude)
               || !AlmostEqual(OrigNmtLocation.Latitude, NmtLocation.Latitude);
      }
    }

    private MvxCommand _saveLocationCommand;
    public ICommand SaveLocationCommand => _saveLocationCommand ?? (_saveLocationCommand = new MvxCommand(async () =>
    {
      HockeyApp.MetricsManager.TrackEvent("SaveLocation");
      var locationDetails = new LocationDetailsV1()
      {
        Position = NmtLocation,
        UpdatePosition = true
      };
      // Resource.Location must be loaded before saving, since its Id addresses the update.
      var result = Service.UpdateLocationAsync(Resource.Location.Id, locationDetails);

      var success =
        await TryDoApiStuffAsync(result, AppStrings.ErrorSavingLocation, AppStrings.SavingLocation);
      if (!success) return;

      // IsDirty is checked only after a successful save; a fresh copy of the position is published
      // so receivers do not share the edited object.
      if (IsDirty)
      {
        Messenger.Publish(new LocationUpdateMessage(this)
        {
          NewPosition = new GeoPositionV1
          {
            Latitude = NmtLocation.Latitude,
            Longitude = NmtLocation.Longitude
          }
        });
      }
    }));

    public MapType MapType
    {
      // Stored as an int under its own key, defaulting to Normal when unset.
      get => (MapType)Settings.GetValue("MapType", (int)MapType.Normal);
      set
      {
        Settings.AddOrUpdateValue("MapType", (int)value);
        RaisePropertyChanged(() => MapType);
      }
    }

    private static bool AlmostEqual(double a, double b)
    {
      // The tolerance is relative to a: for a = 10 it is 1e-5, so 10.000009 counts as equal and
      // 10.00002 does not; for a = 0 only exactly 0 matches.
      return Math.Abs(a - b) <= Math.Abs(a) * 1e-6;
    }

    private MvxCommand _locationFromGpsCommand;
    public ICommand LocationFromGpsCommand => _locationFromGpsCommand ??
     (_locationFromGpsCommand = new MvxCommand(DoLocationFromGpsCommand));

    private void DoLocationFromGpsCommand()
    {
      // Without a GPS fix nothing changes. The coordinates are copied into a new object, so later
      // GPS updates do not move the edited position.
      if (!HasGpsLocation) return;

      HockeyApp.MetricsManager.TrackEvent("LocationFromGPS");
      NmtLocation = new GeoPositionV1
      {
        Latitude = GpsLocation.Latitude,
        Longitude = GpsLocation.Longitude
      };
    }

    private MvxCommand _resetToOrigLocationCommand;
    public ICommand ResetToOrigLocationCommand => _resetToOrigLocationCommand ??
                                            (_resetToOrigLocationCommand =
                                              new MvxCommand(() =>
                                              {
                                                // Both properties then refer to the same object, so
                                                // IsDirty becomes false; a null original is ignored
                                                // by the setter.
                                                NmtLocation = OrigNmtLocation;
                                              }));

    private MvxCommand _goToSettingsCommand;

    public ICommand GoToSettingsCommand => _goToSettingsCommand ?? (_goToSettingsCommand = new MvxCommand(() =>
      {
        ShowViewModel<SettingsViewModel>();
      }));
  }
}
