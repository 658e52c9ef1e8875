/*
 * Checks offline downloads of articles and podcasts. It covers the on-screen flow, the
 * notifications printed while DownloaderService works through its queue, and what the local post
 * table and the download markers in Preferences and AppSettings hold afterwards. Stored reads a
 * post by hash through PostService on a new connection. Tests that change network access or files
 * restore them in finally blocks, so later tests get a working phone.
 */
using System;
using System.IO;
using LandeVel.Helpers;
using LandeVel.Host;
using LandeVel.Models;
using LandeVel.Services;
using Xamarin.Essentials;
using Xunit;

namespace LandeVel.Tests
{
    public class DownloadTests
    {
        static Post Stored(string hash)
        {
            using var conn = App.GetConnection();
            return new PostService(conn).GetByHash(hash);
        }

        [Fact]
        public void DownloadedArticleIsStoredWithLocalImagesAndOpensOffline()
        {
            var phone = Phones.SignedIn("t2-download@example.com");
            var printed = Phones.Printed.Length;
            Phones.Past(phone, "tap Diagrama de Ishikawa", "tap dots", "answer Baixar");

            // Downloading a single post prints a progress notification and a completion
            // notification, both with id 1003 and counted as 1/1.
            Assert.Contains("[notification] 1003 Baixando postagem: Baixando postagem 1/1", Phones.Printed.Substring(printed));
            Assert.Contains("[notification] 1003 Postagem baixada: 1 postagem baixada", Phones.Printed.Substring(printed));
            var post = Stored("b3p01");
            Assert.True(Preferences.IsDownloaded("b3p01"));
            // The stored article is self-contained: the image is Base64 data, images in the
            // content are data URIs, and no http address remains.
            Assert.NotEmpty(Convert.FromBase64String(post.Image));
            Assert.Contains("src=\"data:image/png;base64,", post.Content);
            Assert.DoesNotContain("http", post.Content);

            try
            {
                // Offline, the Downloads list counts the post and its reader still opens from
                // local data.
                Assert.Contains("Downloads | 1 posts", Phones.Past(phone, "back", "offline", "tab Minhas listas"));
                Assert.Contains("Diagrama de Ishikawa", phone.Do("tap Downloads"));
                var reader = phone.Do("tap 1");
                Assert.Contains("PostReaderPage", reader);
                Assert.Contains("Reúna a equipe", reader);
            }
            finally
            {
                // Network access is restored even when an assertion fails.
                phone.Do("online");
            }
        }

        [Fact]
        public void DownloadedPodcastPlaysFromTheSavedFile()
        {
            var phone = Phones.SignedIn("t2-podcast@example.com");
            // Where the file can't be saved, the episode keeps its web address.
            var downloads = Path.Combine(Phone.DefaultDataFolder, "downloads");
            // A plain file at the downloads path blocks saving into a folder of that name, and the
            // file is deleted before the next download.
            File.WriteAllText(downloads, "");
            Phones.Past(phone, "tap Podcasts", "tap 3", "tap BAIXAR");
            Assert.StartsWith("http", Stored("b2p03").Podcast);
            File.Delete(downloads);

            Phones.Past(phone, "back", "tap 2", "tap BAIXAR");

            // After a successful download, Podcast holds the local file path, and playing the
            // episode prints that same path.
            var file = Stored("b2p02").Podcast;
            Assert.True(Preferences.IsDownloaded("b2p02"));
            Assert.True(File.Exists(file), file);
            phone.Do("tap REPRODUZIR");
            Assert.Contains("[player] play " + file, Phones.Printed);
        }

