/*
 * Holds a single title string behind a plain get/set property; setting it raises no change
 * notification.
 */
using Windows.Foundation;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;

namespace MivoLin.UIControl
{
    public class bindData
    {
        private string _strTitle;
        public string strTitle
        {
            get { return _strTitle; }
            set { _strTitle = value; }
        }
    }
}
