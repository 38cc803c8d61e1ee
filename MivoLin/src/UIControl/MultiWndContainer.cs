/*
 * Shows open pages as rows in a popup and keeps that list pushed to the bottom of the popup's
 * grid. The constructor finds the popup's "grid" and "list" elements by name. RefreshItems
 * rebuilds one MultiWndItem per PageItem and marks the row for the current page as selected.
 * clickAction and clickClose must be set before rows are built, since each new row copies them
 * when it is made. CloseItem and RefreshItems call JudgeHideBtnClose on the row when one is left.
 */
using MivoLin.UIDataContain;
using MivoLin.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;

namespace MivoLin.UIControl
{
    class MultiWndContainer
    {
        Grid grid;
        Popup multiWnd;
        StackPanel listBox;
        public ClickEventHandler clickAction;
        public ClickEventHandler clickClose;

        public MultiWndContainer(Popup popup)
        {
            multiWnd = popup;
            grid = multiWnd.FindName("grid") as Grid;
            listBox = multiWnd.FindName("list") as StackPanel;
            listBox.SizeChanged += listBox_SizeChanged;
        }

        void listBox_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Layout passes before the list has a real height would give a meaningless offset.
            if (double.IsNaN(listBox.ActualHeight)) return;
            if (listBox.ActualHeight <= 0) return;


            // Free space above the list, e.g. grid 400 and list 200 gives 400-46-200-1 = 153 as
            // the top margin; a list taller than the space gets zero.
            double d = grid.Height - 46 - listBox.ActualHeight - 1;

            if (d > 0)
            {
                listBox.Margin = ThicknessCreater.NewThickness(0, d, 0, 0);
            }
            else
            {
                listBox.Margin = ThicknessCreater.NewThickness(0, 0, 0, 0);
            }
        }

        public void ClearItems()
        {
            listBox.Children.Clear();
        }

        public void RefreshItems(System.Collections.ObjectModel.ObservableCollection<PageItem> collection, PageItem CurrentPage)
        {
            listBox.Children.Clear();

            foreach (PageItem p in collection)
            {
                var ctl = _AddItem(p);

                if (ctl != null && p == CurrentPage) ctl.SetSelect();
            }
            
            if (collection.Count == 1 && listBox.Children.Count == 1)
            {
                var p = listBox.Children[0] as MultiWndItem;
                p.JudgeHideBtnClose();
            }
            
            // Starts from zero margin; the SizeChanged handler sets the offset again when the new
            // rows change the list's size.
            listBox.Margin = ThicknessCreater.NewThickness(0, 0, 0, 0);
        }

        public void CloseItem(MultiWndItem uiItem)
        {
            if (uiItem == null) return;

            if (!listBox.Children.Contains(uiItem))
                return;

            // The last remaining row is never removed, so the list keeps at least one entry.
            if (listBox.Children.Count <= 1) return;

            listBox.Children.Remove(uiItem);

            if (listBox.Children.Count == 1)
            {
                var p = listBox.Children[0] as MultiWndItem;
                p.JudgeHideBtnClose();
            }
        }

        MultiWndItem _AddItem(PageItem item)
        {
            // A null item adds no row and returns null, which RefreshItems checks before
            // selecting.
            if (item == null) return null;

            MultiWndItem i = new MultiWndItem();
            if (clickAction != null) i.clickAction = clickAction;
            if (clickClose != null) i.clickClose = clickClose;
            
            i.pageItem = item;
            i.SetTitle(item.Title);
            i.SetDetail(item.URL);
            i.strUrl = item.URL;

            listBox.Children.Add(i);

            return i;
        }

        /// <summary>
        /// Indexes outside the current rows are ignored.
        /// </summary>
        public void RefreshSelectItem(int nSelect)
        {
            if (nSelect >= 0 && nSelect < listBox.Children.Count)
                (listBox.Children[nSelect] as MultiWndItem).SetSelect();
        }
    }
}
