/*
 * Opens a path or address; UriOpener hands it to the system shell.
 */
namespace Launcher.Services
{
    public interface IOpenUri
    {
        void OpenUri(string uri);
    }
}
