/*
 * Edits a location's description. It keeps the loaded text and the edited text apart and marks the
 * part dirty while they differ. On save it sends only the description to the service, and updates
 * the loaded resource only after the call succeeds.
 */
using System.Windows.Input;
using Cheesebaron.MvxPlugins.Connectivity;
using Cheesebaron.MvxPlugins.Settings.Interfaces;
using MvvmCross.Core.ViewModels;
using MvvmCross.Plugins.Messenger;
using PRIROLOR.TELLERA.NoiseSentinel.OpenApi.NMTSetupContracts.V1;
using SetupCompanion.Core.Resources;
using SetupCompanion.Core.Services;

namespace SetupCompanion.Core.ViewModels
{
    public class DescriptionViewModel : ChildViewModel
    {
        private string _description;
        private string _origDescription;

        public DescriptionViewModel(INmtSetupClientService service, IMvxMessenger messenger, ISettings settings, IConnectivity connectivity, IAppVersion appVersion)
            : base(service, messenger, settings, connectivity, appVersion)
        {
        }

        public override void OnResourceSet()
        {
            // Clears any loading state left from an earlier resource. With no location, both
            // fields keep their previous text.
            IsLoading = false;
            if (Resource?.Location == null) return;
            // OrigDescription is set before Description, so IsDirty ends false once both hold the
            // same text.
            OrigDescription = Resource.Location.Description;
            Description = Resource.Location.Description;
        }

        public string Description
        {
            get => _description;
            set
            {
                SetProperty(ref _description, value);
                // IsDirty is recomputed on every set, even when SetProperty finds no change.
                IsDirty = _description != _origDescription;
            }
        }

        public string OrigDescription
        {
            get => _origDescription;
            private set
            {
                SetProperty(ref _origDescription, value);
                IsDirty = _description != _origDescription;
            }
        }

        private MvxAsyncCommand _saveDescriptionCommand;
        public ICommand SaveDescriptionCommand => _saveDescriptionCommand ?? (_saveDescriptionCommand = new MvxAsyncCommand(async () =>
        {
            HockeyApp.MetricsManager.TrackEvent("SaveDescription");
            // The text is captured before the call, so edits typed while saving are not recorded
            // as the original.
            var description = Description;
            var result = Service.UpdateLocationAsync(Resource.Location.Id, new LocationDetailsV1
            {
                Description = description,
                UpdateDescription = true
            });

            if (await TryDoApiStuffAsync(result, AppStrings.ErrorSavingDescription, AppStrings.SavingDescription))
            {
                // Only on success do the shared resource and the original change. This clears
                // IsDirty unless the text was edited in the meantime.
                Resource.Location.Description = description;
                OrigDescription = description;
            }
        }));

        private MvxCommand _resetToOrigDescriptionCommand;
        public ICommand ResetToOrigDescriptionCommand => _resetToOrigDescriptionCommand ??
            (_resetToOrigDescriptionCommand = new MvxCommand(() => Description = OrigDescription));
    }
}
