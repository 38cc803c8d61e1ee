/*
 * Keeps one shared cache of site icons keyed by host and fills it on demand. InstanceL hands out a
 * lazily created instance under a lock. OnGoUrl and GetIcon reduce a URL to its host with GetHost
 * and pass uncached hosts to RequestIcon; GetIcon returns null until an image is stored.
 * RequestIcon1 and RequestIcon2 show two ways of downloading /favicon.ico from the host and
 * decoding it into a BitmapImage stored under that host.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Windows.UI.Xaml.Media.Imaging;
using System.Net.Http;
using Windows.Storage.Streams;
using System.IO;
using Windows.UI.Xaml;

namespace MivoLin.UIDataContain
{
    internal partial class FaviconMgr
    {
        /// <summary>
        /// Guards only the creation check in InstanceL.
        /// </summary>
        private static object SyncRoot = new Object();
        private static FaviconMgr instance = null;
        private Dictionary<string, BitmapImage> imagesList;

        public FaviconMgr()
        {
            imagesList = new Dictionary<string,BitmapImage>();            
        }
                
        /// <summary>
        /// Creates the instance on the first call. If the constructor throws, the exception is
        /// swallowed and null is returned, and the next call tries again.
        /// </summary>
        public static FaviconMgr InstanceL()
        {
            lock (SyncRoot)
            {
                if (instance == null)
                {
                    try
                    {
                        instance = new FaviconMgr();
                    }
                    catch (Exception e)
                    {

                    }
                }
                return instance;
            }
        }

        public void OnGoUrl(string strUrl)
        {
            string strHost = GetHost(strUrl);
            if (!imagesList.ContainsKey(strHost))
            {
                RequestIcon(strHost);
            }
        }        

        public static string GetDefaultLogo()
        {
            return  "ms-resource://MivoLin/Images/WebsiteDefaultLogo.png";
        }

        public static string GetHost(string strUrl)
        {
            try
            {
                strUrl = strUrl.ToLower();
                if (strUrl.IndexOf("http://") == -1 && strUrl.IndexOf("https://") == -1)
                {
                    strUrl = "http://" + strUrl;
                }
                System.Uri uri = new System.Uri(strUrl);
                string host = uri.Host;
                if (host.IndexOf("www.") == 0)
                {
                    host = host.Substring(4);
                }
                return host;
            }
            catch (System.Exception e)
            {
                // Any parse failure yields the empty string, which OnGoUrl and GetIcon then use as
                // an ordinary cache key.
                return "";
            }

        }

        /// <summary>
        /// Returns null for a null or empty URL, and also while the host's icon is not cached; in
        /// that case the request is started with imageDownloaded passed along, so callers treat
        /// null as not yet available.
        /// </summary>
        public BitmapImage GetIcon(string strUrl, RoutedEventHandler imageDownloaded)
        {
            if (string.IsNullOrEmpty(strUrl))
                return null;

            string strHost = GetHost(strUrl);
            if (!imagesList.ContainsKey(strHost))
            {
                RequestIcon(strHost, imageDownloaded);
                return null;
            }            
            return imagesList[strHost];
        }

        private void image_ImageOpened(object sender, RoutedEventArgs e)
        {            
        }

        async private void RequestIcon1(string strHost)
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("http://");
            builder.Append(strHost);
            builder.Append("/favicon.ico");
            string strUrl = builder.ToString();

            using HttpClient httpClient = new HttpClient();
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, strUrl);
            using HttpResponseMessage response = httpClient.Send(request);
            HttpContent content = response.Content;
            var buffer = content.ReadAsByteArray();
            InMemoryRandomAccessStream ims = new InMemoryRandomAccessStream();
            DataWriter dataWriter = new DataWriter(ims.GetOutputStreamAt(0));
            dataWriter.WriteBytes(buffer);
            // The bytes must be stored in the stream before SetSource reads it.
            await dataWriter.StoreAsync();

            BitmapImage image = new BitmapImage();
            image.SetSource(ims);                
            // Add throws ArgumentException when strHost is already a key.
            imagesList.Add(strHost, image);
        }

        /// <summary>
        /// Same download as RequestIcon1, but wraps the bytes in a MemoryStream and adapts it
        /// through AsRandomAccessStream instead of copying them with DataWriter.
        /// </summary>
        async private void RequestIcon2(string strHost)
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("http://");
            builder.Append(strHost);
            builder.Append("/favicon.ico");
            string strUrl = builder.ToString();

            using HttpClient httpClient = new HttpClient();
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, strUrl);
            using HttpResponseMessage response = httpClient.Send(request);
            HttpContent content = response.Content;
            var buffer = content.ReadAsByteArray();
            MemoryStream ms = new MemoryStream(buffer);

            BitmapImage image = new BitmapImage();
            image.SetSource(ms.AsRandomAccessStream());
            imagesList.Add(strHost, image);
        }
    }

    public static class MicrosoftStreamExtensions
    {
        /// <summary>
        /// Lets a .NET Stream feed BitmapImage.SetSource by wrapping it in RandomStream.
        /// </summary>
        public static IRandomAccessStream AsRandomAccessStream(this Stream stream)
        {
            return new RandomStream(stream);
        }
    }    
}
