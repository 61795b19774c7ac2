// Stand-in of the phone the app runs on: its UI thread, the app's resources (read from the app's
// Resources folder), the activity stack, dialogs, network, location, GPS and heading, and the
// device commands listed in the README. After each command it runs the app until it is idle and
// prints the screen.
using System;
using System.Collections.Generic;
using Stopwatch = System.Diagnostics.Stopwatch;
using DiagnosticListener = System.Diagnostics.DiagnosticListener;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Gms.Maps;
using Android.Support.Design.Widget;
using Android.Support.V4.Widget;
using Android.Views;
using Android.Widget;

namespace Android
{
    // The UI thread: one queue of work, the SynchronizationContext of the app's awaits.
    public class UiLoop : SynchronizationContext
    {
        readonly object gate = new object();
        readonly List<(long due, long seq, Action action)> queue = new List<(long, long, Action)>();
        readonly Stopwatch clock = Stopwatch.StartNew();
        readonly Thread thread;
        long seq, lastActivity;
        int operations, requests;
        bool running, stopped;

        public UiLoop()
        {
            thread = new Thread(Run) { IsBackground = true, Name = "main" };
            thread.Start();
            DiagnosticListener.AllListeners.Subscribe(new HttpWatch(this));
        }

        public Exception Crash { get; private set; }

        public override void Post(SendOrPostCallback d, object state) => Post(() => d(state));
        public override void Send(SendOrPostCallback d, object state) => Invoke(() => d(state));
        public override void OperationStarted() { lock (gate) { operations++; } }
        public override void OperationCompleted() { lock (gate) { operations--; lastActivity = clock.ElapsedMilliseconds; } }

        public void Post(Action action, long delayMillis = 0)
        {
            lock (gate)
            {
                queue.Add((clock.ElapsedMilliseconds + delayMillis, seq++, action));
                Monitor.PulseAll(gate);
            }
        }

        public void Remove(Action action)
        {
            lock (gate) { queue.RemoveAll(q => q.action == action); }
        }

        public void RunOnUiThread(Action action)
        {
            if (Thread.CurrentThread == thread) { action(); } else { Post(action); }
        }

        public void Invoke(Action action)
        {
            if (Thread.CurrentThread == thread) { action(); return; }
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(() => { try { action(); } catch (Exception e) { error = e; } finally { done.Set(); } });
                done.Wait();
            }
            if (error != null) { throw error; }
        }

        // Idle: no work ready, no await or request in flight, and nothing happened for quietMillis
        // (which lets the app's own timers fire); with delayed, no delayed work left either.
        public void WaitIdle(bool delayed, int quietMillis = 300)
        {
            var limit = clock.ElapsedMilliseconds + 60000;
            while (true)
            {
                lock (gate)
                {
                    long now = clock.ElapsedMilliseconds;
                    bool ready = queue.Any(q => q.due <= now) || running;
                    if (!ready && (!delayed || queue.Count == 0) && operations == 0 && requests == 0 && now - lastActivity >= quietMillis) { return; }
                    if (now > limit) { throw new TimeoutException("the app did not become idle"); }
                }
                Thread.Sleep(10);
            }
        }

        public void Stop()
        {
            lock (gate) { stopped = true; Monitor.PulseAll(gate); }
        }

        void Run()
        {
            SetSynchronizationContext(this);
            while (true)
            {
                Action action;
                lock (gate)
                {
                    while (true)
                    {
                        if (stopped) { return; }
                        long now = clock.ElapsedMilliseconds;
                        var next = queue.OrderBy(q => q.due).ThenBy(q => q.seq).FirstOrDefault();
                        if (next.action != null && next.due <= now)
                        {
                            queue.Remove(next);
                            action = next.action;
                            running = true;
                            break;
                        }
                        Monitor.Wait(gate, next.action == null ? 100 : (int)Math.Max(1, next.due - now));
                    }
                }
                // Tasks run in order of due time, then in posting order. A task's exception is
                // printed and kept in Crash (only the first one), and the loop goes on with the
                // next task, unlike Android, where an uncaught exception on the main thread ends
                // the app's process.
                try { action(); }
                catch (Exception e)
                {
                    Crash ??= e;
                    Console.Error.WriteLine("E/AndroidRuntime: FATAL EXCEPTION: main " + e);
                }
                finally
                {
                    lock (gate) { running = false; lastActivity = clock.ElapsedMilliseconds; }
                }
            }
        }

