/* The host example: it plays Android for the app and no more. It launches the app's launcher
 * activity on the Android stand-in, runs the UI thread, carries out touch commands and tells what
 * the screen shows after each. The tests drive the app through it the same way. */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reflection;
using System.Text;
using System.Threading;
using DiagnosticListener = System.Diagnostics.DiagnosticListener;
using Android.App;
using Android.Content;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Host;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;
using SetupCompanion.Droid;
using RecyclerView = Android.Support.V7.Widget.RecyclerView;
using Toolbar = Android.Support.V7.Widget.Toolbar;

namespace SetupCompanion.Phone
{
    public class Phone : IDisposable
    {
        public const string Commands = "tap ID | type ID TEXT | menu ID | item LIST N | pull ID | dialog BUTTON | back | nfc URI | scan TEXT | picture FILE | gps LAT LON | pan LAT LON | linkloss | wait SECONDS | quit";

        /// <summary>The app's view ids by name, and Android's own as "android:" and their name in lower case (android:home, android:list).</summary>
        private static readonly Dictionary<string, int> Ids = typeof(Resource.Id).GetFields().Select(f => (f.Name, f))
            .Concat(typeof(Android.Resource.Id).GetFields().Select(f => ("android:" + f.Name.ToLowerInvariant(), f)))
            .GroupBy(p => p.Item1).ToDictionary(g => g.Key, g => (int)g.First().Item2.GetRawConstantValue());

        private static readonly Dictionary<int, string> IdNames = Ids.GroupBy(p => p.Value).ToDictionary(g => g.Key, g => g.First().Key);

        private static int _requestsInFlight;

        private readonly BlockingCollection<Action> _ui = new BlockingCollection<Action>();
        private readonly Thread _uiThread = Thread.CurrentThread;
        private readonly ActivityStack _stack;
        private int _intentsShown;
        private int _toastsShown;

        /// <summary>Counts the app's HTTP requests in flight, so that the screen settles only when the network is quiet too.</summary>
        static Phone()
        {
            DiagnosticListener.AllListeners.Subscribe(Observer.Create<DiagnosticListener>(listener =>
            {
                if (listener.Name == "HttpHandlerDiagnosticListener")
                {
                    listener.Subscribe(Observer.Create<KeyValuePair<string, object>>(e =>
                    {
                        if (e.Key == "System.Net.Http.HttpRequestOut.Start") Interlocked.Increment(ref _requestsInFlight);
                        if (e.Key == "System.Net.Http.HttpRequestOut.Stop") Interlocked.Decrement(ref _requestsInFlight);
                    }));
                }
            }));
        }

        /// <summary>A phone just switched on (one a process): the thread that creates it is the UI thread.</summary>
        public Phone()
        {
            AndroidHost.UiThread = action =>
            {
                if (Thread.CurrentThread == _uiThread)
                {
                    action();
                }
                else
                {
                    _ui.Add(action);
                }
            };
            _stack = new ActivityStack();
        }

        /// <summary>How long the UI thread must stay idle before the screen counts as settled.</summary>
        private static readonly TimeSpan QuietTime = TimeSpan.FromMilliseconds(300);

        private Activity Top => _stack.Top;

        public string Start()
        {
            Run(() => _stack.Launch(typeof(SplashScreen)));
            return Screen();
        }

