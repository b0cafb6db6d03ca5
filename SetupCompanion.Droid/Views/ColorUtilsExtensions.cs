using System;
using SetupCompanion.Droid.Views;

namespace SetupCompanion.Droid.Views
{
    /// <summary>
    /// Color utils extensions
    /// </summary>
    public static class ColorUtilsExtensions
    {
        /// <summary>
        /// Make LAB color darker
        /// </summary>
        /// <param name="color">Color</param>
        /// <param name="amount">how much to darken</param>
        public static void Darken(this ColorUtils.LabColor color, Single amount)
        {
            color.L -= ColorUtils.LabConstants.Kn * amount;
        }
    }
}
