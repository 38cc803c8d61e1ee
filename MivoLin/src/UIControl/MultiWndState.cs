/*
 * Declares the multi-window control's states: MWS_Nomal, MWS_NomalClick, and MWS_SnapClick, a
 * click while snapped.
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
using MivoLin.UIControl;
using MivoLin.UIDataContain;
namespace MivoLin.UIControl
{
    public enum MultiWndState
    {
        MWS_Nomal,
        MWS_NomalClick,
        MWS_SnapClick
    }
}
