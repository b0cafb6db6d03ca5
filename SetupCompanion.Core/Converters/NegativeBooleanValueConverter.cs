/*
 * Turns a bound bool into its opposite, so a view can bind to the negation of a flag.
 */
using System;
using System.Globalization;
using MvvmCross.Platform.Converters;

namespace SetupCompanion.Core.Converters
{
    public class NegativeBooleanValueConverter : MvxValueConverter<bool>
    {
        protected override object Convert(bool value, Type targetType, object parameter, CultureInfo culture)
        {
            return !value;
        }
    }
}
