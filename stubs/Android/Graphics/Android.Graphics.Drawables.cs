/* Stand-in for Mono.Android's Android.Graphics.Drawables (the host, not rebuilt): Drawable with
 * the overridables the project's drawables implement (Draw, SetAlpha, SetColorFilter, Opacity),
 * bounds, the host callback (InvalidateSelf, scheduling), IAnimatable, ColorDrawable and
 * BitmapDrawable. */
using System;
using Android.Graphics;
using Android.Host;

namespace Android.Graphics.Drawables
{
    public interface IAnimatable
    {
        bool IsRunning { get; }

        void Start();

        void Stop();
    }

    public abstract class Drawable : Java.Lang.Object
    {
        private readonly Rect _bounds = new Rect();
        private WeakReference<ICallback> _callback;

        protected Drawable()
        {
        }

        protected Drawable(IntPtr handle, Android.Runtime.JniHandleOwnership transfer)
            : base(handle, transfer)
        {
        }

        /// <summary>The host of a drawable (a view): asked to redraw and to run frames later.</summary>
        public interface ICallback
        {
            void InvalidateDrawable(Drawable who);

            void ScheduleDrawable(Drawable who, Java.Lang.IRunnable what, long when);

            void UnscheduleDrawable(Drawable who, Java.Lang.IRunnable what);
        }

        public Rect Bounds
        {
            get => _bounds;
            set => SetBounds(value.Left, value.Top, value.Right, value.Bottom);
        }

        public ICallback Callback => _callback != null && _callback.TryGetTarget(out var cb) ? cb : null;

        /// <summary>Stand-in only: how many times the drawable asked to be redrawn.</summary>
        public int InvalidationCount { get; private set; }

        public virtual int IntrinsicWidth => -1;

        public virtual int IntrinsicHeight => -1;

        public abstract int Opacity { get; }

        public abstract void Draw(Canvas canvas);

        public abstract void SetAlpha(int alpha);

        public abstract void SetColorFilter(ColorFilter colorFilter);

        public void SetColorFilter(Color color, PorterDuff.Mode mode)
        {
            SetColorFilter(new PorterDuffColorFilter(color, mode));
        }

        public void ClearColorFilter()
        {
            SetColorFilter(null);
        }

        public void SetBounds(int left, int top, int right, int bottom)
        {
            var changed = _bounds.Left != left || _bounds.Top != top || _bounds.Right != right || _bounds.Bottom != bottom;
            _bounds.Set(left, top, right, bottom);
            if (changed)
            {
                OnBoundsChange(_bounds);
            }
        }

        protected virtual void OnBoundsChange(Rect bounds)
        {
        }

        public void SetCallback(ICallback callback)
        {
            _callback = callback == null ? null : new WeakReference<ICallback>(callback);
        }

        public void InvalidateSelf()
        {
            InvalidationCount++;
            Callback?.InvalidateDrawable(this);
        }

        public void ScheduleSelf(Java.Lang.IRunnable what, long when)
        {
            Callback?.ScheduleDrawable(this, what, when);
        }

        public void UnscheduleSelf(Java.Lang.IRunnable what)
        {
            Callback?.UnscheduleDrawable(this, what);
        }

        public virtual Drawable Mutate()
        {
            return this;
        }
    }

    public class ColorDrawable : Drawable
    {
        private ColorFilter _colorFilter;

        public ColorDrawable()
        {
        }

        public ColorDrawable(Color color)
        {
            Color = color;
        }

        public Color Color { get; set; }

        public override int Opacity => Color.A == 255 ? (int)Format.Opaque : Color.A == 0 ? (int)Format.Transparent : (int)Format.Translucent;

        public override void Draw(Canvas canvas)
        {
            canvas.DrawRect(Bounds, new Paint { Color = Color });
        }

        /// <summary>
        /// The alpha replaces the colour's own alpha byte, so setting 128 and then 255 makes a
        /// half-transparent colour fully opaque. The real class scales the base colour's alpha
        /// instead, so the base alpha is kept.
        /// </summary>
        public override void SetAlpha(int alpha)
        {
            var c = Color;
            c.A = (byte)alpha;
            Color = c;
            InvalidateSelf();
        }

        public override void SetColorFilter(ColorFilter colorFilter)
        {
            _colorFilter = colorFilter;
            InvalidateSelf();
        }
    }

    public class BitmapDrawable : Drawable
    {
        private int _alpha = 255;

        public BitmapDrawable(Android.Content.Res.Resources resources, Bitmap bitmap)
        {
            Bitmap = bitmap;
        }

        public Bitmap Bitmap { get; }

        /// <summary>Stand-in only: the drawable resource this stands for (0 when made from a bitmap).</summary>
        public int ResourceId { get; set; }

        public override int IntrinsicWidth => Bitmap?.Width ?? -1;

        public override int IntrinsicHeight => Bitmap?.Height ?? -1;

        public override int Opacity => (int)Format.Translucent;

        public override void Draw(Canvas canvas)
        {
            if (Bitmap != null)
            {
                canvas.DrawBitmap(Bitmap, Bounds.Left, Bounds.Top, null);
            }
            else
            {
                canvas.Operations.Add($"drawable #{ResourceId} {Bounds}");
            }
        }

        /// <summary>
        /// The alpha is only stored: Draw never uses it and no redraw is requested. The real
        /// BitmapDrawable applies the alpha to its paint and invalidates itself.
        /// </summary>
        public override void SetAlpha(int alpha)
        {
            _alpha = alpha;
        }

        /// <summary>
        /// The filter is dropped, whereas the real BitmapDrawable applies it to its paint when
        /// drawing.
        /// </summary>
        public override void SetColorFilter(ColorFilter colorFilter)
        {
        }
    }
}
