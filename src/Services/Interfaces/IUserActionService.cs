/*
 * Records what the user did with each post, looked up by post hash: the SetDate methods stamp one
 * event with a DateTimeOffset, and SetPlayback stores a playback time.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using LandeVel.Models;

namespace LandeVel.Services.Interfaces
{
    public interface IUserActionService
    {
        UserAction GetByPostHash(string hash);
        List<UserAction> GetList();
        List<UserAction> GetListSync();
        Task<bool> Import(List<UserAction> userActions);
        Task<bool> Create(UserAction userAction);
        Task<bool> SetDateDownloaded(string hash, DateTimeOffset date);
        Task<bool> SetDateRemovedFromDevice(string hash, DateTimeOffset date);
        Task<bool> SetDateRemovedFromFavorites(string hash, DateTimeOffset date);
        Task<bool> SetDateFavored(string hash, DateTimeOffset date);
        Task<bool> SetDateRead(string hash, DateTimeOffset date);
        /// <summary>
        /// Playback time here is a double, while IPostService.SetPlayback takes a long.
        /// </summary>
        Task<bool> SetPlayback(string hash, double time);
        Task<bool> SetSync(List<UserAction> userActions);
    }
}
