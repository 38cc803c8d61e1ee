/*
 * A selectable site-map entry. Clicking its button first calls clickAction with the original event
 * args, then highlights the item with a translucent white background; SetSelect(false) removes the
 * highlight, and nothing here touches other items.
 */
using System;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.UI;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Data;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Navigation;

namespace MivoLin.UIControl
{
    public sealed partial class SiteMapItem : UserControl
    {
        public RoutedEventHandler clickAction;
        public SiteMapItem()
        {
            this.InitializeComponent();
            this.SizeChanged += SiteMapItem_SizeChanged;
        }

        void SiteMapItem_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }

        public void SetTitle(string strTitle)
        {
            if (string.IsNullOrEmpty(strTitle))
                return;
            title.Text = strTitle;
        }

        private void Button_Click(Object sender, RoutedEventArgs e)
        {
            if (clickAction != null)
            {
                clickAction(sender, e);
            }
            // Runs after the handler, so even if the handler resets every item's selection, the
            // clicked item still ends up highlighted.
            SetSelect();
        }

        public void SetSelect(bool bSelect = true)
        {
            // Alpha 38 out of 255 over white gives a faint overlay on whatever lies behind.
            if (bSelect)
                LayoutRoot.Background = new SolidColorBrush(ColorHelper.FromArgb(38, 255, 255, 255));
            else
                LayoutRoot.Background = null;
        }

        private delegate void click(object sender, RoutedEventArgs e);
    }
}
