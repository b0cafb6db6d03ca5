/*
 * Shows the bound about layout as a fragment, and the store button runs the view model's
 * ShowInStoreCommand with AndroidStoreUrl as the parameter.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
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
    /// Register gives the class a fixed Java name, so layouts and the fragment manager can create
    /// it by that name.
    /// </summary>
    [Register("setupcompanion.droid.views.fragments.AboutFragment")]
    public class AboutFragment : MvxFragment<AboutViewModel>
    {
        public AboutFragment()
        {
        }

        /// <summary>
        /// The Xamarin runtime uses this constructor when it wraps an existing Java instance of the
        /// fragment.
        /// </summary>
        public AboutFragment(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            // attachToContainer is false because the fragment manager adds the returned view to
            // the container itself.
            View view = this.BindingInflate(Resource.Layout.fragment_about, container, attachToContainer: false);

            Button button = view.FindViewById<Button>(Resource.Id.appStore);
            button.Click += (s, e) =>
            {
                // ViewModel and the URL are read at click time, not when the view is created.
                ViewModel.ShowInStoreCommand.Execute(ViewModel.AndroidStoreUrl);
            };
            return view;
        }
    }
}
