/*
 * The download half of FaviconMgr: fetches http://HOST/favicon.ico off the UI thread, stores the
 * image under its host once, and hands it to the caller's imageDownloaded handler. A failed
 * download leaves the host without an icon, so a later request tries again.
 */
using System;
using System.IO;
using System.Net.Http;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Media.Imaging;

namespace MivoLin.UIDataContain
{
    internal partial class FaviconMgr
    {
        private void RequestIcon(string strHost)
        {
            RequestIcon(strHost, null);
        }

        async private void RequestIcon(string strHost, RoutedEventHandler imageDownloaded)
        {
            byte[] buffer;
            try
            {
                using (HttpClient httpClient = new HttpClient())
                    buffer = await httpClient.GetByteArrayAsync("http://" + strHost + "/favicon.ico");
            }
            catch (Exception)
            {
                return;
            }

            BitmapImage image;
            if (!imagesList.TryGetValue(strHost, out image))
            {
                image = new BitmapImage();
                image.SetSource(new MemoryStream(buffer).AsRandomAccessStream());
                imagesList.Add(strHost, image);
            }
            if (imageDownloaded != null)
                imageDownloaded(image, new RoutedEventArgs());
        }
    }
}
