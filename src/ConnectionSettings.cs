namespace App
{
    /// <summary>
    /// Proxy settings edited in SettingsForm and kept by AppSettings under "Proxy". ProxyMode 0
    /// uses the default proxy, 1 no proxy, and 2 the host, port and credentials given here.
    /// </summary>
    public class ConnectionSettings
    {
        public int ProxyMode;

        public string ProxyHost;

        public int ProxyPort;

        public string ProxyUser;

        public string ProxyPassword;
    }
}
