/*
 * Hands out one shared AppStrings instance, created once with the type, through an instance
 * property.
 */
using SetupCompanion.Core.Resources;

namespace SetupCompanion.Core.Resources
{
    public class LocalizedStrings
    {
        private static readonly AppStrings _whatever = new AppStrings();
        public AppStrings Strings
        {
            get
            {
                return _whatever;
            }
        }
    }
}
