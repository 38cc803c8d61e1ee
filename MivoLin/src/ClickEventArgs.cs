/*
 * Carries an original RoutedEventArgs together with a URL string and an arbitrary object argument.
 */
using Windows.UI.Xaml;

namespace MivoLin
{
    public class ClickEventArgs : RoutedEventArgs
    {
        public RoutedEventArgs eOrigin;
        public string strUrl;
        public object objArg;
        public ClickEventArgs(RoutedEventArgs e)
        {
            eOrigin = e;
        }
    }
}
