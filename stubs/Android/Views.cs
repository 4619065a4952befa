// Stand-in for Android's views and widgets (Android.Views, Android.Widget, InputMethods, Webkit):
// nothing is drawn; a view keeps its id, text, visibility, checked state, items and listeners,
// which the Device reads to describe the screen and uses to act for the person.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

    [Flags]
    public enum SoftInput { StateUnspecified = 0, AdjustResize = 16, AdjustPan = 32 }

    public class View
    {
        public View(Context context) => Context = context;

        public View(Context context, IAttributeSet attrs) : this(context) { }

        public View(Context context, IAttributeSet attrs, int defStyle) : this(context) { }

        protected View(IntPtr javaReference, JniHandleOwnership transfer) { }

        public Context Context { get; internal set; }
        public int Id { get; set; }
        public ViewStates Visibility { get; set; }
        public bool Enabled { get; set; } = true;
        public bool Focused { get; private set; }
        public ViewGroup Parent { get; internal set; }
        public ViewGroup.LayoutParams LayoutParameters { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        /// <summary>
        /// Android gives a binder token, which is null while the view is not attached to a window;
        /// this stub gives the view itself, so it is never null.
        /// </summary>
        public object WindowToken => this;
        public int BackgroundColor { get; private set; }

        /// <summary>The layout's tag name (e.g. Button for a plain TextView made from a Button tag).</summary>
        public string Kind { get; set; }

        /// <summary>Values bound to targets this view has no member for, by target name.</summary>
        public Dictionary<string, object> Bound { get; } = new Dictionary<string, object>();

        public event EventHandler Click;
        public event EventHandler<LongClickEventArgs> LongClick;
        public event EventHandler<LayoutChangeEventArgs> LayoutChange;

        IOnClickListener clickListener;

        public void SetOnClickListener(IOnClickListener listener) => clickListener = listener;

        public bool HasClickHandlers => Click != null || clickListener != null;

        /// <summary>" (tappable)", " (long-tappable)" or both, as the screen text shows it.</summary>
        public string Tappable => (HasClickHandlers ? " (tappable)" : "") + (LongClick != null ? " (long-tappable)" : "");

        /// <summary>
        /// Android keeps a single click listener that the Click event and SetOnClickListener
        /// replace in turn; this stub keeps both and calls both. It also returns true whenever the
        /// view is enabled, even with no handler, where Android returns whether a listener ran.
        /// </summary>
        public virtual bool PerformClick()
        {
            if (!Enabled) return false;
            clickListener?.OnClick(this);
            Click?.Invoke(this, EventArgs.Empty);
            return true;
        }

        public virtual bool PerformLongClick()
        {
            if (!Enabled || LongClick == null) return false;
            LongClick(this, new LongClickEventArgs(true));
            return true;
        }

        /// <summary>
        /// Only AddView raises this, on the group that gained a child. Android reports a layout
        /// change after a layout pass moves the view's bounds.
        /// </summary>
        internal void RaiseLayoutChange() => LayoutChange?.Invoke(this, new LayoutChangeEventArgs());

        public T FindViewById<T>(int id) where T : View => Find(id) as T;

        public View FindViewById(int id) => Find(id);

        /// <summary>
        /// Ids start at 0 in this stub, so FindViewById(0) matches any view never given an id. In
        /// Android the default id is NoId (-1), which never matches.
        /// </summary>
        internal virtual View Find(int id) => Id == id ? this : null;

        /// <summary>
        /// This stub always takes focus and returns true, and other views keep theirs. Android
        /// returns false for a view that cannot take focus and moves focus away from the view that
        /// held it.
        /// </summary>
        public bool RequestFocus() => Focused = true;

        public void ClearFocus() => Focused = false;

        public void SetBackgroundColor(Color color) => BackgroundColor = color.ToArgb();

        /// <summary>True when this view and all its parents are visible.</summary>
        public bool IsShown => Visibility == ViewStates.Visible && (Parent == null || Parent.IsShown);

        public interface IOnClickListener
        {
            void OnClick(View v);
        }

        public class LongClickEventArgs : EventArgs
        {
            public LongClickEventArgs(bool handled) => Handled = handled;

            public bool Handled { get; set; }
        }

        public class LayoutChangeEventArgs : EventArgs { }
    }

    public class ViewGroup : View
    {
        readonly List<View> children = new List<View>();

        public ViewGroup(Context context) : base(context) { }

        public ViewGroup(Context context, IAttributeSet attrs) : base(context) { }

        public int ChildCount => children.Count;

        public View GetChildAt(int index) => children[index];

        public IReadOnlyList<View> Children => children;

        /// <summary>
        /// A child that already has a parent is moved here. Android throws IllegalStateException
        /// instead, until the child is removed from its parent.
        /// </summary>
        public virtual void AddView(View child)
        {
            child.Parent?.RemoveView(child);
            children.Add(child);
            child.Parent = this;
            RaiseLayoutChange();
        }

        public virtual void RemoveView(View child)
        {
            if (children.Remove(child)) child.Parent = null;
        }

        public void RemoveAllViews()
        {
            foreach (var child in children.ToList()) RemoveView(child);
        }

        internal override View Find(int id) => base.Find(id) ?? children.Select(c => c.Find(id)).FirstOrDefault(v => v != null);

        public class LayoutParams
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public int Width { get; set; }
            public int Height { get; set; }
        }
    }

    /// <summary>Inflates a layout from Resources/layout, without bindings (the MvvmCross binding inflater adds those).</summary>
    public class LayoutInflater
    {
        readonly Context context;

        public LayoutInflater(Context context) => this.context = context;

        /// <summary>
        /// attachToRoot defaults to false here, and the inflated view is always returned. Android
        /// defaults it to root != null and returns root when attaching.
        /// </summary>
        public View Inflate(int resource, ViewGroup root, bool attachToRoot = false)
        {
            var view = StandIn.Inflater.Inflate(context, resource, null);
            if (root != null && attachToRoot) root.AddView(view);
            return view;
        }
    }

    public interface IMenuItemOnMenuItemClickListener
    {
        bool OnMenuItemClick(IMenuItem item);
    }

    public interface IMenuItem
    {
        int ItemId { get; }
        string TitleFormatted { get; }
        bool IsChecked { get; }
        bool IsVisible { get; }
        View ActionView { get; }
        IMenuItem SetChecked(bool check);
        IMenuItem SetCheckable(bool checkable);
        IMenuItem SetVisible(bool visible);
        IMenuItem SetTitle(string title);
        IMenuItem SetOnMenuItemClickListener(IMenuItemOnMenuItemClickListener listener);
    }

    public interface IMenu
    {
        int Size();
        IMenuItem GetItem(int index);
        IMenuItem FindItem(int id);
        IMenuItem Add(int groupId, int itemId, int order, string title);
        void Clear();
    }

    /// <summary>A menu item as read from Resources/menu; a click calls its listener.</summary>
    public class MenuItemImpl : IMenuItem
    {
        IMenuItemOnMenuItemClickListener listener;

        public int ItemId { get; set; }
        public string TitleFormatted { get; set; }
        public bool IsChecked { get; set; }
        public bool IsCheckable { get; set; }
        public bool IsVisible { get; set; } = true;
        public View ActionView { get; set; }

        public IMenuItem SetChecked(bool check) { IsChecked = check; return this; }
        public IMenuItem SetCheckable(bool checkable) { IsCheckable = checkable; return this; }
        public IMenuItem SetVisible(bool visible) { IsVisible = visible; return this; }
        public IMenuItem SetTitle(string title) { TitleFormatted = title; return this; }
        public IMenuItem SetOnMenuItemClickListener(IMenuItemOnMenuItemClickListener listener) { this.listener = listener; return this; }

        internal bool InvokeListener() => listener?.OnMenuItemClick(this) ?? false;
    }

    public class Menu : IMenu
    {
        internal List<MenuItemImpl> Items { get; } = new List<MenuItemImpl>();

        public int Size() => Items.Count;
        public IMenuItem GetItem(int index) => Items[index];
        public IMenuItem FindItem(int id) => Items.FirstOrDefault(i => i.ItemId == id);

        /// <summary>
        /// groupId and order are ignored, and items keep insertion order. Android sorts a menu's
        /// items by order.
        /// </summary>
        public IMenuItem Add(int groupId, int itemId, int order, string title)
        {
            var item = new MenuItemImpl { ItemId = itemId, TitleFormatted = title };
            Items.Add(item);
            return item;
        }

        public void Clear() => Items.Clear();
    }

    /// <summary>Reads Resources/menu/NAME.xml into a menu.</summary>
    public class MenuInflater
    {
        readonly Context context;

        public MenuInflater(Context context) => this.context = context;

        public void Inflate(int menuRes, IMenu menu) => StandIn.Inflater.InflateMenu(context, menuRes, menu);
    }
}

