/*
 * Keeps the client's per-user settings: colour scheme, news font size and line height, the REST
 * API key and port, and the game server's address and port. Each property reads or writes the base
 * class's store under its own name, and the attribute supplies the default when nothing is saved.
 */
namespace CALLANIX.Properties
{
    using System.Configuration;

    /// <summary>
    /// The client's saved user settings.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the single shared instance so that its members lock when used from
        /// several threads.
        /// </summary>
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// Sets every setting to its value before saving: Mono writes a setting still at its
        /// default as an empty value, which loads back as "" in place of the default.
        /// </summary>
        public override void Save()
        {
            foreach (SettingsProperty property in Properties)
            {
                // Writing each value back over itself marks every setting as set, so even defaults
                // are saved as real values.
                this[property.Name] = this[property.Name];
            }
            base.Save();
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int ColorScheme
        {
            // The base class converts the attribute's default text to int, so this cast gets a
            // boxed int.
            get { return (int)this["ColorScheme"]; }
            set { this["ColorScheme"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("12")]
        public int NewsFontSize
        {
            get { return (int)this["NewsFontSize"]; }
            set { this["NewsFontSize"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("100")]
        public int NewsLineHeight
        {
            get { return (int)this["NewsLineHeight"]; }
            set { this["NewsLineHeight"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string APIKey
        {
            get { return (string)this["APIKey"]; }
            set { this["APIKey"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("9999")]
        public int APIPort
        {
            get { return (int)this["APIPort"]; }
            set { this["APIPort"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("localhost")]
        public string ServerAddress
        {
            get { return (string)this["ServerAddress"]; }
            set { this["ServerAddress"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("10000")]
        public int ServerPort
        {
            get { return (int)this["ServerPort"]; }
            set { this["ServerPort"] = value; }
        }
    }
}
