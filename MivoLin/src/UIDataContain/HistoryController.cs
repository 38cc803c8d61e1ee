/*
 * Keeps a linear back/forward history of DocumentItem entries with a cursor on the current one.
 * Add appends after the cursor, first dropping every entry ahead of it. GoBack and GoForward move
 * the cursor only when the target index exists. Clear returns to the empty state, where the cursor
 * is -1.
 */
using MivoLin.UIControl;
using System.Collections.Generic;

namespace MivoLin.UIDataContain
{
    class HistoryController
    {
        private List<DocumentItem> _HistoryList = new List<DocumentItem>();
        //级别控制        
        private int _CurrentIndex = -1;
        #region 属性

        public int HistoryCount
        {
            get { return _HistoryList.Count; }
        }

        /// <summary>
        /// Null while the history is empty.
        /// </summary>
        public DocumentItem Current
        {
            get
            {
                if (_CurrentIndex < 0)
                    return null;
                return _HistoryList[_CurrentIndex];
            }
        }
        #endregion
        #region  公开方法

        /// <summary>
        /// With the cursor at 2, CanGoBack(2) is true and CanGoBack(3) is false.
        /// </summary>
        internal bool CanGoBack(int distance = 1)
        {
            return _CurrentIndex - distance < 0 ? false : true;
        }

        internal bool CanGoForward(int distance = 1)
        {
            return _CurrentIndex + distance < HistoryCount ? true : false;
        }

        private DocumentItem BackItem(int distance = 1)
        {
            int tempLevel = _CurrentIndex - distance;

            return tempLevel >= 0 ? this._HistoryList[tempLevel] : null;
        }

        private DocumentItem ForwardItem(int distance = 1)
        {
            int tempLevel = _CurrentIndex + distance;

            return tempLevel < HistoryCount ? _HistoryList[tempLevel] : null;
        }

        /// <summary>
        /// Returns the target entry and moves the cursor. When the target is out of range, it
        /// returns null and leaves the cursor unchanged.
        /// </summary>
        internal DocumentItem GoBack(int distance = 1)
        {
            DocumentItem item = BackItem(distance);

            if (item != null)
                _CurrentIndex -= distance;

            return item;
        }

        internal DocumentItem GoForward(int distance = 1)
        {
            DocumentItem item = ForwardItem(distance);

            if (item != null)
                _CurrentIndex += distance;

            return item;
        }

        internal void Add(DocumentItem item)
        {
            // A null item is ignored, so the forward entries survive too.
            if (item == null) return;

            //删除当前部分的所有元素
            if (_CurrentIndex + 1 < HistoryCount)
            {
                // Example: with 5 entries and the cursor at 1, entries 2 to 4 are removed. The new
                // item then becomes index 2, and the cursor moves to it.
                _HistoryList.RemoveRange(_CurrentIndex + 1, HistoryCount - _CurrentIndex - 1);
            }            

            _HistoryList.Add(item);
            _CurrentIndex++;
        }

        internal void Clear()
        {
            _HistoryList.Clear();
            _CurrentIndex = -1;
        }
        #endregion
    }
}