        /// <summary>Carries out one command and returns the screen after it.</summary>
        public string Do(string line)
        {
            var words = line.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            var arg = words.Length > 1 ? words[1] : null;
            var rest = words.Length > 2 ? words[2] : null;
            switch (words.FirstOrDefault())
            {
                case "tap": Run(() => Views(Find<View>(arg)).Any(view => view.PerformClick())); break;
                case "type": Run(() => Find<TextView>(arg).Text = rest ?? ""); break;
                case "menu": Run(() => Top.PerformOptionsItemSelected(Id(arg))); break;
                case "item": Run(() => Item(Find<View>(arg), int.Parse(rest))); break;
                case "pull": Run(() => Find<Android.Support.V4.Widget.SwipeRefreshLayout>(arg).PerformRefresh()); break;
                case "dialog": Run(() => Dialog(line.Trim().Substring(7))); break;
                case "gps": Run(() => Maps().ForEach(map => map.SimulateMyLocation(Number(arg), Number(rest)))); break;
                case "pan": Run(() => Maps().Last().SimulateUserCameraMove(new LatLng(Number(arg), Number(rest)))); break;
                case "back": Run(() => _stack.Back()); break;
                case "linkloss": Run(() => ((Plugin.BLE.Simulated.SimulatedAdapter)MvvmCross.Platform.Mvx.Resolve<Plugin.BLE.Abstractions.Contracts.IAdapter>()).LoseConnections()); break;
                case "wait": Run(() => { }, TimeSpan.FromSeconds(Number(arg))); break;
                case "nfc": Run(() => Nfc(arg)); break;
                case "scan": Run(() => Scan(line.Trim().Substring(5))); break;
                case "picture": Run(() => Picture(arg)); break;
                default: return "commands: " + Commands;
            }
            return Screen();
        }

        /// <summary>What the screen shows: activity and title, visible texts with their ids, list rows, dialogs, menu, intents started.</summary>
        public string Screen()
        {
            var text = new StringBuilder();
            var top = Top;
            text.AppendLine(top == null ? "== (home screen) ==" : $"== {top.GetType().Name}: {top.Title} ==");
            Describe(top?.ContentView, text, "  ");
            var menu = top?.PerformPrepareOptionsMenu();
            for (var i = 0; menu != null && i < menu.Size(); i++)
            {
                var item = menu.GetItem(i);
                if (item.IsVisible)
                {
                    text.AppendLine($"  menu {Name(item.ItemId)}{item.TitleFormatted}{(item.IsEnabled ? "" : " (disabled)")}");
                }
            }
            foreach (var dialog in Dialogs())
            {
                text.AppendLine($"  dialog: {dialog.Title}");
                if (dialog is AlertDialog alert)
                {
                    Line(text, "    ", alert.Message);
                    foreach (var item in alert.Items ?? new string[0]) text.AppendLine("    item: " + item);
                    foreach (var button in alert.Buttons) text.AppendLine($"    button {(DialogButtonType)button.Key}: {button.Value.Text}");
                }
                Describe(dialog.ContentView, text, "    ");
            }
            foreach (var toast in AndroidHost.Toasts.Skip(_toastsShown)) text.AppendLine("  toast: " + toast);
            foreach (var snack in AndroidHost.Snackbars) text.AppendLine("  snackbar: " + snack);
            foreach (var started in AndroidHost.StartedIntents.Skip(_intentsShown)) text.AppendLine("  intent: " + Describe(started.Intent));
            _toastsShown = AndroidHost.Toasts.Count;
            _intentsShown = AndroidHost.StartedIntents.Count;
            return text.ToString();
        }

        public void Dispose()
        {
            _stack.Dispose();
            AndroidHost.UiThread = null;
        }

        /// <summary>Runs a command on the UI thread, then the UI work it causes until the screen settles: no UI work and
        /// hardly any processor time for the quiet time, no request in flight and no progress shown (and for at least the wait).</summary>
        private void Run(Action command, TimeSpan wait = default)
        {
            Safely(command);
            var until = DateTime.UtcNow + wait;
            var deadline = DateTime.UtcNow.AddSeconds(60);
            var process = System.Diagnostics.Process.GetCurrentProcess();
            var cpu = process.TotalProcessorTime;
            bool Working()
            {
                process.Refresh();
                var used = process.TotalProcessorTime - cpu;
                cpu = process.TotalProcessorTime;
                return used.Ticks > QuietTime.Ticks / 10;
            }
            while (DateTime.UtcNow < deadline && (_ui.TryTake(out var action, QuietTime) || Working() || _requestsInFlight > 0 || Busy() || DateTime.UtcNow < until))
            {
                if (action != null)
                {
                    Safely(action);
                }
            }
        }

