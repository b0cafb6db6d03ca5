/*
 * Shows the validation results in a swipe-to-refresh layout. A Continue menu item is enabled only
 * while the view model's CanContinue is true. A weak subscription created in OnCreate and disposed
 * in OnDestroy invalidates the menu whenever CanContinue changes. Continue runs GoToHomeCommand,
 * and both back and up finish the activity and then run GoBackCommand.
 */
using System;
using Android.App;
using Android.OS;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Database;
using Android.Support.V7.Widget;
using Android.Support.V7;
using Android.Views;
using Android.Widget;
using MvvmCross.Core.Views;
using MvvmCross.Droid.Shared.Attributes;
using MvvmCross.Droid.Support.V7.AppCompat;
using SetupCompanion.Core.ViewModels;
using SetupCompanion.Droid.Views;
using SetupCompanion.Core;
using SetupCompanion.Core.Resources;
using SetupCompanion.Droid.Extensions;
using SetupCompanion.Droid.Converters;
using SetupCompanion.Droid.Controls;
using Android;
using Android.Support.V4.App;
using MvvmCross.Platform;
using MvvmCross.Platform.WeakSubscription;

namespace SetupCompanion.Droid.Views
{
    [Activity(Label="Status")]
    public class ValidationView : MvxAppCompatActivity<ValidationResultCollectionViewModel>
    {
        private IDisposable _subscriptionToken;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            this.SetContentView(Resource.Layout.validationview);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            // The refresh spinner cycles through these four color resources.
            FindViewById<BindableSwipeRefreshLayout>(Resource.Id.swipe_refresh_layout).SetColorSchemeResources(Resource.Color.holo_blue_light,
                                                                                                                          Resource.Color.holo_green_light,
                                                                                                                          Resource.Color.holo_blue_light,
                                                                                                                          Resource.Color.holo_green_light);

            // Lives from OnCreate to OnDestroy. Each CanContinue change invalidates the menu so
            // that OnPrepareOptionsMenu runs again.
            _subscriptionToken = ViewModel.WeakSubscribe<bool>(() => ViewModel.CanContinue,
                                                                                           (s, e) => InvalidateOptionsMenu());
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            _subscriptionToken.Dispose();
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.validationview, menu);
            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnPrepareOptionsMenu(IMenu menu)
        {
            var menuItem = menu.FindItem(Resource.Id.continueItem);
            // The enabled state is read fresh each time the menu is prepared.
            menuItem.SetEnabled(ViewModel.CanContinue);
            return base.OnPrepareOptionsMenu(menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Android.Resource.Id.Home:
                    // Up uses OnBackPressed, so it also runs GoBackCommand.
                    OnBackPressed();
                    return true;
                case Resource.Id.continueItem:
                    ViewModel.GoToHomeCommand.Execute(null);
                    return true;
            }
            return base.OnOptionsItemSelected(item);
        }

        public override void OnBackPressed()
        {
            // base.OnBackPressed finishes the activity first, and GoBackCommand runs after it.
            base.OnBackPressed();
            ViewModel.GoBackCommand.Execute(null);
        }
    }
}
