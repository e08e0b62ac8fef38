// Stand-in for the maker's NLInfoTools library (NLInfoToolsLib.Helpers.FileUpdater and
// FileUpdaterProgressDownload), which can't be had here; written from its callers. Downloads the
// IP-location database over HTTP to a temporary file, with progress events.
using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using NLInfoTools;

namespace NLInfoToolsLib.Helpers
{
    public class FileUpdaterProgressDownload : EventArgs
    {
        public FileUpdaterProgressDownload(long downloadedSize, long totalSize)
        {
            DownloadedSize = downloadedSize;
            TotalSize = totalSize;
        }

        public long DownloadedSize { get; }

        /// <summary>
        /// The full size of the file; never 0 (progress is reported only when the size is known).
        /// </summary>
        public long TotalSize { get; }
    }

    public class FileUpdater
    {
        static readonly HttpClient _http = new HttpClient();

        readonly string _remotePath;
        Ip2LocVersions _versions;
        SynchronizationContext _synCtx;
        int _running;

        /// <summary>
        /// remotePath is the URL of the file to download. targetFolder is where the installed
        /// database lives; installing it there from TempPathFile is the service's job.
        /// </summary>
        public FileUpdater(string targetFolder, string remotePath)
        {
            _remotePath = remotePath;
        }

        /// <summary>
        /// Raised when a download that started ends, on the synchronization context that started
        /// it; FileDownloaded and LastError tell how it went.
        /// </summary>
        public event EventHandler OnDownloadCompleted;

        /// <summary>
        /// Raised as the file comes in, when its size is known.
        /// </summary>
        public event EventHandler<FileUpdaterProgressDownload> OnDownloadProgress;

        /// <summary>
        /// The failure of the last download: an exception whose InnerException is the cause.
        /// </summary>
        public Exception LastError { get; private set; }

        public bool FileDownloaded { get; private set; }

        /// <summary>
        /// The downloaded file (in the temporary folder).
        /// </summary>
        public string TempPathFile { get; private set; }

        /// <summary>
        /// Takes the versions the download is for; the remote version names the temporary file.
        /// </summary>
        public void Init(Ip2LocVersions versions)
        {
            _versions = versions;
        }

        /// <summary>
        /// Starts the download in the background and gives true; gives false, with LastError set,
        /// when it cannot start.
        /// </summary>
        public bool DownloadFileAsync()
        {
            if (Interlocked.CompareExchange(ref _running, 1, 0) != 0)
            {
                LastError = new InvalidOperationException("The download cannot start.",
                    new InvalidOperationException("A download is already in progress."));
                return false;
            }

            Uri uri;
            try
            {
                uri = new Uri(_remotePath, UriKind.Absolute);
                if (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)
                    throw new NotSupportedException("Only http and https downloads are supported: " + _remotePath);
                TempPathFile = Path.Combine(Path.GetTempPath(), TempFileName(uri));
            }
            catch (Exception ex)
            {
                LastError = new InvalidOperationException("The download cannot start.", ex);
                Interlocked.Exchange(ref _running, 0);
                return false;
            }

            LastError = null;
            FileDownloaded = false;
            _synCtx = SynchronizationContext.Current;
            Task.Run(() => DownloadAsync(uri, TempPathFile));
            return true;
        }

        string TempFileName(Uri uri)
        {
            var name = Path.GetFileName(uri.LocalPath);
            if (string.IsNullOrEmpty(name))
                name = "ip2location.db";
            var version = _versions?.Remote?.Version?.Version;
            if (version != null)
                name = Path.GetFileNameWithoutExtension(name) + "-" + version + Path.GetExtension(name);
            return name + ".download";
        }

        async Task DownloadAsync(Uri uri, string path)
        {
            try
            {
                using (var response = await _http.GetAsync(uri, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false))
                {
                    response.EnsureSuccessStatusCode();
                    long total = response.Content.Headers.ContentLength ?? 0;

                    using (var input = await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
                    using (var output = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None))
                    {
                        var buffer = new byte[81920];
                        long done = 0;
                        int read;
                        while ((read = await input.ReadAsync(buffer, 0, buffer.Length).ConfigureAwait(false)) > 0)
                        {
                            await output.WriteAsync(buffer, 0, read).ConfigureAwait(false);
                            done += read;
                            if (total > 0)
                            {
                                var args = new FileUpdaterProgressDownload(done, total);
                                Raise(() => OnDownloadProgress?.Invoke(this, args));
                            }
                        }
                    }
                }
                FileDownloaded = true;
            }
            catch (Exception ex)
            {
                FileDownloaded = false;
                LastError = new InvalidOperationException("The download failed: " + uri, ex);
                try { File.Delete(path); } catch (Exception) { }
            }
            finally
            {
                Interlocked.Exchange(ref _running, 0);
            }

            Raise(() => OnDownloadCompleted?.Invoke(this, EventArgs.Empty));
        }

        void Raise(Action action)
        {
            if (_synCtx != null)
                _synCtx.Post(_ => action(), null);
            else
                action();
        }
    }
}
