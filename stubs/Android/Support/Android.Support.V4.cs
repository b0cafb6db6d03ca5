/* Stand-in for the support library's Android.Support.V4.Content, .V4.Content.Res and .V4.Widget
 * (not rebuilt): ContextCompat and ResourcesCompat (colours and drawables through Resources),
 * SwipeRefreshLayout (keeps Refreshing and its colours, raises Refresh) and NestedScrollView. */
using System;
using Android.Content;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Android.Support.V4.Content
{
    public static class ContextCompat
    {
        /// <summary>The colour resource as an ARGB int.</summary>
        public static int GetColor(Context context, int id)
        {
            return context.Resources.GetColorArgb(id);
        }

        public static Drawable GetDrawable(Context context, int id)
        {
            return context.Resources.GetDrawable(id, context.Theme);
        }
    }
}

namespace Android.Support.V4.Content.Res
{
    public static class ResourcesCompat
    {
        public static Drawable GetDrawable(Resources res, int id, Resources.Theme theme)
        {
            return res.GetDrawable(id, theme);
        }

        public static int GetColor(Resources res, int id, Resources.Theme theme)
        {
            return res.GetColorArgb(id);
        }
    }
}

namespace Android.Support.V4.Widget
{
    public class SwipeRefreshLayout : ViewGroup
    {
        private bool _refreshing;

        public SwipeRefreshLayout(Context context)
            : base(context)
        {
        }

        public SwipeRefreshLayout(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        protected SwipeRefreshLayout(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        /// <summary>Raised when the user pulls to refresh (see PerformRefresh).</summary>
        public event EventHandler Refresh;

        public bool Refreshing
        {
            get => _refreshing;
            set => _refreshing = value;
        }

        public int[] ColorSchemeResources { get; private set; }

        public void SetColorSchemeResources(params int[] colorResIds)
        {
            ColorSchemeResources = colorResIds;
        }

        /// <summary>Stand-in only: the pull gesture: shows the spinner and raises Refresh.</summary>
        public void PerformRefresh()
        {
            if (!Enabled)
            {
                return;
            }

            _refreshing = true;
            Refresh?.Invoke(this, EventArgs.Empty);
        }
    }

    public class NestedScrollView : FrameLayout
    {
        public NestedScrollView(Context context)
            : base(context)
        {
        }

        public NestedScrollView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        protected NestedScrollView(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }
    }
}
