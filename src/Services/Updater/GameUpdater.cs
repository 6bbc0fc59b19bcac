/*
 * Drives two UriPatcher instances over the same client directory, one per patch list, sharing one
 * progress callback. Each check or update first fetches both lists and drops vanilla entries whose
 * names also appear in the main list. It then compares the remaining entries with the disk. An
 * update downloads the main files before the vanilla ones under a single progress total.
 * _updateAvailable holds the last answer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Launcher.Services.Updater
{
    /// <summary>
    /// Patches the client directory from two lists; where both name a file, the PatchHostUrl
    /// list's entry wins.
    /// </summary>
    public class GameUpdater : IGameUpdater
    {
        public class Settings
        {
            public string ClientDirectory { get; set; }
            public string PatchHostUrl { get; set; }
            public string PatchHostVanillaUrl { get; set; }
            public string PatchFileName { get; set; }
            public string PatchFileNameVanilla { get; set; }
        }

        readonly UriPatcher _patcher;
        readonly UriPatcher _vanillaPatcher;
        bool _updateAvailable;

        public GameUpdater(Settings settings, Action<UriPatcher.ProgressData> onProgress)
        {
            _patcher = new UriPatcher(settings.ClientDirectory, settings.PatchHostUrl, settings.PatchFileName, onProgress);
            _vanillaPatcher = new UriPatcher(settings.ClientDirectory, settings.PatchHostVanillaUrl, settings.PatchFileNameVanilla, onProgress);
        }

        public bool IsUpdateAvailable() => _updateAvailable;

        public async Task<bool> CheckAndReturnIfUpdateAvailable()
        {
            var (main, vanilla) = await FindOutdated(false, CancellationToken.None);
            // Counts outdated files from both lists by existence and size only, so a check never
            // hashes local files.
            _updateAvailable = main.Count + vanilla.Count > 0;
            return _updateAvailable;
        }

        public Task StartUpdating(CancellationToken token) => Update(false, token);

        public Task Verify(CancellationToken token) => Update(true, token);

        async Task Update(bool compareHashes, CancellationToken token)
        {
            var (main, vanilla) = await FindOutdated(compareHashes, token);
            // One progress object spans both downloads, so its total covers every outdated file
            // and the vanilla pass continues from the main pass's completed bytes.
            var progress = UriPatcher.NewProgress(main.Concat(vanilla));
            await _patcher.Download(main, progress, token);
            await _vanillaPatcher.Download(vanilla, progress, token);
            // Reached only when both downloads finish; an exception or cancellation leaves the
            // flag as it was.
            _updateAvailable = false;
        }

        async Task<(List<UriPatcher.PatchEntry>, List<UriPatcher.PatchEntry>)> FindOutdated(bool compareHashes, CancellationToken token)
        {
            var main = await _patcher.GetPatchList(token);
            var vanilla = await _vanillaPatcher.GetPatchList(token);
            // Matching ignores case, so a vanilla entry named data/A.bin is skipped when the main
            // list has Data/a.bin.
            var names = new HashSet<string>(main.Select(e => e.Name), StringComparer.OrdinalIgnoreCase);
            return (_patcher.FindOutdated(main, compareHashes),
                _vanillaPatcher.FindOutdated(vanilla.Where(e => !names.Contains(e.Name)), compareHashes));
        }
    }
}
