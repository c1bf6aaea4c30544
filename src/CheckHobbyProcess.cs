/*
 * Runs as a single-instance tray application that, on a timer, scans running processes during
 * configured weekday hours and shows a hidden notice window with a sound when a listed process is
 * found. OnStartup loads AppConfig, builds and hides the notice window, then starts a
 * DispatcherTimer and the tray menu. Each OnTimerTick refreshes _hobbyProcessList and then sets
 * the timer back to the normal interval. StopHobbyProcesses and Extend are public entry points
 * that act on that list and the same timer. The tray's settings item pauses the timer around a
 * modal ConfigWindow and saves on OK, while TextToIntValidationRule checks that text input fits an
 * int.
 */
#pragma warning disable 1591

namespace CheckHobbyProcess {
    
    
    /// <summary>
    /// App
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
    public class App : System.Windows.Application {
        /// <summary>
        /// Created once in OnStartup and shared by every restart path; RestartTimer stops, re-times
        /// and starts this one instance rather than making new timers.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer _timer; // タイマー
        private System.Windows.Forms.NotifyIcon _notifyIcon; // 通知機能（タスクトレイ）
        /// <summary>
        /// Non-null only while the settings dialog is open; OnConfigMenuClick uses it to bring an
        /// open dialog forward instead of opening a second one.
        /// </summary>
        private ConfigWindow _configWindow; // 設定ダイアログ
        /// <summary>
        /// Holds the Process objects matched by the latest tick; they stay undisposed until the
        /// next tick disposes and clears them, so StopHobbyProcesses works on the most recent scan.
        /// </summary>
        private System.Collections.Generic.List<System.Diagnostics.Process> _hobbyProcessList; // 遊びプロセスのリスト（通知ウィンドウの「停止」ボタン、「延期」ボタンから使われる・毎回配列を作りなおさなくてすむように保持しておく）
        public static string CAUTION_IMAGE_PATH = "caution.png"; // 通知画像。相対パスで指定。「CheckHobbyProcess.exe」のある場所がカレントディレクトリ。
        public static string CAUTION_SOUND_PATH = "caution.wav"; // 通知音。相対パスで指定。「CheckHobbyProcess.exe」のある場所がカレントディレクトリ。
        /// <summary>
        /// Named, so a second instance opening the same name finds it already held; OnStartup tries
        /// to take it without waiting and shuts down if it cannot.
        /// </summary>
        private static System.Threading.Mutex _mutex = new System.Threading.Mutex(false, "Mutex_CheckHobbyProcess_Opweh0AhGYlg7vweh0AhGYlx8zweh0AhGYlxaEweh0AhGYlaXIweh0AhGYlJ"); // 多重起動防止

        private string _cautionImagePath; // 通知画像パス
        private string _cautionSoundPath; // 通知音パス
        /// <summary>
        /// Guards InitializeComponent so the event handlers and XAML are attached at most once.
        /// </summary>
        private bool _contentLoaded;

        /// <summary>
        /// Frozen bitmap set by the CautionImagePath setter and placed in the notice window's
        /// image.
        /// </summary>
        public System.Windows.Media.Imaging.BitmapSource CautionBitmap {get; set;} // 通知画像

        /// <summary>
        /// Set by the CautionSoundPath setter; every Play call on it is wrapped in a try block.
        /// </summary>
        public System.Media.SoundPlayer CautionSound {get; set;} // 通知音

