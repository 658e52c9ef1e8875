/*
 * Author operations over the local store; GetByHashes takes every wanted hash inside one string.
 */
using System.Collections.Generic;
using LandeVel.Models;

namespace LandeVel.Services.Interfaces
{
    public interface IAuthorService
    {
        List<Author> Get();
        Author GetByHash(string hash);
        List<Author> GetByHashes(string hashes);
        bool Import(List<Author> authors);
    }
}
