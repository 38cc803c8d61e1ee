/*
 * Keeps the quick links read from QuickLink.xml in the install folder, behind one lazily created
 * instance. InstanceL creates it under a lock, and ConstructL makes an empty list and starts
 * AddDefault, which reads the file and lets ParseXml append one QuickLinkItemData per entry.
 * AddDefault is async void, so InstanceL returns before loading finishes and GetList may give an
 * empty or still-growing list. GetURLIcon finds an icon by matching a URL's host against the
 * entries.
 */
using System;
using System.Collections.Generic;
using Windows.Data.Xml.Dom;
using Windows.Storage;
using Windows.Storage.FileProperties;
using Windows.Storage.Pickers;
using Windows.Storage.Streams;
using Windows.UI;
using Windows.UI.Xaml.Media.Imaging;
using MivoLin.UIControl;

namespace MivoLin.UIDataContain
{
    class QuickLinkManager
    {
        private static QuickLinkManager instance = null;
        private static object SyncRoot = new Object();

        public static QuickLinkManager InstanceL()
        {
            // The lock stops two first callers from each creating and loading an instance;
            // exceptions during creation are not passed to the caller.
            lock (SyncRoot)
            {
                try
                {
                    if (instance == null)
                    {
                        instance = new QuickLinkManager();
                        instance.ConstructL();
                    }
                }
                catch (System.Exception)
                {
                }
            }
            return instance;
        }

        public QuickLinkManager()
        {
        }

        public List<QuickLinkItemData> GetList()
        {
            // Returns the live list, not a copy, so entries added later by loading show up in it.
            return iQuickLinkList;
        }

        private async void AddDefault()
        {
            try
            {
                StorageFolder folder = Windows.ApplicationModel.Package.Current.InstalledLocation;
                // Any failure, such as a missing file or bad XML, ends loading silently and keeps
                // entries already added.
                StorageFile file = await folder.GetFileAsync("QuickLink.xml");
                using IRandomAccessStream _randomAccessStream = await file.OpenAsync(FileAccessMode.Read);
                var dataReader = new DataReader(_randomAccessStream.GetInputStreamAt(0));
                // Loads the whole stream in one call and decodes it with DataReader's default
                // UTF-8 encoding.
                UInt32 bytesLoaded = await dataReader.LoadAsync((UInt32)_randomAccessStream.Size);
                string strXmlContent = dataReader.ReadString(bytesLoaded);

                var doc = new XmlDocument();
                doc.LoadXml(strXmlContent);
                ParseXml(doc);
            }
            catch (System.Exception)
            {
            }
        }

        String GetNodeValue(IXmlNode node)
        {
            // Gives the text of an element whose first child is a text node; an element with no
            // children yields an empty string.
            if (!node.HasChildNodes())
                return "";
            return (String)node.FirstChild.NodeValue;
        }
        private void ParseXml(XmlDocument doc)
        {
            try
            {
                // Expects a document element named root; each child of root that has children
                // becomes one entry, and childless nodes such as whitespace text are skipped.
                XmlNodeList root = doc.SelectNodes("root");
                foreach (IXmlNode child in root)
                {
                    if (!child.HasChildNodes())
                        continue;
                    foreach (IXmlNode child1 in child.ChildNodes)
                    {
                        if (!child1.HasChildNodes())
                            continue;

                        QuickLinkItemData data = new QuickLinkItemData();
                        foreach (IXmlNode child2 in child1.ChildNodes)
                        {
                            if (child2.NodeName == "Name")
                            {
                                data.strTitle = GetNodeValue(child2);
                            }
                            else if (child2.NodeName == "Detail")
                            {
                                data.strDetail = GetNodeValue(child2);
                            }
                            else if (child2.NodeName == "Type")
                            {
                                // Only the text 2 selects the double type; any other value, empty
                                // included, gives single.
                                if (GetNodeValue(child2) == "2")
                                    data.qlType = QLType.QLType_double;
                                else
                                    data.qlType = QLType.QLType_single;
                            }
                            else if (child2.NodeName == "Icon")
                            {
                                data.strIcon = GetNodeValue(child2);
                            }
                            else if (child2.NodeName == "Url")
                            {
                                data.strUrl = GetNodeValue(child2);
                            }
                            else if (child2.NodeName == "ColorBegin")
                            {
                                data.strColorBegin = GetNodeValue(child2);
                            }
                            else if (child2.NodeName == "ColorEnd")
                            {
                                data.strColorEnd = GetNodeValue(child2);
                            }
                        }
                        iQuickLinkList.Add(data);
                    }
                }
            }
            catch(System.Exception)
            {
            }
        }

        private void ConstructL()
        {
            iQuickLinkList = new List<QuickLinkItemData>();
            AddDefault();
        }

        public string GetURLIcon(string strUrl)
        {
            if (string.IsNullOrEmpty(strUrl))
                return "";
            string host = FaviconMgr.GetHost(strUrl);

            if (string.IsNullOrEmpty(host))
                return "";

            List<QuickLinkItemData> list = GetList();
            for (int i = 0; i < list.Count; i++)
            {
                QuickLinkItemData entry = list[i];
                // Each entry's host is computed once and cached in strTrimHost.
                if (string.IsNullOrEmpty(entry.strTrimHost))
                    entry.strTrimHost = FaviconMgr.GetHost(entry.strUrl);
                // Substring test: a URL host that contains the entry's host matches, so a
                // subdomain matches its parent's entry, and the first match in list order wins.
                if (host.IndexOf(FaviconMgr.GetHost(entry.strTrimHost)) >= 0)
                {
                    return QuickLinkItemSide.GetSideImage(entry.strIcon);
                }
            }

            return "";
        }

        private List<QuickLinkItemData> iQuickLinkList = null;
    }
}
