/*
 * Tests round-tripping the settings file and how Load behaves on failure. Each test instance
 * points the static AppConfig.FilePath at a fresh folder under the temp directory and Dispose
 * removes it, so the tests never touch the real settings file. Both tests work on the shared
 * static Current.
 */
namespace CheckHobbyProcess.Tests {
    
    
    /// <summary>
    /// 設定ファイルの保存と読み込み
    /// </summary>
    public class AppConfigTests : System.IDisposable {
        /// <summary>
        /// GetRandomFileName gives a random name; the folder itself is created only by Save or by
        /// the second test.
        /// </summary>
        private readonly string _directory = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.IO.Path.GetRandomFileName());

        public AppConfigTests() {
            AppConfig.FilePath = System.IO.Path.Combine(_directory, "AppConfig.xml");
        }

        public void Dispose() {
            // The folder may not exist if a test ends before anything created it, hence the check
            // before deleting.
            if (System.IO.Directory.Exists(_directory)) {
                System.IO.Directory.Delete(_directory, true);
            }
        }

        [Xunit.Fact]
        public void SaveThenLoadKeepsEverySetting() {
            var c = AppConfig.Current;
            c.Interval = 30;
            c.ExtensionOfTime = 5;
            c.CheckPeriodOfTime[3][22] = false;
            c.TargetProcessNames = new System.Collections.Generic.List<string> { "game", "browser" };
            c.TargetPathNames = new System.Collections.Generic.List<string> { @"C:\Games" };
            c.UntouchableProcessNames = new string[] { "explorer" };
            c.StopButtonText = "やめる";
            c.StopButtonTooltip = "閉じる";
            c.ExtendButtonText = "あとで";
            c.ExtendButtonTooltip = "待つ";
            AppConfig.Save();

            // Changing values after saving shows that the asserted values come from the file
            // rather than from the object in memory.
            c.Interval = 1;
            c.CheckPeriodOfTime[3][22] = true;
            c.TargetProcessNames.Clear();
            c.StopButtonText = "";
            AppConfig.Load();

            var loaded = AppConfig.Current;
            Xunit.Assert.Equal(30, loaded.Interval);
            Xunit.Assert.Equal(5, loaded.ExtensionOfTime);
            Xunit.Assert.Equal(7, loaded.CheckPeriodOfTime.Length);
            Xunit.Assert.All(loaded.CheckPeriodOfTime, hours => Xunit.Assert.Equal(24, hours.Length));
            Xunit.Assert.False(loaded.CheckPeriodOfTime[3][22]);
            // Of 7 times 24 = 168 cells only [3][22] was cleared, so 167 must still be true.
            Xunit.Assert.Equal(7 * 24 - 1, System.Linq.Enumerable.Count(System.Linq.Enumerable.SelectMany(loaded.CheckPeriodOfTime, hours => hours), on => on));
            Xunit.Assert.Equal(new[] { "game", "browser" }, loaded.TargetProcessNames);
            Xunit.Assert.Equal(new[] { @"C:\Games" }, loaded.TargetPathNames);
            Xunit.Assert.Equal(new[] { "explorer" }, loaded.UntouchableProcessNames);
            Xunit.Assert.Equal("やめる", loaded.StopButtonText);
            Xunit.Assert.Equal("閉じる", loaded.StopButtonTooltip);
            Xunit.Assert.Equal("あとで", loaded.ExtendButtonText);
            Xunit.Assert.Equal("待つ", loaded.ExtendButtonTooltip);
        }

        [Xunit.Fact]
        public void LoadOfMissingOrBrokenFileThrowsAndKeepsCurrent() {
            var before = AppConfig.Current;
            // No file exists yet in the new folder, so opening it fails.
            Xunit.Assert.ThrowsAny<System.Exception>(() => AppConfig.Load());
            // Same compares references, confirming Current was not replaced.
            Xunit.Assert.Same(before, AppConfig.Current);

            System.IO.Directory.CreateDirectory(_directory);
            // Truncated XML makes deserialization fail after the file opens, covering the
            // broken-file case.
            System.IO.File.WriteAllText(AppConfig.FilePath, "<AppConfig><Interval>");
            Xunit.Assert.ThrowsAny<System.Exception>(() => AppConfig.Load());
            Xunit.Assert.Same(before, AppConfig.Current);
        }
    }
}
