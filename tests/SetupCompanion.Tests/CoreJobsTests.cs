/*
 * Unit tests for Core pieces that need no phone process: message encryption with a fixed 32-byte
 * key, value converters, device status texts, query-string parsing, colour conversion, and the
 * other-resources, developer and welcome view models. Tests that touch the container call
 * CoreHost.Start first, so each one starts with a fresh IoC and empty settings; the pure helpers
 * are called directly. Navigation is checked through the host's Shown list rather than a UI.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Cheesebaron.MvxPlugins.Settings.Interfaces;
using MvvmCross.Platform;
using MvvmCross.Platform.UI;
using PRIROLOR.TELLERA.NoiseSentinel.OpenApi.NMTSetupContracts.V1;
using SetupCompanion.Core;
using SetupCompanion.Core.Converters;
using SetupCompanion.Core.Extensions;
using SetupCompanion.Core.Helpers;
using SetupCompanion.Core.Models;
using SetupCompanion.Core.Resources;
using SetupCompanion.Core.Services;
using SetupCompanion.Core.ViewModels;
using Xunit;

namespace SetupCompanion.Tests
{
    public class CoreJobsTests
    {
        /// <summary>
        /// Bytes 1 to 32 in order, Base64 encoded; the crypto test derives a second key from bytes
        /// 2 to 33 so that the two keys differ.
        /// </summary>
        private static readonly string BluetoothKey = Convert.ToBase64String(Enumerable.Range(1, 32).Select(i => (byte)i).ToArray());

        [Fact]
        public void CryptoRoundTripsAndRefusesTamperedMessages()
        {
            // A round trip must return the exact plaintext after EncryptMessage and then
            // DecryptMessage.
            var message = Crypto.EncryptMessage("ssid=monitor", BluetoothKey);
            Assert.Equal("ssid=monitor", Crypto.GetString(Crypto.DecryptMessage(message, BluetoothKey)));

            var tampered = (byte[])message.Clone();
            // Flipping one bit of the last byte must make decryption throw InvalidDataException
            // instead of returning altered text.
            tampered[tampered.Length - 1] ^= 1;
            Assert.Throws<InvalidDataException>(() => Crypto.DecryptMessage(tampered, BluetoothKey));
            var otherKey = Convert.ToBase64String(Enumerable.Range(2, 32).Select(i => (byte)i).ToArray());
            // The wrong key is also reported as InvalidDataException, the same exception as a
            // tampered message.
            Assert.Throws<InvalidDataException>(() => Crypto.DecryptMessage(message, otherKey));
            // A key of only 8 bytes is refused with ArgumentOutOfRangeException when encrypting.
            Assert.Throws<ArgumentOutOfRangeException>(() => Crypto.EncryptMessage("x", Convert.ToBase64String(new byte[8])));
        }

        [Fact]
        public void StatusColoursContrastAndNegation()
        {
            CoreHost.Start();
            var colour = new ValidationResultStatusToColorValueConverter();
            // Each status pins an exact RGB value; a status outside the enum, such as 99, falls
            // back to its own fixed colour instead of throwing.
            Assert.Equal(new MvxColor(187, 22, 28), colour.Convert(ValidationResultStatusV1.Error, null, null, CultureInfo.InvariantCulture));
            Assert.Equal(new MvxColor(255, 223, 28), colour.Convert(ValidationResultStatusV1.Warning, null, null, CultureInfo.InvariantCulture));
            Assert.Equal(new MvxColor(47, 180, 87), colour.Convert(ValidationResultStatusV1.Success, null, null, CultureInfo.InvariantCulture));
            Assert.Equal(new MvxColor(204, 222, 204), colour.Convert((ValidationResultStatusV1)99, null, null, CultureInfo.InvariantCulture));

            var contrast = new TextColorContrastConverter();
            // Warning gets black text and Error white, so the text stays readable on the status
            // colours above; an unknown status yields null rather than a colour.
            Assert.Equal(MvxColors.Black, contrast.Convert(ValidationResultStatusV1.Warning, null, null, CultureInfo.InvariantCulture));
            Assert.Equal(MvxColors.White, contrast.Convert(ValidationResultStatusV1.Error, null, null, CultureInfo.InvariantCulture));
            Assert.Null(contrast.Convert((ValidationResultStatusV1)99, null, null, CultureInfo.InvariantCulture));

            // The negation converter turns true into false.
            Assert.Equal(false, new NegativeBooleanValueConverter().Convert(true, typeof(bool), null, CultureInfo.InvariantCulture));
        }

        [Fact]
        public void ApnAndWifiStatusTexts()
        {
            CoreHost.Start();
            // Built with a null argument; these checks only need the property setters and getters.
            var device = new VMTDeviceViewModel(null);
            device.CellularCurrentApn = "\"internet.mnc001.mcc234.gprs\"";
            // The raw value "internet.mnc001.mcc234.gprs" in quotes must be shown as "INTERNET" in
            // quotes, while "Web.Apn" comes back unchanged.
            Assert.Equal("\"INTERNET\"", device.CellularCurrentApnHuman);
            device.CellularCurrentApn = "\"Web.Apn\"";
            Assert.Equal("\"Web.Apn\"", device.CellularCurrentApnHuman);

            // ConnectionStatus is written as a raw code and read back as display text: connected,
            // error.invalid-key, any other error code and anything else each map to their own
            // string.
            device.ConnectionStatus = "connected";
            Assert.Equal(AppStrings.WifiConnected, device.ConnectionStatus);
            device.ConnectionStatus = "error.invalid-key";
            Assert.Equal(AppStrings.WifiInvalidPassword, device.ConnectionStatus);
            device.ConnectionStatus = "error.timeout";
            Assert.Equal(AppStrings.WifiGeneralError, device.ConnectionStatus);
            device.ConnectionStatus = "unknown.";
            Assert.Equal(AppStrings.WifiNotConnected, device.ConnectionStatus);
        }

        [Fact]
        public void QueryStringParsing()
        {
            // The query part is split on '&'; "%2B" must decode to '+', and "bad", which has no
            // '=', must not become a key.
            var data = "https://login.example/sso/callback?token=a%2Bb&expiry=2030-01-02T03:04:05&bad&scheme=X".ParseQueryString();
            Assert.Equal("a+b", data["token"]);
            Assert.Equal("2030-01-02T03:04:05", data["expiry"]);
            Assert.Equal("X", data["scheme"]);
            Assert.False(data.ContainsKey("bad"));
            // A URI with no query string gives an empty dictionary, not null.
            Assert.Empty(new Uri("https://login.example/").ParseQueryString());
        }

        [Fact]
        public void StatusBarDarkeningUsesTheSrgbCurveForDarkChannels()
        {
            // For a grey of 10 the channel lies in the linear part of the sRGB curve: 10/255/12.92
            // is about 0.00304, and L* = 903.3 × 0.00304 is about 2.74. The reverse conversion
            // must land on exactly 10 again.
            Assert.Equal(2.74, SetupCompanion.Droid.Views.ColorUtils.RgbToLab(10, 10, 10).L, 2);
            Assert.Equal(10f, SetupCompanion.Droid.Views.ColorUtils.Lab2Rgb(2.74f, 0, 0).R);
        }

        [Fact]
        public void OtherResourcesEmptyOnceAllAreUnbound()
        {
            CoreHost.Start();
            var others = Mvx.IocConstruct<OtherInfoCollectionViewModel>();
            // A single bound resource makes HasOtherResources true; the second assignment below
            // must then empty both the flag and the child view model list.
            var other = new OtherResourceV1 { Name = "VMT", Resource = new ResourceV1 { Serial = "4450001" }, Binding = new BindingV1 { ResourceId = Guid.NewGuid() } };
            others.Resource = new ResourceUseV1 { OtherResources = new List<OtherResourceV1> { other } };
            Assert.True(others.HasOtherResources);
            others.Resource = new ResourceUseV1 { OtherResources = new List<OtherResourceV1>() };
            Assert.False(others.HasOtherResources);
            Assert.Empty(others.OtherInfoViewModels);
        }

        [Fact]
        public void StaticAddressesAreCheckedDigitByDigit()
        {
            var device = new VMTDeviceViewModel(null) { StaticIp = "192.168.1.100" };
            Assert.Null(device.StaticIpError);
            // The address looks valid but ends in two zero-width characters, which must still
            // raise the invalid-address error.
            device.StaticIp = "192.168.1.1\u200B\u200C";
            Assert.Equal(AppStrings.WifiIpInvalid, device.StaticIpError);
        }

        [Fact]
        public void DeveloperScreenSavesTheChosenApi()
        {
            var developer = CoreHost.Start().Load<DeveloperViewModel>();
            Assert.Equal(new[] { "Prod", "Dev", "Local" }, developer.HostNames);
            // Only the three listed host names can be chosen; an unknown name is refused by
            // CanExecute.
            Assert.False(developer.SelectApiCommand.CanExecute("Nowhere"));
            developer.SelectApiCommand.Execute("Local");
            // Selecting a host writes it to the "api" setting and updates both Environment and the
            // message shown on screen.
            Assert.Equal("Local", Mvx.Resolve<ISettings>().GetValue<string>("api"));
            Assert.Equal("Local", developer.Environment);
            Assert.Contains(AppStrings.ApiChangedMessage, developer.Message);
        }

        [Fact]
        public void WelcomeOffersTheDeveloperScreenOnlyOffProd()
        {
            var host = CoreHost.Start();
            var welcome = host.Load<WelcomeViewModel>();
            // With no "api" setting the button shows the plain log-in text, and the change-API
            // command navigates nowhere.
            Assert.Equal(AppStrings.LogIn, welcome.ButtonText);
            welcome.GoToChangeApiCommand.Execute(null);
            Assert.Empty(host.Shown);

            // Changed on the already loaded view model: ButtonText reads the setting again, so the
            // suffix appears without reloading, and the command now opens the developer screen.
            Mvx.Resolve<ISettings>().AddOrUpdateValue("api", "Local");
            Assert.Equal(AppStrings.LogIn + " - Local", welcome.ButtonText);
            welcome.GoToChangeApiCommand.Execute(null);
            Assert.Equal(typeof(DeveloperViewModel), host.Shown.Single().ViewModelType);
        }

        [Fact]
        public void RingBufferDropsTheOldest()
        {
            // Capacity 3: after adding 1 to 5 the first two are overwritten, and enumeration
            // yields the survivors from oldest to newest.
            var buffer = new RingBuffer<int>(3);
            foreach (var i in Enumerable.Range(1, 5))
            {
                buffer.Add(i);
            }
            Assert.Equal(new[] { 3, 4, 5 }, buffer);
        }
    }
}
