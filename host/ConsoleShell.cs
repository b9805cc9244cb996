/*
 * Shows whichever view model the presenter currently holds as text and drives it from typed lines.
 * Run reads lines until end of input and passes each to Execute. Execute splits off the verb and
 * uses Resolve to reach members by reflection, first on the screen and then on the host.
 * RunCommand and SetProperty apply changes through _setup.Do and then describe the screen again.
 * Describe, Format, FormatValue and Inline render properties recursively, with depth and
 * item-count limits. DescribePlot turns charts into lines of points and annotations. The only
 * state the shell keeps itself is how many analytics hits have already been printed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Input;
using DORRAVEL.IHearYou.Core.DataModel;
using DORRAVEL.IHearYou.Core.ViewModel;
using DORRAVEL.Models.Fitting;
using MvvmCross.Core.ViewModels;
using OxyPlot;
using Plugin.GoogleAnalytics;

namespace DORRAVEL.IHearYou.Host
{
    /// <summary>
    /// The console views: prints the current screen (type, title, public properties and commands) and lets the
    /// user run a command, set a property or go to a side-menu section.
    /// </summary>
    public class ConsoleShell
    {
        private const string Help =
            "commands: show [path] | commands | run <command path> [argument] | set <property path> <value> | menu | go <section> | hits | help | quit\n" +
            "  a path names a member of the screen, e.g. LeftSide.VolumeUpCommand or AllPrograms[2].Activate;\n" +
            "  an argument starting with @ is a path too, e.g. run SelectMenuItemCommand @MenuItems[1]";

        /// <summary>
        /// A property whose type can be assigned to any of these types is left out, both from
        /// screen descriptions and from the command search in VisibleProperties.
        /// </summary>
        private static readonly Type[] HiddenTypes =
        {
            typeof(DORRAVEL.IHearYou.Core.Helpers.IStringResources), typeof(HearingAidSet), typeof(DORRAVEL.Comms.Managed.ICommsAdapter),
            typeof(DORRAVEL.IHearYou.Helpers.IncusUsageStore), typeof(DORRAVEL.IHearYou4.Core.Models.ConnectionModel),
        };

        private readonly Setup _setup;
        /// <summary>
        /// Counts the analytics hits already printed, so the hits command shows only those recorded
        /// since the last time it ran.
        /// </summary>
        private int _hitsShown;

        public ConsoleShell(Setup setup)
        {
            _setup = setup;
        }

        private ConsoleIO IO => _setup.IO;
        private object Screen => _setup.Presenter.Current;
        /// <summary>
        /// The host is where the side menu lives (a NavigationViewModel). Resolve also falls back
        /// to the host when a path is not found on the screen.
        /// </summary>
        private object Host => _setup.Presenter.CurrentHost;

        public void Run()
        {
            IO.WriteLine(Help);
            IO.WriteLine(Describe(Screen));
            string line;
            // Ask returning null means input has ended, which stops the loop just as quit does.
            while ((line = IO.Ask("> ")) != null)
            {
                line = line.Trim();
                // Lines starting with # are skipped, so a script fed as input can carry notes.
                if (line.Length == 0 || line.StartsWith("#"))
                    continue;
                if (line == "quit" || line == "exit")
                    break;
                IO.WriteLine(Execute(line));
            }
        }

        /// <summary>Runs one typed command and returns what to print.</summary>
        public string Execute(string line)
        {
            // At most three parts are made: verb, path and the rest. The rest keeps its inner
            // spaces, so "set Name Left aid" gives the value "Left aid". An empty line gives no
            // parts; parts[0] then throws and the catch turns that into an error text.
            var parts = line.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            try
            {
                switch (parts[0])
                {
                    case "help":
                        return Help;
                    case "show":
                        return parts.Length > 1 ? FormatValue(parts[1], Resolve(parts[1]), 1, "") : Describe(Screen);
                    case "commands":
                        return string.Join(Environment.NewLine, Commands(Screen, ""));
                    case "menu":
                        return string.Join(Environment.NewLine, MenuItems().Select(m => $"  {m.Section}{(m.IsVisible ? "" : " (hidden)")}"));
                    case "go":
                        // The section is matched by its enum name, ignoring case, among visible
                        // items only. ElementAtOrDefault yields null when no section was typed,
                        // which matches nothing.
                        var item = MenuItems().FirstOrDefault(m => m.IsVisible && string.Equals(m.Section.ToString(), parts.ElementAtOrDefault(1), StringComparison.OrdinalIgnoreCase));
                        if (item == null)
                            return $"no visible section {parts.ElementAtOrDefault(1)}";
                        // A non-empty menu list only comes from a NavigationViewModel host, so
                        // this cast holds whenever an item was found.
                        _setup.Do(() => ((NavigationViewModel)Host).SelectMenuItemCommand.Execute(item));
                        return Describe(Screen);
                    case "run":
                        // run or set without a path makes parts[1] throw, and the catch reports it
                        // as an error.
                        return RunCommand(parts[1], parts.Length > 2 ? parts[2] : null);
                    case "set":
                        return SetProperty(parts[1], parts.Length > 2 ? parts[2] : string.Empty);
                    case "hits":
                        var hits = GoogleAnalytics.Current.Tracker.Hits;
                        // Skip drops the hits already printed; storing the total afterwards sets
                        // where the next hits command starts.
                        var shown = hits.Skip(_hitsShown).Select(h => "  " + h).ToList();
                        _hitsShown = hits.Count;
                        return shown.Any() ? string.Join(Environment.NewLine, shown) : "  (no new analytics hits)";
                    default:
                        return $"unknown command {parts[0]}; type help";
                }
            }
            catch (Exception e)
            {
                // Unwrap digs out the inner exception, so reflection and task wrappers report the
                // message of the real failure.
                return $"error: {Unwrap(e).Message}";
            }
        }

        private IEnumerable<MenuViewModel> MenuItems() => (Host as NavigationViewModel)?.MenuItems ?? Enumerable.Empty<MenuViewModel>();

        private string RunCommand(string path, string argument)
        {
            if (!(Resolve(path) is ICommand command))
                return $"{path} is not a command";
            // Typed commands take their parameter type from their MvxCommand<T> base. Untyped ones
            // get null here, and the argument is converted as object instead: plain text or a
            // Type.Member enum value.
            var parameterType = CommandParameterType(command.GetType());
            var parameter = argument == null ? null : ConvertArgument(argument, parameterType ?? typeof(object));
            var split = path.LastIndexOf('.');
            var name = path.Substring(split + 1);
            // Finds the object that owns the command, for the CanExecute<Name> check. A dotted
            // path resolves its prefix. A bare name belongs to the screen if the screen has that
            // property, otherwise to the host, mirroring Resolve's fallback.
            var owner = split >= 0 ? Resolve(path.Substring(0, split)) : Screen.GetType().GetProperty(name) != null ? Screen : Host;
            // The command runs only if both its own CanExecute and the owner's view flag allow it.
            if (!command.CanExecute(parameter) || !ViewEnables(owner, name))
                return $"{path} cannot execute now";
            _setup.Do(() => command.Execute(parameter));
            return Describe(Screen);
        }

        private string SetProperty(string path, string value)
        {
            var split = path.LastIndexOf('.');
            // A bare property name always means the screen here; unlike Resolve, there is no
            // fallback to the host.
            var owner = split < 0 ? Screen : Resolve(path.Substring(0, split));
            var property = owner.GetType().GetProperty(path.Substring(split + 1));
            if (property == null || !property.CanWrite)
                return $"{path} is not a settable property";
            // The text is converted to the property's type, e.g. "3" for an int property becomes
            // 3, and "null" clears a nullable one.
            var converted = ConvertArgument(value, property.PropertyType);
            _setup.Do(() => property.SetValue(owner, converted));
            return Describe(Screen);
        }

        /// <summary>Resolves a dotted path with optional [index] parts on the screen, then on the host.</summary>
        private object Resolve(string path)
        {
            try
            {
                return Resolve(Screen, path);
            }
            catch (ArgumentException) when (Host != null && Host.GetType().GetProperty(path.Split('.', '[')[0]) != null)
            {
                return Resolve(Host, path);
            }
        }

        private static object Resolve(object root, string path)
        {
            var current = root;
            foreach (var segment in path.Split('.'))
            {
                // A segment must be a word followed by any number of [n] indexes. "AllPrograms[2]"
                // gives the name AllPrograms and the index part "[2]"; anything else throws.
                var match = Regex.Match(segment, @"^(\w+)((\[\d+\])*)$");
                // A null value partway along the path also ends in an ArgumentException, so it too
                // can lead to the host fallback.
                if (!match.Success || current == null)
                    throw new ArgumentException($"cannot resolve {path}");
                var property = current.GetType().GetProperty(match.Groups[1].Value, BindingFlags.Public | BindingFlags.Instance);
                if (property == null)
                    throw new ArgumentException($"no member {match.Groups[1].Value} in {path}");
                current = property.GetValue(current);
                // Each index steps one level into an enumerable. An index past the end throws
                // ArgumentOutOfRangeException, which is an ArgumentException and so can also
                // trigger the host fallback.
                foreach (Match index in Regex.Matches(match.Groups[2].Value, @"\d+"))
                    current = ((IEnumerable)current).Cast<object>().ElementAt(int.Parse(index.Value));
            }
            return current;
        }

        private object ConvertArgument(string text, Type type)
        {
            // An argument starting with @ is resolved as a path, so an object already on the
            // screen can be passed, e.g. a menu item.
            if (text.StartsWith("@"))
                return Resolve(text.Substring(1));
            var target = Nullable.GetUnderlyingType(type) ?? type;
            // The text "null" gives null only for reference types and Nullable<T>, where target
            // differs from type. For a plain value type it goes on to conversion.
            if (text == "null" && (!target.IsValueType || target != type))
                return null;
            // A command without a typed parameter takes an enum value written as Type.Member, e.g. DfbcPresets.Off.
            var enumValue = Regex.Match(text, @"^(\w+)\.(\w+)$");
            // Enum names are looked up only for untyped parameters, among the enum types of the
            // assembly that holds App, by simple type name. The first enum with that name wins,
            // and its member is parsed ignoring case. If no enum has that name, the text passes
            // through as a string.
            var enumType = enumValue.Success && target == typeof(object)
                ? typeof(App).Assembly.GetTypes().FirstOrDefault(t => t.IsEnum && t.Name == enumValue.Groups[1].Value)
                : null;
            if (enumType != null)
                return Enum.Parse(enumType, enumValue.Groups[2].Value, true);
            if (target == typeof(string) || target == typeof(object))
                return text;
            // Past tune-up files are picked as paths, comma-separated, as a file picker would give them.
            if (type == typeof(IEnumerable<Tuneup>))
                return text.Split(',').Select(path => Tuneup.Load(path.Trim())).ToList();
            if (target.IsEnum)
                return Enum.Parse(target, text, true);
            // The invariant culture makes decimals use a point whatever the machine's locale, e.g.
            // "1.5" to a double gives 1.5.
            return Convert.ChangeType(text, target, CultureInfo.InvariantCulture);
        }

        private static Type CommandParameterType(Type commandType)
        {
            // Walking the base types finds T even for a subclass of MvxCommand<T>.
            for (var t = commandType; t != null; t = t.BaseType)
                if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(MvxCommand<>))
                    return t.GetGenericArguments()[0];
            return null;
        }

        /// <summary>The screen's type, title, properties and commands.</summary>
        public string Describe(object screen)
        {
            if (screen == null)
                return "(no screen)";
            var builder = new StringBuilder();
            // The title is read from a property named MenuTitle if there is one; a missing or
            // empty title leaves the header as the type name alone.
            var title = Read(screen, "MenuTitle");
            builder.AppendLine($"== {screen.GetType().Name}{(string.IsNullOrEmpty(title as string) ? "" : ": " + title)}");
            builder.Append(Format(screen, 1, "  "));
            var commands = Commands(screen, "").ToList();
            if (commands.Any())
                builder.AppendLine("  commands: " + string.Join(", ", commands));
            return builder.ToString().TrimEnd();
        }

        /// <summary>
        /// Command paths are built in the same syntax Resolve accepts, e.g.
        /// "AllPrograms[2].Activate". depth stops the search two levels below the screen, and only
        /// the first 20 items of each list are searched.
        /// </summary>
        private IEnumerable<string> Commands(object owner, string prefix, int depth = 0)
        {
            foreach (var property in VisibleProperties(owner.GetType()))
            {
                if (typeof(ICommand).IsAssignableFrom(property.PropertyType))
                {
                    if (!(SafeGet(property, owner) is ICommand command))
                        continue;
                    bool canExecute;
                    // A typed command is listed as enabled without calling CanExecute, as no
                    // argument is known; an untyped one is asked with null. Any exception marks
                    // the command disabled.
                    try { canExecute = (CommandParameterType(command.GetType()) != null || command.CanExecute(null)) && ViewEnables(owner, property.Name); }
                    catch { canExecute = false; }
                    yield return prefix + property.Name + (canExecute ? "" : " (disabled)");
                }
                else if (depth < 2 && IsViewModel(property.PropertyType))
                {
                    var nested = SafeGet(property, owner);
                    if (nested != null)
                        foreach (var c in Commands(nested, prefix + property.Name + ".", depth + 1))
                            yield return c;
                }
                else if (depth < 2 && typeof(IEnumerable).IsAssignableFrom(property.PropertyType) && property.PropertyType != typeof(string))
                {
                    if (SafeGet(property, owner) is IEnumerable items)
                    {
                        int i = 0;
                        foreach (var itemObject in items.Cast<object>().Take(20).ToList())
                        {
                            if (itemObject != null && IsViewModel(itemObject.GetType()))
                                foreach (var c in Commands(itemObject, $"{prefix}{property.Name}[{i}].", depth + 1))
                                    yield return c;
                            i++;
                        }
                    }
                }
            }
        }

        /// <summary>False where the command's owner has a bool CanExecute&lt;command&gt; that is false: the view enables the command by it.</summary>
        private static bool ViewEnables(object owner, string commandName) => !(Read(owner, "CanExecute" + commandName) is false);

        /// <summary>
        /// Sorting by name keeps the listing order stable from one description to the next.
        /// </summary>
        private static IEnumerable<PropertyInfo> VisibleProperties(Type type) =>
            type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.GetIndexParameters().Length == 0 && p.CanRead && p.GetMethod.IsPublic)
                .Where(p => !HiddenTypes.Any(h => h.IsAssignableFrom(p.PropertyType)))
                .Where(p => p.DeclaringType?.Namespace?.StartsWith("MvvmCross") != true)
                .OrderBy(p => p.Name);

        private static bool IsViewModel(Type type) => typeof(INotifyPropertyChanged).IsAssignableFrom(type) && IsAppObject(type);

        /// <summary>
        /// An object of the app's own types without a text form of its own, printed as a block of its properties
        /// (enums, lists and hearing aids print inline).
        /// </summary>
        private static bool IsAppObject(Type type) =>
            type.Namespace?.StartsWith("DORRAVEL") == true && !type.IsEnum && !typeof(IEnumerable).IsAssignableFrom(type) && !typeof(HearingAid).IsAssignableFrom(type)
            && (typeof(INotifyPropertyChanged).IsAssignableFrom(type) || type.GetMethod("ToString", Type.EmptyTypes).DeclaringType.Namespace == "System");

        private string Format(object value, int depth, string indent)
        {
            var builder = new StringBuilder();
            if (value is PlotModel plot)
            {
                // Read on the UI thread, as a plot view draws, so that no refresh changes the chart meanwhile.
                _setup.Work.Run(() =>
                {
                    foreach (var line in DescribePlot(plot))
                        builder.AppendLine(indent + line);
                });
                return builder.ToString();
            }
            foreach (var property in VisibleProperties(value.GetType()).Where(p => !typeof(ICommand).IsAssignableFrom(p.PropertyType)))
            {
                object propertyValue;
                // A getter that throws prints as an error entry for that one property instead of
                // ending the whole description.
                try
                {
                    propertyValue = property.GetValue(value);
                }
                catch (Exception e)
                {
                    builder.AppendLine($"{indent}{property.Name}: <error: {Unwrap(e).Message}>");
                    continue;
                }
                builder.Append(FormatValue(property.Name, propertyValue, depth, indent));
            }
            return builder.ToString();
        }

        /// <summary>
        /// One named value: the app's objects and charts as indented blocks, lists and dictionaries of them entry by
        /// entry (at the list's depth).
        /// </summary>
        private string FormatValue(string name, object value, int depth, string indent)
        {
            // Charts always print as a block. The app's other objects print as blocks only up to
            // depth 4; deeper they fall back to their inline text.
            if (value is PlotModel || (value != null && depth < 4 && IsAppObject(value.GetType())))
                return $"{indent}{name}:{Environment.NewLine}{Format(value, depth + 1, indent + "  ")}";
            // Dictionary entries are named by their key's inline text, and other lists by [i].
            // Strings are left out, even though they are enumerable.
            var entries = value is IDictionary dictionary ? dictionary.Keys.Cast<object>().Select(key => (Name: Inline(key), Item: dictionary[key]))
                : value is IEnumerable items && !(value is string) ? items.Cast<object>().Select((item, i) => (Name: $"[{i}]", Item: item))
                : null;
            // A list is printed entry by entry only when some entry needs a block; otherwise it
            // stays on one line. At most 20 entries are printed, and the depth is not raised for
            // them.
            if (depth < 4 && entries != null && entries.Any(e => IsBlock(e.Item)))
            {
                var builder = new StringBuilder($"{indent}{name}:{Environment.NewLine}");
                foreach (var entry in entries.Take(20))
                    builder.Append(FormatValue(entry.Name, entry.Item, depth, indent + "  "));
                return builder.ToString();
            }
            // Multi-line inline text gets its continuation lines indented under the name.
            return $"{indent}{name}: {Inline(value).Replace("\n", "\n" + indent + "  ")}{Environment.NewLine}";
        }

        /// <summary>
        /// Checks nested lists recursively, so a list of lists of app objects still counts as a
        /// block.
        /// </summary>
        private static bool IsBlock(object item) =>
            item != null && (IsAppObject(item.GetType()) || (item is IEnumerable nested && !(item is string) && nested.Cast<object>().Any(IsBlock)));

        private static string Inline(object value)
        {
            switch (value)
            {
                case null:
                    return "null";
                case string s:
                    return s;
                case HearingAid aid:
                    // Each field is read through Try, so one getter that throws does not hide the
                    // other two.
                    return $"HearingAid({Try(() => aid.Ear)}, serial {Try(() => aid.Serial)}, {Try(() => aid.ConnectionStatus)})";
                case IDictionary dictionary:
                    // Dictionaries and lists print at most 30 entries inline.
                    return "{" + string.Join(", ", dictionary.Keys.Cast<object>().Take(30).Select(k => $"{Inline(k)}: {Inline(dictionary[k])}")) + "}";
                case IEnumerable items:
                    return "[" + string.Join(", ", items.Cast<object>().Take(30).Select(Inline)) + "]";
                case IFormattable formattable:
                    // Formatting numbers with the invariant culture keeps the decimal point fixed,
                    // e.g. 2.5 prints as "2.5".
                    return formattable.ToString(null, CultureInfo.InvariantCulture);
                default:
                    var type = value.GetType();
                    // Key/value pairs print as "key: value", which is how dictionaries reached
                    // through a plain enumeration appear.
                    if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(KeyValuePair<,>))
                        return $"{Inline(type.GetProperty("Key").GetValue(value))}: {Inline(type.GetProperty("Value").GetValue(value))}";
                    return value.ToString();
            }
        }

        /// <summary>The chart's colours in words, as a reader of the picture would name them.</summary>
        private static readonly Dictionary<OxyColor, string> ColourNames = new Dictionary<OxyColor, string>
        {
            [OxyColor.FromRgb(76, 170, 164)] = "comfort",
            [OxyColor.FromRgb(200, 130, 75)] = "speech",
            [OxyColor.FromRgb(141, 141, 141)] = "grey",
            [OxyColor.FromRgb(249, 81, 71)] = "right-ear",
            [OxyColor.FromRgb(69, 192, 249)] = "left-ear",
            [OxyColors.Black] = "black",
        };

        /// <summary>
        /// A chart as text: each series with its title (or, untitled, its colour and kind) and points, then the
        /// annotations. The chart is first laid out as the phone's plot view does when it draws it (the picture is
        /// dropped), so its axes exist and have a scale, which the chart's number callouts are placed by.
        /// </summary>
        private static IEnumerable<string> DescribePlot(PlotModel plot)
        {
            SvgExporter.ExportToString(plot, 400, 300, false);
            foreach (var axis in plot.Axes.OfType<OxyPlot.Axes.CategoryAxis>().Where(a => !string.IsNullOrEmpty(a.Title)))
                yield return $"axis {axis.Title}: " + string.Join(" ", axis.Labels.Select((label, i) => $"{i}={label}").Where(l => !l.EndsWith("=")));
            foreach (var series in plot.Series)
            {
                // Points come through the series' Mapping when it has one; otherwise items that
                // are DataPoints are used as they are and any other item becomes
                // DataPoint.Undefined.
                var points = series is OxyPlot.Series.DataPointSeries dataSeries
                    ? dataSeries.ItemsSource?.Cast<object>().Select(p => dataSeries.Mapping != null ? dataSeries.Mapping(p) : (p is DataPoint d ? d : DataPoint.Undefined)).ToList()
                    : null;
                var title = string.IsNullOrEmpty(series.Title) ? SeriesLook(series) : series.Title;
                yield return $"series {title}: " + (points == null || points.Count == 0 ? "(none)" : string.Join(" ", points.Select(Point)));
            }
            foreach (var annotation in plot.Annotations)
            {
                switch (annotation)
                {
                    case OxyPlot.Annotations.TextAnnotation text:
                        yield return $"text \"{text.Text}\" at {Point(text.TextPosition)}";
                        break;
                    case OxyPlot.Annotations.ImageAnnotation image:
                        // The image position and width print in data units, with the unit added
                        // only when X is in some other unit.
                        yield return string.Format(CultureInfo.InvariantCulture, "image at ({0:0.##},{1:0.#}), width {2:0.##}{3}", image.X.Value, image.Y.Value, image.Width.Value,
                            image.X.Unit == PlotLengthUnit.Data ? "" : $" ({image.X.Unit})");
                        break;
                    case OxyPlot.Annotations.PolylineAnnotation line:
                        yield return $"{Colour(line.Color)} line " + string.Join(" ", line.Points.Select(Point));
                        break;
                    case OxyPlot.Annotations.PolygonAnnotation polygon:
                        yield return $"{Colour(polygon.Fill)} box " + string.Join(" ", polygon.Points.Select(Point));
                        break;
                    default:
                        yield return $"annotation {annotation.GetType().Name}";
                        break;
                }
            }
        }

        private static string SeriesLook(OxyPlot.Series.Series series)
        {
            switch (series)
            {
                case OxyPlot.Series.AreaSeries area:
                    return Colour(area.Color) + " area";
                case OxyPlot.Series.LineSeries line when line.MarkerType != MarkerType.None:
                    // A white marker fill is described by the line colour alone; any other fill
                    // names both colours.
                    return line.MarkerFill == OxyColors.White ? Colour(line.Color) + " markers" : $"{Colour(line.MarkerFill)} markers on {Colour(line.Color)} line";
                case OxyPlot.Series.LineSeries line:
                    // A line thicker than 2 is called a thick line.
                    return Colour(line.Color) + (line.StrokeThickness > 2 ? " thick line" : " line");
                default:
                    return series.GetType().Name;
            }
        }

        private static string Colour(OxyColor colour) =>
            ColourNames.TryGetValue(colour, out var name) ? name : colour.ToString();

        private static string Point(DataPoint point) =>
            string.Format(CultureInfo.InvariantCulture, "({0:0.##},{1:0.#})", point.X, point.Y);

        private static object SafeGet(PropertyInfo property, object owner)
        {
            // Any getter exception turns into null, so a failing property looks the same as an
            // empty one.
            try { return property.GetValue(owner); }
            catch { return null; }
        }

        private static object Read(object owner, string name)
        {
            var property = owner.GetType().GetProperty(name);
            // The property is looked up by name on the runtime type; if there is none, null is
            // returned.
            return property == null ? null : SafeGet(property, owner);
        }

        private static string Try(Func<object> read)
        {
            try { return Inline(read()); }
            catch (Exception e) { return $"<error: {Unwrap(e).Message}>"; }
        }

        private static Exception Unwrap(Exception e)
        {
            // Nested wrappers are peeled one layer at a time until another kind of exception is
            // reached or there is no inner exception.
            while ((e is TargetInvocationException || e is AggregateException) && e.InnerException != null)
                e = e.InnerException;
            return e;
        }
    }
}
