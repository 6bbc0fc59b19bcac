using System.Diagnostics;

namespace Launcher.Services
{
    /// <summary>
    /// Opens a path or address with the system's default program.
    /// </summary>
    public class UriOpener : IOpenUri
    {
        public void OpenUri(string uri)
        {
            Process.Start(new ProcessStartInfo(uri) { UseShellExecute = true });
        }
    }
}
