// Stand-in for Windows.ApplicationModel, view management and display: the package folder, launch and suspend, the snapped layout.
using System;
using Windows.Foundation;
using Windows.Storage;

namespace Windows.ApplicationModel
{
    public sealed class Package
    {
        private static readonly Package current = new Package();

        public static Package Current { get { return current; } }

        /// <summary>
        /// The folder of the app's binary.
        /// </summary>
        public StorageFolder InstalledLocation
        {
            get { return new StorageFolder(AppContext.BaseDirectory); }
        }
    }

    public sealed class SuspendingDeferral
    {
        internal bool IsComplete;

        public void Complete()
        {
            IsComplete = true;
        }
    }

    public sealed class SuspendingOperation
    {
        internal SuspendingDeferral Deferral;

        public SuspendingDeferral GetDeferral()
        {
            Deferral = new SuspendingDeferral();
            return Deferral;
        }
    }

    public sealed class SuspendingEventArgs : EventArgs
    {
        public SuspendingOperation SuspendingOperation { get; } = new SuspendingOperation();
    }

    public delegate void SuspendingEventHandler(object sender, SuspendingEventArgs e);
}

namespace Windows.ApplicationModel.Activation
{
    public enum ApplicationExecutionState
    {
        NotRunning,
        Running,
        Suspended,
        Terminated,
        ClosedByUser
    }

    public sealed class LaunchActivatedEventArgs
    {
        public ApplicationExecutionState PreviousExecutionState { get; internal set; }
    }
}

namespace Windows.UI.ViewManagement
{
    public enum ApplicationLayoutState
    {
        FullScreen,
        Filled,
        Snapped
    }

    public sealed class ApplicationLayoutChangedEventArgs
    {
    }

    public sealed class ApplicationLayout
    {
        private static ApplicationLayout current;

        public static ApplicationLayoutState Value { get; private set; }

        public event TypedEventHandler<ApplicationLayout, ApplicationLayoutChangedEventArgs> LayoutChanged;

        public static ApplicationLayout GetForCurrentView()
        {
            if (current == null)
                current = new ApplicationLayout();
            return current;
        }

        /// <summary>
        /// A new launch starts with a new full-screen view.
        /// </summary>
        internal static void Reset()
        {
            Value = ApplicationLayoutState.FullScreen;
            current = null;
        }

        internal static void Change(ApplicationLayoutState state)
        {
            Value = state;
            ApplicationLayout layout = GetForCurrentView();
            if (layout.LayoutChanged != null)
                layout.LayoutChanged(layout, new ApplicationLayoutChangedEventArgs());
        }
    }
}

namespace Windows.Graphics.Display
{
    public delegate void DisplayPropertiesEventHandler(object sender);

    public static class DisplayProperties
    {
        /// <summary>
        /// No code raises this event in this stub, whereas the platform raises it when the display
        /// orientation changes.
        /// </summary>
        public static event DisplayPropertiesEventHandler OrientationChanged;
    }
}

namespace Windows.UI.Xaml.Data
{
    /// <summary>
    /// Only IsSourceGrouped exists here. The platform class also has Source and View.
    /// </summary>
    public sealed class CollectionViewSource : DependencyObject
    {
        public bool IsSourceGrouped { get; set; }
    }
}
