// The app's jobs, each run from Program's App through the stand-in host's commands.
using System;
using System.IO;
using System.Linq;
using Xunit;
using static MivoLin.Tests.Session;

namespace MivoLin.Tests
{
    /// <summary>
    /// Each test makes one full run of App through Session.Run. Plain strings are host commands.
    /// Func steps are worked out when dequeued, from the screen that the last show printed. Every
    /// assertion is a regex over the lines of that one screen, so a Check must follow the show
    /// whose output it reads.
    /// </summary>
    public class AppTests
    {
        private const string Root = TestSite.Root;

        public AppTests()
        {
            TestSite.Start();
        }

        /// <summary>
        /// Patterns here end in $, so a line counts only when the element name ends it. For
        /// example, "SiteMapItem$" counts the three category entries and none of their child lines.
        /// </summary>
        private static int Count(Session s, string pattern)
        {
            return s.Screen().Count(l => System.Text.RegularExpressions.Regex.IsMatch(l, pattern));
        }

        [Fact]
        public void Start_ShowsTheAppBarQuickLinksSiteMapAndOneTab()
        {
            // A single show with no input gives the first screen. It has six tiles of both sizes
            // and three site-map categories. There is no close button and no WebView while the
            // lone tab is on the home page, and Back and Refresh start disabled.
            Session s = Run("show");
            Assert.True(s.Shows(@"TextBlock timeShow Text=""\d\d:\d\d"""));
            Assert.True(s.Shows(@"TextBox UrlInput Text=""http://"""));
            Assert.True(s.Shows(@"HomePageBtn homePageBtn"));
            Assert.True(s.Shows(@"TextBlock title Text=""Home Page"""));
            Assert.Equal(6, Count(s, "QuickLinkItem(Single|Double)$"));
            Assert.True(s.Shows(@"title Text=""Wikipedia""") && s.Shows(@"detail Text=""The free encyclopedia"""));
            Assert.True(s.Shows(@"Image imageIcon Source=ms-resource://MivoLin/Images/QuickLink/bing.png"));
            Assert.Equal(3, Count(s, "SiteMapItem$"));
            Assert.True(s.Shows(@"title Text=""Shopping""") && s.Shows(@"title Text=""Reuters"""));
            // Etsy sits under Shopping, whose sites are listed only after the category is clicked,
            // as SiteMap_CategoryListsItsSites_AndOneOpens shows.
            Assert.False(s.Shows(@"title Text=""Etsy"""));
            Assert.False(s.Shows("btnClose") || s.Shows("WebView"));
            Assert.True(s.Shows("btnBack IsEnabled=False") && s.Shows("btnRefresh IsEnabled=False"));
        }

        [Fact]
        public void Address_LoadsThePageWithProgressUntilItCompletes()
        {
            Session s = Run("type UrlInput 127.0.0.1/slow", "key UrlInput Enter", "show", Check(x =>
            {
                Assert.True(x.Shows(@"WebView Source=http://127.0.0.1/slow$"));
                Assert.True(x.Shows(@"UrlInput Text=""http://127.0.0.1/slow""") && x.Shows(@"textInput Text=""http://127.0.0.1/slow"""));
                Assert.True(x.Shows(@"title Text=""http://127.0.0.1/slow"""));
                Assert.True(x.Shows("UICtrlCustomProgressBar") && x.Shows("btnRefreshImg Source=.*/Stop.png"));
                Assert.False(x.Shows("ScrollViewer HomePage"));
            }), "wait 2500", "show");
            Assert.True(s.Shows(@"WebView Source=http://127.0.0.1/slow \(loaded\)"));
            Assert.True(s.Shows("btnRefreshImg Source=.*/Refresh.png"));
            Assert.False(s.Shows("UICtrlCustomProgressBar"));
        }

