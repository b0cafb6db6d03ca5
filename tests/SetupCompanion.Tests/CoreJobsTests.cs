using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Cheesebaron.MvxPlugins.Settings.Interfaces;
using MvvmCross.Platform;
using MvvmCross.Platform.UI;
using MvvmCross.Plugins.Email;
using MvvmCross.Plugins.Messenger;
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
        private static readonly string BluetoothKey = Convert.ToBase64String(Enumerable.Range(1, 32).Select(i => (byte)i).ToArray());

        [Fact]
        public void J1_AppStartOpensWelcomeWithoutTokenAndScanWithOne()
        {
            var host = CoreHost.Start();
            Mvx.Resolve<MvvmCross.Core.ViewModels.IMvxAppStart>().Start();
            Assert.Equal(typeof(WelcomeViewModel), host.Shown.Single().ViewModelType);

            host = CoreHost.Start(settings => settings.AddOrUpdateValue("token", "abc"));
            Mvx.Resolve<MvvmCross.Core.ViewModels.IMvxAppStart>().Start();
            Assert.Equal(typeof(ScanViewModel), host.Shown.Single().ViewModelType);
        }

        [Fact]
        public void J15_CryptoRoundTripsAndRefusesTamperedMessages()
        {
            var message = Crypto.EncryptMessage("ssid=monitor", BluetoothKey);
            Assert.Equal("ssid=monitor", Crypto.GetString(Crypto.DecryptMessage(message, BluetoothKey)));

            var tampered = (byte[])message.Clone();
            tampered[tampered.Length - 1] ^= 1;
            Assert.Throws<InvalidDataException>(() => Crypto.DecryptMessage(tampered, BluetoothKey));
            var otherKey = Convert.ToBase64String(Enumerable.Range(2, 32).Select(i => (byte)i).ToArray());
            Assert.Throws<InvalidDataException>(() => Crypto.DecryptMessage(message, otherKey));
            Assert.Throws<ArgumentOutOfRangeException>(() => Crypto.EncryptMessage("x", Convert.ToBase64String(new byte[8])));
        }

        [Fact]
        public void J16_StatusColoursContrastAndNegation()
        {
            CoreHost.Start();
            var colour = new ValidationResultStatusToColorValueConverter();
            Assert.Equal(new MvxColor(187, 22, 28), colour.Convert(ValidationResultStatusV1.Error, null, null, CultureInfo.InvariantCulture));
            Assert.Equal(new MvxColor(255, 223, 28), colour.Convert(ValidationResultStatusV1.Warning, null, null, CultureInfo.InvariantCulture));
            Assert.Equal(new MvxColor(47, 180, 87), colour.Convert(ValidationResultStatusV1.Success, null, null, CultureInfo.InvariantCulture));
            Assert.Equal(new MvxColor(204, 222, 204), colour.Convert((ValidationResultStatusV1)99, null, null, CultureInfo.InvariantCulture));

            var contrast = new TextColorContrastConverter();
            Assert.Equal(MvxColors.Black, contrast.Convert(ValidationResultStatusV1.Warning, null, null, CultureInfo.InvariantCulture));
            Assert.Equal(MvxColors.White, contrast.Convert(ValidationResultStatusV1.Error, null, null, CultureInfo.InvariantCulture));
            Assert.Null(contrast.Convert((ValidationResultStatusV1)99, null, null, CultureInfo.InvariantCulture));

            Assert.Equal(false, new NegativeBooleanValueConverter().Convert(true, typeof(bool), null, CultureInfo.InvariantCulture));
        }

        [Fact]
        public void J16_ApnAndWifiStatusTexts()
        {
            CoreHost.Start();
            var device = new VMTDeviceViewModel(null);
            device.CellularCurrentApn = "\"internet.mnc001.mcc234.gprs\"";
            Assert.Equal("\"INTERNET\"", device.CellularCurrentApnHuman);
            device.CellularCurrentApn = "\"Web.Apn\"";
            Assert.Equal("\"Web.Apn\"", device.CellularCurrentApnHuman);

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
        public void J16_QueryStringParsing()
        {
            var data = "https://login.example/sso/callback?token=a%2Bb&expiry=2030-01-02T03:04:05&bad&scheme=X".ParseQueryString();
            Assert.Equal("a+b", data["token"]);
            Assert.Equal("2030-01-02T03:04:05", data["expiry"]);
            Assert.Equal("X", data["scheme"]);
            Assert.False(data.ContainsKey("bad"));
            Assert.Empty(new Uri("https://login.example/").ParseQueryString());
        }

        [Fact]
        public void J3_DeveloperScreenSavesTheChosenApi()
        {
            CoreHost.Start();
            var developer = CoreHostLoad<DeveloperViewModel>();
            Assert.Equal(new[] { "Prod", "Dev", "Local" }, developer.HostNames);
            Assert.False(developer.SelectApiCommand.CanExecute("Nowhere"));
            developer.SelectApiCommand.Execute("Local");
            Assert.Equal("Local", Mvx.Resolve<ISettings>().GetValue<string>("api"));
            Assert.Equal("Local", developer.Environment);
            Assert.Contains(AppStrings.ApiChangedMessage, developer.Message);
        }

        [Fact]
        public void J3_WelcomeOffersTheDeveloperScreenOnlyOffProd()
        {
            var host = CoreHost.Start();
            var welcome = CoreHostLoad<WelcomeViewModel>();
            Assert.Equal(AppStrings.LogIn, welcome.ButtonText);
            welcome.GoToChangeApiCommand.Execute(null);
            Assert.Empty(host.Shown);

            Mvx.Resolve<ISettings>().AddOrUpdateValue("api", "Local");
            Assert.Equal(AppStrings.LogIn + " - Local", welcome.ButtonText);
            welcome.GoToChangeApiCommand.Execute(null);
            Assert.Equal(typeof(DeveloperViewModel), host.Shown.Single().ViewModelType);
        }

        [Fact]
        public void J12_SettingsShowUserAndLogOutToWelcome()
        {
            var host = CoreHost.Start();
            var settings = Mvx.Resolve<ISettings>();
            var screen = CoreHostLoad<SettingsViewModel>();
            Assert.Equal(AppStrings.NotProvided, screen.Name);
            settings.AddOrUpdateValue("displayname", "Ann Tech");
            settings.AddOrUpdateValue("email", "ann@tech.example");
            settings.AddOrUpdateValue("token", "abc");
            Assert.Equal("Ann Tech", screen.Name);
            Assert.Equal("ann@tech.example", screen.Email);

            screen.LogoutCommand.Execute(null);
            Assert.False(settings.Contains("token"));
            Assert.False(settings.Contains("email"));
            var shown = host.Shown.Single();
            Assert.Equal(typeof(WelcomeViewModel), shown.ViewModelType);
            Assert.True(shown.PresentationValues.ContainsKey(PresentationBundleFlagKeys.ClearStack));

            screen.ShowAboutCommand.Execute(null);
            Assert.Equal(typeof(AppInfoViewModel), host.Shown.Last().ViewModelType);
        }

        [Fact]
        public void J14_LogCollectsMessagesAndSendsThemByEmail()
        {
            CoreHost.Start();
            var email = new RecordingEmail();
            Mvx.RegisterSingleton<IMvxComposeEmailTask>(email);
            var messenger = Mvx.Resolve<IMvxMessenger>();
            messenger.Publish(new LoggingMessage(this) { Message = "first", Severity = LoggingSeverity.Info });
            messenger.Publish(new LoggingMessage(this) { Message = "second", Severity = LoggingSeverity.Error, Exception = new Exception("boom") });

            var log = CoreHostLoad<LogViewModel>();
            Assert.Equal(new[] { "first", "second" }, log.Messages.Select(m => m.Message));
            log.SendLogCommand.Execute(null);
            Assert.Equal("logs@vendor.example", email.To);
            Assert.Contains("Info - first:", email.Body);
            Assert.Contains("Error - second:", email.Body);
        }

        [Fact]
        public void J14_RingBufferDropsTheOldest()
        {
            var buffer = new RingBuffer<int>(3);
            foreach (var i in Enumerable.Range(1, 5))
            {
                buffer.Add(i);
            }
            Assert.Equal(new[] { 3, 4, 5 }, buffer);
        }

        [Fact]
        public void J11_VmtFieldValidation()
        {
            CoreHost.Start();
            var device = new VMTDeviceViewModel(null) { Ssid = "", Password = "" };
            Assert.Equal(AppStrings.WifiSsidEmpty, device.AreFieldsValid().Item2);
            device.Ssid = new string('s', 33);
            Assert.Equal(AppStrings.WifiSsidTooLong, device.AreFieldsValid().Item2);
            device.Ssid = "site-wifi";
            device.Password = "short";
            Assert.Equal(AppStrings.WifiPasswordLengthError, device.AreFieldsValid().Item2);
            device.Password = "long enough";
            Assert.True(device.AreFieldsValid().Item1);
        }

        [Fact]
        public void J7_PartsRefreshWhenTheResourceIsLoaded()
        {
            CoreHost.Start();
            var service = new LoadedService();
            var info = new InfoViewModel(service, Mvx.Resolve<IMvxMessenger>(), Mvx.Resolve<ISettings>(), null, Mvx.Resolve<IAppVersion>());
            service.Resource = new ResourceUseV1
            {
                Name = "NMT 7", Type = "VMT", Location = new LocationV1 { Name = "Gate 3" },
                Tenant = new TenantV1 { Name = "Airport", Key = "apt" }, Site = new SiteV1 { Name = "North" },
                Binding = new BindingV1 { Start = new DateTime(2024, 1, 1, 0, 0, 0, DateTimeKind.Utc) }
            };
            Mvx.Resolve<IMvxMessenger>().Publish(new LocationLoadedMessage(service));
            Assert.Equal("NMT 7", info.Name);
            Assert.Equal("Gate 3", info.LocationName);
            Assert.Equal("Airport", info.TenantName);
            Assert.Equal("North", info.SiteName);
            Assert.Null(info.BindingEnd);
        }

        private static T CoreHostLoad<T>() where T : class, MvvmCross.Core.ViewModels.IMvxViewModel
        {
            return (T)Mvx.Resolve<MvvmCross.Core.ViewModels.IMvxViewModelLoader>()
                .LoadViewModel(new MvvmCross.Core.ViewModels.MvxViewModelRequest(typeof(T), null, null), null);
        }

        private class RecordingEmail : IMvxComposeEmailTask
        {
            public string To;
            public string Body;

            public void ComposeEmail(string to, string cc = null, string subject = null, string body = null, bool isHtml = false, string dialogTitle = null)
            {
                To = to;
                Body = body;
            }
        }

        private class LoadedService : INmtSetupClientService
        {
            public ResourceUseV1 Resource { get; set; }
            public string Serial => "S1";
            public bool ShouldRefresh { get; set; }
            public System.Threading.Tasks.Task<UserInfoV1> GetUserInfoAsync(System.Threading.CancellationToken token = default) => throw new NotSupportedException();
            public System.Threading.Tasks.Task<ResourceUseV1> GetResource(string serial) => throw new NotSupportedException();
            public System.Threading.Tasks.Task<ResourceUseV1> GetResource() => throw new NotSupportedException();
            public System.Threading.Tasks.Task UpdateLocationAsync(Guid locationId, LocationDetailsV1 location) => throw new NotSupportedException();
            public System.Threading.Tasks.Task UpdateLocationPictureAsync(Guid locationId, byte[] imageBytes) => throw new NotSupportedException();
            public System.Threading.Tasks.Task<byte[]> DownloadPictureFromUrlAsync(string url) => throw new NotSupportedException();
            public string GetSerialFromUrl(string url) => url;
            public void LogOut() { }
        }
    }
}