        private static void Safely(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("error: " + (e.InnerException ?? e).Message);
            }
        }

        private static string Describe(Intent intent)
        {
            var extras = intent.Extras;
            var values = extras == null ? "" : " " + string.Join(" ", extras.KeySet().Select(k => $"{k}={Value(extras.Get(k))}"));
            return $"{intent.Action ?? intent.Component?.ClassName} {intent.DataString}{values}".Replace("  ", " ").Trim();
        }

        private static string Value(object value) => value is string[] list ? string.Join(",", list) : value is Intent inner ? $"[{Describe(inner)}]" : value?.ToString();

        private static void Describe(View view, StringBuilder text, string indent)
        {
            if (view == null || view.Visibility != ViewStates.Visible)
            {
                return;
            }
            var state = view.Enabled ? "" : " (disabled)";
            switch (view)
            {
                case CompoundButton check:
                    Line(text, indent, $"{Name(view.Id)}[{(check.Checked ? "x" : " ")}] {check.Text}{state}");
                    return;
                case TextView label:
                    if (!string.IsNullOrEmpty(label.Text) || label is EditText)
                    {
                        Line(text, indent, $"{Name(view.Id)}{label.Text}{state}");
                    }
                    Line(text, indent, label.Error == null ? null : $"{Name(view.Id)}error: {label.Error}");
                    return;
                case Android.Support.Design.Widget.TextInputLayout input:
                    Line(text, indent, input.Error == null ? null : $"{Name(view.Id)}error: {input.Error}");
                    break;
                case Toolbar bar:
                    Line(text, indent, bar.Title);
                    Line(text, indent, bar.Subtitle);
                    break;
                case ImageView image when image.ImageBitmap != null:
                    text.AppendLine($"{indent}{Name(view.Id)}picture {image.ImageBitmap.Width}x{image.ImageBitmap.Height}");
                    return;
                case MapView map when map.Map?.CameraPosition != null:
                    text.AppendLine($"{indent}map {Name(view.Id)}camera at {map.Map.CameraPosition.Target}");
                    foreach (var marker in map.Map.Markers) text.AppendLine($"{indent}  marker {marker.Title} at {marker.Position}");
                    return;
                case AdapterView _:
                case RecyclerView _:
                    var rows = (ViewGroup)view;
                    text.AppendLine($"{indent}list {Name(view.Id)}{rows.ChildCount} rows");
                    for (var i = 0; i < rows.ChildCount; i++)
                    {
                        var row = new StringBuilder();
                        Describe(rows.GetChildAt(i), row, "");
                        text.AppendLine($"{indent}  {i}: {Join(" | ", row.ToString())}");
                    }
                    return;
            }
            var group = view as ViewGroup;
            for (var i = 0; group != null && i < group.ChildCount; i++)
            {
                Describe(group.GetChildAt(i), text, indent);
            }
        }

        private static void Line(StringBuilder text, string indent, string line)
        {
            if (!string.IsNullOrEmpty(line))
            {
                text.AppendLine(indent + Join(" / ", line));
            }
        }

