/*
 * Side-panel quick link row with a title, detail text and icon. Each setter ignores null or empty
 * input and leaves what is already shown. A button click hands strUrl to clickAction.
 */
using System;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Media.Imaging;

namespace MivoLin.UIControl
{
    public sealed partial class QuickLinkItemSide : UserControl
    {
        public string strUrl;

        public QuickLinkItemSide()
        {
            this.InitializeComponent();
        }

        public void SetTitle(string strTitle)
        {
            if (string.IsNullOrEmpty(strTitle)) return;

            title.Text = strTitle;
        }

        public void SetDetail(string strText)
        {
            if (string.IsNullOrEmpty(strText)) return;

            detail.Text = strText;
        }

        public void SetImage(string strIcon)
        {
            if (string.IsNullOrEmpty(strIcon)) return;

            imageIcon.Source = new BitmapImage(new Uri(GetSideImage(strIcon)));
        }

        public static string GetSideImage(string strIcon)
        {
            // The icon name is appended to the resource folder path, e.g. "a.png" ends the path in
            // "QuickLinkSide/a.png".
            return "ms-resource://MivoLin/Images/QuickLinkSide/" + strIcon;
        }

        public ClickEventHandler clickAction;

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // With no handler assigned, a click does nothing.
            if (clickAction != null)
            {
                ClickEventArgs args = new ClickEventArgs(e);
                // The row's own URL travels with the click so the handler knows which link was
                // chosen.
                args.strUrl = strUrl;

                clickAction(sender, args);
            }
        }
    }
}
