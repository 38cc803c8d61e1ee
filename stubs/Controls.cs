// Stand-in for Windows.UI.Xaml.Controls and its Primitives: panels, content controls, text, images and the web view.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Navigation;

namespace Windows.UI.Xaml.Controls
{
    public enum Orientation
    {
        Vertical,
        Horizontal
    }

    public enum ZoomMode
    {
        Disabled,
        Enabled
    }

    /// <summary>
    /// A panel's children; adding one makes the panel its parent.
    /// </summary>
    public sealed class UIElementCollection : Collection<UIElement>
    {
        private readonly UIElement owner;

        internal UIElementCollection(UIElement owner)
        {
            this.owner = owner;
        }

        protected override void InsertItem(int index, UIElement item)
        {
            base.InsertItem(index, item);
            owner.Adopt(item);
        }

        protected override void RemoveItem(int index)
        {
            owner.Release(this[index]);
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            foreach (UIElement item in this)
                owner.Release(item);
            base.ClearItems();
        }
    }

    public class Panel : FrameworkElement
    {
        public Panel()
        {
            Children = new UIElementCollection(this);
        }

        public UIElementCollection Children { get; private set; }
        public Brush Background { get; set; }

        internal override IEnumerable<UIElement> ChildElements { get { return Children; } }
    }

    public class ColumnDefinition
    {
        public GridLength Width { get; set; }
    }

    public class RowDefinition
    {
        public GridLength Height { get; set; }
    }

    public class Grid : Panel
    {
        public List<ColumnDefinition> ColumnDefinitions { get; } = new List<ColumnDefinition>();
        public List<RowDefinition> RowDefinitions { get; } = new List<RowDefinition>();

        /// <summary>
        /// Only affects layout, which the stand-in does not do.
        /// </summary>
        public static void SetColumn(FrameworkElement element, int value)
        {
        }
    }

    public class StackPanel : Panel
    {
        public Orientation Orientation { get; set; }
    }

    public class Canvas : Panel
    {
        public static void SetLeft(UIElement element, double length) { element.CanvasLeft = length; }
        public static void SetTop(UIElement element, double length) { element.CanvasTop = length; }
        public static double GetLeft(UIElement element) { return element.CanvasLeft; }
        public static double GetTop(UIElement element) { return element.CanvasTop; }
    }

    public class Control : FrameworkElement
    {
        public bool IsEnabled { get; set; } = true;
        public Brush Foreground { get; set; }

        /// <summary>
        /// Moves the window's focus here: the element that had it loses it first.
        /// </summary>
        public bool Focus()
        {
            Window window = Window.Current;
            if (window.FocusedElement == this)
                return true;
            UIElement previous = window.FocusedElement;
            window.FocusedElement = this;
            if (previous != null)
                previous.RaiseFocusChange(false);
            RaiseFocusChange(true);
            return true;
        }
    }

    public class ContentControl : Control
    {
        private object content;

        public object Content
        {
            get { return content; }
            set
            {
                Release(content);
                content = value;
                Adopt(content);
            }
        }

        internal override IEnumerable<UIElement> ChildElements
        {
            get { return content is UIElement ? new[] { (UIElement)content } : Enumerable.Empty<UIElement>(); }
        }
    }

    public class UserControl : ContentControl
    {
    }

    public class Button : ButtonBase
    {
    }

    public class ApplicationBar : ContentControl
    {
        public bool IsOpen { get; set; }
    }

    public class ScrollViewer : ContentControl
    {
        public double HorizontalOffset { get; private set; }
        /// <summary>
        /// This is always 0 in this stub, so ScrollToHorizontalOffset always leaves the offset at
        /// 0. On the platform, the scrollable width comes from the content's extent minus the
        /// viewport.
        /// </summary>
        public double ScrollableWidth { get { return 0; } }
        public ZoomMode ZoomMode { get; set; }

        public void ScrollToHorizontalOffset(double offset)
        {
            HorizontalOffset = Math.Max(0, Math.Min(offset, ScrollableWidth));
        }

