/*
 * Hosts the VMT control screen. It switches the BLE adapter to low-latency scanning and sets up a
 * toolbar with an up button. Between OnStart and OnStop it weakly subscribes to IsScanning,
 * IsConnected and IsWriting, and calls the view model's Showing and Dismissing at the matching
 * points. Scanning and writing share one spinner progress dialog whose message names the current
 * action, and connection changes rebuild the options menu. That menu contains a disabled status
 * item reading connected or disconnected.
 */
using System;
using System.ComponentModel;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Support.V4.App;
using Android.Runtime;
using Android.Support.V7.Widget;
using MvvmCross.Platform;
using MvvmCross.Platform.WeakSubscription;
using MvvmCross.Droid.Support.V7.AppCompat;
using SetupCompanion.Core;
using SetupCompanion.Core.ViewModels;
using SetupCompanion.Core.Resources;

namespace SetupCompanion.Droid.Views
{
    /// <summary>
    /// Because screen-size and orientation changes are listed here, rotating does not recreate the
    /// activity, so the subscriptions and the progress dialog stay in place.
    /// </summary>
    [Activity(Theme="@style/Theme.Oblavel.NoTitle", ParentActivity = typeof(HomeView),
        ConfigurationChanges=Android.Content.PM.ConfigChanges.ScreenSize | Android.Content.PM.ConfigChanges.Orientation)]
    [MetaData("android.support.PARENT_ACTIVITY", Value="setupcompanion.droid.views.HomeView")]
    public class VMTControlView : MvxAppCompatActivity<VMTControlViewModel>
    {
        private IDisposable _scanningSubscription;
        private IDisposable _connectedSubscription;
        private ProgressDialog _progressDialog;
        private IDisposable _savingSubscription;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // Only the Android adapter type exposes ScanMode; with any other adapter type the
            // setting is skipped.
            var adapter = ViewModel.VMTService.Adapter as Plugin.BLE.Android.Adapter;
            if(adapter != null)
            {
                adapter.ScanMode = Plugin.BLE.Abstractions.Contracts.ScanMode.LowLatency;
            }

            SetContentView(Resource.Layout.vmtcontrol);
            var toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            Title = AppStrings.VMTControl;
        }

        private void OnConnectedChanged(Object sender, PropertyChangedEventArgs e)
        {
            // Invalidating the menu makes OnPrepareOptionsMenu run again with the new IsConnected
            // value.
            InvalidateOptionsMenu();
        }

        private void OnScanningChanged(Object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            // Scanning and writing share one dialog. If writing starts during a scan, the message
            // switches to saving; when scanning then ends, the dialog is dismissed even though
            // IsWriting is still true.
            if(ViewModel.IsScanning)
            {
                DismissDialog();
                EnsureDialog();
                _progressDialog.SetMessage(AppStrings.ScanningVMTTitle);
                _progressDialog.Show();
            }
            else
            {
                DismissDialog();
            }
        }

        private void OnSavingChanged(Object sender, PropertyChangedEventArgs e)
        {
            if(ViewModel.IsWriting)
            {
                DismissDialog();
                EnsureDialog();
                _progressDialog.SetMessage(AppStrings.VMTSaving);
                _progressDialog.Show();
            }
            else
            {
                DismissDialog();
            }
        }

        private void EnsureDialog()
        {
            // Creates the single dialog lazily and reuses it for both messages.
            if(_progressDialog == null)
            {
                _progressDialog = new ProgressDialog(this);
                _progressDialog.SetProgressStyle(ProgressDialogStyle.Spinner);
            }
        }

        private void DismissDialog()
        {
            if(_progressDialog != null && _progressDialog.IsShowing)
            {
                _progressDialog.Dismiss();
            }
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.vmtcontrol, menu);
            return true;
        }

        public override bool OnPrepareOptionsMenu(IMenu menu)
        {
            var menuItem = menu.FindItem(Resource.Id.homeItemConnected);
            // The status item is always disabled, so it acts as a label.
            menuItem.SetEnabled(false);
            if(ViewModel.IsConnected)
            {
                menuItem.SetTitle(AppStrings.VMTConnected);
            }
            else
            {
                menuItem.SetTitle(AppStrings.VMTDisconnected);
            }
            return base.OnPrepareOptionsMenu(menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Android.Resource.Id.Home)
            {
                // The toolbar's up arrow goes through the same path as the back button.
                OnBackPressed();
                return true;
            }
            return base.OnOptionsItemSelected(item);
        }

        public override void OnBackPressed()
        {
            // Goes to the parent HomeView instead of calling base.OnBackPressed.
            NavUtils.NavigateUpFromSameTask(this);
        }

        protected override void OnStart()
        {
            base.OnStart();
            // The handlers run only when a value changes. If IsScanning or IsWriting is already
            // true at start, no dialog appears until the next change.
            EnsureDialog();
            _scanningSubscription = ViewModel.WeakSubscribe<bool>(() => ViewModel.IsScanning, OnScanningChanged);
            _connectedSubscription = ViewModel.WeakSubscribe<bool>(() => ViewModel.IsConnected, OnConnectedChanged);
            _savingSubscription = ViewModel.WeakSubscribe<bool>(() => ViewModel.IsWriting, OnSavingChanged);
            // Paired with Dismissing in OnStop, so the view model sees one call per start and
            // stop.
            ViewModel.Showing();
        }

        protected override void OnStop()
        {
            _scanningSubscription?.Dispose();
            _connectedSubscription?.Dispose();
            _savingSubscription?.Dispose();
            // The subscriptions are disposed before Dismissing, so changes made during Dismissing
            // no longer touch the dialog.
            ViewModel.Dismissing();
            base.OnStop();
        }

        protected override void OnDestroy()
        {
            // Dismissing first keeps a dialog window from staying attached to the destroyed
            // activity.
            DismissDialog();
            base.OnDestroy();
        }
    }
}
