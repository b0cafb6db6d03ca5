/*
 * Lets a binding supply the command that a pull runs. Both view constructors attach the refresh
 * handler, which runs RefreshCommand only when it is set and can execute.
 */
using System;
using System.Windows.Input;
using Android.Content;
using Android.Runtime;
using Android.Support.V4.Widget;
using Android.Util;

namespace SetupCompanion.Droid.Controls
{
    /// <summary>A pull-to-refresh layout whose pull runs a bound command.</summary>
    [Register("setupcompanion.droid.controls.BindableSwipeRefreshLayout")]
    public class BindableSwipeRefreshLayout : SwipeRefreshLayout
    {
        public BindableSwipeRefreshLayout(Context context) : base(context)
        {
            Refresh += OnRefresh;
        }

        public BindableSwipeRefreshLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Refresh += OnRefresh;
        }

        /// <summary>
        /// Used when the runtime wraps an existing Java object; this constructor attaches no
        /// refresh handler.
        /// </summary>
        protected BindableSwipeRefreshLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public ICommand RefreshCommand { get; set; }

        private void OnRefresh(object sender, EventArgs e)
        {
            // A null command, or one that cannot execute, leaves the pull without an action.
            if (RefreshCommand != null && RefreshCommand.CanExecute(null))
            {
                RefreshCommand.Execute(null);
            }
        }
    }
}