        [Fact]
        public void Address_ThatCannotBeReached_EndsInTheErrorPage()
        {
            // /missing answers 404 with a body, and that body loads as an ordinary page titled by
            // its address. An HTTP error status alone does not bring up the error page.
            Session s = Run("type UrlInput 127.0.0.1/missing", "key UrlInput Enter", "wait 800", "show", Check(x =>
            {
                Assert.True(x.Shows(@"WebView Source=http://127.0.0.1/missing \(loaded\)"));
                Assert.True(x.Shows(@"title Text=""http://127.0.0.1/missing"""));
            }), "type UrlInput http://127.0.0.1:1/", "key UrlInput Enter", "wait 1500", "show");
            Assert.True(s.Shows(@"title Text=""We're having trouble displaying this page."""));
            // "(html)" is the location that NavigateToString sets. The error page is therefore
            // shown as a string, while the address box keeps what was typed.
            Assert.True(s.Shows(@"WebView Source=\(html\) \(loaded\)"));
            Assert.True(s.Shows(@"UrlInput Text=""http://127.0.0.1:1/"""));
        }

        [Fact]
        public void QuickLinkTile_OpensItsSite()
        {
            // ClickButtonOf finds the line holding Text="Bing" and walks upward to the nearest
            // enabled unnamed Button, so it clicks the tile that carries that title.
            Session s = Run("show", ClickButtonOf("Bing"), "show");
            Assert.True(s.Shows(@"UrlInput Text=""http://www.bing.com"""));
            Assert.False(s.Shows("ScrollViewer HomePage"));
        }

        [Fact]
        public void SiteMap_CategoryListsItsSites_AndOneOpens()
        {
            // Opening Shopping shows its own sites, such as Etsy with its Sitemap icon, and hides
            // the sites of other categories, such as Reuters under News.
            Session s = Run("show", ClickButtonOf("Shopping"), "show", Check(x =>
            {
                Assert.True(x.Shows(@"title Text=""Etsy""") && x.Shows(@"Sitemap/ikea.png"));
                Assert.False(x.Shows(@"title Text=""Reuters"""));
            }), ClickButtonOf("Etsy"), "show");
            Assert.True(s.Shows(@"UrlInput Text=""http://www.etsy.com"""));
        }

        [Fact]
        public void BackAndForward_ThroughTheHistoryAndTheHomePage()
        {
            // The history runs home, h1, h2, h3. Two Backs from h3 land on h1, and a third reaches
            // the home page, where Back disables. Three Forwards then return to h3, where Forward
            // disables.
            Session s = Run(
                "type UrlInput 127.0.0.1/h1", "key UrlInput Enter", "type UrlInput 127.0.0.1/h2", "key UrlInput Enter",
                "type UrlInput 127.0.0.1/h3", "key UrlInput Enter", "wait 500",
                "click btnBack", "click btnBack", "show", Check(x =>
                {
                    Assert.True(x.Shows(@"UrlInput Text=""http://127.0.0.1/h1"""));
                    Assert.True(x.Shows("btnBack IsEnabled=True") && x.Shows("btnForward IsEnabled=True"));
                }),
                "click btnBack", "show", Check(x =>
                {
                    Assert.True(x.Shows("ScrollViewer HomePage") && x.Shows(@"title Text=""Home Page"""));
                    Assert.True(x.Shows("btnBack IsEnabled=False") && x.Shows("btnForward IsEnabled=True"));
                }),
                "click btnForward", "click btnForward", "click btnForward", "show", Check(x =>
                {
                    Assert.True(x.Shows(@"UrlInput Text=""http://127.0.0.1/h3"""));
                    Assert.False(x.Shows("ScrollViewer HomePage"));
                    Assert.True(x.Shows("btnBack IsEnabled=True") && x.Shows("btnForward IsEnabled=False"));
                }),
                // A load stopped before it fails leaves a page that runs no script: Back then loads the entry itself.
                "type UrlInput 127.0.0.1/broken", "key UrlInput Enter", "click btnRefresh", "wait 1500", "click btnBack", "wait 800", "show");
            // The Refresh image and the missing progress bar show that the load Back started has
            // fully ended, not merely begun.
            Assert.True(s.Shows(@"WebView Source=http://127.0.0.1/h3 \(loaded\)") && s.Shows(@"UrlInput Text=""http://127.0.0.1/h3"""));
            Assert.True(s.Shows("btnRefreshImg Source=.*/Refresh.png"));
            Assert.False(s.Shows("UICtrlCustomProgressBar"));
        }