        [Fact]
        public void PostsQueuedWhileADownloadRunsJoinItOnceAndAreCounted()
        {
            var phone = Phones.SignedIn("t2-queue@example.com");
            var printed = Phones.Printed.Length;
            var first = Stored("b3p01");
            var second = Stored("b1p02");

            // The same post added twice is downloaded once: the counts read 1/2 and 2/2, and each
            // hash appears once in DownloadPosts, each followed by "::".
            DownloaderService.Instance.AddToDownload(first);
            DownloaderService.Instance.AddToDownload(first);
            DownloaderService.Instance.AddToDownload(second);
            phone.Do("show");

            var said = Phones.Printed.Substring(printed);
            Assert.Contains("Baixando postagens: Baixando postagem 1/2", said);
            Assert.Contains("Baixando postagens: Baixando postagem 2/2", said);
            Assert.Contains("Postagens baixadas: 2 postagens baixadas", said);
            Assert.Equal("b3p01::b1p02::", Preferences.DownloadPosts);
            // The queue setting ends empty once everything has been processed.
            Assert.Equal("", AppSettings.DownloadQueue);

            // A post without a hash fails and the queue goes on.
            DownloaderService.Instance.AddToDownload(new Post { Title = "Sem hash" });
            // The post added after the failing one is still downloaded, and the queue still ends
            // empty.
            DownloaderService.Instance.AddToDownload(Stored("b1p03"));
            phone.Do("show");
            Assert.True(Preferences.IsDownloaded("b1p03"));
            Assert.Equal("", AppSettings.DownloadQueue);
        }

        [Fact]
        public void AQueueLeftAtStopWaitsOfflineAndResumesAtTheNextOnlineStart()
        {
            var phone = Phones.SignedIn("t2-resume@example.com");
            var folder = Environment.GetEnvironmentVariable("LANDEVEL_DATA");
            // The phone is stopped before the queue is written, so the next start reads it as a
            // comma-separated list of hashes left from an earlier run.
            phone.Stop();
            // b1p02 is stored from the feed; b1p18 was never stored (opened from a search, say).
            AppSettings.DownloadQueue = "b1p02,b1p18";

            try
            {
                Connectivity.NetworkAccess = NetworkAccess.None;
                var printed = Phones.Printed.Length;
                // With no network access, the start prints no download progress and leaves the
                // queue exactly as it was.
                Phone.Start(folder, Api.Url).Do("show");
                Assert.DoesNotContain("Baixando", Phones.Printed.Substring(printed));
                Assert.Equal("b1p02,b1p18", AppSettings.DownloadQueue);
            }
            finally
            {
                Connectivity.NetworkAccess = NetworkAccess.Internet;
            }

            // Back online, the start downloads both queued posts, including the one that was never
            // stored locally, and then clears the queue.
            Phone.Start(folder, Api.Url).Do("show");
            Assert.True(Preferences.IsDownloaded("b1p02"));
            Assert.True(Preferences.IsDownloaded("b1p18"));
            Assert.Equal("", AppSettings.DownloadQueue);
        }

        [Fact]
        public void RemovingADownloadedPostKeepsItsRecordButDropsItsBodyAndMark()
        {
            var phone = Phones.SignedIn("t2-remove@example.com");
            Phones.Past(phone, "tap Diagrama de Ishikawa", "tap dots", "answer Baixar", "tap dots", "answer Remover do dispositivo");
            // Answering Manter to the removal prompt keeps the download and its mark.
            Phones.Past(phone, "answer Manter");
            Assert.True(Preferences.IsDownloaded("b3p01"));

            var printed = Phones.Printed.Length;
            // Confirming removal with Remover shows a toast and drops the mark.
            Phones.Past(phone, "tap dots", "answer Remover do dispositivo", "answer Remover");
            Assert.Contains("[toast] Postagem removida do dispositivo", Phones.Printed.Substring(printed));
            Assert.False(Preferences.IsDownloaded("b3p01"));
            var post = Stored("b3p01");
            // The post record remains, but its body no longer has inline images, and its image
            // points back to the web address.
            Assert.DoesNotContain("data:image", post.Content ?? "");
            Assert.StartsWith("http", post.Image);
            // The menu offers Baixar again, and the Downloads list counts 0.
            Assert.Contains("[Baixar]", phone.Do("tap dots"));
            Assert.Contains("Downloads | 0 posts", Phones.Past(phone, "back", "back", "tab Minhas listas"));
        }

        [Fact]
        public void RemovalFromThePlayerDropsTheDownload()
        {
            // In the player the removal ran on a connection already closed, and nothing was removed.
            var phone = Phones.SignedIn("t2-remove-fail@example.com");
            // Removal from the player has to drop the mark and point the episode back to its web
            // address.
            Phones.Past(phone, "tap Podcasts", "tap 3", "tap BAIXAR", "tap REPRODUZIR", "tap dots", "answer Remover do dispositivo", "answer Remover");
            Assert.False(Preferences.IsDownloaded("b2p03"));
            Assert.StartsWith("http", Stored("b2p03").Podcast);
        }
    }
}
