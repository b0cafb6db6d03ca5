/* Stand-in for Mono.Android's Android.Widget (the host, not rebuilt): text views that keep their
 * text and raise TextChanged/AfterTextChanged/EditorAction, buttons, compound buttons that keep
 * Checked and raise CheckedChange, image views that keep what they show, the layouts, list views
 * that fill their rows from an adapter, progress bars, and Toast (recorded with the host). */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Database;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Host;
using Android.Runtime;
using Android.Text;
using Android.Text.Method;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;

namespace Android.Widget
{
    /// <summary>
    /// Widgets keep their state in properties and raise their events straight from the setters and
    /// perform methods, so text and checked changes reach their handlers at once. An adapter view
    /// rebuilds its children from the adapter whenever the adapter is set or reports a change, and
    /// toasts are only recorded with the host.
    /// </summary>
    public class TextView : View
    {
        private string _text = string.Empty;
        private Java.Lang.ICharSequence _textFormatted;

        public TextView(Context context)
            : base(context)
        {
        }

        public TextView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        public TextView(Context context, IAttributeSet attrs, int defStyleAttr)
            : base(context, attrs, defStyleAttr)
        {
        }

        protected TextView(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public event EventHandler<TextChangedEventArgs> TextChanged;

        public event EventHandler<AfterTextChangedEventArgs> AfterTextChanged;

        public event EventHandler<EditorActionEventArgs> EditorAction;

        /// <summary>Setting a different text raises TextChanged and AfterTextChanged.</summary>
        public string Text
        {
            get => _text;
            set => SetTextCore(value ?? string.Empty, null);
        }

        public Java.Lang.ICharSequence TextFormatted
        {
            get => _textFormatted ?? new Java.Lang.String(_text);
            set => SetTextCore(value?.ToString() ?? string.Empty, value);
        }

        public string Hint { get; set; }

        public string Error { get; set; }

        public Color CurrentTextColor { get; private set; } = Color.Black;

        public GravityFlags Gravity { get; set; }

        public IMovementMethod MovementMethod { get; set; }

        public void SetText(string text)
        {
            Text = text;
        }

        public void SetText(int resId)
        {
            Text = Context.GetString(resId);
        }

        public void Append(string text)
        {
            Text = _text + text;
        }

        public void SetTextColor(Color color)
        {
            CurrentTextColor = color;
        }

        /// <summary>Raises EditorAction as the keyboard's action key does; true when a handler marked it handled.</summary>
        public virtual bool OnEditorAction(ImeAction actionCode)
        {
            // With no handler this returns false and does nothing else, unlike Android, whose
            // onEditorAction moves focus for Next and Previous and hides the keyboard for Done
            // when no listener takes the action.
            var args = new EditorActionEventArgs(true, actionCode, null);
            var handler = EditorAction;
            if (handler == null)
            {
                return false;
            }

            handler(this, args);
            return args.Handled;
        }

        /// <summary>
        /// When the new text equals the current one this stub raises no events, and it has no
        /// before-change notification, unlike Android, which notifies its text watchers on every
        /// setText.
        /// </summary>
        private void SetTextCore(string text, Java.Lang.ICharSequence formatted)
        {
            _textFormatted = formatted;
            if (string.Equals(_text, text, StringComparison.Ordinal))
            {
                return;
            }

            var before = _text.Length;
            _text = text;
            OnTextChanged(text, 0, before, text.Length);
            TextChanged?.Invoke(this, new TextChangedEventArgs(text, 0, before, text.Length));
            AfterTextChanged?.Invoke(this, new AfterTextChangedEventArgs(new SpannedString(text)));
        }

        protected virtual void OnTextChanged(string text, int start, int lengthBefore, int lengthAfter)
        {
        }

        public class EditorActionEventArgs : EventArgs
        {
            public EditorActionEventArgs(bool handled, ImeAction actionId, KeyEvent e)
            {
                Handled = handled;
                ActionId = actionId;
                Event = e;
            }

            public bool Handled { get; set; }

            public ImeAction ActionId { get; }

            public KeyEvent Event { get; }
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context)
            : base(context)
        {
            Focusable = true;
        }

        public EditText(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            Focusable = true;
        }

        public EditText(Context context, IAttributeSet attrs, int defStyleAttr)
            : base(context, attrs, defStyleAttr)
        {
            Focusable = true;
        }

        protected EditText(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public int SelectionStart { get; private set; }

        public int SelectionEnd { get; private set; }

        /// <summary>
        /// Any index is stored as given, whereas Android throws IndexOutOfBoundsException for a
        /// position outside the text. The stored selection is also not moved when the text changes
        /// later.
        /// </summary>
        public void SetSelection(int index)
        {
            SelectionStart = SelectionEnd = index;
        }

        public void SetSelection(int start, int stop)
        {
            SelectionStart = start;
            SelectionEnd = stop;
        }
    }

    public class Button : TextView
    {
        public Button(Context context)
            : base(context)
        {
            Clickable = true;
        }

        public Button(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            Clickable = true;
        }

        public Button(Context context, IAttributeSet attrs, int defStyleAttr)
            : base(context, attrs, defStyleAttr)
        {
            Clickable = true;
        }

        protected Button(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }
    }

    public abstract class CompoundButton : Button
    {
        private bool _checked;
        private IOnCheckedChangeListener _listener;

        protected CompoundButton(Context context)
            : base(context)
        {
        }

        protected CompoundButton(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        protected CompoundButton(Context context, IAttributeSet attrs, int defStyleAttr)
            : base(context, attrs, defStyleAttr)
        {
        }

        protected CompoundButton(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public interface IOnCheckedChangeListener
        {
            void OnCheckedChanged(CompoundButton buttonView, bool isChecked);
        }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        /// <summary>A change notifies the listener and raises CheckedChange.</summary>
        public bool Checked
        {
            get => _checked;
            set
            {
                if (_checked == value)
                {
                    return;
                }

                _checked = value;
                _listener?.OnCheckedChanged(this, value);
                CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
            }
        }

        public void SetOnCheckedChangeListener(IOnCheckedChangeListener listener)
        {
            _listener = listener;
        }

        public virtual void Toggle()
        {
            Checked = !Checked;
        }

        /// <summary>A click toggles, then raises Click.</summary>
        public override bool PerformClick()
        {
            // A disabled button returns false here without toggling, and an enabled one returns
            // true whether or not a Click handler exists. Android's performClick toggles
            // regardless of the enabled state and returns whether a click listener ran.
            if (!Enabled)
            {
                return false;
            }

            Toggle();
            base.PerformClick();
            return true;
        }

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked)
            {
                IsChecked = isChecked;
            }

            public bool IsChecked { get; }
        }
    }

    public class CheckBox : CompoundButton
    {
        public CheckBox(Context context)
            : base(context)
        {
        }

        public CheckBox(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        protected CheckBox(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }
    }

    public class Switch : CompoundButton
    {
        public Switch(Context context)
            : base(context)
        {
        }

        public Switch(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        protected Switch(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public string TextOn { get; set; }

        public string TextOff { get; set; }
    }

    public class ImageView : View
    {
        public ImageView(Context context)
            : base(context)
        {
        }

        public ImageView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        public ImageView(Context context, IAttributeSet attrs, int defStyleAttr)
            : base(context, attrs, defStyleAttr)
        {
        }

        protected ImageView(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public Drawable Drawable { get; private set; }

        /// <summary>Stand-in only: the drawable resource shown (0 when none or when a bitmap is shown).</summary>
        public int ImageResourceId { get; private set; }

        /// <summary>Stand-in only: the bitmap shown, if any.</summary>
        public Bitmap ImageBitmap { get; private set; }

        public ColorFilter ColorFilter { get; private set; }

        public virtual void SetImageBitmap(Bitmap bm)
        {
            ImageBitmap = bm;
            ImageResourceId = 0;
            Drawable = bm == null ? null : new BitmapDrawable(Context?.Resources, bm);
            Invalidate();
        }

        public virtual void SetImageResource(int resId)
        {
            ImageBitmap = null;
            ImageResourceId = resId;
            Drawable = resId == 0 ? null : Context?.Resources.GetDrawable(resId);
            Invalidate();
        }

        public void SetColorFilter(Color color)
        {
            ColorFilter = new PorterDuffColorFilter(color, PorterDuff.Mode.SrcAtop);
        }

        public void SetColorFilter(ColorFilter filter)
        {
            ColorFilter = filter;
        }
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context)
            : base(context)
        {
            Clickable = true;
        }

        public ImageButton(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            Clickable = true;
        }

        protected ImageButton(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }
    }

    public enum Orientation
    {
        Horizontal = 0,
        Vertical = 1
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context)
            : base(context)
        {
        }

        public LinearLayout(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        public LinearLayout(Context context, IAttributeSet attrs, int defStyleAttr)
            : base(context, attrs, defStyleAttr)
        {
        }

        protected LinearLayout(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public Orientation Orientation { get; set; } = Orientation.Horizontal;

        public new class LayoutParams : ViewGroup.MarginLayoutParams
        {
            public LayoutParams(int width, int height)
                : base(width, height)
            {
            }

            public LayoutParams(int width, int height, float weight)
                : base(width, height)
            {
                Weight = weight;
            }

            public float Weight { get; set; }

            public GravityFlags Gravity { get; set; }
        }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context)
            : base(context)
        {
        }

        public FrameLayout(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        public FrameLayout(Context context, IAttributeSet attrs, int defStyleAttr)
            : base(context, attrs, defStyleAttr)
        {
        }

        protected FrameLayout(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public new class LayoutParams : ViewGroup.MarginLayoutParams
        {
            public LayoutParams(int width, int height)
                : base(width, height)
            {
            }

            public GravityFlags Gravity { get; set; }
        }
    }

    public enum LayoutRules
    {
        LeftOf = 0,
        RightOf = 1,
        Above = 2,
        Below = 3,
        AlignBaseline = 4,
        AlignLeft = 5,
        AlignTop = 6,
        AlignRight = 7,
        AlignBottom = 8,
        AlignParentLeft = 9,
        AlignParentTop = 10,
        AlignParentRight = 11,
        AlignParentBottom = 12,
        CenterInParent = 13,
        CenterHorizontal = 14,
        CenterVertical = 15
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context)
            : base(context)
        {
        }

        public RelativeLayout(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        public RelativeLayout(Context context, IAttributeSet attrs, int defStyleAttr)
            : base(context, attrs, defStyleAttr)
        {
        }

        protected RelativeLayout(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public new class LayoutParams : ViewGroup.MarginLayoutParams
        {
            private readonly Dictionary<LayoutRules, int> _rules = new Dictionary<LayoutRules, int>();

            public LayoutParams(int width, int height)
                : base(width, height)
            {
            }

            public void AddRule(LayoutRules verb)
            {
                _rules[verb] = -1;
            }

            public void AddRule(LayoutRules verb, int anchor)
            {
                _rules[verb] = anchor;
            }
        }
    }

    public class ScrollView : FrameLayout
    {
        public ScrollView(Context context)
            : base(context)
        {
        }

        public ScrollView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        protected ScrollView(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }
    }

    public class ProgressBar : View
    {
        public ProgressBar(Context context)
            : base(context)
        {
        }

        public ProgressBar(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        public ProgressBar(Context context, IAttributeSet attrs, int defStyleAttr)
            : base(context, attrs, defStyleAttr)
        {
        }

        protected ProgressBar(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public bool Indeterminate { get; set; } = true;

        public int Progress { get; set; }

        public int Max { get; set; } = 100;

        public Drawable IndeterminateDrawable { get; set; }
    }

    public interface IAdapter : IJavaObject
    {
        int Count { get; }

        Java.Lang.Object GetItem(int position);

        long GetItemId(int position);

        View GetView(int position, View convertView, ViewGroup parent);

        void RegisterDataSetObserver(DataSetObserver observer);

        void UnregisterDataSetObserver(DataSetObserver observer);
    }

    public interface IListAdapter : IAdapter
    {
        bool IsEnabled(int position);
    }

    public abstract class BaseAdapter : Java.Lang.Object, IListAdapter
    {
        private readonly List<DataSetObserver> _observers = new List<DataSetObserver>();

        protected BaseAdapter()
        {
        }

        protected BaseAdapter(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public abstract int Count { get; }

        public abstract Java.Lang.Object GetItem(int position);

        public abstract long GetItemId(int position);

        public abstract View GetView(int position, View convertView, ViewGroup parent);

        public virtual bool IsEnabled(int position)
        {
            return true;
        }

        public virtual int GetItemViewType(int position)
        {
            return 0;
        }

        /// <summary>
        /// Null and already registered observers are ignored here, whereas Android's
        /// registerObserver throws IllegalArgumentException for null and IllegalStateException for
        /// a duplicate.
        /// </summary>
        public void RegisterDataSetObserver(DataSetObserver observer)
        {
            if (observer != null && !_observers.Contains(observer))
            {
                _observers.Add(observer);
            }
        }

        /// <summary>
        /// An observer that was never registered is ignored here, whereas Android throws
        /// IllegalStateException.
        /// </summary>
        public void UnregisterDataSetObserver(DataSetObserver observer)
        {
            _observers.Remove(observer);
        }

        public virtual void NotifyDataSetChanged()
        {
            foreach (var observer in _observers.ToArray())
            {
                observer.OnChanged();
            }
        }
    }

    public abstract class BaseAdapter<T> : BaseAdapter
    {
        public abstract T this[int position] { get; }

        public override Java.Lang.Object GetItem(int position)
        {
            return null;
        }
    }

    /// <summary>A list whose children are its adapter's rows, rebuilt whenever the adapter reports a change.</summary>
    public abstract class AdapterView : ViewGroup
    {
        private readonly Observer _observer;
        private IListAdapter _adapter;

        protected AdapterView(Context context)
            : base(context)
        {
            _observer = new Observer(this);
        }

        protected AdapterView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            _observer = new Observer(this);
        }

        protected AdapterView(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
            _observer = new Observer(this);
        }

        public event EventHandler<ItemClickEventArgs> ItemClick;

        public event EventHandler<ItemLongClickEventArgs> ItemLongClick;

        public IListAdapter Adapter
        {
            get => _adapter;
            set
            {
                _adapter?.UnregisterDataSetObserver(_observer);
                _adapter = value;
                _adapter?.RegisterDataSetObserver(_observer);
                Populate();
            }
        }

        public int Count => _adapter?.Count ?? 0;

        public bool PerformItemClick(View view, int position, long id)
        {
            var handler = ItemClick;
            if (handler == null)
            {
                return false;
            }

            handler(this, new ItemClickEventArgs(this, view, position, id));
            return true;
        }

        /// <summary>Stand-in only: clicks the row at a position as a tap would.</summary>
        public bool PerformItemClick(int position)
        {
            return PerformItemClick(GetChildAt(position), position, _adapter?.GetItemId(position) ?? position);
        }

        public bool PerformItemLongClick(int position)
        {
            var handler = ItemLongClick;
            if (handler == null)
            {
                return false;
            }

            var args = new ItemLongClickEventArgs(true, this, GetChildAt(position), position, _adapter?.GetItemId(position) ?? position);
            handler(this, args);
            return args.Handled;
        }

        /// <summary>Rebuilds the rows from the adapter.</summary>
        public void Populate()
        {
            // Every row is built with a null convertView and kept as a child on each rebuild,
            // unlike Android's ListView, which builds and recycles only the rows on screen and
            // does not let rows be added with AddView.
            RemoveAllViews();
            if (_adapter == null)
            {
                return;
            }

            for (var i = 0; i < _adapter.Count; i++)
            {
                var row = _adapter.GetView(i, null, this);
                if (row != null)
                {
                    if (row.Parent != null)
                    {
                        row.Parent.RemoveView(row);
                    }

                    AddView(row);
                }
            }
        }

        private sealed class Observer : DataSetObserver
        {
            private readonly AdapterView _owner;

            public Observer(AdapterView owner)
            {
                _owner = owner;
            }

            public override void OnChanged()
            {
                _owner.Populate();
            }

            public override void OnInvalidated()
            {
                _owner.Populate();
            }
        }

        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id)
            {
                Parent = parent;
                View = view;
                Position = position;
                Id = id;
            }

            public AdapterView Parent { get; }

            public View View { get; }

            public int Position { get; }

            public long Id { get; }
        }

        public class ItemLongClickEventArgs : ItemClickEventArgs
        {
            public ItemLongClickEventArgs(bool handled, AdapterView parent, View view, int position, long id)
                : base(parent, view, position, id)
            {
                Handled = handled;
            }

            public bool Handled { get; set; }
        }
    }

    public class ListView : AdapterView
    {
        public ListView(Context context)
            : base(context)
        {
        }

        public ListView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        protected ListView(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }
    }

    public enum ToastLength
    {
        Short = 0,
        Long = 1
    }

    public class Toast : Java.Lang.Object
    {
        private Toast(Context context, string text, ToastLength duration)
        {
            Context = context;
            Text = text;
            Duration = duration;
        }

        public Context Context { get; }

        public string Text { get; private set; }

        public ToastLength Duration { get; set; }

        public static Toast MakeText(Context context, string text, ToastLength duration)
        {
            return new Toast(context, text, duration);
        }

        public static Toast MakeText(Context context, int resId, ToastLength duration)
        {
            return new Toast(context, context.GetString(resId), duration);
        }

        public void SetText(string text)
        {
            Text = text;
        }

        /// <summary>Recorded in AndroidHost.Toasts.</summary>
        public void Show()
        {
            // Nothing is displayed and Duration is not used; only the text goes to the host's
            // record.
            AndroidHost.RecordToast(Text);
        }
    }
}
