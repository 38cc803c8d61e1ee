// Stand-in for Windows.UI.Xaml: the element tree, application, window and timer, headless and without layout.
using System;
using System.Collections.Generic;
using System.Linq;
using Windows.ApplicationModel;
using Windows.ApplicationModel.Activation;
using Windows.Foundation;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;

namespace Windows.UI.Xaml
{
    public class DependencyObject
    {
        /// <summary>
        /// The x:Name scope of the XAML file that made this object, or of the file whose root it is.
        /// </summary>
        internal Dictionary<string, object> NameScope;
    }

    public enum Visibility
    {
        Visible,
        Collapsed
    }

    public enum VerticalAlignment
    {
        Top,
        Center,
        Bottom,
        Stretch
    }

    public struct Thickness
    {
        public double Left;
        public double Top;
        public double Right;
        public double Bottom;
    }

    public static class ThicknessHelper
    {
        public static Thickness FromLengths(double left, double top, double right, double bottom)
        {
            return new Thickness { Left = left, Top = top, Right = right, Bottom = bottom };
        }
    }

    public enum GridUnitType
    {
        Auto,
        Pixel,
        Star
    }

    public struct GridLength
    {
        public double Value;
        public GridUnitType GridUnitType;
    }

    public struct Duration
    {
        public TimeSpan TimeSpan;
    }

    public static class DurationHelper
    {
        public static Duration FromTimeSpan(TimeSpan timeSpan)
        {
            return new Duration { TimeSpan = timeSpan };
        }
    }

    public class RoutedEventArgs : EventArgs
    {
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class SizeChangedEventArgs : RoutedEventArgs
    {
        public Size NewSize { get; internal set; }
    }

    public delegate void SizeChangedEventHandler(object sender, SizeChangedEventArgs e);

    /// <summary>
    /// Unlike the platform's ResourceDictionary, which is keyed like a dictionary, this one is a
    /// plain list, so resources keep no key and cannot be looked up by one.
    /// </summary>
    public class ResourceDictionary : List<object>
    {
    }

    public class UIElement : DependencyObject
    {
        internal UIElement ParentElement;
        internal bool IsLoaded;
        internal double CanvasLeft;
        internal double CanvasTop;

        public Visibility Visibility { get; set; }
        public double Opacity { get; set; } = 1;
        public Transform RenderTransform { get; set; }

        public event KeyEventHandler KeyUp;
        public event RoutedEventHandler GotFocus;
        public event RoutedEventHandler LostFocus;
        public event PointerEventHandler PointerEntered;
        public event PointerEventHandler PointerExited;
        public event ManipulationStartingEventHandler ManipulationStarting;
        public event ManipulationStartedEventHandler ManipulationStarted;
        public event ManipulationCompletedEventHandler ManipulationCompleted;

        /// <summary>
        /// The elements this one holds, in the order the host shows them.
        /// </summary>
        internal virtual IEnumerable<UIElement> ChildElements { get { return Enumerable.Empty<UIElement>(); } }

        internal void Adopt(object child)
        {
            UIElement element = child as UIElement;
            if (element == null)
                return;
            element.ParentElement = this;
            if (IsLoaded)
                RaiseLoaded(element);
        }

        internal void Release(object child)
        {
            UIElement element = child as UIElement;
            if (element != null && element.ParentElement == this)
                element.ParentElement = null;
        }

        internal static void RaiseLoaded(UIElement element)
        {
            if (element.IsLoaded)
                return;
            element.IsLoaded = true;
            element.OnLoaded();
            foreach (UIElement child in element.ChildElements.ToList())
                RaiseLoaded(child);
        }

        internal virtual void OnLoaded()
        {
        }

        internal void RaiseKeyUp(KeyEventArgs e)
        {
            if (KeyUp != null)
                KeyUp(this, e);
        }

        internal void RaiseFocusChange(bool got)
        {
            RoutedEventHandler handler = got ? GotFocus : LostFocus;
            if (handler != null)
                handler(this, new RoutedEventArgs());
        }
    }

    public class FrameworkElement : UIElement
    {
        internal static readonly Size WindowSize = new Size(1366, 768);

        public string Name { get; set; }
        public double Width { get; set; } = double.NaN;
        public double Height { get; set; } = double.NaN;
        public Thickness Margin { get; set; }
        public VerticalAlignment VerticalAlignment { get; set; }
        public ResourceDictionary Resources { get; } = new ResourceDictionary();

