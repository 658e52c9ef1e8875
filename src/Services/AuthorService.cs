/*
 * Reads and imports authors by passing each call straight to the author repository of a unit of
 * work built on the inherited connection. Every method creates a new unit of work instead of
 * keeping one, and returns the repository's result unchanged.
 */
using System.Collections.Generic;
using SQLite;
using LandeVel.Helpers;
using LandeVel.Models;
using LandeVel.Services.Interfaces;

namespace LandeVel.Services
{
    [Preserve(AllMembers = true)]
    public class AuthorService : BaseService, IAuthorService
    {
        public AuthorService(SQLiteConnection conn) : base(conn)
        { }

        public List<Author> Get()
        {
            var unitOfWork = new UnitOfWork(Connection);
            return unitOfWork.AuthorRepository.Get();
        }

        public Author GetByHash(string hash)
        {
            var unitOfWork = new UnitOfWork(Connection);
            return unitOfWork.AuthorRepository.GetByHash(hash);
        }

        /// <summary>
        /// The hashes arrive as one string, and the repository does the splitting.
        /// </summary>
        public List<Author> GetByHashes(string hashes)
        {
            var unitOfWork = new UnitOfWork(Connection);
            return unitOfWork.AuthorRepository.GetByHashes(hashes);
        }

        public bool Import(List<Author> authors)
        {
            var unitOfWork = new UnitOfWork(Connection);
            return unitOfWork.AuthorRepository.Import(authors);
        }
    }
}
