/*
 * Adds a Showing flag to the MvvmCross dialog fragment. Show sets the flag after the base call,
 * and OnDismiss clears it.
 */
using Android.App;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Core.ViewModels;
using MvvmCross.Droid.Support.V7.Fragging.Fragments;
using SetupCompanion.Core.ViewModels;
using ZXing.Mobile;
using Android.OS;
using Fragment = Android.Support.V4.App.Fragment;
using FragmentManager = Android.Support.V4.App.FragmentManager;
using FragmentTransaction = Android.Support.V4.App.FragmentTransaction;
using Android.Support.V7.App;
using Android.Support.V4.App;
using Android.Content;
using static Android.Content.DialogInterface;

namespace SetupCompanion.Droid.Views.Fragments
{
    public class NMTSetupDialogFragment<TViewModel> : MvxDialogFragment<TViewModel> where TViewModel : MvxViewModel
    {
        /// <summary>
        /// Only Show(FragmentManager, string) sets this flag, so a dialog shown another way reads
        /// false.
        /// </summary>
        public bool Showing { get; private set; }
        public override void Show(FragmentManager manager, string tag)
        {
            base.Show(manager, tag);
            Showing = true;
        }
        public override void OnDismiss(IDialogInterface dialog)
        {
            // Cleared before the base call, so code that runs during base.OnDismiss already sees
            // false.
            Showing = false;
            base.OnDismiss(dialog);
        }
    }
}