        /// <summary>
        /// 通知画像パス
        /// </summary>
        /// <value>CAUTION_IMAGE_PATH、_cautionImagePath、CautionBitmapのどれか一つでも値がnullだと実行できないように作っているので注意。</value>
        public string CautionImagePath {
            get {
                return _cautionImagePath;
            }
            set {
                try {
                    // 相対パスをフルパスへ
                    var fileInfo = new System.IO.FileInfo(System.Environment.GetCommandLineArgs()[0]);
                    // Resolves value against the folder of the running executable, not the current
                    // directory; e.g. C:\Tools\CheckHobbyProcess.exe with value caution.png gives
                    // C:\Tools\caution.png.
                    string imagePath = fileInfo.Directory.FullName + '\\' + value;

                    // 画像ファイルを開く（※BitmapFrame.Createだとファイルが開きっぱなしになるので、BitmapImageで。）
                    using (System.IO.Stream fs = new System.IO.FileStream(imagePath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read | System.IO.FileShare.Write | System.IO.FileShare.Delete)) {
                        // Decodes from the open stream; the WriteableBitmap below is built from
                        // the first frame before the using block closes the stream.
                        var bd = System.Windows.Media.Imaging.BitmapDecoder.Create(fs, System.Windows.Media.Imaging.BitmapCreateOptions.None, System.Windows.Media.Imaging.BitmapCacheOption.Default);
                        CautionBitmap = new System.Windows.Media.Imaging.WriteableBitmap(bd.Frames[0]);
                        // Freezing makes the bitmap immutable, which lets WPF share it across
                        // threads and skip change tracking.
                        CautionBitmap.Freeze();
                    }

                    // 画像を読み込む
                    ((MainWindow)this.MainWindow).mainImage.Source = CautionBitmap;

                    // パスを記録
                    _cautionImagePath = value;
                } catch {
                    // Any failure, from a missing file through the MainWindow cast, leaves the
                    // getter returning null; no exception reaches the caller.
                    _cautionImagePath = null;
                }
            }
        }
        
        /// <summary>
        /// 通知音パス
        /// </summary>
        /// <value>「debug\CheckHobbyProcess.exe test」で実行するときのカレントディレクトリが「debug」になるので、実行ファイルのパスを「CheckHobbyProcess.exe」へのパスにして同じ動き方をしてもらうために、値を読み込むときに調整した形にしている。</value>
        public string CautionSoundPath {
            get {
                return _cautionSoundPath;
            }
            set {
                try {
                    // 相対ディレクトリ設定
                    var fileInfo = new System.IO.FileInfo(System.Environment.GetCommandLineArgs()[0]);
                    // Same resolution as the image path: the value is joined to the executable's
                    // folder.
                    string soundPath = fileInfo.Directory.FullName + '\\' + value;

                    // 音ファイルを開く
                    CautionSound = new System.Media.SoundPlayer(soundPath);

                    // パスを記録
                    _cautionSoundPath = value;
                } catch {
                    // Failures leave the path null without throwing.
                    _cautionSoundPath = null;
                }
            }
        }

        /// <summary>
        /// 通常時のタイマー再実行
        /// </summary>
        public void RestartTimer() {
            // The configured Interval is read as seconds here.
            RestartTimer(AppConfig.Current.Interval, false);
        }

        /// <summary>
        /// 延期タイマー再実行
        /// </summary>
        public void Extend() {
            // ExtensionOfTime is read as minutes; the next tick's RestartTimer call restores the
            // normal interval, so an extension delays only one check.
            RestartTimer(AppConfig.Current.ExtensionOfTime, true);
        }

        /// <summary>
        /// 遊びプロセスを停止
        /// </summary>
        /// <remarks>
        /// 配列を作りなおさなくてすむように候補を保持してあるので、それを使ってプロセスを停止する。
        /// </remarks>
        public void StopHobbyProcesses() {
            // Acts on the list from the last tick without rescanning; a process that has ended
            // since then throws, and the empty catch moves on to the next one.
            foreach (System.Diagnostics.Process p in this._hobbyProcessList) {
                try {
                    // Asks the process to close by sending a close message to its main window;
                    // Close then frees only this object's resources and does not end the process.
                    p.CloseMainWindow();
                    p.Close();
                } catch (System.Exception ) {
                }
            }
        }

