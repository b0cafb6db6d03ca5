/*
 * A CrossUI dialog row with a caption, an optional sub-caption and a SwitchCompat toggle that
 * follows the element's boolean Value. UpdateCellDisplay pushes Value into the switch before the
 * base refresh runs. Changes the user makes come back through OnCheckedChanged. Tapping the row
 * toggles the switch, which reports the change through that same listener.
 */
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using CrossUI.Droid;
using CrossUI.Droid.Dialog.Elements;

namespace SetupCompanion.Droid.Controls
{
    using Android.Support.V7.Widget;

    public class SwitchElement : BoolElement, CompoundButton.IOnCheckedChangeListener
    {
        public string SubCaption { get; set; }

        public SwitchElement(string caption = null, bool value = false, string layoutName = null) : base(caption, value, layoutName ?? "dialog_switchright")
        {
        }

        public SwitchElement(string caption = null, string subCaption = null, bool value = false, string layoutName = null) : base(caption, value, layoutName ?? "dialog_switchright")
        {
            SubCaption = subCaption;
        }

        protected override View GetViewImpl(Context context, ViewGroup parent)
        {
            return DroidResources.LoadBooleanElementLayout(context, parent, LayoutName);
        }

        protected override void UpdateCellDisplay(View cell)
        {
            UpdateDetailDisplay(cell);
            base.UpdateCellDisplay(cell);
        }

        protected override void UpdateCaptionDisplay(View cell)
        {
            if (cell == null)
            {
                return;
            }

            // DecodeBooleanElementLayout finds the caption, sub-caption and switch views in the
            // cell. Any view it cannot find comes back null and is skipped.
            DroidResources.DecodeBooleanElementLayout(Context, cell, out var textView, out var subTextView,
                out _);
            if (textView != null)
            {
                textView.Text = Caption;
            }

            if (subTextView != null)
            {
                subTextView.Text = SubCaption;
            }
        }

        protected override void UpdateDetailDisplay(View cell)
        {
            if (cell == null)
            {
                return;
            }

            DroidResources.DecodeBooleanElementLayout(Context, cell, out _, out _,
                out var switchView);
            var switchCompat = switchView.JavaCast<SwitchCompat>();
            if (switchCompat != null)
            {
                // The listener is removed while Checked is set. Otherwise copying Value into the
                // switch would fire OnCheckedChanged and come back as if the user had changed it.
                switchCompat.SetOnCheckedChangeListener(null);
                switchCompat.Checked = Value;
                switchCompat.SetOnCheckedChangeListener(this);

                // Only the label for the current state is written to Text: TextOff when Value is
                // false, TextOn when it is true. A null label leaves the switch's text as it was.
                if (TextOff != null)
                {
                    switchCompat.TextOff = TextOff;
                    if (!Value)
                    {
                        switchCompat.Text = TextOff;
                    }
                }

                if (TextOn != null)
                {
                    switchCompat.TextOn = TextOn;
                    if (Value)
                    {
                        switchCompat.Text = TextOn;
                    }
                }
            }
        }

        public void OnCheckedChanged(CompoundButton buttonView, bool isChecked)
        {
            OnUserValueChanged(isChecked);
        }

        /// <summary>
        /// Toggle flips the switch, and its listener then passes the new state to
        /// OnUserValueChanged. Nothing happens when no cell is attached.
        /// </summary>
        public override void Selected()
        {
            if (CurrentAttachedCell == null)
            {
                return;
            }

            DroidResources.DecodeBooleanElementLayout(Context, CurrentAttachedCell, out _, out _,
                out var switchView);
            switchView.JavaCast<SwitchCompat>()?.Toggle();
        }
    }
}
