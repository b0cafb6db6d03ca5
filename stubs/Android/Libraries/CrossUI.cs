/* Stand-in for CrossUI.Droid's dialog elements (not served): Element (caption, layout name, the
 * cell it is attached to, the display hooks subclasses override, Selected running SelectedCommand),
 * value elements that push Value into their cell, BoolElement, StringElement, Section, RootElement,
 * DroidResources (cells inflated by layout name through the host; the ids of a cell's caption,
 * sub-caption and value views are set by the host from the project's layouts), and DialogActivity
 * which shows a RootElement as a list. */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Android.App;
using Android.Content;
using Android.Host;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using CrossUI.Droid.Dialog.Elements;

namespace CrossUI.Droid
{
    public static class DroidResources
    {
        /// <summary>Id of the caption text view in an element cell (set from the project's layouts).</summary>
        public static int CaptionViewId { get; set; }

        /// <summary>Id of the sub-caption text view in a boolean element cell.</summary>
        public static int SubCaptionViewId { get; set; }

        /// <summary>Id of the value view: the switch of a boolean cell, the value text of a string cell.</summary>
        public static int ValueViewId { get; set; }

        public static View LoadStringElementLayout(Context context, ViewGroup parent, string layoutName)
        {
            return LoadLayout(context, parent, layoutName);
        }

        public static View LoadBooleanElementLayout(Context context, ViewGroup parent, string layoutName)
        {
            return LoadLayout(context, parent, layoutName);
        }

        /// <summary>Inflates the layout of that name (AndroidHost.LayoutIdByName) without attaching it.</summary>
        public static View LoadLayout(Context context, ViewGroup parent, string layoutName)
        {
            var resolve = AndroidHost.LayoutIdByName;
            if (resolve == null)
            {
                throw new InvalidOperationException(
                    $"No layout name resolver is installed (AndroidHost.LayoutIdByName); cannot load layout '{layoutName}'.");
            }

            var id = resolve(layoutName);
            return LayoutInflater.From(context).Inflate(id, parent, false);
        }

        /// <summary>Finds a boolean cell's caption, sub-caption and value views; any not found is null.</summary>
        public static void DecodeBooleanElementLayout(Context context, View layout, out TextView label, out TextView subLabel,
            out View value)
        {
            label = Find(layout, CaptionViewId) as TextView;
            subLabel = Find(layout, SubCaptionViewId) as TextView;
            value = Find(layout, ValueViewId);
        }

        /// <summary>Finds a string cell's caption and value views; any not found is null.</summary>
        public static void DecodeStringElementLayout(Context context, View layout, out TextView label, out TextView value)
        {
            label = Find(layout, CaptionViewId) as TextView;
            value = Find(layout, ValueViewId) as TextView;
        }

        private static View Find(View layout, int id)
        {
            return layout == null || id == 0 ? null : layout.FindViewById(id);
        }
    }
}

namespace CrossUI.Droid.Dialog.Elements
{
    public abstract class Element : Java.Lang.Object
    {
        protected Element(string caption)
            : this(caption, null)
        {
        }

        protected Element(string caption, string layoutName)
        {
            Caption = caption;
            LayoutName = layoutName;
        }

        public string Caption { get; set; }

        public string LayoutName { get; set; }

        public Element Parent { get; set; }

        public bool Visible { get; set; } = true;

        public ICommand SelectedCommand { get; set; }

        /// <summary>The context of the cell last built.</summary>
        public Context Context { get; private set; }

        /// <summary>The cell last built by GetView, or null.</summary>
        public View CurrentAttachedCell { get; private set; }

        /// <summary>Builds the element's cell and fills it.</summary>
        public View GetView(Context context, ViewGroup parent)
        {
            Context = context;
            var cell = GetViewImpl(context, parent);
            CurrentAttachedCell = cell;
            UpdateCellDisplay(cell);
            return cell;
        }

        protected virtual View GetViewImpl(Context context, ViewGroup parent)
        {
            return DroidResources.LoadLayout(context, parent, LayoutName);
        }

        protected virtual void UpdateCellDisplay(View cell)
        {
            UpdateCaptionDisplay(cell);
            UpdateDetailDisplay(cell);
        }

        protected virtual void UpdateCaptionDisplay(View cell)
        {
        }

        protected virtual void UpdateDetailDisplay(View cell)
        {
        }

        /// <summary>A tap on the element's row: runs SelectedCommand when it can run.</summary>
        public virtual void Selected()
        {
            if (SelectedCommand != null && SelectedCommand.CanExecute(null))
            {
                SelectedCommand.Execute(null);
            }
        }

        public override string ToString()
        {
            return Caption;
        }
    }

    public abstract class ValueElement<TValue> : Element
    {
        private TValue _value;

        protected ValueElement(string caption, TValue value, string layoutName)
            : base(caption, layoutName)
        {
            _value = value;
        }

        /// <summary>Raised when the user changes the value in the cell.</summary>
        public event EventHandler ValueChanged;

