// Stand-in for the system that launches, drives and suspends the app: one dispatcher thread, fed one command a line.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Windows.ApplicationModel;
using Windows.ApplicationModel.Activation;
using Windows.System;
using Windows.UI.ViewManagement;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Input;

namespace Windows.UI.Xaml
{
    internal sealed class Host
    {
        internal static Host Current;

        private readonly Application app;
        private readonly TextReader input;
        private readonly TextWriter output;
        private readonly Queue<Action> queue = new Queue<Action>();
        private readonly AutoResetEvent posted = new AutoResetEvent(false);
        private readonly Dictionary<UIElement, int> ids = new Dictionary<UIElement, int>();
        private bool crashed;

        internal readonly List<DispatcherTimer> Timers = new List<DispatcherTimer>();

        private sealed class DispatcherContext : SynchronizationContext
        {
            private readonly Host host;

            internal DispatcherContext(Host host)
            {
                this.host = host;
            }

            public override void Post(SendOrPostCallback d, object state)
            {
                host.Post(() => d(state));
            }

            public override void Send(SendOrPostCallback d, object state)
            {
                d(state);
            }

            public override SynchronizationContext CreateCopy()
            {
                return this;
            }
        }

        internal Host(Application app, TextReader input, TextWriter output)
        {
            this.app = app;
            this.input = input;
            this.output = output;
        }

        /// <summary>
        /// Queues work for the dispatcher thread; any thread may call it.
        /// </summary>
        internal void Post(Action action)
        {
            lock (queue)
                queue.Enqueue(action);
            posted.Set();
        }

        internal int Run(string[] args)
        {
            SynchronizationContext previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(new DispatcherContext(this));
            Current = this;
            try
            {
                ApplicationExecutionState state = ApplicationExecutionState.NotRunning;
                int index = Array.IndexOf(args, "--previous-state");
                if (index >= 0 && index + 1 < args.Length)
                    state = (ApplicationExecutionState)Enum.Parse(typeof(ApplicationExecutionState), args[index + 1], true);

                ApplicationLayout.Reset();
                Window.Current = new Window();
                Guard(() => app.Launch(new LaunchActivatedEventArgs { PreviousExecutionState = state }));
                Wait(TimeSpan.FromSeconds(10), () => Window.Current.Activated);
                if (!crashed)
                    output.WriteLine("launched; previous state " + state);

                string line;
                while (!crashed && (line = input.ReadLine()) != null)
                {
                    if (line.Trim().Length == 0)
                        continue;
                    Guard(() => Execute(line.Trim()));
                    // Timers tick only inside Wait, so no time passes for them between commands,
                    // unlike the platform, where a DispatcherTimer ticks on schedule while the app
                    // is idle.
                    RunQueued();
                }
                return crashed ? 1 : 0;
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
        }

        /// <summary>
        /// An exception that the app's UnhandledException handler leaves unhandled ends the app.
        /// </summary>
        private void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (Exception exception)
            {
                if (crashed || app.RaiseUnhandledException(exception))
                    return;
                crashed = true;
                output.WriteLine("unhandled exception, the app ends: " + exception.GetType().Name + ": " + exception.Message);
            }
        }

        private void RunQueued()
        {
            while (!crashed)
            {
                Action next;
                lock (queue)
                {
                    if (queue.Count == 0)
                        return;
                    next = queue.Dequeue();
                }
                Guard(next);
            }
        }

        /// <summary>
        /// Lets time pass: queued work runs as it arrives and timers tick when they are due.
        /// </summary>
        private void Wait(TimeSpan span, Func<bool> done = null)
        {
            DateTime deadline = DateTime.UtcNow + span;
            while (!crashed)
            {
                RunQueued();
                foreach (DispatcherTimer timer in Timers.ToList())
                {
                    if (timer.IsEnabled && timer.Due <= DateTime.UtcNow)
                    {
                        Guard(timer.RaiseTick);
                        RunQueued();
                    }
                }
                DateTime now = DateTime.UtcNow;
                if (now >= deadline || (done != null && done()))
                    return;
                DateTime next = Timers.Select(t => t.Due).Where(d => d < deadline).DefaultIfEmpty(deadline).Min();
                posted.WaitOne(next > now ? next - now : TimeSpan.Zero);
            }
        }

