// Stand-in for Android's resource system and layout inflater with MvvmCross's binding: reads the
// app's Resources folder (layout, menu, values) and AndroidManifest.xml, names resource ids by the
// app's Resource designer class, makes views by tag and applies local:MvxBind to the data context.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using System.Xml.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Views;
using Android.Widget;
using MvvmCross.Converters;
using MvvmCross.Platforms.Android.Binding.Views;

namespace StandIn
{
    /// <summary>The app's resources: ids by kind and name (from the Resource class, others numbered on first use), strings, manifest.</summary>
    public static class Res
    {
        static readonly ConcurrentDictionary<string, int> ids = new ConcurrentDictionary<string, int>();
        static readonly ConcurrentDictionary<int, string> names = new ConcurrentDictionary<int, string>();
        static Dictionary<string, string> strings;
        static int next = 0x7f7f0000;

        public static string Folder { get; private set; }
        public static Resources Resources { get; } = new Resources();
        public static XElement Manifest { get; private set; }
        public static string PackageName => (string)Manifest?.Attribute("package");
        public static string VersionName => (string)Manifest?.Attribute(Inflater.AndroidNs + "versionName");
        public static IEnumerable<string> Authorities => Manifest?.Descendants("provider").Select(p => (string)p.Attribute(Inflater.AndroidNs + "authorities")) ?? Enumerable.Empty<string>();

