/*
 * The main browser page: it hosts a group of pages in PageArea, a home page with quick links and a
 * site map, a bottom app bar with URL entry, back, forward, refresh and a clock, and a
 * multi-window popup for switching, adding and closing pages. A page switch runs two chained
 * storyboards: the outgoing view (home content or a WebViewBrush copy of the web view) fades out,
 * and its Completed handler starts a slide-in of the incoming one. Each page's Activating and
 * DeActivating events attach and detach load and property handlers, so that only the current page
 * drives the progress bar, title and URL. While animations or the popup are shown, brush copies in
 * WebPageBrush and WebPageBrush2 are displayed and the live web view is hidden; it is shown again
 * when they finish.
 */
using MivoLin.UIDataContain;
using MivoLin.UIControl;
using MivoLin.Util;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Windows.ApplicationModel;
using Windows.Foundation;
using Windows.Storage;
using Windows.Storage.Streams;
using Windows.System.Threading;
using Windows.Data.Xml.Dom;
using Windows.Graphics.Display;
using Windows.UI.ViewManagement;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Media.Animation;
using Windows.UI.Xaml.Shapes;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Data;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media.Imaging;
using Windows.UI.Xaml.Navigation;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices.WindowsRuntime;

namespace MivoLin
{
    public partial class MainPage : UserControl
    {
        /// <summary>
        /// Holds the open pages and which one is current. It is created in the constructor before
        /// the first page, and nearly every handler reads CurrentPage, so a current page must exist
        /// before any event arrives.
        /// </summary>
        PageGroup _pageGroup;

        /// <summary>
        /// Slide-in storyboard for the incoming page. SetPageSwitchTarget retargets its single
        /// timeline before each switch, and PageDeActivatingStory_Completed starts it.
        /// </summary>
        Storyboard _PageActivatingStory = new Storyboard();

        /// <summary>
        /// Fade-out storyboard for the outgoing page. It runs first in a switch, and its Completed
        /// handler hands over to the activating storyboard.
        /// </summary>
        Storyboard _PageDeActivatingStory = new Storyboard();

        /// <summary>
        /// HomePage's horizontal scroll position, recorded when a gesture starts and compared when
        /// it ends to decide which edge to snap to.
        /// </summary>
        double scrollHorizontalOffset = 0;

        /// <summary>
        /// Selects between two app-bar arrangements in SetCurrentViewState, for both snapped and
        /// full layouts.
        /// </summary>
        bool bApplicationBarShowBtns = true;


        /// <summary>
        /// Detail panel of the site map, built in InitItems; SiteMap_Click switches the group it
        /// shows.
        /// </summary>
        private SiteMapContainer siteMapContainer;

        private MultiWndContainer multiWndContainer;

        /// <summary>
        /// Category list of the site map, built in InitItems with one entry per site-map record.
        /// </summary>
        private TitleList arrowShow;

        /// <summary>
        /// Walks up from the clicked element: its parent must be a SiteMapItem and that item's
        /// parent a StackPanel that contains it; otherwise the click is ignored.
        /// </summary>
        private void SiteMap_Click(object sender, RoutedEventArgs e)
        {
            SiteMapItem item = null;
            StackPanel content = null;

            if (sender != null && (sender as FrameworkElement).Parent != null)
            {
                item = (sender as FrameworkElement).Parent as SiteMapItem;

                if (((sender as FrameworkElement).Parent as FrameworkElement).Parent != null)
                    content = ((sender as FrameworkElement).Parent as FrameworkElement).Parent as StackPanel;
            }
            if (item == null || content == null || !content.Children.Contains(item))
                return;

            // Clears the selection on each child of the panel, treating every child as a
            // SiteMapItem.
            foreach (var tem in content.Children)
            {
                (tem as SiteMapItem).SetSelect(false);
            }


            // The clicked item's position among its siblings selects the site group to show; for
            // example, clicking the third category gives index 2, and SwitchItems(2) is called.
            int iSelectIndex = content.Children.IndexOf(item);

            siteMapContainer.SwitchItems(iSelectIndex);

            arrowShow.ShowStoryboard();


        }

