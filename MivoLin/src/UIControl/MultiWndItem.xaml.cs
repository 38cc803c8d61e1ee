/*
 * Controls for a multi-window page list and a quick-link panel. MultiWndItem shows one PageItem's
 * title, URL and icon. Clicking it highlights the item and raises clickAction after a 50 ms timer;
 * closing it plays a delete animation and then raises clickClose with the item itself.
 * UniformStack is a Canvas that places added children in rows inside fixed-width columns, filling
 * a column downward before opening the next one to the right, and it sizes itself when loaded.
 * QuickLinkContainer builds on it to load quick-link tiles two per row and three rows per column,
 * and QuickLinkItemFactory supplies the shared tile size and spacing.
 */
using System;
using System.Collections.Generic;
using Windows.Foundation;
using Windows.Storage;
using Windows.Storage.Streams;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Media.Animation;
using Windows.UI.Xaml.Media.Imaging;
using MivoLin.UIDataContain;

namespace MivoLin.UIControl
{
    public sealed partial class MultiWndItem : UserControl
    {
        /// <summary>
        /// Assigning a different URL reloads the icon through SetImage; assigning the same string
        /// does nothing.
        /// </summary>
        public string strUrl
        {
            get { return _strUrl; }
            set
            {
                if (_strUrl != value)
                {
                    _strUrl = value;
                    SetImage(_strUrl);
                }
            }
        }
        /// <summary>
        /// Public backing field; writing it directly skips the icon reload.
        /// </summary>
        public string _strUrl;
        /// <summary>
        /// Sent as the sender of both clickAction and clickClose.
        /// </summary>
        public PageItem pageItem;
        public ClickEventHandler clickAction;
        public ClickEventHandler clickClose;
        public MultiWndItem()
        {
            this.InitializeComponent();
        }
        /// <summary>
        /// The quick-link or site-map icon of the page's host, else its favicon, else the default logo.
        /// </summary>
        private void SetImage(string url)
        {
            // The quick-link icon is tried first, then the site-map icon. The first non-empty
            // string is used directly as an image URI.
            string icon = QuickLinkManager.InstanceL().GetURLIcon(url);
            if (string.IsNullOrEmpty(icon))
                icon = SiteMapManager.InstanceL().GetURLIcon(url);
            if (!string.IsNullOrEmpty(icon))
            {
                imageIcon.Source = new BitmapImage(new Uri(icon));
                return;
            }
            // If the favicon manager returns null, the default logo is shown. The callback passed
            // here is the only code shown that can later replace the icon.
            BitmapImage favicon = FaviconMgr.InstanceL().GetIcon(url, image_ImageDownloaded);
            if (favicon != null)
                imageIcon.Source = favicon;
            else
                imageIcon.Source = new BitmapImage(new Uri(FaviconMgr.GetDefaultLogo()));
        }
        public void SetTitle(string strTitle)
        {
            // Empty input keeps the previous text, so a reused item can still show the old page's
            // title.
            if (string.IsNullOrEmpty(strTitle)) return;
            title.Text = strTitle;
        }
        public void SetDetail(string strDetail)
        {
            if (string.IsNullOrEmpty(strDetail)) return;
            detail.Text = strDetail;
        }
        private void image_ImageDownloaded(object sender, RoutedEventArgs e)
        {

            // Expects the sender to be the downloaded BitmapImage; any other sender type makes
            // this cast throw.
            imageIcon.Source = (BitmapImage)sender;


        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The highlight is applied at once, while clickAction runs on a timer tick about 50 ms
            // later. Each click creates its own timer.
            SetSelect();
            DispatcherTimer timer = new DispatcherTimer();
            timer.Interval = new TimeSpan(0, 0, 0, 0, 50);
            timer.Tick += timer_Tick;
            timer.Start();
        }

        private void timer_Tick(object sender, object e)
        {
            (sender as DispatcherTimer).Stop();
            // The timer is stopped on its first tick, so each click raises clickAction once.
            if (clickAction != null)
            {
                // The args carry the current URL, and pageItem is passed as the sender.
                ClickEventArgs args = new ClickEventArgs(null);
                args.strUrl = strUrl;
                clickAction.Invoke(pageItem, args);
            }
        }

