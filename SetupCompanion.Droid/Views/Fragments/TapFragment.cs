/*
 * Fills the screen with one centred line of text and runs a supplied callback when the user taps
 * anywhere on it. The text and the callback arrive only through the two-argument constructor.
 * OnCreateView builds the layout in code and attaches the click to the root, and OnDestroyView
 * detaches it.
 */
using System;
using Android.OS;
using Android.Views;
using MvvmCross.Droid.Support.V7.Fragging.Fragments;

namespace SetupCompanion.Droid.Views.Fragments
{
    using Android.Runtime;
    using Android.Widget;

    [Register("setupcompanion.droid.views.fragments.TapFragment")]
    public class TapFragment : MvxFragment
    {
        readonly Action _tappedAction;
        readonly string _text;
        RelativeLayout _root;

        /// <summary>
        /// Leaves the text and the callback null, so the view shows no text and taps do nothing.
        /// </summary>
        public TapFragment()
        {
            
        }

        public TapFragment(IntPtr native, JniHandleOwnership ownership) : base(native, ownership)
        {
        }

        public TapFragment(Action onTappedAction, string text)
        {
            _tappedAction = onTappedAction;
            _text = text;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            _root = new RelativeLayout(Activity)
            {
                LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent)
            };

            // Full width, wrap-content height and CenterInParent centre the text vertically.
            // Gravity.Center then centres it horizontally within that width.
            var layoutParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);

            layoutParams.AddRule(LayoutRules.CenterInParent);
            var textView = new TextView(Activity)
            {
                Text = _text,
                LayoutParameters = layoutParams,
                Gravity = GravityFlags.Center,
            };

            _root.AddView(textView);
            // The click is attached to the full-screen root, so a tap anywhere counts, not only a
            // tap on the text.
            _root.Click += OnTapped;
            return _root;
        }

        void OnTapped(object sender, EventArgs args)
        {
            _tappedAction?.Invoke();
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();

            _root.Click -= OnTapped;
        }
    }
}
