using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;

namespace SetupCompanion.Core.ViewModels
{
    /// <summary>The app's information: its pages about the app, the legal notes and privacy.</summary>
    public class AppInfoViewModel : MvxViewModel
    {
        public AboutViewModel About { get; } = Mvx.IocConstruct<AboutViewModel>();
        public LegalViewModel Legal { get; } = Mvx.IocConstruct<LegalViewModel>();
        public PrivacyViewModel Privacy { get; } = Mvx.IocConstruct<PrivacyViewModel>();
    }
}
