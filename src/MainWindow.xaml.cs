/*
 * Notification window whose two buttons hand the work to the App instance and then hide the
 * window, with closing also turned into hiding so the same window object stays available to be
 * shown again.
 */
namespace CheckHobbyProcess {
    
    
    /// <summary>
    /// 通知ウィンドウ（遊びプロセスを見つけたときに最前面に表示する）
    /// </summary>
    public partial class MainWindow : System.Windows.Window {
        /// <summary>
        /// 初期化
        /// </summary>
        public MainWindow() {
            InitializeComponent();
        }

        /// <summary>
        /// 「停止」ボタン：遊びプロセスを停止して、ウィンドウを隠す
        /// </summary>
        private void OnStopClick(object sender, System.Windows.RoutedEventArgs e) {
            ((App)System.Windows.Application.Current).StopHobbyProcesses();
            this.Visibility = System.Windows.Visibility.Hidden;
        }

        /// <summary>
        /// 「延期」ボタン：次のチェックを延ばして、ウィンドウを隠す
        /// </summary>
        private void OnExtendClick(object sender, System.Windows.RoutedEventArgs e) {
            ((App)System.Windows.Application.Current).Extend();
            this.Visibility = System.Windows.Visibility.Hidden;
        }

        /// <summary>
        /// 閉じるボタンやAlt+F4では閉じずに隠す
        /// </summary>
        /// <remarks>
        /// 閉じたウィンドウはAppから再表示できない。終了はタスクトレイの「終了」メニューから（Application.Shutdownでは閉じる）。
        /// </remarks>
        private void OnClosing(object sender, System.ComponentModel.CancelEventArgs e) {
            // Cancelling keeps the window object alive; it ends up hidden, the same state either
            // button leaves it in.
            e.Cancel = true;
            this.Visibility = System.Windows.Visibility.Hidden;
        }
    }
}