        private void Button_Click_Close(object sender, RoutedEventArgs e)
        {
            // Centers the scale transform on the control, so the delete animation scales around
            // its middle.
            scaleTransform.CenterX = this.ActualWidth / 2;
            scaleTransform.CenterY = this.ActualHeight / 2;
            // Detaching before attaching keeps repeated close clicks from running the completion
            // handler more than once per animation.
            StoryboardDelete.Completed -= StoryboardDelete_Completed;
            StoryboardDelete.Completed += StoryboardDelete_Completed;
            StoryboardDelete.Begin();
        }

        private void StoryboardDelete_Completed(object sender, object e)
        {
            if (clickClose != null)
            {
                ClickEventArgs args = new ClickEventArgs(null);
                args.strUrl = strUrl;
                // objArg carries this control, so the receiver knows which list item to remove.
                args.objArg = this;
                clickClose.Invoke(pageItem, args);
            }
        }
        public void SetSelect()
        {
            // Fixed color with alpha 230. RefreshItemData does not reset this background.
            LayoutRoot.Background = new SolidColorBrush(ColorHelper.FromArgb(230, 33, 73, 112));
        }
        public void RefreshItemData(PageItem data)
        {
            // pageItem is replaced even with null. A null item then returns early and leaves the
            // old visuals in place.
            pageItem = data;
            if (pageItem == null) return;
            // Restores full scale and opacity before showing new data, so a recycled item is not
            // left scaled or faded.
            this.scaleTransform.ScaleX = 1;
            this.scaleTransform.ScaleY = 1;
            this.LayoutRoot.Opacity = 1;
            SetTitle(pageItem.Title);
            SetDetail(pageItem.URL);
            // Set after the title and detail; triggers an icon reload only when the URL differs
            // from the current one.
            strUrl = pageItem.URL;
            JudgeHideBtnClose();
        }
        public void JudgeHideBtnClose()
        {
            if (pageItem == null) return;
            // The close button is hidden only when the page can go neither back nor forward.
            this.HideBtnClose(!pageItem.CanGoBack && !pageItem.CanGoForward);
        }
        private void HideBtnClose(bool bHide = true)
        {
            if (bHide)
                btnClose.Visibility = Windows.UI.Xaml.Visibility.Collapsed;
            else
                btnClose.Visibility = Windows.UI.Xaml.Visibility.Visible;
        }

    }
    /// <summary>
    /// Subclasses must set nItemWidth, nItemHeight, nMaxWidth (via SetLineItemCount) and nMaxHeight
    /// before the control loads, because layout and sizing read them.
    /// </summary>
    class UniformStack : Canvas
    {
        //索引器单元的宽度
        public int nItemWidth;
        //索引器单元的高度
        public int nItemHeight;
        //索引器单元之间的间隔
        public int nSpace;
        //一排两列可以容纳的最大行数
        public int nMaxHeight;
        //当前一列可以容纳的最大宽度
        public int nMaxWidth;
        //当前列的坐标
        private int nCurrentColumnXPos;

        public UniformStack(double nMaxHeight)
        {
            nCurrentColumnXPos = 0;
            nSpace = QuickLinkItemFactory.nSpace;
            // On Loaded, Load fills the canvas and CaculateWidthHeight then sizes it.
            this.Loaded += UniformStack_Loaded;
        }

        public void SetLineItemCount(int nCount)
        {
            // The span of nCount tiles with gaps between them only. For example, (8 + 152) * 2 - 8
            // = 312.
            nMaxWidth = (nSpace + nItemWidth) * nCount - nSpace;
        }


        /// <summary>
        /// 计算整个画布的宽高
        /// </summary>
        public void CaculateWidthHeight()
        {
            // Width is the start of the last column plus one column width plus one gap. With one
            // column: 0 + 312 + 8 = 320.
            this.Width = nCurrentColumnXPos + nMaxWidth + nSpace;
            this.Height = nMaxHeight;
        }

