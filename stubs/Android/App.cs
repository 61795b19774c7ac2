// Stand-in of Android's activities, dialogs and support fragments (Android.App, Android.Support.V4.App,
// Android.Support.V7.App): the lifecycle calls a phone makes, run by the Device on its UI thread.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Views;

namespace Android.App
{
    public enum Result { Canceled = 0, Ok = -1 }

    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public string Name { get; set; }
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
        public SoftInput WindowSoftInputMode { get; set; }
    }

    public class Application : Context
    {
        public static Context Context { get; internal set; }
    }

    public class Activity : Context
    {
        internal ViewGroup content;
        internal Activity resultTo;
        internal int requestCode = -1;
        internal Result resultCode = Result.Canceled;
        internal Intent resultData;
        internal bool resumed, finished;

        public Intent Intent { get; internal set; }
        public Window Window { get; } = new Window();
        public View CurrentFocus => Device.Current.FocusOf(this);
        public string Title { get; private set; }

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        public virtual void OnCreate(Bundle savedInstanceState, PersistableBundle persistentState) => OnCreate(savedInstanceState);
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
        public virtual void OnConfigurationChanged(Android.Content.Res.Configuration newConfig) { }
        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;

        public virtual void OnBackPressed() => Finish();

        internal void PerformCreate() => OnCreate(null);
        internal virtual void PerformResume() { resumed = true; OnResume(); }
        internal virtual void PerformPause() { resumed = false; OnPause(); }
        internal void PerformActivityResult(int code, Result result, Intent data) => OnActivityResult(code, result, data);
        internal virtual bool PerformOptionsItemSelected(IMenuItem item) => OnOptionsItemSelected(item);

        public void SetContentView(int layoutResID)
        {
            content = new Android.Widget.FrameLayout(this);
            content.AddView(LayoutInflater.Inflate(layoutResID, null));
        }

        public void AddContentView(View view, ViewGroup.LayoutParams parameters)
        {
            view.LayoutParameters = parameters;
            content.AddView(view);
        }

        public View FindViewById(int id) => content?.FindViewById(id);
        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);

        /// <summary>
        /// Always true here and never throws; Android returns false for a feature it does not
        /// support and throws if called after the content view is set.
        /// </summary>
        public bool RequestWindowFeature(WindowFeatures featureId) => true;
        public void SetTitle(int titleId) => Title = Device.Current.GetString(titleId);

        public void RunOnUiThread(Action action) => Device.Current.Loop.RunOnUiThread(action);

        public void StartActivityForResult(Intent intent, int requestCode) => Device.Current.StartActivity(intent, this, requestCode);

        public void SetResult(Result resultCode, Intent data)
        {
            this.resultCode = resultCode;
            resultData = data;
        }

        public virtual void Finish() => Device.Current.Finish(this);

        /// <summary>
        /// Only checks that both ids are anim resources, and no animation runs; Android plays them
        /// on the next transition.
        /// </summary>
        public void OverridePendingTransition(int enterAnim, int exitAnim)
        {
            Device.Current.CheckResource(enterAnim, "anim");
            Device.Current.CheckResource(exitAnim, "anim");
        }
    }

    public class Dialog : Java.Lang.Object
    {
        bool created;

        public Dialog(Context context) { Context = context; }

        public Context Context { get; }
        public Window Window { get; } = new Window();
        public View Content { get; private set; }

        protected virtual void OnCreate(Bundle savedInstanceState) { }

        /// <summary>
        /// Always true, as in the activity version; the feature id is never looked at.
        /// </summary>
        public bool RequestWindowFeature(int featureId) => true;
        public void SetContentView(int layoutResID) => Content = new LayoutInflater(Context).Inflate(layoutResID, null);
        public View FindViewById(int id) => Content?.FindViewById(id);
        /// <summary>
        /// Empty here, so the setting has no effect; on Android, with true, a touch outside the
        /// window cancels the dialog.
        /// </summary>
        public void SetCanceledOnTouchOutside(bool cancel) { }

        public void Show()
        {
            if (!created) { created = true; OnCreate(null); }
            Device.Current.ShowDialog(this);
        }

        public void Dismiss() => Device.Current.DismissDialog(this);
    }

    public class AlertDialog : Dialog
    {
        public AlertDialog(Context context) : base(context) { }
    }
}

namespace Android.Support.V4.App
{
    using Android.App;

    public class Fragment : Java.Lang.Object
    {
        internal bool created, resumed;
        FragmentManager childFragmentManager;

        public FragmentActivity Activity { get; internal set; }
        public Context Context => Activity;
        public Android.Content.Res.Resources Resources => Activity.Resources;
        public Bundle Arguments { get; set; }
        public FragmentManager FragmentManager { get; internal set; }
        public FragmentManager ChildFragmentManager => childFragmentManager ??= new FragmentManager(this);
        public bool IsAdded { get; internal set; }
        public bool IsVisible => IsAdded && View?.Parent != null && View.Visibility == ViewStates.Visible;
        public bool HasOptionsMenu { get; set; }
        public View View { get; internal set; }

