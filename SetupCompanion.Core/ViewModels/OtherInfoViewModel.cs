/*
 * Holds the bindable details of one linked resource: name, type, serial, binding start, end and
 * status. It also holds the location and resource ids that OtherInfoCollectionViewModel uses to
 * match it on refresh. Each property stores its value through SetProperty so that the view is
 * notified of changes.
 */
using System;

namespace SetupCompanion.Core.ViewModels
{
  public class OtherInfoViewModel : SimpleViewModel
  {
    private string _name;
    private string _type;
    private string _serial;
    private Guid _locationId;
    /// <summary>
    /// The key used to find this entry again on each refresh; it is set when the entry is created.
    /// </summary>
    private Guid _resourceId;
    /// <summary>
    /// Binding times are nullable and stored as given, without conversion to local time.
    /// </summary>
    private DateTime? _bindingStart;
    private DateTime? _bindingEnd;
    private string _bindingStatus;

    public string Name
    {
      get => _name;
      set => SetProperty(ref _name, value);
    }

    public string Type
    {
      get => _type;
      set => SetProperty(ref _type, value);
    }

    public string Serial
    {
      get => _serial;
      set => SetProperty(ref _serial, value);
    }

    public Guid LocationId
    {
      get => _locationId;
      set => SetProperty(ref _locationId, value);
    }

    public Guid ResourceId
    {
      get => _resourceId;
      set => SetProperty(ref _resourceId, value);
    }

    public DateTime? BindingStart
    {
      get => _bindingStart;
      set => SetProperty(ref _bindingStart, value);
    }

    public DateTime? BindingEnd
    {
      get => _bindingEnd;
      set => SetProperty(ref _bindingEnd, value);
    }

    public string BindingStatus
    {
      get => _bindingStatus;
      set => SetProperty(ref _bindingStatus, value);
    }
  }
}
