/*
 * Queues posts for offline reading and downloads them one at a time on a background thread.
 * AddToDownload appends a post and, when it is the only one queued, starts the loop in
 * DownloadPost; posts added later join the running loop. The loop fetches each queued post again
 * from the API by its hash. It makes the post's image, content and, for podcast posts, audio file
 * local, then saves the post to the local database. The queue's hashes are kept in
 * AppSettings.DownloadQueue so ContinuePendingDownload can resume them after a restart, and
 * progress, completion and failure are shown as local notifications.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BurgerMonkeys.Tools;
using Microsoft.AppCenter.Crashes;
using MonkeyTools.Helpers;
using Plugin.DownloadManager;
using Plugin.DownloadManager.Abstractions;
using Plugin.LocalNotification;
using LandeVel.Enums;
using LandeVel.Helpers;
using LandeVel.Models;
using LandeVel.Resources;

namespace LandeVel.Services
{
    /// <summary>
    /// Download only one post per time
    /// </summary>
    public class DownloaderService
    {
        /// <summary>
        /// The podcast file being fetched: DownloadPodcast sets it and IsDownloading polls its
        /// status, so the single instance tracks one podcast download at a time.
        /// </summary>
        public IDownloadFile? File;
        private static DownloaderService? _instance;

        public static List<Post> DownloadQueue { get; set; }
        /// <summary>
        /// Built from DownloadedQueue, not DownloadQueue: these are the hashes of posts already
        /// saved in the current run, and the list is empty again once the run ends.
        /// </summary>
        public static List<string> HashesInDownload => DownloadedQueue.Select(d => d.Hash).ToList();
        public static List<Post> DownloadedQueue { get; set; }
        public static List<Post> FailedDownloadQueue { get; set; }
        /// <summary>
        /// Index into DownloadQueue of the post the loop is working on. It is reset to 0 when each
        /// run starts and is also shown in the progress notification.
        /// </summary>
        public static int DownloadPosition { get; set; } = 0;
        /// <summary>
        /// Taken by AddToDownload and by the loop wherever it reads or empties the queues, as the
        /// loop runs on another thread.
        /// </summary>
        private static readonly object queueLock = new object();

        public static DownloaderService Instance
        {
            get
            {
                return _instance ??= new DownloaderService();
            }
        }

        /// <summary>
        /// The queues are static but are created here, so Instance must be read before any of them
        /// is used.
        /// </summary>
        private DownloaderService()
        {
            DownloadedQueue = new List<Post>();
            DownloadQueue = new List<Post>();
            FailedDownloadQueue = new List<Post>();
        }

        public void AddToDownload(Post post)
        {
            lock (queueLock)
            {
                // A hash that is already queued is ignored, so adding the same post twice has no
                // effect.
                if (!DownloadQueue.Any(p => p.Hash == post.Hash))
                {
                    DownloadQueue.Add(post);
                    // The setting is rewritten with every queued hash on each add, so a restart
                    // can resume the whole queue.
                    AppSettings.DownloadQueue = DownloadQueue?.Select(d => d.Hash).ToArray().ArrayStringToString();

                    // A count of 1 means no loop is running, because the loop empties the queue
                    // under this same lock when it ends. A second post therefore finds the loop
                    // still active and only updates the progress count.
                    if (DownloadQueue.Count == 1)
                    {
                        DownloadPost();
                        return;
                    }

                    ShowDownloadNotification();
                }
            }
        }

        public void ContinuePendingDownload()
        {
            using var conn = App.GetConnection();
            var unitOfWork = new UnitOfWork(conn);

            // A post not stored here (opened from a search, say) is queued by its hash alone: the
            // loop fetches each post from the API anyway.
            var stored = unitOfWork.PostRepository.GetPostsByHashes(AppSettings.DownloadQueue);
            // The stored order is kept, so the loop resumes the posts in the order they were
            // queued.
            AppSettings.DownloadQueue.Split(',').ToList()
                .ForEach(h => DownloadQueue.Add(stored.FirstOrDefault(p => p.Hash == h) ?? new Post { Hash = h }));

            DownloadPost();
        }

        private async void DownloadPost()
        {
            try
            {
                // Task.Run moves the loop off the caller's thread. Because the method is async
                // void, AddToDownload returns at this await while still holding its lock, and
                // errors from the loop reach only the catch below.
                await Task.Run(async () =>
                {
                    DownloadPosition = 0;
                    bool pending;
                    do
                    {
                        ShowDownloadNotification();

                        Post queuedPost;
                        lock (queueLock)
                            queuedPost = DownloadQueue[DownloadPosition];
                        if (!string.IsNullOrWhiteSpace(queuedPost.Hash))
                        {
                            var result = false;
                            // The loop fetches the post fresh from the API instead of using the
                            // queued object, and a null result counts as a failure.
                            var post = await new ApiSyncService(null).GetPost(queuedPost.Hash);
                            if (post != null)
                            {
                                result = await DownloadPost(post);
                            }

                            if (result)
                            {
                                lock (queueLock)
                                {
                                    DownloadedQueue.Add(queuedPost);

                                    var downloaded = DownloadedQueue.Select(dd => dd.Hash).ToList();
                                    // Only successes are subtracted, so failed hashes stay in the
                                    // setting until the run ends. When nothing is left, the
                                    // setting is kept here and is cleared by the end-of-run block.
                                    var pendingDownload = DownloadQueue.Where(s => !downloaded.Contains(s.Hash)).ToList();

                                    if (pendingDownload.Any())
                                    {
                                        AppSettings.DownloadQueue = pendingDownload?.Select(d => d.Hash).ToArray().ArrayStringToString();
                                    }
                                }
                            }
                            else
                            {
                                // A failed post is not retried in this run, and each failure
                                // refreshes notification 1004 with every title that has failed so
                                // far.
                                FailedDownloadQueue.Add(queuedPost);
                                ShowFailedDownloadNotification();
                            }

                            DownloadPosition++;
                        }
                        else
                        {
                            // A post without a hash can't be fetched: it counts as failed, and the
                            // loop moves on.
                            FailedDownloadQueue.Add(queuedPost);
                            DownloadPosition++;
                        }

                        // The end is decided under the lock AddToDownload takes, so a post queued
                        // meanwhile either joins this run or finds the queue empty and starts the next.
                        lock (queueLock)
                        {
                            // For example, with three posts queued, one saved and one failed, 3 >
                            // 2 keeps the loop going at position 2; after the third post, 3 > 3 is
                            // false and the run ends.
                            pending = DownloadQueue.Count > DownloadedQueue.Count + FailedDownloadQueue.Count;
                            if (!pending)
                            {
                                ClearDownloadNotification();
                                // This uses the same id 1003 right after the cancel, so the
                                // finished message takes the progress notification's place. It
                                // must run before DownloadedQueue is cleared, since it reads that
                                // queue's count.
                                ShowDownloadedNotification();
                                DownloadedQueue.Clear();
                                DownloadQueue.Clear();
                                AppSettings.DownloadQueue = string.Empty;
                                FailedDownloadQueue.Clear();
                            }
                        }
                    }
                    while (pending);

                    await Task.Delay(800);
                });
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                // The run ends here: the queues are emptied so the next post queued starts a new
                // loop; AppSettings.DownloadQueue keeps the posts left for the next start.
                ClearDownloadNotification();
                lock (queueLock)
                {
                    DownloadedQueue.Clear();
                    DownloadQueue.Clear();
                    FailedDownloadQueue.Clear();
                }
            }
        }

        private void ShowDownloadNotification()
        {
            // For example, at position 0 with three posts queued, the description reads the
            // downloading text followed by "1/3".
            var notification = new NotificationRequest
            {
                NotificationId = 1003,
                Title = DownloadQueue.Count == 1 ? AppResources.DownloadingPost : AppResources.DownloadingPosts,
                Description = $"{AppResources.DownloadingPost} {DownloadPosition + 1}/{DownloadQueue.Count}"
            };

            NotificationCenter.Current.Show(notification);
        }

        private void ClearDownloadNotification()
        {
            NotificationCenter.Current.Cancel(1003);
        }

        private void ShowDownloadedNotification()
        {
            // One post gives the singular text; five posts give "5" followed by the lower-cased
            // plural.
            var notification = new NotificationRequest
            {
                NotificationId = 1003,
                Title = DownloadedQueue.Count == 1 ? AppResources.DownloadedPost : AppResources.DownloadedPosts,
                Description = DownloadedQueue.Count == 1 ? $"1 {AppResources.DownloadedPost.ToLower()}" : $"{DownloadedQueue.Count} {AppResources.DownloadedPosts.ToLower()}"
            };

            NotificationCenter.Current.Show(notification);
        }

        private void ShowFailedDownloadNotification()
        {
            // It has its own id, 1004, so it stays next to the progress notification. With several
            // failures, the titles are joined one per line.
            var notification = new NotificationRequest
            {
                NotificationId = 1004,
                Title = AppResources.DownloadFailed,
                Description = FailedDownloadQueue.Count == 1 ? FailedDownloadQueue[0].Title : FailedDownloadQueue.Concat(p => p.Title, Environment.NewLine)
            };

            NotificationCenter.Current.Show(notification);
        }

        /// <summary>
        /// Changes the given post in place, swapping its remote image, content and podcast for
        /// local versions, then saves it. It returns false on null, a failed save or any exception,
        /// and returns true only after the download date and the preference entry are recorded.
        /// </summary>
        public async Task<bool> DownloadPost(Post? post)
        {
            try
            {
                if (post == null) return false;

                post.Image = Helpers.Util.ConvertWebImageToBase64(post.Image);
                var content = await Helpers.Util.ConvertWebContentInLocalContent(post.Content);
                post.Content = content;

                // Only posts of this blog have an audio file to fetch.
                if (post.BlogId == EBlogs.QUALICAST)
                {
                    post.Podcast = await DownloadPodcast(post);
                }

                using var conn = App.GetConnection();
                var unitOfWork = new UnitOfWork(conn);

                if (!unitOfWork.PostRepository.SavePost(post))
                {
                    return false;
                }

                // The download date is recorded only after a successful save, so a failed save
                // leaves no date behind.
                new UserActionService(conn).SetDateDownloaded(post.Hash, DateTimeOffset.UtcNow);
                Preferences.AddPostInDownload(post.Hash);

                return true;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                return false;
            }
        }

        private async Task<string?> DownloadPodcast(Post? post)
        {
            try
            {
                // The static flag is set back to true before each download because the previous
                // poll left it false, and without this the loop below would not run.
                isDownloading = true;
                // Only an address containing "http" is downloaded; a null value or anything else,
                // such as a path stored by an earlier download, is returned unchanged.
                if (post?.Podcast != null && post.Podcast.Contains("http"))
                {
                    File = CrossDownloadManager.Current.CreateDownloadFile(post.Podcast);
                }
                else
                {
                    return post?.Podcast;
                }

                // The loop polls File's status without pausing until it reaches a final state. An
                // unknown status throws from IsDownloading and ends in the catch below.
                await Task.Run(() =>
                {
                    CrossDownloadManager.Current.Start(File, App.IsConnected);
                    while (isDownloading)
                    {
                        isDownloading = IsDownloading(File);
                    };
                });

                // The local path replaces the remote address in post.Podcast only when the file
                // is complete; a failed or canceled download keeps the remote address.
                return File.Status == DownloadFileStatus.COMPLETED ? File.DestinationPathName : post.Podcast;
            }
            catch (Exception ex)
            {
                // Any error leaves the post's podcast value as it was.
                Console.WriteLine(ex.Message);
                return post?.Podcast;
            }
        }

        /// <summary>
        /// Reads the File field's status: initialized, pending, running and paused count as still
        /// downloading, so a paused file keeps the polling loop waiting, while completed, failed
        /// and canceled count as done.
        /// </summary>
        private bool IsDownloading(IDownloadFile file)
        {
            if (File == null)
                return false;

            switch (File.Status)
            {
                case DownloadFileStatus.INITIALIZED:
                case DownloadFileStatus.PENDING:
                case DownloadFileStatus.RUNNING:
                case DownloadFileStatus.PAUSED:

                    return true;

                case DownloadFileStatus.COMPLETED:
                case DownloadFileStatus.FAILED:
                case DownloadFileStatus.CANCELED:

                    return false;

                default:

                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// This static flag is the polling loop's condition and is shared by every caller.
        /// DownloadPodcast sets it to true, and the loop then sets it from IsDownloading.
        /// </summary>
        public static bool isDownloading = true;
    }
}
