using System;
using System.Configuration;

namespace App
{
    public static class SyncService
    {
        /// <summary>
        /// The settings in use; Main loads them.
        /// </summary>
        public static AppSettings Preferences;

        /// <summary>
        /// The key under which stored passwords and certificate numbers are encrypted, bound to
        /// this user on this machine.
        /// </summary>
        public static string EncryptionKey = Environment.UserName + "@" + Environment.MachineName;

        /// <summary>
        /// Where error reports are posted, from the BaseUrl entry of App.config.
        /// </summary>
        public static string BaseUrl = ConfigurationManager.AppSettings["BaseUrl"];
    }
}