        /// <summary>
        /// 初期化
        /// </summary>
        private void OnStartup(object sender, System.Windows.StartupEventArgs e) {
            // 多重起動防止
            if (! _mutex.WaitOne(0, false)) {
                // Shutdown ends the message loop started by Run; returning here skips all setup,
                // so the duplicate instance creates no window, timer or tray icon.
                this.Shutdown();
                return;
            }
            
            // 設定値の読み込み
            string err = null;
            // Runs first because the timer, the button text and the tray all read
            // AppConfig.Current; any error message is held until the window exists.
            LoadConfig(out err);

            // フィールドとプロパティの初期化
            this._hobbyProcessList = new System.Collections.Generic.List<System.Diagnostics.Process>();
            // Must exist before CautionImagePath is set, since that setter writes into this
            // window's image.
            this.MainWindow = new MainWindow();

            // 通知ウィンドウを作って隠しておく（Showでウィンドウが作られる。表示は遊びプロセスを見つけたときと、テスト実行時だけ）
            MainWindow.Show();
            // Show creates the native window; hiding it right after keeps it ready for OnTimerTick
            // to reveal.
            MainWindow.Visibility = System.Windows.Visibility.Hidden;

            // タイマー開始
            this._timer = new System.Windows.Threading.DispatcherTimer();
            // Taken as seconds, matching RestartTimer().
            this._timer.Interval = System.TimeSpan.FromSeconds(AppConfig.Current.Interval);
            this._timer.Tick += this.OnTimerTick;
            this._timer.Start();

            // 通知
            CautionImagePath = CAUTION_IMAGE_PATH;
            // Both setters swallow their own errors, so a missing image or sound file does not
            // stop startup.
            CautionSoundPath = CAUTION_SOUND_PATH;

            // 通知ウィンドウのボタンに設定値を反映
            InitializeButtonText();

            // タスクトレイ、コンテキストメニューの初期化
            this.InitializeTaskTray();

            // テスト実行
            if (e.Args.Length == 1 && e.Args[0] == "test") {
                // Launching with the single argument test shows the notice at once, so the image
                // and sound can be checked.
                MainWindow.Visibility = System.Windows.Visibility.Visible;

                // 通知音
                try {
                    CautionSound.Play();
                } catch {
                }
            }

            // 設定ファイル読み込みエラーの通知
            if (err != null) {
                // Shown last and owned by the main window, so the timer and tray icon are already
                // running behind it.
                System.Windows.MessageBox.Show(MainWindow, err, MainWindow.Title, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
            }
        }

        /// <summary>
        /// 終了処理
        /// </summary>
        /// <remarks>
        /// 通知機能のインスタンス（_notifyIcon）を残したままだと、「終了」メニューを押しても、タスクトレイに通知機能のアイコンが残る。
        /// </remarks>
        private void OnExit(object sender, System.Windows.ExitEventArgs e) {
            if (this._notifyIcon != null) {
                this._notifyIcon.Dispose();
            }
        }

        /// <summary>
        /// タスクチェック
        /// </summary>
        private void OnTimerTick(object sender, System.EventArgs e) {
            // 設定値を読み込む
            var config = AppConfig.Current;
            // Indexed as [day][hour] by IsCheckPeriodOfTime.
            var checkPeriodOfTime = config.CheckPeriodOfTime;

            // 監視時間内なら
            if (IsCheckPeriodOfTime(checkPeriodOfTime)) {
                var targetProcessNames = config.TargetProcessNames;
                var targetPathNames = config.TargetPathNames;
                var untouchableProcessNames = config.UntouchableProcessNames;

                // 遊びプロセスを取得（前回のチェックで見つけたプロセスのハンドルは解放する）
                foreach (System.Diagnostics.Process p in _hobbyProcessList) {
                    // Releases the handles kept from the previous tick before the new scan
                    // replaces them.
                    p.Dispose();
                }
                _hobbyProcessList.Clear();
                // Each returned Process holds a handle, so every one is either kept in the list or
                // disposed below.
                System.Diagnostics.Process[] processList = System.Diagnostics.Process.GetProcesses();
                bool isHobbyProcessFound = false;
                foreach (System.Diagnostics.Process p in processList) {
                    // 遊びプロセスかどうか
                    if (IsTarget(p, targetProcessNames, targetPathNames, untouchableProcessNames)) {
                        _hobbyProcessList.Add(p);
                        isHobbyProcessFound = true;
                    } else {
                        // 遊びプロセスでなければ、ハンドルを解放
                        p.Dispose();
                    }
                }

                // 遊びプロセスを見つけて、かつ通知メッセージ画面を表示していなかったら、起動する。
                if (isHobbyProcessFound && MainWindow.Visibility != System.Windows.Visibility.Visible) {
                    // The window is shown only while hidden, so the sound plays once per
                    // appearance rather than on every tick while the window stays up.
                    MainWindow.Visibility = System.Windows.Visibility.Visible;

                    // 通知音
                    try {
                        if (CautionSound != null) {
                            CautionSound.Play();
                        }
                    } catch {
                    }
                }
            }

            // タイマー再実行
            RestartTimer();
        }

        /// <summary>
        /// 終了メニュー選択時の動作
        /// </summary>
        private void OnExitMenuClick(object sender, System.EventArgs e) {
            // Shutdown raises Exit, which runs OnExit and removes the tray icon.
            Shutdown();
        }

        /// <summary>
        /// 設定メニュー選択時の動作
        /// </summary>
        /// <remarks>
        /// 「OK」ボタンを押して、設定値を保存した場合はアプリケーションを再起動させたいが、エレガントな方法がわからないので、警告メッセージを表示するだけにする。
        /// CAUTION: 設定ダイアログで設定した値が保存されていない状態で、メイン画面右下の「停止」、「延期」ボタンを実行すると、設定値が保存されてしまうので、注意。
        /// </remarks>
        private void OnConfigMenuClick(object sender, System.EventArgs e) {
            // 設定ダイアログを開いていた場合はアクティブに
            if (_configWindow != null) {
                // Returning here keeps a second dialog from opening while the first is still
                // modal.
                _configWindow.Activate();
                return;
            }

            // 処理中はタイマーが邪魔
            _timer.Stop();

            // ウィンドウ非表示
            if (MainWindow != null) {
                MainWindow.Visibility = System.Windows.Visibility.Hidden;
            }

            // ダイアログボックスを開く
            _configWindow = new ConfigWindow();
            // ShowDialog blocks until the dialog closes; only true leads to a save.
            bool? dialogResult = _configWindow.ShowDialog();
            if (dialogResult == true) {
                // 検証を実行して、正常値が返ってきた場合。
                try {
                    CheckHobbyProcess.AppConfig.Save();
                } catch {
                    System.Windows.MessageBox.Show("設定ファイルの保存に失敗しました。", "「" + MainWindow.Title + "」の設定", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                }
            }

            // 開いていた設定ウィンドウを閉じる印
            _configWindow = null;

            // もう一度、監視タイマー起動
            RestartTimer();
        }

        /// <summary>
        /// 通知ウィンドウの文字入れ
        /// </summary>
        private void InitializeButtonText() {
            var c = AppConfig.Current;
            var mw = (MainWindow)this.MainWindow;
            // The labels and tooltips come from the config as loaded at startup, since this runs
            // only from OnStartup.
            mw.btnStop.Content = c.StopButtonText;
            mw.btnStop.ToolTip = c.StopButtonTooltip;
            mw.btnExtend.Content = c.ExtendButtonText;
            mw.btnExtend.ToolTip = c.ExtendButtonTooltip;
        }

        /// <summary>
        /// タスクトレイとコンテキストメニューを初期化
        /// </summary>
        private void InitializeTaskTray() {
            // タスクトレイアイコン
            this._notifyIcon = new System.Windows.Forms.NotifyIcon();
            // Uses the window title as the tray tooltip, so MainWindow must already be set.
            this._notifyIcon.Text = MainWindow.Title;
            this._notifyIcon.Icon = global::CheckHobbyProcess.Properties.Resources.ICON_TASKTRAY; // 自作アイコン
            // The icon appears in the tray only once Visible is true.
            this._notifyIcon.Visible = true;

            // コンテキストメニュー
            var contextMenuStrip = new System.Windows.Forms.ContextMenuStrip();

            // 設定
            var configMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            configMenuItem.Text = "設定";
            configMenuItem.Click += this.OnConfigMenuClick;
            contextMenuStrip.Items.Add(configMenuItem);

            // 終了
            var exitMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            exitMenuItem.Text = "終了";
            exitMenuItem.Click += this.OnExitMenuClick;
            contextMenuStrip.Items.Add(exitMenuItem);

            // メニューをトレイに関連付ける
            this._notifyIcon.ContextMenuStrip = contextMenuStrip;
        }

        /// <summary>
        /// タスクチェック対象の曜日と時刻か
        /// </summary>
        /// <param name="checkPeriodOfTime">タスクチェックの対象にする曜日と時刻</param>
        /// <returns>あたりならtrue、以外はfalse</returns>
        private bool IsCheckPeriodOfTime(bool[][] checkPeriodOfTime) {
            var now = System.DateTime.Now;
            // DayOfWeek runs from Sunday 0 to Saturday 6 and Hour from 0 to 23, so the table needs
            // at least 7 rows of 24 entries; e.g. Wednesday 14:30 reads checkPeriodOfTime[3][14].
            int day = (int)now.DayOfWeek;
            int hour = now.Hour;
            return checkPeriodOfTime[day][hour];
        }

        /// <summary>
        /// 遊びプロセスかどうか
        /// </summary>
        /// <returns>あたりならtrue、以外はfalse</returns>
        private bool IsTarget(System.Diagnostics.Process p, System.Collections.Generic.List<string> targetProcessNames, System.Collections.Generic.List<string> targetPathNames, string[] untouchableProcessNames) {
            // The exclusion list wins over both name and path matches; names compare exactly and
            // case-sensitively, and ProcessName carries no .exe extension.
            if (System.Linq.Enumerable.Contains(untouchableProcessNames, p.ProcessName)) {
                // プロセス名の一致による除外判定
                return false;
            } else if (System.Linq.Enumerable.Contains(targetProcessNames, p.ProcessName)) {
                // プロセス名の一致
                return true;
            } else {
                // パスの一致
                try {
                    // MainModule can throw for processes this one may not inspect, and the catch
                    // below turns that into a non-match.
                    var filename = p.MainModule.FileName;
                    foreach (string pathname in targetPathNames) {
                        // The executable must lie in the folder or below it. Windows paths ignore
                        // case, so "c:\games" matches "C:\Games\x.exe", and the folder is closed
                        // with '\\' so that "C:\Games" does not match "C:\GamesOld\x.exe".
                        if (filename.StartsWith(pathname.TrimEnd('\\') + '\\', System.StringComparison.OrdinalIgnoreCase)) {
                            return true;
                        }
                    }
                } catch (System.Exception ) { //p.MainModuleではWin32Exceptionが来ることが多いが、特定しきれなかった（http://msdn.microsoft.com/ja-jp/library/8bxetzk7(v=vs.100).aspx）ので、例外をSystemException扱いにしている。Win32Exceptionだとしてもすべてのシステムプロセス取得時にNG吐いてもしょうがないので、ここで握りつぶしている.
                }
                // Reached when no folder matched or the path could not be read.
                return false;
            }
        }

        /// <summary>
        /// 設定値を読み込む
        /// </summary>
        /// <param name="err">エラーがなければnull、エラーがあったら妥当なエラーメッセージ。</param>
        private void LoadConfig(out string err) {
            err = null;
            try {
                // On success err stays null and no message is shown.
                CheckHobbyProcess.AppConfig.Load();
                err = null;
            } catch {
                // 設定ファイルが存在しないと仮定して、設定ファイルの作成を試みる。
                try {
                    // Any load failure is treated as a missing file: the current AppConfig values
                    // are written out, and the message tells the user the file's path.
                    CheckHobbyProcess.AppConfig.Save();
                    err = "設定ファイルが読み込めませんでした。新しい設定ファイルを作成しました。設定ファイルのパスは次のとおりです。\n\n" + AppConfig.FilePath;
                } catch {
                    // Startup continues in both cases; only the message differs.
                    err = "設定ファイルが読み込めませんでした。新しい設定ファイルの作成にも失敗しました。";
                }
            }
        }

        /// <summary>
        /// タイマー再実行
        /// </summary>
        /// <param name="interval">秒か分かで指定</param>
        /// <param name="timeIsInMinutes">引数intervalの単位が分ならtrue。秒ならfalse。</param>
        private void RestartTimer(int interval, bool timeIsInMinutes) {
            // インターバル。
            // 補足：SpanにかけるdoubleはOverflowExceptionを投げるので、(int)にして入れる（http://msdn.microsoft.com/ja-jp/library/system.timespan.fromseconds(v=vs.100).aspx）
            System.TimeSpan newInterval = (timeIsInMinutes) ? System.TimeSpan.FromMinutes(interval) : System.TimeSpan.FromSeconds(interval);

            // タイマー再起動
            // CAUTION: System.Windows.Forms.Timerではなく、System.Windows.Threading.DispatcherTimerの場合は、Tickイベントが実行中にタイマーのプロパティを変更できない（InvalidOperationExceptionを投げる）ので注意。http://msdn.microsoft.com/ja-jp/library/system.windows.forms.timer.aspx
            _timer.Stop();
            // e.g. interval 5 gives 5 seconds from RestartTimer() and 5 minutes from Extend(); the
            // Stop and Start around the change make the new interval count from now.
            _timer.Interval = newInterval;
            _timer.Start();
        }
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            this.Startup += new System.Windows.StartupEventHandler(this.OnStartup);
            this.Exit += new System.Windows.ExitEventHandler(this.OnExit);
            System.Uri resourceLocater = new System.Uri("/CheckHobbyProcess;component/app.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\App.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        /// <summary>
        /// Application Entry Point.
        /// </summary>
        [global::System.STAThreadAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public static void Main() {
            CheckHobbyProcess.App app = new CheckHobbyProcess.App();
            // Attaches OnStartup and OnExit before Run raises Startup.
            app.InitializeComponent();
            // Blocks on the WPF message loop until Shutdown; STAThread is required for WPF's UI
            // thread.
            app.Run();
        }
    }
}


namespace CheckHobbyProcess {
    
    
    /// <summary>
    /// テキストボックス入力値型確認
    /// </summary>
    class TextToIntValidationRule : System.Windows.Controls.ValidationRule {
        /// <summary>
        /// Returns valid only for text that parses as an integer within int range.
        /// </summary>
        public override System.Windows.Controls.ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo) {
            // データが数値化可能か
            long number;
            // Non-string values become null through as, and TryParse rejects null, empty text and
            // decimals such as 1.5 alike.
            if (! long.TryParse(value as string, out number)) {
                return new System.Windows.Controls.ValidationResult(false, "整数を入力してください。");
            }
            // Parsing as long first lets oversized input get its own message; e.g. 3000000000
            // parses but exceeds int.MaxValue, 2147483647.
            if (number < int.MinValue || int.MaxValue < number) {
                // decimalやdouble則では入力可能だが、intにできないので。
                return new System.Windows.Controls.ValidationResult(false, "数字の桁が大きすぎます。");
            }
            
            // 妥当
            return new System.Windows.Controls.ValidationResult(true, null);
        }
    }
}


#pragma warning restore 1591
