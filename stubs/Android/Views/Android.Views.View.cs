/* Stand-in for Mono.Android's Android.Views View and ViewGroup (the host, not rebuilt): a view tree
 * that keeps what callers read back (id, visibility, enabled, clickable, tag,
 * background, layout parameters, children, size) and raises the C# events Xamarin exposes (Click,
 * LongClick, FocusChange). Measuring and layout are kept simple: sizes come from the specs. */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Host;
using Android.Runtime;
using Android.Util;

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8
    }

    public enum MeasureSpecMode
    {
        Unspecified = 0,
        Exactly = 0x40000000,
        AtMost = unchecked((int)0x80000000)
    }

    public class View : Java.Lang.Object, Drawable.ICallback
    {
        public const int NoId = -1;
        private readonly Dictionary<Java.Lang.IRunnable, System.Threading.CancellationTokenSource> _scheduled =
            new Dictionary<Java.Lang.IRunnable, System.Threading.CancellationTokenSource>();
        private ViewStates _visibility = ViewStates.Visible;
        private bool _enabled = true;
        private Drawable _background;
        private int _width;
        private int _height;

        public View(Context context)
        {
            Context = context;
        }

        public View(Context context, IAttributeSet attrs)
            : this(context)
        {
            Attributes = attrs;
        }

        public View(Context context, IAttributeSet attrs, int defStyleAttr)
            : this(context, attrs)
        {
        }

        protected View(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// Adding a handler leaves Clickable unchanged here, whereas on Android setting a click
        /// listener also makes the view clickable.
        /// </summary>
        public event EventHandler Click;

        public event EventHandler<LongClickEventArgs> LongClick;

        public event EventHandler<FocusChangeEventArgs> FocusChange;

        public Context Context { get; protected set; }

        /// <summary>Stand-in only: the XML attributes this view was inflated with (null when built in code).</summary>
        public IAttributeSet Attributes { get; set; }

        public int Id { get; set; } = NoId;

        public Java.Lang.Object Tag { get; set; }

        public ViewStates Visibility
        {
            get => _visibility;
            set
            {
                if (_visibility == value)
                {
                    return;
                }

                _visibility = value;
                DispatchVisibilityChanged(this, value);
            }
        }

        /// <summary>Visible itself and in every ancestor.</summary>
        public bool IsShown => _visibility == ViewStates.Visible && (Parent == null || Parent.IsShown);

        public bool Enabled
        {
            get => _enabled;
            set => _enabled = value;
        }

        public void SetEnabled(bool enabled)
        {
            Enabled = enabled;
        }

        public bool Clickable { get; set; }

        public bool Focusable { get; set; }

        public bool Selected { get; set; }

        public bool NestedScrollingEnabled { get; set; }

        public float Alpha { get; set; } = 1f;

        public bool IsFocused { get; private set; }

        public ViewGroup Parent { get; internal set; }

        public ViewGroup.LayoutParams LayoutParameters { get; set; }

        public bool IsAttachedToWindow { get; private set; }

        public Drawable Background
        {
            get => _background;
            set
            {
                if (_background != null)
                {
                    _background.SetCallback(null);
                }

                _background = value;
                if (_background != null)
                {
                    _background.SetCallback(this);
                    _background.SetBounds(0, 0, _width, _height);
                }

                Invalidate();
            }
        }

        public void SetBackgroundColor(Color color)
        {
            Background = new ColorDrawable(color);
        }

        public int Width => _width;

        public int Height => _height;

        public int MeasuredWidth { get; private set; }

        public int MeasuredHeight { get; private set; }

        /// <summary>Stand-in only: how many times the view was asked to redraw.</summary>
        public int InvalidationCount { get; private set; }

        public View FindViewById(int id)
        {
            return FindViewTraversal(id);
        }

        public T FindViewById<T>(int id)
            where T : View
        {
            return FindViewTraversal(id) as T;
        }

        /// <summary>Stand-in only: this view and all its descendants, depth first.</summary>
        public virtual IEnumerable<View> Traverse()
        {
            yield return this;
        }

        protected internal virtual View FindViewTraversal(int id)
        {
            return id == Id ? this : null;
        }

        /// <summary>Raises Click. False when the view is disabled or has no handler.</summary>
        public virtual bool PerformClick()
        {
            // Android's PerformClick calls the listener even on a disabled view, while this stub
            // returns false instead; PerformLongClick below does the same.
            if (!Enabled)
            {
                return false;
            }

            var click = Click;
            if (click == null)
            {
                return false;
            }

            click(this, EventArgs.Empty);
            return true;
        }

        public virtual bool PerformLongClick()
        {
            if (!Enabled)
            {
                return false;
            }

            var args = new LongClickEventArgs(true);
            var longClick = LongClick;
            if (longClick == null)
            {
                return false;
            }

            longClick(this, args);
            return args.Handled;
        }

        public bool RequestFocus()
        {
            // Always succeeds here, even when Focusable is false, and no other view loses focus.
            // Android returns false for a view that cannot take focus, and it moves focus away
            // from the view that had it.
            if (!IsFocused)
            {
                IsFocused = true;
                FocusChange?.Invoke(this, new FocusChangeEventArgs(true));
            }

            return true;
        }

        public void ClearFocus()
        {
            if (IsFocused)
            {
                IsFocused = false;
                FocusChange?.Invoke(this, new FocusChangeEventArgs(false));
            }
        }

        public void Invalidate()
        {
            InvalidationCount++;
        }

        public bool Post(Action action)
        {
            AndroidHost.RunOnUiThread(action);
            return true;
        }

        public bool PostDelayed(Action action, long delayMillis)
        {
            return new Android.OS.Handler().PostDelayed(action, delayMillis);
        }

        // ---- measuring, layout, drawing ----

        public static class MeasureSpec
        {
            public static int MakeMeasureSpec(int size, MeasureSpecMode mode)
            {
                return (size & 0x3FFFFFFF) | (int)mode;
            }

            public static int GetSize(int measureSpec)
            {
                return measureSpec & 0x3FFFFFFF;
            }

            public static MeasureSpecMode GetMode(int measureSpec)
            {
                return (MeasureSpecMode)(measureSpec & unchecked((int)0xC0000000));
            }
        }

        public void Measure(int widthMeasureSpec, int heightMeasureSpec)
        {
            OnMeasure(widthMeasureSpec, heightMeasureSpec);
        }

        protected virtual void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            // Under an Unspecified spec the size is 0 here. Android uses the suggested minimum
            // instead, which is the larger of the minimum size and the background's intrinsic
            // size.
            SetMeasuredDimension(GetDefaultSize(0, widthMeasureSpec), GetDefaultSize(0, heightMeasureSpec));
        }

        public static int GetDefaultSize(int size, int measureSpec)
        {
            return MeasureSpec.GetMode(measureSpec) == MeasureSpecMode.Unspecified ? size : MeasureSpec.GetSize(measureSpec);
        }

        protected void SetMeasuredDimension(int measuredWidth, int measuredHeight)
        {
            MeasuredWidth = measuredWidth;
            MeasuredHeight = measuredHeight;
        }

        public void Layout(int left, int top, int right, int bottom)
        {
            var oldWidth = _width;
            var oldHeight = _height;
            _width = right - left;
            _height = bottom - top;
            var changed = oldWidth != _width || oldHeight != _height;
            if (changed)
            {
                _background?.SetBounds(0, 0, _width, _height);
                OnSizeChanged(_width, _height, oldWidth, oldHeight);
            }

            OnLayout(changed, left, top, right, bottom);
        }

        protected virtual void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
        }

        protected virtual void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
        }

        public virtual void Draw(Canvas canvas)
        {
            _background?.Draw(canvas);
            OnDraw(canvas);
            DispatchDraw(canvas);
        }

        protected virtual void OnDraw(Canvas canvas)
        {
        }

        protected virtual void DispatchDraw(Canvas canvas)
        {
        }

        // ---- visibility and attachment ----

        protected virtual void OnVisibilityChanged(View changedView, ViewStates visibility)
        {
        }

        internal virtual void DispatchVisibilityChanged(View changedView, ViewStates visibility)
        {
            OnVisibilityChanged(changedView, visibility);
        }

        protected virtual void OnAttachedToWindow()
        {
        }

        protected virtual void OnDetachedFromWindow()
        {
        }

        /// <summary>Called when the view joins a window (an activity's content or a dialog); reports its visibility too.</summary>
        internal virtual void DispatchAttachedToWindow()
        {
            if (IsAttachedToWindow)
            {
                return;
            }

            IsAttachedToWindow = true;
            OnAttachedToWindow();
            OnVisibilityChanged(this, _visibility);
        }

        internal virtual void DispatchDetachedFromWindow()
        {
            if (!IsAttachedToWindow)
            {
                return;
            }

            IsAttachedToWindow = false;
            OnDetachedFromWindow();
        }

        // ---- drawable host ----

        protected virtual bool VerifyDrawable(Drawable who)
        {
            return who != null && who == _background;
        }

        public virtual void InvalidateDrawable(Drawable who)
        {
            if (VerifyDrawable(who))
            {
                Invalidate();
            }
        }

        public virtual void ScheduleDrawable(Drawable who, Java.Lang.IRunnable what, long when)
        {
            if (!VerifyDrawable(who) || what == null)
            {
                return;
            }

            UnscheduleDrawable(who, what);
            var delay = Math.Max(0, when - Android.OS.SystemClock.UptimeMillis());
            var cancel = new System.Threading.CancellationTokenSource();
            lock (_scheduled)
            {
                _scheduled[what] = cancel;
            }

            System.Threading.Tasks.Task.Delay(TimeSpan.FromMilliseconds(delay), cancel.Token).ContinueWith(t =>
            {
                if (t.IsCanceled)
                {
                    return;
                }

                lock (_scheduled)
                {
                    _scheduled.Remove(what);
                }

                AndroidHost.RunOnUiThread(what.Run);
            });
        }

        public virtual void UnscheduleDrawable(Drawable who, Java.Lang.IRunnable what)
        {
            lock (_scheduled)
            {
                if (what != null && _scheduled.TryGetValue(what, out var cancel))
                {
                    cancel.Cancel();
                    _scheduled.Remove(what);
                }
            }
        }

        public class LongClickEventArgs : EventArgs
        {
            public LongClickEventArgs(bool handled)
            {
                Handled = handled;
            }

            public bool Handled { get; set; }
        }

        public class FocusChangeEventArgs : EventArgs
        {
            public FocusChangeEventArgs(bool hasFocus)
            {
                HasFocus = hasFocus;
            }

            public bool HasFocus { get; }
        }
    }

    public class ViewGroup : View
    {
        private readonly List<View> _children = new List<View>();

        public ViewGroup(Context context)
            : base(context)
        {
        }

        public ViewGroup(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        public ViewGroup(Context context, IAttributeSet attrs, int defStyleAttr)
            : base(context, attrs, defStyleAttr)
        {
        }

        protected ViewGroup(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public event EventHandler<ChildViewAddedEventArgs> ChildViewAdded;

        public event EventHandler<ChildViewRemovedEventArgs> ChildViewRemoved;

        public int ChildCount => _children.Count;

        public View GetChildAt(int index)
        {
            return index >= 0 && index < _children.Count ? _children[index] : null;
        }

        public void AddView(View child)
        {
            AddView(child, -1, child?.LayoutParameters);
        }

        public void AddView(View child, int index)
        {
            AddView(child, index, child?.LayoutParameters);
        }

        public void AddView(View child, LayoutParams layoutParams)
        {
            AddView(child, -1, layoutParams);
        }

        public void AddView(View child, int width, int height)
        {
            AddView(child, -1, new LayoutParams(width, height));
        }

        public virtual void AddView(View child, int index, LayoutParams layoutParams)
        {
            if (child == null)
            {
                throw new ArgumentNullException(nameof(child));
            }

            if (child.Parent != null)
            {
                // Android throws IllegalStateException in this case, while this stub throws
                // InvalidOperationException.
                throw new InvalidOperationException("The specified child already has a parent. Call RemoveView on the child's parent first.");
            }

            // When no parameters are given and the child has none, the child keeps null here.
            // Android asks the group for default layout parameters instead.
            if (layoutParams != null)
            {
                child.LayoutParameters = layoutParams;
            }

            // An index past the end appends here. Android appends only for -1 or an index equal to
            // ChildCount, and throws for larger ones. For example, with three children, index 7
            // lands at position 3 here.
            if (index < 0 || index > _children.Count)
            {
                _children.Add(child);
            }
            else
            {
                _children.Insert(index, child);
            }

            child.Parent = this;
            if (IsAttachedToWindow)
            {
                child.DispatchAttachedToWindow();
            }

            ChildViewAdded?.Invoke(this, new ChildViewAddedEventArgs(this, child));
        }

        public virtual void RemoveView(View child)
        {
            if (child == null || !_children.Remove(child))
            {
                return;
            }

            Detach(child);
        }

        public virtual void RemoveAllViews()
        {
            var children = _children.ToList();
            _children.Clear();
            foreach (var child in children)
            {
                Detach(child);
            }
        }

        private void Detach(View child)
        {
            child.Parent = null;
            child.DispatchDetachedFromWindow();
            ChildViewRemoved?.Invoke(this, new ChildViewRemovedEventArgs(this, child));
        }

        public override IEnumerable<View> Traverse()
        {
            yield return this;
            foreach (var child in _children.ToList())
            {
                foreach (var view in child.Traverse())
                {
                    yield return view;
                }
            }
        }

        protected internal override View FindViewTraversal(int id)
        {
            if (id == Id)
            {
                return this;
            }

            foreach (var child in _children.ToList())
            {
                var found = child.FindViewTraversal(id);
                if (found != null)
                {
                    return found;
                }
            }

            return null;
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            // Android's ViewGroup leaves measuring the children to its subclasses. Here each child
            // that is not Gone gets AtMost specs of the group's measured size, so a group measured
            // 300 by 200 lets a child be at most 300 by 200.
            base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
            foreach (var child in _children.ToList())
            {
                if (child.Visibility != ViewStates.Gone)
                {
                    child.Measure(
                        MeasureSpec.MakeMeasureSpec(MeasuredWidth, MeasureSpecMode.AtMost),
                        MeasureSpec.MakeMeasureSpec(MeasuredHeight, MeasureSpecMode.AtMost));
                }
            }
        }

        /// <summary>Every child gets the group's full area (a simple stand-in layout).</summary>
        protected override void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
            foreach (var child in _children.ToList())
            {
                if (child.Visibility != ViewStates.Gone)
                {
                    child.Layout(0, 0, right - left, bottom - top);
                }
            }
        }

        protected override void DispatchDraw(Canvas canvas)
        {
            foreach (var child in _children.ToList())
            {
                if (child.Visibility == ViewStates.Visible)
                {
                    child.Draw(canvas);
                }
            }
        }

        internal override void DispatchVisibilityChanged(View changedView, ViewStates visibility)
        {
            base.DispatchVisibilityChanged(changedView, visibility);
            foreach (var child in _children.ToList())
            {
                child.DispatchVisibilityChanged(changedView, visibility);
            }
        }

        internal override void DispatchAttachedToWindow()
        {
            base.DispatchAttachedToWindow();
            foreach (var child in _children.ToList())
            {
                child.DispatchAttachedToWindow();
            }
        }

        internal override void DispatchDetachedFromWindow()
        {
            foreach (var child in _children.ToList())
            {
                child.DispatchDetachedFromWindow();
            }

            base.DispatchDetachedFromWindow();
        }

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int FillParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public LayoutParams(LayoutParams source)
                : this(source.Width, source.Height)
            {
            }

            public int Width { get; set; }

            public int Height { get; set; }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height)
                : base(width, height)
            {
            }

            public MarginLayoutParams(LayoutParams source)
                : base(source)
            {
            }
        }

        public class ChildViewAddedEventArgs : EventArgs
        {
            public ChildViewAddedEventArgs(View parent, View child)
            {
                Parent = parent;
                Child = child;
            }

            public View Parent { get; }

            public View Child { get; }
        }

        public class ChildViewRemovedEventArgs : EventArgs
        {
            public ChildViewRemovedEventArgs(View parent, View child)
            {
                Parent = parent;
                Child = child;
            }

            public View Parent { get; }

            public View Child { get; }
        }
    }
}

namespace Android.OS
{
    public static class SystemClock
    {
        private static readonly System.Diagnostics.Stopwatch Clock = System.Diagnostics.Stopwatch.StartNew();

        public static long UptimeMillis()
        {
            // Counts from the first use of this class, not from boot as on Android, so only the
            // differences between readings match the platform.
            return Clock.ElapsedMilliseconds;
        }
    }
}
