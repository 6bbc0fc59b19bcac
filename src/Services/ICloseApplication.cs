/*
 * Ends the application; ProcessManager calls it after starting the restarted copy.
 */
namespace Launcher.Services
{
    public interface ICloseApplication
    {
        void CloseApplication();
    }
}
