// Stand-in for Windows.UI.Xaml.Input: the key, pointer and manipulation events the app handles.
using Windows.System;

namespace Windows.UI.Xaml.Input
{
    public sealed class KeyEventArgs : RoutedEventArgs
    {
        public VirtualKey Key { get; internal set; }
    }

    public delegate void KeyEventHandler(object sender, KeyEventArgs e);

    /// <summary>
    /// Carries no pointer or position here, unlike the platform's pointer event arguments, which
    /// report both.
    /// </summary>
    public sealed class PointerEventArgs : RoutedEventArgs
    {
    }

    public delegate void PointerEventHandler(object sender, PointerEventArgs e);

    public sealed class ManipulationStartingEventArgs : RoutedEventArgs
    {
        public bool Handled { get; set; }
    }

    public delegate void ManipulationStartingEventHandler(object sender, ManipulationStartingEventArgs e);

    public sealed class ManipulationStartedEventArgs : RoutedEventArgs
    {
    }

    public delegate void ManipulationStartedEventHandler(object sender, ManipulationStartedEventArgs e);

    public sealed class ManipulationCompletedEventArgs : RoutedEventArgs
    {
    }

    public delegate void ManipulationCompletedEventHandler(object sender, ManipulationCompletedEventArgs e);
}
