/*
 * Takes a post through AddParameters and produces content text asynchronously.
 */
using System.Threading.Tasks;
using LandeVel.Models;

namespace LandeVel.Services.Interfaces
{
    public interface IDisqusService
    {
        void AddParameters(Post post);
        Task<string> GetContent();
    }
}
