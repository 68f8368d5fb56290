using System;
using System.Diagnostics;
using RentaZa.DAQami.LocalizedResources;

namespace RentaZa.DAQami.Helpers
{
    /// <summary>
    /// Delegates opening a local URL to the system browser for viewing.
    /// </summary>
    public static class BrowserLauncher
    {
        /// <summary>
        /// Passes the path to the shell, which opens it with the default handler.
        /// </summary>
        public static void OpenURL(string url)
        {
            try
            {
                Process.Start(url);
            }
            catch (Exception ex)
            {
                // Any failure shows the path and the exception text in an error dialog and is not
                // rethrown.
                ErrorDialog.Show(string.Format(LocalizedErrorMessages.Error_UnableToOpenUrl, url) + " " + ex.Message + ".");
                return;
            }
        }
    }
}
