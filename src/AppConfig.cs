/*
 * Holds the program's settings as one shared instance in Current, which the settings dialog edits
 * and other code reads. Load replaces Current with an instance read from the XML file at FilePath,
 * and Save writes Current back there, so FilePath must point where wanted before either call. A
 * new instance has every day and hour checked, a 60-second check interval and a 10-minute delay.
 */
namespace CheckHobbyProcess {
    
    
    /// <summary>
    /// 設定値（設定ファイルへXMLで保存する）
    /// </summary>
    public class AppConfig {
        /// <summary>
        /// 現在の設定値。設定ファイルの読み込みに成功するまでは既定値。
        /// </summary>
        public static AppConfig Current { get; private set; } = new AppConfig();

        /// <summary>
        /// 設定ファイルのパス（アプリケーションデータフォルダ\CheckHobbyProcess\AppConfig.xml）
        /// </summary>
        public static string FilePath { get; set; } = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), "CheckHobbyProcess", "AppConfig.xml");

        public int Interval { get; set; } = 60; // タスクチェックの間隔（秒）
        public int ExtensionOfTime { get; set; } = 10; // 「延期」ボタンで次のチェックを延ばす時間（分）
        /// <summary>
        /// Indexed [day][hour] with 7 rows of 24; the constructor fills every cell with true, and
        /// the settings dialog reads and rebuilds exactly this shape.
        /// </summary>
        public bool[][] CheckPeriodOfTime { get; set; } // タスクチェックの対象にする曜日（日曜が0）と時刻（0～23時）
        // XmlSerializerは既存のリストに追加して読み込むので、リストの既定値は空にしておく。
        public System.Collections.Generic.List<string> TargetProcessNames { get; set; } = new System.Collections.Generic.List<string>(); // 遊びプロセス名（「.exe」なし）
        public System.Collections.Generic.List<string> TargetPathNames { get; set; } = new System.Collections.Generic.List<string>(); // 遊びプロセスの実行ファイルがあるフォルダ
        public string[] UntouchableProcessNames { get; set; } = new string[0]; // 対象にしないプロセス名
        public string StopButtonText { get; set; } = "停止"; // 「停止」ボタンの文字
        public string StopButtonTooltip { get; set; } = "遊びのプログラムを閉じます。"; // 「停止」ボタンのツールチップ
        public string ExtendButtonText { get; set; } = "延期"; // 「延期」ボタンの文字
        public string ExtendButtonTooltip { get; set; } = "しばらくしてから、もう一度確認します。"; // 「延期」ボタンのツールチップ

        /// <summary>
        /// 既定値で初期化（すべての曜日と時刻がタスクチェックの対象）
        /// </summary>
        public AppConfig() {
            CheckPeriodOfTime = new bool[7][];
            for (int day = 0; day < 7; day++) {
                CheckPeriodOfTime[day] = new bool[24];
                for (int hour = 0; hour < 24; hour++) {
                    CheckPeriodOfTime[day][hour] = true;
                }
            }
        }

        /// <summary>
        /// 設定ファイルを読み込む
        /// </summary>
        /// <remarks>
        /// ファイルがない、読めない、壊れている場合は例外を投げ、Currentはそのまま。
        /// </remarks>
        public static void Load() {
            var serializer = new System.Xml.Serialization.XmlSerializer(typeof(AppConfig));
            using (var stream = new System.IO.FileStream(FilePath, System.IO.FileMode.Open, System.IO.FileAccess.Read)) {
                // Current is assigned only after Deserialize returns, so a missing file (the
                // FileStream constructor throws) or malformed XML leaves the previous instance in
                // place; on success Current becomes a new object, and references kept to the old
                // one no longer see the loaded values.
                Current = (AppConfig)serializer.Deserialize(stream);
            }
        }

        /// <summary>
        /// 設定ファイルへ保存する（フォルダがなければ作る）
        /// </summary>
        /// <remarks>
        /// 失敗した場合は例外を投げる。
        /// </remarks>
        public static void Save() {
            // CreateDirectory does nothing when the folder already exists, so this is harmless on
            // every save.
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(FilePath));
            var serializer = new System.Xml.Serialization.XmlSerializer(typeof(AppConfig));
            // FileMode.Create truncates an existing file, so a shorter new XML leaves none of the
            // old content behind.
            using (var stream = new System.IO.FileStream(FilePath, System.IO.FileMode.Create, System.IO.FileAccess.Write)) {
                serializer.Serialize(stream, Current);
            }
        }
    }
}
