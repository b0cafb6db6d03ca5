using Android.App;
using SetupCompanion.Core.Services;

namespace SetupCompanion.Droid
{
    /// <summary>The app's version name from its package.</summary>
    public class PackageAppVersion : IAppVersion
    {
        public string AppVersion => Application.Context.PackageManager.GetPackageInfo(Application.Context.PackageName, 0).VersionName;
    }
}
