/*
 * Menu view model with no state or commands of its own beyond MvxViewModel.
 */
using MvvmCross.Core.ViewModels;

namespace SetupCompanion.Core.ViewModels
{
  public class MenuViewModel : MvxViewModel
  {
  }
}
