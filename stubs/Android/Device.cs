// Stand-in for the phone itself: the Device runs the app's UI thread and activity stack, starts the
// app as Android does and lets a person or a test see the screen as text and act on it.
//
// Public API (namespace StandIn):
//   new Device(string dataFolder, IDictionary<string, string> settings = null)
//       A phone with that data folder (StandIn.Phone.DataFolder); the settings are stored in the app's
//       settings file before anything starts. Starts the UI thread; sets Phone.MainThread to post
//       to it (inline when already on it). Device.Current is the last one made.
//   void Start(Type applicationType)         creates the Application (e.g. MainApplication), calls
//       OnCreate, then starts the activity AndroidManifest.xml marks as launcher; waits until idle.
//   string Screen()                          the screen as text: "== View: title", the visible views
//       in layout order ("id Kind "text" [x] (hint)", lists with their items), options menu, drawer
//       menu, the open question ("? kind: text [1) option ...]"), new Phone.Shown items, "(loading)".
//   void Type(string id, string text)        sets a field's text (a search view's query, the schedule's date)
//   void Tap(string id) / LongTap(string id) taps a view by id name (or, without id, by kind, e.g. SfSchedule)
//   void Enter(string id)                    presses the keyboard's action key (the layout's imeOptions, else Done) in a field
//   void Item(string id, int index)          taps item index (from 0) of a list, tab bar or schedule
//   void Menu(string id)                     picks an options menu item or a drawer menu item by id name
//   void Back()                              the back key
//   void Answer(string text)                 answers the open question (an option by text or number from 1)
//   string Do(string command)                one example command: type ID TEXT | tap ID | longtap ID |
//       enter ID | item ID N | menu ID | back | answer TEXT; returns an error text or null
//   bool WaitIdle(int timeoutMs = 20000)     waits until the UI thread's queue is empty and no started
//       work is pending (or it waits on a question) for a short quiet period; false on timeout
//   void Run(Action action) / T Run<T>(Func<T> func)  runs on the UI thread and waits
//   static void Post(Action action)          queues work on the current Device's UI thread
//   Activity TopActivity; IReadOnlyList<Activity> Activities; T Find<T>(string id) where T : View
//   List<string> Errors                      faults thrown on the UI thread (also written to stderr)
//   void Dispose()                           finishes the activities and stops the UI thread
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Stopwatch = System.Diagnostics.Stopwatch;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.DrawerLayout.Widget;
using Com.Syncfusion.Schedule;
using Google.Android.Material.Navigation;
using Google.Android.Material.Tabs;

namespace StandIn
{
    public sealed class Device : IDisposable
    {
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        readonly Thread thread;
        readonly UiContext context;
        readonly List<Activity> activities = new List<Activity>();
        int shownPrinted;
        int busy;
        long lastChange = Stopwatch.GetTimestamp();

        public static Device Current { get; private set; }

        public List<string> Errors { get; } = new List<string>();

        public Device(string dataFolder, IDictionary<string, string> settings = null)
        {
            Phone.Reset();
            Phone.DataFolder = dataFolder;
            foreach (var setting in settings ?? new Dictionary<string, string>())
            {
                Plugin.Settings.CrossSettings.Current.AddOrUpdateValue(setting.Key, setting.Value);
            }
            context = new UiContext(this);
            thread = new Thread(Loop) { IsBackground = true, Name = "UI thread" };
            thread.Start();
            Current = this;
            Phone.MainThread = RunOnUi;
            Phone.Changed += Touch;
        }

        public IReadOnlyList<Activity> Activities { get { lock (activities) return activities.ToList(); } }

        public Activity TopActivity { get { lock (activities) return activities.LastOrDefault(a => !a.IsFinishing); } }

        public bool IsUiThread => Thread.CurrentThread == thread;

        /// <summary>Queues work on the current Device's UI thread; without a Device it runs at once.</summary>
        public static void Post(Action action)
        {
            if (Current == null) action();
            else Current.Enqueue(action);
        }

