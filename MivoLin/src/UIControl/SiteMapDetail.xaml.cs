/*
 * A site-map link tile that shows a title and an icon and starts its show animation as soon as it
 * is constructed. On a button click it passes its strUrl to clickAction inside new click
 * arguments. SiteMapContainer reads its public static width and height (200 by 60) for layout, so
 * changing them affects both the tile and the container's rows.
 */
using System;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Data;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Navigation;
using Windows.UI.Xaml.Media.Imaging;

namespace MivoLin.UIControl
{
    public sealed partial class SiteMapDetail : UserControl
    {
        public string strUrl;
        public ClickEventHandler clickAction;

        private void Button_Click(Object sender, RoutedEventArgs e)
        {
            if (clickAction != null)
            {
                ClickEventArgs args = new ClickEventArgs(e);
                args.strUrl = strUrl;
                clickAction(sender, args);
            }
        }

        public SiteMapDetail()
        {
            Width = nItemWidth;
            Height = nItemHeight;
            this.InitializeComponent();
            StoryboardShow.Begin();
        }

        public void SetTitle(string strTitle)
        {
            if (string.IsNullOrEmpty(strTitle))
                return;
            title.Text = strTitle;
        }

        public void SetImage(string strIcon)
        {
            if (string.IsNullOrEmpty(strIcon))
                return;
            // Icon names resolve under the Sitemap image folder; a null or empty name leaves the
            // image unchanged.
            imageIcon.Source = new BitmapImage(new Uri(GetSiteMapImage(strIcon)));
        }

        public static String GetSiteMapImage(string strIcon)
        {
            return "ms-resource://MivoLin/Images/Sitemap/" + strIcon;
        }

        public static int nItemWidth = 200;
        public static int nItemHeight = 60;
    }
}
