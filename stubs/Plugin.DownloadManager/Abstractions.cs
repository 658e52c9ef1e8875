// Stand-in for the Plugin.DownloadManager package (not served here): the download file, its status and the manager's interface.
using System.ComponentModel;

namespace Plugin.DownloadManager.Abstractions
{
    public enum DownloadFileStatus
    {
        INITIALIZED,
        PENDING,
        RUNNING,
        PAUSED,
        COMPLETED,
        CANCELED,
        FAILED
    }

    /// <summary>
    /// One download; Status raises PropertyChanged as it moves on.
    /// </summary>
    public interface IDownloadFile : INotifyPropertyChanged
    {
        string Url { get; }

        DownloadFileStatus Status { get; }

        /// <summary>
        /// The local file, set once the download has completed.
        /// </summary>
        string DestinationPathName { get; }
    }

    public interface IDownloadManager
    {
        IDownloadFile CreateDownloadFile(string url);

        void Start(IDownloadFile file, bool mobileNetworkAllowed = true);
    }
}
