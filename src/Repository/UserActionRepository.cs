/*
 * Records user actions on posts as UserAction rows found by post hash, and tracks which rows still
 * need syncing through the Sync flag. Each Set method looks the row up by PostHash, builds a new
 * one through CreateNew when none exists, changes one field, clears Sync and writes the row with
 * InsertOrReplace, so GetListSync then returns it. Import and SetSync do the reverse and mark rows
 * synced as they write them. Errors are reported to App Center Crashes; only GetByPostHash
 * rethrows, while the other methods return false or an empty list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LandeVel.Models;
using LandeVel.Repository.Interfaces;

namespace LandeVel.Repository
{
    [SQLite.Preserve(AllMembers = true)]
    public class UserActionRepository : BaseRepository, IUserActionRepository
    {
        public UserActionRepository(SQLite.SQLiteConnection conn) : base(conn) { }

        public UserAction GetByPostHash(string hash)
        {
            try
            {
                // Null when no row has this hash; the Set methods take null to mean a new row is
                // needed.
                return Connection.Table<UserAction>().FirstOrDefault(ua => hash != null && ua.PostHash == hash);
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                // The error goes on to the caller: the Set methods then return false instead of
                // storing a blank action.
                throw;
            }
        }

        public List<UserAction> GetList()
        {
            try
            {
                // Every row regardless of Sync; an error gives an empty list.
                return Connection.Table<UserAction>().ToList();
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                return new List<UserAction>();
            }
        }

        public List<UserAction> GetListSync()
        {
            try
            {
                // Returns the rows whose Sync is false, which is the state each Set method leaves
                // behind.
                return Connection.Table<UserAction>().Where(ua => ua.Sync == false).ToList();
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                return new List<UserAction>();
            }
        }
                
        public bool Import(List<UserAction> userActions)
        {
            try
            {
                if (userActions == null)
                    return false;

                // Each row is marked synced before it is written, so imported rows stay out of
                // GetListSync until a Set method changes them; the caller's objects are changed
                // too, and an error part-way leaves earlier rows saved.
                userActions.ForEach(ua =>
                {
                    ua.Sync = true;
                    Connection.InsertOrReplace(ua);
                });

                return true;
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                return false;
            }
        }

        public bool Create(UserAction userAction)
        {
            try
            {
                if (userAction == null)
                    return false;

                // Any Identifier or UserIdentifier already on the object is overwritten with fresh
                // values, so a passed-in Identifier is never kept.
                userAction.Identifier = MonkeyTools.Helpers.Util.GetIdentifier();
                userAction.UserIdentifier = User.GetUserIdentifier();

                Connection.InsertOrReplace(userAction);

                return true;
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                return false;
            }
        }
        
        public bool SetDateDownloaded(string hash, DateTimeOffset date)
        {
            try
            {
                if (hash == null)
                    return false;

                UserAction userAction = GetByPostHash(hash);

                // No stored row yet: start one for this post, so the first action on a post also
                // creates its record.
                if (userAction == null)
                    userAction = CreateNew(hash);

                userAction.DateDownloaded = date;
                // Clearing Sync queues the row for GetListSync; the same two steps appear in each
                // Set method below.
                userAction.Sync = false;
                // Replaces the stored row when it was found, or inserts the new one from
                // CreateNew.
                Connection.InsertOrReplace(userAction);

                return true;
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                return false;
            }
        }

        public bool SetDateRemovedFromDevice(string hash, DateTimeOffset date)
        {
            try
            {
                if (hash == null)
                    return false;
                
                UserAction userAction = GetByPostHash(hash);

                if (userAction == null)
                    userAction = CreateNew(hash);
                
                // Only this date changes; other recorded dates on the row are kept.
                userAction.DateRemovedFromDevice = date;
                userAction.Sync = false;
                Connection.InsertOrReplace(userAction);

                return true;
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                return false;
            }
        }

        public bool SetDateFavored(string hash, DateTimeOffset date)
        {
            try
            {
                if (hash == null)
                    return false;
                
                UserAction userAction = GetByPostHash(hash);

                if (userAction == null)
                    userAction = CreateNew(hash);
                
                userAction.DateFavored = date;
                userAction.Sync = false;
                Connection.InsertOrReplace(userAction);

                return true;
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                return false;
            }
        }

        public bool SetDateRemovedFromFavorites(string hash, DateTimeOffset date)
        {
            try
            {
                if (hash == null)
                    return false;
                
                UserAction userAction = GetByPostHash(hash);

                if (userAction == null)
                    userAction = CreateNew(hash);
                
                // Stored in its own field with DateFavored left as it was, so one row can hold
                // both dates.
                userAction.DateRemovedFromFavorites = date;
                userAction.Sync = false;
                Connection.InsertOrReplace(userAction);

                return true;
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                return false;
            }
        }

        public bool SetDateRead(string hash, DateTimeOffset date)
        {
            try
            {
                if (hash == null)
                    return false;
                
                UserAction userAction = GetByPostHash(hash);
                
                if (userAction == null)
                    userAction = CreateNew(hash);

                // Sync is cleared before the date here, the reverse of the methods above; the
                // order has no effect since nothing is written in between.
                userAction.Sync = false;
                userAction.DateRead = date;
                Connection.InsertOrReplace(userAction);

                return true;
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                return false;
            }
        }
        public bool SetPlayback(string hash, double time)
        {
            try
            {
                if (hash == null)
                    return false;

                UserAction userAction = GetByPostHash(hash);
                
                if (userAction == null)
                    userAction = CreateNew(hash);

                userAction.Sync = false;
                // Overwrites any earlier position; nothing keeps it from moving backwards or being
                // negative.
                userAction.PlaybackTime = time;
                Connection.InsertOrReplace(userAction);

                return true;
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                return false;
            }
        }

        private static UserAction CreateNew(string hash)
        {
            // Only the identifiers and PostHash are set; the dates, playback time and Sync keep
            // UserAction's initial values until the calling Set method fills one in.
            return new UserAction()
            {
                Identifier = MonkeyTools.Helpers.Util.GetIdentifier(),
                UserIdentifier = Models.User.GetUserIdentifier(),
                PostHash = hash
            };
        }
        
        public bool SetSync(List<UserAction> userActions)
        {
            try
            {
                if (userActions == null)
                    return false;

                // Marks the given rows synced and writes them back, changing the caller's objects;
                // same effect as Import, with the same partial result if a write fails.
                userActions.ForEach(ua =>
                {
                    ua.Sync = true;
                    Connection.InsertOrReplace(ua);
                });

                return true;
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                return false;
            }
        }
    }
}
