/*
 * Holds the open tabs as an observable collection and tracks the current one. CreatePage numbers
 * each new PageItem from a growing counter and places it after the current tab or at the end,
 * without activating it. ActivePage deactivates the old current tab before activating the new one.
 * DeletePage removes a tab, calls its Delete, and returns the neighbour taking its place,
 * activating that neighbour only if the removed tab was active.
 */
using MivoLin.UIControl;
using System.Collections.ObjectModel;

namespace MivoLin.UIDataContain
{
    class PageGroup
    {
        /// <summary>
        /// Only ever incremented, so ids are not reused after a page is deleted.
        /// </summary>
        int _IDCount = 0;
        private ObservableCollection<PageItem> _Collection = new ObservableCollection<PageItem>();
        private PageItem _CurrentPage;

        public ObservableCollection<PageItem> Collection
        {
            get { return _Collection; }
        }

        public PageItem CurrentPage
        {
            get { return _CurrentPage; }
            set { _CurrentPage = value; }
        }

        public int Count
        {
            get
            {
                return this.Collection.Count;
            }
        }

        /// <summary>
        /// Returns null when the item is null, not in the collection, or was the only tab.
        /// Otherwise it returns the tab now at the removed position, or the new last tab: removing
        /// index 2 of 3 tabs returns index 1.
        /// </summary>
        public PageItem DeletePage(PageItem item)
        {
            int index = 0;
            if (item == null || (index = Collection.IndexOf(item)) < 0) 
                return null;

            // Read before Delete, because whether the neighbour gets activated depends on the
            // tab's state before removal.
            bool isActive = item.IsActive;

            this.Collection.Remove(item);
            item.Delete();

            if (Collection.Count == 0)            
                return null;
            
            if (index == Collection.Count)            
                index--;

            PageItem result = Collection[index];
            if (isActive)
            {                
                CurrentPage = result;
                result.Active();
            }
            return result;
        }

        public PageItem CreatePage(CreatePageMode mode)
        {
            PageItem item = new PageItem(_IDCount++);
            switch (mode)
            {
                case CreatePageMode.ToTheRight:
                    int index = 0;
                    // Appends when there is no current tab or it is no longer in the collection.
                    if (CurrentPage == null || (index = Collection.IndexOf(CurrentPage)) < 0)
                        Collection.Add(item);
                    else
                        Collection.Insert(index + 1, item);
                    break;
                case CreatePageMode.ToTheLast:
                default:
                    Collection.Add(item);
                    break;
            }
            return item;
        }

        public void ActivePage(PageItem item)
        {
            int index=0;
            // Null, the current tab, or a tab outside the collection is ignored, so no tab is
            // deactivated or reactivated.
            if (item == null || item == CurrentPage || (index = Collection.IndexOf(item)) < 0)            
                return;
            
            if (CurrentPage != null)
                CurrentPage.DeActive();

            CurrentPage = item;
            item.Active();
        }
    }
}
