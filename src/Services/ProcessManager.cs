/*
 * Counts another process as a running copy when it shares this one's name but has a different Id.
 * Restarting launches the current executable first, then ends this process through
 * ICloseApplication.
 */
using System.Diagnostics;
using System.Linq;
using Xamarin.Forms;

namespace Launcher.Services
{
    public class ProcessManager : IManageProcesses
    {
        public bool IsAlreadyRunning()
        {
            var current = Process.GetCurrentProcess();
            return Process.GetProcessesByName(current.ProcessName).Any(p => p.Id != current.Id);
        }

        /// <summary>
        /// Starts the launcher's executable again with the same arguments, then closes this one.
        /// </summary>
        public void UpdateRestart()
        {
            // Skips argument zero, which is the program's own path, and wraps each remaining
            // argument in quotes, so arguments a and b c become "a" "b c".
            var arguments = System.Environment.GetCommandLineArgs().Skip(1).Select(a => "\"" + a + "\"");
            Process.Start(new ProcessStartInfo(Process.GetCurrentProcess().MainModule.FileName, string.Join(" ", arguments))
            {
                UseShellExecute = false
            });
            DependencyService.Get<ICloseApplication>().CloseApplication();
        }
    }
}
