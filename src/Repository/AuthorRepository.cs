/*
 * Reads and writes Author rows through the SQLite connection inherited from BaseRepository. Each
 * method catches any exception, reports it to App Center Crashes, and returns a fallback instead
 * of throwing: an empty list, a new Author, or false.
 */
using Microsoft.AppCenter.Crashes;
using System;
using System.Collections.Generic;
using System.Linq;
using LandeVel.Models;
using LandeVel.Repository.Interfaces;

namespace LandeVel.Repository
{
    [SQLite.Preserve(AllMembers = true)]
    public class AuthorRepository : BaseRepository, IAuthorRepository
    {
        public AuthorRepository(SQLite.SQLiteConnection conn) : base(conn)
        {
        }

        public List<Author> Get()
        {
            try
            {
                return Connection.Table<Author>().ToList();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                return new List<Author>();
            }
        }

        public Author GetByHash(string hash)
        {
            try
            {
                // Returns null when no author matches or hash is null, unlike the catch below,
                // which returns a new Author.
                return Connection.Table<Author>().FirstOrDefault(a => hash != null && a.Hash == hash);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                return new Author();
            }
        }

        public List<Author> GetByHashes(string hashes)
        {
            try
            {
                // hashes is a single string, so Contains is a substring test: an author matches
                // when its Hash appears anywhere within it.
                return Connection.Table<Author>().Where(a => hashes != null && hashes.Contains(a.Hash)).ToList();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                return new List<Author>();
            }
        }

        public bool Import(List<Author> authors)
        {
            try
            {
                if (authors != null)
                    authors.ForEach(a => Connection.InsertOrReplace(a));

                return true;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                return false;
            }
        }
    }
}
