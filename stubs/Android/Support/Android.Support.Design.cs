/* Stand-in for the support library's Android.Support.Design.Widget (not rebuilt):
 * CoordinatorLayout, AppBarLayout, CollapsingToolbarLayout (keeps its title and title colours),
 * Snackbar (shown texts recorded with the host), TextInputLayout (keeps its error and hint),
 * TextInputEditText and FloatingActionButton. */
using System;
using Android.Content;
using Android.Host;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Android.Support.Design.Widget
{
    using View = Android.Views.View;

    /// <summary>
    /// Unlike the support library's CoordinatorLayout, this is a plain view group: no Behavior is
    /// attached to its children, so nothing scrolls, hides or moves in answer to a sibling.
    /// </summary>
    public class CoordinatorLayout : ViewGroup
    {
        public CoordinatorLayout(Context context)
            : base(context)
        {
        }

        public CoordinatorLayout(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        protected CoordinatorLayout(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }
    }

    public class AppBarLayout : LinearLayout
    {
        public AppBarLayout(Context context)
            : base(context)
        {
        }

        public AppBarLayout(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        protected AppBarLayout(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }
    }

    public class CollapsingToolbarLayout : FrameLayout
    {
        public CollapsingToolbarLayout(Context context)
            : base(context)
        {
        }

        public CollapsingToolbarLayout(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        protected CollapsingToolbarLayout(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public string Title { get; private set; }

        public int ExpandedTitleColor { get; private set; }

        public int ExpandedTitleTextAppearance { get; private set; }

        public void SetTitle(string title)
        {
            Title = title;
        }

        public void SetExpandedTitleColor(int color)
        {
            ExpandedTitleColor = color;
        }

        public void SetExpandedTitleTextAppearance(int resId)
        {
            ExpandedTitleTextAppearance = resId;
        }
    }

    public class Snackbar : Java.Lang.Object
    {
        public const int LengthIndefinite = -2;
        public const int LengthShort = -1;
        public const int LengthLong = 0;

        private Snackbar(View view, string text, int duration)
        {
            View = view;
            Text = text;
            Duration = duration;
        }

        /// <summary>
        /// This is the view passed to Make; in the support library View returns the snackbar's own
        /// layout, not the view it was made from.
        /// </summary>
        public View View { get; }

        public string Text { get; private set; }

        public int Duration { get; set; }

        public bool IsShown { get; private set; }

        public string ActionText { get; private set; }

        private Action<View> _action;

        public static Snackbar Make(View view, string text, int duration)
        {
            return new Snackbar(view, text, duration);
        }

        public static Snackbar Make(View view, int resId, int duration)
        {
            return new Snackbar(view, view.Context.GetString(resId), duration);
        }

        public Snackbar SetText(string text)
        {
            if (IsShown)
            {
                AndroidHost.RecordSnackbar(Text, false);
                AndroidHost.RecordSnackbar(text, true);
            }

            Text = text;
            return this;
        }

        public Snackbar SetAction(string text, Action<View> clickHandler)
        {
            ActionText = text;
            _action = clickHandler;
            return this;
        }

        public void Show()
        {
            // Shows at once and stays shown until Dismiss. The support library queues snackbars so
            // that one is shown at a time, and it hides this one after its duration unless it is
            // indefinite.
            IsShown = true;
            AndroidHost.RecordSnackbar(Text, true);
        }

        public void Dismiss()
        {
            if (!IsShown)
            {
                return;
            }

            IsShown = false;
            AndroidHost.RecordSnackbar(Text, false);
        }
    }

    public class TextInputLayout : LinearLayout
    {
        public TextInputLayout(Context context)
            : base(context)
        {
        }

        public TextInputLayout(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        protected TextInputLayout(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public string Error { get; set; }

        public string Hint { get; set; }

        public EditText EditText
        {
            get
            {
                for (var i = 0; i < ChildCount; i++)
                {
                    if (GetChildAt(i) is EditText editText)
                    {
                        return editText;
                    }
                }

                return null;
            }
        }
    }

    public class TextInputEditText : EditText
    {
        public TextInputEditText(Context context)
            : base(context)
        {
        }

        public TextInputEditText(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        protected TextInputEditText(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }
    }

    public class FloatingActionButton : ImageButton
    {
        public FloatingActionButton(Context context)
            : base(context)
        {
        }

        public FloatingActionButton(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        protected FloatingActionButton(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }
    }
}
