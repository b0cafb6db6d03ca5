/*
 * Shows the welcome screen with a toolbar and displays the view model's Error text in an alert.
 * The alert is checked once when the activity is created and again whenever Error changes. The
 * Error subscription is released in Dispose, and any open alert is dismissed in OnDestroy.
 */
using System;
using Android.OS;
using Android.App;
using HockeyApp.Android;
using Android.Widget;
using Android.Support.V7.Widget;
using MvvmCross.Droid.Support.V7.AppCompat;
using SetupCompanion.Core.ViewModels;
using MvvmCross.Platform;
using MvvmCross.Platform.WeakSubscription;

using SetupCompanion.Core.Resources;
using Android.Transitions;

namespace SetupCompanion.Droid.Views
{
    [Activity(Label="@string/applicationname", Theme="@style/Theme.Oblavel.NoTitle" )]
    public class WelcomeActivity : MvxAppCompatActivity<WelcomeViewModel>
    {
        private IDisposable _errorToken;
        private AlertDialog _dialog;
        private Android.Support.V7.Widget.Toolbar _toolbar;

        protected override void OnCreate(Bundle bundle)
        {
            // Window features must be requested before any content is added, so this comes before
            // base.OnCreate and SetContentView.
            RequestWindowFeature(Android.Views.WindowFeatures.NoTitle);
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.welcome);
            _toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(_toolbar);
            // The weak subscription does not keep the activity alive. It is released in
            // Dispose(true), not in OnDestroy.
            _errorToken = ViewModel.WeakSubscribe(() => ViewModel.Error, OnError);
            // Shows an error that was already set before the subscription existed, since the
            // subscription only reacts to later changes.
            ShowError();

            string hockeyAppID = "YOUR_HOCKEYAPP_APP_ID";
            CrashManager.Register(this, hockeyAppID);
        }

        private void OnError(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            ShowError();
        }

        protected override void Dispose(bool disposing)
        {
            if(disposing)
            {
                // Nulled after disposal so that nothing else uses the released token.
                _errorToken.Dispose();
                _errorToken = null;
            }
            base.Dispose(disposing);
        }

        protected override void OnDestroy()
        {
            // Dismissing first keeps an open alert from staying attached to the destroyed
            // activity.
            _dialog?.Dismiss();
            base.OnDestroy();
        }

        private void ShowError()
        {
            // A null or empty Error shows nothing.
            if (string.IsNullOrEmpty(ViewModel.Error))
            {
                return;
            }

            // While an alert is open, a newer Error is not shown; the open alert keeps the earlier
            // message.
            if (_dialog != null && _dialog.IsShowing)
            {
                return;
            }

            _dialog = new AlertDialog.Builder(this)
                .SetIcon(Android.Resource.Drawable.IcDialogAlert)
                .SetMessage(ViewModel.Error)
                .SetTitle(AppStrings.Error)
                .SetPositiveButton(AppStrings.Ok, (s, e) => { })
                .Create();

            _dialog.Show();
        }
    }
}
