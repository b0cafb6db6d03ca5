using Android.App;
using Android.Content.PM;
using MvvmCross.Droid.Views;

namespace SetupCompanion.Droid
{
    /// <summary>The launcher: runs the Setup, then the app start opens Welcome or Scan.</summary>
    [Activity(Label = "@string/applicationname", MainLauncher = true, NoHistory = true, Theme = "@style/Theme.Oblavel.NoTitle", ScreenOrientation = ScreenOrientation.Portrait)]
    public class SplashScreen : MvxSplashScreenActivity
    {
        public SplashScreen() : base(Resource.Layout.SplashScreen)
        {
        }
    }
}
