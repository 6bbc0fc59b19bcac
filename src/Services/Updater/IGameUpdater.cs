using System.Threading;
using System.Threading.Tasks;

namespace Launcher.Services.Updater
{
    public interface IGameUpdater
    {
        /// <summary>
        /// The last check's answer; does no I/O.
        /// </summary>
        bool IsUpdateAvailable();
        Task<bool> CheckAndReturnIfUpdateAvailable();
        Task StartUpdating(CancellationToken token);
        Task Verify(CancellationToken token);
    }
}