        /// <summary>
        /// Wires events and callbacks, starts the clock, builds the two switch storyboards and
        /// opens the first page. The page group must exist before CreateNewPage, because that
        /// method and UpdateAppBarHomePageClose read it.
        /// </summary>
        public MainPage(bool LaunchedForTheFirstTime)
        {
            this.InitializeComponent();

            this.HomePage.PointerEntered += HomePage_PointerEntered;
            this.HomePage.PointerExited += HomePage_PointerExited;
            this.HomePage.ManipulationStarting += HomePage_ManipulationStarting;
            this.HomePage.ManipulationStarted += HomePage_ManipulationStarted;
            this.HomePage.ManipulationCompleted += HomePage_ManipulationCompleted;
            this.SizeChanged += gridInput_SizeChanged;
            this.UrlInput.KeyUp += UrlInput_KeyUp;
            this.multiWnd.Opened += multiWnd_Opened;
            this.multiWnd.Closed += multiWnd_Closed;

            // Clicks on popup tiles come back here as page-switch and page-close requests.
            this.multiWndContainer = new MultiWndContainer(this.multiWnd);
            this.multiWndContainer.clickAction = new ClickEventHandler(this.MultiWndItem_Click);
            this.multiWndContainer.clickClose = new ClickEventHandler(this.MultiWndItem_CloseClick);

            // The home-page button routes its four actions (toggle popup, new page, close page,
            // refresh) to this page's handlers.
            this.homePageBtn.clickAction = new RoutedEventHandler(this.multiWnd_Click);
            this.homePageBtn.clickAddNew = new RoutedEventHandler(this.multiWnd_NewPage);
            this.homePageBtn.clickClose = new RoutedEventHandler(this.multiWnd_ClosePage);
            this.homePageBtn.clickRefresh = new RoutedEventHandler(this.multiWnd_RefreshPage);
            this.homePageBtn.ShowStoryboard();


            DispatcherTimer timer = new DispatcherTimer();
            timer.Interval = new TimeSpan(0, 0, 30); //每30秒更新一次时间
            timer.Tick += timer_Tick;
            // The tick handler is called directly once, so the clock shows the time at once
            // instead of staying blank for the first interval.
            timer_Tick(null, null);
            timer.Start();

            // Each storyboard gets exactly one child, because SetPageSwitchTarget addresses
            // Children[0] of both.
            Timeline timeline = CreateDeActivatingAnimation();
            _PageDeActivatingStory.Completed += PageDeActivatingStory_Completed;
            _PageDeActivatingStory.Children.Add(timeline);

            timeline = CreateActivatingAnimation();
            _PageActivatingStory.Completed += PageActivatingStory_Completed;
            _PageActivatingStory.Children.Add(timeline);

            _pageGroup = new PageGroup();
            // The first page is opened in the foreground, so the group has a current page before
            // any handler reads it.
            CreateNewPage(false);
        }


        /// <summary>
        /// Zoom is enabled at the start of every gesture on the home page; failures are only
        /// written to debug output, so a gesture error does not escape the handler.
        /// </summary>
        private void HomePage_ManipulationStarting(object sender, ManipulationStartingEventArgs e)
        {
            try
            {
                ZoomInit();
            }

            catch (Exception ex)
            {
                Debug.Write(ex.Message, ex.StackTrace);
            }
        }

        private void HomePage_ManipulationStarted(object sender, ManipulationStartedEventArgs e)
        {
            try
            {
                scrollHorizontalOffset = HomePage.HorizontalOffset;
            }

            catch (Exception ex)
            {
                Debug.Write(ex.Message, ex.StackTrace);
            }
        }

        private void ZoomInit()
        {
            HomePage.ZoomMode = ZoomMode.Enabled;
        }

        /// <summary>
        /// Goes back to an unscaled view and turns zoom off again, the counterpart of ZoomInit.
        /// </summary>
        void ZoomEnd()
        {
            HomePage.ZoomToFactor(1);
            HomePage.ZoomMode = ZoomMode.Disabled;
        }

        /// <summary>
        /// Snaps the home page to an edge by gesture direction: if the offset grew (for example
        /// from 0 to 120), it scrolls to ScrollableWidth; if it shrank, it scrolls to 0; if it is
        /// unchanged, nothing moves.
        /// </summary>
        private void HomePage_ManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            try
            {
                if (HomePage.HorizontalOffset > scrollHorizontalOffset)
                    HomePage.ScrollToHorizontalOffset(HomePage.ScrollableWidth);
                else if (HomePage.HorizontalOffset < scrollHorizontalOffset)
                    HomePage.ScrollToHorizontalOffset(0);

            }

            catch (Exception ex)
            {
                Debug.Write(ex.Message, ex.StackTrace);
            }
        }

        private void HomePage_PointerExited(object sender, PointerEventArgs e)
        {
        }

        private void HomePage_PointerEntered(object sender, PointerEventArgs e)
        {
        }

