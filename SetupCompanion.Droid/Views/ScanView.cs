/*
 * Runs the monitor-setup screen, which gets a device serial from an NFC tag, a QR scan or typed
 * text and passes it to ScanViewModel.TryLoadResourceCommand. OnCreate loads the view model and
 * ties its IsLoading flag to a progress view and a go button. OnResume shows either a tap fragment
 * or a ZXing scanner fragment in one container, asking for camera permission when needed. NFC
 * intents, both the one that started the activity and later ones, go through HandleNfcIntent.
 * Error dialogs are gated by _isActive, which is true only between OnResume and OnPause.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Gms.Common;
using Android.Nfc;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Support.V7.App;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using HockeyApp;
using HockeyApp.Android;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Core.ViewModels;
using MvvmCross.Droid.Platform;
using MvvmCross.Droid.Support.V7.AppCompat;
using MvvmCross.Platform;
using MvvmCross.Platform.Platform;
using MvvmCross.Platform.WeakSubscription;
using SetupCompanion.Core;
using SetupCompanion.Core.Resources;
using SetupCompanion.Core.ViewModels;
using SetupCompanion.Droid.Views.Fragments;
using Tracking = HockeyApp.Android.Tracking;
using AlertDialog = Android.Support.V7.App.AlertDialog;
using ZXing;
using ZXing.Mobile;
using Environment = Android.OS.Environment;
using File = Java.IO.File;
using FormatException = System.FormatException;

namespace SetupCompanion.Droid.Views
{
	/// <summary>
	/// SingleTop means a new NFC intent for a running instance goes to OnNewIntent instead of
	/// creating a second activity.
	/// </summary>
	[Activity(Label = "Monitor Setup", ScreenOrientation = ScreenOrientation.Portrait, LaunchMode = LaunchMode.SingleTop)]
	[IntentFilter(new[] { "android.nfc.action.NDEF_DISCOVERED" }, DataScheme = "oblavel-serial", DataHost = "v1", Categories = new[] { Intent.CategoryDefault })]
	public class ScanView : MvxAppCompatActivity<ScanViewModel>
	{
		// Replaced with a new instance whenever scanning restarts, so it always refers to the
		// fragment most recently placed in the container.
		private ZXingScannerFragment _scannerFragment;
		// Stays non-null once tap mode has been used, and ViewModelOnError uses that to decide
		// whether to rebuild the container.
		private Android.Support.V4.App.Fragment _tapFragment;
		private View _scannerOverlay;
		// The two reticle fields belong to the overlay built by the latest GetNewScannerFragment
		// call, and ScanResultCallback switches white to green on a hit.
		private View _scannerWhiteRectile;
		private View _scannerGreenRectile;
		private View _progressView;
		private View _goButton;
		// Set in OnResume and cleared in OnPause, so dialogs are not opened while the activity is
		// in the background.
		private bool _isActive;
		private IDisposable _isLoadingSubscription;

		protected override void OnCreate(Bundle bundle)
		{
			Log.Info("ScanView", "Calling ensure initialized");
			// The intent filter lets Android start this activity straight from an NFC tag, so the
			// MvvmCross setup is forced here before the base class runs.
			MvxAndroidSetupSingleton.EnsureSingletonAvailable(ApplicationContext).EnsureInitialized();
			base.OnCreate(bundle);
			Log.Debug("ScanView", "OnCreate");
			// If Play Services is missing, nothing else is set up: no layout, no view model
			// subscription and no start call.
			if (IsGooglePlayServicesAvailable())
			{
				Log.Debug("ScanView", "IsGooglePlayServicesAvailable true!");
				// Without a view model from navigation, one is loaded directly through the
				// framework's loader.
				if (ViewModel == null)
				{
					Log.Info("ScanView", "VM is null");
					Log.Info("ScanView", "Finding ViewModel loader");
					var loader = Mvx.Resolve<IMvxViewModelLoader>();
					ViewModel = (ScanViewModel)loader.LoadViewModel(
						new MvxViewModelRequest(typeof(ScanViewModel), null, null, null), null);
					Log.Info("ScanView",$"VM is null: {ViewModel == null}" );
				}
				Window.AddFlags(WindowManagerFlags.KeepScreenOn);

				Log.Debug("ScanView", "SetContentView");
				SetContentView(Resource.Layout.ScanView);

				_progressView = FindViewById(Resource.Id.progressView);
				_goButton = FindViewById(Resource.Id.goButton);

				Log.Debug("ScanView", "WeakSubscribe IsLoading");
				// The property-change callback may arrive off the UI thread, so the view changes
				// are posted with RunOnUiThread; loading also stops the camera.
				_isLoadingSubscription = ViewModel.WeakSubscribe(() => ViewModel.IsLoading, (sender, args) =>
				{
					RunOnUiThread(() =>
					{
						if (ViewModel.IsLoading)
						{
							Log.Debug("ScanView", "IsLoading true");
							ShutdownScan();
							_progressView.Visibility = ViewStates.Visible;
							_goButton.Visibility = ViewStates.Gone;
						}
						else
						{
							Log.Debug("ScanView", "IsLoading false");
							_progressView.Visibility = ViewStates.Gone;
							_goButton.Visibility = ViewStates.Visible;
						}
					});
				});

				FindViewById<EditText>(Resource.Id.serialEditText).EditorAction += (s, e) =>
				{
					// Only the keyboard's Go action submits the typed serial, and other editor
					// actions are ignored.
					if(e.ActionId != ImeAction.Go)
						return;
					ShutdownScan();
					ViewModel.TryLoadResourceCommand.Execute();
				};

				// Started on a worker thread so OnCreate does not wait for the view model's start
				// work.
				Task.Run(() => ViewModel.StartAsync());
			}
		}

		protected override void OnPostCreate(Bundle savedInstanceState)
		{
			base.OnPostCreate(savedInstanceState);
			// Called here and not in OnCreate, so the view model is already loaded when the
			// launching intent is read.
			HandleNfcIntent();
		}

		/// <summary>Loads the serial of an NFC tag that started this activity or was handed to it again.</summary>
		void HandleNfcIntent()
		{
			// Any failure, such as a missing extras array or a message with no records, is caught
			// and only logged.
			try
			{
				if (Intent.Action == NfcAdapter.ActionNdefDiscovered)
				{
					var ndefMessage =
						Intent.GetParcelableArrayExtra(NfcAdapter.ExtraNdefMessages)[0].JavaCast<NdefMessage>();
					var record = ndefMessage.GetRecords()[0];
					var serialBytes = record.GetPayload();
					var payload = Encoding.UTF8.GetString(serialBytes);

					if (ViewModel != null)
					{
						// Removes every character outside the allowed class; if nothing is left,
						// the record's URI string is used as the serial instead.
						var serial = Regex.Replace(payload, "[^A-Za-z 0-9 \\.,\\?&-=:\\/]*", "");
						if (string.IsNullOrEmpty(serial))
						{
							serial = record.ToUri().ToString();
						}
						ViewModel.Serial = serial;
						MetricsManager.TrackEvent("SerialFromQR");
						ViewModel.TryLoadResourceCommand.Execute(serial);
					}
				}
			}
			catch (Exception e)
			{
				Log.Debug("ScanView","Computer says nooo :(");
			}
		}

		protected override void OnNewIntent(Intent intent)
		{
			base.OnNewIntent(intent);
			// Replaces the stored intent, because HandleNfcIntent reads the Intent property and
			// would otherwise see the old intent again.
			Intent = intent;
			HandleNfcIntent();
		}

		void ShutdownScan()
		{
			Log.Debug("ScanView", "Shut down scanner");
			_scannerFragment?.Shutdown();
		}

		public override bool OnCreateOptionsMenu(IMenu menu)
		{
            Log.Debug("ScanView", "OnCreateOptionsMenu");
            MenuInflater.Inflate(Resource.Menu.ScanMenu, menu);
            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
			Log.Debug("ScanView", "OnOptionsItemSelected");
			switch (item.ItemId)
            {
                case Resource.Id.menu_settings:
	                MetricsManager.TrackEvent("Settings");
	                ViewModel.GoToSettingsCommand.Execute();
					return true;

            }

            return base.OnOptionsItemSelected(item);
        }

		// Called by the scanner fragment for each decode attempt, so a null result just leaves
		// scanning running.
		void ScanResultCallback(ZXing.Result result)
		{
			Log.Debug("ScanView", "ScanResultCallback");
			if (result == null)
			{
				return;
			}

			RunOnUiThread(() =>
			{
				// Stops the camera first so a second code is not processed while this one is being
				// handled.
				_scannerFragment?.Shutdown();
				_scannerWhiteRectile.Visibility = ViewStates.Gone;
				_scannerGreenRectile.Visibility = ViewStates.Visible;

				if (ViewModel != null)
				{
					var error = "";
					try
					{
						// CleanSerial's exceptions are turned into user messages; FormatException
						// here is System.FormatException through the alias.
						ViewModel.Serial = ViewModel.CleanSerial(result.Text);
					}
					catch (UriFormatException e)
					{
						error = "Content of the QR code is not supported by this application";
					}
					catch (FormatException e)
					{
						error = "The QR code version is not supported";
					}
					catch (ArgumentOutOfRangeException e)
					{
						error = "Content of the QR code is not supported by this application";
					}
					catch (ArgumentNullException e)
					{
						error = "Content of the QR code is not supported by this application";
					}

					if (!string.IsNullOrEmpty(error))
					{
						// If the activity is not in the foreground, no dialog appears and scanning
						// is not restarted.
						if (Window.IsActive && _isActive)
						{
							MetricsManager.TrackEvent("ScanError");
							GetBaseErrorBuilder(AppStrings.Error, error).SetPositiveButton(AppStrings.Ok,
								(s, e) =>
								{
									//Restart scan
									_scannerFragment = GetNewScannerFragment();
									// A new fragment and overlay are built because the old scanner
									// was shut down above.
									SupportFragmentManager.BeginTransaction()
											.Replace(Resource.Id.scan_fragment_container, _scannerFragment)
											.SetTransition((int) FragmentTransit.FragmentFade)
											.Commit();
								}).Create().Show();
						}

						return;
					}
					MetricsManager.TrackEvent("ScanOk");
					// The raw scan text is passed to the command, while Serial holds the cleaned
					// value.
					ViewModel.TryLoadResourceCommand.Execute(result.Text);
				}
			});

		}

		void ViewModelOnError(object sender, string message)
		{
			Log.Debug("ScanView", "ViewModelOnError");
			// Posted to the UI thread because the view model can raise Error from any thread; the
			// progress view is hidden before the dialog appears.
			RunOnUiThread(() =>
			{
                _progressView.Visibility = ViewStates.Gone;
                _goButton.Visibility = ViewStates.Visible;
                if (Window.IsActive && _isActive)
				{
					GetBaseErrorBuilder(AppStrings.Error, $"{AppStrings.ErrorScanGeneral} {message}").SetPositiveButton(AppStrings.Ok,
						(s, e) =>
						{
							((AlertDialog)s).Dismiss();
						}).Show();
				}

				if (_tapFragment != null)
				{
					//Start it again
					_scannerFragment = GetNewScannerFragment();
					// Shows the tap fragment on NFC devices and the new scanner otherwise,
					// although a scanner fragment is built in both cases.
					SupportFragmentManager.BeginTransaction()
                                          .Replace(Resource.Id.scan_fragment_container, 
                                                   PackageManager.HasSystemFeature(PackageManager.FeatureNfc) ? _tapFragment : _scannerFragment)
                                          .SetTransition((int)FragmentTransit.FragmentFade)
                                          .Commit();
				}
			});
		}

		// Declared async void so it can await the permission prompt, which means the fragment swap
		// may finish after OnResume returns.
		protected override async void OnResume()
		{
			Log.Debug("ScanView", "OnResume");
			base.OnResume();
			CrashManager.Register(this, "YOUR_HOCKEYAPP_APP_ID", new MyCrashManagerListener());
			_isActive = true;
			Tracking.StartUsage(this);
			// A settings store without a token ends the activity once the user confirms the
			// dialog.
			if (ViewModel?.Settings != null && !ViewModel.Settings.Contains("token"))
			{
				if (Window.IsActive)
				{
					GetBaseErrorBuilder("Not logged in",
										"You are not logged in, the app will now close. When you start it again you will be prompted to log in.")
                    .SetPositiveButton(AppStrings.Ok, (s, e) =>
					{
						Finish();
					}).Show();
				}
			}

			Log.Debug("ScanView", "Listening to VM errors");
			if(ViewModel != null)
				ViewModel.Error += ViewModelOnError;
			// Passing false avoids a second Play Services dialog, since OnCreate already shows one
			// on failure.
			if(IsGooglePlayServicesAvailable(false))
			{
				//Check if device supports NFC
				if (PackageManager.HasSystemFeature(PackageManager.FeatureNfc))
				{
					//Create and show the Tap to Scan fragment
					_tapFragment = GetTapFragment(AppStrings.TapToScanQr);

					SupportFragmentManager.BeginTransaction()
										  .Replace(Resource.Id.scan_fragment_container, _tapFragment)
										  .SetTransition((int)FragmentTransit.FragmentFade)
										  .Commit();
				}
				else
				{
					if (await AskCameraPermission())
					{
						_scannerFragment = GetNewScannerFragment();
						SupportFragmentManager.BeginTransaction()
											  .Replace(Resource.Id.scan_fragment_container, _scannerFragment)
											  .SetTransition((int)FragmentTransit.FragmentFade)
											  .Commit();
					}
					else
					{
						_tapFragment = GetTapFragment(AppStrings.TapToScanQrNoPermission);

						SupportFragmentManager.BeginTransaction()
											  .Replace(Resource.Id.scan_fragment_container, _tapFragment)
											  .SetTransition((int)FragmentTransit.FragmentFade)
											  .Commit();
					}
				}
			}
		}

		// The tap callback asks for permission again, and if it is denied it places a new tap
		// fragment with the no-permission title, so the user can keep retrying.
		TapFragment GetTapFragment(string title)
		{
			return new TapFragment(async () =>
			{
				//View tapped, ask for camera permission and proceed from there on
				if (await AskCameraPermission())
				{
					_scannerFragment = GetNewScannerFragment();
					SupportFragmentManager.BeginTransaction()
										  .Replace(Resource.Id.scan_fragment_container, _scannerFragment)
										  .SetTransition((int)FragmentTransit.FragmentFade)
										  .Commit();
				}
				else
				{
					_tapFragment = GetTapFragment(AppStrings.TapToScanQrNoPermission);

					SupportFragmentManager.BeginTransaction()
										  .Replace(Resource.Id.scan_fragment_container, _tapFragment)
										  .SetTransition((int)FragmentTransit.FragmentFade)
										  .Commit();
				}

			}, title);
		}

		// Checks the camera permission first and only requests it when it is not already granted.
		// The rationale dialog is shown without waiting and only while the activity is active. The
		// request completes through OnRequestPermissionsResult.
		async Task<bool> AskCameraPermission()
		{
			var permissionType = Plugin.Permissions.Abstractions.Permission.Camera;
			var status = await Plugin.Permissions.CrossPermissions.Current.CheckPermissionStatusAsync(permissionType);

			if (status != Plugin.Permissions.Abstractions.PermissionStatus.Granted)
			{
				//Explain why we need the camera if we need to
				if (await Plugin.Permissions.CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(permissionType) && _isActive)
				{
					RunOnUiThread(() => new AlertDialog.Builder(this)
														.SetTitle(AppStrings.CameraPermission)
														.SetMessage(AppStrings.CameraPermissionDescription)
														.SetIcon(Android.Resource.Drawable.IcDialogInfo)
														.Show());
				}

				var results =
					await Plugin.Permissions.CrossPermissions.Current.RequestPermissionsAsync(new[] { permissionType });
				status = results[permissionType];
			}
			return status == Plugin.Permissions.Abstractions.PermissionStatus.Granted;
		}

        protected override void OnPause()
		{
			// The camera is stopped before the base pause so it is released while the activity is
			// hidden.
			_scannerFragment?.Shutdown();
			base.OnPause();
			if (ViewModel != null)
			{
				ViewModel.Error -= ViewModelOnError;
				// Resetting IsLoading fires the subscription, which hides the progress view and
				// shows the go button again.
				ViewModel.IsLoading = false;
			}
			
			Tracking.StopUsage(this);
			_isActive = false;
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			// Disposing the subscription stops IsLoading changes from reaching views of a
			// destroyed activity.
			_isLoadingSubscription?.Dispose();
			if (_tapFragment != null)
			{
				_tapFragment.Dispose();
				_tapFragment = null;
			}
			if (_scannerFragment != null)
			{
				_scannerFragment.Dispose();
				_scannerFragment = null;
			}
		}

		// Returns true only on Success. A user-resolvable error with failWithErrorDialog set shows
		// Google's dialog with request code 1000 and still returns false.
		bool IsGooglePlayServicesAvailable(bool failWithErrorDialog = true)
		{
			Log.Debug("ScanView", "IsGooglePlayServicesAvailable");
			var googleApiAvailability = GoogleApiAvailability.Instance;
			var resultCode = googleApiAvailability.IsGooglePlayServicesAvailable(this);
			if (resultCode == ConnectionResult.Success)
				return true;

			if (failWithErrorDialog)
			{

					if (googleApiAvailability.IsUserResolvableError(resultCode))
					{
						var errorString = googleApiAvailability.GetErrorString(resultCode);
						Mvx.Trace(MvxTraceLevel.Error, "There is a problem with Google Play Services on this device: {0} - {1}", resultCode, errorString);
						RunOnUiThread(() =>
						{
							googleApiAvailability.GetErrorDialog(this, resultCode, 1000).Show();
						});
					}
					else
					{
						return false;
					}
				
			}

			return resultCode == ConnectionResult.Success;
		}

		AlertDialog.Builder GetBaseErrorBuilder(string title, string message, int iconRes = Android.Resource.Drawable.IcDialogAlert)
		{
			// Uses the action bar's themed context so dialogs match the app bar theme.
			return new AlertDialog.Builder(this.SupportActionBar.ThemedContext)
				   .SetTitle(title)
				   .SetMessage(message)
				   .SetIcon(iconRes);
		}

		ZXingScannerFragment GetNewScannerFragment()
		{
			// Each call inflates a new overlay and resets the shared reticle fields to white
			// visible and green gone.
			_scannerOverlay = LayoutInflater.FromContext(this).Inflate(Resource.Layout.scanner_overlay, null);
			_scannerWhiteRectile = _scannerOverlay.FindViewById<ImageView>(Resource.Id.scanner_rectile_white);
			_scannerGreenRectile = _scannerOverlay.FindViewById<ImageView>(Resource.Id.scanner_rectile_green);
			_scannerWhiteRectile.Visibility = ViewStates.Visible;
			_scannerGreenRectile.Visibility = ViewStates.Gone;
			return new ZXingScannerFragment
			{
				ScanningOptions = new MobileBarcodeScanningOptions
				{
					PossibleFormats = new List<BarcodeFormat>{ BarcodeFormat.QR_CODE },
					DelayBetweenAnalyzingFrames = 750,
				},
				Callback = ScanResultCallback,
				CustomOverlayView = _scannerOverlay,
				UseCustomView = true
			};
		}

		public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
		{
			// Forwards the result to the permissions plugin so the awaited RequestPermissionsAsync
			// in AskCameraPermission can complete.
			Plugin.Permissions.PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);
		}
	}
}
