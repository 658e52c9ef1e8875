using System.Collections.Generic;
using LandeVel.Models;

namespace LandeVel.Repository.Interfaces
{
    /// <summary>
    /// Local store of the post authors, keyed by Hash.
    /// </summary>
    public interface IAuthorRepository
    {
        List<Author> Get();
        Author GetByHash(string hash);
        /// <summary>
        /// Takes a single string holding the hashes; an author matches when its Hash occurs inside it.
        /// </summary>
        List<Author> GetByHashes(string hashes);
        bool Import(List<Author> authors);
    }
}
