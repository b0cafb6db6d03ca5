/*
 * Shows one validation result with its action bar tinted by the result's status colour and, from
 * Lollipop on, a darker version of that colour on the status bar. The options menu offers one item
 * per kind of validation action. Items whose kind is absent from the view model's Actions are
 * hidden, and choosing an item runs the first matching action's ExecuteActionCommand. Back and Up
 * both navigate to ValidationView, which is declared as the parent both through the activity
 * attribute and through the support meta-data.
 */
using System.Linq;
using Android.App;
using Android.Views;
using SetupCompanion.Core.ViewModels;
using MvvmCross.Droid.Support.V7.AppCompat;
using Android.OS;
using PRIROLOR.TELLERA.NoiseSentinel.OpenApi.NMTSetupContracts.V1;

namespace SetupCompanion.Droid.Views
{
    [Activity(Label = "", ParentActivity = typeof(ValidationView))]
    [MetaData("android.support.PARENT_ACTIVITY", Value = "setupcompanion.droid.views.ValidationView")]
    public class ValidationDetailView : MvxAppCompatActivity<ValidationResultDetailViewModel>
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
			// The core converter maps the status to a colour, and the result is cast straight to
			// Android.Graphics.Color, so the converter has to return that type for this target.
			var color = (Android.Graphics.Color)new Core.Converters.ValidationResultStatusToColorValueConverter().Convert(ViewModel.Status, typeof(Android.Graphics.Color), null, null);

			// Status bar colouring is only available from API 21.
			if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
			{
				var w = Window;

				// Without this flag the window does not draw the system bar background, so
				// SetStatusBarColor would have no visible effect.
				w.AddFlags(WindowManagerFlags.DrawsSystemBarBackgrounds);

				// The colour is darkened in Lab space and converted back, then each channel is
				// truncated to an int and given full opacity with alpha 255.
				var labColor = ColorUtils.RgbToLab(color.R, color.G, color.B);
				labColor.Darken(1);
				var rgb = ColorUtils.Lab2Rgb(labColor);
                var darkerColor = Android.Graphics.Color.Argb(255, (int)rgb.R, (int)rgb.G, (int)rgb.B);
				w.SetStatusBarColor(darkerColor);
			}


			// The action bar keeps the undarkened status colour, so it stands apart from the
			// darker status bar above it.
			SupportActionBar.SetBackgroundDrawable(new Android.Graphics.Drawables.ColorDrawable(color));

			SetContentView(Resource.Layout.ValidationDetailView);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);

        }

        public static Android.Graphics.Color Darken(Android.Graphics.Color color, float factor)
        {
            return Android.Graphics.Color.Argb(color.A,
                       System.Math.Max((int)(color.R * factor), 0),
                       System.Math.Max((int)(color.G * factor), 0),
                       System.Math.Max((int)(color.B * factor), 0));
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
			MenuInflater.Inflate(Resource.Menu.ValidationDetailMenu, menu);
			return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnPrepareOptionsMenu(IMenu menu)
        {

            // Icons are set in code each time the menu is prepared.
            var ignoreMenu = menu.FindItem(Resource.Id.action_ignore_validations);
            ignoreMenu.SetIcon(Resource.Drawable.ic_notifications_off_white_24dp);

            var unIgnoreMenu = menu.FindItem(Resource.Id.action_unignore_validations);
            unIgnoreMenu.SetIcon(Resource.Drawable.ic_notifications_active_white_24dp);

            var openAppMenu = menu.FindItem(Resource.Id.action_open_app);
            openAppMenu.SetIcon(Resource.Drawable.ic_play_circle_outline_white_24dp);

            // Each kind is checked separately, and an item stays visible only when at least one
            // action of its kind exists. Ignore maps to Activate, un-ignore to Deactivate, open
            // app to ApplicationLaunch, run script to Execute and download to Download.
            if (ViewModel.Actions.FirstOrDefault(x => x.Kind == ValidationActionKindV1.Activate) == null)
            {
                ignoreMenu.SetVisible(false);
            }

            if (ViewModel.Actions.FirstOrDefault(x => x.Kind == ValidationActionKindV1.Deactivate) == null)
            {
                unIgnoreMenu.SetVisible(false);
            }

            if (ViewModel.Actions.FirstOrDefault(x => x.Kind == ValidationActionKindV1.ApplicationLaunch) == null)
            {
                openAppMenu.SetVisible(false);
            }

            if (ViewModel.Actions.FirstOrDefault(x => x.Kind == ValidationActionKindV1.Execute) == null)
            {
                menu.FindItem(Resource.Id.action_run_script).SetVisible(false);
            }

            if (ViewModel.Actions.FirstOrDefault(x => x.Kind == ValidationActionKindV1.Download) == null)
            {
                menu.FindItem(Resource.Id.action_download).SetVisible(false);
            }

            return base.OnPrepareOptionsMenu(menu);
        }



        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            ValidationActionViewModel action = null;
            // Uses the same item-to-kind mapping as OnPrepareOptionsMenu; when several actions
            // share a kind, only the first is run.
            switch (item.ItemId)
            {
                case Android.Resource.Id.Home:
                    OnBackPressed();
                    return true;
                case Resource.Id.action_ignore_validations:
                    action = ViewModel.Actions.FirstOrDefault(x => x.Kind == ValidationActionKindV1.Activate);
                    break;
                case Resource.Id.action_unignore_validations:
                    action = ViewModel.Actions.FirstOrDefault(x => x.Kind == ValidationActionKindV1.Deactivate);
                    break;
                case Resource.Id.action_open_app:
                    action = ViewModel.Actions.FirstOrDefault(x => x.Kind == ValidationActionKindV1.ApplicationLaunch);
                    break;
                case Resource.Id.action_run_script:
                    action = ViewModel.Actions.FirstOrDefault(x => x.Kind == ValidationActionKindV1.Execute);
                    break;
                case Resource.Id.action_download:
                    action = ViewModel.Actions.FirstOrDefault(x => x.Kind == ValidationActionKindV1.Download);
                    break;
            }

            if (action != null)
            {
                action.ExecuteActionCommand.Execute(null);
                return true;
            }

            // Reached for unknown items or when no action of the chosen kind exists; the base
            // handler is not called.
            return false;
        }

        public override void OnBackPressed()
        {
            // Goes to the parent declared in the manifest, within the same task, instead of simply
            // finishing this activity.
            Android.Support.V4.App.NavUtils.NavigateUpFromSameTask(this);
        }
    }
}
