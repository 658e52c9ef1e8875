// Stand-in for the device calls of Xamarin.Essentials that the app makes (the served build throws off the phone): Connectivity, Share, Browser, MediaPicker.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum NetworkAccess
    {
        Unknown,
        None,
        Local,
        ConstrainedInternet,
        Internet
    }

    public static class Connectivity
    {
        /// <summary>
        /// Internet unless the host says the phone went offline.
        /// </summary>
        public static NetworkAccess NetworkAccess { get; set; } = NetworkAccess.Internet;
    }

    public class ShareTextRequest
    {
        public string Uri { get; set; }

        public string Title { get; set; }

        public string Text { get; set; }
    }

    public static class Share
    {
        public static Task RequestAsync(ShareTextRequest request)
        {
            Console.WriteLine($"[share] {request.Title} {request.Uri ?? request.Text}");
            return Task.CompletedTask;
        }
    }

    public static class Browser
    {
        public static Task OpenAsync(string uri)
        {
            Console.WriteLine($"[browser] {uri}");
            return Task.CompletedTask;
        }
    }

    public class FileResult
    {
        public FileResult(string fullPath)
        {
            FullPath = fullPath;
        }

        public string FullPath { get; }

        public Task<Stream> OpenReadAsync() => Task.FromResult<Stream>(File.OpenRead(FullPath));
    }

    public static class MediaPicker
    {
        /// <summary>
        /// The photo the user picks next; null means the user cancels.
        /// </summary>
        public static string PhotoPath { get; set; }

        public static Task<FileResult> PickPhotoAsync()
        {
            if (string.IsNullOrEmpty(PhotoPath))
            {
                Console.WriteLine("[picker] cancelled");
                return Task.FromResult<FileResult>(null);
            }
            Console.WriteLine($"[picker] {PhotoPath}");
            return Task.FromResult(new FileResult(PhotoPath));
        }
    }
}
