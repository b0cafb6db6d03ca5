/*
 * Shows an underlined privacy-information link and passes taps on it to the view model's
 * ShowPrivacyCommand. OnCreateView inflates the bound layout, builds the underlined text from HTML
 * and attaches the click handler. OnDestroyView detaches that handler, so it lasts only as long as
 * each inflated view.
 */
using System;
using Android.OS;
using Android.Text;
using Android.Views;
using SetupCompanion.Core.Resources;
using SetupCompanion.Core.ViewModels;

namespace SetupCompanion.Droid.Views.Fragments
{
    using Android.Runtime;
    using Android.Widget;
    using MvvmCross.Binding.Droid.BindingContext;
    using MvvmCross.Droid.Support.V7.Fragging.Fragments;

    [Register("setupcompanion.droid.views.fragments.PrivacyFragment")]
    public class PrivacyFragment : MvxFragment<PrivacyViewModel>
    {
        TextView _privacyLink;

        public PrivacyFragment()
        {
            
        }

        public PrivacyFragment(IntPtr native, JniHandleOwnership ownership) : base(native, ownership)
        {
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container,savedInstanceState);
            // BindingInflate inflates through MvvmCross, so bindings declared in the layout attach
            // to PrivacyViewModel. attachToRoot is false because the fragment returns the view
            // instead of adding it to the container.
            var view = this.BindingInflate(Resource.Layout.FragmentPrivacy, container, false);

            _privacyLink = view.FindViewById<TextView>(Resource.Id.vw_privacy_link);
            var html = $"<u>{AppStrings.AboutPrivacyInformation}</u>";
            ISpanned span;
            // API 24 and later use the overload that takes flags. ModeLegacy gives the same
            // parsing as the one-argument call used on older levels.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.N)
            {
                span = Html.FromHtml(html, FromHtmlOptions.ModeLegacy);
            }
            else
            {
                span = Html.FromHtml(html);
            }
            
            _privacyLink.TextFormatted = span;
            _privacyLink.Click += PrivacyOnClick;

            return view;
        }

        void PrivacyOnClick(object sender, EventArgs args)
        {
            ViewModel.ShowPrivacyCommand.Execute();
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();

            _privacyLink.Click -= PrivacyOnClick;
        }
    }
}
