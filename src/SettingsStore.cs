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

    /// <summary>
    /// Returns the settings store.
    /// </summary>
    internal static class Sentinel56
    {
        internal static SettingsStore Invoke()
        {
            return AppHost.ConfigStore;
        }
    }

    /// <summary>
    /// Sets the store's text.
    /// </summary>
    internal static class Sentinel28
    {
        internal static void Invoke(SettingsStore store, string text)
        {
            store.Text = text;
        }
    }

    /// <summary>
    /// Reads the store's text back.
    /// </summary>
    internal static class Sentinel65
    {
        internal static string Invoke(SettingsStore store)
        {
            return store.Text;
        }
    }
}
