/*
 * Stores user preferences in the ISettings store: blog toggles, notification toggles, dark mode,
 * and three lists of post hashes (favorites, downloads and read posts). Each list is a single
 * string in which every hash is followed by "::". Every Add, Remove and ResetDownload call updates
 * its list, then opens a connection and calls ApiSyncService.SaveUserData, disposing the
 * connection when the method ends. ResetPreferences writes defaults without that sync. Setting
 * DarkMode also reapplies the styles.
 */
using Newtonsoft.Json;
using Plugin.Settings;
using Plugin.Settings.Abstractions;
using System;
using LandeVel.Enums;
using Xamarin.Forms.Internals;

namespace LandeVel.Models
{
    /// <summary>
    /// This is the Settings static class that can be used in your Core solution or in any
    /// of your client applications. All settings are laid out the same exact way with getters
    /// and setters. 
    /// </summary>
    [Preserve(AllMembers = true)]
    public static class Preferences
    {
        /// <summary>
        /// Null until Instance is first read or assigned.
        /// </summary>
        private static ISettings preferenceSettings;

        public static ISettings Instance
        {
            get => preferenceSettings ?? (preferenceSettings = CrossSettings.Current);
            set => preferenceSettings = value;
        }

        public static bool QualityBlog
        {
            // Blog and notification toggles read as true until a value is stored.
            get => Instance.GetValueOrDefault(nameof(QualityBlog), true);
            set => Instance.AddOrUpdateValue(nameof(QualityBlog), value);
        }
        public static bool QualityTools
        {
            get => Instance.GetValueOrDefault(nameof(QualityTools), true);
            set => Instance.AddOrUpdateValue(nameof(QualityTools), value);
        }
        public static bool QualityForHealth
        {
            get => Instance.GetValueOrDefault(nameof(QualityForHealth), true);
            set => Instance.AddOrUpdateValue(nameof(QualityForHealth), value);
        }

        public static bool MetrologyBlog
        {
            get => Instance.GetValueOrDefault(nameof(MetrologyBlog), true);
            set => Instance.AddOrUpdateValue(nameof(MetrologyBlog), value);
        }

        public static bool NewArticles
        {
            get => Instance.GetValueOrDefault(nameof(NewArticles), true);
            set => Instance.AddOrUpdateValue(nameof(NewArticles), value);
        }

        public static bool NewPodcasts
        {
            get => Instance.GetValueOrDefault(nameof(NewPodcasts), true);
            set => Instance.AddOrUpdateValue(nameof(NewPodcasts), value);
        }

        public static bool NewVideos
        {
            get => Instance.GetValueOrDefault(nameof(NewVideos), true);
            set => Instance.AddOrUpdateValue(nameof(NewVideos), value);
        }

        public static bool DarkMode
        {
            get => Instance.GetValueOrDefault(nameof(DarkMode), false);
            set
            {
                Instance.AddOrUpdateValue(nameof(DarkMode), value);
                // Styles are applied after the new value is stored, so style code that reads
                // DarkMode sees the updated value.
                Styles.Styles.SetStyles();
            }
        }

        public static string FavoritePosts
        {
            get => Instance.GetValueOrDefault(nameof(FavoritePosts), "");
            set => Instance.AddOrUpdateValue(nameof(FavoritePosts), value);
        }

        public static string DownloadPosts
        {
            get => Instance.GetValueOrDefault(nameof(DownloadPosts), "");
            set => Instance.AddOrUpdateValue(nameof(DownloadPosts), value);
        }

        public static string ReadPosts
        {
            get => Instance.GetValueOrDefault(nameof(ReadPosts), "");
            set => Instance.AddOrUpdateValue(nameof(ReadPosts), value);
        }

        public static void AddPostInFavorite(string hash)
        {
            // Duplicate guard. With "a::" stored, adding "b" gives "a::b::", and adding "a" again
            // leaves the string unchanged.
            if (!IsFavorite(hash))
                FavoritePosts += hash + "::";

            // The using declaration disposes the connection at the end of the method, after
            // SaveUserData returns. The sync runs even when nothing was added.
            using var conn = App.GetConnection();
            new Services.ApiSyncService(conn).SaveUserData();
        }

        /// <summary>
        /// Same append-then-sync pattern as favorites, applied to the read list.
        /// </summary>
        public static void AddPostInRead(string hash)
        {
            if (!IsRead(hash))
                ReadPosts += hash + "::";

            using var conn = App.GetConnection();
            new Services.ApiSyncService(conn).SaveUserData();
        }

        public static void AddPostInDownload(string hash)
        {
            if (!IsDownloaded(hash))
                DownloadPosts += hash + "::";

            using var conn = App.GetConnection();
            new Services.ApiSyncService(conn).SaveUserData();
        }

        /// <summary>
        /// Removes the first match with its "::" separator. For hash "a" in "a::b::" that cuts
        /// "a::" and leaves "b::".
        /// </summary>
        public static void RemovePostInFavorite(string hash)
        {
            var index = FavoritePosts.IndexOf(hash, StringComparison.Ordinal);

            // When the hash is not found, the list is left unchanged, but the sync below still
            // runs.
            if (index >= 0)
                FavoritePosts = FavoritePosts.Remove(index, hash.Length + 2);

            using var conn = App.GetConnection();
            new Services.ApiSyncService(conn).SaveUserData();
        }

        public static void RemovePostInDownload(string hash)
        {
            var index = DownloadPosts.IndexOf(hash, StringComparison.Ordinal);

            // Same removal as favorites: the hash and its two separator characters are cut at the
            // first match.
            if (index >= 0)
                DownloadPosts = DownloadPosts.Remove(index, hash.Length + 2);

            using var conn = App.GetConnection();
            new Services.ApiSyncService(conn).SaveUserData();
        }

        /// <summary>
        /// Empties only the download list, then syncs.
        /// </summary>
        public static void ResetDownload()
		{
            DownloadPosts = "";

            using var conn = App.GetConnection();
            new Services.ApiSyncService(conn).SaveUserData();
        }

        /// <summary>
        /// Writes default values without calling SaveUserData. Setting DarkMode to false also
        /// reapplies the styles.
        /// </summary>
        public static void ResetPreferences()
        {
            QualityBlog = true;
            QualityForHealth = true;
            QualityTools = true;
            DarkMode = false;
            MetrologyBlog = true;
            NewArticles = true;
            NewPodcasts = true;
            NewVideos = true;
            ReadPosts = "";
            DownloadPosts = "";
            FavoritePosts = "";
        }

        public static bool IsRead(string hash)
        {
            // A null or blank hash, or an empty list, gives false without searching.
            if (string.IsNullOrWhiteSpace(hash) || string.IsNullOrWhiteSpace(ReadPosts))
                return false;

            // An ordinal substring search over the whole stored string.
            return ReadPosts.Contains(hash);
        }

        public static bool IsFavorite(string hash)
        {
            if (string.IsNullOrWhiteSpace(hash) || string.IsNullOrWhiteSpace(FavoritePosts))
                return false;

            // Same check against the favorites string.
            return FavoritePosts.Contains(hash);
        }

        public static bool IsDownloaded(string hash)
        {
            if (string.IsNullOrWhiteSpace(hash) || string.IsNullOrWhiteSpace(DownloadPosts))
                return false;

            // Same check against the downloads string.
            return DownloadPosts.Contains(hash);
        }
    }
}
