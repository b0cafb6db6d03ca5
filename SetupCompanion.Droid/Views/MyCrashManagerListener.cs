using HockeyApp.Android;

namespace SetupCompanion.Droid.Views
{
    /// <summary>Sends crash reports without asking the user first.</summary>
    public class MyCrashManagerListener : CrashManagerListener
    {
        public override bool ShouldAutoUploadCrashes()
        {
            return true;
        }
    }
}
