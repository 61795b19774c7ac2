// Stand-in of Android's views and widgets (Android.Views, Android.Widget, Android.Webkit, the support
// Toolbar, DrawerLayout and NavigationView): plain objects holding what the app sets; no drawing.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

    public enum WindowFeatures { NoTitle = 1, CustomTitle = 7 }

    [Flags]
    public enum WindowManagerFlags { NotTouchable = 0x10 }

    public enum SoftInput { StateHidden = 2 }

    public interface IMenuItem
    {
        int ItemId { get; }
    }

    public class MenuItem : Java.Lang.Object, IMenuItem
    {
        public MenuItem(int itemId, string title) { ItemId = itemId; Title = title; }
        public int ItemId { get; }
        public string Title { get; }
    }

    public class View : Java.Lang.Object
    {
        class Token : IBinder { }

        public class FocusChangeEventArgs : EventArgs
        {
            public FocusChangeEventArgs(bool hasFocus) { HasFocus = hasFocus; }
            public bool HasFocus { get; }
        }

        public View(Context context) { Context = context; }

        public Context Context { get; }
        public int Id { get; set; }
        public ViewStates Visibility { get; set; }
        public ViewGroup Parent { get; internal set; }
        public ViewGroup.LayoutParams LayoutParameters { get; set; }
        public bool FocusableInTouchMode { get; set; }
        public bool Focusable { get; set; }
        public bool Clickable { get; set; }
        public Android.Content.Res.Resources Resources => Device.Current.Resources;
        public IBinder WindowToken { get; } = new Token();
        public Android.Views.Animations.Animation Animation { get; private set; }
        public int BackgroundResource { get; private set; }

        public event EventHandler Click;
        public event EventHandler<FocusChangeEventArgs> FocusChange;

        public virtual bool PerformClick()
        {
            Click?.Invoke(this, EventArgs.Empty);
            return Click != null;
        }

        internal void ChangeFocus(bool hasFocus) => FocusChange?.Invoke(this, new FocusChangeEventArgs(hasFocus));

        public bool RequestFocus()
        {
            // Always returns true, unlike Android, which returns false when the view cannot take
            // focus, for example when it is not focusable.
            Device.Current.Focus(this);
            return true;
        }

        public void SetBackgroundResource(int resid)
        {
            Device.Current.CheckResource(resid, "color", "drawable");
            BackgroundResource = resid;
        }

        public void StartAnimation(Android.Views.Animations.Animation animation) => Animation = animation;
        public void ClearAnimation() => Animation = null;

        public void BringToFront()
        {
            if (Parent != null) { Parent.Children.Remove(this); Parent.Children.Add(this); }
        }

        public virtual View FindViewById(int id) => Id == id ? this : null;

        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);
    }

    public class ViewGroup : View
    {
        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height) { Width = width; Height = height; }
            public int Width { get; }
            public int Height { get; }
        }

        public ViewGroup(Context context) : base(context) { }

        public List<View> Children { get; } = new List<View>();

        public void AddView(View child)
        {
            if (child.Parent != null) { throw new InvalidOperationException("IllegalStateException: The specified child already has a parent."); }
            child.Parent = this;
            Children.Add(child);
        }

        public void RemoveView(View child)
        {
            Children.Remove(child);
            child.Parent = null;
        }

        public override View FindViewById(int id) => base.FindViewById(id) ?? Children.ToList().Select(c => c.FindViewById(id)).FirstOrDefault(v => v != null);
    }

    public class Window : Java.Lang.Object
    {
        public WindowManagerFlags Flags { get; private set; }

        public void SetFlags(WindowManagerFlags flags, WindowManagerFlags mask) => Flags = (Flags & ~mask) | (flags & mask);
        public void ClearFlags(WindowManagerFlags flags) => Flags &= ~flags;
        /// <summary>
        /// Only checks that the value names a layout resource; the feature id is ignored and
        /// nothing is set on the window, unlike Android.
        /// </summary>
        public void SetFeatureInt(WindowFeatures featureId, int value) => Device.Current.CheckResource(value, "layout");
        /// <summary>
        /// Only checks the resource; no background is stored, unlike Android, which sets it on the
        /// window.
        /// </summary>
        public void SetBackgroundDrawableResource(int resid) => Device.Current.CheckResource(resid, "color", "drawable");
    }

    public class LayoutInflater : Java.Lang.Object
    {
        readonly Context context;

        public LayoutInflater(Context context) { this.context = context; }

        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var view = Device.Current.Inflate(context, resource);
            if (root != null && attachToRoot) { root.AddView(view); return root; }
            return view;
        }
    }
}

namespace Android.Views.Animations
{
    public enum Dimension { RelativeToSelf = 1 }

    public class Interpolator : Java.Lang.Object { }

    public class LinearInterpolator : Interpolator { }

    public class Animation : Java.Lang.Object
    {
        public const int Infinite = -1;

        public long Duration { get; set; }
        public bool FillAfter { get; set; }
        public int RepeatCount { get; set; }
        public Interpolator Interpolator { get; set; }
    }

    public class RotateAnimation : Animation
    {
        /// <summary>
        /// All arguments are ignored and no rotation is kept, unlike Android, which stores the
        /// angles and pivot.
        /// </summary>
        public RotateAnimation(float fromDegrees, float toDegrees, Dimension pivotXType, float pivotXValue, Dimension pivotYType, float pivotYValue) { }
    }
}

namespace Android.Views.InputMethods
{
    public enum HideSoftInputFlags { None = 0, NotAlways = 2 }

    public class InputMethodManager : Java.Lang.Object
    {
        /// <summary>
        /// Ignores the token and flags and hides nothing; it always reports true.
        /// </summary>
        public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags) => true;
    }
}

