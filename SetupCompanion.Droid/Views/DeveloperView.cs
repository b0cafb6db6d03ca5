/*
 * Shows the screen for DeveloperViewModel, titled API, by setting its layout once the base
 * activity has been created.
 */
using Android.App;
using Android.OS;
using MvvmCross.Droid.Support.V7.AppCompat;
using SetupCompanion.Core.ViewModels;

namespace SetupCompanion.Droid.Views
{
    [Activity(Label = "API")]
    public class DeveloperView : MvxAppCompatActivity<DeveloperViewModel>
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.developerview);
        }
    }
}
