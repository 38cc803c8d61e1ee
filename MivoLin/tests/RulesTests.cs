// The rules the app's jobs rest on: tabs, history, the packaged XML data and the host of an address.
using System.Collections.Generic;
using System.Linq;
using MivoLin.UIControl;
using MivoLin.UIDataContain;
using Xunit;

namespace MivoLin.Tests
{
    public class RulesTests
    {
        [Fact]
        public void PageGroup_PlacesActivatesAndDeletesTabs()
        {
            PageGroup group = new PageGroup();
            // Worked trace: first is created with no active page and gets ID 0. last is appended
            // with ID 1. right is placed just after the active first, so positions read 0, 2, 1.
            // IDs follow creation order, not position.
            PageItem first = group.CreatePage(CreatePageMode.ToTheRight);
            group.ActivePage(first);
            PageItem last = group.CreatePage(CreatePageMode.ToTheLast);
            PageItem right = group.CreatePage(CreatePageMode.ToTheRight);
            Assert.Equal(new[] { first, right, last }, group.Collection);
            Assert.Equal(new[] { 0, 2, 1 }, group.Collection.Select(p => p.ID));

            group.ActivePage(last);
            Assert.False(first.IsActive);
            Assert.True(last.IsActive);

            // Deleting the active last page makes its left neighbour, right, current and active,
            // and returns it.
            Assert.Same(right, group.DeletePage(last));
            Assert.Same(right, group.CurrentPage);
            Assert.True(right.IsActive);

            // Deleting a page that is not active leaves the current page unchanged and returns it.
            Assert.Same(right, group.DeletePage(first));
            Assert.Same(right, group.CurrentPage);
            // A page already removed gives null. Removing the only page left also gives null and
            // empties the group.
            Assert.Null(group.DeletePage(first));
            Assert.Null(group.DeletePage(right));
            Assert.Equal(0, group.Count);
        }

        [Fact]
        public void History_AddDropsWhatLiesAhead_AndMovesOnlyWithinRange()
        {
            HistoryController history = new HistoryController();
            Assert.Null(history.Current);
            Assert.False(history.CanGoBack());
            // After a, b, c, d the current entry is d, at index 3.
            foreach (string url in new[] { "a", "b", "c", "d" })
                history.Add(new DocumentItem(url));

            // From d, three steps back reach a, while four would go past the start. The failed
            // GoBack(4) returns null and leaves d current.
            Assert.True(history.CanGoBack(3));
            Assert.False(history.CanGoBack(4));
            Assert.Null(history.GoBack(4));
            Assert.Equal("d", history.Current.URL);

            // Going back two lands on b, from which d is two steps forward and three steps is out
            // of range.
            Assert.Equal("b", history.GoBack(2).URL);
            Assert.True(history.CanGoForward(2));
            Assert.Null(history.GoForward(3));
            // Adding e at b drops c and d, leaving a, b, e (count 3) with nothing ahead.
            history.Add(new DocumentItem("e"));
            Assert.Equal(3, history.HistoryCount);
            Assert.False(history.CanGoForward());
            Assert.Equal("b", history.GoBack().URL);
        }

        [Fact]
        public void QuickLinks_AreParsedFromTheInstalledFile()
        {
            // The six links come from the XML installed with the app. Wikipedia is a double tile
            // carrying detail, address and start colour, while Bing is a single tile.
            List<QuickLinkItemData> links = QuickLinkManager.InstanceL().GetList();
            Assert.Equal(6, links.Count);
            QuickLinkItemData wikipedia = links.Single(l => l.strTitle == "Wikipedia");
            Assert.Equal(QLType.QLType_double, wikipedia.qlType);
            Assert.Equal("The free encyclopedia", wikipedia.strDetail);
            Assert.Equal("http://www.wikipedia.org", wikipedia.strUrl);
            Assert.Equal("4A4A4A", wikipedia.strColorBegin);
            Assert.Equal(QLType.QLType_single, links.Single(l => l.strTitle == "Bing").qlType);

            // An address under news.bbc.co.uk maps to bbc.png's side image. An unknown host and an
            // empty address both give "".
            Assert.Equal(QuickLinkItemSide.GetSideImage("bbc.png"), QuickLinkManager.InstanceL().GetURLIcon("http://news.bbc.co.uk/world"));
            Assert.Equal("", QuickLinkManager.InstanceL().GetURLIcon("http://127.0.0.1/"));
            Assert.Equal("", QuickLinkManager.InstanceL().GetURLIcon(""));
        }

        [Fact]
        public void SiteMap_IsParsedFromTheInstalledFile()
        {
            // The three categories keep their file order, and each holds three sites. Etsy is the
            // second site of Shopping.
            List<SiteMapItemData> categories = SiteMapManager.InstanceL().GetList();
            Assert.Equal(new[] { "News", "Shopping", "Reference" }, categories.Select(c => c.strTitle));
            SiteMapItemDataSub etsy = categories[1].listUrls[1];
            Assert.Equal("Etsy", etsy.strTitle);
            Assert.Equal("etsy.png", etsy.strIcon);
            Assert.Equal("http://www.etsy.com", etsy.strUrl);
            Assert.All(categories, c => Assert.Equal(3, c.listUrls.Count));

            Assert.Equal(SiteMapDetail.GetSiteMapImage("etsy.png"), SiteMapManager.InstanceL().GetURLIcon("http://shop.etsy.com/"));
            Assert.Equal("", SiteMapManager.InstanceL().GetURLIcon("http://127.0.0.1/"));
        }

        [Fact]
        public void GetHost_DropsSchemeWwwAndPort()
        {
            // Worked examples: a scheme in any case and a leading www are dropped, along with the
            // port, path and query. An address without a scheme still works.
            Assert.Equal("example.com", FaviconMgr.GetHost("HTTP://WWW.Example.com:8080/path?q=1"));
            Assert.Equal("news.example.com", FaviconMgr.GetHost("news.example.com/a"));
            Assert.Equal("example.com", FaviconMgr.GetHost("https://www.example.com/a"));
            Assert.Equal("127.0.0.1", FaviconMgr.GetHost("http://127.0.0.1:1/"));
            // An empty host and text containing spaces both give "".
            Assert.Equal("", FaviconMgr.GetHost("http://"));
            Assert.Equal("", FaviconMgr.GetHost("not a host"));
        }
    }
}
