// Stand-in for the Android phone and its renderer: it hosts the app, shows the current page as
// text, prints alerts and prompts, and takes typed commands in place of touches.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace AndroidHost
{
    public class Phone
    {
        /// <summary>
        /// A visible view on the screen, with the list row it stands in (0 outside lists).
        /// </summary>
        public class Seen
        {
            public View View;
            public int Row;
            public View RowView;
            public object Item;
            public View List;
        }

        public MainThread Main { get; }
        readonly TextWriter output;
        readonly object printLock = new object();
        Page shown;
        object question;
        string lastPrinted;

        Phone(MainThread main, TextWriter output)
        {
            Main = main;
            this.output = output;
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, args) => OnAlert(args));
            MessagingCenter.Subscribe<Page, PromptArguments>(this, Page.PromptSignalName, (page, args) => OnPrompt(args));
            main.AfterEach += CheckPage;
            main.Crashed += ex => Print("[crash] " + ex);
        }

        /// <summary>
        /// Sets up the platform as the Android host does before the app is created.
        /// </summary>
        public static Phone Start(TextWriter output, string storeFolder)
        {
            var main = new MainThread();
            var services = new PlatformServices(main, new[] { typeof(EASYKASIR.App).Assembly, typeof(Phone).Assembly }, storeFolder);
            Device.PlatformServices = services;
            DependencyService.RegisterSingleton<ISystemResourcesProvider>(services);
            return new Phone(main, output);
        }

        /// <summary>
        /// Creates the app, as the Android activity does, and shows its first page.
        /// </summary>
        public void Launch()
        {
            Main.Invoke(() => { shown = null; new EASYKASIR.App(); });
            Main.Settle();
        }

        public void Print(string text)
        {
            lock (printLock)
            {
                output.WriteLine(text);
                lastPrinted = text;
            }
        }

        public bool Waiting => question != null;

        void OnAlert(AlertArguments args)
        {
            // A dialog with only one button is printed and answered at once, without waiting for
            // input, whereas on Android it stays open until that button is tapped.
            if (args.Accept == null || args.Cancel == null)
            {
                Print($"[alert] {args.Title}: {args.Message} <{args.Accept ?? args.Cancel}>");
                Main.Post(() => args.SetResult(args.Cancel == null));
                return;
            }
            question = args;
            Print($"[alert] {args.Title}: {args.Message} <{args.Accept}> <{args.Cancel}> ?");
        }

        void OnPrompt(PromptArguments args)
        {
            question = args;
            Print($"[prompt] {args.Title}: {args.Message} [{args.InitialValue}] ?");
        }

        static Page Leaf(Page page)
        {
            while (true)
            {
                page.IsPlatformEnabled = true;
                if (page is FlyoutPage flyout)
                {
                    flyout.Flyout.IsPlatformEnabled = true;
                    page = flyout.IsPresented ? flyout.Flyout : flyout.Detail;
                }
                else if (page is NavigationPage nav) page = nav.CurrentPage;
                else return page;
            }
        }

        /// <summary>
        /// The page on top: the last modal page, else the main page's current one.
        /// </summary>
        public Page Current
        {
            get
            {
                var app = Application.Current;
                if (app?.MainPage == null) return null;
                var modal = app.MainPage.Navigation.ModalStack;
                return Leaf(modal.Count > 0 ? modal[modal.Count - 1] : app.MainPage);
            }
        }

        void CheckPage()
        {
            // Appearing and Disappearing are raised by this host after each main-thread action
            // that changed the page on top, whereas on Android the platform raises them as pages
            // come and go.
            var page = Current;
            if (page == shown) return;
            var old = shown;
            shown = page;
            old?.SendDisappearing();
            page?.SendAppearing();
            PrintScreen();
        }

        public IEnumerable<Seen> Walk(Element element, int row = 0, View rowView = null, object item = null, View list = null)
        {
            if (element is VisualElement visual && !visual.IsVisible) yield break;
            IEnumerable children = null;
            switch (element)
            {
                case ContentPage page: children = new[] { page.Content }; break;
                case ItemsView items: children = Rows((View)items, items.ItemsSource, items.ItemTemplate); break;
                case ListView listView: children = Rows(listView, listView.ItemsSource, listView.ItemTemplate); break;
                case Layout<View> layout: children = layout.Children.ToList(); break;
                case ContentView content: children = new[] { content.Content }; break;
                // A scroll view lists all of its content here, whatever the scroll position,
                // whereas the phone screen shows only the part that fits.
                case ScrollView scroll: children = new[] { scroll.Content }; break;
                case View view: yield return new Seen { View = view, Row = row, RowView = rowView, Item = item, List = list }; break;
            }
            if (children == null) yield break;
            foreach (var child in children)
            {
                if (child is Seen seen)
                {
                    foreach (var inner in Walk(seen.View, seen.Row, seen.View, seen.Item, seen.List)) yield return inner;
                }
                else if (child is Element childElement)
                {
                    foreach (var inner in Walk(childElement, row, rowView, item, list)) yield return inner;
                }
            }
        }

        static IEnumerable<Seen> Rows(View list, IEnumerable source, DataTemplate template)
        {
            int n = 0;
            // Every item gets a view built afresh from the template on each walk, whereas an
            // Android list builds views only for the rows on screen and reuses them.
            foreach (var item in source ?? new object[0])
            {
                n++;
                var chosen = template is DataTemplateSelector selector ? selector.SelectTemplate(item, list) : template;
                var content = chosen?.CreateContent();
                var view = content is ViewCell cell ? cell.View : content as View ?? new Label { Text = item?.ToString() };
                var root = (Element)(content as Cell) ?? view;
                root.BindingContext = item;
                root.Parent = list;
                yield return new Seen { View = view, Row = n, Item = item, List = list };
            }
        }

        public IEnumerable<Seen> Screen => Current is Page page ? Walk(page) : Enumerable.Empty<Seen>();

        static string Text(View view)
        {
            // Only labels, entries, search bars and buttons give text here; other views, such as
            // images or switches, print nothing, though Android draws them.
            switch (view)
            {
                case Label label:
                    var text = label.Text ?? label.FormattedText?.ToString();
                    return string.IsNullOrEmpty(text) ? null : text;
                case Entry entry:
                    return $"[{entry.StyleId}: {(entry.IsPassword ? new string('*', entry.Text?.Length ?? 0) : entry.Text)}]";
                case SearchBar search:
                    return $"[{search.StyleId}: {search.Text}]";
                case Button button:
                    return button.IsEnabled ? $"<{button.Text}>" : $"<{button.Text} (disabled)>";
            }
            return null;
        }

        /// <summary>
        /// The current page as text: its title, then its visible views, list rows numbered.
        /// </summary>
        public string Render()
        {
            return Main.Invoke(() =>
            {
                var page = Current;
                if (page == null) return "=== (no page) ===";
                var lines = new List<string> { $"=== {page.Title ?? page.GetType().Name} ===" };
                foreach (var group in GroupRows(Screen))
                {
                    var texts = group.Select(s => Text(s.View)).Where(t => t != null);
                    var row = group.First().Row;
                    var line = string.Join(" | ", texts);
                    if (row > 0) lines.Add($"  {row}. {line}");
                    else if (line != "") lines.Add(line);
                }
                return string.Join(Environment.NewLine, lines);
            });
        }

        static IEnumerable<List<Seen>> GroupRows(IEnumerable<Seen> seen)
        {
            List<Seen> group = null;
            foreach (var s in seen)
            {
                if (group != null && s.Row > 0 && group[0].Row == s.Row && group[0].List == s.List) { group.Add(s); continue; }
                if (group != null) yield return group;
                group = new List<Seen> { s };
                if (s.Row == 0) { yield return group; group = null; }
            }
            if (group != null) yield return group;
        }

        /// <summary>
        /// Prints the screen unless it is what was printed last.
        /// </summary>
        public void PrintScreen()
        {
            var screen = Render();
            if (screen != lastPrinted) Print(screen);
        }

        /// <summary>
        /// Takes one typed line: the answer to an open alert or prompt, else a command.
        /// Returns false for quit.
        /// </summary>
        public bool Enter(string line)
        {
            line = line.Trim();
            Print("> " + line);
            if (question != null)
            {
                var open = question;
                question = null;
                Main.Invoke(() =>
                {
                    if (open is AlertArguments alert) alert.SetResult(line == alert.Accept);
                    else ((PromptArguments)open).SetResult(line == "" ? null : line);
                });
                Main.Settle();
                PrintScreen();
                return true;
            }
            var words = line.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            var verb = words.Length > 0 ? words[0] : "";
            var rest = words.Length > 1 ? words[1] : "";
            switch (verb)
            {
                case "": return true;
                case "quit": return false;
                case "wait":
                    Thread.Sleep(TimeSpan.FromSeconds(double.Parse(rest, System.Globalization.CultureInfo.InvariantCulture)));
                    break;
                case "network":
                    Xamarin.Essentials.Connectivity.DeviceOffline = rest == "off";
                    break;
                default:
                    var error = Main.Invoke(() => Do(verb, rest));
                    if (error != null) Print("[host] " + error);
                    break;
            }
            Main.Settle();
            if (question == null) PrintScreen();
            return true;
        }

        static (int row, string rest) RowOf(string rest)
        {
            var (first, after) = SplitName(rest);
            if (after != "" && int.TryParse(first, out int row)) return (row, after);
            return (0, rest);
        }

        FlyoutPage Flyout => Application.Current?.MainPage as FlyoutPage;

        string Do(string verb, string rest)
        {
            var (row, target) = RowOf(rest);
            switch (verb)
            {
                case "type":
                    var (name, text) = SplitName(target);
                    var input = Screen.Where(s => s.Row == row).Select(s => s.View)
                        .FirstOrDefault(v => (v is Entry || v is SearchBar) && v.StyleId == name);
                    if (input is Entry entry) entry.Text = text;
                    else if (input is SearchBar search) search.Text = text;
                    else return "no field " + name;
                    return null;
                case "tap":
                    var button = Screen.Where(s => s.Row == row).Select(s => s.View).OfType<Button>()
                        .FirstOrDefault(b => b.Text == target || b.StyleId == target);
                    if (button == null) return "no button " + target;
                    if (!button.IsEnabled) return "button disabled: " + target;
                    button.SendClicked();
                    return null;
                case "select":
                    if (!int.TryParse(rest, out row)) return "select takes a row number";
                    var seen = Screen.FirstOrDefault(s => s.Row == row);
                    if (seen == null) return "no row " + row;
                    var tap = seen.RowView.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
                    if (tap != null) tap.SendTapped(seen.RowView);
                    else if (seen.List is ListView listView) listView.SelectedItem = seen.Item;
                    else if (seen.List is SelectableItemsView items) items.SelectedItem = seen.Item;
                    return null;
                case "menu":
                    if (Flyout == null) return "no menu on this page";
                    Flyout.IsPresented = true;
                    return null;
                case "back":
                    var nav = Application.Current.MainPage.Navigation;
                    if (nav.ModalStack.Count > 0) nav.PopModalAsync();
                    else if (Flyout != null && Flyout.IsPresented) Flyout.IsPresented = false;
                    else if (Current?.Parent is NavigationPage page && page.StackDepth > 1) page.PopAsync();
                    else return "nothing to go back to";
                    return null;
            }
            return "unknown command: " + verb;
        }

        static (string, string) SplitName(string text)
        {
            var words = text.Split(' ', 2);
            return (words[0], words.Length > 1 ? words[1] : "");
        }
    }
}
