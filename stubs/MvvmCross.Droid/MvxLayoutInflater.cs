/*
 * Stand-in for MvvmCross' binding inflater and for the Android layout inflater (neither is served
 * here): reads the app's own layout, menu and value files (Resources/layout, menu, values), builds
 * the stand-in view tree from them and applies the MvxBind attributes to a data context. Resource
 * ids come from the app's R class by reflection. Only what the app's layouts use is supported.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using System.Xml.Linq;
using Android.Content;
using Android.Graphics;
using Android.Host;
using Android.Util;
using Android.Views;
using Android.Widget;
using MvvmCross.Binding.Droid.Views;
using MvvmCross.Droid.Support.V7.RecyclerView;
using MvvmCross.Platform;
using MvvmCross.Platform.Converters;
using MvvmCross.Platform.UI;
using RV = Android.Support.V7.Widget.RecyclerView;

namespace MvvmCross.Droid.Views
{
    public static class MvxLayoutInflater
    {
        private static readonly Dictionary<string, Type> TypeCache = new Dictionary<string, Type>();
        private static Type _r;
        private static string _folder;
        private static Dictionary<string, string> _strings;
        private static Dictionary<string, string> _colors;

        /// <summary>Sets the host's layout, menu, layout-name, string, text and colour hooks and MvxBindingInflater.Inflate.</summary>
        public static void Install(Type resourceClass, string resourcesFolder)
        {
            _r = resourceClass ?? throw new ArgumentNullException(nameof(resourceClass));
            _folder = resourcesFolder;
            _strings = ReadValues("strings.xml", "string");
            _colors = ReadValues("colors.xml", "color");
            AndroidHost.LayoutInflater = (ctx, id, root, attach) => Inflate(ctx, id, root, attach, null);
            AndroidHost.MenuInflater = InflateMenu;
            AndroidHost.LayoutIdByName = name => Value("Layout", name) ?? throw new FileNotFoundException("No layout named " + name, name);
            AndroidHost.StringResource = id => NameOf("String", id) is string n && _strings.TryGetValue(n, out var s) ? s : null;
            AndroidHost.ResourceText = ResolveString;
            CrossUI.Droid.DroidResources.CaptionViewId = Value("Id", "dialog_LabelField") ?? 0;
            CrossUI.Droid.DroidResources.SubCaptionViewId = Value("Id", "dialog_LabelSubtextField") ?? 0;
            CrossUI.Droid.DroidResources.ValueViewId = Value("Id", "dialog_ValueField") ?? 0;
            AndroidHost.ColorResource = id => NameOf("Color", id) is string n && _colors.TryGetValue(n, out var c) ? ParseColor(c) : (int?)null;
            MvxBindingInflater.Inflate = Inflate;
        }

        /// <summary>Inflates a layout; when dataContext is not null its MvxBind attributes are bound to it.</summary>
        public static View Inflate(Context context, int layoutId, ViewGroup parent, bool attach, object dataContext)
        {
            var name = NameOf("Layout", layoutId) ?? throw new FileNotFoundException($"No layout has id {layoutId}");
            var view = Build(context, ReadXml("layout", name).Root, parent, dataContext);
            if (attach && parent != null)
            {
                parent.AddView(view);
                return parent;
            }
            return view;
        }

        // ---- resources ----

        private static IEnumerable<FieldInfo> Fields(string kind) =>
            _r.GetNestedType(kind)?.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)) ?? Enumerable.Empty<FieldInfo>();

        private static int? Value(string kind, string name)
        {
            var fields = Fields(kind).ToList();
            // A name that differs only in case still matches here, unlike Android, whose resource
            // names are case-sensitive.
            var field = fields.FirstOrDefault(f => f.Name == name) ?? fields.FirstOrDefault(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase));
            return (int?)field?.GetValue(null);
        }

        private static int? Reference(string kind, string reference) => reference == null ? null : Value(kind, reference.Substring(reference.IndexOf('/') + 1));

        private static string NameOf(string kind, int id) => Fields(kind).FirstOrDefault(f => (int)f.GetValue(null) == id)?.Name;

        private static int IdOf(string reference) => Reference("Id", reference) ?? throw new KeyNotFoundException("No id resource " + reference);

        private static int LayoutOf(string reference) => Reference("Layout", reference) ?? throw new FileNotFoundException("No layout " + reference, reference);

        private static XDocument ReadXml(string sub, string name)
        {
            var dir = System.IO.Path.Combine(_folder, sub);
            var path = System.IO.Path.Combine(dir, name + ".xml");
            if (!File.Exists(path) && Directory.Exists(dir))
            {
                path = Directory.GetFiles(dir, "*.xml").FirstOrDefault(f => string.Equals(System.IO.Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase)) ?? path;
            }
            return File.Exists(path) ? XDocument.Load(path) : throw new FileNotFoundException($"The {sub} resource {name} has no file {path}", name);
        }

        private static Dictionary<string, string> ReadValues(string file, string element)
        {
            var path = System.IO.Path.Combine(_folder, "values", file);
            return !File.Exists(path) ? new Dictionary<string, string>() : XDocument.Load(path).Root.Elements(element)
                .GroupBy(e => (string)e.Attribute("name")).ToDictionary(g => g.Key, g => g.Last().Value.Replace("\\'", "'").Replace("\\\"", "\"").Replace("\\n", "\n"));
        }

        private static string ResolveString(string text) =>
            text == null || !text.StartsWith("@string/", StringComparison.Ordinal) ? text
                : _strings.TryGetValue(text.Substring(8), out var s) ? s : throw new KeyNotFoundException("No string resource " + text);

        private static int ParseColor(string text)
        {
            if (text.StartsWith("@color/", StringComparison.Ordinal)) return ParseColor(_colors[text.Substring(7)]);
            var hex = text.TrimStart('#');
            if (hex.Length <= 4) hex = string.Concat(hex.Select(c => new string(c, 2)));
            var value = uint.Parse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            return (int)(hex.Length == 6 ? value | 0xFF000000 : value);
        }

        // ---- views ----

        private static string Attr(XElement e, string name) =>
            e.Attributes().FirstOrDefault(a => !a.IsNamespaceDeclaration && a.Name.LocalName == name)?.Value;

        private static View Build(Context context, XElement e, ViewGroup parent, object dataContext)
        {
            var tag = e.Name.LocalName;
            if (tag == "include")
            {
                // Only the id of an include element is applied; Android also lets it override the
                // included root's layout_* attributes and visibility. A layout whose root is merge
                // finds no view type and throws, where Android adds the merge children to the
                // parent.
                var included = Inflate(context, LayoutOf(Attr(e, "layout")), parent, false, dataContext);
                if (Attr(e, "id") is string includeId) included.Id = IdOf(includeId);
                return included;
            }
            if (tag == "fragment")
            {
                return BuildFragment(context, e, parent);
            }

            var attrs = new AttributeSet();
            foreach (var a in e.Attributes().Where(a => !a.IsNamespaceDeclaration))
            {
                var prefix = a.Name.Namespace == XNamespace.None ? null : e.GetPrefixOfNamespace(a.Name.Namespace);
                attrs.Add(prefix == null ? a.Name.LocalName : prefix + ":" + a.Name.LocalName, a.Value);
            }
            var type = tag.Contains('.') ? FindType(tag) : FindType("Android.Widget." + tag) ?? FindType("Android.Views." + tag) ?? FindType("Android.Webkit." + tag);
            if (type == null || !typeof(View).IsAssignableFrom(type)) throw new TypeLoadException("No view type for element " + tag);
            const BindingFlags ctorFlags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
            var ctor = type.GetConstructor(ctorFlags, null, new[] { typeof(Context), typeof(IAttributeSet) }, null);
            var view = ctor != null
                ? (View)ctor.Invoke(new object[] { context, attrs })
                : (View)Activator.CreateInstance(type, ctorFlags, null, new object[] { context }, null);
            view.Attributes = attrs;

            if (Attr(e, "id") is string id) view.Id = IdOf(id);
            if (view is TextView text)
            {
                if (Attr(e, "text") is string t) text.Text = ResolveString(t);
                if (Attr(e, "hint") is string h) text.Hint = ResolveString(h);
            }
            var visibility = Attr(e, "visibility");
            if (visibility == "gone") view.Visibility = ViewStates.Gone;
            if (visibility == "invisible") view.Visibility = ViewStates.Invisible;
            if (Attr(e, "enabled") == "false") view.Enabled = false;
            var template = Attr(e, "MvxItemTemplate");
            if (view is MvxListView list)
            {
                list.ItemTemplateId = template == null ? 0 : LayoutOf(template);
                ((AdapterView)list).ItemClick += (s, a) => ExecuteCommand(list.ItemClick, RowItem(list, a.Position));
            }
            if (view is MvxRecyclerView recycler) recycler.ItemTemplateId = template == null ? 0 : LayoutOf(template);

            if (view is ViewGroup group)
            {
                foreach (var child in e.Elements())
                {
                    var childView = Build(context, child, group, dataContext);
                    if (childView != null && childView.Parent == null) group.AddView(childView);
                }
            }
            if (dataContext != null && Attr(e, "MvxBind") is string bind)
            {
                // Clauses and their parts are split at every ; and , without regard to quotes, so
                // a ConverterParameter holding either character is cut, unlike MvvmCross's binding
                // parser.
                foreach (var clause in bind.Split(';').Select(c => c.Trim()).Where(c => c.Length > 0))
                {
                    new Binding(view, clause, dataContext).Start();
                }
            }
            return view;
        }

        /// <summary>A fragment element: added through the activity's fragment manager, which makes its view.</summary>
        private static View BuildFragment(Context context, XElement e, ViewGroup parent)
        {
            var typeName = Attr(e, "name") ?? Attr(e, "class");
            var id = Attr(e, "id") is string s ? IdOf(s) : View.NoId;
            View view = null;
            if (context is Android.Support.V4.App.FragmentActivity activity)
            {
                var type = FindType(typeName) ?? throw new TypeLoadException("No fragment type " + typeName);
                view = activity.SupportFragmentManager.AddFromLayout((Android.Support.V4.App.Fragment)Activator.CreateInstance(type), id, Attr(e, "tag"), parent);
            }
            view = view ?? new FrameLayout(context);
            if (view.Id == View.NoId) view.Id = id;
            return view;
        }

        private static Type FindType(string fullName)
        {
            lock (TypeCache)
            {
                if (!TypeCache.TryGetValue(fullName, out var type))
                {
                    type = AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).Select(a => a.GetType(fullName, false)).FirstOrDefault(t => t != null);
                    foreach (var name in type == null ? _r.Assembly.GetReferencedAssemblies() : new AssemblyName[0])
                    {
                        try { type = Assembly.Load(name).GetType(fullName, false); } catch (IOException) { }
                        if (type != null) break;
                    }
                    TypeCache[fullName] = type;
                }
                return type;
            }
        }

        // ---- menus ----

        private static void InflateMenu(Context context, int menuId, IMenu menu)
        {
            var name = NameOf("Menu", menuId) ?? throw new FileNotFoundException($"No menu has id {menuId}");
            var order = 0;
            // Items inside groups and submenus are all added flat to the one menu in document
            // order, and showAsAction and the other attributes are ignored, where Android builds
            // submenus from nested menu elements.
            foreach (var e in ReadXml("menu", name).Root.Descendants("item"))
            {
                var item = menu.Add(0, Attr(e, "id") is string s ? IdOf(s) : 0, order++, ResolveString(Attr(e, "title")) ?? string.Empty);
                if (Reference("Drawable", Attr(e, "icon")) is int icon)
                {
                    try { item.SetIcon(icon); } catch (Exception) { /* the icon is decoration only */ }
                }
                item.SetVisible(Attr(e, "visible") != "false");
                item.SetEnabled(Attr(e, "enabled") != "false");
            }
        }

        // ---- bindings ----

        private static void ExecuteCommand(ICommand command, object parameter)
        {
            if (command != null && command.CanExecute(parameter)) command.Execute(parameter);
        }

        private static PropertyInfo PropertyOf(Type type, string name) =>
            type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.Name == name && p.GetIndexParameters().Length == 0)
                .OrderByDescending(p => Depth(p.DeclaringType)).FirstOrDefault();

        private static int Depth(Type t) => t == null ? 0 : 1 + Depth(t.BaseType);

        /// <summary>One "Target Path[, Converter=Name][, ConverterParameter=x]" clause of an MvxBind attribute.</summary>
        private sealed class Binding
        {
            private readonly View _view;
            private readonly object _root;
            private readonly string _target;
            private readonly string[] _path;
            private readonly string _converterName;
            private readonly object _parameter;
            private readonly List<INotifyPropertyChanged> _watched = new List<INotifyPropertyChanged>();
            private bool _busy;

            public Binding(View view, string clause, object root)
            {
                _view = view;
                _root = root;
                var parts = clause.Split(',').Select(p => p.Trim()).ToArray();
                var head = parts[0].Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
                _target = head[0];
                var path = head.Length > 1 ? head[1].Trim() : ".";
                _path = path == "." || path.Length == 0 ? new string[0] : path.Split('.');
                foreach (var kv in parts.Skip(1).Select(p => p.Split(new[] { '=' }, 2)).Where(kv => kv.Length == 2))
                {
                    if (kv[0].Trim() == "Converter") _converterName = kv[1].Trim();
                    // The parameter always stays a string; MvvmCross's parser gives numbers and
                    // true or false as typed values.
                    if (kv[0].Trim() == "ConverterParameter") _parameter = kv[1].Trim().Trim('\'', '"');
                }
            }

            public void Start()
            {
                var property = PropertyOf(_view.GetType(), _target);
                if (property == null || !property.CanWrite)
                {
                    switch (_target)
                    {
                        // Click and LongClick only run the command; MvvmCross's click binding also
                        // sets the view's Enabled from CanExecute and follows its changes.
                        case "Click": _view.Click += (s, a) => Fire(null); return;
                        case "LongClick": _view.LongClick += (s, a) => Fire(null); return;
                        case "ItemClick" when _view is AdapterView list: list.ItemClick += (s, a) => Fire(RowItem(list, a.Position)); return;
                    }
                }
                Apply();
                // Only EditText Text and CompoundButton Checked write back to the source here;
                // MvvmCross has two-way targets for other views as well.
                if (_target == "Text" && _view is EditText edit) edit.TextChanged += (s, a) => Back(edit.Text);
                if (_target == "Checked" && _view is CompoundButton button) button.CheckedChange += (s, a) => Back(a.IsChecked);
            }

            private void Fire(object parameter) => ExecuteCommand(Resolve(out _, out _) as ICommand, parameter);

            /// <summary>The source value at the path; also the object holding its last segment and that property.</summary>
            private object Resolve(out object owner, out PropertyInfo last)
            {
                owner = null;
                last = null;
                var current = _root;
                foreach (var segment in _path)
                {
                    if (current == null) return null;
                    owner = current;
                    // A segment with an indexer, such as Items[0], finds no property and gives
                    // null, where MvvmCross paths support indexers.
                    last = PropertyOf(current.GetType(), segment);
                    current = last?.GetValue(current);
                }
                return current;
            }

            /// <summary>Listens to every object along the path, as it is now.</summary>
            private void Watch()
            {
                foreach (var n in _watched.Where(n => n != null)) n.PropertyChanged -= OnChanged;
                _watched.Clear();
                var current = _root;
                for (var i = 0; i < _path.Length && current != null; i++)
                {
                    _watched.Add(current as INotifyPropertyChanged);
                    if (current is INotifyPropertyChanged npc) npc.PropertyChanged += OnChanged;
                    current = PropertyOf(current.GetType(), _path[i])?.GetValue(current);
                }
            }

            private void OnChanged(object sender, PropertyChangedEventArgs e)
            {
                var index = _watched.IndexOf(sender as INotifyPropertyChanged);
                if (index >= 0 && (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == _path[index]))
                {
                    AndroidHost.RunOnUiThread(Apply);
                }
            }

            private IMvxValueConverter Converter()
            {
                if (_converterName == null) return null;
                if (Mvx.TryResolve<IDictionary<string, IMvxValueConverter>>(out var all) && all.TryGetValue(_converterName, out var converter)) return converter;
                switch (_converterName)
                {
                    case "Visibility": return new Fallback(v => Visible(v) ? ViewStates.Visible : ViewStates.Gone);
                    case "InvertedVisibility": return new Fallback(v => Visible(v) ? ViewStates.Gone : ViewStates.Visible);
                    case "InMemoryImage": return new Fallback(v => v is byte[] b ? BitmapFactory.DecodeByteArray(b, 0, b.Length) : null);
                    default: throw new KeyNotFoundException("No value converter named " + _converterName);
                }
            }

            private static bool Visible(object v) => v is bool b ? b : v is string s ? s.Length > 0 : v is int i ? i != 0 : v != null;

            private void Apply()
            {
                Watch();
                if (_busy) return;
                _busy = true;
                try
                {
                    var property = PropertyOf(_view.GetType(), _target);
                    var value = Resolve(out _, out _);
                    var converter = Converter();
                    if (converter != null)
                    {
                        try
                        {
                            value = converter.Convert(value, property?.PropertyType ?? typeof(object), _parameter, CultureInfo.CurrentUICulture);
                        }
                        catch (Exception e)
                        {
                            // as a binding does, a failing converter leaves the view as it is and says so
                            Log.Warn("MvxBind", $"{_converterName} failed for {_target} {string.Join(".", _path)}: {e.Message}");
                            return;
                        }
                    }
                    switch (_target)
                    {
                        case "TextColor": ((TextView)_view).SetTextColor(ToColor(value)); return;
                        case "BackgroundColor": _view.SetBackgroundColor(ToColor(value)); return;
                        case "Bitmap": ((ImageView)_view).SetImageBitmap(value as Bitmap); return;
                        case "DrawableId": ((ImageView)_view).SetImageResource(System.Convert.ToInt32(value ?? 0, CultureInfo.InvariantCulture)); return;
                    }
                    if (property == null || !property.CanWrite) throw new MissingMemberException(_view.GetType().FullName, _target);
                    property.SetValue(_view, Coerce(value, property.PropertyType));
                    if (_target == "ItemsSource") Rows.Fill(_view);
                }
                finally
                {
                    _busy = false;
                }
            }

            /// <summary>Two-way: the view's new value goes to the source (not echoed back while it does).</summary>
            private void Back(object viewValue)
            {
                if (_busy) return;
                _busy = true;
                try
                {
                    Resolve(out var owner, out var last);
                    if (owner == null || last == null || !last.CanWrite) return;
                    var converter = Converter();
                    var value = converter != null ? converter.ConvertBack(viewValue, last.PropertyType, _parameter, CultureInfo.CurrentUICulture) : viewValue;
                    last.SetValue(owner, Coerce(value, last.PropertyType));
                }
                finally
                {
                    _busy = false;
                }
            }
        }

        private static Color ToColor(object value) =>
            value is Color c ? c : value is MvxColor m ? new Color(m.ARGB) : value is int i ? new Color(i) : value == null ? Color.Transparent : new Color(ParseColor(value.ToString()));

        private static object Coerce(object value, Type type)
        {
            if (type == typeof(string)) return value?.ToString();
            if (value == null) return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (type.IsInstanceOfType(value)) return value;
            if (type == typeof(ViewStates))
            {
                if (value is bool b) return b ? ViewStates.Visible : ViewStates.Gone;
                var name = value.ToString();
                return name == "Visible" ? ViewStates.Visible : name == "Hidden" || name == "Invisible" ? ViewStates.Invisible : ViewStates.Gone;
            }
            var target = Nullable.GetUnderlyingType(type) ?? type;
            if (target.IsEnum) return value is string s ? Enum.Parse(target, s) : Enum.ToObject(target, value);
            return System.Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
        }

        private sealed class Fallback : IMvxValueConverter
        {
            private readonly Func<object, object> _convert;

            public Fallback(Func<object, object> convert) => _convert = convert;

            public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => _convert(value);

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
        }

        // ---- lists ----

        private static object RowItem(AdapterView list, int position) =>
            list.Adapter is Rows rows && position >= 0 && position < rows.Items.Count ? rows.Items[position] : null;

        /// <summary>The rows of a bindable list: each item in the list's template bound to it, or a text of the item.</summary>
        private sealed class Rows : BaseAdapter
        {
            public List<object> Items = new List<object>();
            private INotifyCollectionChanged _source;
            private View _list;

            public static void Fill(View list)
            {
                var source = (list as MvxListView)?.ItemsSource ?? (list as MvxRecyclerView)?.ItemsSource;
                var rows = (list as MvxListView)?.Adapter as Rows ?? ((list as MvxRecyclerView)?.GetAdapter() as RecyclerRows)?.Rows ?? new Rows { _list = list };
                if (rows._source != null) rows._source.CollectionChanged -= rows.OnCollectionChanged;
                rows._source = source as INotifyCollectionChanged;
                if (rows._source != null) rows._source.CollectionChanged += rows.OnCollectionChanged;
                rows.Reload(source);
            }

            /// <summary>
            /// Any change reloads and redraws the whole list, where MvvmCross's recycler adapter
            /// passes on adds, removals and moves one by one.
            /// </summary>
            private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => AndroidHost.RunOnUiThread(() => Reload(sender as IEnumerable));

            private void Reload(IEnumerable source)
            {
                Items = source?.Cast<object>().ToList() ?? new List<object>();
                if (_list is MvxListView lv)
                {
                    if (lv.Adapter == this) NotifyDataSetChanged();
                    else lv.Adapter = this;
                }
                else if (_list is MvxRecyclerView rv)
                {
                    if (rv.GetAdapter() is RecyclerRows recyclerRows) recyclerRows.NotifyDataSetChanged();
                    else rv.SetAdapter(new RecyclerRows(this, rv));
                }
            }

            public View Row(int position, ViewGroup parent)
            {
                var template = (_list as MvxListView)?.ItemTemplateId ?? (_list as MvxRecyclerView)?.ItemTemplateId ?? 0;
                var item = Items[position];
                return template != 0 ? Inflate(_list.Context, template, parent, false, item) : new TextView(_list.Context) { Text = item?.ToString() ?? string.Empty };
            }

            public override int Count => Items.Count;

            public override Java.Lang.Object GetItem(int position) => null;

            public override long GetItemId(int position) => position;

            /// <summary>
            /// convertView is ignored, and a new row is inflated and bound on every call, where
            /// MvvmCross's adapter reuses a given view and rebinds it.
            /// </summary>
            public override View GetView(int position, View convertView, ViewGroup parent) => Row(position, parent);
        }

        /// <summary>A recycler's rows: each a frame holding the row; a tap on it runs the list's ItemClick with the item.</summary>
        private sealed class RecyclerRows : RV.Adapter
        {
            public readonly Rows Rows;
            private readonly MvxRecyclerView _list;

            public RecyclerRows(Rows rows, MvxRecyclerView list)
            {
                Rows = rows;
                _list = list;
            }

            public override int ItemCount => Rows.Count;

            public override RV.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
            {
                var holder = new Holder(new FrameLayout(parent.Context));
                holder.ItemView.Click += (s, e) => ExecuteCommand(_list.ItemClick, holder.Item);
                return holder;
            }

            public override void OnBindViewHolder(RV.ViewHolder holder, int position)
            {
                var frame = (FrameLayout)holder.ItemView;
                frame.RemoveAllViews();
                // Each bind inflates a new row in place of the old one, rather than giving the
                // existing row a new data context as MvvmCross does.
                frame.AddView(Rows.Row(position, frame));
                ((Holder)holder).Item = Rows.Items[position];
            }

            private sealed class Holder : RV.ViewHolder
            {
                public object Item;

                public Holder(View view) : base(view) { }
            }
        }
    }
}