        /// <summary>
        /// 页面加载成功，画布初始化大小
        /// </summary>
        public virtual void Load()
        {
        }

        /// <summary>
        /// 加载成功之后初始化画布大小
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UniformStack_Loaded(object sender, RoutedEventArgs e)
        {
            // Load runs first so nCurrentColumnXPos reflects the last column opened before the
            // size is computed.
            Load();
            CaculateWidthHeight();
        }

        /// <summary>
        /// 添加uiItem到画布中
        /// </summary>
        /// <param name="uiItem">要添加的UI</param>
        public void AddItem(FrameworkElement uiItem)
        {
            //改变uiItem的相对坐标
            ArrangeItem(uiItem);

            //添加到画布
            this.Children.Add(uiItem);
        }

        /// <summary>
        /// 改变uiItem的相对坐标
        /// </summary>
        /// <param name="uiItem">要改变的uiItem</param>
        private void ArrangeItem(FrameworkElement uiItem)
        {
            //如果没有元素，UI的坐标应为（0，0）
            if (Children.Count == 0)
            {
                // The first child goes at the origin with its own size. The default size below
                // applies only to later children.
                Canvas.SetLeft(uiItem, 0);
                Canvas.SetTop(uiItem, 0);

                return;
            }

            //如果设定的元素width和height为0或者小于0，设置默认的宽和高
            if (double.IsNaN(uiItem.Width) || uiItem.Width <= 0)
                uiItem.Width = nItemWidth;
            if (double.IsNaN(uiItem.Height) || uiItem.Height <= 0)
                uiItem.Height = nItemHeight;

            // Right edge of the previous child, taken from its Width property rather than its
            // rendered size.
            double nPreItemLeft = Canvas.GetLeft(Children[Children.Count - 1]) + (Children[Children.Count - 1] as FrameworkElement).Width;
            double nPreItemTop = Canvas.GetTop(Children[Children.Count - 1]);

            //放在当前列中
            if (nPreItemLeft + nSpace + uiItem.Width <= nCurrentColumnXPos + nMaxWidth)
            {
                // The item fits to the right of the previous child within the current column, so
                // it shares that row.
                Canvas.SetLeft(uiItem, nPreItemLeft + nSpace);
                Canvas.SetTop(uiItem, nPreItemTop);
            }
            else//换列
            {
                // The bottom of the previous child is where a new row would start, one gap below.
                double nCurrentItemTop = nPreItemTop + (Children[Children.Count - 1] as FrameworkElement).Height;
                // With 152-high tiles and 8 gaps, row tops are 0, 160 and 320. A third row ends at
                // 472, which equals nMaxHeight, so it fits; a fourth row would end at 632, so a
                // new column opens.
                if (nCurrentItemTop + nSpace + uiItem.Height <= nMaxHeight)
                {
                    Canvas.SetLeft(uiItem, nCurrentColumnXPos);
                    Canvas.SetTop(uiItem, nCurrentItemTop + nSpace);
                }
                else
                {
                    // The next column begins one gap after the current column's width, for example
                    // 0 + 312 + 8 = 320.
                    nCurrentColumnXPos += nMaxWidth + nSpace;
                    Canvas.SetLeft(uiItem, nCurrentColumnXPos);
                    Canvas.SetTop(uiItem, 0);
                }
            }
        }
        //清空画布上所有元素
        public void ClearChildren()
        {
            // Resets the column position so the next AddItem starts at the origin, then shrinks
            // the canvas back to one column.
            this.Children.Clear();
            nCurrentColumnXPos = 0;
            CaculateWidthHeight();
        }
    }

    /// <summary>
    /// A canvas of quick-link tiles laid out two per row and three rows per column.
    /// </summary>
    class QuickLinkContainer : UniformStack
    {
        //声明外部用的消息处理的delegate
        public ClickEventHandler clickAction;

        public QuickLinkContainer(double nMaxHeight)
            : base(nMaxHeight)
        {
            //设置单元间隔和单元的高和宽
            nItemWidth = QuickLinkItemFactory.nItemWidth;
            nItemHeight = QuickLinkItemFactory.nItemHeight;

            //设置每行的单元个数
            SetLineItemCount(2);

            // Three rows with two gaps: (152 + 8) * 3 - 8 = 472.
            this.nMaxHeight = (nItemHeight + nSpace) * 3 - nSpace;
        }

