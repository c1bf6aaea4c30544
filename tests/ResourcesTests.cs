/*
 * Checks that the tray icon loads from the embedded resources as an Icon 16 pixels wide.
 */
namespace CheckHobbyProcess.Tests {
    
    
    /// <summary>
    /// タスクトレイのアイコン（リソース）
    /// </summary>
    public class ResourcesTests {
        [Xunit.Fact]
        public void TrayIconLoadsFromResources() {
            var icon = CheckHobbyProcess.Properties.Resources.ICON_TASKTRAY;
            Xunit.Assert.Equal(16, icon.Width);
        }
    }
}
