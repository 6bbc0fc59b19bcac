/*
 * Each instance serves one directory and one list URL. GetPatchList downloads and unpacks the
 * list, FindOutdated compares its entries with files on disk, and Download fetches the chosen
 * entries, reporting through the constructor's callback. NewProgress builds the ProgressData that
 * Download mutates; passing one ProgressData to several Download calls, even on different
 * instances, keeps one running total. GetPatchList, FindOutdated and Download each throw
 * InstallDirectoryException first when the target directory is missing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using SharpCompress.Archives.SevenZip;

namespace Launcher.Services.Updater
{
    /// <summary>
    /// Keeps one directory current from one patch list: a JSON array of {Name, Size, Hash} either
    /// in a 7z archive as manifest.json, or gzip-compressed (a name ending in .gz). Files are
    /// fetched from the list's folder URL + Name.
    /// </summary>
    public class UriPatcher
    {
        public class InstallDirectoryException : Exception
        {
            public InstallDirectoryException(string directory) : base($"Installation directory '{directory}' does not exist.") { }
        }

        /// <summary>
        /// One list entry: Name is a path relative to both the directory and BaseUrl and may use /
        /// as separator, Size is in bytes, and Hash is hexadecimal MD5 in any case.
        /// </summary>
        public class PatchEntry
        {
            public string Name { get; set; }
            public long Size { get; set; }
            public string Hash { get; set; }
        }

        public class UpdateInformation
        {
            public long TotalBytesToDownload { get; set; }
        }

        /// <summary>
        /// Shared between Download and the callback: CompletedBytes counts finished files,
        /// CurrentBytes the file in flight, and TimeRemaining is in seconds. The same instance is
        /// passed to every callback and keeps changing afterwards.
        /// </summary>
        public class ProgressData
        {
            public UpdateInformation UpdateInformation { get; set; }
            public long CompletedBytes { get; set; }
            public long CurrentBytes { get; set; }
            public string CurrentFileName { get; set; }
            public string CurrentTask { get; set; }
            public double CurrentFilePercentage { get; set; }
            public string Speed { get; set; }
            public double TimeRemaining { get; set; }
        }

        readonly HttpClient _http = new HttpClient();
        readonly Action<ProgressData> _onProgress;

        public string TargetDirectory { get; }
        public string BaseUrl { get; }
        public string ListFileName { get; }

        public UriPatcher(string targetDirectory, string baseUrl, string listFileName, Action<ProgressData> onProgress)
        {
            TargetDirectory = targetDirectory;
            BaseUrl = baseUrl;
            ListFileName = listFileName;
            _onProgress = onProgress;
        }

        public async Task<List<PatchEntry>> GetPatchList(CancellationToken token)
        {
            CheckDirectory();
            // BaseUrl and ListFileName are simply joined, so BaseUrl needs its trailing slash; a
            // base ending .../Launcher with list x.gz would request .../Launcherx.gz.
            using (var response = await _http.GetAsync(BaseUrl + ListFileName, token))
            {
                response.EnsureSuccessStatusCode();
                var data = await response.Content.ReadAsByteArrayAsync();
                return JsonConvert.DeserializeObject<List<PatchEntry>>(ReadList(data));
            }
        }

        string ReadList(byte[] data)
        {
            using (var stream = new MemoryStream(data))
            {
                // The list's file name, not its content, picks the format: a name ending .gz in
                // any case is read as gzip text, anything else as a 7z archive.
                if (ListFileName.EndsWith(".gz", StringComparison.OrdinalIgnoreCase))
                {
                    using (var reader = new StreamReader(new GZipStream(stream, CompressionMode.Decompress)))
                        return reader.ReadToEnd();
                }
                // First throws InvalidOperationException when the archive has no entry keyed
                // exactly manifest.json.
                using (var archive = SevenZipArchive.Open(stream))
                using (var reader = new StreamReader(archive.Entries.First(e => e.Key == "manifest.json").OpenEntryStream()))
                    return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// The entries whose file is missing or has another size, or with compareHashes also
        /// another MD5.
        /// </summary>
        public List<PatchEntry> FindOutdated(IEnumerable<PatchEntry> list, bool compareHashes)
        {
            CheckDirectory();
            return list.Where(entry =>
            {
                var file = new FileInfo(LocalPath(entry));
                // A missing file or a size mismatch marks the entry at once; the hash is computed
                // only when sizes match and compareHashes is set.
                if (!file.Exists || file.Length != entry.Size)
                    return true;
                // Md5 yields lowercase hex, so list hashes written in upper case still match.
                return compareHashes && !string.Equals(Md5(file.FullName), entry.Hash, StringComparison.OrdinalIgnoreCase);
            }).ToList();
        }

        /// <summary>
        /// Progress that starts at nothing done out of the entries' total size.
        /// </summary>
        public static ProgressData NewProgress(IEnumerable<PatchEntry> entries) => new ProgressData
        {
            UpdateInformation = new UpdateInformation { TotalBytesToDownload = entries.Sum(e => e.Size) }
        };

        /// <summary>
        /// Fetches each entry into a temporary file, then moves it into place. Progress carries on
        /// from what the given ProgressData already counts.
        /// </summary>
        public async Task Download(IEnumerable<PatchEntry> entries, ProgressData progress, CancellationToken token)
        {
            CheckDirectory();
            var watch = Stopwatch.StartNew();
            // Speed is measured from this call's start, so bytes already counted by an earlier
            // Download sharing this progress don't inflate it.
            var startBytes = progress.CompletedBytes;
            var lastReport = TimeSpan.Zero;
            var buffer = new byte[81920];
            foreach (var entry in entries)
            {
                token.ThrowIfCancellationRequested();
                progress.CurrentFileName = entry.Name;
                progress.CurrentTask = "Downloading";
                progress.CurrentBytes = 0;
                progress.CurrentFilePercentage = 0;
                // Each file lands in a fresh temporary file first, so an interrupted download
                // never leaves a partial file at the target path, and the old file stays until the
                // move.
                var temp = Path.GetTempFileName();
                try
                {
                    using (var response = await _http.GetAsync(BaseUrl + entry.Name, HttpCompletionOption.ResponseHeadersRead, token))
                    {
                        response.EnsureSuccessStatusCode();
                        using (var source = await response.Content.ReadAsStreamAsync())
                        using (var target = File.Create(temp))
                        {
                            int read;
                            while ((read = await source.ReadAsync(buffer, 0, buffer.Length, token)) > 0)
                            {
                                await target.WriteAsync(buffer, 0, read, token);
                                progress.CurrentBytes += read;
                                // Limits callbacks during a file to at most about one per 100 ms.
                                if (watch.Elapsed - lastReport > TimeSpan.FromMilliseconds(100))
                                {
                                    lastReport = watch.Elapsed;
                                    Report(progress, entry, startBytes, watch.Elapsed);
                                }
                            }
                        }
                    }
                    var path = LocalPath(entry);
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    // File.Move refuses an existing destination, so the old file is removed first;
                    // the target path is briefly absent between delete and move.
                    if (File.Exists(path))
                        File.Delete(path);
                    File.Move(temp, path);
                }
                finally
                {
                    // Removes the temporary file when the download or the move failed; after a
                    // successful move it no longer exists.
                    if (File.Exists(temp))
                        File.Delete(temp);
                }
                // A final report per file, so a file that finished within 100 ms of the last
                // report still shows its full count.
                Report(progress, entry, startBytes, watch.Elapsed);
                progress.CompletedBytes += progress.CurrentBytes;
                progress.CurrentBytes = 0;
            }
        }

        void Report(ProgressData progress, PatchEntry entry, long startBytes, TimeSpan elapsed)
        {
            // Example: 1000 completed, 500 current, startBytes 0 and 2 s elapsed give 750 B/s,
            // shown as 1 KB/s; a 1000-byte entry is then at 50%, and of 4000 total bytes 2500
            // remain, about 3.3 s.
            var done = progress.CompletedBytes + progress.CurrentBytes;
            var bytesPerSecond = (done - startBytes) / Math.Max(0.001, elapsed.TotalSeconds);
            progress.CurrentFilePercentage = 100d * progress.CurrentBytes / Math.Max(1, entry.Size);
            progress.Speed = $"{bytesPerSecond / 1024:0} KB/s";
            // Remaining bytes are clamped at zero when downloads exceed the listed sizes, and with
            // no measured speed the estimate is 0.
            progress.TimeRemaining = bytesPerSecond > 0 ? Math.Max(0, progress.UpdateInformation.TotalBytesToDownload - done) / bytesPerSecond : 0;
            _onProgress?.Invoke(progress);
        }

        /// <summary>
        /// Turns / in a list name into this platform's separator, so Data/map.bin becomes
        /// Data\map.bin under the directory on Windows.
        /// </summary>
        string LocalPath(PatchEntry entry) => Path.Combine(TargetDirectory, entry.Name.Replace('/', Path.DirectorySeparatorChar));

        void CheckDirectory()
        {
            if (!Directory.Exists(TargetDirectory))
                throw new InstallDirectoryException(TargetDirectory);
        }

        static string Md5(string path)
        {
            using (var md5 = MD5.Create())
            using (var stream = File.OpenRead(path))
                return string.Concat(md5.ComputeHash(stream).Select(b => b.ToString("x2")));
        }
    }
}