namespace Android.Widget
{
    using Android.Views;

    public enum LayoutRules { CenterInParent = 13 }

    public enum ToastLength { Short = 0, Long = 1 }

    public class TextView : View
    {
        string text = string.Empty;

        public TextView(Context context) : base(context) { }

        public string Text
        {
            get => text;
            set
            {
                text = value ?? string.Empty;
                AfterTextChanged?.Invoke(this, new Android.Text.AfterTextChangedEventArgs());
            }
        }

        public string Hint { get; set; }
        public Android.Graphics.Typeface Typeface { get; set; }

        public event EventHandler<Android.Text.AfterTextChangedEventArgs> AfterTextChanged;

        internal bool WatchesText => AfterTextChanged != null;

        public void SetText(int resid) => Text = Device.Current.GetString(resid);
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { }
    }

    public class CheckBox : Button
    {
        public CheckBox(Context context) : base(context) { }

        public bool Checked { get; set; }

        public override bool PerformClick()
        {
            Checked = !Checked;
            return base.PerformClick();
        }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context) { }

        /// <summary>
        /// Only checks the resource id; the image is not stored, unlike Android.
        /// </summary>
        public void SetImageResource(int resId) => Device.Current.CheckResource(resId, "drawable");
    }

    public class ProgressBar : View
    {
        public ProgressBar(Context context) : base(context) { }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }
    }

    public class ScrollView : FrameLayout
    {
        public ScrollView(Context context) : base(context) { }
    }

    public class RelativeLayout : ViewGroup
    {
        public new class LayoutParams : ViewGroup.LayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
            /// <summary>
            /// The rule is dropped, unlike Android, which records it in the params.
            /// </summary>
            public void AddRule(LayoutRules verb) { }
        }

        public RelativeLayout(Context context) : base(context) { }
    }

    public abstract class BaseAdapter : Java.Lang.Object
    {
        public abstract int Count { get; }
        public abstract long GetItemId(int position);
        public abstract View GetView(int position, View convertView, ViewGroup parent);
        /// <summary>
        /// Does nothing here, unlike Android, which refreshes attached views; a ListView's rows are
        /// rebuilt whenever Rows is called.
        /// </summary>
        public void NotifyDataSetChanged() { }
    }

    public abstract class BaseAdapter<T> : BaseAdapter
    {
        public abstract T this[int position] { get; }
    }

    public class AdapterView : ViewGroup
    {
        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(int position) { Position = position; }

            public int Position { get; }
        }

        public AdapterView(Context context) : base(context) { }

        public event EventHandler<ItemClickEventArgs> ItemClick;

        internal void PerformItemClick(int position) => ItemClick?.Invoke(this, new ItemClickEventArgs(position));
    }

    // Rows come from the adapter's GetView each time the list is laid out (shown).
    public class ListView : AdapterView
    {
        public ListView(Context context) : base(context) { }

        public BaseAdapter Adapter { get; set; }

        public List<View> Rows()
        {
            var rows = new List<View>();
            // Always passes null as convertView, so no row view is ever recycled, unlike Android's
            // list.
            for (int i = 0; Adapter != null && i < Adapter.Count; i++) { rows.Add(Adapter.GetView(i, null, this)); }
            return rows;
        }
    }

    public class Toast : Java.Lang.Object
    {
        string text;

        /// <summary>
        /// Context and duration are ignored; only the text is kept.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast { text = text };

        public void Show() => Device.Current.Toast = text;
    }
}

namespace Android.Webkit
{
    using Android.Views;

    public class WebViewClient : Java.Lang.Object
    {
        public virtual void OnPageFinished(WebView view, string url) { }
    }

    public class WebView : View
    {
        WebViewClient client = new WebViewClient();

        public WebView(Context context) : base(context) { }

        public string Url { get; private set; }

        public void SetWebViewClient(WebViewClient client) => this.client = client;

        public void LoadUrl(string url)
        {
            Url = url;
            // Nothing is loaded; only OnPageFinished is posted to the loop, unlike Android, which
            // fetches the page first.
            Device.Current.Loop.Post(() => client.OnPageFinished(this, url));
        }
    }
}

namespace Android.Support.V7.Widget
{
    public class Toolbar : Android.Views.ViewGroup
    {
        public Toolbar(Context context) : base(context) { }
    }
}

namespace Android.Support.V4.Widget
{
    public class DrawerLayout : Android.Views.ViewGroup
    {
        public interface IDrawerListener { }

        public DrawerLayout(Context context) : base(context) { }

        public bool IsOpen { get; set; }

        /// <summary>
        /// The listener is dropped and never called, unlike Android.
        /// </summary>
        public void AddDrawerListener(IDrawerListener listener) { }
        public void RemoveDrawerListener(IDrawerListener listener) { }
        public void CloseDrawers() => IsOpen = false;
    }
}

namespace Android.Support.V4.Content
{
    public static class ContextCompat { }
}

namespace Android.Support.Design.Widget
{
    using Android.Views;

    public class NavigationView : Android.Widget.FrameLayout
    {
        public class NavigationItemSelectedEventArgs : EventArgs
        {
            public NavigationItemSelectedEventArgs(IMenuItem menuItem) { MenuItem = menuItem; }
            public IMenuItem MenuItem { get; }
        }

        public NavigationView(Context context) : base(context) { }

        public List<View> Headers { get; } = new List<View>();
        public List<MenuItem> Menu { get; } = new List<MenuItem>();

        public event EventHandler<NavigationItemSelectedEventArgs> NavigationItemSelected;

        public View GetHeaderView(int index) => Headers[index];

        internal void SelectItem(MenuItem item) => NavigationItemSelected?.Invoke(this, new NavigationItemSelectedEventArgs(item));
    }
}
