/* Stand-in for Mono.Android's Android.App Dialog, AlertDialog and ProgressDialog (the host, not
 * rebuilt): a dialog keeps its title, content, showing state and window; an alert dialog keeps its
 * message, icon, items, custom view and its buttons' texts and handlers; showing and dismissing are
 * recorded with the host (AndroidHost.ShowingDialogs). ClickButton and ChooseItem let the host
 * driver press what a person would. */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Host;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    public class Dialog : Java.Lang.Object, IDialogInterface
    {
        private readonly List<IDialogInterfaceOnDismissListener> _dismissListeners = new List<IDialogInterfaceOnDismissListener>();
        private bool _created;
        private View _contentView;

        public Dialog(Context context)
            : this(context, 0)
        {
        }

        public Dialog(Context context, int themeResId)
        {
            Context = context;
            ThemeResId = themeResId;
            Window = new Window(context);
        }

        public event EventHandler DismissEvent;

        public event EventHandler CancelEvent;

        public event EventHandler ShowEvent;

        public Context Context { get; }

        public int ThemeResId { get; }

        public Window Window { get; }

        public bool IsShowing { get; private set; }

        public bool Cancelable { get; private set; } = true;

        /// <summary>Stand-in only: the title as text.</summary>
        public string Title { get; private set; }

        /// <summary>Stand-in only: the content view (the custom view of an alert dialog).</summary>
        public View ContentView => _contentView;

        public void SetTitle(string title)
        {
            Title = title;
        }

        public void SetTitle(int titleId)
        {
            Title = Context.GetString(titleId);
        }

        public virtual void SetContentView(View view)
        {
            _contentView?.DispatchDetachedFromWindow();
            _contentView = view;
            // The view becomes the window's whole decor view here, whereas Android's
            // setContentView places it inside the content area of a decor view that the window
            // builds itself.
            Window.DecorView = view;
            if (IsShowing)
            {
                view?.DispatchAttachedToWindow();
            }
        }

        public void SetContentView(int layoutResID)
        {
            SetContentView(LayoutInflater.From(Context).Inflate(layoutResID, null, false));
        }

        public View FindViewById(int id)
        {
            return _contentView?.FindViewById(id);
        }

        public T FindViewById<T>(int id)
            where T : View
        {
            return _contentView?.FindViewById<T>(id);
        }

        public void SetCancelable(bool flag)
        {
            Cancelable = flag;
        }

        public void SetOnDismissListener(IDialogInterfaceOnDismissListener listener)
        {
            _dismissListeners.Clear();
            if (listener != null)
            {
                _dismissListeners.Add(listener);
            }
        }

        internal void AddOnDismissListener(IDialogInterfaceOnDismissListener listener)
        {
            if (listener != null && !_dismissListeners.Contains(listener))
            {
                _dismissListeners.Add(listener);
            }
        }

        public virtual void Show()
        {
            if (IsShowing)
            {
                return;
            }

            if (!_created)
            {
                _created = true;
                OnCreate(null);
            }

            // Unlike Android, nothing is drawn here: showing only sets the flags, attaches the
            // content view and records the dialog with the host, and ShowEvent fires before Show
            // returns, whereas Android posts its show message to the dialog's handler.
            IsShowing = true;
            Window.IsActive = true;
            _contentView?.DispatchAttachedToWindow();
            AndroidHost.RecordDialog(this, true);
            OnStart();
            ShowEvent?.Invoke(this, EventArgs.Empty);
        }

        public void Hide()
        {
            IsShowing = false;
            Window.IsActive = false;
            AndroidHost.RecordDialog(this, false);
        }

        /// <summary>Dismisses a showing dialog and notifies the dismiss listeners and DismissEvent.</summary>
        public virtual void Dismiss()
        {
            if (!IsShowing)
            {
                return;
            }

            IsShowing = false;
            Window.IsActive = false;
            AndroidHost.RecordDialog(this, false);
            OnStop();
            // The listeners and DismissEvent run before Dismiss returns, whereas Android posts its
            // dismiss message to the dialog's handler, so there the listener runs later on the
            // looper.
            foreach (var listener in _dismissListeners.ToArray())
            {
                listener.OnDismiss(this);
            }

            DismissEvent?.Invoke(this, EventArgs.Empty);
        }

        public virtual void Cancel()
        {
            // CancelEvent fires at once and on every call, even when the dialog is not showing,
            // whereas Android posts its cancel message to the dialog's handler and sends it only
            // once for each show.
            CancelEvent?.Invoke(this, EventArgs.Empty);
            Dismiss();
        }

        /// <summary>Back cancels a cancelable dialog.</summary>
        public virtual void OnBackPressed()
        {
            if (Cancelable)
            {
                Cancel();
            }
        }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnStop()
        {
        }
    }

    /// <summary>
    /// Stand-in only: the builder shared by Android.App.AlertDialog.Builder and the support
    /// library's AlertDialog.Builder, so that each returns its own builder and dialog type.
    /// </summary>
    public abstract class AlertDialogBuilderBase<TBuilder, TDialog> : Java.Lang.Object
        where TBuilder : AlertDialogBuilderBase<TBuilder, TDialog>
        where TDialog : AlertDialog
    {
        private readonly List<Tuple<int, string, EventHandler<DialogClickEventArgs>>> _buttons =
            new List<Tuple<int, string, EventHandler<DialogClickEventArgs>>>();
        private string _title;
        private string _message;
        private int _iconId;
        private Drawable _icon;
        private string[] _items;
        private EventHandler<DialogClickEventArgs> _itemsHandler;
        private View _view;
        private bool _cancelable = true;
        private EventHandler _dismissHandler;

        protected AlertDialogBuilderBase(Context context, int themeResId)
        {
            Context = context;
            ThemeResId = themeResId;
        }

        public Context Context { get; }

        protected int ThemeResId { get; }

        private TBuilder This => (TBuilder)this;

        public TBuilder SetTitle(string title)
        {
            _title = title;
            return This;
        }

        public TBuilder SetTitle(int titleId)
        {
            _title = Context.GetString(titleId);
            return This;
        }

        public TBuilder SetMessage(string message)
        {
            _message = message;
            return This;
        }

        public TBuilder SetMessage(int messageId)
        {
            _message = Context.GetString(messageId);
            return This;
        }

        public TBuilder SetIcon(int iconId)
        {
            _iconId = iconId;
            return This;
        }

        public TBuilder SetIcon(Drawable icon)
        {
            _icon = icon;
            return This;
        }

        public TBuilder SetView(View view)
        {
            _view = view;
            return This;
        }

        public TBuilder SetView(int layoutResId)
        {
            _view = LayoutInflater.From(Context).Inflate(layoutResId, null, false);
            return This;
        }

        public TBuilder SetCancelable(bool cancelable)
        {
            _cancelable = cancelable;
            return This;
        }

        public TBuilder SetOnDismissListener(EventHandler handler)
        {
            _dismissHandler = handler;
            return This;
        }

        public TBuilder SetItems(string[] items, EventHandler<DialogClickEventArgs> handler)
        {
            _items = items;
            _itemsHandler = handler;
            return This;
        }

        public TBuilder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
        {
            _buttons.Add(Tuple.Create((int)DialogButtonType.Positive, text, handler));
            return This;
        }

        public TBuilder SetPositiveButton(int textId, EventHandler<DialogClickEventArgs> handler)
        {
            return SetPositiveButton(Context.GetString(textId), handler);
        }

        public TBuilder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler)
        {
            _buttons.Add(Tuple.Create((int)DialogButtonType.Negative, text, handler));
            return This;
        }

        public TBuilder SetNegativeButton(int textId, EventHandler<DialogClickEventArgs> handler)
        {
            return SetNegativeButton(Context.GetString(textId), handler);
        }

        public TBuilder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler)
        {
            _buttons.Add(Tuple.Create((int)DialogButtonType.Neutral, text, handler));
            return This;
        }

        public TBuilder SetNeutralButton(int textId, EventHandler<DialogClickEventArgs> handler)
        {
            return SetNeutralButton(Context.GetString(textId), handler);
        }

        protected abstract TDialog NewDialog(Context context, int themeResId);

        public TDialog Create()
        {
            var dialog = NewDialog(Context, ThemeResId);
            dialog.SetTitle(_title);
            dialog.SetMessage(_message);
            if (_icon != null)
            {
                dialog.SetIcon(_icon);
            }
            else if (_iconId != 0)
            {
                dialog.SetIcon(_iconId);
            }

            if (_view != null)
            {
                dialog.SetView(_view);
            }

            if (_items != null)
            {
                dialog.SetItems(_items, _itemsHandler);
            }

            foreach (var button in _buttons)
            {
                dialog.SetButton(button.Item1, button.Item2, button.Item3);
            }

            dialog.SetCancelable(_cancelable);
            if (_dismissHandler != null)
            {
                dialog.DismissEvent += _dismissHandler;
            }

            return dialog;
        }

        public TDialog Show()
        {
            var dialog = Create();
            dialog.Show();
            return dialog;
        }

        /// <summary>Shows the dialog; the task ends when the dialog is dismissed.</summary>
        public System.Threading.Tasks.Task ShowAsync()
        {
            var done = new System.Threading.Tasks.TaskCompletionSource<bool>();
            var dialog = Create();
            dialog.DismissEvent += (s, e) => done.TrySetResult(true);
            dialog.Show();
            return done.Task;
        }
    }

    public class AlertDialog : Dialog
    {
        private readonly Dictionary<int, Button> _buttons = new Dictionary<int, Button>();
        private readonly Dictionary<int, EventHandler<DialogClickEventArgs>> _handlers =
            new Dictionary<int, EventHandler<DialogClickEventArgs>>();
        private EventHandler<DialogClickEventArgs> _itemsHandler;

        public AlertDialog(Context context)
            : base(context)
        {
        }

        public AlertDialog(Context context, int themeResId)
            : base(context, themeResId)
        {
        }

        public string Message { get; private set; }

        /// <summary>Stand-in only: the icon's drawable resource id (0 when none or a drawable was given).</summary>
        public int IconId { get; private set; }

        public Drawable Icon { get; private set; }

        /// <summary>Stand-in only: the list items, if the dialog is a list.</summary>
        public string[] Items { get; private set; }

        /// <summary>Stand-in only: the custom view, if any.</summary>
        public View View { get; private set; }

        /// <summary>Stand-in only: the buttons set, by DialogButtonType value, with their texts.</summary>
        public IReadOnlyDictionary<int, Button> Buttons => _buttons;

        public void SetMessage(string message)
        {
            Message = message;
        }

        public void SetIcon(int resId)
        {
            IconId = resId;
        }

        public void SetIcon(Drawable icon)
        {
            Icon = icon;
        }

        public void SetView(View view)
        {
            View = view;
            // The custom view replaces the whole content view here, whereas Android's AlertDialog
            // puts a view given to setView in a custom panel between the message and the buttons.
            SetContentView(view);
        }

        internal void SetItems(string[] items, EventHandler<DialogClickEventArgs> handler)
        {
            Items = items;
            _itemsHandler = handler;
        }

        public void SetButton(int whichButton, string text, EventHandler<DialogClickEventArgs> handler)
        {
            if (!_buttons.TryGetValue(whichButton, out var button))
            {
                button = new Button(Context) { Id = whichButton };
                var which = whichButton;
                button.Click += (s, e) => ClickButton(which);
                _buttons[whichButton] = button;
            }

            button.Text = text;
            _handlers[whichButton] = handler;
        }

        /// <summary>The button for a DialogButtonType value, or null when the dialog has none.</summary>
        public Button GetButton(int whichButton)
        {
            return _buttons.TryGetValue(whichButton, out var button) ? button : null;
        }

        /// <summary>Stand-in only: presses a button as a person would: nothing when disabled, else its handler and then dismiss.</summary>
        public bool ClickButton(int whichButton)
        {
            if (!_buttons.TryGetValue(whichButton, out var button) || !button.Enabled)
            {
                return false;
            }

            _handlers.TryGetValue(whichButton, out var handler);
            handler?.Invoke(this, new DialogClickEventArgs(whichButton));
            Dismiss();
            return true;
        }

        public bool ClickButton(DialogButtonType whichButton)
        {
            return ClickButton((int)whichButton);
        }

        /// <summary>Stand-in only: chooses a list item: its handler with the index, then dismiss.</summary>
        public bool ChooseItem(int index)
        {
            if (Items == null || index < 0 || index >= Items.Length)
            {
                return false;
            }

            _itemsHandler?.Invoke(this, new DialogClickEventArgs(index));
            Dismiss();
            return true;
        }

        public class Builder : AlertDialogBuilderBase<Builder, AlertDialog>
        {
            public Builder(Context context)
                : base(context, 0)
            {
            }

            public Builder(Context context, int themeResId)
                : base(context, themeResId)
            {
            }

            protected override AlertDialog NewDialog(Context context, int themeResId)
            {
                return new AlertDialog(context, themeResId);
            }
        }
    }

    public class ProgressDialog : AlertDialog
    {
        public ProgressDialog(Context context)
            : base(context)
        {
        }

        public ProgressDialog(Context context, int theme)
            : base(context, theme)
        {
        }

        public bool Indeterminate { get; set; } = true;

        public ProgressDialogStyle ProgressStyle { get; private set; }

        public Drawable IndeterminateDrawable { get; private set; }

        public int Progress { get; set; }

        public int Max { get; set; } = 100;

        public void SetProgressStyle(ProgressDialogStyle style)
        {
            ProgressStyle = style;
        }

        /// <summary>An animatable drawable runs while the dialog shows.</summary>
        public void SetIndeterminateDrawable(Drawable d)
        {
            IndeterminateDrawable = d;
        }

        public static ProgressDialog Show(Context context, string title, string message)
        {
            var dialog = new ProgressDialog(context);
            dialog.SetTitle(title);
            dialog.SetMessage(message);
            dialog.Show();
            return dialog;
        }

        protected override void OnStart()
        {
            base.OnStart();
            (IndeterminateDrawable as IAnimatable)?.Start();
        }

        protected override void OnStop()
        {
            (IndeterminateDrawable as IAnimatable)?.Stop();
            base.OnStop();
        }
    }
}
