/*
 * Holds a document's URL, fixed at construction, a title that starts as that URL, and a
 * loading-completed flag.
 */
using System;


namespace MivoLin.UIDataContain
{
    class DocumentItem
    {
        public String Title;
        private String _URL;
        public String URL
        {
            get
            {
                return _URL;
            }
        }
        public bool IsLoadingCompleted = false;

        public DocumentItem(String url)
        {
            _URL = url;
            Title = url;
        }
    }
}
