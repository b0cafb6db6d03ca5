/*
 * A named string constant, ClearStack, used as a presentation bundle flag key.
 */
namespace SetupCompanion.Core
{
    public static class PresentationBundleFlagKeys
    {
        public const string ClearStack = "__CLEAR_STACK__";
    }
}