        /// <summary>
        /// Creates a page to the right of the others and adds its view to PageArea. It activates
        /// the page unless openInBackground is set, and returns the page so callers can animate to
        /// it.
        /// </summary>
        PageItem CreateNewPage(bool openInBackground)
        {
            PageItem item = _pageGroup.CreatePage(CreatePageMode.ToTheRight);
            // The activation handlers are attached before ActivePage is called, so any activation
            // that ActivePage triggers is handled.
            item.DeActivating += PageDeActivating;
            item.Activating += PageActivating;

            PageArea.Children.Add(item.PageView);

            if (!openInBackground)
                _pageGroup.ActivePage(item);

            UpdateAppBarHomePageClose();

            return item;
        }

        /// <summary>
        /// Does nothing for null, or when the only page is on the home page with no forward
        /// history, since there is nothing to close.
        /// </summary>
        void DeletePage(PageItem item)
        {
            if (item == null || (_pageGroup.Count == 1 && _pageGroup.CurrentPage.InHomePage && !_pageGroup.CurrentPage.CanGoForward))
                return;
            if (PageArea.Children.Contains(item.PageView))
                PageArea.Children.Remove(item.PageView);

            // Checked before DeletePage, which can change CurrentPage; only deleting the current
            // page needs a visible transition.
            bool activeNewPage = Object.Equals(item, _pageGroup.CurrentPage);

            // DeletePage returns the page to show next; when it returns null, a fresh page is
            // created, so the group is never left empty.
            PageItem pageItem = _pageGroup.DeletePage(item);
            if (pageItem == null)
                pageItem = CreateNewPage(false);

            if (activeNewPage)
            {
                // The transition runs from the deleted page's view to its replacement, so the
                // deleted page still supplies the fade-out snapshot.
                SetPageSwitchTarget(item, pageItem);
                _PageDeActivatingStory.Begin();
            }
            // Handlers are detached last, after the page may have served as the animation source.
            item.DeActivating -= PageDeActivating;
            item.Activating -= PageActivating;

            UpdateAppBarHomePageClose();
        }

        void timer_Tick(object sender, object e)
        {
            // Zero-padded 24-hour time; for example, 9:05 shows as "09:05".
            timeShow.Text = String.Format("{0:D2}:{1:D2}", DateTime.Now.Hour, DateTime.Now.Minute);
        }

        /// <summary>
        /// Sizes the URL box to the width left after the grid's left margin, the app-bar buttons
        /// and the clock. For example, width 1366, margin 20, buttons 300 and clock 100 give 946,
        /// and a stroke of 2 leaves the text box 942.
        /// </summary>
        void gridInput_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UrlInput.Margin = ThicknessCreater.NewThickness(rectInput.StrokeThickness, 0, rectInput.StrokeThickness, 0);
            FrameworkElement element = UrlInput.Parent as FrameworkElement;
            // Before layout the parent has no width yet, so only the margin is applied and the
            // widths are left alone.
            if (element.ActualWidth <= 0)
                return;

            rectInput.Width = this.ActualWidth - gridInput.Margin.Left - BottomAppBarBtns.ActualWidth - timeShow.Width;

            UrlInput.Width = rectInput.Width - rectInput.StrokeThickness * 2;
            textInput.Width = UrlInput.Width;

            _performanceProgressBar.Width = rectInput.Width;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Window.OrientationChanged does not fire on projects with XAML-default orientation set to Landscape.
            // Instead, we need to use WinRT's DisplayProperties class.
            // To respond to changes in display state, use the LayoutChanged event on 
            // the ApplicationLayout class.
            DisplayProperties.OrientationChanged += Page_OrientationChanged;
            ApplicationLayout.GetForCurrentView().LayoutChanged += MainPage_LayoutChanged;

            // Runs here rather than in the constructor, because the containers are sized from
            // ActualHeight, which is known only after layout.
            InitItems();

