/*
 * Keeps the per-user window placement in application settings, exposed through one synchronized
 * default instance.
 */
using System.Configuration;

namespace CDAXmlExport.Properties
{
    /// <summary>
    /// ユーザー設定
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the instance so setting reads and writes from different threads are
        /// serialized.
        /// </summary>
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        /// <summary>既定のインスタンス</summary>
        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>ウィンドウの状態（既定は 1000x600 の通常表示）</summary>
        [UserScopedSetting]
        [DefaultSettingValue(@"<WINDOWPLACEMENT><length>44</length><flags>0</flags><showCmd>1</showCmd><minPosition><X>-1</X><Y>-1</Y></minPosition><maxPosition><X>-1</X><Y>-1</Y></maxPosition><normalPosition><Left>100</Left><Top>100</Top><Right>1100</Right><Bottom>700</Bottom></normalPosition></WINDOWPLACEMENT>")]
        public WINDOWPLACEMENT windowPlacement
        {
            // Stored under the key windowPlacement. The default XML gives length 44, the size of
            // the eleven 4-byte ints in WINDOWPLACEMENT, and a normal rectangle from 100,100 to
            // 1100,700.
            get { return (WINDOWPLACEMENT)this["windowPlacement"]; }
            set { this["windowPlacement"] = value; }
        }
    }
}
