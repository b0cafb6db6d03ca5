/*
 * Wraps one validation action from the service contract and runs it on the device. The read-only
 * properties pass the model's fields through. ExecuteActionCommand dispatches on Kind to open a
 * URL, send an SMS, compose an email or place a call, and each of these first tracks a metrics
 * event with its type and target. Platform services are resolved from the Mvx container at the
 * moment the action runs.
 */
using PRIROLOR.TELLERA.NoiseSentinel.OpenApi.NMTSetupContracts.V1;
using MvvmCross.Core.ViewModels;
using MvvmCross.Plugins.WebBrowser;
using MvvmCross.Plugins.PhoneCall;
using System.Windows.Input;
using Cheesebaron.MvxPlugins.SMS;
using MvvmCross.Plugins.Email;
using MvvmCross.Platform;
using HockeyApp;

namespace SetupCompanion.Core.ViewModels
{
    public class ValidationActionViewModel : MvxViewModel
    {
        private readonly ValidationActionV1 _model;

        public ValidationActionViewModel(ValidationActionV1 model)
        {
            _model = model;
        }

        public ValidationActionKindV1 Kind => _model.Kind;
        public string Title => _model.Title;
        public string Target => _model.Target;
        public string SubjectContent => _model.SubjectContent;
        public string BodyContent => _model.BodyContent;

        /// <summary>
        /// A new command is created on every read. Kinds other than the four listed fall through
        /// the switch and do nothing.
        /// </summary>
        public ICommand ExecuteActionCommand
        {
            get
            {
                return new MvxCommand(() =>
                {
                    switch (Kind)
                    {
                        case ValidationActionKindV1.LoadUrl:
                            DoLoadUrl();
                            break;
                        case ValidationActionKindV1.SendSms:
                            DoSMS();
                            break;
                        case ValidationActionKindV1.SendEmail:
                            DoEmail();
                            break;
                        case ValidationActionKindV1.Call:
                            DoCall();
                            break;
                    }
                });
            }
        }

        private void DoLoadUrl()
        {
            MetricsManager.TrackEvent("ValidationAction", new System.Collections.Generic.Dictionary<string, string> { { "Type", "URL" }, { "Target", Target } });
            var task = Mvx.Resolve<IMvxWebBrowserTask>();
            task.ShowWebPage(Target);
        }

        private void DoCall()
        {
            MetricsManager.TrackEvent("ValidationAction", new System.Collections.Generic.Dictionary<string, string> { { "Type", "Call" }, { "Target", Target } });
            var task = Mvx.Resolve<IMvxPhoneCallTask>();
            // The display name is fixed text, and Target is the number dialled.
            task.MakePhoneCall("Call center", Target);
        }

        private void DoSMS()
        {
            MetricsManager.TrackEvent("ValidationAction", new System.Collections.Generic.Dictionary<string, string> { { "Type", "SMS" }, { "Target", Target } });
            var sms = Mvx.Resolve<ISmsTask>();
            // Sends BodyContent as the message text to Target, and SubjectContent is not used for
            // SMS.
            sms.SendSMS(BodyContent, Target);
        }

        private void DoEmail()
        {
            MetricsManager.TrackEvent("ValidationAction", new System.Collections.Generic.Dictionary<string, string> { { "Type", "Email" }, { "Target", Target } });
            var email = Mvx.Resolve<IMvxComposeEmailTaskEx>();
            // Target is the recipient and cc is empty, and the last argument sends the body as
            // plain text rather than HTML.
            email.ComposeEmail(Target, "", SubjectContent, BodyContent, false);
        }
    }
}
