using System.Configuration;

namespace App
{
    /// <summary>
    /// The user-scoped store that holds AppSettings as one JSON text.
    /// </summary>
    public sealed class SettingsStore : ApplicationSettingsBase
    {
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string Text
        {
            get { return (string)this["Text"]; }
            set { this["Text"] = value; }
        }
    }

    public static class AppHost
    {
        public static readonly SettingsStore ConfigStore = new SettingsStore();
    }
}
