/*
 * Wraps one WebView browser tab: it exposes URL, title and image for data binding, keeps per-tab
 * history in a HistoryController, and talks to the loaded page by evaluating injected scripts.
 * Navigate, Refresh and link clicks call RestartContentCheck, and GoBack and GoForward start the
 * DispatcherTimer directly; each tick re-injects the link and load/unload hooks and stops once the
 * current history entry is marked loaded. Pages report back through ScriptNotify with messages
 * shaped '#type#payload', which PageView_ScriptNotify parses. While InHomePage is true the WebView
 * is collapsed and the tab counts as loaded.
 */
using MivoLin.UIDataContain;
using System;
using System.ComponentModel;
using System.Net.Http;
using Windows.Storage;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Media.Animation;
using Windows.UI.Xaml.Media.Imaging;
using System.Runtime.InteropServices;
using Windows.UI.Xaml.Data;
using Windows.Foundation;

namespace MivoLin.UIDataContain
{
    public class PageItem : INotifyPropertyChanged
    {
        /// <summary>
        /// Used only as a probe: if the document cannot be scripted yet, InvokeScript throws, which
        /// callers treat as not ready or, after LoadCompleted, as a failed page.
        /// </summary>
        public static string TestIfContentReady = "if(document.body.firstChild) {}";
        /// <summary>
        /// Makes pages stay in this WebView by turning any target starting with _blank into _self
        /// on anchors and base elements. Anchor clicks are reported as '#onclick#' plus the raw
        /// href attribute, which may be relative.
        /// </summary>
        public static string ReplaceLinkTarget = @"
            var elements = document.getElementsByTagName('a');
            for(var i = 0; i<elements.length; i++)
            {
               elements[i].onclick = ElementOnClick;
               var t = elements[i].getAttribute('target');
               if(t!=null && t.indexOf('_blank') == 0)
                  elements[i].setAttribute('target', '_self');
            }

            elements = document.getElementsByTagName('base');
            for(var i = 0; i<elements.length; i++)
            {
               var t = elements[i].getAttribute('target');
               if(t!=null && t.indexOf('_blank') == 0)
                  elements[i].setAttribute('target', '_self');
            }

            function ElementOnClick(e)
            {
                e = e || window.event;
                var obj = this;
                window.external.notify('#onclick#' + obj.getAttribute('href'));
            }
            ";
        /// <summary>
        /// The page reports '#load#' and '#unload#'; on unload, PageView_ScriptNotify evaluates
        /// DeRegisterEventListener to clear both hooks.
        /// </summary>
        public static string RegisterEventListener = @"
            document.body.onload = documentOnLoad;
            function documentOnLoad()
            {
                window.external.notify('#load#');
            }
            document.body.onunload = documentUnLoad ; 
            function documentUnLoad()
            {
                window.external.notify('#unload#');
            }
            ";

        public static string DeRegisterEventListener = @"
            document.body.onload = null;
            document.body.onunload = null;
        ";

