/*
 * Declares QLType, the single or double kind stored in each quick-link item's qlType field.
 */
using Windows.Storage.Streams;
using Windows.UI.ViewManagement;
using Windows.UI;
using Windows.Foundation;
using Windows.Storage;
using Windows.Foundation.Collections;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Data;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Media.Animation;
using Windows.UI.Xaml.Media.Imaging;
using Windows.UI.Xaml.Navigation;
using MivoLin.UIDataContain;

namespace MivoLin.UIControl
{
    enum QLType
    {
        QLType_single,
        QLType_double
    }
}
