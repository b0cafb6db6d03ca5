/*
 * Maps a signal level from 0 to 4 to the resource id of the matching cellular-bars icon, for use
 * in image bindings. A level of 0 gives the empty-signal icon. Any other value, such as 5 or -1,
 * falls through the switch and returns -1 instead of an icon.
 */
using System;
using System.Globalization;
using MvvmCross.Platform.Converters;

namespace SetupCompanion.Droid.Converters
{
    public class SignalToImageValueConverter : MvxValueConverter<int, int>
    {
        protected override int Convert(int value, Type targetType, object parameter,
            CultureInfo culture)
        {
            switch (value)
            {
                case 0:
                    return Resource.Drawable.ic_signal_cellular_null_black_48dp;
                case 1:
                    return Resource.Drawable.ic_signal_cellular_1_bar_black_48dp;
                case 2:
                    return Resource.Drawable.ic_signal_cellular_2_bar_black_48dp;
                case 3:
                    return Resource.Drawable.ic_signal_cellular_3_bar_black_48dp;
                case 4:
                    return Resource.Drawable.ic_signal_cellular_4_bar_black_48dp;
            }

            return -1;
        }
    }
}
