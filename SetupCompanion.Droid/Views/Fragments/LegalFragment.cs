/*
 * Shows the bound legal layout as a fragment and makes links tappable in each TextView that sits
 * directly inside the "vertical" layout.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Text;
using Android.Text.Method;
using Android.Views;
using Android.Widget;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Droid.Support.V7.Fragging.Fragments;
using MvvmCross.Droid.Support.V7.AppCompat;
using Android.Runtime;
using SetupCompanion.Core;
using SetupCompanion.Core.ViewModels;
using SetupCompanion.Core.Resources;

namespace SetupCompanion.Droid.Views.Fragments
{
    /// <summary>
    /// The fixed Java name lets layouts and the fragment manager create the fragment by that name.
    /// </summary>
    [Register("setupcompanion.droid.views.fragments.LegalFragment")]
    public class LegalFragment : MvxFragment<LegalViewModel>
    {
        public LegalFragment()
        {
        }

        public LegalFragment(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            View view = this.BindingInflate(Resource.Layout.fragment_legal, container, attachToContainer: false);

            LinearLayout vertical = view.FindViewById<LinearLayout>(Resource.Id.vertical);
            // Only direct children are checked, so a TextView nested inside another layout in
            // "vertical" keeps its default movement method.
            for (int i = 0; i < vertical.ChildCount; i++)
            {
                TextView tv = vertical.GetChildAt(i) as TextView;
                if (tv != null)
                {
                    // Without LinkMovementMethod, link spans in the text are drawn but do nothing
                    // when tapped.
                    tv.MovementMethod = new LinkMovementMethod();
                }
            }
            return view;
        }
    }
}
