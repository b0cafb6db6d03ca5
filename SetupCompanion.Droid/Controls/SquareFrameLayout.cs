/*
 * Frame layout whose height follows its own width rather than its content or its parent.
 */
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Widget;

namespace SetupCompanion.Droid.Controls
{
    public class SquareFrameLayout : FrameLayout
    {
        protected SquareFrameLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public SquareFrameLayout(Context context) : base(context)
        {
        }

        public SquareFrameLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        /// <summary>
        /// After the base pass measures the children, the width is kept and the height becomes the
        /// width minus 50 pixels. A 300 pixel width gives 300 by 250. The children keep the sizes
        /// measured in the base pass.
        /// </summary>
        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
            var size = MeasuredWidth;

            SetMeasuredDimension(size, size - 50);
        }
    }
}
