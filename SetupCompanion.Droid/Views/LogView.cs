/*
 * Shows the log screen for its view model from one layout; NoHistory keeps the activity out of the
 * back stack once it is left.
 */
using Android.App;
using Android.OS;
using MvvmCross.Droid.Support.V7.AppCompat;
using SetupCompanion.Core.ViewModels;

namespace SetupCompanion.Droid.Views
{
    [Activity(Label = "Log", NoHistory = true)]
    public class LogView : MvxAppCompatActivity<LogViewModel>
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.logView);
        }
    }
}