        // Counts the app's HTTP requests in flight, wherever they were started from.
        class HttpWatch : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
        {
            readonly UiLoop loop;

            public HttpWatch(UiLoop loop) { this.loop = loop; }

            public void OnNext(DiagnosticListener listener)
            {
                // Only requests reported through HttpClient's diagnostic listener are counted, so
                // network work done any other way does not stop the app from counting as idle.
                if (listener.Name == "HttpHandlerDiagnosticListener") { listener.Subscribe(this); }
            }

            public void OnNext(KeyValuePair<string, object> e)
            {
                lock (loop.gate)
                {
                    if (e.Key == "System.Net.Http.HttpRequestOut.Start") { loop.requests++; }
                    if (e.Key == "System.Net.Http.HttpRequestOut.Stop") { loop.requests--; }
                    loop.lastActivity = loop.clock.ElapsedMilliseconds;
                }
            }

            public void OnCompleted() { }
            public void OnError(Exception error) { }
        }
    }

    public class Device : IDisposable
    {
        public static Device Current { get; private set; }

        readonly string root;
        readonly Type resourceType;
        readonly Dictionary<int, (string kind, string name)> resources = new Dictionary<int, (string, string)>();
        readonly Dictionary<string, string> strings, colors;
        readonly List<Activity> stack = new List<Activity>();
        readonly List<Dialog> dialogs = new List<Dialog>();
        readonly Dictionary<Activity, View> focus = new Dictionary<Activity, View>();
        string otherApp;

        public Device(Assembly app, string language = "en", string dataDir = null)
        {
            Current = this;
            root = Path.GetDirectoryName(app.Location);
            Language = language;
            DataDir = dataDir ?? Directory.CreateTempSubdirectory("device").FullName;
            Directory.CreateDirectory(DataDir);
            App = app;
            // A new phone runs the app in a new process: its static fields start from their defaults.
            foreach (var field in app.GetTypes().Where(t => !t.IsGenericTypeDefinition).SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)))
            {
                // Every static field of the app that is neither const nor readonly is reset to
                // null or zero. Static readonly fields keep their values and static constructors
                // do not run again, unlike a real new process.
                if (!field.IsLiteral && !field.IsInitOnly) { field.SetValue(null, field.FieldType.IsValueType ? Activator.CreateInstance(field.FieldType) : null); }
            }
            resourceType = app.GetTypes().First(t => t.Name == "Resource" && t.IsClass && t.DeclaringType == null);
            foreach (var kind in resourceType.GetNestedTypes())
            {
                foreach (var field in kind.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.IsLiteral))
                {
                    resources[(int)field.GetValue(null)] = (kind.Name, field.Name);
                }
            }
            // Only values/strings.xml and values/colors.xml are read and qualified folders such as
            // values-pt are not. So the language changes the Locale but not which resource strings
            // appear, unlike Android, which picks the values folder that matches the locale.
            strings = Values("strings.xml");
            colors = Values("colors.xml");
            Resources.Configuration.Locale = new Java.Util.Locale(language);
            var manifest = XDocument.Load(Path.Combine(root, "Properties", "AndroidManifest.xml")).Root;
            Manifest = (manifest.Attribute("package")?.Value, Attr(manifest, "versionName"), Text(Attr(manifest.Element("application"), "label")));
            Loop = new UiLoop();
            Application.Context = new Application();
        }

        public Assembly App { get; }
        public UiLoop Loop { get; }
        public string Language { get; }
        public string DataDir { get; }
        public bool NetworkOn { get; set; } = true;
        public bool LocationOn { get; set; } = true;
        public double Latitude { get; private set; } = -23.6215;
        public double Longitude { get; private set; } = -46.7010;
        public float Heading { get; private set; }
        public string Toast { get; set; }
        public Android.Content.Res.Resources Resources { get; } = new Android.Content.Res.Resources();
        public (string Package, string VersionName, string Label) Manifest { get; }
        public Activity Top => stack.LastOrDefault();
        public event Action<double, double> GpsChanged;
        public event Action<float> HeadingChanged;

        public void Dispose()
        {
            Loop.Stop();
            if (Current == this) { Current = null; }
        }

        #region Resources

        Dictionary<string, string> Values(string file)
        {
            var path = Path.Combine(root, "Resources", "values", file);
            if (!File.Exists(path)) { return new Dictionary<string, string>(); }
            return XDocument.Load(path).Root.Elements().ToDictionary(e => e.Attribute("name").Value, e => e.Value);
        }

        static string Attr(XElement element, string name) => element?.Attributes().FirstOrDefault(a => a.Name.LocalName == name)?.Value;

        string Text(string value) => value != null && value.StartsWith("@string/") ? strings[value.Substring(8)] : value;

        public int IdOf(string kind, string name)
        {
            var field = resourceType.GetNestedType(kind)?.GetField(name);
            if (field == null) { throw new Android.Content.Res.Resources.NotFoundException("No resource " + kind + "." + name); }
            return (int)field.GetValue(null);
        }

        public string NameOf(int id) => resources.TryGetValue(id, out var r) ? r.name : id == Android.Resource.Id.Home ? "home" : id.ToString();

        // As on a phone: an id that names no resource of that kind, or whose file is missing, throws.
        public void CheckResource(int id, params string[] kinds)
        {
            if (id == Android.Resource.Id.Home || id == Android.Resource.Color.Transparent) { return; }
            var folders = new Dictionary<string, string> { ["Layout"] = "layout", ["Drawable"] = "drawable", ["Animation"] = "anim", ["Menu"] = "menu", ["String"] = "string", ["Color"] = "color" };
            if (resources.TryGetValue(id, out var r) && folders.TryGetValue(r.kind, out var folder) && kinds.Contains(folder))
            {
                bool found = folder == "string" ? strings.ContainsKey(r.name)
                    : folder == "color" ? colors.ContainsKey(r.name)
                    : Directory.Exists(Path.Combine(root, "Resources", folder)) && Directory.GetFiles(Path.Combine(root, "Resources", folder), r.name + ".*").Length > 0;
                if (found) { return; }
            }
            throw new Android.Content.Res.Resources.NotFoundException("Resource ID #0x" + id.ToString("x"));
        }

        public string GetString(int id)
        {
            CheckResource(id, "string");
            return strings[resources[id].name];
        }

        public View Inflate(Context context, int layout)
        {
            CheckResource(layout, "layout");
            var file = Directory.GetFiles(Path.Combine(root, "Resources", "layout"), resources[layout].name + ".*")[0];
            return Inflate(context, XDocument.Load(file).Root);
        }

        /// <summary>
        /// Only the id, visibility, text, hint, checked, headerLayout and menu attributes are
        /// applied, and all others are ignored, unlike Android's inflater. A tag is matched by its
        /// last dotted part against the View types of the stub assembly, so a tag with no such
        /// type, such as include, throws instead of being expanded.
        /// </summary>
        View Inflate(Context context, XElement element)
        {
            var typeName = element.Name.LocalName.Split('.').Last();
            var type = typeof(View).Assembly.GetTypes().FirstOrDefault(t => t.Name == typeName && typeof(View).IsAssignableFrom(t));
            if (type == null) { throw new InvalidOperationException("InflateException: Error inflating class " + element.Name.LocalName); }
            var view = (View)Activator.CreateInstance(type, context);
            var id = Attr(element, "id");
            if (id != null) { view.Id = IdOf("Id", id.Substring(id.IndexOf('/') + 1)); }
            var visibility = Attr(element, "visibility");
            if (visibility != null) { view.Visibility = visibility == "gone" ? ViewStates.Gone : visibility == "invisible" ? ViewStates.Invisible : ViewStates.Visible; }
            if (view is TextView textView)
            {
                textView.Text = Text(Attr(element, "text"));
                textView.Hint = Text(Attr(element, "hint"));
            }
            if (view is CheckBox checkBox) { checkBox.Checked = Attr(element, "checked") == "true"; }
            if (view is NavigationView navigation)
            {
                var header = Attr(element, "headerLayout");
                if (header != null)
                {
                    var headerView = Inflate(context, IdOf("Layout", header.Substring(8)));
                    navigation.Headers.Add(headerView);
                    navigation.AddView(headerView);
                }
                var menu = Attr(element, "menu");
                if (menu != null)
                {
                    var menuId = IdOf("Menu", menu.Substring(6));
                    CheckResource(menuId, "menu");
                    var file = Directory.GetFiles(Path.Combine(root, "Resources", "menu"), menu.Substring(6) + ".*")[0];
                    foreach (var item in XDocument.Load(file).Descendants().Where(e => e.Name.LocalName == "item"))
                    {
                        var itemId = Attr(item, "id");
                        navigation.Menu.Add(new MenuItem(IdOf("Id", itemId.Substring(itemId.IndexOf('/') + 1)), Text(Attr(item, "title"))));
                    }
                }
            }
            foreach (var child in element.Elements())
            {
                ((ViewGroup)view).AddView(Inflate(context, child));
            }
            return view;
        }

        #endregion

        #region Host

        public Java.Lang.Object GetSystemService(string name)
        {
            switch (name)
            {
                case Context.InputMethodService: return new Android.Views.InputMethods.InputMethodManager();
                case Context.ConnectivityService: return new Android.Net.ConnectivityManager();
                case Context.LocationService: return new Android.Locations.LocationManager();
                case Context.SensorService: return new Android.Hardware.SensorManager();
                default: return null;
            }
        }

        /// <summary>
        /// An intent with no component class is not resolved to any activity. It only records the
        /// other app now in front (its action, or the home screen) and pauses the top activity,
        /// which stays in the stack until back resumes it.
        /// </summary>
        public void StartActivity(Intent intent, Activity from, int requestCode)
        {
            Loop.Post(() =>
            {
                var top = Top;
                if (intent.Component == null)
                {
                    otherApp = intent.Categories.Contains(Intent.CategoryHome) ? "home screen" : intent.Action;
                    if (top != null && top.resumed) { top.PerformPause(); }
                    return;
                }
                otherApp = null;
                if ((intent.Flags & ActivityFlags.ClearTask) != 0)
                {
                    foreach (var activity in Enumerable.Reverse(stack.ToList())) { Destroy(activity); }
                    top = null;
                }
                if (top != null && top.resumed) { top.PerformPause(); }
                var started = (Activity)Activator.CreateInstance(intent.Component);
                started.Intent = intent;
                started.resultTo = from;
                started.requestCode = requestCode;
                stack.Add(started);
                started.PerformCreate();
                if (!started.finished) { started.PerformResume(); }
                // A NoHistory activity is destroyed only once another of the app's activities
                // starts over it. Leaving for another app through an intent with no component
                // keeps it, unlike Android, which also finishes such an activity when the user
                // leaves it that way.
                if (top != null && intent.Component.GetCustomAttribute<ActivityAttribute>() != null && top.GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory == true)
                {
                    Destroy(top);
                }
            });
        }

        void Destroy(Activity activity)
        {
            if (activity.resumed) { activity.PerformPause(); }
            activity.finished = true;
            stack.Remove(activity);
            // Dialogs of the destroyed activity are dropped from the list without Dismiss being
            // called on them.
            dialogs.RemoveAll(d => d.Context == activity);
        }

        public void Finish(Activity activity)
        {
            Loop.Post(() =>
            {
                if (activity.finished) { return; }
                bool wasTop = Top == activity;
                Destroy(activity);
                if (activity.resultTo != null && activity.requestCode >= 0 && !activity.resultTo.finished)
                {
                    activity.resultTo.PerformActivityResult(activity.requestCode, activity.resultCode, activity.resultData);
                }
                // The activity below is resumed only when the finished one was on top and no other
                // app is in front, and a stack left empty shows the home screen.
                if (wasTop && Top != null && !Top.resumed && otherApp == null) { Top.PerformResume(); }
                if (Top == null) { otherApp = "home screen"; }
            });
        }

        public void ShowDialog(Dialog dialog)
        {
            if (!dialogs.Contains(dialog)) { dialogs.Add(dialog); }
        }

        public void DismissDialog(Dialog dialog) => dialogs.Remove(dialog);

        public void Focus(View view)
        {
            var activity = Top;
            if (activity == null) { return; }
            focus.TryGetValue(activity, out var old);
            if (old == view) { return; }
            focus[activity] = view;
            old?.ChangeFocus(false);
            view.ChangeFocus(true);
        }

        public View FocusOf(Activity activity) => focus.TryGetValue(activity, out var view) ? view : null;

        #endregion

        #region Commands

        public const string Help = "screen | type <id> <text> | tap <id> | focus <id> | item <listId> <n> | menu <itemId> | home | back | marker <n> | info <n> | network on|off | location on|off | gps <lat> <lng> | heading <degrees> | wait <ms> | quit";

        // Starts the MainLauncher activity and shows its first screen (delayed work not yet run).
        public string Launch()
        {
            var launcher = App.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            StartActivity(new Intent(Application.Context, launcher), null, -1);
            Loop.WaitIdle(false);
            return Screen();
        }

        // Runs the app until it is idle, delayed work included, and shows the screen.
        public string Idle(int quietMillis = 300)
        {
            Loop.WaitIdle(true, quietMillis);
            return Screen();
        }

        public string Start()
        {
            Launch();
            return Idle();
        }

        public string Do(string command)
        {
            var words = command.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            string Arg(int i) => words.Length > i ? words[i] : throw new ArgumentException("usage: " + Help);
            double Number(int i) => double.Parse(Arg(i), CultureInfo.InvariantCulture);
            bool watched = false;
            switch (words.FirstOrDefault())
            {
                case "screen": break;
                case "type":
                    Loop.Invoke(() =>
                    {
                        var field = Find<TextView>(Arg(1));
                        field.Text = words.Length > 2 ? words[2] : string.Empty;
                        watched = field.WatchesText;
                    });
                    break;
                case "tap": Loop.Invoke(() => Find<View>(Arg(1)).PerformClick()); break;
                case "focus": Loop.Invoke(() => Focus(Find<View>(Arg(1)))); break;
                case "item": Loop.Invoke(() => { Find<ListView>(Arg(1)).PerformItemClick((int)Number(2)); }); break;
                case "menu": Loop.Invoke(() => { var nav = All(Top.content).OfType<NavigationView>().FirstOrDefault() ?? throw new ArgumentException("no menu on the screen"); nav.SelectItem(nav.Menu.FirstOrDefault(m => NameOf(m.ItemId) == Arg(1)) ?? throw new ArgumentException("no " + Arg(1) + " in the menu")); }); break;
                case "home": Loop.Invoke(() => Top.PerformOptionsItemSelected(new MenuItem(Android.Resource.Id.Home, "home"))); break;
                case "back": Loop.Invoke(Back); break;
                case "marker": Loop.Invoke(() => MapOnScreen().ShowInfoWindow((int)Number(1))); break;
                case "info": Loop.Invoke(() => MapOnScreen().ClickInfoWindow((int)Number(1))); break;
                case "network": NetworkOn = Arg(1) == "on"; break;
                case "location": LocationOn = Arg(1) == "on"; break;
                case "gps":
                    Latitude = Number(1);
                    Longitude = Number(2);
                    Loop.Post(() => GpsChanged?.Invoke(Latitude, Longitude));
                    break;
                case "heading":
                    Heading = (float)Number(1);
                    Loop.Post(() => HeadingChanged?.Invoke(Heading));
                    break;
                case "wait": Thread.Sleep((int)Number(1)); break;
                default: throw new ArgumentException("usage: " + Help);
            }
            // Typing into a field the app watches may start its own timers (a search waits for a pause).
            return Idle(watched ? 1500 : 300);
        }

        void Back()
        {
            var activity = Top;
            var dialog = dialogs.LastOrDefault(d => d.Context == activity);
            if (dialog != null) { dialog.Dismiss(); }
            else if (otherApp != null)
            {
                otherApp = null;
                if (activity != null && !activity.resumed) { activity.PerformResume(); }
            }
            else { activity?.OnBackPressed(); }
        }

        static IEnumerable<View> All(View view)
        {
            if (view == null || view.Visibility != ViewStates.Visible) { yield break; }
            if (view is NavigationView && !(view.Parent is DrawerLayout drawer && drawer.IsOpen) && !(view.Parent is DrawerLayout)) { yield break; }
            yield return view;
            if (view is ViewGroup group)
            {
                foreach (var child in group.Children.ToList().SelectMany(All)) { yield return child; }
            }
        }

        IEnumerable<View> OnScreen()
        {
            if (otherApp != null || Top == null) { return Enumerable.Empty<View>(); }
            var dialog = dialogs.LastOrDefault(d => d.Context == Top);
            if (dialog != null) { return All(dialog.Content); }
            var map = All(Top.content).OfType<MapView>().FirstOrDefault()?.Map;
            return (map?.InfoWindow != null ? All(map.InfoWindow) : Enumerable.Empty<View>()).Concat(All(Top.content));
        }

        T Find<T>(string name) where T : View
        {
            int id = resourceType.GetNestedType("Id").GetField(name) != null ? IdOf("Id", name) : throw new ArgumentException("no resource Id." + name);
            var view = OnScreen().FirstOrDefault(v => v.Id == id) ?? throw new ArgumentException("no " + name + " on the screen");
            return view as T ?? throw new ArgumentException(name + " is not a " + typeof(T).Name);
        }

        GoogleMap MapOnScreen() => OnScreen().OfType<MapView>().FirstOrDefault()?.Map ?? throw new ArgumentException("no map on the screen");

        #endregion

        #region Screen

        public string Screen()
        {
            var text = new StringBuilder();
            Loop.Invoke(() =>
            {
                if (Loop.Crash != null) { text.AppendLine("CRASH: " + Loop.Crash.GetType().Name + ": " + Loop.Crash.Message); }
                if (otherApp != null || Top == null) { text.AppendLine("[" + (otherApp ?? "home screen") + "]"); }
                else
                {
                    text.AppendLine("[" + Top.GetType().Name + "]" + (Top.Title != null ? " " + Top.Title : string.Empty));
                    Print(text, Top.content, 0);
                    foreach (var dialog in dialogs.Where(d => d.Context == Top))
                    {
                        text.AppendLine("[dialog]");
                        Print(text, dialog.Content, 1);
                    }
                }
                if (Toast != null) { text.AppendLine("[toast] " + Toast); Toast = null; }
            });
            return text.ToString();
        }

        void Print(StringBuilder text, View view, int depth)
        {
            if (view is NavigationView && view.Parent is DrawerLayout drawer && !drawer.IsOpen) { return; }
            var line = Describe(view);
            if (line != null) { text.Append(' ', depth * 2).AppendLine(line); depth++; }
            if (view.Visibility != ViewStates.Visible) { return; }
            if (view is ListView list)
            {
                var rows = list.Rows();
                for (int i = 0; i < rows.Count; i++)
                {
                    text.Append(' ', depth * 2).AppendLine("row " + i + ": " + string.Join(" | ", All(rows[i]).OfType<TextView>().Where(t => t.Text != string.Empty || t is CheckBox).Select(Cell)));
                }
            }
            if (view is MapView mapView)
            {
                var map = mapView.Map;
                var camera = map.CameraPosition;
                text.Append(' ', depth * 2).AppendLine(string.Format(CultureInfo.InvariantCulture, "camera {0:0.#####},{1:0.#####} zoom {2:0.#} bearing {3:0.#}", camera.Target.Latitude, camera.Target.Longitude, camera.Zoom, camera.Bearing));
                foreach (var marker in map.Markers)
                {
                    text.Append(' ', depth * 2).AppendLine(string.Format(CultureInfo.InvariantCulture, "marker {0} {1} {2:0.#####},{3:0.#####}", marker.Title, marker.HueName, marker.Position.Latitude, marker.Position.Longitude));
                }
                if (map.InfoWindow != null)
                {
                    text.Append(' ', depth * 2).AppendLine("[info window]");
                    Print(text, map.InfoWindow, depth + 1);
                }
            }
            if (view is ViewGroup group)
            {
                foreach (var child in group.Children.ToList()) { Print(text, child, depth); }
            }
            if (view is NavigationView navigation)
            {
                navigation.Menu.ForEach(item => text.Append(' ', depth * 2).AppendLine(NameOf(item.ItemId) + " MenuItem \"" + item.Title + "\""));
            }
        }

        static string Cell(TextView view)
        {
            var cell = view.Typeface?.IsBold == true ? "*" + view.Text + "*" : view.Text;
            return view is CheckBox checkBox ? ((checkBox.Checked ? "[x] " : "[ ] ") + cell).Trim() : cell;
        }

        string Describe(View view)
        {
            var parts = new List<string>();
            if (view.Id != 0) { parts.Add(NameOf(view.Id)); }
            if (view is TextView textView)
            {
                if (textView.Text != string.Empty) { parts.Add("\"" + Cell(textView) + "\""); }
                else if (view is CheckBox) { parts.Add(Cell(textView)); }
                if (!string.IsNullOrEmpty(textView.Hint)) { parts.Add("hint \"" + textView.Hint + "\""); }
            }
            if (view is Android.Webkit.WebView webView && webView.Url != null) { parts.Add("url " + webView.Url); }
            if (view is DrawerLayout drawerLayout && drawerLayout.IsOpen) { parts.Add("open"); }
            if (parts.Count == 0) { return null; }
            parts.Insert(1, view.GetType().Name);
            if (view.Visibility != ViewStates.Visible) { parts.Add(view.Visibility.ToString().ToLowerInvariant()); }
            return string.Join(" ", parts);
        }

        #endregion
    }
}
