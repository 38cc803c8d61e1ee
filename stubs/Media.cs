// Stand-in for Windows.UI.Xaml.Media, its Imaging and Animation, and Shapes: values that are kept and never drawn.
using System;
using System.Collections.Generic;
using System.IO;
using Windows.Foundation;
using Windows.Storage.Streams;
using Windows.UI;
using Windows.UI.Xaml.Controls;

namespace Windows.UI.Xaml.Media
{
    public class Brush : DependencyObject
    {
    }

    public sealed class SolidColorBrush : Brush
    {
        /// <summary>
        /// The colour is dropped in this stub, unlike the platform's brush, which keeps it in its
        /// Color property.
        /// </summary>
        public SolidColorBrush(Color color)
        {
        }
    }

    public sealed class GradientStop : DependencyObject
    {
        public Color Color { get; set; }
        public double Offset { get; set; }
    }

    public sealed class LinearGradientBrush : Brush
    {
        public Point StartPoint { get; set; }
        public Point EndPoint { get; set; }
        public List<GradientStop> GradientStops { get; } = new List<GradientStop>();
    }

    /// <summary>
    /// Remembers the web view it would paint.
    /// </summary>
    public sealed class WebViewBrush : Brush
    {
        internal WebView Source;

        public void SetSource(WebView source)
        {
            Source = source;
        }

        /// <summary>
        /// Does nothing here, where the platform's brush repaints itself from the web view's
        /// current content.
        /// </summary>
        public void Redraw()
        {
        }
    }

    public class Transform : DependencyObject
    {
    }

    public sealed class TranslateTransform : Transform
    {
        public double X { get; set; }
        public double Y { get; set; }
    }

    public sealed class ScaleTransform : Transform
    {
        public double ScaleX { get; set; } = 1;
        public double ScaleY { get; set; } = 1;
        public double CenterX { get; set; }
        public double CenterY { get; set; }
    }

    public sealed class CompositeTransform : Transform
    {
        public double ScaleX { get; set; } = 1;
    }

    public class ImageSource : DependencyObject
    {
    }
}

namespace Windows.UI.Xaml.Media.Imaging
{
    /// <summary>
    /// Keeps its address, or the bytes it was given; decodes nothing.
    /// </summary>
    public sealed class BitmapImage : ImageSource
    {
        internal byte[] Data;

        public BitmapImage()
        {
        }

        public BitmapImage(Uri uriSource)
        {
            UriSource = uriSource;
        }

        internal Uri UriSource;

        public void SetSource(IRandomAccessStream streamSource)
        {
            MemoryStream copy = new MemoryStream();
            streamSource.GetInputStreamAt(0).AsStreamForRead().CopyTo(copy);
            Data = copy.ToArray();
        }

        public override string ToString()
        {
            return UriSource != null ? UriSource.OriginalString : string.Format("({0} bytes)", Data == null ? 0 : Data.Length);
        }
    }
}

namespace Windows.UI.Xaml.Media.Animation
{
    public enum EasingMode
    {
        EaseOut
    }

    public class EasingFunctionBase : DependencyObject
    {
        public EasingMode EasingMode { get; set; }
    }

    public sealed class CubicEase : EasingFunctionBase
    {
    }

    public struct KeyTime
    {
        public TimeSpan TimeSpan { get; set; }
    }

    public static class KeyTimeHelper
    {
        public static KeyTime FromTimeSpan(TimeSpan timeSpan)
        {
            return new KeyTime { TimeSpan = timeSpan };
        }
    }

    public sealed class KeySpline
    {
        public Point ControlPoint1 { get; set; }
        public Point ControlPoint2 { get; set; }
    }

    public class DoubleKeyFrame : DependencyObject
    {
        public KeyTime KeyTime { get; set; }
        public double Value { get; set; }
    }

    public sealed class EasingDoubleKeyFrame : DoubleKeyFrame
    {
        public EasingFunctionBase EasingFunction { get; set; }
    }

    public sealed class SplineDoubleKeyFrame : DoubleKeyFrame
    {
        public KeySpline KeySpline { get; set; }
    }

    public class Timeline : DependencyObject
    {
        public Duration Duration { get; set; }
        public TimeSpan? BeginTime { get; set; }
    }

    public sealed class DoubleAnimation : Timeline
    {
        public double? From { get; set; }
        public double? To { get; set; }
    }

    public sealed class DoubleAnimationUsingKeyFrames : Timeline
    {
        public List<DoubleKeyFrame> KeyFrames { get; } = new List<DoubleKeyFrame>();
    }

    /// <summary>
    /// Changes no value: Begin queues Completed on the dispatcher, as if the animations ended at once.
    /// </summary>
    public sealed class Storyboard : Timeline
    {
        private int run;

        public List<Timeline> Children { get; } = new List<Timeline>();

        public event EventHandler<object> Completed;

        /// <summary>
        /// Ignores both arguments, unlike the platform, where these attached values choose the
        /// object and property that the timeline animates.
        /// </summary>
        public static void SetTarget(Timeline timeline, DependencyObject target)
        {
        }

        public static void SetTargetProperty(Timeline timeline, string path)
        {
        }

        public void Begin()
        {
            int current = ++run;
            Host.Current.Post(() =>
            {
                if (current == run && Completed != null)
                    Completed(this, null);
            });
        }

        public void Stop()
        {
            run++;
        }

        public void Pause()
        {
        }

        public void Resume()
        {
        }

        /// <summary>
        /// Always zero in this stub, while the platform reports how far the storyboard has run.
        /// </summary>
        public TimeSpan GetCurrentTime()
        {
            return TimeSpan.Zero;
        }
    }
}

namespace Windows.UI.Xaml.Shapes
{
    public sealed class Rectangle : FrameworkElement
    {
        public Media.Brush Fill { get; set; }
        public double StrokeThickness { get; set; }
    }
}
