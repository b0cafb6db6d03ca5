/* Stand-in for the support library's Android.Support.V7.View.Menu (not rebuilt): the menu and menu
 * item behind IMenu/IMenuItem, keeping each item's id, title, icon, visibility, enabled and
 * checked state for the host driver to read. */
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Views;

namespace Android.Support.V7.View.Menu
{
    public class MenuBuilder : Java.Lang.Object, IMenu
    {
        private readonly List<MenuItemImpl> _items = new List<MenuItemImpl>();

        public MenuBuilder(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        /// <summary>Stand-in only: the items in order.</summary>
        public IReadOnlyList<MenuItemImpl> Items => _items.OrderBy(i => i.Order).ToList();

        public bool HasVisibleItems => _items.Any(i => i.IsVisible);

        public IMenuItem Add(string title)
        {
            return Add(0, 0, 0, title);
        }

        public IMenuItem Add(int groupId, int itemId, int order, string title)
        {
            var item = new MenuItemImpl(this, groupId, itemId, order, title);
            _items.Add(item);
            return item;
        }

        public IMenuItem FindItem(int id)
        {
            return _items.FirstOrDefault(i => i.ItemId == id);
        }

        public IMenuItem GetItem(int index)
        {
            return Items[index];
        }

        public int Size()
        {
            return _items.Count;
        }

        public void RemoveItem(int id)
        {
            // Removes every item with this id, while Android's MenuBuilder removes only the first
            // item that matches.
            _items.RemoveAll(i => i.ItemId == id);
        }

        public void Clear()
        {
            _items.Clear();
        }
    }

    public class MenuItemImpl : Java.Lang.Object, IMenuItem
    {
        private readonly MenuBuilder _menu;

        internal MenuItemImpl(MenuBuilder menu, int groupId, int itemId, int order, string title)
        {
            _menu = menu;
            GroupId = groupId;
            ItemId = itemId;
            Order = order;
            Title = title;
        }

        public int ItemId { get; }

        public int GroupId { get; }

        public int Order { get; }

        /// <summary>Stand-in only: the title as text.</summary>
        public string Title { get; private set; }

        public Java.Lang.ICharSequence TitleFormatted => Title == null ? null : new Java.Lang.String(Title);

        public Drawable Icon { get; private set; }

        /// <summary>Stand-in only: the icon's drawable resource, when set by id.</summary>
        public int IconResourceId { get; private set; }

        public bool IsVisible { get; private set; } = true;

        public bool IsEnabled { get; private set; } = true;

        public bool IsCheckable { get; private set; }

        public bool IsChecked { get; private set; }

        public ShowAsAction ShowAsAction { get; private set; }

        public IMenuItem SetTitle(string title)
        {
            Title = title;
            return this;
        }

        public IMenuItem SetTitle(int titleRes)
        {
            Title = _menu.Context?.GetString(titleRes);
            return this;
        }

        public IMenuItem SetIcon(int iconRes)
        {
            IconResourceId = iconRes;
            Icon = iconRes == 0 ? null : _menu.Context?.Resources.GetDrawable(iconRes);
            return this;
        }

        public IMenuItem SetIcon(Drawable icon)
        {
            Icon = icon;
            IconResourceId = (icon as BitmapDrawable)?.ResourceId ?? 0;
            return this;
        }

        public IMenuItem SetVisible(bool visible)
        {
            // Only the flag changes here, while Android's menu item also notifies its menu that
            // the visible items changed.
            IsVisible = visible;
            return this;
        }

        public IMenuItem SetEnabled(bool enabled)
        {
            IsEnabled = enabled;
            return this;
        }

        public IMenuItem SetCheckable(bool checkable)
        {
            IsCheckable = checkable;
            return this;
        }

        public IMenuItem SetChecked(bool isChecked)
        {
            IsChecked = isChecked;
            return this;
        }

        public void SetShowAsAction(ShowAsAction actionEnum)
        {
            ShowAsAction = actionEnum;
        }

        public override string ToString()
        {
            return Title;
        }
    }
}