namespace Android.Views.InputMethods
{
    public enum ShowFlags { Implicit = 1, Forced = 2 }

    public enum HideSoftInputFlags { None = 0, ImplicitOnly = 1, NotAlways = 2 }

    public enum ImeAction { Unspecified = 0, None = 1, Go = 2, Search = 3, Send = 4, Next = 5, Done = 6 }

    /// <summary>The soft keyboard: it only records whether it is shown and for which view.</summary>
    public class InputMethodManager
    {
        public bool KeyboardShown { get; private set; }

        public bool ShowSoftInput(View view, ShowFlags flags) => KeyboardShown = true;

        /// <summary>
        /// This stub does nothing, so KeyboardShown does not change. Android shows the keyboard if
        /// it is hidden and hides it if it is shown.
        /// </summary>
        public void ToggleSoftInput(ShowFlags showFlags, HideSoftInputFlags hideFlags) { }

        public bool HideSoftInputFromWindow(object windowToken, int flags)
        {
            KeyboardShown = false;
            return true;
        }
    }
}

namespace Android.Widget
{
    using Android.Views;
    using Android.Views.InputMethods;

    public enum Orientation { Horizontal = 0, Vertical = 1 }

    public class TextView : View
    {
        string text = string.Empty;

        public TextView(Context context) : base(context) { }

