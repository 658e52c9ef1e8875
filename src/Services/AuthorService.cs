using System.Collections.Generic;
using SQLite;
using LandeVel.Helpers;
using LandeVel.Models;
using LandeVel.Services.Interfaces;

namespace LandeVel.Services
{
    /// <summary>
    /// Kept whole under linking so members reached only through the interface or reflection are not
    /// stripped.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class AuthorService : BaseService, IAuthorService
    {
        public AuthorService(SQLiteConnection conn) : base(conn)
        { }

        public List<Author> Get()
        {
            var u = new UnitOfWork(Connection);
            return u.AuthorRepository.Get();
        }

        public Author GetByHash(string hash)
        {
            var u = new UnitOfWork(Connection);
            return u.AuthorRepository.GetByHash(hash);
        }

        public List<Author> GetByHashes(string hashes)
        {
            var u = new UnitOfWork(Connection);
            return u.AuthorRepository.GetByHashes(hashes);
        }

        /// <summary>
        /// Goes straight to the repository with no server call, so imported authors are not queued
        /// or synced.
        /// </summary>
        public bool Import(List<Author> authors)
        {
            var u = new UnitOfWork(Connection);
            return u.AuthorRepository.Import(authors);
        }
    }
}
