/*
 * Picks a black or white text colour for a validation status: black for Warning, white for Error
 * and Success.
 */
using System.Globalization;
using MvvmCross.Platform.UI;
using MvvmCross.Plugins.Color;
using PRIROLOR.TELLERA.NoiseSentinel.OpenApi.NMTSetupContracts.V1;

namespace SetupCompanion.Core.Converters
{
    public class TextColorContrastConverter : MvxColorValueConverter<ValidationResultStatusV1>
    {
        protected override MvxColor Convert(ValidationResultStatusV1 value, object parameter, CultureInfo culture)
        {
            // Stays null for any status other than the three named ones, so the converter then
            // returns null rather than a colour.
            MvxColor color = null;
            switch (value)
            {
                case ValidationResultStatusV1.Warning:
                    color = MvxColors.Black;
                    break;
                case ValidationResultStatusV1.Error:
                case ValidationResultStatusV1.Success:
                    color = MvxColors.White;
                    break;
                default:
                    break;
            }

            return color;
        }
    }
}
