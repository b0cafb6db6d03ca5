/*
 * Shows one validation result, chosen by key from the service's cached resource. Init receives the
 * key from the list screen, copies the result's title, subtitle, description, status and image URL
 * into bindable properties, and builds the list of actions. Navigate actions are always dropped,
 * and Email actions are also dropped when the extended email task reports that it cannot send
 * mail.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using PRIROLOR.TELLERA.NoiseSentinel.OpenApi.NMTSetupContracts.V1;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using MvvmCross.Plugins.Email;
using SetupCompanion.Core.Resources;
using SetupCompanion.Core.Services;

namespace SetupCompanion.Core.ViewModels
{
    public class ValidationResultDetailViewModel : MvxViewModel
    {
        private readonly INmtSetupClientService _service;
        private IList<ValidationActionViewModel> _actions;
        private string _title;
        private string _subTitle;
        private string _description;
        private string _imageUrl;
        private ValidationResultStatusV1 _status;

        public void Init(string key)
        {
            // First throws if no result has this key, so the key must come from the same
            // Service.Resource the list was built from.
            var result = _service.Resource.ValidationResults.First(x => x.Key == key);

            // This query is deferred; filtering happens only when one of the ToList calls below
            // runs it.
            var actions = result.Actions.Select(action => new ValidationActionViewModel(action))
                .Where(action => action.Kind != ValidationActionKindV1.Navigate);


            // If neither email task can be resolved, Actions stays null.
            if (Mvx.TryResolve<IMvxComposeEmailTaskEx>(out var emailTask))
            {
                // For example, with actions Email, Call and Navigate on a device that cannot send
                // mail, Navigate is removed first, then Email, leaving only Call.
                Actions = emailTask.CanSendEmail
                    ? actions.ToList()
                    : actions.Where(a => a.Kind != ValidationActionKindV1.Email).ToList();
            }
            else if (Mvx.TryResolve<IMvxComposeEmailTask>(out _))
            {
                Actions = actions.ToList();
            }
            
            Title = result.Title;
            SubTitle = result.SubTitle;
            Description = result.Description;
            Status = result.Status;
            ImageUrl = result.ImageUrl;
        }

        public ValidationResultDetailViewModel(INmtSetupClientService service)
        {
            _service = service;
        }

        public IList<ValidationActionViewModel> Actions
        {
            get => _actions;
            set
            {
                _actions = value;
                RaisePropertyChanged(() => Actions);
            }
        }
        
        public string Title
        {
            get => _title;
            set { _title = value;
                RaisePropertyChanged(() => Title);
            }
        }
        
        public string SubTitle
        {
            get => _subTitle;
            set
            {
                _subTitle = value;
                RaisePropertyChanged(() => SubTitle);
            }
        }
        
        public string Description
        {
            get => _description;
            set
            {
                _description = value;
                RaisePropertyChanged(() => Description);
            }
        }
        
        public string ImageUrl
        {
            get => _imageUrl;
            set
            {
                _imageUrl = value;
                RaisePropertyChanged(() => ImageUrl);
                // HasImageUrl is derived from ImageUrl, so its change is raised here as well.
                RaisePropertyChanged(() => HasImageUrl);
            }
        }

        public bool HasImageUrl => !string.IsNullOrEmpty(ImageUrl);

        public ValidationResultStatusV1 Status
        {
            get => _status;
            set
            {
                _status = value;
                RaisePropertyChanged(() => Status);
            }
        }
    }

}