        /// <summary>Runs inline on the UI thread, else queues it there.</summary>
        public static void RunOnUi(Action action)
        {
            if (Current == null || Current.IsUiThread) action();
            else Current.Enqueue(action);
        }

        void Enqueue(Action action)
        {
            Touch();
            if (!queue.IsAddingCompleted) queue.Add(action);
        }

        void Touch() => Interlocked.Exchange(ref lastChange, Stopwatch.GetTimestamp());

        void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(context);
            foreach (var action in queue.GetConsumingEnumerable())
            {
                Interlocked.Increment(ref busy);
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    lock (Errors) Errors.Add(e.ToString());
                    Console.Error.WriteLine("UI thread: " + e);
                }
                finally
                {
                    Interlocked.Decrement(ref busy);
                    Touch();
                }
            }
        }

        public void Run(Action action) => Run<object>(() => { action(); return null; });

        public T Run<T>(Func<T> func)
        {
            if (IsUiThread) return func();
            var done = new TaskCompletionSourceOf<T>();
            Enqueue(() =>
            {
                try { done.Result = func(); }
                catch (Exception e) { done.Error = e; }
                done.Set();
            });
            done.Wait();
            if (done.Error != null) throw new InvalidOperationException(done.Error.Message, done.Error);
            return done.Result;
        }

        class TaskCompletionSourceOf<T> : ManualResetEventSlim
        {
            public T Result;
            public Exception Error;
        }

        /// <summary>Waits until the UI queue is empty and no started work or server request is pending, unless that work waits on a question.</summary>
        public bool WaitIdle(int timeoutMs = 20000)
        {
            var deadline = Stopwatch.GetTimestamp() + timeoutMs * Stopwatch.Frequency / 1000;
            while (Stopwatch.GetTimestamp() < deadline)
            {
                Thread.Sleep(20);
                var quiet = (Stopwatch.GetTimestamp() - Interlocked.Read(ref lastChange)) * 1000 / Stopwatch.Frequency;
                var settled = (context.Pending == 0 && !Phone.Loading && Phone.Requests == 0) || Phone.Pending != null;
                if (queue.Count == 0 && busy == 0 && ((settled && quiet >= 300) || quiet >= 3000)) return true;
            }
            return false;
        }

        /// <summary>Starts the app as Android does: the Application first, then the launcher activity of the manifest.</summary>
        public void Start(Type applicationType)
        {
            Res.Load(applicationType.Assembly);
            var launcher = Res.Manifest?.Descendants("activity")
                .FirstOrDefault(a => a.Descendants("category").Any(c => (string)c.Attribute(Inflater.AndroidNs + "name") == Intent.CategoryLauncher))
                ?? throw new InvalidOperationException("The manifest marks no launcher activity");
            var launcherName = (string)launcher.Attribute(Inflater.AndroidNs + "name");
            var launcherType = applicationType.Assembly.GetTypes().First(t => t.FullName == launcherName || t.Name == launcherName.TrimStart('.'));
            Run(() =>
            {
                var application = (Application)Activator.CreateInstance(applicationType);
                Application.Context = application;
                application.OnCreate();
                StartActivity(new Intent(application, launcherType) { Action = Intent.ActionMain }, null);
            });
            WaitIdle();
        }

        static IEnumerable<Application.IActivityLifecycleCallbacks> Callbacks => (Application.Context as Application)?.Callbacks.ToList() ?? new List<Application.IActivityLifecycleCallbacks>();

        /// <summary>Starts an activity of the app (on the UI thread), or shows an intent to another app as opened.</summary>
        public void StartActivity(Intent intent, Activity from)
        {
            if (intent.Component == null)
            {
                Phone.Show("opened: " + intent);
                return;
            }
            var previous = TopActivity;
            if (previous != null) Pause(previous);
            var activity = (Activity)Activator.CreateInstance(intent.Component);
            activity.Intent = intent;
            lock (activities) activities.Add(activity);
            activity.PerformCreate(null);
            foreach (var callback in Callbacks) callback.OnActivityCreated(activity, null);
            activity.PerformStart();
            (activity as AndroidX.Fragment.App.FragmentActivity)?.MoveFragments(2);
            Resume(activity);
            List<Activity> below;
            lock (activities) below = activities.Where(a => a != activity && !a.IsDestroyed).ToList();
            var clear = intent.Flags.HasFlag(ActivityFlags.ClearTask);
            foreach (var old in below)
            {
                if (old == previous || clear) Stop(old);
                if (clear || (old == previous && NoHistory(old))) Destroy(old);
            }
        }

        static bool NoHistory(Activity activity)
            => activity.GetType().GetCustomAttributes(typeof(ActivityAttribute), true).OfType<ActivityAttribute>().Any(a => a.NoHistory);

        /// <summary>Finishes an activity; the one below comes back when the top one goes.</summary>
        public void Finish(Activity activity)
        {
            if (activity.IsFinishing) return;
            activity.IsFinishing = true;
            Post(() =>
            {
                var wasTop = activity.IsResumed;
                Pause(activity);
                if (wasTop && TopActivity is Activity below)
                {
                    below.PerformActivityResult(0, activity.ResultCode, activity.ResultData);
                    if (!below.IsResumed) { below.PerformStart(); (below as AndroidX.Fragment.App.FragmentActivity)?.MoveFragments(2); Resume(below); }
                }
                Stop(activity);
                Destroy(activity);
            });
        }

        void Resume(Activity activity)
        {
            activity.PerformResume();
            activity.IsResumed = true;
            activity.Stopped = false;
            (activity as AndroidX.Fragment.App.FragmentActivity)?.MoveFragments(3);
            foreach (var callback in Callbacks) callback.OnActivityResumed(activity);
            BuildOptionsMenu(activity);
        }

        void Pause(Activity activity)
        {
            if (!activity.IsResumed) return;
            (activity as AndroidX.Fragment.App.FragmentActivity)?.MoveFragments(2);
            activity.PerformPause();
            activity.IsResumed = false;
            foreach (var callback in Callbacks) callback.OnActivityPaused(activity);
        }

        void Stop(Activity activity)
        {
            if (activity.IsDestroyed || activity.Stopped) return;
            (activity as AndroidX.Fragment.App.FragmentActivity)?.MoveFragments(1);
            activity.PerformStop();
            activity.Stopped = true;
        }

        void Destroy(Activity activity)
        {
            if (activity.IsDestroyed) return;
            activity.IsFinishing = true;
            Stop(activity);
            (activity as AndroidX.Fragment.App.FragmentActivity)?.MoveFragments(0);
            activity.PerformDestroy();
            activity.IsDestroyed = true;
            lock (activities) activities.Remove(activity);
            foreach (var callback in Callbacks) callback.OnActivityDestroyed(activity);
        }

        public void BuildOptionsMenu(Activity activity)
        {
            if (activity.IsDestroyed) return;
            var menu = new Android.Views.Menu();
            activity.BuildOptionsMenu(menu);
            activity.OptionsMenu = menu;
        }

        // ---- the screen as text ----

        public string Screen() => Run(() =>
        {
            var text = new StringBuilder();
            var top = TopActivity;
            if (top == null) text.AppendLine("== (no app on screen)");
            else
            {
                var title = (top as AppCompatActivity)?.SupportToolbar?.Title ?? top.Title;
                text.AppendLine($"== {top.GetType().Name}{(string.IsNullOrEmpty(title) ? "" : ": " + title)}");
                if (top.ContentView != null) Describe(top.ContentView, text);
                var items = (top.OptionsMenu as Android.Views.Menu)?.Items.Where(i => i.IsVisible).ToList();
                if (items?.Count > 0) text.AppendLine("options menu: " + string.Join(", ", items.Select(MenuText)));
            }
            if (Phone.Loading) text.AppendLine("(loading)");
            List<string> shown;
            lock (Phone.Shown) { shown = Phone.Shown.Skip(shownPrinted).ToList(); shownPrinted = Phone.Shown.Count; }
            shown.ForEach(s => text.AppendLine("shown: " + s));
            lock (Errors) { Errors.ForEach(e => text.AppendLine("! crash: " + e.Split('\n')[0])); Errors.Clear(); }
            if (Phone.Pending is Question question)
            {
                text.AppendLine($"? {question.Kind}: {question.Text.Replace("\n", " / ")}" + string.Concat(question.Options.Select((o, i) => $" [{i + 1}) {o}]")));
            }
            return text.ToString();
        });

        static string MenuText(IMenuItem item) => $"{Res.NameOf(item.ItemId)}{(string.IsNullOrEmpty(item.TitleFormatted) ? "" : " \"" + item.TitleFormatted + "\"")}{(item.IsChecked ? " [x]" : "")}";

        static string Name(View view) => view.Id == 0 ? "-" : Res.NameOf(view.Id) ?? view.Id.ToString(CultureInfo.InvariantCulture);

        static void Describe(View view, StringBuilder text)
        {
            if (view.Visibility != ViewStates.Visible) return;
            var line = Line(view);
            if (line != null) text.AppendLine(line);
            if (view is ListView list)
            {
                for (var i = 0; i < list.ChildCount; i++)
                {
                    var row = new StringBuilder();
                    Describe(list.GetChildAt(i), row);
                    text.AppendLine($"  [{i}] " + string.Join(" | ", row.ToString().Split('\n', StringSplitOptions.RemoveEmptyEntries).Select(r => r.Trim())));
                }
                return;
            }
            if (view is ViewGroup group)
            {
                var children = group.Children.ToList();
                if (view is DrawerLayout drawer && !drawer.IsOpen) children = children.Take(1).ToList();
                if (view is DrawerLayout openDrawer && openDrawer.IsOpen) children = children.Skip(1).Concat(children.Take(1)).ToList();
                children.ForEach(child => Describe(child, text));
            }
        }

        static string Line(View view)
        {
            var name = Name(view);
            var disabled = view.Enabled ? "" : " (disabled)";
            switch (view)
            {
                case CompoundButton compound:
                    return $"{name} {view.Kind} [{(compound.Checked ? "x" : " ")}] \"{compound.Text}\"{disabled}";
                case TextView textView when textView.Text.Length > 0 || view.Id != 0:
                    var shownText = textView.InputType?.Contains("assword") == true ? new string('*', textView.Text.Length) : textView.Text;
                    return $"{name} {view.Kind ?? view.GetType().Name} \"{shownText}\"{(string.IsNullOrEmpty(textView.Hint) ? "" : $" (hint: {textView.Hint})")}{disabled}";
                case ListView list:
                    return $"{name} {view.Kind} {list.Items.Count} items";
                case TabLayout tabs:
                    return $"{name} TabLayout " + string.Join(" ", tabs.Tabs.Select((t, i) => $"[{i}] {t.Text}{(t.IsSelected ? "*" : "")}"));
                case NavigationView navigation:
                    var items = (navigation.Menu as Android.Views.Menu).Items.Where(i => i.IsVisible);
                    return $"{name} NavigationView menu: " + string.Join(", ", items.Select(MenuText));
                case SfSchedule schedule:
                    return $"{name} SfSchedule {schedule}" + string.Concat(schedule.VisibleAppointments.Select((a, i) =>
                        $"\n  [{i}] {SfSchedule.ToDate(a.StartTime):ddd dd-MM HH:mm}-{SfSchedule.ToDate(a.EndTime):HH:mm} {a.Subject}{TextColor(a.View)}"));
                case AndroidX.AppCompat.Widget.Toolbar toolbar:
                    return $"{name} Toolbar \"{toolbar.Title}\"";
                case Android.Webkit.WebView web:
                    return $"{name} WebView {web.Url}";
                case AndroidX.AppCompat.Widget.SearchView search:
                    return $"{name} SearchView \"{search.Query}\"";
                case ImageView image when view.Id != 0:
                    var picture = image.ImageBitmap != null ? "bitmap " + image.ImageBitmap.Source : image.ImageResource != 0 ? "@drawable/" + Res.NameOf(image.ImageResource) : "empty";
                    return $"{name} {view.Kind ?? "ImageView"} {picture}{view.Tappable}{disabled}";
                default:
                    return view.Id != 0 && Res.NameOf(view.Id) != null && (view.Tappable.Length > 0 || !(view is ViewGroup)) ? $"{name} {view.Kind ?? view.GetType().Name}{view.Tappable}{disabled}" : null;
            }
        }

        /// <summary>The text colour of an appointment's view, as the schedule shows it.</summary>
        static string TextColor(View view)
            => (view as TextView ?? (view as ViewGroup)?.Children.OfType<TextView>().FirstOrDefault()) is TextView text ? $" (text #{text.TextColor & 0xFFFFFF:X6})" : "";

        // ---- acting on the screen ----

        /// <summary>A shown view of the top activity by id name, or without id by its kind (e.g. SfSchedule).</summary>
        public T Find<T>(string id) where T : View => Run(() =>
        {
            var all = new List<View>();
            void Walk(View view)
            {
                if (view.Visibility != ViewStates.Visible) return;
                all.Add(view);
                if (view is ViewGroup group) group.Children.ToList().ForEach(Walk);
            }
            if (TopActivity?.ContentView is View content) Walk(content);
            var found = all.OfType<T>().FirstOrDefault(v => v.Id != 0 && Res.NameOf(v.Id) == id)
                ?? all.OfType<T>().FirstOrDefault(v => v.GetType().Name == id || v.Kind == id);
            return found ?? throw new ArgumentException($"No view '{id}' on the screen");
        });

        public void Type(string id, string text) => Act(() =>
        {
            var searchItem = (TopActivity?.OptionsMenu as Android.Views.Menu)?.Items.FirstOrDefault(i => Res.NameOf(i.ItemId) == id && i.ActionView is AndroidX.AppCompat.Widget.SearchView);
            if (searchItem != null)
            {
                ((AndroidX.AppCompat.Widget.SearchView)searchItem.ActionView).SetQuery(text, true);
                return;
            }
            switch (Find<View>(id))
            {
                case AndroidX.AppCompat.Widget.SearchView search: search.SetQuery(text, true); break;
                case SfSchedule schedule: schedule.SelectedDate = SfSchedule.ToCalendar(DateTime.Parse(text, CultureInfo.InvariantCulture)); break;
                case EditText edit when edit.Enabled: edit.Text = text; break;
                default: throw new ArgumentException($"'{id}' takes no text");
            }
        });

        public void Tap(string id) => Act(() =>
        {
            var view = Find<View>(id);
            if (view is SfSchedule schedule) schedule.TapCell();
            else view.PerformClick();
        });

        public void LongTap(string id) => Act(() => Find<View>(id).PerformLongClick());

        public void Enter(string id) => Act(() =>
        {
            var field = Find<TextView>(id);
            field.OnEditorAction(Enum.TryParse<Android.Views.InputMethods.ImeAction>(field.ImeOptions?.Replace("action", ""), true, out var action) ? action : Android.Views.InputMethods.ImeAction.Done);
        });

        public void Item(string id, int index) => Act(() =>
        {
            switch (Find<View>(id))
            {
                case ListView list: list.PerformItemClick(index); break;
                case TabLayout tabs: tabs.Tabs[index].Select(); break;
                case SfSchedule schedule: schedule.TapAppointment(index); break;
                default: throw new ArgumentException($"'{id}' has no items");
            }
        });

        public void Menu(string id) => Act(() =>
        {
            var top = TopActivity ?? throw new InvalidOperationException("No app on screen");
            if ((top.OptionsMenu as Android.Views.Menu)?.Items.FirstOrDefault(i => Res.NameOf(i.ItemId) == id && i.IsVisible) is MenuItemImpl option)
            {
                if (!option.InvokeListener()) top.SelectOptionsItem(option);
                return;
            }
            foreach (var navigation in FindAll<NavigationView>(top.ContentView))
            {
                if ((navigation.Menu as Android.Views.Menu).Items.FirstOrDefault(i => Res.NameOf(i.ItemId) == id && i.IsVisible) is MenuItemImpl item)
                {
                    for (var parent = navigation.Parent; parent != null; parent = parent.Parent) (parent as DrawerLayout)?.OpenDrawer(AndroidX.Core.View.GravityCompat.Start);
                    navigation.Select(item);
                    return;
                }
            }
            throw new ArgumentException($"No menu item '{id}'");
        });

        static IEnumerable<T> FindAll<T>(View view) where T : View
        {
            if (view == null) yield break;
            if (view is T found) yield return found;
            if (view is ViewGroup group) foreach (var inner in group.Children.ToList().SelectMany(FindAll<T>)) yield return inner;
        }

        public void Back() => Act(() => (TopActivity ?? throw new InvalidOperationException("No app on screen")).OnBackPressed());

        public void Answer(string text)
        {
            Phone.Answer(text);
            WaitIdle();
        }

        void Act(Action action)
        {
            Run(action);
            WaitIdle();
        }

        /// <summary>Runs one example command; returns an error text, or null when it was done.</summary>
        public string Do(string command)
        {
            var parts = command.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            try
            {
                switch (parts.FirstOrDefault())
                {
                    case "type" when parts.Length >= 2: Type(parts[1], parts.Length > 2 ? parts[2] : string.Empty); break;
                    case "tap" when parts.Length == 2: Tap(parts[1]); break;
                    case "longtap" when parts.Length == 2: LongTap(parts[1]); break;
                    case "enter" when parts.Length == 2: Enter(parts[1]); break;
                    case "item" when parts.Length == 3: Item(parts[1], int.Parse(parts[2], CultureInfo.InvariantCulture)); break;
                    case "menu" when parts.Length == 2: Menu(parts[1]); break;
                    case "back": Back(); break;
                    case "answer": Answer(command.Trim().Length > 6 ? command.Trim().Substring(7) : string.Empty); break;
                    default: return "commands: type ID TEXT | tap ID | longtap ID | enter ID | item ID N | menu ID | back | answer TEXT | quit";
                }
                return null;
            }
            catch (Exception e)
            {
                return (e is InvalidOperationException && e.InnerException != null ? e.InnerException : e).Message;
            }
        }

        public void Dispose()
        {
            try
            {
                if (thread.IsAlive) Run(() => Activities.Reverse().ToList().ForEach(a => { a.IsFinishing = true; Pause(a); Destroy(a); }));
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("closing: " + e.Message);
            }
            queue.CompleteAdding();
            thread.Join(2000);
            Phone.Changed -= Touch;
            if (Current == this)
            {
                Current = null;
                Phone.MainThread = action => action();
            }
        }

        /// <summary>The UI thread's context: awaits come back to the UI thread; started async work is counted.</summary>
        sealed class UiContext : SynchronizationContext
        {
            readonly Device device;
            int pending;

            public UiContext(Device device) => this.device = device;

            public int Pending => Volatile.Read(ref pending);

            public override void Post(SendOrPostCallback d, object state) => device.Enqueue(() => d(state));

            public override void Send(SendOrPostCallback d, object state) => device.Run(() => d(state));

            public override void OperationStarted()
            {
                Interlocked.Increment(ref pending);
                device.Touch();
            }

            public override void OperationCompleted()
            {
                Interlocked.Decrement(ref pending);
                device.Touch();
            }

            public override SynchronizationContext CreateCopy() => this;
        }
    }
}