        public TValue Value
        {
            get => _value;
            set
            {
                if (EqualityComparer<TValue>.Default.Equals(_value, value))
                {
                    return;
                }

                _value = value;
                if (CurrentAttachedCell != null)
                {
                    UpdateDetailDisplay(CurrentAttachedCell);
                }
            }
        }

        protected virtual void OnUserValueChanged(TValue newValue)
        {
            Value = newValue;
            ValueChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public class BoolElement : ValueElement<bool>
    {
        public BoolElement(string caption, bool value)
            : this(caption, value, null)
        {
        }

        public BoolElement(string caption, bool value, string layoutName)
            : base(caption, value, layoutName)
        {
        }

        public string TextOn { get; set; }

        public string TextOff { get; set; }

        protected override View GetViewImpl(Context context, ViewGroup parent)
        {
            return DroidResources.LoadBooleanElementLayout(context, parent, LayoutName);
        }
    }

    public class StringElement : ValueElement<string>
    {
        public StringElement(string caption)
            : this(caption, null, null)
        {
        }

        public StringElement(string caption, string value)
            : this(caption, value, null)
        {
        }

        public StringElement(string caption, string value, string layoutName)
            : base(caption, value, layoutName)
        {
        }

        protected override View GetViewImpl(Context context, ViewGroup parent)
        {
            return DroidResources.LoadStringElementLayout(context, parent, LayoutName);
        }

        protected override void UpdateCaptionDisplay(View cell)
        {
            DroidResources.DecodeStringElementLayout(Context, cell, out var label, out var value);
            if (label != null)
            {
                label.Text = Caption;
                label.Visibility = Caption == null ? ViewStates.Gone : ViewStates.Visible;
            }
        }

        protected override void UpdateDetailDisplay(View cell)
        {
            DroidResources.DecodeStringElementLayout(Context, cell, out var label, out var value);
            if (value != null)
            {
                value.Text = Value;
                value.Visibility = Value == null ? ViewStates.Gone : ViewStates.Visible;
            }
        }
    }

    public class Section : Element, IEnumerable<Element>
    {
        private readonly List<Element> _elements = new List<Element>();

        public Section()
            : base(null)
        {
        }

        public Section(string caption)
            : base(caption)
        {
        }

        public Section(Element header)
            : this(header, null)
        {
        }

        public Section(Element header, Element footer)
            : base(null)
        {
            HeaderView = header;
            FooterView = footer;
        }

        public Element HeaderView { get; set; }

        public Element FooterView { get; set; }

        public IReadOnlyList<Element> Elements => _elements;

        public void Add(Element element)
        {
            if (element == null)
            {
                return;
            }

            element.Parent = this;
            _elements.Add(element);
        }

        public IEnumerator<Element> GetEnumerator() => _elements.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class RootElement : Element, IEnumerable<Section>
    {
        private readonly List<Section> _sections = new List<Section>();

        public RootElement()
            : base(null)
        {
        }

        public RootElement(string caption)
            : base(caption)
        {
        }

        public void Add(Section section)
        {
            if (section == null)
            {
                return;
            }

            section.Parent = this;
            _sections.Add(section);
        }

        /// <summary>The rows in display order: each section's header, its elements, its footer.</summary>
        public IEnumerable<Element> Rows()
        {
            foreach (var section in _sections)
            {
                if (section.HeaderView != null)
                {
                    yield return section.HeaderView;
                }

                foreach (var element in section.Elements.Where(e => e.Visible))
                {
                    yield return element;
                }

                if (section.FooterView != null)
                {
                    yield return section.FooterView;
                }
            }
        }

        public IEnumerator<Section> GetEnumerator() => _sections.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace CrossUI.Droid.Dialog
{
    /// <summary>Rows of a RootElement for a list view; a tap on a row calls its element's Selected.</summary>
    public class DialogAdapter : BaseAdapter
    {
        private readonly Context _context;
        private readonly RootElement _root;
        private List<Element> _rows;

        public DialogAdapter(Context context, RootElement root)
        {
            _context = context;
            _root = root;
            _rows = root.Rows().ToList();
        }

        public override int Count => _rows.Count;

        public Element ElementAt(int position) => _rows[position];

        public override Java.Lang.Object GetItem(int position) => _rows[position];

        public override long GetItemId(int position) => position;

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            return _rows[position].GetView(_context, parent);
        }

        public void Reload()
        {
            _rows = _root.Rows().ToList();
            NotifyDataSetChanged();
        }
    }

    public class DialogActivity : Activity
    {
        private RootElement _root;

        public DialogActivity()
        {
        }

        protected DialogActivity(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        /// <summary>Stand-in only: the list showing the root's rows.</summary>
        public ListView ListView { get; private set; }

        /// <summary>Setting the root shows its rows in a list as the activity's content.</summary>
        public RootElement Root
        {
            get => _root;
            set
            {
                _root = value;
                if (ListView == null)
                {
                    ListView = new ListView(this) { Id = Android.Resource.Id.List };
                    ListView.ItemClick += (s, e) => (ListView.Adapter as DialogAdapter)?.ElementAt(e.Position).Selected();
                }

                SetContentView(ListView);
                ListView.Adapter = value == null ? null : new DialogAdapter(this, value);
            }
        }
    }
}
