/*
 * Shows the links of one site-map group as a single column of SiteMapDetail tiles, at most eight
 * rows high. SwitchItems picks a group from SiteMapManager's list by index, clears the stack, adds
 * one tile per URL with the container's click handler, and then recomputes the size.
 */
using System;
using System.Linq;
using Windows.UI;
using MivoLin.UIDataContain;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Documents;
using Windows.UI.Xaml.Media;

namespace MivoLin.UIControl
{
    class SiteMapContainer : UniformStack
    {
        public ClickEventHandler clickAction;

        public SiteMapContainer(double nMaxHeight)
            : base(nMaxHeight)
        {
            nItemWidth = SiteMapDetail.nItemWidth;
            nItemHeight = SiteMapDetail.nItemHeight;

            SetLineItemCount(1);

            // Replaces the height passed to the base with eight rows and the seven gaps between
            // them; with 60-high items and a gap of 10 this is 70*8-10 = 550.
            this.nMaxHeight = (nItemHeight + nSpace) * 8 - nSpace;
        }

        public override void Load()
        {
            SwitchItems(0);
        }

        public void SwitchItems(int nIndex)
        {
            var mgr = SiteMapManager.InstanceL();
            var list = mgr.GetList();

            // An index out of range returns before ClearChildren, so the tiles already shown stay.
            if (nIndex < 0 || nIndex >= list.Count)
                return;

            ClearChildren();

            var detailData = list[nIndex];

            foreach (var item in detailData.listUrls)
            {
                SiteMapDetail linkitem = new SiteMapDetail();
                if (clickAction != null)
                    linkitem.clickAction = clickAction;

                linkitem.SetTitle(item.strTitle);

                linkitem.SetImage(item.strIcon);
                linkitem.strUrl = item.strUrl;

                AddItem(linkitem);
            }

            CaculateWidthHeight();
        }
    }
}
