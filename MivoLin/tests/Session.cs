// Test helpers: a run of the app fed one command at a time, and the pages and favicon the tests serve on 127.0.0.1.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MivoLin.Tests
{
    /// <summary>
    /// Feeds the host its commands; a step may be worked out from the last screen that show printed.
    /// </summary>
    internal sealed class Session : TextReader
    {
        private readonly Queue<object> steps;
        private readonly StringWriter output = new StringWriter();
        private int screenStart;

        private Session(object[] steps)
        {
            this.steps = new Queue<object>(steps);
        }

        public string Transcript { get { return output.ToString(); } }

        public static Session Run(string[] args, params object[] steps)
        {
            Session session = new Session(steps);
            Assert.Equal(0, new App().Run(session, session.output, args));
            return session;
        }

        public static Session Run(params object[] steps)
        {
            return Run(new string[0], steps);
        }

        public override string ReadLine()
        {
            if (steps.Count == 0)
                return null;
            object step = steps.Dequeue();
            string line = step as string ?? ((Func<Session, string>)step)(this);
            if (line == "show")
                screenStart = output.GetStringBuilder().Length;
            return line;
        }

        /// <summary>
        /// The lines that the last show printed.
        /// </summary>
        public string[] Screen()
        {
            return output.ToString().Substring(screenStart).Split('\n').Select(l => l.TrimEnd('\r'))
                .TakeWhile(l => l.StartsWith("#") || l.StartsWith(" ")).ToArray();
        }

        public bool Shows(string pattern)
        {
            return Screen().Any(l => Regex.IsMatch(l, pattern));
        }

        /// <summary>
        /// The id of the first element on screen that matches <paramref name="pattern"/> after a line that matches <paramref name="after"/>.
        /// </summary>
        public string Id(string pattern, string after = null)
        {
            string[] screen = Screen();
            int start = after == null ? 0 : Array.FindIndex(screen, l => Regex.IsMatch(l, after));
            string line = screen.Skip(Math.Max(start, 0)).First(l => Regex.IsMatch(l, pattern));
            return Regex.Match(line, @"#\d+").Value;
        }

        public static Func<Session, string> Do(string command, string pattern, string after = null, string text = null)
        {
            return s => command + " " + s.Id(pattern, after) + (text == null ? "" : " " + text);
        }

        /// <summary>
        /// Clicks the unnamed button that holds the text <paramref name="text"/>.
        /// </summary>
        public static Func<Session, string> ClickButtonOf(string text)
        {
            return s =>
            {
                string[] screen = s.Screen();
                int index = Array.FindIndex(screen, l => l.Contains("Text=\"" + text + "\""));
                while (!Regex.IsMatch(screen[index], @"#\d+ Button IsEnabled=True$"))
                    index--;
                return "click " + Regex.Match(screen[index], @"#\d+").Value;
            };
        }

        /// <summary>
        /// The button of the home-page button that opens and closes the tab switcher.
        /// </summary>
        public static Func<Session, string> ClickSwitcher()
        {
            return Do("click", @"#\d+ Button IsEnabled=True$", "HomePageBtn homePageBtn");
        }

        /// <summary>
        /// A check made while the app runs: it fails the run's test when it does not hold.
        /// </summary>
        public static Func<Session, string> Check(Action<Session> check)
        {
            return s =>
            {
                check(s);
                return "wait 0";
            };
        }
    }

    /// <summary>
    /// Pages on 127.0.0.1:80, where the app also asks for the favicon; /slow answers after 1.5 seconds, /broken drops the connection short of its body after 0.8 seconds, /missing answers with 404 and a body.
    /// </summary>
    internal static class TestSite
    {
        public const string Root = "http://127.0.0.1/";
        public static readonly byte[] Favicon = Enumerable.Range(0, 318).Select(i => (byte)i).ToArray();
        private static readonly Dictionary<string, int> requests = new Dictionary<string, int>();
        private static HttpListener listener;

        public static void Start()
        {
            if (listener != null)
                return;
            Environment.SetEnvironmentVariable("WINDOWS_STUB_LOCAL_FOLDER", Directory.CreateTempSubdirectory("mivolin-tests").FullName);
            listener = Listen(Root);
        }

        /// <summary>
        /// Serves the same pages on another address, such as a port that was closed when the app first asked.
        /// </summary>
        public static HttpListener Listen(string prefix)
        {
            HttpListener started = new HttpListener();
            started.Prefixes.Add(prefix);
            started.Start();
            new Thread(() => Serve(started)) { IsBackground = true }.Start();
            return started;
        }

        public static int Requests(string path)
        {
            lock (requests)
                return requests.TryGetValue(path, out int count) ? count : 0;
        }

        private static void Serve(HttpListener listener)
        {
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                ThreadPool.QueueUserWorkItem(_ => Answer(context));
            }
        }

        private static void Answer(HttpListenerContext context)
        {
            string path = context.Request.Url.AbsolutePath;
            lock (requests)
                requests[path] = Requests(path) + 1;
            byte[] body = path == "/favicon.ico" ? Favicon : Encoding.UTF8.GetBytes("<html><title>" + path + "</title><body>" + path + "</body></html>");
            if (path == "/slow")
                Thread.Sleep(1500);
            if (path == "/broken")
            {
                Thread.Sleep(800);
                context.Response.ContentLength64 = body.Length + 1;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Abort();
                return;
            }
            if (path == "/missing")
                context.Response.StatusCode = 404;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }
    }
}
