/*
 * Detects another copy of this process, and restarts this one.
 */
namespace Launcher.Services
{
    public interface IManageProcesses
    {
        bool IsAlreadyRunning();
        void UpdateRestart();
    }
}