            // The popup spans the whole page; the content grid gets the height left above the
            // bottom app bar.
            multiWnd.Height = this.ActualHeight;
            grid.Height = this.ActualHeight - BottomAppBar.ActualHeight;
        }

        /// <summary>
        /// Fills the home page: the quick-link tiles, the site-map categories and the sites of the chosen one.
        /// </summary>
        private void InitItems()
        {
            QuickLinkContainer quickLinkContainer = new QuickLinkContainer(this.ActualHeight);
            quickLinkContainer.clickAction = new ClickEventHandler(this.QuickLinkItem_Click);
            ItemGridView.Children.Add(quickLinkContainer);

            arrowShow = new TitleList();
            arrowShow.SetTitle("Site Map");
            // Adds one category entry per site-map record, in list order, all routed to
            // SiteMap_Click.
            foreach (SiteMapItemData data in SiteMapManager.InstanceL().GetList())
            {
                SiteMapItem item = new SiteMapItem();
                item.clickAction = new RoutedEventHandler(this.SiteMap_Click);
                item.SetTitle(data.strTitle);
                arrowShow.AddItem(item);
            }

            siteMapContainer = new SiteMapContainer(this.ActualHeight);
            siteMapContainer.clickAction = new ClickEventHandler(this.SiteMapDetail_Click);

            // The category list and its detail panel sit side by side in column 1 of the home
            // content.
            StackPanel siteMap = new StackPanel();
            siteMap.Orientation = Orientation.Horizontal;
            siteMap.Children.Add(arrowShow);
            siteMap.Children.Add(siteMapContainer);
            Grid.SetColumn(siteMap, 1);
            HomePageContent.Children.Add(siteMap);
        }

        /// <summary>
        /// Invoked when this control is unloaded.
        /// </summary>
        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            // state changes done in Loaded handler must be reverted here.
            DisplayProperties.OrientationChanged -= Page_OrientationChanged;
            ApplicationLayout.GetForCurrentView().LayoutChanged -= MainPage_LayoutChanged;
        }

        /// <summary>
        /// Invoked when the display orientation is changed. 
        /// </summary>
        /// <param name="sender">The object where the handler is attached.</param>
        private void Page_OrientationChanged(object sender)
        {
            SetCurrentViewState();
        }

        /// <summary>
        /// Invoked whenever application layout changes.
        /// </summary>
        /// <param name="sender">The current application view.</param>
        /// <param name="args">Event args contains the new application layout state.</param>
        private void MainPage_LayoutChanged(ApplicationLayout sender, ApplicationLayoutChangedEventArgs args)
        {
            SetCurrentViewState();
        }

        private bool IsSnapped()
        {
            if (ApplicationLayout.Value == ApplicationLayoutState.Snapped)
                return true;
            else
                return false;
        }

        /// <summary>
        /// A snapped view gets a compact app bar and a vertical list of quick links; any other view
        /// gets the full bar and the tile grid. By left margin, the buttons read back, forward,
        /// refresh when snapped, and refresh, back, forward otherwise.
        /// </summary>
        private void SetCurrentViewState()
        {
            if (IsSnapped())
            {
                if (bApplicationBarShowBtns)
                {
                    BottomAppBarLeftRect.Visibility = Visibility.Visible;
                    homePageBtn.Visibility = Visibility.Collapsed;
                    timeShow.Visibility = Visibility.Collapsed;

                    btnBack.Margin = ThicknessCreater.NewThickness(21, 0, 0, 0);
                    btnForward.Margin = ThicknessCreater.NewThickness(87, 0, 0, 0);
                    btnRefresh.Margin = ThicknessCreater.NewThickness(257, 0, 0, 0);

                }
                else
                {
                    BottomAppBarBtns.Visibility = Visibility.Collapsed;
                    timeShow.Visibility = Visibility.Collapsed;

                }

                ItemGridView.Visibility = Visibility.Collapsed;
                ItemListView.Visibility = Visibility.Visible;

                // The side list is filled only while it holds no more than one child, so repeated
                // layout changes do not add duplicate entries.
                if (!(ItemListView.Children.Count > 1))
                {
                    QuickLinkItemSide item = null;
                    List<QuickLinkItemData> items = QuickLinkManager.InstanceL().GetList();
                    foreach (var i in items)
                    {
                        item = new QuickLinkItemSide();
                        item.clickAction = new ClickEventHandler(this.QuickLinkItem_Click);
                        item.SetImage(i.strIcon);
                        item.SetTitle(i.strTitle);
                        item.SetDetail(i.strUrl);
                        item.strUrl = i.strUrl;

                        this.ItemListView.Children.Add(item);
                    }
                }
            }
            else
            {
                if (bApplicationBarShowBtns)
                {
                    BottomAppBarLeftRect.Visibility = Visibility.Collapsed;
                    homePageBtn.Visibility = Visibility.Visible;
                    timeShow.Visibility = Visibility.Visible;

                    btnRefresh.Margin = ThicknessCreater.NewThickness(34, 0, 0, 0);
                    btnBack.Margin = ThicknessCreater.NewThickness(108, 0, 0, 0);
                    btnForward.Margin = ThicknessCreater.NewThickness(182, 0, 0, 0);
                }
                else
                {
                    BottomAppBarBtns.Visibility = Visibility.Visible;
                    timeShow.Visibility = Visibility.Visible;
                }


                ItemGridView.Visibility = Visibility.Visible;
                ItemListView.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// When the current page is a web page, its brush copy is dropped and the live view is
        /// shown again; the popup tiles are cleared so they are rebuilt on the next open.
        /// </summary>
        void multiWnd_Closed(object sender, object e)
        {
            multiWndContainer.ClearItems();

            if (!_pageGroup.CurrentPage.InHomePage)
            {
                WebPageBrush.Fill = null;
                WebPageBrush.Visibility = Visibility.Collapsed;
                WebPageBrush2.Visibility = Visibility.Collapsed;
                _pageGroup.CurrentPage.PageView.Visibility = Visibility.Visible;
            }

            homePageBtn.ChangeState(MultiWndState.MWS_Nomal);
        }

        void multiWnd_Opened(object sender, object e)
        {
            // The button's pressed state depends on the layout, so it matches the snapped or full
            // app bar.
            if (IsSnapped())
                homePageBtn.ChangeState(MultiWndState.MWS_SnapClick);
            else
                homePageBtn.ChangeState(MultiWndState.MWS_NomalClick);


            StoryboardShow.Begin();

            // A WebView draws above other XAML content, so while the popup is open, the live view
            // is hidden and a static WebViewBrush copy of it is shown instead.
            if (!_pageGroup.CurrentPage.InHomePage)
            {
                WebViewBrush brush = new WebViewBrush();
                brush.SetSource(_pageGroup.CurrentPage.PageView);
                brush.Redraw();
                WebPageBrush.Fill = brush;
                WebPageBrush.Visibility = Visibility.Visible;
                _pageGroup.CurrentPage.PageView.Visibility = Visibility.Collapsed;

            }
        }


        /// <summary>
        /// Points the fade-out at the outgoing page and the slide-in at the incoming one. The home
        /// page is animated directly; a web page is replaced by a WebViewBrush copy. Both
        /// storyboards are stopped first, so a switch requested mid-animation starts from a clean
        /// state.
        /// </summary>
        public void SetPageSwitchTarget(PageItem before, PageItem after)
        {
            _PageDeActivatingStory.Stop();
            _PageActivatingStory.Stop();

            DependencyObject target = null;


            if (before.InHomePage == true)
                target = HomePageContent;
            else
            {
                WebViewBrush brush = new WebViewBrush();
                brush.SetSource(before.PageView);
                brush.Redraw();
                WebPageBrush.Fill = brush;
                WebPageBrush.Visibility = Visibility.Visible;
                target = WebPageBrush;
            }

            // The incoming copy goes into WebPageBrush2 but is not made visible yet;
            // PageDeActivatingStory_Completed shows it once the fade-out ends.
            DependencyObject target2 = null;
            if (after.InHomePage == true)
                target2 = HomePageContent;
            else
            {
                WebViewBrush brush2 = new WebViewBrush();
                brush2.SetSource(after.PageView);
                brush2.Redraw();
                WebPageBrush2.Fill = brush2;

                target2 = WebPageBrush2;
            }

            // Children[0] is the single timeline each storyboard received in the constructor.
            Storyboard.SetTarget(_PageDeActivatingStory.Children[0], target);
            Storyboard.SetTarget(_PageActivatingStory.Children[0], target2);
        }

        /// <summary>
        /// After the slide-in, and only if the popup is closed, the copy is hidden and the live web
        /// view is shown in its place. With the popup open, the copy stays until multiWnd_Closed.
        /// </summary>
        public void PageActivatingStory_Completed(object sender, object e)
        {
            _PageActivatingStory.Stop();
            if (!multiWnd.IsOpen)
            {
                WebPageBrush2.Visibility = Visibility.Collapsed;
                if (!_pageGroup.CurrentPage.InHomePage)
                {
                    _pageGroup.CurrentPage.PageView.Visibility = Visibility.Visible;
                    HomePage.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Second step of a switch: it hides the outgoing copy, restores opacities to 1 for the
        /// next switch, shows either the home page or the incoming copy, and then starts the
        /// slide-in.
        /// </summary>
        public void PageDeActivatingStory_Completed(object sender, object e)
        {
            _PageDeActivatingStory.Stop();

            WebPageBrush.Visibility = Visibility.Collapsed;

            HomePage.Opacity = 1;
            WebPageBrush.Opacity = 1;
            if (_pageGroup.CurrentPage.InHomePage)
                HomePage.Visibility = Visibility.Visible;
            else
            {
                HomePage.Visibility = Visibility.Collapsed;
                WebPageBrush2.Visibility = Visibility.Visible;
            }

            _PageActivatingStory.Begin();
        }

        /// <summary>
        /// Slides the target's TranslateTransform X from 100 to 0 over one second; the target needs
        /// a TranslateTransform as its RenderTransform. The spline's control points, (0.1, 0.9) and
        /// (0.2, 1.0), put most of the movement near the start.
        /// </summary>
        public Timeline CreateActivatingAnimation()
        {
            DoubleAnimationUsingKeyFrames animation = new DoubleAnimationUsingKeyFrames();
            Storyboard.SetTargetProperty(animation, "(UIElement.RenderTransform).(TranslateTransform.X)");
            animation.Duration = DurationHelper.FromTimeSpan(TimeSpan.FromSeconds(1d));

            EasingDoubleKeyFrame kf = new EasingDoubleKeyFrame();
            kf.KeyTime = KeyTimeHelper.FromTimeSpan(TimeSpan.FromSeconds(0));
            kf.Value = 100.0;
            animation.KeyFrames.Add(kf);

            SplineDoubleKeyFrame kf1 = new SplineDoubleKeyFrame();
            kf1.KeySpline = new KeySpline();
            kf1.KeySpline.ControlPoint1 = new Point(0.1, 0.9);
            kf1.KeySpline.ControlPoint2 = new Point(0.2, 1.0);
            kf1.KeyTime = KeyTimeHelper.FromTimeSpan(TimeSpan.FromSeconds(1d));
            kf1.Value = 0;
            animation.KeyFrames.Add(kf1);

            return animation;
        }

        /// <summary>
        /// Fades opacity from 1 to 0 in 200 ms; it is the first half of a page switch.
        /// </summary>
        public Timeline CreateDeActivatingAnimation()
        {
            DoubleAnimation animation = new DoubleAnimation();
            Storyboard.SetTargetProperty(animation, "Opacity");
            animation.From = 1.0;
            animation.To = 0;
            animation.Duration = DurationHelper.FromTimeSpan(TimeSpan.FromMilliseconds(200d));

            return animation;
        }

        /// <summary>
        /// Detaches load and property handlers from the page losing focus and hides the progress
        /// bar, so background pages no longer update the shared app bar.
        /// </summary>
        void PageDeActivating(object sender, System.EventArgs e)
        {
            PageItem item = (sender as PageItem);
            item.ContentLoadCompleted -= (DocumentLoadCompleted);
            item.ContentLoadStarted -= (DocumentLoadStarted);

            _performanceProgressBar.Visibility = Visibility.Collapsed;

            if (sender != null)
                (sender as PageItem).PropertyChanged -= _CurrentPageItem_PropertyChanged;
        }

        /// <summary>
        /// Attaches handlers to the page becoming current and restarts the progress bar at 0 if it
        /// is still loading. The app bar is then filled from CurrentPage rather than from sender,
        /// so the group must already have made this page current.
        /// </summary>
        void PageActivating(object sender, System.EventArgs e)
        {
            PageItem item = (sender as PageItem);
            item.ContentLoadCompleted += (DocumentLoadCompleted);
            item.ContentLoadStarted += (DocumentLoadStarted);

            if (!item.IsLoadingCompleted)
            {
                _performanceProgressBar.ProgressValue = 0;
                _performanceProgressBar.StartShowProgress();
            }

            if (sender != null)
                (sender as PageItem).PropertyChanged += (_CurrentPageItem_PropertyChanged);

            UpdateAppBarRefresh(!_pageGroup.CurrentPage.IsLoadingCompleted);
            UpdateAppBarTitle(_pageGroup.CurrentPage.Title);
            UpdateAppBarUrl(_pageGroup.CurrentPage.URL);
            UpdateAppBarButtonsState();
        }

        void DocumentLoadCompleted(object sender, EventArgs e)
        {
            _performanceProgressBar.Visibility = Visibility.Collapsed;

            UpdateAppBarRefresh(false);

        }

        /// <summary>
        /// A load means a web page is taking over, so the home page is hidden, the refresh button
        /// becomes stop, and the navigation and close states are recomputed.
        /// </summary>
        void DocumentLoadStarted(object sender, EventArgs e)
        {
            _performanceProgressBar.ProgressValue = 0;
            _performanceProgressBar.StartShowProgress();
            HomePage.Visibility = Visibility.Collapsed;

            UpdateAppBarRefresh(true);
            UpdateAppBarButtonsState();
            UpdateAppBarHomePageClose();
        }

        /// <summary>
        /// The same button serves both actions; its image tells which one
        /// Button_Click_RefreshOrStop will perform.
        /// </summary>
        void UpdateAppBarRefresh(bool bLoading)
        {
            if (bLoading)
                btnRefreshImg.Source = new BitmapImage(new Uri("ms-resource://MivoLin/Images/AppBar/Stop.png"));
            else
                btnRefreshImg.Source = new BitmapImage(new Uri("ms-resource://MivoLin/Images/AppBar/Refresh.png"));
        }

        void UpdateAppBarTitle(string strText)
        {
            homePageBtn.SetTitle(strText);
        }

        void UpdateAppBarUrl(string strText)
        {
            // Both the display text and the editable box are updated, because they are swapped by
            // focus.
            textInput.Text = strText;
            UrlInput.Text = strText;
        }

        /// <summary>
        /// A single page with no back or forward history is reported as the only page to the
        /// home-page button.
        /// </summary>
        void UpdateAppBarHomePageClose()
        {
            if (_pageGroup.Count <= 1 && !_pageGroup.CurrentPage.CanGoBack && !_pageGroup.CurrentPage.CanGoForward)
                homePageBtn.SetOnlyOnePage(true);
            else
                homePageBtn.SetOnlyOnePage(false);
        }

        void UpdateAppBarButtonsState()
        {
            // Refresh is enabled only on web pages; back and forward follow the current page's
            // history.
            SetButtonEnable(btnRefresh, !_pageGroup.CurrentPage.InHomePage);
            SetButtonEnable(btnBack, _pageGroup.CurrentPage.CanGoBack);
            SetButtonEnable(btnForward, _pageGroup.CurrentPage.CanGoForward);
        }

        void SetButtonEnable(Button btnSet, bool bEnable)
        {
            // Returns early when the state is unchanged; a disabled button is drawn at half
            // opacity.
            if (bEnable == btnSet.IsEnabled)
                return;

            if (bEnable)
            {
                btnSet.IsEnabled = true;
                btnSet.Opacity = 1;
            }
            else
            {
                btnSet.IsEnabled = false;
                btnSet.Opacity = 0.5;
            }
        }

        private void UrlInput_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Windows.System.VirtualKey.Enter && !string.IsNullOrEmpty(UrlInput.Text))
            {
                string strInput = UrlInput.Text;

                if (!strInput.StartsWith("http://", StringComparison.CurrentCultureIgnoreCase) && !strInput.StartsWith("https://", StringComparison.CurrentCultureIgnoreCase))
                    _pageGroup.CurrentPage.Navigate("http://" + strInput);
                else
                    _pageGroup.CurrentPage.Navigate(strInput);

                // Moving focus to the page makes the box lose focus, and UrlInput_LostFocus then
                // copies the text into the display field.
                this.Focus();
            }
        }

        private void textInput_ManipulationStarting(object sender, ManipulationStartingEventArgs e)
        {
        }

        /// <summary>
        /// Two overlaid fields: UrlInput is editable and textInput displays. Focus swaps which one
        /// is visible and gives the box a white fill while editing.
        /// </summary>
        private void UrlInput_GotFocus(object sender, RoutedEventArgs e)
        {
            UrlInput.Opacity = 1;

            textInput.Opacity = 0;

            rectInput.Fill = new SolidColorBrush(Colors.White);
        }

        private void UrlInput_LostFocus(object sender, RoutedEventArgs e)
        {
            UrlInput.Opacity = 0;
            textInput.Opacity = 1;
            textInput.Text = UrlInput.Text;
            rectInput.Fill = null;
        }

        /// <summary>
        /// Any gesture on the layout root closes the popup if it is open.
        /// </summary>
        private void LayoutRoot_ManipulationStarting(object sender, ManipulationStartingEventArgs e)
        {
            if (multiWnd.IsOpen == true)
            {
                multiWnd.IsOpen = false;
            }
        }

        private void homePageBtn_ManipulationStarting(object sender, ManipulationStartingEventArgs e)
        {
            // Marked handled, so the gesture does not bubble to parent elements'
            // ManipulationStarting handlers.
            e.Handled = true;
        }


        private void homePageBtn_ManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
        }


        /// <summary>
        /// Only Title and URL changes reach the app bar; other property names are ignored.
        /// </summary>
        void _CurrentPageItem_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName == "Title")
                {
                    UpdateAppBarTitle((sender as PageItem).Title);
                }
                else if (e.PropertyName == "URL")
                {
                    UpdateAppBarUrl((sender as PageItem).URL);
                }
            }

            catch (Exception ex)
            {
                Debug.Write(ex.Message, ex.StackTrace);
            }
        }


        /// <summary>
        /// The sender is the chosen PageItem. The previous page is captured before ActivePage
        /// changes CurrentPage, because it is the fade-out source; the popup is then closed.
        /// </summary>
        void MultiWndItem_Click(object sender, ClickEventArgs e)
        {
            if (sender == null)
                return;

            PageItem pageBefore = _pageGroup.CurrentPage;

            PageItem item = sender as PageItem;

            _pageGroup.ActivePage(item);

            SetPageSwitchTarget(pageBefore, item);

            _PageDeActivatingStory.Begin();

            multiWnd.IsOpen = false;
        }

        /// <summary>
        /// Deletes the page, removes its tile, and then re-marks the current page's tile using its
        /// index in the group's collection.
        /// </summary>
        void MultiWndItem_CloseClick(object sender, ClickEventArgs e)
        {
            if (sender == null)
                return;

            DeletePage(sender as PageItem);

            multiWndContainer.CloseItem(e.objArg as MultiWndItem);

            // If the closed tile was not showing the current page, it is refreshed with the
            // current page's data.
            if (!Object.Equals((e.objArg as MultiWndItem).pageItem, _pageGroup.CurrentPage))
            {
                (e.objArg as MultiWndItem).RefreshItemData(_pageGroup.CurrentPage);
            }

            multiWndContainer.RefreshSelectItem(_pageGroup.Collection.IndexOf(_pageGroup.CurrentPage));

        }

        void QuickLinkItem_Click(object sender, ClickEventArgs e)
        {
            _pageGroup.CurrentPage.Navigate(e.strUrl);
        }

        void SiteMapDetail_Click(object sender, ClickEventArgs e)
        {
            _pageGroup.CurrentPage.Navigate(e.strUrl);
        }

        private void Button_Click_RefreshOrStop(object sender, RoutedEventArgs e)
        {
            // A finished page is reloaded; a page still loading is stopped, matching the icon that
            // UpdateAppBarRefresh chose.
            if (_pageGroup.CurrentPage.IsLoadingCompleted)
                _pageGroup.CurrentPage.Refresh();
            else
                _pageGroup.CurrentPage.Stop();
        }

        private void Button_Click_Back(object sender, RoutedEventArgs e)
        {
            _pageGroup.CurrentPage.GoBack();

            // Going back can return to the home page, so it is shown when the current page is
            // there again.
            if (_pageGroup.CurrentPage.InHomePage)
            {
                HomePage.Visibility = Visibility.Visible;
            }

            UpdateAppBarButtonsState();
        }

        private void Button_Click_Forward(object sender, RoutedEventArgs e)
        {
            _pageGroup.CurrentPage.GoForward();
            // Going forward can leave the home page, so it is hidden when the current page is a
            // web page.
            if (!_pageGroup.CurrentPage.InHomePage)
            {
                HomePage.Visibility = Visibility.Collapsed;
            }
            UpdateAppBarButtonsState();
        }

        //MultiWndButton
        private void multiWnd_Click(object sender, RoutedEventArgs e)
        {
            if (multiWnd.IsOpen)
            {
                multiWnd.IsOpen = false;
            }
            else
            {
                // Before opening, the tiles are rebuilt from the group, and the popup is offset
                // down by its own height; multiWnd_Opened then begins StoryboardShow.
                multiWndContainer.RefreshItems(_pageGroup.Collection, _pageGroup.CurrentPage);

                (multiWnd.RenderTransform as TranslateTransform).Y = multiWnd.ActualHeight;
                multiWnd.IsOpen = true;
            }
        }

        private void HomePageStoryboardShow()
        {

        }

        /// <summary>
        /// The previous page is captured before CreateNewPage makes the new one current; the switch
        /// animation then runs, and the popup is closed if it was open.
        /// </summary>
        private void multiWnd_NewPage(object sender, RoutedEventArgs e)
        {
            PageItem pageBefore = _pageGroup.CurrentPage;
            PageItem pageItem = CreateNewPage(false);

            SetPageSwitchTarget(pageBefore, pageItem);
            _PageDeActivatingStory.Begin();

            if (multiWnd.IsOpen)
                multiWnd.IsOpen = false;
        }

        private void multiWnd_RefreshPage(object sender, RoutedEventArgs e)
        {
            _pageGroup.CurrentPage.Refresh();
        }

        /// <summary>
        /// Closes the current page through DeletePage, which may refuse or replace it. With at most
        /// one page left, focus moves to this control.
        /// </summary>
        private void multiWnd_ClosePage(object sender, RoutedEventArgs e)
        {
            if (_pageGroup.Count < 1)
                return;

            DeletePage(_pageGroup.CurrentPage);

            if (_pageGroup.Count <= 1)
                this.Focus();
        }
    }
}
