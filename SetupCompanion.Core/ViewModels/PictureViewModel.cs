/*
 * Shows, captures and uploads the picture for the current resource's location. When a resource
 * arrives, OnResourceSet records its image URL and runs DownloadPictureCommand, which fills Bytes
 * from the service. Taking or choosing a picture replaces Bytes through OnPicture and sets
 * IsDirty, which enables SavePictureCommand to upload the bytes for the location id. Bytes and
 * IsDirty are the shared state, and a null Bytes means not yet loaded, so Bytes must be cleared
 * before a new download can happen.
 */
#define TRACE

using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;
using Cheesebaron.MvxPlugins.Connectivity;
using Cheesebaron.MvxPlugins.Settings.Interfaces;
using MvvmCross.Platform;
using MvvmCross.Platform.Exceptions;
using MvvmCross.Plugins.PictureChooser;
using MvvmCross.Core.ViewModels;
using MvvmCross.Plugins.Messenger;
using SetupCompanion.Core.Resources;
using SetupCompanion.Core.Services;
using HockeyApp;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;

namespace SetupCompanion.Core.ViewModels
{
    public class PictureViewModel : ChildViewModel
    {
        public PictureViewModel(INmtSetupClientService service, IMvxMessenger messenger, ISettings settings, IConnectivity connectivity, IAppVersion appVersion) : base(service, messenger, settings, connectivity, appVersion)
        {
            // Starts with a fixed placeholder path, exposed through ErrorImagePath.
            ErrorImagePath = "res:noimage";
        }

        /// <summary>
        /// Called when the inherited Resource changes. It resets the dirty and loading flags first,
        /// then downloads only when the location's image URL differs from the one held. For
        /// example, if _imageUrl already equals the URL just received, the cached Bytes stay and no
        /// request is made.
        /// </summary>
        public override void OnResourceSet()
        {
            IsDirty = false;
            IsLoading = false;
            if (Resource.Location == null)
            {
                return;
            }

            if (Resource.Location.ImageUrl == _imageUrl)
            {
                return;
            }

            ImageUrl = Resource.Location.ImageUrl;
            // InternalDownloadPicture returns without fetching while Bytes is non-null, so the old
            // picture must be cleared here or the new URL would never be downloaded.
            Bytes = null;
            DownloadPictureCommand.Execute(null);
        }

        private string _errorImagePath;
        public string ErrorImagePath
        {
            get => _errorImagePath;
            set => SetProperty(ref _errorImagePath, value);
        }

        private byte[] _bytes;
        public byte[] Bytes
        {
            get => _bytes;
            set
            {
                SetProperty(ref _bytes, value);
                // HasImage is computed from Bytes, so bindings on it are told to re-read whenever
                // Bytes changes.
                RaisePropertyChanged(nameof(HasImage));
            }
        }

        private string _imageUrl;
        public string ImageUrl
        {
            get => _imageUrl;
            set => SetProperty(ref _imageUrl, value);
        }

        /// <summary>
        /// False for both a null and a zero-length array.
        /// </summary>
        public bool HasImage => Bytes != null && Bytes.Length > 0;

        private MvxAsyncCommand _takePictureCommand;
        public ICommand TakePictureCommand
        {
            get
            {
                _takePictureCommand = _takePictureCommand ?? new MvxAsyncCommand(DoTakePicture);
                return _takePictureCommand;
            }
        }

        private MvxCommand _browsePictureCommand;
        public ICommand BrowsePictureCommand
        {
            get
            {
                _browsePictureCommand = _browsePictureCommand ?? new MvxCommand(DoBrowsePicture);
                return _browsePictureCommand;
            }
        }

        /// <summary>
        /// Checks storage permission before opening the camera, and asks for it only if it is not
        /// granted, reading the Storage entry from the returned dictionary. A denial ends the
        /// method silently. The picture is limited to 400 pixels on its longest side at 95 percent
        /// quality and arrives in OnPicture, while the empty cancel callback leaves all state
        /// untouched.
        /// </summary>
        private async Task DoTakePicture()
        {
            Mvx.TaggedTrace("PictureViewModel:DoTakePicture", "HasImage: {0}", HasImage);
            MetricsManager.TrackEvent("NewPicture");

            var permissionType = Permission.Storage;

            var status = await CrossPermissions.Current.CheckPermissionStatusAsync(permissionType);
            if (status != PermissionStatus.Granted)
            {
                status = (await CrossPermissions.Current.RequestPermissionsAsync(permissionType))[permissionType];
            }

            if (status != PermissionStatus.Granted)
            {
                return;
            }

            Mvx.Resolve<IMvxPictureChooserTask>()
                .TakePicture(400, 95, OnPicture, () => { });
        }