        /// <summary>
        /// With no layout pass, the window's content reports the fixed 1366 by 768 window size and
        /// any other element reports its set Width, or 0 when Width is unset, where the platform
        /// reports the size its layout gave.
        /// </summary>
        public double ActualWidth
        {
            get { return IsWindowContent ? WindowSize.Width : (double.IsNaN(Width) ? 0 : Width); }
        }

        public double ActualHeight
        {
            get { return IsWindowContent ? WindowSize.Height : (double.IsNaN(Height) ? 0 : Height); }
        }

        public DependencyObject Parent { get { return ParentElement; } }

        public event RoutedEventHandler Loaded;
        public event RoutedEventHandler Unloaded;
        public event SizeChangedEventHandler SizeChanged;

        private bool IsWindowContent
        {
            get { return Window.Current != null && Window.Current.Content == this; }
        }

        public object FindName(string name)
        {
            for (UIElement element = this; element != null; element = element.ParentElement)
            {
                object found;
                if (element.NameScope != null && element.NameScope.TryGetValue(name, out found))
                    return found;
            }
            return null;
        }

        internal override void OnLoaded()
        {
            if (Loaded != null)
                Loaded(this, new RoutedEventArgs());
        }

        internal void RaiseSizeChanged(Size size)
        {
            if (SizeChanged != null)
                SizeChanged(this, new SizeChangedEventArgs { NewSize = size });
        }
    }

    public class UnhandledExceptionEventArgs : EventArgs
    {
        public Exception Exception { get; internal set; }
        public bool Handled { get; set; }
    }

    public delegate void UnhandledExceptionEventHandler(object sender, UnhandledExceptionEventArgs e);

    public class Application
    {
        public event SuspendingEventHandler Suspending;
        public event UnhandledExceptionEventHandler UnhandledException;

        protected virtual void OnLaunched(LaunchActivatedEventArgs args)
        {
        }

        /// <summary>
        /// Launches the app and reads the host's commands from standard input until it ends.
        /// </summary>
        public void Run()
        {
            Environment.ExitCode = Run(Console.In, Console.Out, Environment.GetCommandLineArgs().Skip(1).ToArray());
        }

        /// <summary>
        /// Launches the app and runs the commands of <paramref name="input"/>; returns the exit code.
        /// </summary>
        public int Run(global::System.IO.TextReader input, global::System.IO.TextWriter output, params string[] args)
        {
            return new Host(this, input, output).Run(args);
        }

        public static void LoadComponent(object component, Uri resourceLocator)
        {
            XamlLoader.Load(component, resourceLocator);
        }

        internal void Launch(LaunchActivatedEventArgs args)
        {
            OnLaunched(args);
        }

        internal void RaiseSuspending(SuspendingEventArgs args)
        {
            if (Suspending != null)
                Suspending(this, args);
        }

        /// <summary>
        /// Returns true when a handler marked the exception handled.
        /// </summary>
        internal bool RaiseUnhandledException(Exception exception)
        {
            UnhandledExceptionEventArgs args = new UnhandledExceptionEventArgs { Exception = exception };
            if (UnhandledException != null)
                UnhandledException(this, args);
            return args.Handled;
        }
    }

    public sealed class Window
    {
        public static Window Current { get; internal set; }

        internal UIElement FocusedElement;
        internal bool Activated;

        public UIElement Content { get; set; }

        /// <summary>
        /// The first activation loads the content's tree and gives it its one size change.
        /// </summary>
        public void Activate()
        {
            if (Activated || Content == null)
                return;
            Activated = true;
            UIElement.RaiseLoaded(Content);
            FrameworkElement content = Content as FrameworkElement;
            if (content != null)
                content.RaiseSizeChanged(FrameworkElement.WindowSize);
        }
    }

    public class DispatcherTimer
    {
        internal DateTime Due;

        public TimeSpan Interval { get; set; }
        /// <summary>
        /// This is an internal field the app cannot read, where the platform's DispatcherTimer
        /// exposes IsEnabled as a public read-only property.
        /// </summary>
        internal bool IsEnabled;

        public event EventHandler<object> Tick;

        public void Start()
        {
            Due = DateTime.UtcNow + Interval;
            if (!IsEnabled)
                Host.Current.Timers.Add(this);
            IsEnabled = true;
        }

        public void Stop()
        {
            if (!IsEnabled)
                return;
            IsEnabled = false;
            Host.Current.Timers.Remove(this);
        }

        internal void RaiseTick()
        {
            Due = DateTime.UtcNow + Interval;
            if (Tick != null)
                Tick(this, null);
        }
    }
}
