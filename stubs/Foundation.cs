// Stand-in for Windows.Foundation, Windows.UI and Windows.System: the values, colours and async operations the app uses.
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Windows.Foundation
{
    public struct Point
    {
        public double X;
        public double Y;

        public Point(double x, double y)
        {
            X = x;
            Y = y;
        }
    }

    public struct Size : IEquatable<Size>
    {
        public double Width;
        public double Height;

        public Size(double width, double height)
        {
            Width = width;
            Height = height;
        }

        public bool Equals(Size other) { return Width == other.Width && Height == other.Height; }
        public override bool Equals(object obj) { return obj is Size && Equals((Size)obj); }
        public override int GetHashCode() { return HashCode.Combine(Width, Height); }
        public static bool operator ==(Size a, Size b) { return a.Equals(b); }
        public static bool operator !=(Size a, Size b) { return !a.Equals(b); }
    }

    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);

    /// <summary>
    /// An operation the app awaits; here a task, awaited directly.
    /// </summary>
    public interface IAsyncOperation<TResult>
    {
        /// <summary>
        /// Lacks the platform interface's Completed handler, GetResults, Status and Cancel, so code
        /// that uses them does not build against this stub.
        /// </summary>
        TaskAwaiter<TResult> GetAwaiter();
    }

    internal sealed class AsyncOperation<TResult> : IAsyncOperation<TResult>
    {
        private readonly Task<TResult> task;

        internal AsyncOperation(Task<TResult> task)
        {
            this.task = task;
        }

        internal static AsyncOperation<TResult> FromResult(TResult result)
        {
            return new AsyncOperation<TResult>(Task.FromResult(result));
        }

        public TaskAwaiter<TResult> GetAwaiter()
        {
            return task.GetAwaiter();
        }
    }
}

namespace Windows.Foundation.Collections
{
    internal static class NamespaceMarker { }
}

namespace Windows.UI
{
    public struct Color
    {
        public byte A;
        public byte R;
        public byte G;
        public byte B;
    }

    public static class ColorHelper
    {
        public static Color FromArgb(byte a, byte r, byte g, byte b)
        {
            return new Color { A = a, R = r, G = g, B = b };
        }
    }

    public static class Colors
    {
        public static Color Black { get { return ColorHelper.FromArgb(255, 0, 0, 0); } }
        public static Color White { get { return ColorHelper.FromArgb(255, 255, 255, 255); } }
    }
}

namespace Windows.UI.Popups
{
    internal static class NamespaceMarker { }
}

namespace Windows.System
{
    public enum VirtualKey
    {
        None = 0,
        Enter = 13,
    }
}

namespace Windows.System.Threading
{
    internal static class NamespaceMarker { }
}

namespace System.Runtime.InteropServices.WindowsRuntime
{
    internal static class NamespaceMarker { }
}