        /// <summary>
        /// 加载所有想要显示的元素
        /// </summary>
        private void LoadUIItems()
        {
            //从xml获得要显示内容的集合
            List<UIDataContain.QuickLinkItemData> lstItemData = QuickLinkManager.InstanceL().GetList();


            //通过集合获得颜色，构造QuickLinkItem类型，加载到画布
            foreach (UIDataContain.QuickLinkItemData data in lstItemData)
            {
                // The color strings are read as six hex digits RRGGBB. Alpha stays at Black's 255.
                // A missing or empty string leaves black, a string shorter than six characters
                // throws ArgumentOutOfRangeException, and non-hex digits throw FormatException.
                Color clrStart = Colors.Black;
                Color clrEnd = Colors.Black;
                if (!string.IsNullOrEmpty(data.strColorBegin))
                {
                    clrStart.R = Byte.Parse(data.strColorBegin.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
                    clrStart.G = Byte.Parse(data.strColorBegin.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
                    clrStart.B = Byte.Parse(data.strColorBegin.Substring(4, 2), System.Globalization.NumberStyles.HexNumber);
                }
                if (!string.IsNullOrEmpty(data.strColorEnd))
                {
                    clrEnd.R = Byte.Parse(data.strColorEnd.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
                    clrEnd.G = Byte.Parse(data.strColorEnd.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
                    clrEnd.B = Byte.Parse(data.strColorEnd.Substring(4, 2), System.Globalization.NumberStyles.HexNumber);
                }

                // Any type other than single, including double, builds a wide tile.
                if (data.qlType == QLType.QLType_single)
                {
                    QuickLinkItemSingle single = new QuickLinkItemSingle();
                    // The handler is copied when the tile is built, so assigning clickAction after
                    // Load does not reach tiles already created.
                    if (clickAction != null)
                        single.clickAction = clickAction;
                    single.strUrl = data.strUrl;
                    single.SetImage(data.strIcon);
                    single.SetTitle(data.strTitle);
                    single.SetBrush(clrStart, clrEnd);
                    // A wide tile is 312 wide, the same as nMaxWidth, so it takes a row by itself;
                    // single tiles pair up two per row.
                    AddItem(single);
                }
                else
                {
                    QuickLinkItemDouble dou = new QuickLinkItemDouble();
                    if (clickAction != null)
                        dou.clickAction = clickAction;
                    dou.strUrl = data.strUrl;
                    dou.SetImage(data.strIcon);
                    dou.SetTitle(data.strTitle);
                    dou.SetDetail(data.strDetail);
                    dou.SetBrush(clrStart, clrEnd);
                    AddItem(dou);
                }
            }
        }

        /// <summary>
        /// 对外接口，重写父类的load，如果想加载内容，重写load
        /// </summary>
        public override void Load()
        {
            // Runs from the Loaded handler, before the canvas size is computed.
            LoadUIItems();
        }
    }

    public sealed partial class QuickLinkItemDouble : UserControl
    {
        //声明处理鼠标点击的应答委托 对外合外内——New)
        public ClickEventHandler clickAction;

        /// <summary>
        /// Sent as the URL in ClickEventArgs.
        /// </summary>
        public string strUrl;
        public void SetTitle(string strTitle)
        {
            if (string.IsNullOrEmpty(strTitle)) return;
            title.Text = strTitle;
        }
        public void SetDetail(string strText)
        {
            if (string.IsNullOrEmpty(strText)) return;
            detail.Text = strText;
            // A non-empty detail switches the tile to the two-line layout for good. Empty detail
            // keeps the horizontal layout.
            styleMode = QLID_Mode.QLID_Mode_Vertical;
            ChangeToVerticalMode();
            // The small icon borrows the large icon only if it has none yet, so SetImage must run
            // before SetDetail for the icon to carry over.
            if(smallIcon.Source == null)
                smallIcon.Source = imageIcon.Source;
        }
        public void SetImage(string strIcon)
        {
            if (string.IsNullOrEmpty(strIcon)) return;
            // The icon name is passed through QuickLinkItemSingle.GetImage, and the result is used
            // as the image URI.
            imageIcon.Source = new BitmapImage(new Uri(QuickLinkItemSingle.GetImage(strIcon)));
        }
        public void SetBrush(Color clrStart, Color clrEnd)
        {
            LinearGradientBrush brush = new LinearGradientBrush();
            // A left-to-right gradient. The first stop keeps the default offset of 0, and the
            // second ends at 1.
            brush.StartPoint = new Point(0, 0.5);
            brush.EndPoint = new Point(1, 0.5);
            GradientStop stop = new GradientStop();
            stop.Color = clrStart;
            brush.GradientStops.Add(stop);
            GradientStop stop1 = new GradientStop();
            stop1.Offset = 1.0;
            stop1.Color = clrEnd;
            brush.GradientStops.Add(stop1);
            LayoutRoot.Background = brush;
        }
        private enum QLID_Mode
        {
            QLID_Mode_Horizontal,
            QLID_Mode_Vertical,
        };
        private QLID_Mode styleMode = QLID_Mode.QLID_Mode_Horizontal;

        /// <summary>
        /// 按钮点击消息
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (clickAction != null)
            {
                // Wraps the original routed args. The sender here is the inner button, whereas
                // MultiWndItem sends its PageItem.
                ClickEventArgs args = new ClickEventArgs(e);
                args.strUrl = strUrl;
                clickAction.Invoke(sender, args);
            }
        }

        public QuickLinkItemDouble()
        {
            // Two tile widths plus one gap: 152 * 2 + 8 = 312. It is copied to LayoutRoot after
            // InitializeComponent has created it.
            this.Width = QuickLinkItemFactory.nItemWidth * 2 + QuickLinkItemFactory.nSpace;
            this.Height = QuickLinkItemFactory.nItemHeight;
            this.InitializeComponent();
            this.LayoutRoot.Width = this.Width;
        }

        /// <summary>
        /// 将ui转换为垂直类型（2行）
        /// </summary>
        private void ChangeToVerticalMode()
        {
            //清空列定义
            LayoutRoot.ColumnDefinitions.Clear();

            //不显示icon
            imageIcon.Visibility = Windows.UI.Xaml.Visibility.Collapsed;

            //显示2行的信息
            title.Visibility = Windows.UI.Xaml.Visibility.Visible;
            detail.Visibility = Windows.UI.Xaml.Visibility.Visible;
            smallIcon.Visibility = Windows.UI.Xaml.Visibility.Visible;

            //居上
            title.VerticalAlignment = Windows.UI.Xaml.VerticalAlignment.Top;
            detail.VerticalAlignment = Windows.UI.Xaml.VerticalAlignment.Top;

            //调整显示位置
            title.Margin = Windows.UI.Xaml.ThicknessHelper.FromLengths(20, 20, 20, 0);
            // The detail line sits 40 below the title's top margin.
            detail.Margin = Windows.UI.Xaml.ThicknessHelper.FromLengths(20, 60, 20, 0);

            //调整小图标
            smallIcon.Margin = Windows.UI.Xaml.ThicknessHelper.FromLengths(20, 0, 20, 10);
        }
    }
    public class QuickLinkItem : UserControl
    {
    }
    /// <summary>
    /// 控件快速链接的容器 - New
    /// </summary>
    class QuickLinkItemFactory
    {
        /// <summary>
        /// 依据类型创建不同类型的控制 - NEW
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        private static object CreateQuickLinkItem(QLType type)
        {
            //判断类型
            if (type == QLType.QLType_single)
                return new QuickLinkItemSingle();
            else if (type == QLType.QLType_double)
                return new QuickLinkItemDouble();
            else
                return null;
        }
        //控件宽度
        public static int nItemWidth = 152;
        //控件高度
        public static int nItemHeight = 152;
        //控件间隔
        public static int nSpace = 8;
    }
}