        /// <summary>
        /// The notify is delayed 100 ms inside the page, so the title arrives later through
        /// ScriptNotify, not as the InvokeScript result.
        /// </summary>
        public static string CaptureTitle = "if(window) setTimeout(\"window.external.notify('#title#' + document.title)\",100);";
        public static string CaptureReferrer = "if(window) setTimeout(\"window.external.notify('#referrer#' + document.referrer)\",100);";
        /// <summary>
        /// Shown by PageView_LoadCompleted when the probe fails after the WebView reports a
        /// finished load.
        /// </summary>
        public static string ErrorPage = @"
            <!DOCTYPE HTML>
            <html>
            <head>
            <meta charset='utf-8'>
            <title>Untitled Document</title>
            <style type='text/css'>
            body{ color:#959595; font-size:20px; font-family:'Microsoft YaHei';  padding:90px;}
            h1{ font-size:30px; color:#000;font-family:'Microsoft YaHei'; font-weight:400; }
            </style>
            </head>
            <body>
            <h1>We're having trouble displaying this page.</h1>
            <p>We're having trouble with the page you're trying to reach and can't open it right now.</p>
            <p>Try the follwoing:</p>
            <ul>
             <li>Refresh the page or try again later.</li>
             <li>Check your Wi-Fi and network settings.</li>
             <li>If available,connect to a Wi-Fi network. </li>
            </ul>
            </body>
            </html>
        ";

        /// <summary>
        /// Backing delegates for the public events below; every raise site checks for null first.
        /// </summary>
        private event EventHandler ContentLoadStartedEvent;
        private event EventHandler ContentLoadCompletedEvent;
        private event EventHandler ActivatingEvent;
        private event EventHandler DeActivatingEvent;
        /// <summary>
        /// First tick comes 600 ms after RestartContentCheck or 300 ms after GoBack/GoForward;
        /// later ticks run every 200 ms.
        /// </summary>
        private DispatcherTimer _CheckContentReadyTimer;

        public event EventHandler ContentLoadStarted
        {
            add { ContentLoadStartedEvent += value; }
            remove { ContentLoadStartedEvent -= value; }
        }

        public event EventHandler ContentLoadCompleted
        {
            add { ContentLoadCompletedEvent += value; }
            remove { ContentLoadCompletedEvent -= value; }
        }

        public event EventHandler Activating
        {
            add { ActivatingEvent += value; }
            remove { ActivatingEvent -= value; }
        }

        public event EventHandler DeActivating
        {
            add { DeActivatingEvent += value; }
            remove { DeActivatingEvent -= value; }
        }

        /// <summary>
        /// Current is read as the entry now shown; its IsLoadingCompleted flag drives polling and
        /// ContentLoadCompleted.
        /// </summary>
        private HistoryController _HistoryController;
        private int _ID;
        private bool _IsActive;//表示此Page当前处于选中状态
        private bool _InHomePage;
        public int ID { get { return _ID; } }
        public bool IsActive { get { return _IsActive; } set { _IsActive = value; } }
        /// <summary>
        /// The home page always counts as loaded, so Stop and the timer end at once there.
        /// </summary>
        public bool IsLoadingCompleted { get { return InHomePage || this._HistoryController.Current.IsLoadingCompleted; } }
        public bool InHomePage
        {
            get { return _InHomePage; }
            // The home page hides the WebView rather than unloading it; leaving it shows the same
            // view again.
            set
            {
                _InHomePage = value;
                if (PageView != null)
                {
                    if (value)
                        PageView.Visibility = Visibility.Collapsed;
                    else
                        PageView.Visibility = Visibility.Visible;
                }
            }
        }

        private String _URL;
        private String _Title;
        private ImageSource _Image;
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// PropertyChanged is raised only on a real change, so reassigning the same URL or title
        /// updates no binding.
        /// </summary>
        public String URL { get { return this._URL; } set { if (this._URL != value) { this._URL = value; OnPropertyChanged("URL"); } } }
        public String Title { get { return this._Title; } set { if (this._Title != value) { this._Title = value; OnPropertyChanged("Title"); } } }
        public ImageSource Image { get { return this._Image; } set { if (this._Image != value) { this._Image = value; OnPropertyChanged("Image"); } } }
        /// <summary>
        /// Stays false until a tick evaluates the probe and load hooks without throwing;
        /// RestartContentCheck, GoBack and GoForward reset it.
        /// </summary>
        private bool _ReadyForJSInvoke = false;
        public PageItem(int id)
        {
            this._HistoryController = new HistoryController();
            this._IsActive = false;
            this._InHomePage = true;
            this._URL = "http://";
            this._Title = "Home Page";
            this._Image = null;
            this._ReadyForJSInvoke = false;
            _ID = id;
            _PageView = new WebView();
            this._PageView.ScriptNotify += this.PageView_ScriptNotify;
            this._PageView.LoadCompleted += this.PageView_LoadCompleted;
            this._PageView.Visibility = Visibility.Collapsed;

            _CheckContentReadyTimer = new DispatcherTimer();
            _CheckContentReadyTimer.Tick += CheckContentReadyTimerProc;
        }

        private WebView _PageView;
        public WebView PageView
        {
            get { return _PageView; }
        }
        /// <summary>
        /// Any exception from InvokeScript skips the rest of the tick, and the interval drops to
        /// 200 ms.
        /// </summary>
        private void CheckContentReadyTimerProc(Object sender, Object e)
        {
            try
            {
                if (!this._ReadyForJSInvoke)
                {
                    this.PageView.InvokeScript("eval", new string[] { TestIfContentReady });
                    this.PageView.InvokeScript("eval", new string[] { RegisterEventListener });
                    _ReadyForJSInvoke = true;
                }
                this.PageView.InvokeScript("eval", new string[] { ReplaceLinkTarget });
                this.PageView.InvokeScript("eval", new string[] { RegisterEventListener });
                // Polling ends once the entry is marked loaded by LoadCompleted, a '#load#' notify
                // or Stop.
                if (IsLoadingCompleted)
                {
                    _CheckContentReadyTimer.Stop();
                    return;
                }

                // Title equal to URL means no real title has arrived yet, because Navigate,
                // Refresh and link clicks set it to the URL as a placeholder.
                if (this.Title == this.URL)
                {
                    this.PageView.InvokeScript("eval", new string[] { CaptureTitle });
                }
            }
            catch (Exception)
            {
            }
            if (!this.IsLoadingCompleted)
                _CheckContentReadyTimer.Interval = TimeSpan.FromMilliseconds(200);
        }

        private void PageView_LoadCompleted(object sender, Windows.UI.Xaml.Navigation.NavigationEventArgs e)
        {
            // A '#load#' notify may already have marked this entry loaded; this guard keeps the
            // event to one raise per entry.
            if (this.IsLoadingCompleted)
                return;
            this._HistoryController.Current.IsLoadingCompleted = true;
            if (this.ContentLoadCompletedEvent != null)
                this.ContentLoadCompletedEvent(this, new EventArgs());
            // ContentLoadCompleted is raised before this check, so listeners see completion even
            // when the error page then replaces the document and its heading becomes the entry's
            // title.
            try
            {
                PageView.InvokeScript("eval", new string[] { TestIfContentReady });
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                this.PageView.NavigateToString(ErrorPage);
                this.Title = "We're having trouble displaying this page.";
                this._HistoryController.Current.Title = Title;
            }
        }

        private void PageView_ScriptNotify(object sender, Windows.UI.Xaml.Controls.NotifyEventArgs args)
        {
            string e = args.Value;
            // For '#title#News' the second '#' is at index 6, so type is 'title' and the payload
            // starts at index 7. Input without a leading '#' or a second '#' is ignored.
            if (String.IsNullOrEmpty(e) || !e.StartsWith("#"))
                return;

            int end = e.IndexOf("#", 1);
            if (end < 0)
                return;
            String type = e.Substring(1, end - 1);
            switch (type)
            {
                case "load":
                    // Re-applies the link rewriter once the page has loaded, even if the timer has
                    // already stopped.
                    this.PageView.InvokeScript("eval", new string[] { ReplaceLinkTarget });
                    if (!this._HistoryController.Current.IsLoadingCompleted)
                    {
                        this._HistoryController.Current.IsLoadingCompleted = true;
                        if (this.ContentLoadCompletedEvent != null)
                            this.ContentLoadCompletedEvent(this, new EventArgs());
                    }
                    break;
                case "unload":
                    this.PageView.InvokeScript("eval", new string[] { DeRegisterEventListener });
                    break;
                case "title":
                    // An empty payload keeps the URL placeholder, so later ticks may request the
                    // title again.
                    if (e.Length > end + 1)
                    {
                        this.Title = e.Substring(end + 1);
                        this._HistoryController.Current.Title = this.Title;
                    }
                    break;
                // The script does not cancel the click, so the page navigates itself; only history
                // and properties are updated here and polling restarts.
                case "onclick":
                    string url = e.Substring(end + 1);
                    DocumentItem item = new DocumentItem(url);
                    _HistoryController.Add(item);
                    this.Title = url;
                    this.URL = url;
                    this.RestartContentCheck();
                    break;
            }
        }

        /// <summary>
        /// Clearing _ReadyForJSInvoke makes the next tick redo the probe; stopping before setting
        /// the interval makes the first check wait 600 ms. ContentLoadStarted is raised last.
        /// </summary>
        private void RestartContentCheck()
        {
            this._ReadyForJSInvoke = false;
            this._CheckContentReadyTimer.Stop();
            this._CheckContentReadyTimer.Interval = TimeSpan.FromMilliseconds(600);
            this._CheckContentReadyTimer.Start();
            if (this.ContentLoadStartedEvent != null)
                this.ContentLoadStartedEvent(this, new EventArgs());
        }

        /// <summary>
        /// Leaves the home page for url. From the home page the history starts afresh, so Back returns there.
        /// </summary>
        public void Navigate(string url)
        {
            if (this.InHomePage)
                this.Clear();
            _HistoryController.Add(new DocumentItem(url));
            this.InHomePage = false;
            this.Title = url;
            this.URL = url;
            // new Uri throws UriFormatException for a string that is not an absolute URI, after
            // history and properties are already updated.
            this.PageView.Navigate(new Uri(url));
            FaviconMgr.InstanceL().OnGoUrl(url);
            this.RestartContentCheck();
        }

        public void Refresh()
        {
            // Resets the entry's loading flag and title so polling runs and ContentLoadCompleted
            // is raised again for the reload.
            if (this.InHomePage)
                return;
            this._HistoryController.Current.IsLoadingCompleted = false;
            this.Title = this.URL;
            this._HistoryController.Current.Title = this.Title;
            this.PageView.Navigate(new Uri(this.URL));
            this.RestartContentCheck();
        }

        /// <summary>
        /// Always true off the home page, because GoBack falls back to the home page when no
        /// earlier entry exists.
        /// </summary>
        public Boolean CanGoBack { get { return !this.InHomePage; } }
        /// <summary>
        /// From the home page, forward returns to the current entry whenever history holds any
        /// entry.
        /// </summary>
        public Boolean CanGoForward { get { return (this.InHomePage && this._HistoryController.HistoryCount > 0) ? true : this._HistoryController.CanGoForward(1); } }
        public void GoBack()
        {
            if (this.InHomePage)
                return;
            // Ends any pending load, marking the old entry loaded, before moving in the history.
            this.Stop();
            DocumentItem documentItem = this._HistoryController.GoBack(1);
            // Null means no earlier entry: the tab shows the home page and the WebView is only
            // collapsed.
            if (documentItem == null)
            {
                this.InHomePage = true;
                this.URL = "http://";
                this.Title = "Home Page";
            }
            else
            {
                documentItem.IsLoadingCompleted = false;
                try
                {
                    // The page's own history.back is tried first; if the script call throws, the
                    // stored URL is loaded directly.
                    this._PageView.InvokeScript("eval", new string[] { "if(history) { history.back(); }" });
                    this._CheckContentReadyTimer.Interval = TimeSpan.FromMilliseconds(300);
                    this._CheckContentReadyTimer.Start();
                    this._ReadyForJSInvoke = false;
                }
                catch (Exception)
                {
                    this.PageView.Navigate(new Uri(documentItem.URL));
                    this.RestartContentCheck();
                }
                this.URL = documentItem.URL;
                this.Title = documentItem.Title;
            }
        }

        public void GoForward()
        {
            // Only shows the WebView again with the current entry's URL and title; nothing is
            // reloaded and the timer is not started.
            if (this.InHomePage)
            {
                this.InHomePage = false;
                this.URL = this._HistoryController.Current.URL;
                this.Title = this._HistoryController.Current.Title;
            }
            else
            {
                this.Stop();
                DocumentItem documentItem = this._HistoryController.GoForward(1);
                // At the end of the history nothing changes beyond the Stop above.
                if (documentItem == null)
                    return;
                documentItem.IsLoadingCompleted = false;
                try
                {
                    _PageView.InvokeScript("eval", new string[] { "if(history) history.forward();" });
                    this._CheckContentReadyTimer.Interval = TimeSpan.FromMilliseconds(300);
                    this._CheckContentReadyTimer.Start();
                    this._ReadyForJSInvoke = false;
                }
                catch (Exception)
                {
                    this.PageView.Navigate(new Uri(documentItem.URL));
                    this.RestartContentCheck();
                }
                this.URL = documentItem.URL;
                this.Title = documentItem.Title;
            }
        }
        internal void Stop()
        {
            // If the entry is still loading, the probe and execCommand('Stop') halt it; if
            // scripting throws, a blank page replaces it.
            this._CheckContentReadyTimer.Stop();
            if (this.IsLoadingCompleted)
                return;
            try
            {
                this.PageView.InvokeScript("eval", new string[] { TestIfContentReady });
                this.PageView.InvokeScript("eval", new string[] { "document.execCommand('Stop'); "});
            }
            catch (Exception)
            { 
                this.PageView.NavigateToString("<html></html>");
            }
            // The entry is then marked loaded and ContentLoadCompleted raised.
            this._HistoryController.Current.IsLoadingCompleted = true;
            if (this.ContentLoadCompletedEvent != null)
                this.ContentLoadCompletedEvent(this, new EventArgs());
        }
        private void Clear()
        {
            // Called only from Navigate when leaving the home page.
            if (PageView != null)
                this.PageView.NavigateToString("<html></html>");
            this._HistoryController.Clear();

        }

        internal void Active()
        {
            // Listeners receive Activating while IsActive is still false.
            if (this.ActivatingEvent != null)
                this.ActivatingEvent(this, new EventArgs());
            this.IsActive = true;
        }

        internal void DeActive()
        {
            // DeActivating comes before the view is hidden; on the home page it is already
            // collapsed.
            if (this.DeActivatingEvent != null)
                this.DeActivatingEvent(this, new EventArgs());
            if (!InHomePage) this.PageView.Visibility = Visibility.Collapsed;
            this.IsActive = false;
        }

        internal void Delete()
        {
            // Stops any load, deactivates, then detaches both WebView handlers added in the
            // constructor.
            this.Stop();
            this.DeActive();
            this._PageView.ScriptNotify -= this.PageView_ScriptNotify;
            this._PageView.LoadCompleted -= this.PageView_LoadCompleted;
        }
    }
}
