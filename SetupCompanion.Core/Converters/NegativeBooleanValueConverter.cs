using System;
using System.Globalization;
using MvvmCross.Platform.Converters;
using Plugin.BLE.Abstractions.Contracts;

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
