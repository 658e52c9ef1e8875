// Stand-in for the Plugin.DownloadManager package (not served here): downloads over HTTP into the downloads folder of the app's data folder.
using System;
using System.ComponentModel;
using System.IO;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Plugin.DownloadManager.Abstractions;

namespace Plugin.DownloadManager
{
    public static class CrossDownloadManager
    {
        private static readonly Lazy<IDownloadManager> current = new Lazy<IDownloadManager>(() => new DownloadManagerImplementation());

        public static IDownloadManager Current => current.Value;
    }

    public class DownloadFile : IDownloadFile
    {
        private volatile DownloadFileStatus status = DownloadFileStatus.INITIALIZED;
        private string destinationPathName;

        public DownloadFile(string url)
        {
            Url = url;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string Url { get; }

        public DownloadFileStatus Status
        {
            get => status;
            set
            {
                status = value;
                OnPropertyChanged();
            }
        }

        public string DestinationPathName
        {
            get => destinationPathName;
            set
            {
                destinationPathName = value;
                OnPropertyChanged();
            }
        }

        private void OnPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }

    public class DownloadManagerImplementation : IDownloadManager
    {
        private static readonly HttpClient client = new HttpClient();

        /// <summary>
        /// LANDEVEL_DATA (or the LandeVel folder in local application data), subfolder downloads.
        /// </summary>
        public static string DownloadFolder
        {
            get
            {
                var folder = Environment.GetEnvironmentVariable("LANDEVEL_DATA");
                if (string.IsNullOrWhiteSpace(folder))
                    folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "LandeVel");
                return Path.Combine(folder, "downloads");
            }
        }

        public IDownloadFile CreateDownloadFile(string url) => new DownloadFile(url);

        /// <summary>
        /// Returns at once; the download runs in the background. This machine has no mobile
        /// network, so mobileNetworkAllowed changes nothing.
        /// </summary>
        public void Start(IDownloadFile file, bool mobileNetworkAllowed = true)
        {
            var download = (DownloadFile)file;
            download.Status = DownloadFileStatus.RUNNING;
            Task.Run(() => Download(download));
        }

        private static async Task Download(DownloadFile file)
        {
            try
            {
                var path = Path.Combine(DownloadFolder, FileName(file.Url));
                Directory.CreateDirectory(DownloadFolder);

                using (var response = await client.GetAsync(file.Url, HttpCompletionOption.ResponseHeadersRead))
                {
                    response.EnsureSuccessStatusCode();
                    var temp = path + ".part";
                    using (var output = File.Create(temp))
                    {
                        // This stub copies the whole body in one call and raises no progress while
                        // it runs; only Status and DestinationPathName change, at the end. The
                        // Plugin.DownloadManager package reports TotalBytesWritten and
                        // TotalBytesExpected as the download goes on.
                        await response.Content.CopyToAsync(output);
                    }
                    if (File.Exists(path))
                        File.Delete(path);
                    File.Move(temp, path);
                }

                file.DestinationPathName = path;
                file.Status = DownloadFileStatus.COMPLETED;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine($"[download] failed {file.Url}: {ex.Message}");
                file.Status = DownloadFileStatus.FAILED;
            }
        }

        /// <summary>
        /// The url's own file name behind a short hash of the url, so equal names from different
        /// urls do not collide.
        /// </summary>
        private static string FileName(string url)
        {
            string hash;
            using (var md5 = MD5.Create())
            {
                hash = BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(url))).Replace("-", "").Substring(0, 8).ToLowerInvariant();
            }
            var name = Path.GetFileName(new Uri(url).LocalPath);
            return string.IsNullOrEmpty(name) ? hash : hash + "_" + name;
        }
    }
}
