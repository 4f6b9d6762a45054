// Stands in for the phone's screen and touch: what the Xamarin.Forms renderers would draw is
// listed as numbered text, list rows are built from their ItemTemplate, and the user's taps,
// typing, toggles, pulls, back button and tab bar are delivered to the controls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;

namespace PhoneHost
{
    /// <summary>One numbered thing on the screen.</summary>
    public class ScreenItem
    {
        public int Number { get; set; }
        public string Kind { get; set; }
        public string Text { get; set; }
        public string Placeholder { get; set; }
        public bool Enabled { get; set; }
        /// <summary>It takes a tap through a TapGestureRecognizer.</summary>
        public bool Tappable { get; set; }
        /// <summary>The list row it sits in, from 1, or 0 outside a list.</summary>
        public int Row { get; set; }
        /// <summary>The control, or the map pin.</summary>
        public BindableObject Element { get; set; }

        public override string ToString()
        {
            var text = new StringBuilder($"{Number,3}. ");
            if (Row > 0)
                text.Append($"[row {Row}] ");
            text.Append(Kind);
            if (Tappable)
                text.Append(" (tap)");
            if (Text != null)
                text.Append($" \"{Text}\"");
            if (Placeholder != null)
                text.Append($" (placeholder \"{Placeholder}\")");
            if (!Enabled)
                text.Append(" (disabled)");
            return text.ToString();
        }
    }

    public static partial class Phone
    {
        static readonly ConditionalWeakTable<Cell, object> appeared = new ConditionalWeakTable<Cell, object>();
        static readonly ConditionalWeakTable<CollectionView, Dictionary<object, View>> collectionRows = new ConditionalWeakTable<CollectionView, Dictionary<object, View>>();
        static readonly ConditionalWeakTable<CollectionView, object> endShown = new ConditionalWeakTable<CollectionView, object>();

        /// <summary>
        /// The numbered items of the current page, the Shell title view first. Showing list rows
        /// raises ListView.ItemAppearing for rows not shown before, and a CollectionView's
        /// RemainingItemsThresholdReached when its end is shown.
        /// </summary>
        public static List<ScreenItem> Screen() => Run(() =>
        {
            var items = new List<ScreenItem>();
            var page = CurrentPage();
            if (Shell.GetTitleView(page) is View titleView)
                Walk(titleView, items, 0);
            Walk(page, items, 0);
            return items;
        });

        /// <summary>
        /// The number of the item whose text or placeholder is the text (ignoring case), else
        /// contains it; among those, one the user can act on (tap, type, toggle) comes first.
        /// </summary>
        public static int Find(string text, string kind = null)
        {
            var items = Screen().Where(i => kind == null || i.Kind == kind).ToList();
            bool Is(string value) => string.Equals(value, text, StringComparison.OrdinalIgnoreCase);
            bool Has(string value) => (value ?? "").Contains(text, StringComparison.OrdinalIgnoreCase);
            bool CanAct(ScreenItem i) => i.Tappable || !(i.Element is Label || i.Element is Image);
            var item = items.Where(i => Is(i.Text) || Is(i.Placeholder)).OrderBy(i => !CanAct(i)).FirstOrDefault()
                ?? items.Where(i => Has(i.Text) || Has(i.Placeholder)).OrderBy(i => !CanAct(i)).FirstOrDefault();
            if (item == null)
                throw new InvalidOperationException($"\"{text}\" is not on the screen:\n" + string.Join("\n", items));
            return item.Number;
        }

        /// <summary>Runs one command as the user types it, waits until the app is idle, and returns what was printed meanwhile.</summary>
        public static string Execute(string commandLine)
        {
            int start = Output.Count;
            var before = Page;
            try
            {
                Command(commandLine.Trim());
            }
            catch (Exception e)
            {
                Console.WriteLine("error: " + e.GetBaseException().Message);
            }
            if (!RunUntilIdle())
                Console.WriteLine("(the app is still busy)");
            var after = Page;
            if (after != before)
                Console.WriteLine("now on " + after?.GetType().Name);
            return string.Join("\n", Output.Skip(start));
        }

