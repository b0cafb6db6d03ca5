using System;
using Android.App;
using Android.OS;
using MvvmCross.Binding.BindingContext;
using SetupCompanion.Core.Resources;
using SetupCompanion.Core.ViewModels;
using CrossUI.Droid.Dialog.Elements;
using CrossUI.Droid;
using Android.Views;
using Android.Widget;
using Android.Support.V7.App;
using MvvmCross.Platform;
using MvvmCross.Platform.WeakSubscription;
using MvvmCross.Droid.Support.V7.AppCompat;
using HockeyApp.Android;
using PRIROLOR.TELLERA.NoiseSentinel.OpenApi.NMTSetupContracts.V1;
using Android.Content;
using Android.Content.PM;

namespace SetupCompanion.Droid.Views
{
    /// <summary>
    /// SingleTask keeps at most one instance of this screen in its task.
    /// </summary>
    [Activity(Label = "Settings", LaunchMode = LaunchMode.SingleTask)]
    public class SettingsView : MvxDialogActivityCompat<SettingsViewModel>
    {
        private StringElement _userName;
        private StringElement _userEmail;
        private MvxNotifyPropertyChangedEventSubscription _subscription;

        protected override void OnCreate(Bundle bundle)
        {
            // Must run first, because the base OnCreate sets up the AppCompat delegate that
            // SupportActionBar reads below.
            base.OnCreate(bundle);
            Title = AppStrings.Settings;
            ViewModel.FeedbackAction = this.SendFeedback;

            var appId = "YOUR_HOCKEYAPP_APP_ID";
            // Registration has to happen before SendFeedback can open the feedback activity.
            FeedbackManager.Register(this, appId);

            SupportActionBar.SetHomeButtonEnabled(true);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            var bindingSet = this.CreateInlineBindingTarget<SettingsViewModel>();
            var aboutItem = new StringElement(null, AppStrings.About, "dialog_singleline");
            var versionFooter = $"{Environment.NewLine}{ViewModel.FullVersion}{Environment.NewLine}{AppStrings.Copyright} {ViewModel.CurrentYear}{Environment.NewLine}";
            _userName = new StringElement(AppStrings.Name, null, "dialog_multiline_labelfieldbelow_custom");
            _userEmail = new StringElement(AppStrings.Email, null, "dialog_multiline_labelfieldbelow_custom");
            var logout = new StringElement(null, AppStrings.LogOut, "dialog_singleline");
            var feedback = new StringElement(null, AppStrings.SendFeedback, "dialog_singleline");

            // Selectable items bind their SelectedCommand to a view model command, while the name
            // and email elements bind their displayed Value.
            aboutItem.Bind(bindingSet, e => e.SelectedCommand, vm => vm.ShowAboutCommand);
            _userName.Bind(bindingSet, v => v.Value, vm => vm.Name);
            _userEmail.Bind(bindingSet, v => v.Value, vm => vm.Email);
            logout.Bind(bindingSet, e => e.SelectedCommand, vm => vm.LogoutCommand);
            feedback.Bind(bindingSet, e => e.SelectedCommand, vm => vm.FeedbackCommand);


            // The section headers and the footer use CustomElement, so their captions are drawn
            // from the named layouts.
            Root = new RootElement()
            {
                new Section(new CustomElement(AppStrings.MoreInfo, "header_layout")) { aboutItem },
                new Section(new CustomElement(AppStrings.Account, "header_layout")) { _userName, _userEmail, logout},
                new Section(new CustomElement(AppStrings.Feedback, "header_layout"), new CustomElement(versionFooter, "footer_layout")) { feedback }
            };
            // Kept in a field so OnDestroy can dispose it; being weak, the subscription does not
            // keep the activity alive through the view model.
            _subscription = ViewModel.WeakSubscribe(OnPropertyChanged);

        }

        /// <summary>
        /// Only Email and Name are handled; any other property name is ignored.
        /// </summary>
        void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ViewModel.Email))
            {
                _userEmail.Value = ViewModel.Email;
            }
            if (e.PropertyName == nameof(ViewModel.Name))
            {
                _userName.Value = ViewModel.Name;
            }
        }

        protected override void OnDestroy()
        {
            // Disposed before the base teardown so no change notification reaches the elements of
            // a destroyed activity.
            _subscription?.Dispose();
            base.OnDestroy();
        }

        void SendFeedback()
        {
            FeedbackManager.ShowFeedbackActivity(this);
        }

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			switch (item.ItemId)
			{
				case Android.Resource.Id.Home:
                    // Up goes through OnBackPressed, so it ends in the same GoBackCommand as the
                    // hardware back button.
                    OnBackPressed();
					return true;
				default:
					return base.OnOptionsItemSelected(item);
			}
		}

        public override void OnBackPressed()
        {
            // The base back handling is not called, so leaving the screen is left to the view
            // model's command.
            ViewModel.GoBackCommand.Execute(null);
        }
	}

    /// <summary>
    /// Caption-only element used for section headers and footers, drawn from a named layout that
    /// defaults to the header one.
    /// </summary>
    public class CustomElement : Element
    {
        public CustomElement(string caption = null, string layoutName = "header_layout") : base(caption, layoutName)
        {
        }

        protected override void UpdateCaptionDisplay(View cell)
        {
            base.UpdateCaptionDisplay(cell);
            // There is nothing to write without a cell or a caption. A layout lacking a TextView
            // with the id textview is also left as the base drew it.
            if (cell == null || string.IsNullOrEmpty(Caption))
            {
                return;
            }

            var titleView = cell.FindViewById<TextView>(Resource.Id.textview);
            if (titleView == null)
            {
                return;
            }

            titleView.Text = Caption;
        }

        protected override View GetViewImpl(Context context, ViewGroup parent)
        {
            // The layout is loaded by name through CrossUI's resource lookup, so LayoutName must
            // match a layout resource.
            return DroidResources.LoadStringElementLayout(context, parent, LayoutName);
        }
    }
}
