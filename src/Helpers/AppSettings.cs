/*
 * Keeps app-wide values in an ISettings store, which is CrossSettings.Current unless Instance was
 * assigned first. Each DateTimeOffset value is split across two long keys, the clock ticks and the
 * offset ticks, because the store holds primitive values. A value counts as absent unless both of
 * its keys exist. The other properties read and write one key each, named after the property, and
 * return a fixed default while nothing is stored. SignOut clears only the three sync timestamps.
 */
using Plugin.Settings;
using Plugin.Settings.Abstractions;
using System;
using Xamarin.Forms.Internals;

namespace LandeVel.Helpers
{
    /// <summary>
    /// This is the Settings static class that can be used in your Core solution or in any
    /// of your client applications. All settings are laid out the same exact way with getters
    /// and setters. 
    /// </summary>
    [Preserve(AllMembers = true)]
    public static class AppSettings
    {
        #region string keys
        private const string DateServerSyncTicks = "DateServerSyncTicks";
        private const string DateServerSyncOffset = "DateServerSyncOffset";
        private const string LastSyncTicks = "LastSyncTicks";
        private const string LastSyncOffset = "LastSyncOffset";
        private const string LastFullSyncTicks = "LastFullSyncTicks";
        private const string LastFullSyncOffset = "LastFullSyncOffset";
        #endregion

        /// <summary>
        /// Null until Instance is first read or assigned; every property goes through Instance,
        /// never this field directly.
        /// </summary>
        private static ISettings appSettings;

        public static ISettings Instance
        {
            // Resolved lazily, so assigning Instance before any read (for example a test double)
            // means CrossSettings.Current is never touched.
            get => appSettings ?? (appSettings = CrossSettings.Current);
            set => appSettings = value;
        }

        #region DateTimeOffset
        public static DateTimeOffset? DateServerSync
        {
            get
            {
                // Both halves must be present. A pair with one key missing reads as null instead
                // of being rebuilt with a default of 0.
                if (!Instance.Contains(DateServerSyncTicks) || !Instance.Contains(DateServerSyncOffset))
                    return null;
                var ticks = Instance.GetValueOrDefault(DateServerSyncTicks, 0L);
                var offsetTicks = Instance.GetValueOrDefault(DateServerSyncOffset, 0L);
                // The offset comes back as a TimeSpan of ticks, so a stored 108000000000 becomes
                // +03:00. Pairs written by the setter are always whole-minute offsets, which the
                // DateTimeOffset constructor requires.
                return new DateTimeOffset(ticks, new TimeSpan(offsetTicks));
            }
            set
            {
                // Null removes both keys, so the getter's presence check returns null afterwards.
                if (!value.HasValue)
                {
                    Instance.Remove(DateServerSyncTicks);
                    Instance.Remove(DateServerSyncOffset);
                    return;
                }
                // Ticks is the clock time, not UTC, so storing it together with the offset
                // restores the same instant and the same offset.
                Instance.AddOrUpdateValue(DateServerSyncTicks, value.Value.Ticks);
                Instance.AddOrUpdateValue(DateServerSyncOffset, value.Value.Offset.Ticks);
            }
        }

        /// <summary>
        /// Gets or sets the last sync date.
        /// </summary>
        public static DateTimeOffset? LastSync
        {
            get
            {
                // Same two-key scheme as DateServerSync, with its own pair of keys.
                if (!Instance.Contains(LastSyncTicks) || !Instance.Contains(LastSyncOffset))
                    return null;
                var ticks = Instance.GetValueOrDefault(LastSyncTicks, 0L);
                var offsetTicks = Instance.GetValueOrDefault(LastSyncOffset, 0L);
                return new DateTimeOffset(ticks, new TimeSpan(offsetTicks));
            }
            set
            {
                if (!value.HasValue)
                {
                    Instance.Remove(LastSyncTicks);
                    Instance.Remove(LastSyncOffset);
                    return;
                }
                Instance.AddOrUpdateValue(LastSyncTicks, value.Value.Ticks);
                Instance.AddOrUpdateValue(LastSyncOffset, value.Value.Offset.Ticks);
            }
        }

        /// <summary>
        /// Gets or sets the last full sync date.
        /// </summary>
        public static DateTimeOffset? LastFullSync
        {
            get
            {
                // Same two-key scheme, keyed separately from LastSync, so the two timestamps are
                // read and cleared independently.
                if (!Instance.Contains(LastFullSyncTicks) || !Instance.Contains(LastFullSyncOffset))
                    return null;
                var ticks = Instance.GetValueOrDefault(LastFullSyncTicks, 0L);
                var offsetTicks = Instance.GetValueOrDefault(LastFullSyncOffset, 0L);
                return new DateTimeOffset(ticks, new TimeSpan(offsetTicks));
            }
            set
            {
                if (!value.HasValue)
                {
                    Instance.Remove(LastFullSyncTicks);
                    Instance.Remove(LastFullSyncOffset);
                    return;
                }
                Instance.AddOrUpdateValue(LastFullSyncTicks, value.Value.Ticks);
                Instance.AddOrUpdateValue(LastFullSyncOffset, value.Value.Offset.Ticks);
            }
        }
        #endregion

        /// <summary>
        /// The blog API's base address, ending in "api/".
        /// </summary>
        public static string ApiUrl
        {
            // The literal is used only until a value is stored; after any assignment, reads return
            // the stored address.
            get => Instance.GetValueOrDefault(nameof(ApiUrl), "https://api.blog-app.example/api/");
            set => Instance.AddOrUpdateValue(nameof(ApiUrl), value);
        }

        public static string DeviceId
        {
            // Empty string means no id has been stored.
            get => Instance.GetValueOrDefault(nameof(DeviceId), string.Empty);
            set => Instance.AddOrUpdateValue(nameof(DeviceId), value);
        }

        public static string HashQualicastCurrent
        {
            get => Instance.GetValueOrDefault(nameof(HashQualicastCurrent), string.Empty);
            set => Instance.AddOrUpdateValue(nameof(HashQualicastCurrent), value);
        }

        public static long TicksQualicastCurrent
        {
            // Defaults to 0 while the key is absent.
            get => Instance.GetValueOrDefault(nameof(TicksQualicastCurrent), 0L);
            set => Instance.AddOrUpdateValue(nameof(TicksQualicastCurrent), value);
        }

        public static string FCMToken
        {
            get => Instance.GetValueOrDefault(nameof(FCMToken), string.Empty);
            set => Instance.AddOrUpdateValue(nameof(FCMToken), value);
        }

        public static string DownloadQueue
        {
            get => Instance.GetValueOrDefault(nameof(DownloadQueue), string.Empty);
            set => Instance.AddOrUpdateValue(nameof(DownloadQueue), value);
        }


        public static bool FCMTokenSended
        {
            // Defaults to false until the flag is written.
            get => Instance.GetValueOrDefault(nameof(FCMTokenSended), false);
            set => Instance.AddOrUpdateValue(nameof(FCMTokenSended), value);
        }

        /// <summary>
        /// Clears only the sync timestamps. ApiUrl, DeviceId, FCMToken, the download queue and the
        /// other keys keep their values.
        /// </summary>
        public static void SignOut()
        {
            DateServerSync = null;
            LastSync = null;
            LastFullSync = null;
        }
    }

}