        public virtual void OnCreate(Bundle savedInstanceState) { }
        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
        public virtual void OnActivityCreated(Bundle savedInstanceState) { }
        public virtual void OnResume() { }
        public virtual void OnPause() { }
        public virtual void OnDestroy() { }
        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;

        public void StartActivity(Intent intent) => Activity.StartActivity(intent);
        public void StartActivityForResult(Intent intent, int requestCode) => Activity.StartActivityForResult(intent, requestCode);
    }

    public class FragmentActivity : Activity
    {
        FragmentManager supportFragmentManager;

        public FragmentManager SupportFragmentManager => supportFragmentManager ??= new FragmentManager(this);

        public override void OnBackPressed()
        {
            if (!SupportFragmentManager.PopBackStackImmediate()) { Finish(); }
        }

        internal override void PerformResume()
        {
            base.PerformResume();
            SupportFragmentManager.Dispatch(f => { f.resumed = true; f.OnResume(); });
        }

        internal override void PerformPause()
        {
            SupportFragmentManager.Dispatch(f => { f.resumed = false; f.OnPause(); });
            base.PerformPause();
        }

        // As a phone does: the activity first, then the fragments that have an options menu.
        internal override bool PerformOptionsItemSelected(IMenuItem item)
        {
            return base.PerformOptionsItemSelected(item)
                || SupportFragmentManager.Added.Where(f => f.HasOptionsMenu).Any(f => f.OnOptionsItemSelected(item));
        }
    }

    public class FragmentTransaction : Java.Lang.Object
    {
        readonly FragmentManager manager;
        internal readonly List<(int container, Fragment fragment, string tag)> replaces = new List<(int, Fragment, string)>();
        internal bool addToBackStack;
        internal string name;

        internal FragmentTransaction(FragmentManager manager) { this.manager = manager; }

        public FragmentTransaction Replace(int containerViewId, Fragment fragment) => Replace(containerViewId, fragment, null);

        public FragmentTransaction Replace(int containerViewId, Fragment fragment, string tag)
        {
            replaces.Add((containerViewId, fragment, tag));
            return this;
        }

        public FragmentTransaction AddToBackStack(string name)
        {
            addToBackStack = true;
            this.name = name;
            return this;
        }

        /// <summary>
        /// Always returns 0, whereas Android returns the back stack entry's id when AddToBackStack
        /// was called and a negative number otherwise.
        /// </summary>
        public int Commit()
        {
            manager.Enqueue(this);
            return 0;
        }
    }

    public class FragmentManager : Java.Lang.Object
    {
        class Op
        {
            public int Container;
            public (Fragment fragment, string tag) Added;
            public List<(Fragment fragment, string tag)> Removed;
        }

        class BackStackEntry
        {
            public string Name;
            public List<Op> Ops;
        }

        readonly FragmentActivity activity;
        readonly Fragment parent;
        readonly List<(Fragment fragment, int container, string tag)> added = new List<(Fragment, int, string)>();
        readonly List<BackStackEntry> backStack = new List<BackStackEntry>();
        readonly List<FragmentTransaction> pending = new List<FragmentTransaction>();

        internal FragmentManager(FragmentActivity activity) { this.activity = activity; }
        internal FragmentManager(Fragment parent) { this.parent = parent; }

        FragmentActivity Host => activity ?? parent.Activity;
        internal IEnumerable<Fragment> Added => added.Select(a => a.fragment).ToList();

        public int BackStackEntryCount => backStack.Count;

        public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);

        // The added fragments first, then those kept by the back stack.
        public Fragment FindFragmentByTag(string tag) => added.Select(a => (a.fragment, a.tag))
            .Concat(backStack.SelectMany(e => e.Ops).SelectMany(o => o.Removed))
            .Where(a => a.tag == tag).Select(a => a.fragment).FirstOrDefault();
        public Fragment FindFragmentById(int id) => added.Where(a => a.container == id).Select(a => a.fragment).FirstOrDefault();

        internal void Dispatch(Action<Fragment> action)
        {
            foreach (var fragment in Added) { action(fragment); }
        }

        internal void Enqueue(FragmentTransaction transaction)
        {
            pending.Add(transaction);
            Device.Current.Loop.Post(ExecutePendingTransactions);
        }

        void ExecutePendingTransactions()
        {
            while (pending.Count > 0)
            {
                var transaction = pending[0];
                pending.RemoveAt(0);
                var ops = transaction.replaces.Select(r => new Op
                {
                    Container = r.container,
                    Added = (r.fragment, r.tag),
                    Removed = added.Where(a => a.container == r.container).Select(a => (a.fragment, a.tag)).ToList()
                }).ToList();
                foreach (var op in ops)
                {
                    op.Removed.ForEach(r => Remove(r.fragment));
                    Add(op.Added.fragment, op.Container, op.Added.tag);
                }
                if (transaction.addToBackStack) { backStack.Add(new BackStackEntry { Name = transaction.name, Ops = ops }); }
            }
        }

