/* Stand-in for the maker's SSO library, Android part (PRIROLOR.SSO.Droid, not in this repository):
 * LogonActivity, the sign-in screen, reads the options the login task puts in its intent, loads the
 * login URL for the user SETUPCOMPANION_SSO_USER names (where the real page asks) and ends with the
 * result the login task reads back: the callback URL the sign-in server redirects to, SslError on a
 * TLS failure, LoginError on an HTTP error, UserCanceled on back; CircularProgressDrawable, a
 * spinning arc in one colour and stroke width, started and stopped. */
using System;
using System.Net.Http;
using System.Security.Authentication;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using PRIROLOR.SSO.Core;

namespace PRIROLOR.SSO.Droid
{
    public class LogonActivity : Activity
    {
        public const string ExtraLogonUrl = "bk_logon_url";
        public const string ExtraLogoutUrl = "bk_logout_url";
        public const string ExtraCallbackUrl = "bk_callback_url";
        public const string ExtraTitle = "bk_title";
        public const string ExtraBackgroundColor = "bk_background_color";
        public const string ExtraAuthResultUrl = "bk_auth_result_url";
        public const string ExtraCancelCode = "bk_logon_cancel_code";
        public const string ExtraCancelMessage = "bk_logon_cancel_message";

        /// <summary>Stand-in only: who signs in when SETUPCOMPANION_SSO_USER is not set (a user of the server stand-in's data).</summary>
        public const string DefaultUser = "technician";

        public string LogonUrl { get; private set; }

        public string LogoutUrl { get; private set; }

        public string CallbackUrl { get; private set; }

        public string ScreenTitle { get; private set; }

        public Color? BackgroundColor { get; private set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            LogonUrl = Intent.GetStringExtra(ExtraLogonUrl);
            LogoutUrl = Intent.GetStringExtra(ExtraLogoutUrl);
            CallbackUrl = Intent.GetStringExtra(ExtraCallbackUrl);
            ScreenTitle = Intent.GetStringExtra(ExtraTitle);
            var color = Intent.GetStringExtra(ExtraBackgroundColor);
            BackgroundColor = string.IsNullOrEmpty(color) ? (Color?)null : Color.Parse(color);
            if (!string.IsNullOrEmpty(ScreenTitle))
            {
                Title = ScreenTitle;
            }

            SignIn();
        }

        /// <summary>Loads the login URL without following redirects, on the thread pool, and waits.</summary>
        private void SignIn()
        {
            try
            {
                var user = Environment.GetEnvironmentVariable("SETUPCOMPANION_SSO_USER") ?? DefaultUser;
                var url = new Uri(LogonUrl + (LogonUrl.Contains('?') ? "&" : "?") + "user=" + Uri.EscapeDataString(user));
                using (var client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }))
                using (var response = Task.Run(() => client.GetAsync(url)).GetAwaiter().GetResult())
                {
                    var location = response.Headers.Location == null ? null : new Uri(url, response.Headers.Location).AbsoluteUri;
                    if ((int)response.StatusCode / 100 == 3 && location != null && location.StartsWith(CallbackUrl, StringComparison.OrdinalIgnoreCase))
                    {
                        CompleteWithCallback(location);
                    }
                    else
                    {
                        Cancel(CancelReason.LoginError, $"Sign-in failed: {(int)response.StatusCode} {response.ReasonPhrase}");
                    }
                }
            }
            catch (HttpRequestException e) when (e.InnerException is AuthenticationException)
            {
                Cancel(CancelReason.SslError, e.InnerException.Message);
            }
            catch (Exception e)
            {
                Cancel(CancelReason.LoginError, e.Message);
            }
        }

        /// <summary>Ends with Ok and the callback URL the sign-in server redirected to.</summary>
        public void CompleteWithCallback(string callbackUrl)
        {
            var data = new Intent();
            data.PutExtra(ExtraAuthResultUrl, callbackUrl);
            SetResult(Result.Ok, data);
            Finish();
        }

        /// <summary>Ends with Canceled, the reason as an int and a message.</summary>
        public void Cancel(CancelReason reason, string message)
        {
            var data = new Intent();
            data.PutExtra(ExtraCancelCode, (int)reason);
            data.PutExtra(ExtraCancelMessage, message);
            SetResult(Result.Canceled, data);
            Finish();
        }

        public override void OnBackPressed()
        {
            Cancel(CancelReason.UserCanceled, "User canceled");
        }
    }

    /// <summary>
    /// An arc that turns while running: each frame (scheduled on the host, ten per second)
    /// advances the start angle and redraws.
    /// </summary>
    public class CircularProgressDrawable : Drawable, IAnimatable
    {
        private const long FrameMillis = 100;
        private const float DegreesPerFrame = 36f;
        private readonly Paint _paint;
        private readonly Java.Lang.Runnable _frame;
        private float _startAngle;

        public CircularProgressDrawable(Color color, float strokeWidth)
        {
            Color = color;
            StrokeWidth = strokeWidth;
            _paint = new Paint(PaintFlags.AntiAlias) { Color = color, StrokeWidth = strokeWidth, StrokeCap = Paint.Cap.Round };
            _paint.SetStyle(Paint.Style.Stroke);
            _frame = new Java.Lang.Runnable(NextFrame);
        }

        public Color Color { get; }

        public float StrokeWidth { get; }

        public bool IsRunning { get; private set; }

        public override int Opacity => (int)Format.Translucent;

        public void Start()
        {
            if (IsRunning)
            {
                return;
            }

            IsRunning = true;
            ScheduleSelf(_frame, Android.OS.SystemClock.UptimeMillis() + FrameMillis);
            InvalidateSelf();
        }

        public void Stop()
        {
            if (!IsRunning)
            {
                return;
            }

            IsRunning = false;
            UnscheduleSelf(_frame);
            InvalidateSelf();
        }

        public override void Draw(Canvas canvas)
        {
            var inset = StrokeWidth / 2f;
            var oval = new RectF(Bounds.Left + inset, Bounds.Top + inset, Bounds.Right - inset, Bounds.Bottom - inset);
            canvas.DrawArc(oval, _startAngle, 270f, false, _paint);
        }

        public override void SetAlpha(int alpha)
        {
            _paint.Alpha = alpha;
            InvalidateSelf();
        }

        public override void SetColorFilter(ColorFilter colorFilter)
        {
            _paint.SetColorFilter(colorFilter);
            InvalidateSelf();
        }

        private void NextFrame()
        {
            if (!IsRunning)
            {
                return;
            }

            _startAngle = (_startAngle + DegreesPerFrame) % 360f;
            InvalidateSelf();
            ScheduleSelf(_frame, Android.OS.SystemClock.UptimeMillis() + FrameMillis);
        }
    }
}
