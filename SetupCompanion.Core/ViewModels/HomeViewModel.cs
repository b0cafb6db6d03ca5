/*
 * Builds the five parts with the same dependencies and forwards their changes. Loading state and
 * message bubble up to the screen, and a new resource makes IsVMT re-evaluate. Start hands every
 * part the service's current resource; after that, each part keeps itself current through the
 * messenger. Dispose unhooks the handlers and disposes each part.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Cheesebaron.MvxPlugins.Connectivity;
using Cheesebaron.MvxPlugins.Settings.Interfaces;
using MvvmCross.Core.ViewModels;
using MvvmCross.Plugins.Messenger;
using SetupCompanion.Core.Models;
using SetupCompanion.Core.Services;

namespace SetupCompanion.Core.ViewModels
{
    /// <summary>
    /// The monitor's home screen: its parts each show one side of the loaded resource, and the screen
    /// is loading while any part is.
    /// </summary>
    public class HomeViewModel : ViewModelBase, IDisposable
    {
        private readonly ChildViewModel[] _children;

        public HomeViewModel(INmtSetupClientService service, IMvxMessenger messenger, ISettings settings, IConnectivity connectivity, IAppVersion appVersion)
            : base(appVersion, settings, service)
        {
            Info = new InfoViewModel(service, messenger, settings, connectivity, appVersion);
            Location = new LocationViewModel(service, messenger, settings, connectivity, appVersion);
            Picture = new PictureViewModel(service, messenger, settings, connectivity, appVersion);
            Description = new DescriptionViewModel(service, messenger, settings, connectivity, appVersion);
            OtherInfo = new OtherInfoCollectionViewModel(service, messenger, settings, connectivity, appVersion);
            // The array order decides whose message LoadingMessage shows when several parts load
            // at once.
            _children = new ChildViewModel[] { Info, Location, Picture, Description, OtherInfo };
            foreach (var child in _children)
            {
                child.PropertyChanged += OnChildPropertyChanged;
            }
        }

        public override void Start()
        {
            foreach (var child in _children)
            {
                // Each assignment runs that part's OnResourceSet, even when the resource is null.
                child.Resource = Service.Resource;
            }
        }

        public InfoViewModel Info { get; }
        public LocationViewModel Location { get; }
        public PictureViewModel Picture { get; }
        public DescriptionViewModel Description { get; }
        public OtherInfoCollectionViewModel OtherInfo { get; }

        /// <summary>
        /// Read through from the Location part each time rather than stored here.
        /// </summary>
        public MapType MapType => Location.MapType;

        public bool IsLoading => _children.Any(child => child.IsLoading);

        /// <summary>
        /// Takes the first loading part in array order. For example, if Picture and Description
        /// both load, Picture's message shows.
        /// </summary>
        public string LoadingMessage => _children.FirstOrDefault(child => child.IsLoading)?.LoadingMessage;

        /// <summary>
        /// True when the type contains VMT in any letter case. A missing resource or type yields
        /// null, and null compared with 0 is false.
        /// </summary>
        public bool IsVMT => Service.Resource?.Type?.IndexOf("VMT", StringComparison.OrdinalIgnoreCase) >= 0;

        public ICommand RefreshResourceCommand => Info.RefreshResourceCommand;

        private MvxCommand _goToVmtControlCommand;
        public ICommand GoToVmtControlCommand => _goToVmtControlCommand ??
            (_goToVmtControlCommand = new MvxCommand(() => ShowViewModel<VMTControlViewModel>(new { serial = Service.Serial }), () => IsVMT));

        private MvxCommand _closeCommand;
        public ICommand CloseCommand => _closeCommand ?? (_closeCommand = new MvxCommand(() => Close(this)));

        private void OnChildPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == nameof(ChildViewModel.IsLoading) || args.PropertyName == nameof(ChildViewModel.LoadingMessage))
            {
                // Re-raised under the same name, which matches this view model's IsLoading and
                // LoadingMessage, so views bound here refresh.
                RaisePropertyChanged(args.PropertyName);
            }
            if (args.PropertyName == nameof(ChildViewModel.Resource))
            {
                RaisePropertyChanged(() => IsVMT);
            }
        }

        public void Dispose()
        {
            foreach (var child in _children)
            {
                child.PropertyChanged -= OnChildPropertyChanged;
                child.Dispose();
            }
        }
    }
}
