/*
 * Loads a packaged XML site map of link categories into one shared list, and finds a site icon for
 * a page address. InstanceL builds the only instance under a lock and starts the load. AddDefault
 * reads the file from the app package and passes the parsed document to ParseXml, which fills the
 * list that GetList and GetURLIcon read. The load runs asynchronously, so the list can still be
 * empty or partly filled right after InstanceL returns.
 */
using Windows.Storage;
using System.Collections.Generic;
using Windows.Data.Xml.Dom;
using MivoLin.UIControl;
using System;

namespace MivoLin.UIDataContain
{
    class SiteMapManager
    {
        /// <summary>
        /// Categories in file order; ConstructL creates the list empty and ParseXml appends to it.
        /// </summary>
        private System.Collections.Generic.List<SiteMapItemData> iSiteMapList = null;
        private string strFileName = "SiteMap.xml";

        /// <summary>
        /// The lock makes concurrent first calls build a single instance. The instance is assigned
        /// before ConstructL runs, so it is kept even if ConstructL throws and the catch swallows
        /// the exception.
        /// </summary>
        public static SiteMapManager InstanceL()
        {
            lock (SyncRoot)
            {
                try
                {
                    if (instance == null)
                    {
                        instance = new SiteMapManager();
                        instance.ConstructL();
                    }
                }
                catch (Exception)
                {
                }
            }
            return instance;
        }

        public List<SiteMapItemData> GetList()
        {
            return iSiteMapList;
        }

        /// <summary>
        /// Reads the whole file as one string and parses it. A missing file or malformed XML is
        /// swallowed, and the list stays as it was.
        /// </summary>
        private  async void AddDefault()
        {
            StorageFolder folder = Windows.ApplicationModel.Package.Current.InstalledLocation;
            try
            {
                var file = await folder.GetFileAsync(strFileName);
                using var randomAccessStream = await file.OpenAsync(Windows.Storage.FileAccessMode.Read);
                var inputStream = randomAccessStream.GetInputStreamAt(0);
                var dataReader = new Windows.Storage.Streams.DataReader(inputStream);
                var numBytesLoaded = await dataReader.LoadAsync((uint)randomAccessStream.Size);
                string xmlString = dataReader.ReadString(numBytesLoaded);
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(xmlString);
                ParseXml(doc);
            }
            catch (Exception)
            {
            }
        }
        private string GetNodeValue(IXmlNode node)
        {
            if (!node.HasChildNodes()) return "";
            return node.FirstChild.NodeValue.ToString();
        }
        private void ParseXml(XmlDocument doc)
        {
            try
            {
                // Matches the document element only when it is named root; each of its children
                // that has content becomes one category.
                XmlNodeList nodelist = doc.SelectNodes("root");

                foreach (IXmlNode child in nodelist)
                {
                    if (!child.HasChildNodes()) continue;
                    foreach (var item in child.ChildNodes)
                    {
                        if (!item.HasChildNodes()) continue;

                        SiteMapItemData data = new SiteMapItemData();
                        // listUrls is created only when a Name attribute is present. The first
                        // exception ends the whole parse, and categories already added are kept.
                        if (item.Attributes != null)
                        {
                            foreach (var att in item.Attributes)
                            {
                                if (att.NodeName == "Name")
                                {
                                    data.strTitle = att.NodeValue.ToString();
                                    data.listUrls = new List<SiteMapItemDataSub>();
                                }
                            }
                        }
                        foreach (var urlnode in item.ChildNodes)
                        {
                            // Only element children carry attributes, so text and whitespace nodes
                            // between entries are skipped.
                            if (urlnode.Attributes != null)
                            {
                                SiteMapItemDataSub sub = new SiteMapItemDataSub();
                                foreach (var att in urlnode.Attributes)
                                {
                                    if (att.NodeName == "Name")
                                    {
                                        sub.strTitle = att.NodeValue.ToString();
                                    }
                                    if (att.NodeName == "Icon")
                                    {
                                        sub.strIcon = att.NodeValue.ToString();
                                    }
                                }
                                sub.strUrl = GetNodeValue(urlnode);
                                data.listUrls.Add(sub);
                            }
                        }
                        iSiteMapList.Add(data);
                    }
                }
            }
            catch (Exception e)
            { 
            }
        }
        private void ConstructL()
        {
            iSiteMapList = new List<SiteMapItemData>();
            AddDefault();
        }

        /// <summary>
        /// Returns the icon image for the first entry, in file order, whose host occurs within the
        /// page's host; otherwise it returns an empty string.
        /// </summary>
        public string GetURLIcon(string strUrl)
        {
            if (string.IsNullOrEmpty(strUrl)) return "";
            string dest = FaviconMgr.GetHost(strUrl);
            if (string.IsNullOrEmpty(dest)) return "";
            List<SiteMapItemData> list = GetList();
            foreach (var item in list)
            {
                for (int i=0;i<item.listUrls.Count;i++)
                {
                    SiteMapItemDataSub data = item.listUrls[i];
                    if (string.IsNullOrEmpty(data.strTrimHost)) data.strTrimHost = FaviconMgr.GetHost(data.strUrl);
                    // A substring test: a page host news.example.com contains the entry host
                    // example.com, so it matches. An entry whose host comes out empty matches
                    // every page, since IndexOf of an empty string is 0.
                    if (dest.IndexOf(FaviconMgr.GetHost(data.strTrimHost)) >= 0)
                        return SiteMapDetail.GetSiteMapImage(data.strIcon);
                }
            }
            return "";
        }

        private static SiteMapManager instance = null;
        private static readonly Object SyncRoot = new Object();

      
    }
}