        ViewGroup Container(int id) => (ViewGroup)(parent != null ? parent.View.FindViewById(id) : activity.FindViewById(id));

        void Add(Fragment fragment, int container, string tag)
        {
            added.Add((fragment, container, tag));
            fragment.Activity = Host;
            fragment.FragmentManager = this;
            fragment.IsAdded = true;
            if (!fragment.created) { fragment.created = true; fragment.OnCreate(null); }
            var group = Container(container);
            fragment.View = fragment.OnCreateView(Host.LayoutInflater, group, null);
            if (fragment.View != null) { group.AddView(fragment.View); }
            fragment.OnActivityCreated(null);
            if (Host.resumed) { fragment.resumed = true; fragment.OnResume(); }
        }

        /// <summary>
        /// Only pauses the fragment and detaches its view, and OnDestroy is never called here.
        /// Android destroys a removed fragment's view, and the fragment as well unless the back
        /// stack keeps it.
        /// </summary>
        void Remove(Fragment fragment)
        {
            if (fragment.resumed) { fragment.resumed = false; fragment.OnPause(); }
            added.RemoveAll(a => a.fragment == fragment);
            fragment.IsAdded = false;
            fragment.View?.Parent?.RemoveView(fragment.View);
        }

        void Pop()
        {
            var entry = backStack[backStack.Count - 1];
            backStack.RemoveAt(backStack.Count - 1);
            foreach (var op in Enumerable.Reverse(entry.Ops))
            {
                Remove(op.Added.fragment);
                op.Removed.ForEach(r => Add(r.fragment, op.Container, r.tag));
            }
        }

        internal bool PopBackStackImmediate()
        {
            ExecutePendingTransactions();
            if (backStack.Count == 0) { return false; }
            Pop();
            return true;
        }

        // Pops every entry above the newest one of that name (flags 0: not inclusive).
        public bool PopBackStackImmediate(string name, int flags)
        {
            ExecutePendingTransactions();
            int index = backStack.FindLastIndex(e => e.Name == name);
            // flags is never read, so Android's inclusive flag (1), which also pops the named
            // entry, changes nothing here.
            if (index < 0 || index == backStack.Count - 1) { return false; }
            while (backStack.Count - 1 > index) { Pop(); }
            return true;
        }

        public void PopBackStack() => Device.Current.Loop.Post(() => PopBackStackImmediate());
    }
}

namespace Android.Support.V7.App
{
    using Android.Support.V4.Widget;
    using Android.Support.V7.Widget;

    public class ActionBar : Java.Lang.Object
    {
        public bool DisplayShowTitleEnabled { get; private set; }
        public bool DisplayHomeAsUpEnabled { get; private set; }

        public void SetDisplayShowTitleEnabled(bool showTitle) => DisplayShowTitleEnabled = showTitle;
        public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp) => DisplayHomeAsUpEnabled = showHomeAsUp;
    }

    public class AppCompatActivity : Android.Support.V4.App.FragmentActivity
    {
        public ActionBar SupportActionBar { get; private set; }

        /// <summary>
        /// The toolbar is ignored and a fresh ActionBar only records two flags, whereas Android
        /// makes the given toolbar act as the action bar.
        /// </summary>
        public void SetSupportActionBar(Toolbar toolbar) => SupportActionBar = new ActionBar();
    }

    public class AlertDialog : Android.App.Dialog
    {
        public AlertDialog(Context context) : base(context) { }
    }

    // The drawer button: the toolbar's home item opens or closes the drawer.
    public class ActionBarDrawerToggle : Java.Lang.Object, DrawerLayout.IDrawerListener
    {
        readonly DrawerLayout drawerLayout;

        /// <summary>
        /// The activity and toolbar are unused; only the two description ids are checked to be
        /// string resources.
        /// </summary>
        public ActionBarDrawerToggle(Android.App.Activity activity, DrawerLayout drawerLayout, Toolbar toolbar, int openDrawerContentDescRes, int closeDrawerContentDescRes)
        {
            this.drawerLayout = drawerLayout;
            Device.Current.CheckResource(openDrawerContentDescRes, "string");
            Device.Current.CheckResource(closeDrawerContentDescRes, "string");
        }

        /// <summary>
        /// Empty here; Android updates the drawer indicator to match whether the drawer is open.
        /// </summary>
        public void SyncState() { }

        public bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId != Android.Resource.Id.Home) { return false; }
            drawerLayout.IsOpen = !drawerLayout.IsOpen;
            return true;
        }
    }
}
