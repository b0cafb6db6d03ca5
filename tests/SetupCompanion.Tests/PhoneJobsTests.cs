/*
 * End-to-end tests that run the phone app as a separate dotnet process, one per Phone call. Each
 * run gets its own settings file and extra environment variables, and all its commands are written
 * to standard input at once, followed by "quit". The printed output is split at each prompt into
 * screens: index 0 is the start screen and index i is the screen after command i, which is why the
 * assertions use those indices. The API server is started once per test assembly, so data saved on
 * it by one test outlives that test. After a run, tests read the settings file back to check what
 * the app stored.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Xunit;

namespace SetupCompanion.Tests
{
    /// <summary>
    /// The jobs run from the launcher activity as the README starts the app: the host example in a process of its own (a
    /// phone just switched on), fed touch commands on standard input, with the API stand-in beside it.
    /// </summary>
    public class PhoneJobsTests
    {
        /// <summary>
        /// Settings JSON that points the app at the local host, without a token.
        /// </summary>
        private const string Local = "{\"api\":\"Local\"}";
        private const string LogIn = "tap loginButton";
        /// <summary>
        /// Extra variables for the next child process only. xUnit builds a new class instance for
        /// each test, so entries do not carry over to other tests, but within one test they stay
        /// until removed.
        /// </summary>
        private readonly Dictionary<string, string> _environment = new Dictionary<string, string>();
        /// <summary>
        /// The settings file of the most recent Phone call, read back by tests after the process
        /// has exited.
        /// </summary>
        private string _settingsFile;

        /// <summary>The API stand-in runs beside the tests; the "Local" host definition points at it.</summary>
        [ModuleInitializer]
        internal static void StartServer()
        {
            // Runs once when the test assembly loads. Child processes inherit this variable
            // through ProcessStartInfo.Environment, unless a test overrides it in _environment.
            Environment.SetEnvironmentVariable("NMTSETUP_LOCAL_HOST", NmtSetup.NmtSetupServer.Start().Host);
        }

        /// <summary>Starts the app with these settings, types the commands and returns the screen after the start and after each command.</summary>
        private string[] Phone(string settingsJson, params string[] commands)
        {
            // A fresh file for each run, so one run's saved token or API choice never leaks into
            // the next.
            _settingsFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json");
            File.WriteAllText(_settingsFile, settingsJson);
            var start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Phone.dll"));
            start.Environment["SETUPCOMPANION_SETTINGS"] = _settingsFile;
            // Applied after the settings path, so a test can override inherited variables, such as
            // the local host address.
            foreach (var pair in _environment) start.Environment[pair.Key] = pair.Value;
            using (var phone = Process.Start(start))
            {
                // Standard error is drained in the background while standard output is read, so a
                // full error pipe cannot stall the child.
                var errors = phone.StandardError.ReadToEndAsync();
                // All commands go in at once, with "quit" last, so the process ends on its own and
                // ReadToEnd can return.
                phone.StandardInput.Write(string.Join("\n", commands.Append("quit")) + "\n");
                var output = phone.StandardOutput.ReadToEnd();
                Assert.True(phone.WaitForExit(60000), "the phone did not stop");
                // Each part after a prompt begins with the rest of the prompt line, the echoed
                // command, which is cut off to keep only the screen text.
                var screens = output.Split("\n> ").Select(s => s.Substring(s.IndexOf('\n') + 1)).ToArray();
                // The first part also holds the list of commands printed after the start screen;
                // it is cut at "commands: " so that only the screen remains.
                screens[0] = output.Substring(0, output.IndexOf("commands: ", StringComparison.Ordinal));
                // One screen per command plus the start screen. On mismatch the full output and
                // standard error become the failure message.
                Assert.True(screens.Length == commands.Length + 1, output + errors.Result);
                return screens;
            }
        }

        /// <summary>The commands that log in and open the home screen of the monitor with that serial.</summary>
        private static string[] ToHome(string serial, params string[] more) =>
            new[] { LogIn, "type serialEditText " + serial, "tap goButton", "menu continueItem" }.Concat(more).ToArray();

        [Fact]
        public void LauncherOpensWelcomeWithoutTokenAndScanWithOne()
        {
            var welcome = Phone("{}")[0];
            Assert.StartsWith("== WelcomeActivity: Setup Companion ==", welcome);
            Assert.Contains("loginButton: Log in", welcome);
            // With no "api" setting the label shows the Prod host.
            Assert.Contains("api_label: Version 1.0.0R - Prod", welcome);
            // A stored token skips the welcome screen and opens Scan directly.
            Assert.StartsWith("== ScanView: Monitor Setup ==", Phone("{\"token\":\"t0k\"}")[0]);
        }

        [Fact]
        public void LoginSavesTheTokenAndTheUserThenOpensScan()
        {
            Assert.StartsWith("== ScanView", Phone(Local, LogIn)[1]);
            var settings = File.ReadAllText(_settingsFile);
            Assert.Contains("\"scheme\": \"SOLRALORAppAutV2\"", settings);
            Assert.Contains("\"displayname\": \"Tess Technician\"", settings);
            // After login the settings file must hold the scheme, the display name and a token of
            // 64 uppercase hex characters.
            Assert.Matches("\"token\": \"[0-9A-F]{64}\"", settings);
        }

        [Fact]
        public void SignInAndTlsErrorsAreShownOnWelcome()
        {
            // This user is refused with status 401; no token may be saved.
            _environment["SETUPCOMPANION_SSO_USER"] = "nobody";
            var refused = Phone(Local, LogIn);
            Assert.Contains("Sign-in failed: 401", refused[1]);
            Assert.DoesNotContain("token", File.ReadAllText(_settingsFile));
            _environment.Remove("SETUPCOMPANION_SSO_USER");

            // Port 0 lets the system pick a free port. The local host is redirected there for this
            // run only, and the login must fail back to welcome with a certificate message.
            using (var untrusted = new TcpListener(IPAddress.Loopback, 0))
            {
                untrusted.Start();
                Task.Run(() => ServeUntrustedTls(untrusted));
                _environment["NMTSETUP_LOCAL_HOST"] = "localhost:" + ((IPEndPoint)untrusted.LocalEndpoint).Port;
                var screens = Phone(Local, LogIn);
                Assert.StartsWith("== WelcomeActivity", screens[1]);
                Assert.Contains("certificate", screens[1]);
            }
        }

        /// <summary>A TLS server whose certificate nobody trusts.</summary>
        private static async Task ServeUntrustedTls(TcpListener listener)
        {
            // The certificate is self-signed and valid from one day back to one day ahead, so only
            // its issuer, not its dates, makes the client reject it.
            using (var key = RSA.Create(2048))
            using (var certificate = new CertificateRequest("CN=localhost", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
                .CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1)))
            using (var client = await listener.AcceptTcpClientAsync())
            using (var tls = new SslStream(client.GetStream()))
            {
                // The certificate is exported to PKCS#12 and loaded again, so SslStream gets one
                // with its private key. The ContinueWith takes the expected failed handshake,
                // which happens because the client refuses, as its result, so the task does not
                // end faulted.
                await tls.AuthenticateAsServerAsync(X509CertificateLoader.LoadPkcs12(certificate.Export(X509ContentType.Pkcs12), null))
                    .ContinueWith(t => t.Exception);
            }
        }

        [Fact]
        public void DeveloperScreenSavesTheChosenApi()
        {
            // An API other than Prod lets tapping the label open the developer list; item 2 is
            // Local, and the choice must reach the settings file.
            var screens = Phone("{\"api\":\"Dev\"}", "tap api_label", "item developer_list 2");
            Assert.Contains("2: Local", screens[1]);
            Assert.Contains("developer_current: Local", screens[2]);
            Assert.Contains("\"Local\"", File.ReadAllText(_settingsFile));
        }

        [Fact]
        public void SerialTypedScannedOrTappedOpensTheValidationResults()
        {
            // Serial 1001 typed, a QR scan and an NFC tag for 4450001 each lead to the validation
            // screen; screens 3, 6 and 8 follow the go, scan and nfc commands.
            var screens = Phone(Local, LogIn, "type serialEditText 1001", "tap goButton", "back",
                "tap scan_fragment_container", "scan oblavel-serial://v1/1001", "back", "nfc oblavel-serial://v1/4450001");
            Assert.Contains("2: lv_item_header: Microphone", screens[3]);
            Assert.StartsWith("== ValidationView", screens[6]);
            Assert.StartsWith("== ValidationView", screens[8]);
        }

        [Fact]
        public void ScanErrorsStayOnScanAndAnUnknownTokenReturnsToWelcome()
        {
            // Screens: 2 is go with an empty serial, where no dialog may appear; 4 is the
            // not-found dialog for serial 999; 7 is a QR text that is not a serial link.
            var screens = Phone(Local, LogIn, "tap goButton", "type serialEditText 999", "tap goButton", "dialog ok",
                "tap scan_fragment_container", "scan hello world");
            Assert.DoesNotContain("dialog", screens[2]);
            Assert.Contains("not possible to find any information", screens[4]);
            Assert.Contains("Content of the QR code is not supported", screens[7]);

            _environment["SETUPCOMPANION_CONNECTIVITY"] = "offline";
            // Offline connectivity is reported after the go tap, which is command 2.
            Assert.Contains("No internet.", Phone("{\"api\":\"Local\",\"token\":\"t0k\"}", "type serialEditText 1001", "tap goButton")[2]);
            _environment.Remove("SETUPCOMPANION_CONNECTIVITY");

            // A token unknown to the server sends the user back to welcome with a log-in error and
            // removes the token from settings.
            var welcome = Phone("{\"api\":\"Local\",\"token\":\"t0k\"}", "type serialEditText 1001", "tap goButton")[2];
            Assert.StartsWith("== WelcomeActivity", welcome);
            Assert.Contains("Error logging in to your account.", welcome);
            Assert.DoesNotContain("token", File.ReadAllText(_settingsFile));
        }

        [Fact]
        public void ValidationDetailStartsItsActionsAndContinueOpensHome()
        {
            // Screen 4 is after pull-to-refresh, 5 is the row 2 detail, 6 and 7 are its two
            // actions, 10 and 11 are the row 1 actions, 13 is back on Scan with the serial kept,
            // and 15 is home after continue.
            var screens = Phone(Local, LogIn, "type serialEditText 1001", "tap goButton", "pull swipe_refresh_layout",
                "item validation_result_listview 2", "item detail_actions 0", "item detail_actions 1", "menu android:home",
                "item validation_result_listview 1", "item detail_actions 0", "item detail_actions 1", "menu android:home",
                "back", "tap goButton", "menu continueItem");
            Assert.Contains("3 rows", screens[4]);
            Assert.Contains("detail_title: Microphone", screens[5]);
            Assert.Contains("intent: android.intent.action.SENDTO smsto:+4570000002", screens[6]);
            Assert.Contains("android.intent.extra.EMAIL=support@example.com", screens[7]);
            Assert.Contains("intent: android.intent.action.VIEW https://coverage.example/map", screens[10]);
            Assert.Contains("intent: android.intent.action.DIAL tel:+4570000001", screens[11]);
            Assert.Contains("serialEditText: 1001", screens[13]);
            Assert.StartsWith("== HomeView", screens[15]);
        }

        [Fact]
        public void HomeShowsTheMonitorItsNeighboursAndItsMarker()
        {
            // Screen 5 follows the refresh after reaching home; the Get item of the vmt menu must
            // be disabled for this monitor.
            var home = Phone(Local, ToHome("1001", "menu refresh"))[5];
            Assert.Contains("value_name: NMT 1001", home);
            Assert.Contains("value_tenantname: Harbour Authority", home);
            Assert.Contains("value_sitename: North Quay", home);
            Assert.Contains("0: other_name: VMT 4450001", home);
            Assert.Matches("marker .* at lat/lng: \\(", home);
            Assert.Contains("menu vmt: Get (disabled)", home);
        }

        [Fact]
        public void LocationDialogSavesThePannedOrGpsPositionAndDiscards()
        {
            // Screen 7 follows the first save with the panned position; screen 15 follows the
            // final refresh, so the GPS position saved at command 11 must survive the discarded
            // pan to 50, 10.
            var screens = Phone(Local, ToHome("1001", "tap locationEditButton", "pan 55.5 12.5", "tap saveButton",
                "tap locationEditButton", "gps 55.25 12.25", "tap gpsButton", "tap saveButton",
                "tap locationEditButton", "pan 50 10", "tap discardButton", "menu refresh"));
            Assert.Contains("lat: 55.5", screens[7]);
            Assert.Contains("lat: 55.25", screens[15]);
            Assert.Contains("marker  at lat/lng: (55.25,12.25)", screens[15]);
        }

        [Fact]
        public void DescriptionDialogSavesAndDiscards()
        {
            // A random suffix, so a description left on the server by an earlier run cannot
            // satisfy the check.
            var text = "On mast " + Guid.NewGuid().ToString("N").Substring(0, 6);
            var screens = Phone(Local, ToHome("1001", "tap descriptionEditButton", "type descriptionEditText " + text, "dialog save",
                "tap descriptionEditButton", "type descriptionEditText Not this", "dialog discard", "menu refresh"));
            Assert.Contains("descriptionText: " + text, screens[11]);
        }

        [Fact]
        public void PictureTakenOrPickedIsUploadedAndDownloadedAgain()
        {
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".png");
            File.WriteAllBytes(file, Convert.FromBase64String(
                "iVBORw0KGgoAAAANSUhEUgAAAAUAAAAHCAIAAAC6O5sJAAAAEElEQVR4nGP4z4AKGUgXAAA8dQ7ygiwZeQAAAABJRU5ErkJggg=="));
            // Screen 6 starts the camera, 8 is the refresh after the picture is supplied, and 10
            // opens the picker.
            var screens = Phone(Local, ToHome("1001", "menu picture", "dialog Take picture using camera", "picture " + file,
                "menu refresh", "menu picture", "dialog Pick picture from library"));
            Assert.Contains("intent: android.media.action.IMAGE_CAPTURE", screens[6]);
            Assert.Contains("appbarImage: picture 5x7", screens[8]);
            Assert.Contains("intent: android.intent.action.GET_CONTENT", screens[10]);
            // A new process reaching the home screen of 4450001 must also show the 5x7 picture.
            Assert.Contains("appbarImage: picture 5x7", Phone(Local, ToHome("4450001"))[4]);
        }

        [Fact]
        public void VmtControlConnectsShowsAndSavesTheDeviceState()
        {
            // Screen 5 is the control screen before any change, 10 follows the 11-unit wait after
            // saving, and 11 is home again after back.
            var screens = Phone(Local, ToHome("4450001", "menu vmt", "type wifi_ssid SiteNet", "type wifi_password supersecret",
                "tap wifi_enable_switch", "tap save_button", "wait 11", "back"));
            Assert.Contains("serial_value: 4450001", screens[5]);
            Assert.Contains("wifi_status: Not connected to wifi", screens[5]);
            Assert.Contains("wifi_status: Connected to wifi", screens[10]);
            Assert.StartsWith("== HomeView", screens[11]);
        }

        [Fact]
        public void ItsBoxIsFoundAmongOthersAndALostLinkIsMadeAgain()
        {
            // The app sees three devices; the one with the expected serial must be picked, and
            // after the link-loss command at index 6 it must show as connected again.
            _environment["SETUPCOMPANION_VMT_SERIAL"] = "!4450998,4450999,4450001";
            var screens = Phone(Local, ToHome("4450001", "menu vmt", "linkloss", "type wifi_ssid SiteNet",
                "type wifi_password supersecret", "tap wifi_enable_switch", "tap save_button", "wait 11"));
            Assert.Contains("homeItemConnected: Connected", screens[6]);
            Assert.Contains("wifi_status: Connected to wifi", screens[11]);
        }

        [Fact]
        public void WrongSerialIsNotConnectedAndFieldErrorsAreShown()
        {
            // Only a device with a different serial is present, so the control screen must not
            // show battery values.
            _environment["SETUPCOMPANION_VMT_SERIAL"] = "4450999";
            Assert.DoesNotContain("battery_percentage_value", Phone(Local, ToHome("4450001", "menu vmt"))[5]);
            _environment.Remove("SETUPCOMPANION_VMT_SERIAL");

            // Screens 6 to 8 show the field errors for a short password, an empty SSID and a
            // 33-character SSID; only the label is pinned for the last.
            var screens = Phone(Local, ToHome("4450001", "menu vmt", "type wifi_password short", "type wifi_ssid",
                "type wifi_ssid " + new string('s', 33)));
            Assert.Contains("wifi_password_textinput: error: Password is too short", screens[6]);
            Assert.Contains("wifi_ssid_textinput: error: Ssid is required", screens[7]);
            Assert.Contains("wifi_ssid_textinput: error: ", screens[8]);
        }

        [Fact]
        public void SettingsShowTheUserAndLogOutBackToWelcome()
        {
            // Screen 1 lists the stored user, 2 is app info, 4 is welcome after logging out with
            // the token removed, and 5 is the launcher after back leaves the app.
            var screens = Phone("{\"token\":\"t0k\",\"displayname\":\"Tess Tech\",\"email\":\"tess@example.com\"}",
                "menu menu_settings", "item android:list 1", "back", "item android:list 5", "back");
            Assert.Contains("dialog_LabelField: Name | dialog_ValueField: Tess Tech", screens[1]);
            Assert.Contains("dialog_ValueField: tess@example.com", screens[1]);
            Assert.StartsWith("== AppInfoView", screens[2]);
            Assert.StartsWith("== WelcomeActivity", screens[4]);
            Assert.DoesNotContain("token", File.ReadAllText(_settingsFile));
            Assert.StartsWith("== (home screen)", screens[5]);
        }

        [Fact]
        public void AppInfoPagesStartTheStoreLegalAndPrivacyPages()
        {
            // Screens 3, 5 and 7 each start a browser view intent; 4 lists the libraries on the
            // legal page.
            var screens = Phone("{\"token\":\"t0k\"}", "menu menu_settings", "item android:list 1", "tap appStore",
                "tap appinfo_legal", "tap legal_mvx", "tap appinfo_privacy", "tap vw_privacy_link");
            Assert.Contains("about_version: Version", screens[2]);
            Assert.Contains("intent: android.intent.action.VIEW https://play.example/store/apps/details?id=", screens[3]);
            Assert.Contains("legal_json: Json.NET", screens[4]);
            Assert.Contains("intent: android.intent.action.VIEW https://github.com/MvvmCross/MvvmCross", screens[5]);
            Assert.Contains("intent: android.intent.action.VIEW https://privacy.example/", screens[7]);
        }

        [Fact]
        public void LogListsTheMessagesAndSendsThemByEmail()
        {
            // The NFC link is logged while it is handled; screen 3 lists that entry, and screen 4
            // sends the log text in an email intent.
            var screens = Phone("{\"token\":\"t0k\"}", "nfc oblavel-serial://v1/1001", "dialog ok", "tap log_button", "tap send_log_button");
            Assert.Contains("0: log_text: Extracting Serial from BaseUrl: oblavel-serial://v1/1001", screens[3]);
            Assert.Contains("android.intent.action.SEND android.intent.extra.EMAIL=", screens[4]);
            Assert.Contains("Info - Extracting Serial from BaseUrl: oblavel-serial://v1/1001", screens[4]);
        }
    }
}