        [Fact]
        public void Refresh_LoadsAgain_AndStopEndsALoad()
        {
            // After r1 has loaded, btnRefresh fetches it again. Stop and the progress bar show at
            // once, and /r1 is counted twice: once for the first load and once for the refresh.
            Session s = Run("type UrlInput 127.0.0.1/r1", "key UrlInput Enter", "wait 800", "click btnRefresh", "show", Check(x =>
            {
                Assert.True(x.Shows("btnRefreshImg Source=.*/Stop.png") && x.Shows("UICtrlCustomProgressBar"));
            }), "wait 800", "show", Check(x =>
            {
                Assert.True(x.Shows("btnRefreshImg Source=.*/Refresh.png"));
                Assert.Equal(2, TestSite.Requests("/r1"));
            }),
            "type UrlInput 127.0.0.1/slow", "key UrlInput Enter", "click btnRefresh", "show", Check(x =>
            {
                Assert.True(x.Shows("btnRefreshImg Source=.*/Refresh.png"));
                Assert.False(x.Shows("UICtrlCustomProgressBar"));
            }),
            // A refresh that succeeds after a failed load leaves the error title behind.
            "type UrlInput 127.0.0.1:8001/", "key UrlInput Enter", "wait 1500", "show", Check(x =>
            {
                Assert.True(x.Shows(@"title Text=""We're having trouble displaying this page."""));
                // Port 8001 is opened from inside the check, after the failed load and before the
                // btnRefresh click. The refresh then fetches the typed address rather than the
                // error HTML, and the title becomes that address.
                TestSite.Listen("http://127.0.0.1:8001/");
            }), "click btnRefresh", "wait 1000", "show");
            Assert.True(s.Shows(@"WebView Source=http://127.0.0.1:8001/ \(loaded\)"));
            Assert.True(s.Shows(@"title Text=""http://127.0.0.1:8001/"""));
        }

        [Fact]
        public void Tabs_AddPickAndClose()
        {
            // btnAdd opens a blank tab. The "×" close button appears only while there are two
            // tabs.
            Session s = Run("type UrlInput 127.0.0.1/t1", "key UrlInput Enter", "wait 500",
                "click btnAdd", "show", Check(x =>
                {
                    Assert.True(x.Shows(@"UrlInput Text=""http://""") && x.Shows(@"btnClose Content=""×"""));
                }),
                ClickSwitcher(), "show", Check(x => Assert.Equal(2, Count(x, "MultiWndItem$"))),
                ClickButtonOf("http://127.0.0.1/t1"), "wait 200", "show", Check(x =>
                {
                    Assert.True(x.Shows("Popup multiWnd IsOpen=False"));
                    Assert.True(x.Shows(@"UrlInput Text=""http://127.0.0.1/t1"""));
                }),
                "click btnClose", "show", Check(x =>
                {
                    Assert.True(x.Shows(@"UrlInput Text=""http://"""));
                    Assert.False(x.Shows("btnClose"));
                }),
                "click btnAdd", ClickSwitcher(), "show", Do("click", "btnClose", "MultiWndItem"), "wait 200", "show");
            Assert.Equal(1, Count(s, "MultiWndItem$"));
            Assert.False(s.Shows("btnClose"));
        }