        private void Execute(string line)
        {
            string[] parts = line.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            string command = parts[0];
            string target = parts.Length > 1 ? parts[1] : "";
            string rest = parts.Length > 2 ? parts[2] : "";
            switch (command)
            {
                case "show":
                    foreach (KeyValuePair<UIElement, int> shown in Visible(Window.Current.Content, 0))
                        output.WriteLine(new string(' ', 2 * shown.Value) + Describe(shown.Key));
                    return;
                case "wait":
                    Wait(TimeSpan.FromMilliseconds(int.Parse(target)));
                    output.WriteLine("waited " + target + " ms");
                    return;
                case "layout":
                    ApplicationLayoutState state;
                    if (!Enum.TryParse(target, true, out state))
                    {
                        output.WriteLine("cannot layout: no layout state " + target);
                        return;
                    }
                    ApplicationLayout.Change(state);
                    output.WriteLine("layout is now " + state);
                    return;
                case "suspend":
                    SuspendingEventArgs args = new SuspendingEventArgs();
                    app.RaiseSuspending(args);
                    SuspendingDeferral deferral = args.SuspendingOperation.Deferral;
                    Wait(TimeSpan.FromSeconds(10), () => deferral == null || deferral.IsComplete);
                    output.WriteLine(deferral == null || deferral.IsComplete ? "suspended" : "cannot suspend: the deferral was not completed");
                    return;
                case "click":
                case "type":
                case "key":
                case "notify":
                    break;
                default:
                    output.WriteLine("unknown command: " + command);
                    return;
            }

            UIElement element = Find(target);
            if (element == null)
            {
                output.WriteLine("cannot " + command + " " + target + ": no such visible element");
                return;
            }
            ButtonBase button = element as ButtonBase;
            TextBox textBox = element as TextBox;
            WebView webView = element as WebView;
            VirtualKey key;
            if (command == "click" && button != null && button.IsEnabled)
            {
                output.WriteLine("clicked " + Describe(element));
                button.RaiseClick();
            }
            else if (command == "type" && textBox != null)
            {
                textBox.Focus();
                textBox.Text = rest;
                output.WriteLine("typed into " + Describe(element));
            }
            else if (command == "key" && Enum.TryParse(rest, true, out key))
            {
                output.WriteLine("pressed " + key + " on " + Describe(element));
                // Only KeyUp is raised here, with no KeyDown before it and no need for the element
                // to have focus, unlike a real key press on the platform, which raises KeyDown and
                // then KeyUp on the focused element.
                element.RaiseKeyUp(new KeyEventArgs { Key = key });
            }
            else if (command == "notify" && webView != null)
            {
                output.WriteLine("notified " + Describe(element));
                webView.RaiseScriptNotify(rest);
            }
            else
            {
                output.WriteLine("cannot " + command + " " + Describe(element) + (command == "key" ? " with key " + rest : ""));
            }
        }

        /// <summary>
        /// The elements that are not collapsed, and their depth; a closed popup hides its child.
        /// </summary>
        private static IEnumerable<KeyValuePair<UIElement, int>> Visible(UIElement element, int depth)
        {
            if (element == null || element.Visibility == Visibility.Collapsed)
                yield break;
            yield return new KeyValuePair<UIElement, int>(element, depth);
            Popup popup = element as Popup;
            if (popup != null && !popup.IsOpen)
                yield break;
            foreach (UIElement child in element.ChildElements.ToList())
                foreach (KeyValuePair<UIElement, int> shown in Visible(child, depth + 1))
                    yield return shown;
        }

        /// <summary>
        /// An id from show (with or without its #), or the x:Name of the first visible element that has it.
        /// </summary>
        private UIElement Find(string target)
        {
            int id;
            bool byId = int.TryParse(target.TrimStart('#'), out id);
            foreach (KeyValuePair<UIElement, int> shown in Visible(Window.Current.Content, 0))
            {
                FrameworkElement element = shown.Key as FrameworkElement;
                if (byId ? Id(shown.Key) == id : element != null && element.Name == target)
                    return shown.Key;
            }
            return null;
        }

        private int Id(UIElement element)
        {
            int id;
            if (!ids.TryGetValue(element, out id))
                ids[element] = id = ids.Count + 1;
            return id;
        }

        private string Describe(UIElement element)
        {
            string text = "#" + Id(element) + " " + element.GetType().Name;
            FrameworkElement named = element as FrameworkElement;
            if (named != null && !string.IsNullOrEmpty(named.Name))
                text += " " + named.Name;
            if (element is TextBlock)
                text += " Text=\"" + ((TextBlock)element).Text + "\"";
            if (element is TextBox)
                text += " Text=\"" + ((TextBox)element).Text + "\"";
            if (element is ContentControl && ((ContentControl)element).Content is string)
                text += " Content=\"" + ((ContentControl)element).Content + "\"";
            if (element is Image)
                text += " Source=" + (((Image)element).Source == null ? "none" : ((Image)element).Source.ToString());
            if (element is ButtonBase)
                text += " IsEnabled=" + ((ButtonBase)element).IsEnabled;
            if (element is Popup)
                text += " IsOpen=" + ((Popup)element).IsOpen;
            if (element is ApplicationBar)
                text += " IsOpen=" + ((ApplicationBar)element).IsOpen;
            if (element is WebView)
                text += " Source=" + ((WebView)element).Location + (((WebView)element).Document != null ? " (loaded)" : "");
            return text.Replace("\n", "\\n");
        }
    }
}
