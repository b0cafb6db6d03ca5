/* Stand-in for the support library's Android.Support.V7.Widget, .V7.Graphics and
 * Android.Support.Graphics.Drawable (not rebuilt): Toolbar (title, subtitle), RecyclerView whose
 * children are its adapter's rows (rebuilt on every change notice), LinearLayoutManager,
 * SwitchCompat, CardView; Palette (swatches from a bitmap's pixels); VectorDrawableCompat. */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Android.Support.V7.Widget
{
    using View = Android.Views.View;

    public class Toolbar : ViewGroup
    {
        public Toolbar(Context context)
            : base(context)
        {
        }

        public Toolbar(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        public Toolbar(Context context, IAttributeSet attrs, int defStyleAttr)
            : base(context, attrs, defStyleAttr)
        {
        }

        protected Toolbar(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public event EventHandler<NavigationClickEventArgs> NavigationClick;

        public string Title { get; set; }

        public string Subtitle { get; set; }

        /// <summary>Stand-in only: a tap on the navigation (up) button.</summary>
        public void PerformNavigationClick()
        {
            NavigationClick?.Invoke(this, new NavigationClickEventArgs(this));
        }

        public class NavigationClickEventArgs : EventArgs
        {
            public NavigationClickEventArgs(View view)
            {
                View = view;
            }

            public View View { get; }
        }
    }

    public class SwitchCompat : CompoundButton
    {
        public SwitchCompat(Context context)
            : base(context)
        {
        }

        public SwitchCompat(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        public SwitchCompat(Context context, IAttributeSet attrs, int defStyleAttr)
            : base(context, attrs, defStyleAttr)
        {
        }

        protected SwitchCompat(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public string TextOn { get; set; }

        public string TextOff { get; set; }
    }

    public class CardView : FrameLayout
    {
        public CardView(Context context)
            : base(context)
        {
        }

        public CardView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        protected CardView(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }
    }

    public class LinearLayoutManager : RecyclerView.LayoutManager
    {
        public const int Horizontal = 0;
        public const int Vertical = 1;

        public LinearLayoutManager(Context context)
            : this(context, Vertical, false)
        {
        }

        public LinearLayoutManager(Context context, int orientation, bool reverseLayout)
        {
            Orientation = orientation;
            ReverseLayout = reverseLayout;
        }

        public int Orientation { get; set; }

        public bool ReverseLayout { get; set; }
    }

    public class RecyclerView : ViewGroup
    {
        private Adapter _adapter;

        public RecyclerView(Context context)
            : base(context)
        {
        }

        public RecyclerView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        public RecyclerView(Context context, IAttributeSet attrs, int defStyle)
            : base(context, attrs, defStyle)
        {
        }

        protected RecyclerView(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        private readonly List<ViewHolder> _holders = new List<ViewHolder>();

        public Adapter GetAdapter() => _adapter;

        public virtual void SetAdapter(Adapter adapter)
        {
            if (_adapter != null)
            {
                _adapter.Changed -= OnAdapterChanged;
            }

            _adapter = adapter;
            if (_adapter != null)
            {
                _adapter.Changed += OnAdapterChanged;
            }

            Populate();
        }

        private void OnAdapterChanged(object sender, EventArgs e)
        {
            Populate();
        }

        /// <summary>Rebuilds every row from the adapter.</summary>
        public void Populate()
        {
            RemoveAllViews();
            _holders.Clear();
            if (_adapter == null)
            {
                return;
            }

            // Every change notice creates and binds a holder for each item and keeps them all as
            // children. The support library binds only the rows its layout manager lays out and
            // recycles their holders.
            for (var position = 0; position < _adapter.ItemCount; position++)
            {
                var holder = _adapter.OnCreateViewHolder(this, _adapter.GetItemViewType(position));
                holder.AdapterPosition = position;
                _adapter.OnBindViewHolder(holder, position);
                _holders.Add(holder);
                if (holder.ItemView.Parent != null)
                {
                    holder.ItemView.Parent.RemoveView(holder.ItemView);
                }

                AddView(holder.ItemView);
            }
        }

        public abstract class LayoutManager : Java.Lang.Object
        {
        }

        public abstract class ViewHolder : Java.Lang.Object
        {
            protected ViewHolder(View itemView)
            {
                ItemView = itemView ?? throw new ArgumentNullException(nameof(itemView));
            }

            protected ViewHolder(IntPtr javaReference, JniHandleOwnership transfer)
                : base(javaReference, transfer)
            {
            }

            public View ItemView { get; }

            public int AdapterPosition { get; internal set; } = -1;
        }

        public abstract class Adapter : Java.Lang.Object
        {
            protected Adapter()
            {
            }

            protected Adapter(IntPtr javaReference, JniHandleOwnership transfer)
                : base(javaReference, transfer)
            {
            }

            internal event EventHandler Changed;

            public abstract int ItemCount { get; }

            public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);

            public abstract void OnBindViewHolder(ViewHolder holder, int position);

            public virtual int GetItemViewType(int position)
            {
                return 0;
            }

            public virtual long GetItemId(int position)
            {
                return -1;
            }

            public void NotifyDataSetChanged() => Changed?.Invoke(this, EventArgs.Empty);
        }
    }
}

namespace Android.Support.V7.Graphics
{
    /// <summary>
    /// Swatches from the pixels of a bitmap made here (a decoded bitmap has no pixels, so none of
    /// its swatches is found). Pixels are sorted by saturation and lightness into the six kinds.
    /// </summary>
    public class Palette : Java.Lang.Object
    {
        private Palette()
        {
        }

        public interface IPaletteAsyncListener
        {
            void OnGenerated(Palette palette);
        }

        public Swatch VibrantSwatch { get; private set; }

        public Swatch DarkVibrantSwatch { get; private set; }

        public Swatch LightVibrantSwatch { get; private set; }

        public Swatch MutedSwatch { get; private set; }

        public Swatch DarkMutedSwatch { get; private set; }

        public Swatch LightMutedSwatch { get; private set; }

        public static Builder From(Bitmap bitmap)
        {
            return new Builder(bitmap);
        }

        public class Builder : Java.Lang.Object
        {
            private readonly Bitmap _bitmap;

            internal Builder(Bitmap bitmap)
            {
                _bitmap = bitmap;
            }

            public Palette Generate()
            {
                var palette = new Palette();
                var pixels = _bitmap?.Pixels;
                if (pixels == null || pixels.Length == 0)
                {
                    return palette;
                }

                // This stub sorts pixels that are at least half opaque into six fixed buckets and
                // averages each bucket. The support library quantizes the colours and scores them
                // against target ranges. For example, a pixel with saturation 0.5 and lightness
                // 0.2 lands in vibrant-dark.
                var groups = new Dictionary<string, List<int>>();
                foreach (var argb in pixels)
                {
                    if (((argb >> 24) & 0xFF) < 128)
                    {
                        continue;
                    }

                    ToHsl(argb, out var saturation, out var lightness);
                    var vibrant = saturation >= 0.35f;
                    var kind = lightness < 0.3f ? "dark" : lightness > 0.7f ? "light" : "normal";
                    var key = (vibrant ? "vibrant-" : "muted-") + kind;
                    if (!groups.TryGetValue(key, out var list))
                    {
                        groups[key] = list = new List<int>();
                    }

                    list.Add(argb);
                }

                palette.VibrantSwatch = Make(groups, "vibrant-normal");
                palette.DarkVibrantSwatch = Make(groups, "vibrant-dark");
                palette.LightVibrantSwatch = Make(groups, "vibrant-light");
                palette.MutedSwatch = Make(groups, "muted-normal");
                palette.DarkMutedSwatch = Make(groups, "muted-dark");
                palette.LightMutedSwatch = Make(groups, "muted-light");
                return palette;
            }

            /// <summary>Generates on a worker thread and reports on the host's UI thread.</summary>
            public void Generate(IPaletteAsyncListener listener)
            {
                System.Threading.Tasks.Task.Run(() =>
                {
                    var palette = Generate();
                    Android.Host.AndroidHost.RunOnUiThread(() => listener.OnGenerated(palette));
                });
            }

            private static Swatch Make(Dictionary<string, List<int>> groups, string key)
            {
                if (!groups.TryGetValue(key, out var list) || list.Count == 0)
                {
                    return null;
                }

                var r = (int)list.Average(c => (c >> 16) & 0xFF);
                var g = (int)list.Average(c => (c >> 8) & 0xFF);
                var b = (int)list.Average(c => c & 0xFF);
                return new Swatch(Color.Rgb(r, g, b), list.Count);
            }

            private static void ToHsl(int argb, out float saturation, out float lightness)
            {
                var r = ((argb >> 16) & 0xFF) / 255f;
                var g = ((argb >> 8) & 0xFF) / 255f;
                var b = (argb & 0xFF) / 255f;
                var max = Math.Max(r, Math.Max(g, b));
                var min = Math.Min(r, Math.Min(g, b));
                lightness = (max + min) / 2f;
                var delta = max - min;
                saturation = delta == 0 ? 0 : delta / (1 - Math.Abs(2 * lightness - 1));
            }
        }

        public class Swatch : Java.Lang.Object
        {
            public Swatch(int rgb, int population)
            {
                Rgb = rgb;
                Population = population;
                // This stub picks black or white text by luminance above 0.5 and gives it fixed
                // alphas. The support library computes the lowest alpha that meets a contrast
                // ratio.
                var luminance = (0.299 * ((rgb >> 16) & 0xFF) + 0.587 * ((rgb >> 8) & 0xFF) + 0.114 * (rgb & 0xFF)) / 255;
                var text = luminance > 0.5 ? unchecked((int)0xFF000000) : unchecked((int)0xFFFFFFFF);
                TitleTextColor = (text & 0x00FFFFFF) | (0xB3 << 24);
                BodyTextColor = (text & 0x00FFFFFF) | (0x8A << 24);
            }

            public int Rgb { get; }

            public int Population { get; }

            public int TitleTextColor { get; }

            public int BodyTextColor { get; }
        }
    }
}

namespace Android.Support.Graphics.Drawable
{
    using Drawable = Android.Graphics.Drawables.Drawable;

    /// <summary>A vector drawable resource: keeps its resource id and tint; draws nothing but its bounds.</summary>
    public class VectorDrawableCompat : Drawable
    {
        private VectorDrawableCompat(int resId)
        {
            ResourceId = resId;
        }

        public int ResourceId { get; }

        public ColorFilter ColorFilter { get; private set; }

        public int Alpha { get; private set; } = 255;

        public static VectorDrawableCompat Create(Resources res, int resId, Resources.Theme theme)
        {
            // This stub ignores res and theme and parses nothing, so any id gives a drawable. The
            // support library inflates the vector XML and gives null when that fails.
            return new VectorDrawableCompat(resId);
        }

        public override int Opacity => (int)Format.Translucent;

        public override void Draw(Canvas canvas)
        {
            // This stub only records the resource id and bounds on the canvas. Unlike the support
            // library, it draws no path and applies neither alpha nor tint.
            canvas.Operations.Add($"vector #{ResourceId} {Bounds}");
        }

        public override void SetAlpha(int alpha)
        {
            Alpha = alpha;
        }

        public override void SetColorFilter(ColorFilter colorFilter)
        {
            ColorFilter = colorFilter;
        }
    }
}