        static void Command(string commandLine)
        {
            var words = commandLine.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            string verb = words.Length > 0 ? words[0].ToLowerInvariant() : "";
            switch (verb)
            {
                case "":
                case "quit":
                    return;
                case "show":
                    Run(() =>
                    {
                        var page = CurrentPage();
                        Console.WriteLine($"== {page.GetType().Name}{(string.IsNullOrEmpty(page.Title) ? "" : ": " + page.Title)}{Tabs()}");
                        foreach (var item in Screen())
                            Console.WriteLine(item);
                    });
                    return;
                case "yes":
                case "no":
                    Run(() =>
                    {
                        if (waitingAlerts.Count == 0)
                            Console.WriteLine("no alert is waiting");
                        else
                            waitingAlerts.Dequeue()(verb == "yes");
                    });
                    return;
                case "back":
                    Run(() =>
                    {
                        if (!Application.Current.MainPage.SendBackButtonPressed())
                            Console.WriteLine("back leaves the app");
                    });
                    return;
                case "tab":
                    Run(() => Tab(words[1]));
                    return;
                case "zoom":
                    Run(() => ((Map)Screen().First(i => i.Element is Map).Element).PinchZoom(double.Parse(words[1], CultureInfo.InvariantCulture)));
                    return;
                case "set":
                    Environment.SetEnvironmentVariable(words[1], words.Length > 2 ? words[2] : null);
                    return;
            }
            var target = Screen().FirstOrDefault(i => i.Number == int.Parse(words[1]))
                ?? throw new InvalidOperationException("no item " + words[1] + " on the screen");
            Run(() => Act(verb, target, words.Length > 2 ? words[2] : ""));
        }

        static void Act(string verb, ScreenItem item, string text)
        {
            var element = item.Element;
            if (element is VisualElement visual && !visual.IsEnabled)
            {
                Console.WriteLine("that is disabled");
                return;
            }
            switch (verb, element)
            {
                case ("tap", IButtonController button):
                    button.SendClicked();
                    break;
                case ("tap", View view) when view.GestureRecognizers.OfType<TapGestureRecognizer>().Any():
                    // Each recognizer fires on a single tap whatever its NumberOfTapsRequired is,
                    // while on a device a recognizer that needs two taps waits for a double tap.
                    foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                        tap.SendTapped(view);
                    break;
                case ("type", InputView input):
                    // The whole text is set in one step, so TextChanged fires once with the full
                    // text, where typing on a device changes it one character at a time.
                    input.Text = text;
                    break;
                case ("toggle", CheckBox checkBox):
                    checkBox.IsChecked = !checkBox.IsChecked;
                    break;
                case ("toggle", Switch toggle):
                    toggle.IsToggled = !toggle.IsToggled;
                    break;
                case ("pull", ListView list) when list.IsPullToRefreshEnabled:
                    list.SendRefreshing();
                    break;
                case (_, Pin pin) when verb == "pin" || verb == "tap":
                    ((Map)Screen().First(i => i.Element is Map).Element).ClickPin(pin);
                    break;
                default:
                    Console.WriteLine($"cannot {verb} a {element.GetType().Name}");
                    break;
            }
        }

        static void Tab(string name)
        {
            var item = ((Shell)Application.Current.MainPage).CurrentItem;
            var section = item.Items.FirstOrDefault(s => s.Title != null && s.Title.Contains(name, StringComparison.OrdinalIgnoreCase));
            if (item.Items.Count < 2 || section == null)
                Console.WriteLine("no tab " + name);
            else
                item.CurrentItem = section;
        }

        static string Tabs()
        {
            var item = (Application.Current.MainPage as Shell)?.CurrentItem;
            if (item == null || item.Items.Count < 2)
                return "";
            return "  tabs: " + string.Join(" | ", item.Items.Select(s => s == item.CurrentItem ? $"[{s.Title}]" : s.Title));
        }

