/*
 * The constructor touches the site-map and quick-link singletons and hooks the suspend and
 * unhandled-exception events. OnLaunched restores saved state only after a Terminated run, then
 * builds MainPage with a flag taken from the previous execution state. OnSuspending saves under a
 * deferral, so what it writes through SuspensionManager is what a later launch reads back.
 */
using System;
using MivoLin.UIDataContain;
using Windows.ApplicationModel;
using Windows.ApplicationModel.Activation;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Data;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Navigation;
using Windows.System;
using Windows.UI.ViewManagement;
using Windows.Storage;
using Windows.Storage.Streams;
using System.Runtime.Serialization.Json;
using System.Diagnostics;
using Windows.UI.Popups;
using Windows.System.Threading;



namespace MivoLin
{
    /// <summary>
    /// 提供特定于应用程序的行为，以补充默认的应用程序类。
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// 初始化单一实例应用程序对象。这是执行的创作代码的第一行，
        /// 已执行，逻辑上等同于 main() 或 WinMain()。
        /// </summary>
        public App()
        {
            this.InitializeComponent();
            SiteMapManager.InstanceL();
            QuickLinkManager.InstanceL();  //这一步放置在这里还是有些鲁莽，不该妨碍启动
            this.Suspending += OnSuspending;
            this.UnhandledException += App_UnhandledException;
        }

        /// <summary>
        /// The exception is only written to the debug output; e.Handled stays false, so the app
        /// still ends after logging.
        /// </summary>
        private void App_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Debug.WriteLine(e.Exception);
        }

        /// <summary>
        /// 在应用程序由最终用户正常启动时进行调用。
        /// 在启动应用程序以打开特定的文件等情况下使用。
        /// </summary>
        /// <param name="args">有关启动请求和过程的详细信息。</param>
        protected async override void OnLaunched(LaunchActivatedEventArgs args)
        {
            // isTile is true only when the previous state is NotRunning: a Terminated launch
            // restores state and passes false, and ClosedByUser, Running or Suspended launches
            // pass false without restoring anything.
            bool isTile = false;
            if (args.PreviousExecutionState == ApplicationExecutionState.Terminated)
            {
                await SuspensionManager.RestoreAsync();
            }
            else if (args.PreviousExecutionState == ApplicationExecutionState.NotRunning)
            {
                isTile = true;
            }
            // Every launch assigns a new MainPage, replacing any content the window already had.
            Window.Current.Content = new MainPage(isTile);
            Window.Current.Activate();
            
        }

        /// <summary>
        ///     在将要挂起应用程序执行时调用。  在不知道应用程序
        ///     无需知道应用程序会被终止还是会恢复，
        ///     并让内存内容保持不变。
        /// </summary>
        /// <param name="sender">挂起的请求的源。</param>
        /// <param name="args">有关挂起的请求的详细信息。</param>
        protected async void OnSuspending(object sender, SuspendingEventArgs args)
        {
            // The deferral stops suspension from completing before the awaited save ends, and
            // Complete must follow the save.
            var deferral = args.SuspendingOperation.GetDeferral();
            await SuspensionManager.SaveAsync();
            deferral.Complete();
        }
    }
}
