using System;
using System.IO;
using Xunit;

namespace SetupCompanion.Tests
{
    /// <summary>The jobs run from the launcher activity, by the touch commands of the host example, as Setup joins the app.</summary>
    public class PhoneJobsTests
    {
        private string _settingsFile;

        private Phone.Phone PhoneWith(string settingsJson)
        {
            _settingsFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json");
            File.WriteAllText(_settingsFile, settingsJson);
            Environment.SetEnvironmentVariable("SETUPCOMPANION_SETTINGS", _settingsFile);
            return new Phone.Phone();
        }

        [Fact]
        public void J1_LauncherOpensWelcomeWithoutTokenAndScanWithOne()
        {
            using (var phone = PhoneWith("{}"))
            {
                var screen = phone.Start();
                Assert.StartsWith("== WelcomeActivity: Setup Companion ==", screen);
                Assert.Contains("loginButton: Log in", screen);
            }
            using (var phone = PhoneWith("{\"token\":\"t0k\"}"))
            {
                Assert.StartsWith("== ScanView: Monitor Setup ==", phone.Start());
            }
        }

        [Fact]
        public void J3_DeveloperScreenSavesTheChosenApi()
        {
            using (var phone = PhoneWith("{\"api\":\"Dev\"}"))
            {
                phone.Start();
                Assert.Contains("2: Local", phone.Do("tap api_label"));
                Assert.Contains("developer_current: Local", phone.Do("item developer_list 2"));
                Assert.Contains("\"Local\"", File.ReadAllText(_settingsFile));
            }
        }

        [Fact]
        public void J12_SettingsShowTheUserAndLogOutBackToWelcome()
        {
            using (var phone = PhoneWith("{\"token\":\"t0k\",\"displayname\":\"Tess Tech\",\"email\":\"tess@example.com\"}"))
            {
                phone.Start();
                var settings = phone.Do("menu menu_settings");
                Assert.Contains("dialog_LabelField: Name | dialog_ValueField: Tess Tech", settings);
                Assert.Contains("dialog_ValueField: tess@example.com", settings);
                Assert.StartsWith("== AppInfoView", phone.Do("item list 1"));
                phone.Do("back");
                Assert.StartsWith("== WelcomeActivity", phone.Do("item list 5"));
                Assert.DoesNotContain("token", File.ReadAllText(_settingsFile));
                Assert.StartsWith("== (home screen)", phone.Do("back"));
            }
        }

        [Fact]
        public void J13_AppInfoPagesStartTheStoreLegalAndPrivacyPages()
        {
            using (var phone = PhoneWith("{\"token\":\"t0k\"}"))
            {
                phone.Start();
                phone.Do("menu menu_settings");
                Assert.Contains("about_version: Version", phone.Do("item list 1"));
                Assert.Contains("intent: android.intent.action.VIEW https://play.example/store/apps/details?id=", phone.Do("tap appStore"));
                Assert.Contains("legal_json: Json.NET", phone.Do("tap appinfo_legal"));
                Assert.Contains("intent: android.intent.action.VIEW https://github.com/MvvmCross/MvvmCross", phone.Do("tap legal_mvx"));
                phone.Do("tap appinfo_privacy");
                Assert.Contains("intent: android.intent.action.VIEW https://privacy.example/", phone.Do("tap vw_privacy_link"));
            }
        }

        [Fact]
        public void J14_LogListsTheMessagesAndSendsThemByEmail()
        {
            using (var phone = PhoneWith("{\"token\":\"t0k\"}"))
            {
                phone.Start();
                phone.Do("nfc oblavel-serial://v1/1001");
                phone.Do("dialog ok");
                Assert.Contains("0: log_text: Extracting Serial from BaseUrl: oblavel-serial://v1/1001", phone.Do("tap log_button"));
                var sent = phone.Do("tap send_log_button");
                Assert.Contains("android.intent.action.SEND android.intent.extra.EMAIL=", sent);
                Assert.Contains("Info - Extracting Serial from BaseUrl: oblavel-serial://v1/1001", sent);
            }
        }
    }
}
