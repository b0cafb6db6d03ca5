/*
 * Keeps a list of view models for the other resources linked to the current resource, matched by
 * resource id. On each OnResourceSet it updates entries whose id is still present, adds entries
 * for new ids and removes entries whose id is gone. Bound list views therefore see individual item
 * changes instead of a rebuilt collection. HasOtherResources is raised at the end because it is
 * computed from the collection.
 */
using System;
using System.Linq;
using PRIROLOR.TELLERA.NoiseSentinel.OpenApi.CoreContracts.V1;
using Cheesebaron.MvxPlugins.Connectivity;
using MvvmCross.Core.ViewModels;
using MvvmCross.Plugins.Messenger;
using SetupCompanion.Core.Services;
using Cheesebaron.MvxPlugins.Settings.Interfaces;

namespace SetupCompanion.Core.ViewModels
{
  public class OtherInfoCollectionViewModel : ChildViewModel
  {
    public OtherInfoCollectionViewModel(INmtSetupClientService service, IMvxMessenger messenger, ISettings settings, IConnectivity connectivity, IAppVersion appVersion) 
      : base(service, messenger, settings, connectivity, appVersion)
    {
    }

    public override void OnResourceSet()
    {
      // A resource without the list leaves the collection untouched.
      if (Resource?.OtherResources == null) return;
      // An empty list before any collection exists returns early, so HasOtherResources stays false
      // and no collection is created.
      if (!Resource.OtherResources.Any() && OtherInfoViewModels == null) return;
      if (OtherInfoViewModels == null)
        OtherInfoViewModels = new MvxObservableCollection<OtherInfoViewModel>();

      foreach (var otherResource in Resource.OtherResources)
      {
        var resourceId = otherResource.Binding.ResourceId;
        // Matching is by ResourceId. A repeated id in the input finds the entry added a moment
        // earlier, so it ends up as one entry holding the later values; LocationId is set only
        // when an entry is created.
        var otherResourceViewModel = OtherInfoViewModels.FirstOrDefault(info => info.ResourceId == resourceId);
        if (otherResourceViewModel != null)
        {
          otherResourceViewModel.Name = otherResource.Name;
          otherResourceViewModel.Serial = otherResource.Resource.Serial;
          otherResourceViewModel.Type = otherResource.Resource.Type;
          otherResourceViewModel.BindingStart = otherResource.Binding.Start;
          otherResourceViewModel.BindingEnd = otherResource.Binding.End;
          otherResourceViewModel.BindingStatus = otherResource.Binding.Status;
        }
        else
        {
          var otherInfoViewModel = new OtherInfoViewModel
          { 
            Name = otherResource.Name, 
            Serial =  otherResource.Resource.Serial,
            Type = otherResource.Resource.Type,
            BindingStart = otherResource.Binding.Start,
            BindingEnd = otherResource.Binding.End,
            BindingStatus = otherResource.Binding.Status,
            LocationId = otherResource.Binding.LocationId,
            ResourceId = otherResource.Binding.ResourceId
          };
          OtherInfoViewModels.Add(otherInfoViewModel);
        }      
      }

      // Iterates over a copy because removing from the collection while enumerating it would
      // throw. Example: entries A and B with incoming B and C leaves B updated, C added and A
      // removed.
      foreach (var otherInfoViewModel in OtherInfoViewModels.ToArray())
      {
        if (Resource.OtherResources.All(r => r.Binding.ResourceId != otherInfoViewModel.ResourceId))
        {
          OtherInfoViewModels.Remove(otherInfoViewModel);
        }
      }

      // Raised on every successful pass, since adds and removals can change whether any entries
      // remain.
      RaisePropertyChanged(() => HasOtherResources);
    }

    public bool HasOtherResources =>
      OtherInfoViewModels != null && OtherInfoViewModels.Any();

    public MvxObservableCollection<OtherInfoViewModel> OtherInfoViewModels { get; private set; }
  }
}
