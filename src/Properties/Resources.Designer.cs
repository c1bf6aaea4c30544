namespace CheckHobbyProcess.Properties {
    
    
    /// <summary>
    /// リソース（Resources.resx）を読み込むクラス
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        private static global::System.Resources.ResourceManager resourceMan;
        
        /// <summary>
        /// このクラスで使われるリソースマネージャー
        /// </summary>
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("CheckHobbyProcess.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        /// タスクトレイのアイコン
        /// </summary>
        internal static global::System.Drawing.Icon ICON_TASKTRAY {
            get {
                object obj = ResourceManager.GetObject("ICON_TASKTRAY");
                return ((global::System.Drawing.Icon)(obj));
            }
        }
    }
}
