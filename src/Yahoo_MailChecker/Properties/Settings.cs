/*
 * Typed access to two user-scoped settings, the closing-effect number and a preview colour,
 * through ApplicationSettingsBase. Default is one synchronized instance that every caller shares.
 * Changes are kept only after Save, which MainForm calls after changing PreviewMosaic.
 */
namespace Yahoo_MailChecker.Properties {


    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {

        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default {
            get {
                return defaultInstance;
            }
        }

        /// <summary>プレビューフォームを閉じる時の効果: 0 効果なし, 1 半透明, 2 モザイク(カラフル), 3 モザイク(単色), 4 モザイク(モノトーン)</summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("2")]
        public int PreviewMosaic {
            get {
                // Unboxes the stored int. When the user has saved no value, the declared default
                // "2" is returned.
                return ((int)(this["PreviewMosaic"]));
            }
            set {
                this["PreviewMosaic"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("White")]
        public global::System.Drawing.Color PreviewColor {
            get {
                return ((global::System.Drawing.Color)(this["PreviewColor"]));
            }
            set {
                this["PreviewColor"] = value;
            }
        }
    }
}
