/*
 * A titled vertical list whose StoryboardShow is started each time the control is loaded.
 * ShowStoryboard first returns the title and the list to their start offset and opacity and aligns
 * the animation start times, then plays the storyboard again.
 */
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Data;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Navigation;
using Windows.UI.Xaml.Media.Animation;

namespace MivoLin.UIControl
{
    public sealed partial class TitleList : UserControl
    {
        public TextBlock Title()
        {
            return title;
        }

        public StackPanel ListItems
        {
            get { return listItems; }
        }

        public TitleList()
        {
            this.InitializeComponent();
            this.Loaded += TitleList_Loaded;
        }

        void TitleList_Loaded(object sender, RoutedEventArgs e)
        {
            StoryboardShow.Begin();
        }

        public void SetTitle(string strTitle)
        {
            if(string.IsNullOrEmpty(strTitle))
                return;
            title.Text = strTitle;
        }

        public void AddItem(UIElement uiItem)
        {
            listItems.Children.Add(uiItem);
        }
        /// <summary>
        /// Sets the start state (X offset 5, opacity 0.4) and gives animations 1 and 3 the begin
        /// time of animation 0 so they start together; the storyboard must hold at least four
        /// children.
        /// </summary>
        public void AdaptStoryboard()
        {
            transform1.X = 5;
            transform2.X = 5;

            title.Opacity = 0.4;
            listItems.Opacity = 0.4;

            {
                StoryboardShow.Children[1].BeginTime = StoryboardShow.Children[0].BeginTime;
                StoryboardShow.Children[3].BeginTime = StoryboardShow.Children[0].BeginTime;
            }
        }

        public void ShowStoryboard()
        {
            AdaptStoryboard();
            StoryboardShow.Begin();
        }
    }
}
