/*
 * Shows the app information screen. Each of the three buttons builds a fresh page fragment, bound
 * to the matching part of the view model, and ShowPage swaps it into the content container. The
 * About page is shown as soon as the activity is created.
 */
using Android.App;
using Android.OS;
using Android.Widget;
using MvvmCross.Droid.Support.V7.AppCompat;
using SetupCompanion.Core.Resources;
using SetupCompanion.Core.ViewModels;
using SetupCompanion.Droid.Views.Fragments;
using Fragment = Android.Support.V4.App.Fragment;

namespace SetupCompanion.Droid.Views
{
    /// <summary>The app's information: a page each for About, Legal and Privacy, chosen by the buttons on top.</summary>
    [Activity(Label = "About")]
    public class AppInfoView : MvxAppCompatActivity<AppInfoViewModel>
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // The layout must be set first, because FindViewById searches the content view.
            SetContentView(Resource.Layout.appinfoview);
            Title = AppStrings.About;
            FindViewById<Button>(Resource.Id.appinfo_about).Click += (s, e) => ShowPage(new AboutFragment { ViewModel = ViewModel.About });
            FindViewById<Button>(Resource.Id.appinfo_legal).Click += (s, e) => ShowPage(new LegalFragment { ViewModel = ViewModel.Legal });
            FindViewById<Button>(Resource.Id.appinfo_privacy).Click += (s, e) => ShowPage(new PrivacyFragment { ViewModel = ViewModel.Privacy });
            // Without this call the container stays empty until a button is tapped.
            ShowPage(new AboutFragment { ViewModel = ViewModel.About });
        }

        private void ShowPage(Fragment page)
        {
            // Replace drops the current page, and nothing is added to the back stack, so Back
            // leaves the activity instead of returning to the previous page.
            SupportFragmentManager.BeginTransaction()
                                  .Replace(Resource.Id.appinfo_content, page)
                                  .Commit();
        }
    }
}
