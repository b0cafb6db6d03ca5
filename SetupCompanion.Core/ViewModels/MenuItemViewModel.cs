/*
 * Provides side menu entries: a base with a bindable title, a title-only group header, and a
 * generic item that carries an image, a badge count and a command that navigates to the view model
 * named by its type argument.
 */
using System.Windows.Input;
using MvvmCross.Core.ViewModels;

namespace SetupCompanion.Core.ViewModels
{
  public abstract class BaseMenuItemViewModel : MvxViewModel
  {
    private string _title;
    public string Title
    {
      get => _title;
      set
      {
        _title = value;
        RaisePropertyChanged(() => Title);
      }
    }
  }

  public class GroupMenuItemViewModel : BaseMenuItemViewModel
  {}

  public class MenuItemViewModel<TViewModel> : BaseMenuItemViewModel where TViewModel : IMvxViewModel
  {
    private int _badgeCount;
    private string _imageUrl;

    public string ImageUrl
    {
      get => _imageUrl;
      set
      {
        _imageUrl = value;
        RaisePropertyChanged(() => ImageUrl);
      }
    }

    public int BadgeCount
    {
      get => _badgeCount;
      set
      {
        _badgeCount = value;
        RaisePropertyChanged(() => BadgeCount);
        // ShowBadge is derived from the count, so its change is raised here too: a count of 3
        // shows the badge, while 0 or any negative value hides it.
        RaisePropertyChanged(() => ShowBadge);
      }
    }

    public bool ShowBadge => _badgeCount > 0;

    private MvxCommand _showViewModelCommand;
    public ICommand ShowViewModelCommand => _showViewModelCommand ??
                                            (_showViewModelCommand =
                                              new MvxCommand(DoShowViewModelCommand));

    private void DoShowViewModelCommand()
    {
      // The target type is fixed when the item is built, so one class serves every menu
      // destination.
      ShowViewModel<TViewModel>();
    }
  }
}
