/*
 * Maps a validation status to a fully opaque colour built from explicit RGB components, with a
 * fixed fallback colour for any other status.
 */
using System;
using System.Globalization;
using PRIROLOR.TELLERA.NoiseSentinel.OpenApi.NMTSetupContracts.V1;
using MvvmCross.Platform.UI;
using MvvmCross.Plugins.Color;
using SetupCompanion.Core.Models;

namespace SetupCompanion.Core.Converters
{
    public class ValidationResultStatusToColorValueConverter : MvxColorValueConverter<ValidationResultStatusV1>
    {
        protected override MvxColor Convert(ValidationResultStatusV1 value, object parameter, CultureInfo culture)
        {
            // Each case builds a new MvxColor, and the alpha is always 255.
            switch (value)
            {
                case ValidationResultStatusV1.Error:
                    return new MvxColor(187, 22, 28, 255); //BB161C
                case ValidationResultStatusV1.Warning:
                    return new MvxColor(255, 223, 28, 255); // FFDF1C
                case ValidationResultStatusV1.Success:
                    return new MvxColor(47, 180, 87, 255); // 2FB457
                default:
                    // Reached for any other enum value, including integers cast to the enum that
                    // have no named member; unlike TextColorContrastConverter, this converter
                    // never returns null.
                    return new MvxColor(204, 222, 204, 255);
            }
        }
    }
}
