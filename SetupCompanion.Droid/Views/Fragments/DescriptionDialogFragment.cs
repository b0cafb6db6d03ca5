/*
 * Edits a description in an alert dialog that wraps a bound layout. Save runs
 * SaveDescriptionCommand, and Discard runs ResetToOrigDescriptionCommand. OnCreate weakly
 * subscribes to the connectivity service's IsConnected, and OnDestroy disposes that subscription.
 * While the subscription lives, each connectivity change enables or disables the Save button.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Text.Method;
using Android.Text.Style;
using Android.Views;
using Android.Widget;
using PRIROLOR.TELLERA.NoiseSentinel.OpenApi.CoreContracts.V1;
using Cheesebaron.MvxPlugins.Connectivity;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platform;
using MvvmCross.Platform.UI;
using SetupCompanion.Core.ViewModels;
using Android.Graphics.Drawables;
using MvvmCross.Droid.Support.V7.AppCompat;
using Android.Support.V7.App;
using Android.Support.V4.Content;
using MvvmCross.Droid.Support.V4;
using Android.Support.Graphics.Drawable;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using SetupCompanion.Core.Resources;
using SetupCompanion.Droid.CustomDrawables;
using MvvmCross.Droid.Support.V7.Fragging.Fragments;
using MvvmCross.Platform.WeakSubscription;
using System.ComponentModel;
using static Android.Content.DialogInterface;
using Android.Support.V7.View.Menu;
using AlertDialog = Android.Support.V7.App.AlertDialog;

namespace SetupCompanion.Droid.Views.Fragments
{
    public class DescriptionDialogFragment : NMTSetupDialogFragment<DescriptionViewModel>
    {
        /// <summary>
        /// Created in OnCreate and disposed in OnDestroy, so callbacks stop once the fragment is
        /// destroyed.
        /// </summary>
        private IDisposable _connectionChangedSubscription;
        private IConnectivity _connectivity;

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            // BindingInflate needs the binding context and view model to be set up. This call does
            // that from the saved state, because OnCreateDialog runs before the normal view
            // creation.
            EnsureBindingContextSet(savedInstanceState);
            // The root is null because the dialog, not a parent view, hosts the layout.
            View view = this.BindingInflate(Resource.Layout.dialog_description, null);
            AlertDialog.Builder builder = new AlertDialog.Builder(Activity);
            builder.SetTitle(AppStrings.EditDescription);
            builder.SetView(view);
            // AlertDialog buttons dismiss the dialog after their handler runs, so neither handler
            // needs to call Dismiss.
            builder.SetPositiveButton(AppStrings.Save, (sender, args) =>
            {
                ViewModel.SaveDescriptionCommand.Execute(null);
            });
            builder.SetNegativeButton(AppStrings.Discard, (sender, args) =>
            {
                ViewModel.ResetToOrigDescriptionCommand.Execute(null);
            });
            return builder.Create();
        }

        public override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            _connectivity = Mvx.Resolve<IConnectivity>();
            // WeakSubscribe fires OnConnectionChanged only when IsConnected raises a change, and
            // it holds the handler weakly so the connectivity service does not keep the fragment
            // alive.
            _connectionChangedSubscription = _connectivity.WeakSubscribe<Boolean>(() => _connectivity.IsConnected,
                                                                                 OnConnectionChanged);
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            _connectionChangedSubscription.Dispose();
            _connectivity = null;
        }

        private void OnConnectionChanged(Object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            // Dialog may be null, and GetButton returns null before the dialog's buttons exist.
            // The button is updated only on a change; its state is not set when the dialog opens.
            var button = (this.Dialog as AlertDialog)?.GetButton((Int32)DialogButtonType.Positive);
            if (button != null)
            {
                button.Enabled = _connectivity.IsConnected;
            }
        }
    }
}