        /// <summary>The text's non-empty lines, trimmed, on one line.</summary>
        private static string Join(string separator, string text) =>
            string.Join(separator, text.Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0));

        /// <summary>"name: " for a view with an id, else nothing.</summary>
        private static string Name(int id) => IdNames.TryGetValue(id, out var name) ? name + ": " : "";

        private static int Id(string name) => Ids.TryGetValue(name, out var id) ? id : throw new ArgumentException("no id " + name);

        /// <summary>The dialogs shown over the top activity, oldest first.</summary>
        private List<Dialog> Dialogs() => AndroidHost.ShowingDialogs.Where(d => d.Context == Top).ToList();

        /// <summary>The maps shown, the one in the top dialog last.</summary>
        private List<GoogleMap> Maps() => Screens().SelectMany(Views).OfType<MapView>().Select(m => m.Map).Where(m => m != null).ToList();

        /// <summary>The top activity's content, then the content of each dialog over it.</summary>
        private IEnumerable<View> Screens() => Dialogs().Select(d => d.ContentView).Prepend(Top?.ContentView);

        /// <summary>The view and its descendants that are shown.</summary>
        private static IEnumerable<View> Views(View view) => view == null || view.Visibility != ViewStates.Visible ? Enumerable.Empty<View>()
            : view is ViewGroup group ? Enumerable.Range(0, group.ChildCount).SelectMany(i => Views(group.GetChildAt(i))).Prepend(view) : new[] { view };

        /// <summary>A progress indicator spins or a list refreshes: the app is still at work.</summary>
        private bool Busy() => Screens().SelectMany(Views)
            .Any(v => v is ProgressBar || v.GetType().Name.Contains("Progress") || v is Android.Support.V4.Widget.SwipeRefreshLayout { Refreshing: true });

        private static double Number(string text) => double.Parse(text, System.Globalization.CultureInfo.InvariantCulture);

        private T Find<T>(string name) where T : View
        {
            var roots = Screens().Reverse();
            return roots.Select(root => root?.FindViewById(Id(name)) as T).FirstOrDefault(view => view != null)
                ?? throw new ArgumentException($"no {typeof(T).Name} {name} on the screen");
        }

        private static void Item(View list, int position)
        {
            // A row that takes taps itself (such as a button) gets the tap; else the list does.
            if (!((ViewGroup)list).GetChildAt(position).PerformClick())
            {
                ((AdapterView)list).PerformItemClick(position);
            }
        }

        /// <summary>A button of the top dialog by its kind or text, or else one of its items by text or position.</summary>
        private void Dialog(string choice)
        {
            var dialog = (AlertDialog)Dialogs().Last();
            var button = dialog.Buttons.FirstOrDefault(b => string.Equals(b.Value.Text, choice, StringComparison.OrdinalIgnoreCase)
                || string.Equals(((DialogButtonType)b.Key).ToString(), choice, StringComparison.OrdinalIgnoreCase));
            if (button.Value != null)
            {
                dialog.ClickButton(button.Key);
                return;
            }
            var index = Array.IndexOf(dialog.Items ?? new string[0], choice);
            dialog.ChooseItem(index >= 0 ? index : int.Parse(choice));
        }

        /// <summary>A tag read: the system starts the activity whose intent filter takes the tag's action and scheme.</summary>
        private void Nfc(string uri)
        {
            var intent = Android.Nfc.NfcAdapter.CreateNdefDiscoveredIntent(uri);
            var scheme = intent.Data.Scheme;
            var type = typeof(SplashScreen).Assembly.GetTypes().First(t => t.GetCustomAttributes<IntentFilterAttribute>()
                .Any(f => f.Actions.Contains(intent.Action) && f.DataScheme == scheme));
            _stack.Deliver(intent.SetClass(AndroidHost.Application, type));
        }

        /// <summary>The camera sees a QR code holding the text.</summary>
        private void Scan(string content)
        {
            var writer = new ZXing.BarcodeWriterPixelData { Format = ZXing.BarcodeFormat.QR_CODE, Options = new ZXing.Common.EncodingOptions { Width = 240, Height = 240 } };
            var pixels = writer.Write(content);
            var grey = Enumerable.Range(0, pixels.Width * pixels.Height).Select(i => pixels.Pixels[i * 4]).ToArray();
            var scanner = ((FragmentActivity)Top).SupportFragmentManager.Fragments.OfType<ZXing.Mobile.ZXingScannerFragment>().First();
            scanner.AnalyzeFrame(grey, pixels.Width, pixels.Height);
        }

        /// <summary>The camera or the gallery gives the picture in the file to the activity that asked for one.</summary>
        private static void Picture(string path)
        {
            var request = AndroidHost.StartedIntents.Last(s => s.RequestCode >= 0 && s.Intent.Component == null);
            var data = new Intent().SetData(Android.Net.Uri.FromFile(new Java.IO.File(System.IO.Path.GetFullPath(path))));
            ((Activity)request.Source).PerformActivityResult(request.RequestCode, Result.Ok, data);
        }
    }
}
