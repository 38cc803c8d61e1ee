/*
 * A tile for one quick link, sized from QuickLinkItemFactory's shared item dimensions and filled
 * by callers through SetTitle, SetImage, SetBrush, strUrl and clickAction. On a button click,
 * Button_Click wraps the routed event args and strUrl in new click arguments and passes them to
 * clickAction, so the handler learns which link was chosen.
 */
using System;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.System;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Data;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Navigation;
using Windows.UI.Xaml.Media.Animation;
using Windows.UI.Xaml.Media.Imaging;

namespace MivoLin.UIControl
{
    public sealed partial class QuickLinkItemSingle : UserControl
    {
        /// <summary>
        /// Read at click time, so changing it after creation changes what the next click reports.
        /// </summary>
        public String strUrl;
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

        public QuickLinkItemSingle()
        {
            // Size is taken from the factory's static values before InitializeComponent, so tiles
            // built while those values are unchanged all match.
            Width = QuickLinkItemFactory.nItemWidth;
            Height = QuickLinkItemFactory.nItemHeight;
            this.InitializeComponent();

            LayoutRoot.ManipulationStarted += LayoutRoot_ManipulationStarted;
            LayoutRoot.ManipulationStarting += LayoutRoot_ManipulationStarting;
        }

        void LayoutRoot_ManipulationStarting(object sender, ManipulationStartingEventArgs e)
        {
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
            // The icon name is appended to the QuickLink image folder URI; a null or empty name
            // keeps the image set in XAML.
            imageIcon.Source = new BitmapImage(new Uri(GetImage(strIcon)));
        }

        public static string GetImage(string strIcon)
        {
            return "ms-resource://MivoLin/Images/QuickLink/" + strIcon;
        }

        public void SetBrush(Windows.UI.Color clrStart, Windows.UI.Color clrEnd)
        {
            // Both points sit at mid-height, so the gradient runs horizontally from the left edge
            // (x 0, clrStart) to the right edge (x 1, clrEnd); each call puts a new brush on the
            // root.
            var brush = new Windows.UI.Xaml.Media.LinearGradientBrush();
            brush.StartPoint = new Windows.Foundation.Point(0, 0.5);
            brush.EndPoint = new Windows.Foundation.Point(1, 0.5);

            var stop1 = new GradientStop();
            stop1.Color = clrStart;

            var stop2 = new GradientStop();
            stop2.Offset = 1.0;
            stop2.Color = clrEnd;

            brush.GradientStops.Add(stop1);
            brush.GradientStops.Add(stop2);

            LayoutRoot.Background = brush;
        }

        public void SetBackground(string strText)
        {
            if (string.IsNullOrEmpty(strText))
                return;
        }

        private void LayoutRoot_ManipulationStarted(object sender, ManipulationStartedEventArgs e)
        {
        }
    }
}
