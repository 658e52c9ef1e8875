/*
 * Reads and updates per-post user action records (read, favored, downloaded, removed, playback)
 * through a SQLite connection, addressing each record by a post hash. Each method builds a fresh
 * UnitOfWork over the shared Connection from BaseService and forwards to its UserActionRepository.
 * Only the hash lookup catches exceptions; the other methods let repository errors reach the
 * caller. The async methods contain no await, so they run synchronously and return
 * already-completed tasks.
 */
using Microsoft.AppCenter.Crashes;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SQLite;
using LandeVel.Helpers;
using LandeVel.Models;
using LandeVel.Services.Interfaces;

namespace LandeVel.Services
{
    [Preserve(AllMembers = true)]
    public class UserActionService : BaseService, IUserActionService
    {
        /// <summary>
        /// The connection goes to BaseService, and every method here reuses it as Connection.
        /// </summary>
        public UserActionService(SQLiteConnection conn) : base(conn)
        {
        }

        public UserAction GetByPostHash(string hash)
        {
            try
            {
                return new UnitOfWork(Connection).UserActionRepository.GetByPostHash(hash);

            }
            catch (Exception ex)
            {
                // The error is reported to App Center and null is returned, so a caller cannot
                // tell a failed lookup from a null result.
                Crashes.TrackError(ex);
                return null;
            }
        }

        public List<UserAction> GetList()
        {
            return new UnitOfWork(Connection).UserActionRepository.GetList();
        }

        /// <summary>
        /// GetListSync differs from GetList only in which repository method it calls.
        /// </summary>
        public List<UserAction> GetListSync()
        {
            return new UnitOfWork(Connection).UserActionRepository.GetListSync();
        }

        public async Task<bool> Import(List<UserAction> userActions)
        {
            return new UnitOfWork(Connection).UserActionRepository.Import(userActions);
        }

        public async Task<bool> Create(UserAction userAction)
        {
            return new UnitOfWork(Connection).UserActionRepository.Create(userAction);
        }

        /// <summary>
        /// Each setter passes the hash and value unchanged and returns the repository's bool as is.
        /// </summary>
        public async Task<bool> SetDateDownloaded(string hash, DateTimeOffset date)
        {
            return new UnitOfWork(Connection).UserActionRepository.SetDateDownloaded(hash,date);
        }

        public async Task<bool> SetDateRemovedFromDevice(string hash, DateTimeOffset date)
        {
            return new UnitOfWork(Connection).UserActionRepository.SetDateRemovedFromDevice(hash, date);
        }

        public async Task<bool> SetDateRemovedFromFavorites(string hash, DateTimeOffset date)
        {
            return new UnitOfWork(Connection).UserActionRepository.SetDateRemovedFromFavorites(hash, date);
        }

        public async Task<bool> SetDateFavored(string hash, DateTimeOffset date)
        {
            return new UnitOfWork(Connection).UserActionRepository.SetDateFavored(hash, date);
        }

        public async Task<bool> SetDateRead(string hash, DateTimeOffset date)
        {
            return new UnitOfWork(Connection).UserActionRepository.SetDateRead(hash, date);
        }

        public async Task<bool> SetPlayback(string hash, double time)
        {
            return new UnitOfWork(Connection).UserActionRepository.SetPlayback(hash, time);
        }

        public async Task<bool> SetSync(List<UserAction> userActions)
        {
            return new UnitOfWork(Connection).UserActionRepository.SetSync(userActions);
        }
    }
}
