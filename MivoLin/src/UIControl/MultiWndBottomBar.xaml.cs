/*
 * The first-column button forwards its click, with the original sender and arguments, to whatever
 * handler the host stores in clickAction.
 */
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Data;
using Windows.UI.Xaml.Navigation;

//“用户控件”项模板在 http://go.microsoft.com/fwlink/?LinkId=234236 上提供

namespace MivoLin.UIControl
{
    public sealed partial class MultiWndBottomBar : UserControl
    {
        /// <summary>
        /// The host page sets this public field; while it is null, clicks on the first button do
        /// nothing.
        /// </summary>
        public RoutedEventHandler clickAction;

        public MultiWndBottomBar()
        {
            this.InitializeComponent();
        }

        void Button_Click_Add(object sender, RoutedEventArgs e)
        {

        }

        void Button_Click_Refresh(object sender, RoutedEventArgs e)
        {

        }

        void Button_Click_Full(object sender, RoutedEventArgs e)
        {
            if (clickAction != null)
            {
                clickAction(sender, e);
            }
        }
    }
}