        /// <summary>
        /// The empty body here changes no zoom, unlike the platform's ScrollViewer, which zooms its
        /// content to the factor.
        /// </summary>
        public void ZoomToFactor(float factor)
        {
        }
    }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; } = "";
    }

    public class TextBox : Control
    {
        public string Text { get; set; } = "";
    }

    public sealed class Image : FrameworkElement
    {
        public ImageSource Source { get; set; }
    }

    public sealed class NotifyEventArgs : EventArgs
    {
        public string Value { get; internal set; }
    }

    public delegate void NotifyEventHandler(object sender, NotifyEventArgs e);

    /// <summary>
    /// Fetches the pages it is sent to and keeps them; it renders nothing and runs no script.
    /// </summary>
    public class WebView : FrameworkElement
    {
        private int navigation;
        private bool failed;

        /// <summary>
        /// The address or HTML the view was last sent to, and what its fetch gave back
        /// </summary>
        internal string Location;
        internal string Document;

        public event NotifyEventHandler ScriptNotify;
        public event LoadCompletedEventHandler LoadCompleted;

        public void Navigate(Uri source)
        {
            int current = ++navigation;
            failed = false;
            Location = source.ToString();
            Document = null;
            Host host = Host.Current;
            Task.Run(async () =>
            {
                string page = null;
                try
                {
                    using (HttpClient client = new HttpClient())
                    using (HttpResponseMessage response = await client.GetAsync(source))
                        page = await response.Content.ReadAsStringAsync();
                }
                catch (Exception)
                {
                }
                host.Post(() => OnFetched(current, page));
            });
        }

        /// <summary>
        /// The document is set at once and no LoadCompleted is raised, unlike the platform's
        /// WebView, which raises LoadCompleted once the string has loaded.
        /// </summary>
        public void NavigateToString(string text)
        {
            navigation++;
            failed = false;
            Location = "(html)";
            Document = text;
        }

        /// <summary>
        /// Runs nothing and returns ""; it throws after a failed fetch, as scripts on the platform's error page do.
        /// </summary>
        public string InvokeScript(string scriptName, string[] arguments)
        {
            if (failed)
                throw new COMException("The page could not be loaded, so it runs no script.");
            return "";
        }

        internal void RaiseScriptNotify(string value)
        {
            if (ScriptNotify != null)
                ScriptNotify(this, new NotifyEventArgs { Value = value });
        }

        private void OnFetched(int current, string page)
        {
            if (current != navigation)
                return;
            failed = page == null;
            Document = page;
            if (LoadCompleted != null)
                LoadCompleted(this, new NavigationEventArgs());
        }
    }
}

namespace Windows.UI.Xaml.Controls.Primitives
{
    public class ButtonBase : ContentControl
    {
        public event RoutedEventHandler Click;

        internal void RaiseClick()
        {
            if (Click != null)
                Click(this, new RoutedEventArgs());
        }
    }

    public sealed class Popup : FrameworkElement
    {
        private UIElement child;
        private bool isOpen;

        public UIElement Child
        {
            get { return child; }
            set
            {
                Release(child);
                child = value;
                Adopt(child);
            }
        }

        public bool IsOpen
        {
            get { return isOpen; }
            set
            {
                if (isOpen == value)
                    return;
                isOpen = value;
                EventHandler<object> handler = value ? Opened : Closed;
                if (handler != null)
                    handler(this, null);
            }
        }

        public event EventHandler<object> Opened;
        public event EventHandler<object> Closed;

        internal override IEnumerable<UIElement> ChildElements
        {
            get { return child != null ? new[] { child } : Enumerable.Empty<UIElement>(); }
        }
    }
}

namespace Windows.UI.Xaml.Navigation
{
    public sealed class NavigationEventArgs : EventArgs
    {
    }

    public delegate void LoadCompletedEventHandler(object sender, NavigationEventArgs e);
}

namespace Windows.UI.Xaml.Documents
{
    internal static class NamespaceMarker { }
}
