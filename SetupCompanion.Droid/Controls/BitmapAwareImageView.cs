/*
 * Image view that raises BitmapSet with each bitmap passed to SetImageBitmap, after the base call
 * has displayed it. It sets its own height from its measured width.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;

namespace SetupCompanion.Droid.Controls
{
    using MvvmCross.Binding.Droid.Views;

    public class BitmapAwareImageView : MvxImageView
    {
        public event EventHandler<Bitmap> BitmapSet;
        
        public BitmapAwareImageView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public BitmapAwareImageView(Context context) : base(context)
        {
        }

        protected BitmapAwareImageView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public override void SetImageBitmap(Bitmap bm)
        {
            base.SetImageBitmap(bm);

            BitmapSet?.Invoke(this, bm);
        }

        /// <summary>
        /// Height becomes the measured width minus 50 pixels, whatever the height spec says. A
        /// width of 400 gives 400 by 350.
        /// </summary>
        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
            var size = MeasuredWidth;

            SetMeasuredDimension(size, size - 50);
        }
    }
}
