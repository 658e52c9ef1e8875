/*
 * Application entry point. The constructor ensures a device id, creates the SQLite tables, builds
 * the shared player view model and notification manager, and picks the first page. It then records
 * any saved playback position and resumes queued downloads. OnStart starts App Center analytics
 * and crash reporting, subscribes to push token refreshes, and sends a stored token that has not
 * been sent yet. Each database use opens its own short-lived connection from GetConnection and
 * disposes it.
 */
using System;
using Xamarin.Forms;

using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using LandeVel.Interfaces;
using SQLite;
using LandeVel.Models;
using LandeVel.Helpers;
using LandeVel.Views;
using LandeVel.Services;
using Plugin.LocalNotification;
using LandeVel.ViewModels;

namespace LandeVel
{
    public partial class App : Application
    {

        public const string CompanyIdentifier = "<COMPANY_IDENTIFIER>";
        public const string ClientId = "<CLIENT_ID>";
        public const string RedirectUrl = "http://redirect.example";
        public const QualiexAuth.EEnvironmentType EnvironmentType = QualiexAuth.EEnvironmentType.Release;

        /// <summary>
        /// Opens a new connection on every call at the path given by the platform's IDbConfig, and
        /// the caller must dispose it. The Create flag makes the file on first use, and the final
        /// true stores DateTime values as ticks.
        /// </summary>
        public static SQLiteConnection GetConnection()
        {
            var config = DependencyService.Get<IDbConfig>();
            string path = config.DBPath;

            var connection = new SQLiteConnection(path, SQLiteOpenFlags.SharedCache | SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create, true);
            return connection;
        }

        /// <summary>
        /// True only with full internet access, so a constrained or local-only network counts as
        /// offline.
        /// </summary>
        public static bool IsConnected => Xamarin.Essentials.Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Internet;


        public static App Instance { get; set; }
        public static NotificationManager Notification { get; set; }      
        public static PlayerViewModel PlayerViewModel { get; set; }


        static DateTime InitTick { get; set; } = DateTime.Now;
        static DateTime PreviousTick { get; set; } = DateTime.Now;
        public static void PrintNowTime(string checkpoint)
        {
            PreviousTick = DateTime.Now;
        }
        public App(string url = null)
        {
            InitializeComponent();

            // The id is generated on the first launch and persisted, so later launches reuse the
            // same one.
            if (string.IsNullOrWhiteSpace(AppSettings.DeviceId))
                AppSettings.DeviceId = Guid.NewGuid().ToString();

            // The tables must exist before the playback write below uses the database. Any failure
            // is logged and swallowed, and the returned flag is ignored here.
            CreateDatabase();

            Styles.Styles.SetDynamicResources();

            PlayerViewModel = new PlayerViewModel();

            Notification = new NotificationManager();

            // The welcome page is shown on the first use. Otherwise the main page receives the
            // optional url passed to the constructor.
            if (User.FirstTimeInApp)
                MainPage = new VENavigationPage(new WelcomePage());
            else
                MainPage = new VENavigationPage(new MainPage(url));


            Instance = this;


            // A non-empty hash means a saved playback position has not been recorded yet. It is
            // written through PostService with the stored ticks, then cleared so it is applied
            // only once.
            if (!string.IsNullOrWhiteSpace(AppSettings.HashQualicastCurrent))
            {
                using (var connection = GetConnection())
                {
                    PostService service = new PostService(connection);
                    service.SetPlayback(null, AppSettings.TicksQualicastCurrent, AppSettings.HashQualicastCurrent);
                    AppSettings.HashQualicastCurrent = string.Empty;
                }
            }

            // Pending downloads resume only if the device is online at startup. Otherwise the
            // queue is kept as it is.
            if (!string.IsNullOrWhiteSpace(AppSettings.DownloadQueue) && IsConnected)
            {
                DownloaderService.Instance.ContinuePendingDownload();
            }

            NotificationCenter.Current.NotificationTapped += NotificationTapped;
        }

        protected override void OnStart()
        {
            AppCenter.Start("ios=<APPCENTER_IOS_SECRET>;" +
                               "android=<APPCENTER_ANDROID_SECRET>;",
                               typeof(Analytics), typeof(Crashes));

            // The handler is attached each time OnStart runs.
            Notification.OnTokenRefresh += (s, e) =>
            {
                TokenRefresh(e.Token);
            };

            if (!string.IsNullOrWhiteSpace(AppSettings.FCMToken) && !AppSettings.FCMTokenSended)
            {
                using var connection = GetConnection();
                ApiSyncService service = new ApiSyncService(connection);
                service.SendFCMToken();
            }

        }

        /// <summary>
        /// The new token is stored and marked unsent before sending. This leaves the flag false
        /// until something marks it sent, so the check in OnStart can send it again on a later
        /// start.
        /// </summary>
        void TokenRefresh(string token)
        {
            AppSettings.FCMToken = token;
            AppSettings.FCMTokenSended = false;

            using var connection = GetConnection();
          ApiSyncService service = new ApiSyncService(connection);
            service.SendFCMToken();

        }



        protected override void OnSleep()
        {
        }


        protected override void OnResume()
        {
        }

        /// <summary>
        /// Returns false only when a SQLiteException occurs. CreateTable keeps existing tables, so
        /// this can safely run on every launch.
        /// </summary>
        private bool CreateDatabase()
        {
            try
            {
                using (var connection = GetConnection())
                {
                    connection.CreateTable<Post>();
                    connection.CreateTable<Author>();
                    connection.CreateTable<UserAction>();
                    connection.CreateTable<MyList>();
                }
                return true;
            }
            catch (SQLiteException ex)
            {
                Console.WriteLine("SQLiteException: " + ex.Message);
                Crashes.TrackError(ex);
                return false;
            }
        }
        /// <summary>
        /// The notification's data string is handed to Util.OpenUrl as a URL.
        /// </summary>
        private void NotificationTapped(NotificationTappedEventArgs e)
        {
            Helpers.Util.OpenUrl(e.Data);
        }
    }
}
