using Windows.Foundation;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;

namespace MivoLin.UIControl
{
    public class bindData
    {
        private string x;
        public string strTitle
        {
            get { return x; }
            set { x = value; }
        }
    }
}