        public TextView(Context context, IAttributeSet attrs) : base(context) { }

        public string Text
        {
            get => text;
            set
            {
                value ??= string.Empty;
                // Setting the same text again raises no TextChanged here. Android's setText
                // notifies text watchers on every call.
                if (text == value) return;
                text = value;
                TextChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public string Hint { get; set; }
        public string InputType { get; set; }
        /// <summary>The keyboard's action key as the layout names it (android:imeOptions, e.g. actionGo).</summary>
        public string ImeOptions { get; set; }
        public Typeface Typeface { get; set; }
        public float TextSize { get; set; }
        public int TextColor { get; private set; }

        public event EventHandler TextChanged;
        public event EventHandler<EditorActionEventArgs> EditorAction;

        public void SetTextColor(Color color) => TextColor = color.ToArgb();

        /// <summary>The keyboard's action key (Go, Done...) pressed in this field.</summary>
        public bool OnEditorAction(ImeAction action)
        {
            var args = new EditorActionEventArgs(action);
            EditorAction?.Invoke(this, args);
            return args.Handled;
        }

        public class EditorActionEventArgs : EventArgs
        {
            public EditorActionEventArgs(ImeAction actionId) => ActionId = actionId;

            public ImeAction ActionId { get; }
            public bool Handled { get; set; } = true;
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { }
    }

    public class CompoundButton : Button
    {
        bool isChecked;

        public CompoundButton(Context context) : base(context) { }

        public bool Checked
        {
            get => isChecked;
            set
            {
                if (isChecked == value) return;
                isChecked = value;
                CheckedChange?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler CheckedChange;

        public override bool PerformClick()
        {
            if (!Enabled) return false;
            Checked = !Checked;
            return base.PerformClick();
        }
    }

    public class CheckBox : CompoundButton
    {
        public CheckBox(Context context) : base(context) { }
    }

    public class Switch : CompoundButton
    {
        public Switch(Context context) : base(context) { }
    }

    public class ProgressBar : View
    {
        public ProgressBar(Context context) : base(context) { }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context) { }

        public ImageView(Context context, IAttributeSet attrs) : base(context) { }

        public ImageView(Context context, IAttributeSet attrs, int defStyle) : base(context) { }

        protected ImageView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        /// <summary>The drawable's resource id or the bitmap shown; 0/null is none.</summary>
        public int ImageResource { get; private set; }
        public Bitmap ImageBitmap { get; private set; }
        public int ColorFilter { get; private set; }

        public void SetImageResource(int resId) => (ImageResource, ImageBitmap) = (resId, null);

        public void SetImageBitmap(Bitmap bitmap) => (ImageResource, ImageBitmap) = (0, bitmap);

        public void SetColorFilter(Color color) => ColorFilter = color.ToArgb();

        protected virtual void OnDraw(Canvas canvas) { }
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context) : base(context) { }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }

        public Orientation Orientation { get; set; }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }

        public new class LayoutParams : ViewGroup.LayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
        }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context) { }
    }

    public class ScrollView : FrameLayout
    {
        public ScrollView(Context context) : base(context) { }
    }

    /// <summary>A list: one child view a item, made from the item template and bound to the item.</summary>
    public class ListView : ViewGroup
    {
        public ListView(Context context) : base(context) { }

        public event EventHandler<ItemClickEventArgs> ItemClick;
        public event EventHandler<ItemLongClickEventArgs> ItemLongClick;

        public virtual IList Items => Children.ToList();

        public virtual void PerformItemClick(int position) => ItemClick?.Invoke(this, new ItemClickEventArgs(position));

        public virtual void PerformItemLongClick(int position) => ItemLongClick?.Invoke(this, new ItemLongClickEventArgs(position));

        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(int position) => Position = position;

            public int Position { get; }
        }

        public class ItemLongClickEventArgs : EventArgs
        {
            public ItemLongClickEventArgs(int position) => Position = position;

            public int Position { get; }
            public bool Handled { get; set; } = true;
        }
    }
}

