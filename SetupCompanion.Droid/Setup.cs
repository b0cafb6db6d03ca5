using Android.Content;
using MvvmCross.Core.ViewModels;
using MvvmCross.Core.Views;
using MvvmCross.Droid.Platform;
using MvvmCross.Droid.Views;
using MvvmCross.Platform;
using SetupCompanion.Core;
using SetupCompanion.Core.Services;

namespace SetupCompanion.Droid
{
    /// <summary>Starts the app on Android: what the Android part supplies, then Core's App.</summary>
    public class Setup : MvxAndroidSetup
    {
        public Setup(Context applicationContext) : base(applicationContext)
        {
        }

        public override void Initialize()
        {
            Mvx.RegisterSingleton<IAppVersion>(new PackageAppVersion());
            base.Initialize();
        }

        protected override IMvxApplication CreateApp()
        {
            return new App();
        }

        protected override IMvxViewPresenter CreateViewPresenter()
        {
            return new ClearStackViewPresenter(this);
        }
    }

    /// <summary>Starts each view model's activity; a request whose presentation bundle holds
    /// PresentationBundleFlagKeys.ClearStack starts it on a cleared stack.</summary>
    public class ClearStackViewPresenter : MvxAndroidViewPresenter
    {
        public ClearStackViewPresenter(Setup setup) : base(setup.ExecutableAssembly)
        {
        }

        protected override Intent CreateIntentForRequest(MvxViewModelRequest request)
        {
            var intent = base.CreateIntentForRequest(request);
            if (request.PresentationValues.ContainsKey(PresentationBundleFlagKeys.ClearStack))
            {
                intent.AddFlags(ActivityFlags.NewTask | ActivityFlags.ClearTask);
            }
            return intent;
        }
    }
}