        [Fact]
        public void PageNotifications_FollowLinkSetTitleAndCompleteTheLoad()
        {
            // Notifications are raised on the WebView as "#kind#value" text. #title# renames the
            // tab, and #onclick# navigates to the address it carries and shows Stop. #load# ends
            // the load state.
            Session s = Run("type UrlInput 127.0.0.1/n1", "key UrlInput Enter", "wait 800", "show",
                Do("notify", "WebView", text: "#title#Page N1"), "show", Check(x =>
                {
                    Assert.True(x.Shows(@"title Text=""Page N1"""));
                }),
                Do("notify", "WebView", text: "#onclick#http://127.0.0.1/n2"), "show", Check(x =>
                {
                    Assert.True(x.Shows(@"UrlInput Text=""http://127.0.0.1/n2""") && x.Shows("btnRefreshImg Source=.*/Stop.png"));
                }),
                Do("notify", "WebView", text: "#load#"), "show", Check(x =>
                {
                    Assert.True(x.Shows("btnRefreshImg Source=.*/Refresh.png"));
                }),
                "click btnBack", "show");
            Assert.True(s.Shows(@"UrlInput Text=""http://127.0.0.1/n1""") && s.Shows(@"title Text=""Page N1"""));
        }

        [Fact]
        public void SnappedLayout_ShowsTheSideList_AndUnsnappingRestores()
        {
            // In the snapped layout, the side list replaces the grid. It has six QuickLinkItemSide
            // entries with the address as detail, and the home-page button, clock and grid are
            // hidden.
            Session s = Run("layout Snapped", "show", Check(x =>
            {
                Assert.Equal(6, Count(x, "QuickLinkItemSide$"));
                Assert.True(x.Shows("QuickLinkSide/bing.png") && x.Shows(@"detail Text=""http://www.bing.com"""));
                Assert.True(x.Shows("BottomAppBarLeftRect"));
                Assert.False(x.Shows("homePageBtn") || x.Shows("timeShow") || x.Shows("ItemGridView"));
            }), "layout FullScreen", "show");
            Assert.True(s.Shows("homePageBtn") && s.Shows("timeShow") && s.Shows("ItemGridView"));
            Assert.False(s.Shows("ItemListView") || s.Shows("BottomAppBarLeftRect"));
        }

        [Fact]
        public void SwitcherIcons_QuickLinkSiteMapFaviconOrDefault()
        {
            int favicons = 0;
            Session s = Run("type UrlInput www.bing.com/search", "key UrlInput Enter",
                "click btnAdd", "type UrlInput shop.etsy.com", "key UrlInput Enter",
                "click btnAdd", "type UrlInput 127.0.0.1/icon", "key UrlInput Enter",
                "click btnAdd", "type UrlInput 127.0.0.2/", "key UrlInput Enter", "wait 1000",
                "show", ClickSwitcher(), "show", Check(x =>
                {
                    Assert.True(x.Shows("imageIcon Source=ms-resource://MivoLin/Images/QuickLinkSide/bing.png"));
                    Assert.True(x.Shows("imageIcon Source=ms-resource://MivoLin/Images/Sitemap/etsy.png"));
                    Assert.True(x.Shows(@"imageIcon Source=\(318 bytes\)"));
                    Assert.True(x.Shows("imageIcon Source=ms-resource://MivoLin/Images/WebsiteDefaultLogo.png"));
                    favicons = TestSite.Requests("/favicon.ico");
                }),
                ClickSwitcher(), "show", ClickSwitcher(), "wait 500", "show");
            Assert.True(s.Shows(@"imageIcon Source=\(318 bytes\)"));
            Assert.Equal(favicons, TestSite.Requests("/favicon.ico"));
        }

        [Fact]
        public void Suspend_ThenLaunchAfterTermination_ReadsTheStateBack()
        {
            // Suspending writes _sessionState.json into the folder that TestSite.Start put in
            // WINDOWS_STUB_LOCAL_FOLDER.
            Session s = Run("suspend");
            Assert.Contains("suspended", s.Transcript);
            string folder = Environment.GetEnvironmentVariable("WINDOWS_STUB_LOCAL_FOLDER");
            Assert.True(File.Exists(Path.Combine(folder, "_sessionState.json")));

            // A launch whose previous state is Terminated reads that saved state back and still
            // comes up on the home page.
            s = Run(new[] { "--previous-state", "Terminated" }, "show");
            Assert.True(s.Shows("HomePageBtn homePageBtn"));
        }
    }
}
