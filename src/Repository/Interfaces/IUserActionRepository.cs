/*
 * Tracks user actions on posts, found by post hash: each Set method records one date or playback
 * position, Import and SetSync write rows as synced, and GetListSync returns the rows still
 * pending.
 */
using System;
using System.Collections.Generic;
using LandeVel.Models;

namespace LandeVel.Repository.Interfaces
{
    public interface IUserActionRepository
    {
        UserAction GetByPostHash(string hash);
        List<UserAction> GetList();
        List<UserAction> GetListSync();
        bool Import(List<UserAction> userActions);
        bool Create(UserAction userAction);
        bool SetDateDownloaded(string hash, DateTimeOffset date);
        bool SetDateRead(string hash, DateTimeOffset date);
        bool SetPlayback(string hash, double time);
        bool SetDateRemovedFromDevice(string hash, DateTimeOffset date);
        bool SetDateFavored(string hash, DateTimeOffset date);
        bool SetDateRemovedFromFavorites(string hash, DateTimeOffset date);
        bool SetSync(List<UserAction> userActions);
    }
}
