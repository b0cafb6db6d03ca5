using Android.Content;
using Android.Graphics;
using Android.Support.V4.Content;
using Android.Views;

namespace SetupCompanion.Droid.Extensions
{
    public static class MenuItemExtensions
    {
        /// <summary>
        /// Enables or disables the item and gives it the icon, tinted with the disabled colour while
        /// the item is disabled.
        /// </summary>
        public static IMenuItem SetEnabled(this IMenuItem item, bool enabled, Context context, int iconId, Color disabledColor)
        {
            item.SetEnabled(enabled);
            var icon = ContextCompat.GetDrawable(context, iconId).Mutate();
            if (enabled)
            {
                icon.ClearColorFilter();
            }
            else
            {
                icon.SetColorFilter(disabledColor, PorterDuff.Mode.SrcIn);
            }
            return item.SetIcon(icon);
        }
    }
}
