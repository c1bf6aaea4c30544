/*
 * Builds the settings dialog from AppConfig.Current: a grid with one check box per weekday and
 * hour, multi-line boxes holding one name per line, and the notification button texts. DataContext
 * is Current, so the interval and delay boxes go through bindings, while every other field is
 * copied in and out by hand. On OK both bound boxes are validated first, and only when both pass
 * is anything written into Current before the dialog closes.
 */
namespace CheckHobbyProcess {
    
    
    /// <summary>
    /// 設定ダイアログ
    /// </summary>
    /// <remarks>
    /// 「OK」ボタンで入力値をAppConfig.Currentへ入れて閉じる（ファイルへの保存はApp側）。「キャンセル」ボタンと閉じるボタンでは何も入れない。
    /// </remarks>
    public partial class ConfigWindow : System.Windows.Window {
        private static readonly string[] DAY_NAMES = { "日", "月", "火", "水", "木", "金", "土" }; // DayOfWeekの順
        private System.Windows.Controls.CheckBox[][] _checkBoxes; // タスクチェックの対象にする曜日と時刻（[曜日][時]）

        /// <summary>
        /// 初期化（現在の設定値を入れる）
        /// </summary>
        public ConfigWindow() {
            InitializeComponent();
            var c = AppConfig.Current;
            this.DataContext = c;

            // 曜日と時刻のチェックボックス（1行目は時刻、1列目は曜日）
            var grid = this.gridCheckPeriodOfTime;
            // 25 columns: column 0 holds the day names and columns 1 to 24 the hours, so hour h
            // sits in column h+1.
            for (int i = 0; i <= 24; i++) {
                grid.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition());
            }
            // 8 rows: row 0 holds the hour labels and rows 1 to 7 the days, so day d sits in row
            // d+1; for example Wednesday (3) at 22 o'clock is row 4, column 23.
            for (int i = 0; i <= 7; i++) {
                grid.RowDefinitions.Add(new System.Windows.Controls.RowDefinition());
            }
            for (int hour = 0; hour < 24; hour++) {
                AddToGrid(new System.Windows.Controls.TextBlock() { Text = hour.ToString(), HorizontalAlignment = System.Windows.HorizontalAlignment.Center }, 0, hour + 1);
            }
            _checkBoxes = new System.Windows.Controls.CheckBox[7][];
            for (int day = 0; day < 7; day++) {
                AddToGrid(new System.Windows.Controls.TextBlock() { Text = DAY_NAMES[day], Margin = new System.Windows.Thickness(0, 0, 4, 0) }, day + 1, 0);
                _checkBoxes[day] = new System.Windows.Controls.CheckBox[24];
                for (int hour = 0; hour < 24; hour++) {
                    _checkBoxes[day][hour] = new System.Windows.Controls.CheckBox() { IsChecked = c.CheckPeriodOfTime[day][hour], Margin = new System.Windows.Thickness(2) };
                    AddToGrid(_checkBoxes[day][hour], day + 1, hour + 1);
                }
            }

            // 一行に一つ
            txtTargetProcessNames.Text = string.Join(System.Environment.NewLine, c.TargetProcessNames);
            txtTargetPathNames.Text = string.Join(System.Environment.NewLine, c.TargetPathNames);
            txtUntouchableProcessNames.Text = string.Join(System.Environment.NewLine, c.UntouchableProcessNames);

            // 通知ウィンドウのボタン
            txtStopButtonText.Text = c.StopButtonText;
            txtStopButtonTooltip.Text = c.StopButtonTooltip;
            txtExtendButtonText.Text = c.ExtendButtonText;
            txtExtendButtonTooltip.Text = c.ExtendButtonTooltip;
        }

        /// <summary>
        /// 曜日と時刻のグリッドへ要素を置く
        /// </summary>
        private void AddToGrid(System.Windows.UIElement element, int row, int column) {
            System.Windows.Controls.Grid.SetRow(element, row);
            System.Windows.Controls.Grid.SetColumn(element, column);
            this.gridCheckPeriodOfTime.Children.Add(element);
        }

        /// <summary>
        /// 複数行の文字列を一行ずつのリストへ（空行は除く。）
        /// </summary>
        private static System.Collections.Generic.List<string> ToLines(string text) {
            // Listing CR LF before LF splits Windows line ends as one break without leaving a
            // stray carriage return; for example "game", CR LF, CR LF, two spaces, LF, "browser"
            // splits into game, two blank entries and browser, and the filter below keeps only
            // game and browser. Non-blank lines are kept as typed, surrounding spaces included.
            var lines = text.Split(new string[] { "\r\n", "\n" }, System.StringSplitOptions.None);
            return System.Linq.Enumerable.ToList(System.Linq.Enumerable.Where(lines, line => !string.IsNullOrWhiteSpace(line)));
        }

        /// <summary>
        /// 「OK」ボタン：検証して、正常なら設定値へ入れて閉じる
        /// </summary>
        private void OnOkClick(object sender, System.Windows.RoutedEventArgs e) {
            var interval = txtInterval.GetBindingExpression(System.Windows.Controls.TextBox.TextProperty);
            var extensionOfTime = txtExtensionOfTime.GetBindingExpression(System.Windows.Controls.TextBox.TextProperty);
            // 両方の欄にエラーを出すため、&&ではなく&で両方検証する。
            if (! (interval.ValidateWithoutUpdate() & extensionOfTime.ValidateWithoutUpdate())) {
                return;
            }
            interval.UpdateSource();
            extensionOfTime.UpdateSource();

            var c = AppConfig.Current;
            // A fresh array replaces the old one instead of editing it in place, so Current ends
            // with a full 7 by 24 grid taken from the check boxes.
            var checkPeriodOfTime = new bool[7][];
            for (int day = 0; day < 7; day++) {
                checkPeriodOfTime[day] = new bool[24];
                for (int hour = 0; hour < 24; hour++) {
                    // IsChecked is nullable; comparing with true turns an unset state into false.
                    checkPeriodOfTime[day][hour] = _checkBoxes[day][hour].IsChecked == true;
                }
            }
            c.CheckPeriodOfTime = checkPeriodOfTime;
            c.TargetProcessNames = ToLines(txtTargetProcessNames.Text);
            c.TargetPathNames = ToLines(txtTargetPathNames.Text);
            c.UntouchableProcessNames = ToLines(txtUntouchableProcessNames.Text).ToArray();
            c.StopButtonText = txtStopButtonText.Text;
            c.StopButtonTooltip = txtStopButtonTooltip.Text;
            c.ExtendButtonText = txtExtendButtonText.Text;
            c.ExtendButtonTooltip = txtExtendButtonTooltip.Text;

            // Setting DialogResult to true closes a window opened with ShowDialog and makes that
            // call return true.
            this.DialogResult = true;
        }
    }
}
