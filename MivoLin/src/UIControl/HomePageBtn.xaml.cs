/*
 * A header button control that shows or hides its add button, title, close button and refresh
 * button according to a MultiWndState value. It also shows the close button in the normal state
 * only when more than one page exists. SetOnlyOnePage stores that flag and re-applies the last
 * state, so the close button updates at once. Clicks on the four buttons are forwarded to the
 * public handler fields when they are assigned. ShowStoryboard swaps the background for a
 * rectangle while a splash animation runs, and swaps it back when the animation completes.
 */
using Windows.UI.Xaml;
using Windows.Foundation;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Media.Animation;

using MivoLin.UIDataContain;

namespace MivoLin.UIControl
{
    public sealed partial class HomePageBtn : UserControl
    {
        /// <summary>
        /// The owner assigns these handler fields directly. A field left null means that button's
        /// click is ignored.
        /// </summary>
        public RoutedEventHandler clickAction;
        public RoutedEventHandler clickAddNew;
        public RoutedEventHandler clickClose;
        public RoutedEventHandler clickRefresh;
        /// <summary>
        /// Remembers the last state applied, so SetOnlyOnePage can re-run ChangeState with it.
        /// </summary>
        private MultiWndState currentState = MultiWndState.MWS_Nomal;
        /// <summary>
        /// Starts true, so in the normal state the close button stays hidden until
        /// SetOnlyOnePage(false) is called.
        /// </summary>
        private bool bOnlyOnePage = true;
        public HomePageBtn()
        {
            this.InitializeComponent();
        }
        public void SetTitle(string strText)
        {
            // Null and empty input both clear the title to an empty string instead of leaving the
            // old text.
            if (string.IsNullOrEmpty(strText)) title.Text = "";
            else title.Text = strText;
        }
        public void ChangeState(MultiWndState state)
        {

            // The normal state shows the add button and title and hides refresh. Close is visible
            // only when bOnlyOnePage is false.
            if (state == MultiWndState.MWS_Nomal)
            {
                btnAdd.Visibility = Windows.UI.Xaml.Visibility.Visible;  //+按钮
                title.Visibility = Windows.UI.Xaml.Visibility.Visible;   //文字 
                if (bOnlyOnePage)
                    btnClose.Visibility = Windows.UI.Xaml.Visibility.Collapsed;     //x按钮
                else
                    btnClose.Visibility = Windows.UI.Xaml.Visibility.Visible;     //x按钮
                btnRefresh.Visibility = Windows.UI.Xaml.Visibility.Collapsed; //刷新 
            }
            else if (state == MultiWndState.MWS_NomalClick)
            {
                // The NomalClick state keeps only the add button visible.
                btnAdd.Visibility = Windows.UI.Xaml.Visibility.Visible;  //+按钮
                title.Visibility = Windows.UI.Xaml.Visibility.Collapsed; //文字 
                btnClose.Visibility = Windows.UI.Xaml.Visibility.Collapsed; //x按钮
                btnRefresh.Visibility = Windows.UI.Xaml.Visibility.Collapsed; //刷新 
            }
            else if (state == MultiWndState.MWS_SnapClick)
            {
                // The SnapClick state leaves only the refresh button visible.
                btnAdd.Visibility = Windows.UI.Xaml.Visibility.Collapsed; //+按钮
                title.Visibility = Windows.UI.Xaml.Visibility.Collapsed; //文字 
                btnClose.Visibility = Windows.UI.Xaml.Visibility.Collapsed; //x按钮
                btnRefresh.Visibility = Windows.UI.Xaml.Visibility.Visible;  //刷新
            }
            // Any other state value changes no visibility but is still recorded as current.
            currentState = state;
        }
        public void SetOnlyOnePage(bool bOnlyOnePage)
        {
            // Re-applies the state only when the flag actually changes; repeated calls with the
            // same value do nothing.
            if (this.bOnlyOnePage != bOnlyOnePage)
            {
                this.bOnlyOnePage = bOnlyOnePage;
                ChangeState(currentState);
            }
        }
        public void ShowStoryboard()
        {
            rectangle.Visibility = Windows.UI.Xaml.Visibility.Visible;
            background.Visibility = Windows.UI.Xaml.Visibility.Collapsed;
            StoryboardSplash.Begin();
            // The handler is removed before it is added, so calling ShowStoryboard repeatedly
            // never attaches it more than once.
            StoryboardSplash.Completed -= StoryboardSplash_Completed;
            StoryboardSplash.Completed += StoryboardSplash_Completed;
        }
        private void StoryboardSplash_Completed(object sender, object e)
        {
            rectangle.Visibility = Windows.UI.Xaml.Visibility.Collapsed;
            background.Visibility = Windows.UI.Xaml.Visibility.Visible;
        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (clickAction != null)
            {
                // Passes the original button sender and routed args through unchanged.
                clickAction.Invoke(sender, e);
            }
        }

        private void Button_ClickAdd(object sender, RoutedEventArgs e)
        {
            if (clickAddNew != null)
            {
                clickAddNew.Invoke(sender, e);
            }
        }

        private void Button_ClickClose(object sender, RoutedEventArgs e)
        {
            if (clickClose != null)
            {
                clickClose.Invoke(sender, e);
            }
        }

        private void Button_ClickRefresh(object sender, RoutedEventArgs e)
        {
            if (clickRefresh != null)
            {
                clickRefresh.Invoke(sender, e);
            }
        }
    }
}
