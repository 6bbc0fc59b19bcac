/*
 * Drives the game-client update screen by wrapping an IGameUpdater and turning its results and
 * progress callbacks into bindable properties and MessagingCenter events. The constructor reads
 * the install directory from settings, builds the updater, defines the check, cancel and update
 * commands, and then runs a first check. Saved settings rebuild the updater for the new directory,
 * and a verify request from settings runs a client verification. The updater, the current
 * cancellation source and the running check task are shared by all of these paths, and each update
 * or verify replaces the cancellation source before it starts.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Humanizer;
using Launcher.Models;
using Launcher.Services;
using Launcher.Services.Updater;
using Xamarin.Forms;

namespace Launcher.ViewModels
{
    public class UpdateGameViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Message keys sent through MessagingCenter with this view model as the sender, so other
        /// views can react to the update lifecycle.
        /// </summary>
        public class EventMessages {
            public string UpdateCompleted { get; } = "UpdateCompleted";
            public string UpdateAvailable { get; } = "UpdateAvailable";
            public string UpdateStarted { get; } = "UpdateStarted";
            public string UpdatePaused { get; } = "UpdatePaused";
            public string UpdateError { get; } = "UpdateError";
        }
        public static EventMessages Events { get; } = new EventMessages();
        public UpdateGameViewModel()
        {
            MessagingCenter.Subscribe<SettingsViewModel, SettingsModel>(this, SettingsViewModel.Events.Save, (model, settingsModel) =>
            {
                OnSettingsSaved(settingsModel);
            });
            // Verification gets a new token source, so a later CancelUpdateCommand stops it.
            // Failures are only logged, through the OnlyOnFaulted continuation, and it does
            // nothing while no updater exists.
            MessagingCenter.Subscribe<SettingsViewModel>(this, SettingsViewModel.Events.VerifyPhoenixFiles, (model) =>
            {
                _cancellationTokenSource = new System.Threading.CancellationTokenSource();
                _updater?.Verify(_cancellationTokenSource.Token).ContinueWith(t => DependencyService.Get<IErrorLogger>().ErrorException("Error when verifying game client", t.Exception), TaskContinuationOptions.OnlyOnFaulted);
            });
            CurrentJob = "waiting for user...";
            ProgressTotal = 0;
            ProgressSub = 0;
            ProgressTotalPercentage = "";
            ProgressSubPercentage = "";

            // CreateUpdater cancels this source when it replaces an updater, so it must exist
            // before the first CreateUpdater call.
            _cancellationTokenSource = new System.Threading.CancellationTokenSource();
            var settings = DependencyService.Get<ISettings>();
            _installationDirectory = settings.Load().InstallationDirectory;

            CreateUpdater();
            // This is a synchronous first answer; the CheckForUpdateCommand run at the end of the
            // constructor refines it asynchronously.
            UpdateIsAvailable = _updater?.IsUpdateAvailable() ?? false;
            UpdateCheckResult = UpdateIsAvailable ? UpdateModel.UpdateCheckResultEnum.UpdateRequired : UpdateModel.UpdateCheckResultEnum.UpToDate;

            // A missing directory overrides the result above and reports InvalidPath, even if the
            // updater was built.
            if (System.IO.Directory.Exists(_installationDirectory) == false)
            {
                UpdateCheckResult = UpdateModel.UpdateCheckResultEnum.InvalidPath;
                MessagingCenter.Send(this, UpdateGameViewModel.Events.UpdateError, "Invalid Path");
            }

#pragma warning disable RCS1163, IDE0060
            CheckForUpdateCommand = new Command(() => UpdateCheck());

            // The token is cancelled first, so a running StartUpdating can throw
            // OperationCanceledException. The paused state and UpdatePaused message are then set
            // on the main thread, and UpdateCommand's cancel handler leaves them untouched.
            CancelUpdateCommand = new Command(() =>
            {
                _cancellationTokenSource.Cancel();
                Device.BeginInvokeOnMainThread(() => //hack to lock main thread
                {
                    IsUpdating = false;
                    UpdateCheckResult = UpdateModel.UpdateCheckResultEnum.UpdateRequired;
                    MessagingCenter.Send(this, UpdateGameViewModel.Events.UpdatePaused);
                });
            });

            // The UI state is queued to the main thread while the work continues on this path, so
            // IsUpdating shows true as soon as the UI thread runs.
            UpdateCommand = new Command(async () =>
            {
                Device.BeginInvokeOnMainThread(() => //hack to lock main thread
                {
                    IsUpdating = true;
                    UpdateCheckResult = UpdateModel.UpdateCheckResultEnum.UpdateRequired;
                    MessagingCenter.Send(this, UpdateGameViewModel.Events.UpdateStarted);
                });
                try
                {
                    // A separator is appended to both paths before GetFullPath, so the same folder
                    // compares equal with or without a trailing separator and in any letter case.
                    // For example, a launcher in C:\Launcher and an install dir of c:\launcher\
                    // are rejected.
                    var exePath = System.IO.Path.GetFullPath(string.Format("{0}{1}", AppDomain.CurrentDomain.BaseDirectory, System.IO.Path.DirectorySeparatorChar));
                    var installPath = System.IO.Path.GetFullPath(string.Format("{0}{1}", _installationDirectory, System.IO.Path.DirectorySeparatorChar));
                    if (string.Equals(exePath, installPath, StringComparison.OrdinalIgnoreCase))
                        throw new Exception("Client installation directory cannot be the same as the Launcher's root directory.");

                    // Each update needs a fresh source, because a source left cancelled by an
                    // earlier pause would stop this run at once.
                    _cancellationTokenSource = new System.Threading.CancellationTokenSource();
                    await _updater.StartUpdating(_cancellationTokenSource.Token);
                }
                catch (UriPatcher.InstallDirectoryException ex)
                {
                    IsUpdating = false;
                    UpdateCheckResult = UpdateModel.UpdateCheckResultEnum.InvalidPath;
                    DependencyService.Get<IErrorLogger>().ErrorException("Invalid client path", ex);
                    MessagingCenter.Send(this, UpdateGameViewModel.Events.UpdateError, "Invalid Path");
                    // After an invalid path the check runs again, which reports InvalidPath again
                    // through UpdateError while the directory stays wrong.
                    await UpdateCheck();
                    return;
                }
                catch (OperationCanceledException)
                {
                    // Cancelled by CancelUpdateCommand, which already left the update paused.
                    return;
                }
                catch (System.UnauthorizedAccessException ex)
                {
                    IsUpdating = false;
                    UpdateCheckResult = UpdateModel.UpdateCheckResultEnum.PatcherException;
                    LastErrorMessage = ex.Message;
                    DependencyService.Get<IErrorLogger>().ErrorException("Error when trying to update game client", ex);
                    MessagingCenter.Send(this, UpdateGameViewModel.Events.UpdateError, ex.Message);
                    DependencyService.Get<IErrorMessage>().ShowError($"{ex.Message}");
                    return;
                }
                catch (Exception ex)
                {
                    IsUpdating = false;
                    UpdateCheckResult = UpdateModel.UpdateCheckResultEnum.PatcherException;
                    LastErrorMessage = ex.Message;
                    DependencyService.Get<IErrorLogger>().ErrorException("Error when trying to update game client", ex);
                    MessagingCenter.Send(this, UpdateGameViewModel.Events.UpdateError, ex.Message);
                    return;
                }
                // This runs only when StartUpdating finished without throwing, because every catch
                // above returns.
                Device.BeginInvokeOnMainThread(() => //hack to lock main thread
                {
                    ProgressTotal = 1;
                    ProgressTotalPercentage = "100%";
                    ProgressSub = 1;
                    ProgressSubPercentage = "100%";
                    CurrentJob = "Up to date!";
                    UpdateCheckResult = UpdateModel.UpdateCheckResultEnum.UpToDate;
                    IsUpdating = false;
                    MessagingCenter.Send(this, UpdateGameViewModel.Events.UpdateCompleted);
                });
                await UpdateCheck();
            });
#pragma warning restore
            CheckForUpdateCommand.Execute(null);
        }

        /// <summary>
        /// Progress callback handed to GameUpdater. Every value is recomputed from one ProgressData
        /// snapshot on the main thread.
        /// </summary>
        void OnUpdateAction(UriPatcher.ProgressData progressData)
        {
            Device.BeginInvokeOnMainThread(() => //hack to lock main thread, this will be called a lot
            {
                UpdateIsAvailable = true;

                var totalBytesToDownload = (progressData.UpdateInformation?.TotalBytesToDownload ?? 0);
                SpeedKBs = progressData.Speed ?? "0 Kb/s";
                CurrentJob = progressData.CurrentFileName;
                CurrentTask = progressData.CurrentTask;
                // Remaining data is the total minus the finished files and the current file's
                // bytes. For example, total 209715200, completed 104857600 and current 52428800
                // leave 52428800 bytes, shown as "50MB".
                RemainingMBytes = string.Format("{0:#,##0}MB", ((totalBytesToDownload - (progressData.CompletedBytes + progressData.CurrentBytes)) / 1024 / 1024));
                // Math.Max keeps the divisor at 1 or more, so a missing or zero total cannot
                // divide by zero. With the numbers above, 157286400 / 209715200 gives 0.75, shown
                // as "75.00%".
                ProgressTotal = ((double)progressData.CompletedBytes + progressData.CurrentBytes) / Math.Max(1,totalBytesToDownload);
                ProgressTotalPercentage = string.Format("{0:0.00}%", 100 * ProgressTotal);
                // CurrentFilePercentage is on a 0 to 100 scale, while the progress bar takes 0 to
                // 1. For example, 42.5 becomes 0.425 and is shown as "42.5%".
                ProgressSub = progressData.CurrentFilePercentage / 100d;
                ProgressSubPercentage = string.Format("{0:##.##}%", progressData.CurrentFilePercentage);
                var time = TimeSpan.FromSeconds(progressData.TimeRemaining);
                // Precision 1 keeps only the largest unit, so 125 seconds is shown as "(~2
                // minutes)".
                TimeRemaining = $"(~{time.Humanize(1, minUnit: Humanizer.Localisation.TimeUnit.Second)})";
            });
        }

        /// <summary>
        /// If construction throws, _updater stays null. UpdateCheck then returns early, and the
        /// constructor's availability check falls back to false.
        /// </summary>
        void CreateUpdater()
        {
            try
            {
                //if we already had an updater, cancel the token used by it (pause the update and close patchLists)
                if (_updater != null)
                {
                    // Cancelling before the updater is dropped stops any update or verification
                    // still running on the old instance.
                    _cancellationTokenSource.Cancel();
                    _updater = null;
                }
                try
                {
                    _updater = new GameUpdater(CreateUpdateSettings(), OnUpdateAction);
                }
                catch (Exception ex) when (!(ex is UriPatcher.InstallDirectoryException))
                {
                    UpdateIsAvailable = false;
                    UpdateCheckResult = UpdateModel.UpdateCheckResultEnum.PatcherException;
                    LastErrorMessage = ex.Message;
                    MessagingCenter.Send(this, UpdateGameViewModel.Events.UpdateError, ex.Message);
                }
            }
            catch (UriPatcher.InstallDirectoryException)
            {
                UpdateIsAvailable = false;
                UpdateCheckResult = UpdateModel.UpdateCheckResultEnum.InvalidPath;
                MessagingCenter.Send(this, UpdateGameViewModel.Events.UpdateError, "Invalid Path");
            }
        }
        /// <summary>
        /// The order matters here. CreateUpdateSettings reads _installationDirectory, so it is set
        /// first, and the running update is cancelled before a new updater replaces the old one.
        /// The check is started but not awaited.
        /// </summary>
        private void OnSettingsSaved(SettingsModel model)
        {
            _installationDirectory = model.InstallationDirectory;
            CancelUpdateCommand.Execute(null);
            CreateUpdater();
            UpdateCheck();
        }
        GameUpdater.Settings CreateUpdateSettings()
        {
            return new GameUpdater.Settings()
            {
                ClientDirectory = _installationDirectory,
                PatchHostUrl = "https://patch.example/Client/",
                PatchHostVanillaUrl = "https://vanilla-patch.example/patch/",
                PatchFileName = "manifest.json.7z",
                PatchFileNameVanilla = "PList.gz",
            };
        }
        /// <summary>
        /// Concurrent callers share one check: while a check is still running, its task is returned
        /// and no second one is started.
        /// </summary>
        Task UpdateCheck()
        {
            //already running task, so return
            if (_updateTask?.IsCompleted == false)
                return _updateTask;
            // The default token means the check itself cannot be cancelled.
            _cancellationToken = default;

            // StartNew with an async lambda returns a task that wraps another task. Unwrap makes
            // _updateTask finish when the whole check ends, not at its first await, which the
            // IsCompleted test above relies on.
            _updateTask = new TaskFactory().StartNew(async () =>
            {
                if (_updater == null)
                    return;
                try
                {
                    UpdateIsAvailable = await _updater.CheckAndReturnIfUpdateAvailable();
                    UpdateCheckResult = UpdateIsAvailable ? UpdateModel.UpdateCheckResultEnum.UpdateRequired : UpdateModel.UpdateCheckResultEnum.UpToDate;
                }
                catch (UriPatcher.InstallDirectoryException)
                {
                    UpdateIsAvailable = false;
                    UpdateCheckResult = UpdateModel.UpdateCheckResultEnum.InvalidPath;
                    MessagingCenter.Send(this, UpdateGameViewModel.Events.UpdateError, "Invalid Path");
                    return;
                }
                catch (Exception ex)
                {
                    UpdateIsAvailable = false;
                    UpdateCheckResult = UpdateModel.UpdateCheckResultEnum.PatcherException;
                    LastErrorMessage = ex.Message;
                    MessagingCenter.Send(this, UpdateGameViewModel.Events.UpdateError, ex.Message);
                    return;
                }
                // Up to date is reported with UpdateCompleted, the same event a finished update
                // sends.
                if (UpdateIsAvailable)
                    MessagingCenter.Send(this, UpdateGameViewModel.Events.UpdateAvailable);
                else
                    MessagingCenter.Send(this, UpdateGameViewModel.Events.UpdateCompleted);
            }, _cancellationToken).Unwrap();
            return _updateTask;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public double ProgressTotal { get; set; }
        public double ProgressSub { get; set; }
        public string CurrentTask { get; set; }
        public string CurrentJob { get; set; }
        public string RemainingMBytes { get; set; }
        public string TimeRemaining { get; set; }
        public string ProgressTotalPercentage { get; set; }
        public string ProgressSubPercentage { get; set; }
        public string SpeedKBs { get; set; }

        public UpdateModel.UpdateCheckResultEnum UpdateCheckResult { get; set; }
        public string LastErrorMessage { get; set; }
        /// <summary>
        /// Turns the last result into status text, and the patcher case includes LastErrorMessage.
        /// Any enum value not listed here shows as "Unchecked".
        /// </summary>
        public string GetCheckResultString
        {
            get
            {
                switch (UpdateCheckResult)
                {
                    case UpdateModel.UpdateCheckResultEnum.UpToDate:
                        return "Up to date";
                    case UpdateModel.UpdateCheckResultEnum.UpdateRequired:
                        return "Update required";
                    case UpdateModel.UpdateCheckResultEnum.InvalidPath:
                        return "Invalid installation directory. Please check settings.";
                    case UpdateModel.UpdateCheckResultEnum.PatcherException:
                        return "Patch server error: " + LastErrorMessage;
                    default:
                        return "Unchecked";
                }
            }
        }
        public bool IsUpdating { get; set; }
        public bool UpdateIsAvailable { get; set; }
        public ICommand CheckForUpdateCommand { get; set; }
        public ICommand CancelUpdateCommand { get; set; }
        public ICommand UpdateCommand { get; set; }
        IGameUpdater _updater;
        string _installationDirectory;
        /// <summary>
        /// The cancellation source is replaced by each update and verify run. CancelUpdateCommand
        /// and CreateUpdater cancel whichever source is current.
        /// </summary>
        System.Threading.CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// This holds the last unwrapped check task, which UpdateCheck uses to detect a check that
        /// is still running.
        /// </summary>
        System.Threading.Tasks.Task _updateTask;
        System.Threading.CancellationToken _cancellationToken;
    }
}
