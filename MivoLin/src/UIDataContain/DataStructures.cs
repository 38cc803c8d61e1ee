/*
 * Plain data passed between the UI and the data code: where a new page tab is placed, the fields
 * of a quick-link tile, and site-map categories that hold their site entries. These structs are
 * value types, so an item read from a list is a copy, and changing it leaves the list unchanged.
 */
using System.Collections.Generic;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Data;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Media.Animation;
using Windows.UI.Xaml.Media.Imaging;
using Windows.UI.Xaml.Navigation;
using MivoLin.UIControl;
namespace MivoLin.UIDataContain
{
    public enum CreatePageMode
    {
        ToTheRight,//添加到右一个
        ToTheLast  //添加到最后一个
    }

    struct QuickLinkItemData
    {
        public QLType qlType;
        public string strIcon;
        public string strTitle;
        public string strDetail;
        public string strUrl;
        public string strTrimHost;
        public string strColorBegin;
        public string strColorEnd;
    }
    struct SiteMapItemData
    {
        public string strTitle;
        public List<SiteMapItemDataSub> listUrls;
    }
    struct SiteMapItemDataSub
    {
        public string strIcon;
        public string strTitle;
        public string strUrl;
        public string strTrimHost;
    }
}