        /// <summary>
        /// Holds the chooser that started a library browse so that ContinueFilePicker can hand
        /// platform continuation arguments back to that same instance. Only DoBrowsePicture sets
        /// it, so ContinueFilePicker does nothing before the first browse.
        /// </summary>
        private IMvxPictureChooserTask _currentChooserTask;

        private void DoBrowsePicture()
        {
            Mvx.TaggedTrace("PictureViewModel:DoBrowsePicture", "HasImage: {0}", HasImage);
            MetricsManager.TrackEvent("PictureFromGallery");

            _currentChooserTask = Mvx.Resolve<IMvxPictureChooserTask>();
            _currentChooserTask.ChoosePictureFromLibrary(400, 95, OnPicture, () => { });
        }

        public void ContinueFilePicker(object args)
        {
            _currentChooserTask?.ContinueFileOpenPicker(args);
        }

        /// <summary>
        /// Skips the request when there is no URL or a picture is already held. Otherwise it sets
        /// the loading state with an empty message and stores the downloaded bytes, which also
        /// updates HasImage.
        /// </summary>
        private async Task InternalDownloadPicture()
        {
            if (string.IsNullOrEmpty(ImageUrl) || Bytes != null)
            {
                return;
            }

            Mvx.Trace("Downloading image from: {0}", ImageUrl);
            LoadingMessage = "";
            IsLoading = true;

            Bytes = await Service.DownloadPictureFromUrlAsync(ImageUrl).ConfigureAwait(false);
        }

        /// <summary>
        /// InternalDownloadPicture() is called when the command runs, so the download has already
        /// started when its task is handed to TryDoApiStuffAsync together with the download error
        /// text.
        /// </summary>
        public ICommand DownloadPictureCommand =>
            new MvxAsyncCommand(() =>
                TryDoApiStuffAsync(InternalDownloadPicture(), AppStrings.ErrorDownloadPicture));

        /// <summary>
        /// Receives the chooser's stream. A null stream leaves IsDirty false and Bytes unchanged.
        /// Otherwise the stream is copied to memory on the thread pool and then disposed. IsDirty
        /// is set only after Bytes is assigned, and an exception during the copy clears IsDirty, so
        /// no save is offered.
        /// </summary>
        private async void OnPicture(Stream pictureStream)
        {
            if (pictureStream == null)
            {
                IsDirty = false;
                return;
            }

            await Task.Run(async () =>
            {
                try
                {
                    using (pictureStream)
                    using (var memoryStream = new MemoryStream())
                    {
                        // Copy the picture stream to a memory stream so we can use the bytes
                        await pictureStream.CopyToAsync(memoryStream).ConfigureAwait(false);

                        // Save it to bytes
                        Bytes = memoryStream.ToArray();
                    }

                    // Flag that the data needs to be saved
                    IsDirty = true;
                }
                catch (Exception ex)
                {
                    Mvx.TaggedError("PicuteViewModel:OnPicture", "Got exception: {0}", ex.ToLongString());
                    IsDirty = false;
                }
            }).ConfigureAwait(false);
        }

        private MvxAsyncCommand _savePictureCommand;
        public ICommand SavePictureCommand
        {
            get
            {
                // The can-execute predicate ties saving to IsDirty, which is set only by a
                // completed copy in OnPicture.
                _savePictureCommand = _savePictureCommand ?? new MvxAsyncCommand(DoSavePictureCommand, () => IsDirty);
                return _savePictureCommand;
            }
        }

        private async Task DoSavePictureCommand()
        {
            Mvx.TaggedTrace("PictureViewModel:SavePictureCommand:begin", "HasImage: {0}", HasImage);
            MetricsManager.TrackEvent("SavePicture");
            // Uploads the current Bytes for the resource's location id.
            var serviceTask = Service.UpdateLocationPictureAsync(Resource.Location.Id, Bytes);

            var result = await TryDoApiStuffAsync(serviceTask, AppStrings.ErrorSavePicture, AppStrings.SavingPicture).ConfigureAwait(false);

            // A failed save leaves IsDirty true so the user can retry. For example, a result of
            // false gives IsDirty true, and a result of true gives false.
            IsDirty = !result;
            Mvx.TaggedTrace("PictureViewModel:SavePictureCommand:end", "IsLoading: {0}", IsLoading);
            Mvx.TaggedTrace("PictureViewModel:SavePictureCommand:end", "IsDirty: {0}", IsDirty);
        }
    }
}
