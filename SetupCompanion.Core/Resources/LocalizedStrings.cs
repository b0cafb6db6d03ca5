/*
 * Hands out one shared AppStrings instance, created once with the type, through an instance
 * property.
 */
namespace SetupCompanion.Core.Resources
{
    public class LocalizedStrings
    {
        private static readonly AppStrings _strings = new AppStrings();
        public AppStrings Strings
        {
            get
            {
                return _strings;
            }
        }
    }
}
