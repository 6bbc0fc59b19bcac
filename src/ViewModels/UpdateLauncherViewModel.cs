/*
 * Runs one update pass over the launcher's own base directory on a thread-pool thread as soon as
 * it is constructed, posting every message and property change to the main thread. When something
 * is outdated, it sends HasUpdate and UpdateStarted together, then UpdateFinished. A failure sends
 * Error with the exception's message, and nothing is sent when every file matches.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using Launcher.Services.Updater;
using Xamarin.Forms;

namespace Launcher.ViewModels
{
    /// <summary>
    /// Checks the launcher's own folder against the launcher's patch list in the background and
    /// fetches what differs. PropertyChanged.Fody weaves change notification into the
    /// auto-properties.
    /// </summary>
    public class UpdateLauncherViewModel : INotifyPropertyChanged
    {
        public class EventMessages
        {
            public string HasUpdate { get; } = "HasUpdate";
            public string UpdateStarted { get; } = "UpdateStarted";
            public string UpdateFinished { get; } = "UpdateFinished";
            public string Error { get; } = "Error";
        }
        public static EventMessages Events { get; } = new EventMessages();

        public event PropertyChangedEventHandler PropertyChanged;
        public string CurrentFileName { get; set; }
        public double Progress { get; set; }
        public string ProgressPercentage { get; set; }

        public UpdateLauncherViewModel()
        {
            Task.Run(Update);
        }

        async Task Update()
        {
            try
            {
                var patcher = new UriPatcher(AppDomain.CurrentDomain.BaseDirectory, "https://patch.example/Launcher/", "manifest.json.7z", OnProgress);
                // Compares existence and size only; hashes are not checked.
                var outdated = patcher.FindOutdated(await patcher.GetPatchList(CancellationToken.None), false);
                if (outdated.Count == 0)
                    return;
                Device.BeginInvokeOnMainThread(() =>
                {
                    MessagingCenter.Send(this, Events.HasUpdate);
                    MessagingCenter.Send(this, Events.UpdateStarted);
                });
                // The progress total covers only the outdated files.
                await patcher.Download(outdated, UriPatcher.NewProgress(outdated), CancellationToken.None);
                Device.BeginInvokeOnMainThread(() => MessagingCenter.Send(this, Events.UpdateFinished));
            }
            catch (Exception e)
            {
                Device.BeginInvokeOnMainThread(() => MessagingCenter.Send(this, Events.Error, e.Message));
            }
        }

        /// <summary>
        /// Called from the download thread; the posted action reads the shared ProgressData when it
        /// runs, which may already be further along.
        /// </summary>
        void OnProgress(UriPatcher.ProgressData progressData)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                CurrentFileName = progressData.CurrentFileName;
                // Progress and its text follow the current file alone, from 0 to 1: a file 49.6%
                // done shows 0.496 and 50%.
                Progress = progressData.CurrentFilePercentage / 100d;
                ProgressPercentage = string.Format("{0:0}%", progressData.CurrentFilePercentage);
            });
        }
    }
}