        static void Walk(Element element, List<ScreenItem> items, int row)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                return;
            void Add(string kind, string text, string placeholder = null) => items.Add(new ScreenItem
            {
                Number = items.Count + 1,
                Kind = kind,
                Tappable = element is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any(),
                Text = text,
                Placeholder = placeholder,
                Enabled = !(element is VisualElement v) || v.IsEnabled,
                Row = row,
                Element = element
            });
            switch (element)
            {
                case Label label:
                    var text = label.Text ?? label.FormattedText?.ToString();
                    if (!string.IsNullOrEmpty(text) || label.GestureRecognizers.Count > 0)
                        Add("label", text);
                    return;
                case Button button:
                    Add("button", button.Text);
                    return;
                case ImageButton imageButton:
                    Add("image button", Source(imageButton.Source));
                    return;
                case Image image:
                    Add("image", Source(image.Source));
                    return;
                case InputView input:
                    Add(input is SearchBar ? "search bar" : input is Editor ? "editor" : "entry", input.Text ?? "", input.Placeholder);
                    return;
                case CheckBox checkBox:
                    Add("check box", checkBox.IsChecked ? "on" : "off");
                    return;
                case Switch toggle:
                    Add("switch", toggle.IsToggled ? "on" : "off");
                    return;
                case ListView list:
                    var cells = ((ITemplatedItemsView<Cell>)list).TemplatedItems.ToList();
                    Add("list", cells.Count + " rows");
                    for (int i = 0; i < cells.Count; i++)
                    {
                        if (cells[i] is ViewCell viewCell)
                            Walk(viewCell.View, items, i + 1);
                        else if (cells[i] is TextCell textCell)
                            items.Add(new ScreenItem { Number = items.Count + 1, Kind = "row", Text = textCell.Text, Enabled = true, Row = i + 1, Element = textCell });
                    }
                    // Every row counts as shown the first time the list is listed, so
                    // ItemAppearing fires for all rows at once. A real ListView raises it only as
                    // rows scroll into view. The weak table makes each cell fire only once.
                    foreach (var cell in cells.Where(c => !appeared.TryGetValue(c, out _)))
                    {
                        appeared.Add(cell, null);
                        main.Post(() => list.SendCellAppearing(cell));
                    }
                    return;
                case CollectionView collection:
                    var source = collection.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
                    Add("list", source.Count + " rows");
                    var rows = collectionRows.GetOrCreateValue(collection);
                    for (int i = 0; i < source.Count; i++)
                    {
                        if (!rows.TryGetValue(source[i], out var view))
                        {
                            var template = collection.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(source[i], collection) : collection.ItemTemplate;
                            view = template?.CreateContent() as View ?? new Label { Text = source[i]?.ToString() };
                            view.BindingContext = source[i];
                            view.Parent = collection;
                            rows[source[i]] = view;
                        }
                        Walk(view, items, i + 1);
                    }
                    // The end is shown: once for each length of the list, as a scroll to the end would.
                    if (source.Count > 0 && collection.RemainingItemsThreshold >= 0 && !(endShown.TryGetValue(collection, out var count) && (int)count == source.Count))
                    {
                        endShown.AddOrUpdate(collection, source.Count);
                        // Posted rather than raised at once, so the handler runs after the screen
                        // listing has been returned. A real CollectionView raises this event only
                        // when the user scrolls near the end.
                        main.Post(collection.SendRemainingItemsThresholdReached);
                    }
                    return;
                case Map map:
                    Add("map", $"{map.Pins.Count} pins, zoom {map.CameraPosition.Zoom:0.#}");
                    for (int i = 0; i < map.Pins.Count; i++)
                        items.Add(new ScreenItem { Number = items.Count + 1, Kind = "pin", Text = map.Pins[i].Label, Enabled = true, Row = i + 1, Element = map.Pins[i] });
                    return;
            }
            if (element is View tappable && tappable.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
                Add(element.GetType().Name, null);
            foreach (var child in ((IElementController)element).LogicalChildren)
                Walk(child, items, row);
        }

        static string Source(ImageSource source)
        {
            switch (source)
            {
                case FileImageSource file: return file.File;
                case UriImageSource uri: return uri.Uri?.ToString();
                case null: return null;
                default: return "(picture)";
            }
        }
    }
}