        /// <summary>Loads the Resource constants of the app's assembly and its Resources folder (beside the built app, or found upwards).</summary>
        public static void Load(Assembly app, string folder = null)
        {
            ids.Clear();
            names.Clear();
            strings = null;
            var resource = app.GetTypes().First(t => t.Name == "Resource" && !t.IsNested);
            foreach (var kind in resource.GetNestedTypes())
            {
                foreach (var field in kind.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)))
                {
                    var value = (int)field.GetValue(null);
                    ids[Key(kind.Name, field.Name)] = value;
                    names.TryAdd(value, field.Name);
                }
            }
            Folder = folder ?? Locate("Resources");
            var manifest = Path.Combine(Path.GetDirectoryName(Folder), "AndroidManifest.xml");
            Manifest = File.Exists(manifest) ? XElement.Load(manifest) : null;
        }

        static string Locate(string name)
        {
            for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
            {
                foreach (var candidate in new[] { Path.Combine(dir.FullName, name), Path.Combine(dir.FullName, "TorleliaDorlavanDroid", name) })
                {
                    if (Directory.Exists(Path.Combine(candidate, "layout"))) return candidate;
                }
            }
            throw new DirectoryNotFoundException("No Resources folder beside the app");
        }

        static string Key(string kind, string name) => kind.ToLowerInvariant() + "/" + name.Replace('.', '_');

        /// <summary>The id of a resource by kind (id, layout, string, drawable, menu, style) and name; unknown names get a new number.</summary>
        public static int Id(string kind, string name) => ids.GetOrAdd(Key(kind, name), key =>
        {
            var id = System.Threading.Interlocked.Increment(ref next);
            names[id] = name;
            return id;
        });

        /// <summary>The id of a reference such as @+id/name, @layout/name, @drawable/name.</summary>
        public static int Ref(string reference)
        {
            var parts = reference.TrimStart('@', '+').Split('/');
            return Id(parts[0], parts[1]);
        }

        public static string NameOf(int id) => names.TryGetValue(id, out var name) ? name : null;

        public static int? Known(string kind, string name) => ids.TryGetValue(Key(kind, name), out var id) ? id : null;

        public static string String(string name)
        {
            // Only Resources/values is read, so locale-qualified folders such as values-de are
            // never chosen as Android would choose them; a missing name gives null here, where
            // Android's resource lookup throws.
            strings ??= Directory.GetFiles(Path.Combine(Folder, "values"), "*.xml").SelectMany(f => XElement.Load(f).Elements("string"))
                .GroupBy(e => (string)e.Attribute("name")).ToDictionary(g => g.Key, g => g.First().Value);
            return name != null && strings.TryGetValue(name, out var value) ? value : null;
        }

        /// <summary>A text attribute: literal, or @string/name.</summary>
        public static string Text(string value) => value != null && value.StartsWith("@string/") ? String(value.Substring(8)) : value;

        public static string FileOf(int id, string kind)
        {
            var name = NameOf(id) ?? throw new Resources.NotFoundException(id);
            // Only the unqualified kind folder is searched, whereas Android picks among qualified
            // folders such as layout-land by configuration.
            var file = Path.Combine(Folder, kind, name + ".xml");
            return File.Exists(file) ? file : throw new FileNotFoundException($"No {kind} resource {name}", file);
        }
    }

    /// <summary>Makes views from layout XML (tags as CONVENTIONS.md lists them) and binds them.</summary>
    public static class Inflater
    {
        public static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";
        public static readonly XNamespace LocalNs = "http://schemas.android.com/apk/res-auto";

        static readonly Dictionary<string, Func<Context, View>> tags = new Dictionary<string, Func<Context, View>>
        {
            ["LinearLayout"] = c => new LinearLayout(c),
            ["FrameLayout"] = c => new FrameLayout(c),
            ["RelativeLayout"] = c => new RelativeLayout(c),
            ["ScrollView"] = c => new ScrollView(c),
            ["TextView"] = c => new TextView(c),
            ["EditText"] = c => new EditText(c),
            ["Button"] = c => new Button(c),
            ["ImageView"] = c => new ImageView(c),
            ["ImageButton"] = c => new ImageButton(c),
            ["CheckBox"] = c => new CheckBox(c),
            ["Switch"] = c => new Switch(c),
            ["ProgressBar"] = c => new ProgressBar(c),
            ["WebView"] = c => new Android.Webkit.WebView(c),
            ["Toolbar"] = c => new AndroidX.AppCompat.Widget.Toolbar(c),
            ["SearchView"] = c => new AndroidX.AppCompat.Widget.SearchView(c),
            ["DrawerLayout"] = c => new AndroidX.DrawerLayout.Widget.DrawerLayout(c),
            ["NavigationView"] = c => new Google.Android.Material.Navigation.NavigationView(c),
            ["TabLayout"] = c => new Google.Android.Material.Tabs.TabLayout(c),
            ["FloatingActionButton"] = c => new Google.Android.Material.FloatingActionButton.FloatingActionButton(c),
            ["MvxListView"] = c => new MvxListView(c),
        };

        static Dictionary<string, Type> registered;

        public static View Inflate(Context context, int layoutId, object dataContext)
            => Create(context, XElement.Load(Res.FileOf(layoutId, "layout")), dataContext);

        static View Create(Context context, XElement element, object dataContext)
        {
            if (element.Name.LocalName == "include")
            {
                var included = Inflate(context, Res.Ref((string)element.Attribute("layout")), dataContext);
                if (element.Attribute(AndroidNs + "id") is XAttribute includeId) included.Id = Res.Ref(includeId.Value);
                return included;
            }
            // Only the attributes read below are applied; layout sizes, margins, padding, styles
            // and all others are dropped, where Android's inflater applies them.
            var view = New(context, element.Name.LocalName);
            string Attr(string name) => (string)element.Attribute(AndroidNs + name);
            if (Attr("id") is string id) view.Id = Res.Ref(id);
            if (Attr("visibility") is string visibility) view.Visibility = Enum.Parse<ViewStates>(visibility, true);
            // A reference such as @bool/name, which Android resolves, makes bool.Parse throw here.
            if (Attr("enabled") is string enabled) view.Enabled = bool.Parse(enabled);
            if (view is TextView text)
            {
                text.Text = Res.Text(Attr("text"));
                text.Hint = Res.Text(Attr("hint"));
                text.InputType = Attr("inputType");
                text.ImeOptions = Attr("imeOptions");
            }
            if (view is CompoundButton compound && Attr("checked") is string isChecked) compound.Checked = bool.Parse(isChecked);
            // A LinearLayout without android:orientation becomes vertical here, while Android's
            // default is horizontal.
            if (view is LinearLayout linear) linear.Orientation = Attr("orientation") == "horizontal" ? Android.Widget.Orientation.Horizontal : Android.Widget.Orientation.Vertical;
            if (view is ImageView image && Attr("src") is string src && src.StartsWith("@drawable/")) image.SetImageResource(Res.Ref(src));
            if (view is AndroidX.AppCompat.Widget.Toolbar toolbar) toolbar.Title = Res.Text(Attr("title"));
            if (view is Google.Android.Material.Navigation.NavigationView navigation && (string)element.Attribute(LocalNs + "menu") is string menu)
            {
                InflateMenu(context, Res.Ref(menu), navigation.Menu);
            }
            if (view is MvxListView list && (string)element.Attribute(LocalNs + "MvxItemTemplate") is string template) list.ItemTemplateId = Res.Ref(template);
            if (view is ViewGroup group && !(view is ListView))
            {
                foreach (var child in element.Elements()) group.AddView(Create(context, child, dataContext));
            }
            if ((string)element.Attribute(LocalNs + "MvxBind") is string bind && dataContext != null)
            {
                foreach (var description in Binding.Split(bind, ';').Select(d => d.Trim()).Where(d => d.Length > 0))
                {
                    new Binding(view, description, dataContext).Start();
                }
            }
            return view;
        }

        static View New(Context context, string tag)
        {
            registered ??= AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); } })
                .Where(t => typeof(View).IsAssignableFrom(t) && t.GetCustomAttribute<Android.Runtime.RegisterAttribute>() != null)
                .GroupBy(t => t.GetCustomAttribute<Android.Runtime.RegisterAttribute>().Name.Replace('/', '.')).ToDictionary(g => g.Key, g => g.First());
            View view;
            if (registered.TryGetValue(tag, out var type))
            {
                // Android's inflater passes the element's attributes to this constructor, but here
                // the attribute set is always null, so a custom view sees none of its XML
                // attributes.
                view = (View)(type.GetConstructor(new[] { typeof(Context), typeof(Android.Util.IAttributeSet) }) is ConstructorInfo withAttributes
                    ? withAttributes.Invoke(new object[] { context, null })
                    : Activator.CreateInstance(type, context));
            }
            else
            {
                var shortName = tag.Substring(tag.LastIndexOf('.') + 1);
                // A tag that matches neither a registered type nor the table becomes a plain
                // ViewGroup here, where Android's inflater throws an InflateException.
                view = tags.TryGetValue(shortName, out var make) ? make(context) : new ViewGroup(context);
            }
            view.Context = context;
            view.Kind = tag.Substring(tag.LastIndexOf('.') + 1);
            return view;
        }

        /// <summary>Reads Resources/menu/NAME.xml items (also in groups) into the menu.</summary>
        public static void InflateMenu(Context context, int menuId, IMenu menu)
        {
            // Descendants flattens the items of sub-menus into this menu, where Android builds a
            // SubMenu for them; a group's checkableBehavior, menuCategory and orderInCategory are
            // ignored.
            foreach (var element in XElement.Load(Res.FileOf(menuId, "menu")).Descendants("item"))
            {
                string Attr(string name) => (string)element.Attribute(AndroidNs + name);
                var item = (MenuItemImpl)menu.Add(0, Attr("id") is string id ? Res.Ref(id) : 0, 0, Res.Text(Attr("title")));
                item.IsVisible = Attr("visible") != "false";
                item.IsCheckable = Attr("checkable") == "true";
                if ((string)element.Attribute(LocalNs + "actionViewClass") is string actionView) item.ActionView = New(context, actionView);
            }
        }
    }

    /// <summary>
    /// One "Target Source[, Converter=Name][, ConverterParameter=Value][, CommandParameter=Value]"
    /// of local:MvxBind: the source path is read from the data context (following its property
    /// changes) into the view's target; text and checked state go back to the source.
    /// </summary>
    class Binding
    {
        static readonly ConcurrentDictionary<string, IMvxValueConverter> converters = new ConcurrentDictionary<string, IMvxValueConverter>();

        readonly View view;
        readonly object root;
        readonly string target;
        readonly string[] path;
        readonly IMvxValueConverter converter;
        readonly object parameter;
        readonly object commandParameter;
        readonly List<(INotifyPropertyChanged Source, PropertyChangedEventHandler Handler)> listening = new List<(INotifyPropertyChanged, PropertyChangedEventHandler)>();
        object value;
        bool updating;

        public Binding(View view, string description, object root)
        {
            this.view = view;
            this.root = root;
            var parts = Split(description, ',').Select(p => p.Trim()).ToList();
            var head = parts[0].Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            target = head[0];
            var source = head.Length > 1 ? head[1].Trim() : ".";
            path = source == "." ? new string[0] : source.Split('.');
            foreach (var option in parts.Skip(1).Select(p => p.Split('=', 2)))
            {
                var optionValue = option.Length > 1 ? option[1].Trim().Trim('\'', '"') : null;
                switch (option[0].Trim())
                {
                    case "Converter": converter = Converter(optionValue); break;
                    case "ConverterParameter": parameter = optionValue; break;
                    case "CommandParameter": commandParameter = optionValue; break;
                }
            }
        }

        /// <summary>Splits at the separator outside single or double quotes.</summary>
        public static IEnumerable<string> Split(string text, char separator)
        {
            var start = 0;
            char quote = '\0';
            for (var i = 0; i < text.Length; i++)
            {
                if (quote != '\0') { if (text[i] == quote) quote = '\0'; }
                else if (text[i] == '\'' || text[i] == '"') quote = text[i];
                else if (text[i] == separator) { yield return text.Substring(start, i - start); start = i + 1; }
            }
            yield return text.Substring(start);
        }

        static IMvxValueConverter Converter(string name) => converters.GetOrAdd(name, n =>
        {
            if (n == "Visibility" || n == "InvertedVisibility") return new VisibilityConverter(n == "InvertedVisibility");
            var type = AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); } })
                .FirstOrDefault(t => typeof(IMvxValueConverter).IsAssignableFrom(t) && !t.IsAbstract && (t.Name == n + "ValueConverter" || t.Name == n + "Converter" || t.Name == n))
                ?? throw new InvalidOperationException("No value converter " + n);
            return (IMvxValueConverter)Activator.CreateInstance(type);
        });

        public void Start()
        {
            Refresh();
            switch (view)
            {
                case CompoundButton compound when target == "Checked":
                    compound.CheckedChange += (s, e) => Back(compound.Checked);
                    break;
                case EditText edit when target == "Text":
                    edit.TextChanged += (s, e) => Back(edit.Text);
                    break;
            }
            if (target == "Click") view.Click += (s, e) => Run();
            if (target == "LongClick") view.LongClick += (s, e) => Run();
        }

        /// <summary>Reads the path again, listening to every object on it, and sets the target.</summary>
        void Refresh()
        {
            listening.ForEach(l => l.Source.PropertyChanged -= l.Handler);
            listening.Clear();
            object current = root;
            foreach (var name in path)
            {
                if (current == null) break;
                if (current is INotifyPropertyChanged notifying)
                {
                    PropertyChangedEventHandler handler = (s, e) =>
                    {
                        if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == name) Device.RunOnUi(Refresh);
                    };
                    notifying.PropertyChanged += handler;
                    listening.Add((notifying, handler));
                }
                current = current.GetType().GetProperty(name)?.GetValue(current);
            }
            value = current;
            // As MvvmCross does, a click bound to a command that cannot execute leaves its view disabled.
            if (target == "Click" && current is ICommand command) view.Enabled = command.CanExecute(commandParameter);
            if (target == "Click" || target == "LongClick") return;
            updating = true;
            try
            {
                Set(converter == null ? current : converter.Convert(current, typeof(object), parameter, CultureInfo.CurrentCulture));
            }
            finally
            {
                updating = false;
            }
        }

        void Set(object shown)
        {
            switch (target)
            {
                case "Text" when view is TextView text:
                    text.Text = shown is IFormattable formattable ? formattable.ToString(null, CultureInfo.CurrentCulture) : shown?.ToString();
                    return;
                case "Checked" when view is CompoundButton compound:
                    compound.Checked = shown is bool isChecked && isChecked;
                    return;
                case "Visibility":
                case "Visible":
                    view.Visibility = shown is ViewStates state ? state : Truthy(shown) ? ViewStates.Visible : ViewStates.Gone;
                    return;
                case "Enabled":
                    view.Enabled = Truthy(shown);
                    return;
                case "ItemsSource" when view is MvxListView list:
                    list.ItemsSource = shown as IEnumerable;
                    return;
                case "ItemClick" when view is MvxListView list:
                    list.ItemClick = shown as ICommand;
                    return;
                case "ItemLongClick" when view is MvxListView list:
                    list.ItemLongClick = shown as ICommand;
                    return;
            }
            if (view is ImageView image && (shown is int || shown is Android.Graphics.Bitmap || (shown is string && target.Contains("Drawable"))))
            {
                if (shown is Android.Graphics.Bitmap bitmap) image.SetImageBitmap(bitmap);
                else image.SetImageResource(shown is string drawable ? Res.Id("drawable", drawable) : (int)shown);
                return;
            }
            var property = view.GetType().GetProperty(target);
            if (property != null && property.CanWrite && (shown == null || property.PropertyType.IsInstanceOfType(shown)))
            {
                property.SetValue(view, shown);
                return;
            }
            if (property != null && property.CanWrite && property.PropertyType == typeof(string))
            {
                property.SetValue(view, shown.ToString());
                return;
            }
            // A target that matches no case and no writable view property is kept in Bound, rather
            // than being dropped as MvvmCross does when it finds no target binding.
            view.Bound[target] = shown;
        }

        static bool Truthy(object value) => value switch
        {
            null => false,
            bool b => b,
            string s => s.Length > 0,
            int i => i != 0,
            _ => true,
        };

        /// <summary>A change the person made in the view goes to the source property.</summary>
        void Back(object shown)
        {
            if (updating || path.Length == 0) return;
            object owner = root;
            foreach (var name in path.Take(path.Length - 1)) owner = owner?.GetType().GetProperty(name)?.GetValue(owner);
            var property = owner?.GetType().GetProperty(path.Last());
            if (property == null || !property.CanWrite) return;
            var back = converter == null ? shown : converter.ConvertBack(shown, property.PropertyType, parameter, CultureInfo.CurrentCulture);
            property.SetValue(owner, back is string text && property.PropertyType != typeof(string) && property.PropertyType != typeof(object)
                ? System.Convert.ChangeType(text, Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType, CultureInfo.CurrentCulture) : back);
        }

        void Run()
        {
            Refresh();
            if (value is ICommand command && command.CanExecute(commandParameter)) command.Execute(commandParameter);
        }

        class VisibilityConverter : IMvxValueConverter
        {
            readonly bool inverted;

            public VisibilityConverter(bool inverted) => this.inverted = inverted;

            public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => Truthy(value) != inverted ? ViewStates.Visible : ViewStates.Gone;

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
        }
    }
}
