// Stand-in for the phone's screen and fingers: it shows the app's top page as text, prints pushes,
// pops and alerts (each alert is answered with its accept button), gives pages their
// Appearing/Disappearing as a phone does, and turns console commands into taps and typing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace PhoneStandIn
{
    public static class Phone
    {
        static UiThread ui;
        static Page shown;
        static readonly object printLock = new object();
        static readonly StringBuilder log = new StringBuilder();

        /// <summary>Everything printed so far: pushes, pops, alerts and errors.</summary>
        public static string Log { get { lock (printLock) return log.ToString(); } }

        public static void Print(string line)
        {
            lock (printLock)
            {
                log.AppendLine(line);
                System.Console.WriteLine(line);
            }
        }

        /// <summary>What Forms.Init does on a phone: platform services, system resources, the UI thread.</summary>
        public static void Init()
        {
            ui = new UiThread();
            Device.PlatformServices = new PlatformServices(ui);
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
        }

        /// <summary>Builds the app on the UI thread and puts it on the screen.</summary>
        public static Application Start(Func<Application> createApp)
        {
            return ui.Invoke(() =>
            {
                var app = createApp();
                // A phone shows a dialog and waits for the user. Here every alert is answered at
                // once. The button pressed is Accept, or Cancel when there is no Accept, and the
                // awaited result is true only when an Accept button exists.
                MessagingCenter.Subscribe<Page, AlertArguments>(app, Page.AlertSignalName, (page, alert) =>
                {
                    string button = alert.Accept ?? alert.Cancel;
                    Print("> alert \"" + alert.Title + "\": " + alert.Message + " [" + button + "]");
                    alert.SetResult(alert.Accept != null);
                });
                app.ModalPushed += (s, e) => { Print("> push modal " + e.Modal.GetType().Name); Refresh(); };
                app.ModalPopped += (s, e) => { Print("> pop modal " + e.Modal.GetType().Name); Refresh(); };
                if (app.MainPage is TabbedPage tabs)
                {
                    tabs.CurrentPageChanged += (s, e) => Refresh();
                    foreach (var nav in tabs.Children.OfType<NavigationPage>())
                    {
                        nav.Pushed += (s, e) => { Print("> push " + e.Page.GetType().Name); Refresh(); };
                        nav.Popped += (s, e) => { Print("> pop " + e.Page.GetType().Name); Refresh(); };
                    }
                }
                app.SendStart();
                Refresh();
                return app;
            });
        }

        /// <summary>The page the user sees: the top modal, else the current tab's top page.</summary>
        public static Page Top()
        {
            var app = Application.Current;
            var modals = app.NavigationProxy.ModalStack;
            Page page = modals.Count > 0 ? modals[modals.Count - 1] : app.MainPage;
            while (page is IPageContainer<Page> container && container.CurrentPage != null)
            {
                page = container.CurrentPage;
            }
            return page;
        }

        /// <summary>
        /// On a phone each page on the screen's stacks has its renderer; until then Xamarin.Forms
        /// holds a page's alerts back.
        /// </summary>
        static void Render(Page page)
        {
            // No native view is made for the page. Only the flag that Xamarin.Forms checks before
            // it lets a page's alerts through is set, on every page in the stacks and their
            // children.
            page.IsPlatformEnabled = true;
            IEnumerable<Page> pages = page is NavigationPage nav ? nav.Navigation.NavigationStack : (page as MultiPage<Page>)?.Children;
            foreach (var child in pages ?? (IEnumerable<Page>)new Page[0])
            {
                Render(child);
            }
        }

        static void Refresh()
        {
            Render(Application.Current.MainPage);
            foreach (var modal in Application.Current.NavigationProxy.ModalStack)
            {
                Render(modal);
            }
            var top = Top();
            if (top == shown)
            {
                return;
            }
            var old = shown;
            shown = top;
            old?.SendDisappearing();
            top.SendAppearing();
        }

        /// <summary>Reads commands, one a line, until quit or the end of the input.</summary>
        public static void Console(TextReader input)
        {
            string line;
            while ((line = input.ReadLine()) != null)
            {
                if (line.Trim() == "quit")
                {
                    break;
                }
                string result = Run(line);
                if (result.Length > 0)
                {
                    lock (printLock) System.Console.Write(result);
                }
            }
        }

        /// <summary>Runs one command on the UI thread and returns what it shows.</summary>
        public static string Run(string line)
        {
            return ui.Invoke(() =>
            {
                try
                {
                    return Command(line.Trim());
                }
                catch (Exception e)
                {
                    return "? " + e.Message + "\n";
                }
            });
        }

        static string Command(string line)
        {
            var parts = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0)
            {
                return "";
            }
            string verb = parts[0];
            string name = parts.Length > 1 ? parts[1] : null;
            string rest = parts.Length > 2 ? parts[2] : null;
            switch (verb)
            {
                case "show":
                    return Show();
                case "type":
                    var entry = Find<InputView>(name);
                    entry.Text = rest ?? "";
                    return "";
                case "tap":
                    Tap(Child(Find<Element>(name), rest));
                    return "";
                case "select":
                    var target = Find<Element>(name);
                    int index = int.Parse(rest);
                    if (target is Picker picker)
                    {
                        picker.SelectedIndex = index;
                    }
                    else
                    {
                        ((ListView)target).NotifyRowTapped(index, null);
                    }
                    return "";
                case "refresh":
                    Find<ListView>(name).BeginRefresh();
                    return "";
                case "tab":
                    var tabs = (TabbedPage)Application.Current.MainPage;
                    tabs.CurrentPage = tabs.Children[int.Parse(name)];
                    return "";
                case "back":
                    Back();
                    return "";
                default:
                    return "? commands: show, type NAME TEXT, tap NAME [i], select NAME i, refresh NAME, tab i, back, quit\n";
            }
        }

        static T Find<T>(string name) where T : Element
        {
            if (name == null)
            {
                throw new ArgumentException("a name is needed");
            }
            var found = Top().FindByName(name) as T;
            if (found == null)
            {
                throw new ArgumentException("no " + typeof(T).Name + " named " + name + " on " + Top().GetType().Name);
            }
            return found;
        }

        static Element Child(Element element, string index)
        {
            if (index == null)
            {
                return element;
            }
            return Items(element).ElementAt(int.Parse(index));
        }

        static bool HasTap(Element element) => element is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any();

        /// <summary>
        /// The children of a layout as the user counts them on the screen: visible ones, looking
        /// through the unnamed layouts that only arrange others.
        /// </summary>
        static IEnumerable<Element> Items(Element layout)
        {
            foreach (var child in ((IElementController)layout).LogicalChildren.ToList())
            {
                if (child is VisualElement visual && !visual.IsVisible)
                {
                    continue;
                }
                if (child is Layout && child.StyleId == null && !HasTap(child))
                {
                    foreach (var inner in Items(child))
                    {
                        yield return inner;
                    }
                }
                else if (child is Label || child is Button || child is InputView || child is Image || child is WebView || child is Picker || child is ListView || child is Layout)
                {
                    yield return child;
                }
            }
        }

        static void Tap(Element element)
        {
            if (element is Button button)
            {
                if (button.IsEnabled)
                {
                    button.SendClicked();
                }
                return;
            }
            // A tap reaches the nearest view, from the one tapped up, that has a tap recognizer.
            for (var e = element; e != null; e = e.Parent)
            {
                if (e is View view)
                {
                    var recognizer = view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
                    if (recognizer != null)
                    {
                        // Only the first TapGestureRecognizer fires, and its NumberOfTapsRequired
                        // is not checked. On a phone, a recognizer that needs two taps would not
                        // fire on a single tap.
                        recognizer.SendTapped(view);
                        return;
                    }
                }
            }
            throw new ArgumentException("nothing to tap there");
        }

        static void Back()
        {
            var app = Application.Current;
            var modals = app.NavigationProxy.ModalStack;
            if (modals.Count > 0)
            {
                var modal = modals[modals.Count - 1];
                if (!modal.SendBackButtonPressed())
                {
                    app.MainPage.Navigation.PopModalAsync();
                }
            }
            else if (!app.MainPage.SendBackButtonPressed())
            {
                // On Android, an unhandled back press sends the app to the background. Here it is
                // only printed, and the app keeps running and taking commands.
                Print("> the app goes to the background");
            }
        }

        static string Show()
        {
            var text = new StringBuilder();
            if (Application.Current.MainPage is TabbedPage tabs)
            {
                text.Append("tabs:");
                foreach (var tab in tabs.Children)
                {
                    text.Append(tab == tabs.CurrentPage ? " [" + tab.Title + "]" : " " + tab.Title);
                }
                text.Append("; modals: " + Application.Current.NavigationProxy.ModalStack.Count + "\n");
            }
            var page = Top();
            text.Append("page " + page.GetType().Name + " \"" + page.Title + "\"\n");
            if (page is ContentPage content && content.Content != null)
            {
                Describe(content.Content, 1, text, new Dictionary<Element, string>());
            }
            return text.ToString();
        }

        static void Describe(Element element, int depth, StringBuilder text, Dictionary<Element, string> handles)
        {
            if (element is VisualElement visual && !visual.IsVisible)
            {
                return;
            }
            string indent = new string(' ', depth * 2);
            string name = element.StyleId != null ? "[" + element.StyleId + "] " : "";
            // An unnamed thing to tap is shown as its named layout and its place in it.
            if (name.Length == 0 && handles.TryGetValue(element, out string handle))
            {
                name = "[" + handle + "] ";
            }
            if (element is Layout && element.StyleId != null)
            {
                handles = new Dictionary<Element, string>(handles);
                int place = 0;
                foreach (var item in Items(element))
                {
                    if (item.StyleId == null && (item is Button || HasTap(item)))
                    {
                        handles[item] = element.StyleId + " " + place;
                    }
                    place++;
                }
            }
            string line = null;
            switch (element)
            {
                case Label label:
                    line = "Label: " + (label.FormattedText?.ToString() ?? label.Text);
                    break;
                case Button button:
                    line = "Button: " + button.Text + (button.IsEnabled ? "" : " (disabled)");
                    break;
                case InputView input:
                    line = element.GetType().Name + ": " + input.Text;
                    break;
                case Image image:
                    line = "Image: " + Source(image.Source);
                    break;
                case WebView web:
                    line = "WebView: " + (web.Source is HtmlWebViewSource html ? Flat(html.Html) : (web.Source as UrlWebViewSource)?.Url);
                    break;
                case Picker picker:
                    line = "Picker: " + string.Join(" | ", picker.Items) + "; selected: " + picker.SelectedItem;
                    break;
                case ListView list:
                    text.Append(indent + name + "ListView" + (list.IsRefreshing ? " (refreshing)" : "") + "\n");
                    int row = 0;
                    // The rows the list itself holds, as a renderer reads them: a source that
                    // raises no change events is not read again.
                    foreach (Cell cell in list.TemplatedItems)
                    {
                        text.Append(indent + "  row " + row++ + ":\n");
                        if (cell is ViewCell viewCell)
                        {
                            Describe(viewCell.View, depth + 2, text, new Dictionary<Element, string>());
                        }
                        else
                        {
                            text.Append(indent + "    " + cell.BindingContext + "\n");
                        }
                    }
                    return;
                case Layout _:
                    if (name.Length > 0 || HasTap(element))
                    {
                        line = element.GetType().Name;
                    }
                    break;
            }
            if (line != null)
            {
                text.Append(indent + name + line.Replace("\n", " / ") + "\n");
                if (element is Layout && name.Length > 0)
                {
                    depth++;
                }
            }
            foreach (var child in ((IElementController)element).LogicalChildren.ToList())
            {
                Describe(child, depth, text, handles);
            }
        }

        static string Source(ImageSource source)
        {
            switch (source)
            {
                case FileImageSource file: return file.File;
                case UriImageSource uri: return uri.Uri?.ToString();
                case null: return "";
                default: return "(" + source.GetType().Name + ")";
            }
        }

        static string Flat(string html)
        {
            return string.Join(" ", (html ?? "").Split(new[] { '\r', '\n', '\t' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()).Where(s => s.Length > 0));
        }
    }
}
