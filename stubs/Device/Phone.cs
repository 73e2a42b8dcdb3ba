// Stand-in for the phone that runs the app: it starts the launcher activity as Android's launcher
// does, turns touches into what a renderer sends the views, and reads the screen back as text.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Android.App;
using Android.Content;
using CarouselView.FormsPlugin.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Host
{
    /// <summary>
    /// Loads the app assembly, finds the single type whose Activity attribute marks it as main
    /// launcher, and calls its protected OnCreate by reflection with a null bundle. Each touch
    /// method then finds a named view on the current page that is visible up to the page, and sets
    /// its values the way a renderer would. Do maps a typed line onto those methods, and Screen
    /// walks the page's logical tree into text.
    /// </summary>
    public class Phone
    {
        public static readonly string DefaultDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "com.teldavio.heartdonor");

        private readonly FormsAppCompatActivity m_Activity;

        /// <summary>
        /// Starts the app's launcher activity with no saved state. clearData empties the app's
        /// data folder first, as Android's "Clear data" does.
        /// </summary>
        public Phone(string dataFolder, bool clearData)
        {
            if (clearData && Directory.Exists(dataFolder))
                Directory.Delete(dataFolder, true);
            Context.DataFolder = dataFolder;

            Type launcher = Assembly.Load("HeartDonor.Android").GetTypes()
                .Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            m_Activity = (FormsAppCompatActivity)Activator.CreateInstance(launcher);
            launcher.GetMethod("OnCreate", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(m_Activity, new object[] { null });
        }

        public Page Page
        {
            get
            {
                Page main = m_Activity.Application.MainPage;
                return (main as NavigationPage)?.CurrentPage ?? main;
            }
        }

        public void Type(string name, string text)
        {
            IElementController entry = Find<Entry>(name);
            // The whole text arrives in one change between focus and unfocus, whereas a keyboard
            // on a device changes it once per keystroke.
            entry.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
            entry.SetValueFromRenderer(Entry.TextProperty, text);
            entry.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
        }

        public void Pick(string name, string item)
        {
            Picker picker = Find<Picker>(name);
            if (!picker.Items.Contains(item))
                throw new ArgumentException("No item " + item + " in " + name);
            ((IElementController)picker).SetValueFromRenderer(Picker.SelectedIndexProperty, picker.Items.IndexOf(item));
        }

        public void Toggle(string name)
        {
            Switch toggle = Find<Switch>(name);
            ((IElementController)toggle).SetValueFromRenderer(Switch.IsToggledProperty, !toggle.IsToggled);
        }

        public void Click(string name)
        {
            Button button = Find<Button>(name);
            if (button.IsEnabled)
                button.SendClicked();
        }

        public void Tap(string name)
        {
            View view = Find<View>(name);
            foreach (TapGestureRecognizer tap in view.GestureRecognizers.OfType<TapGestureRecognizer>())
                tap.SendTapped(view);
        }

        public void Menu(string text)
        {
            ToolbarItem item = NavigationPage.GetHasNavigationBar(Page) ? Page.ToolbarItems.FirstOrDefault(i => i.Text == text) : null;
            if (item == null)
                throw new ArgumentException("No menu item " + text);
            ((IMenuItemController)item).Activate();
        }

        public void Swipe(string name, int position)
        {
            Find<CarouselViewControl>(name).Position = position;
        }

        /// <summary>
        /// Plays one typed line; false where the line can't be followed.
        /// </summary>
        public bool Do(string line)
        {
            string[] words = line.Trim().Split(' ', 3);
            string rest = words.Length > 2 ? words[2] : string.Empty;
            try
            {
                switch (words[0])
                {
                    case "type": Type(words[1], rest); break;
                    case "pick": Pick(words[1], rest); break;
                    case "toggle": Toggle(words[1]); break;
                    case "click": Click(words[1]); break;
                    case "tap": Tap(words[1]); break;
                    case "menu": Menu(line.Trim().Substring(4).Trim()); break;
                    case "swipe": Swipe(words[1], int.Parse(rest)); break;
                    default: return false;
                }
                return true;
            }
            catch (Exception e) when (e is ArgumentException || e is IndexOutOfRangeException || e is FormatException)
            {
                return false;
            }
        }

        /// <summary>
        /// The navigation bar where it is shown, then each visible view of the page, a line each.
        /// </summary>
        public string Screen()
        {
            var screen = new StringBuilder();
            if (NavigationPage.GetHasNavigationBar(Page))
                screen.AppendLine("[" + Page.Title + "] " + string.Join(" ", Page.ToolbarItems.Select(i => i.Text)));
            Describe(Page, screen);
            return screen.ToString();
        }

        private static void Describe(Element element, StringBuilder screen)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                return;

            string shows = Shows(element);
            if (shows != null)
                screen.AppendLine(element.GetType().Name + (element.StyleId == null ? "" : " " + element.StyleId) + ": " + shows);

            foreach (Element child in ((IElementController)element).LogicalChildren)
                Describe(child, screen);
        }

        private static string Shows(Element element)
        {
            switch (element)
            {
                case Label label:
                    // Tags are dropped as the HTML label's renderer does.
                    string text = label.FormattedText?.ToString() ?? label.Text ?? string.Empty;
                    return WebUtility.HtmlDecode(Regex.Replace(Regex.Replace(text, "<[^>]*>", " "), @"\s+", " ").Trim());
                case Entry entry:
                    return entry.Text ?? string.Empty;
                case Picker picker:
                    return (string)picker.SelectedItem ?? picker.Title;
                case Switch toggle:
                    return toggle.IsToggled ? "on" : "off";
                case Button button:
                    return button.Text + (button.IsEnabled ? string.Empty : " (disabled)");
                case BoxView box:
                    return box.Color.ToHex();
                default:
                    return null;
            }
        }

        private T Find<T>(string name) where T : View
        {
            // A view is reachable only while it and all its parents up to the page are shown.
            var view = Page.FindByName(name) as T;
            for (Element e = view; e != Page; e = e.Parent)
                if (e == null || (e is VisualElement v && !v.IsVisible))
                    throw new ArgumentException("No view " + name + " on the screen");
            return view;
        }
    }
}
