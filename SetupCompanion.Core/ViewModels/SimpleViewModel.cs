/*
 * Exposes an indexer that returns localized text from the app's string resources by key.
 */
using MvvmCross.Core.ViewModels;
using SetupCompanion.Core.Resources;

namespace SetupCompanion.Core.ViewModels
{

    public abstract class SimpleViewModel : MvxViewModel
    {
        public string this[string key] => AppStrings.ResourceManager.GetString(key);
    }

}