namespace Android.Webkit
{
    using Android.Views;

    public interface IWebResourceRequest
    {
        Android.Net.Uri Url { get; }
    }

    public class WebSettings
    {
        public enum PluginState { On, OnDemand, Off }

        public bool JavaScriptEnabled { get; set; }
        public PluginState Plugins { get; private set; }

        public void SetPluginState(PluginState state) => Plugins = state;
    }

    public class WebViewClient
    {
        public virtual bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request) => false;

        public virtual void OnPageFinished(WebView view, string url) { }
    }

    /// <summary>Shows no page; it records the address and reports the page finished, as a real
    /// web view does for any page, including an error page when the address cannot be reached.</summary>
    public class WebView : ViewGroup
    {
        WebViewClient client = new WebViewClient();

        public WebView(Context context) : base(context) { }

        public WebSettings Settings { get; } = new WebSettings();
        public string Url { get; private set; }

        public void SetWebViewClient(WebViewClient client) => this.client = client;

        public void LoadUrl(string url)
        {
            Url = url;
            StandIn.Device.Post(() => client.OnPageFinished(this, url));
        }
    }

    public class MimeTypeMap
    {
        public static MimeTypeMap Singleton { get; } = new MimeTypeMap();

        /// <summary>
        /// Path.GetExtension keeps any query or fragment, so a.jpg?x=1 gives jpg?x=1, and the
        /// result is lowercased. Android drops the query and fragment first and does not lowercase.
        /// </summary>
        public static string GetFileExtensionFromUrl(string url)
        {
            var extension = System.IO.Path.GetExtension(url ?? string.Empty);
            return string.IsNullOrEmpty(extension) ? string.Empty : extension.Substring(1).ToLowerInvariant();
        }

        public string GetMimeTypeFromExtension(string extension)
        {
            if (string.IsNullOrEmpty(extension)) return null;
            var type = MimeTypes.GetMimeType("file." + extension);
            return type == "application/octet-stream" ? null : type;
        }
    }
}
