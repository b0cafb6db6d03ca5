/*
 * View that paints a spinning progress indicator through a CircularProgressDrawable created with a
 * fixed colour. The view registers itself as the drawable's callback and sets the drawable's
 * bounds to the view's size. The spinner starts whenever the view becomes visible and stops for
 * any other visibility.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Views;
using PRIROLOR.SSO.Droid;

namespace SetupCompanion.Droid.Controls
{
    [Register("setupcompanion.droid.controls.CircularProgressView")]
    public class CircularProgressView : View
    {
        private CircularProgressDrawable _drawable;

        protected CircularProgressView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference,
            transfer)
        {
        }
        
        public CircularProgressView(Context context) : this(context, null)
        {
        }

        public CircularProgressView(Context context, IAttributeSet attrs) : this(context, attrs, 0)
        {
        }

        /// <summary>
        /// SetCallback lets the drawable ask for redraws and schedule its animation frames on this
        /// view. VerifyDrawable below accepts those requests.
        /// </summary>
        public CircularProgressView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context,
            attrs, defStyleAttr)
        {
            _drawable = new CircularProgressDrawable(Color.Argb(255, 98, 112, 27), 15);
            _drawable.SetCallback(this);
        }

        /// <summary>
        /// The JNI-handle constructor never creates the drawable, so it is built here if it is
        /// missing, over the view's current size; until then sizing and drawing skip it.
        /// </summary>
        protected override void OnVisibilityChanged(View changedView, ViewStates visibility)
        {
            base.OnVisibilityChanged(changedView, visibility);
            if (_drawable == null)
            {
                Log.Debug(nameof(CircularProgressView), "Drawable was null, wtf?");
                _drawable = new CircularProgressDrawable(Color.Argb(255, 98, 112, 27), 15);
                _drawable.SetCallback(this);
                _drawable.SetBounds(0, 0, Width, Height);
            }
            
            if (visibility == ViewStates.Visible)
            {
                _drawable.Start();
                return;
            }

            _drawable.Stop();
        }

        /// <summary>
        /// The bounds track the view's full size, so the drawable paints across the whole view.
        /// </summary>
        protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
            base.OnSizeChanged(w, h, oldw, oldh);
            _drawable?.SetBounds(0, 0, w, h);
        }

        public override void Draw(Canvas canvas)
        {
            base.Draw(canvas);
            _drawable?.Draw(canvas);
        }

        protected override bool VerifyDrawable(Drawable who)
        {
            return who == _drawable || base.VerifyDrawable(who);
        }
    }
}
