/*
 * Loads settings first, since the server takes its port and proxy from them, then starts the
 * certificate loader and the server and shows the settings window.
 */
using System;
using System.Windows.Forms;

namespace App
{
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            SyncService.Preferences = AppSettings.Load();
            CertificateManager.StartStoreLoader(false);
            new CertificateHttpServer(SyncService.Preferences.LocalPort, SyncService.Preferences.Proxy);
            Application.Run(new SettingsForm());
        }
    }
}
