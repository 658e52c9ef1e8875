/*
 * Post queries and changes: lists are paged by an int page, and GetPostsByHashes takes all hashes
 * in one string.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using LandeVel.Enums;
using LandeVel.Models;

namespace LandeVel.Services.Interfaces
{
    public interface IPostService
    {
        Task<bool> DeletePostDownload(string hash);
        Post GetByHash(string hash);
        Post GetBySlug(string slug);
        List<Post> GetPodcasts(int page);
        List<Post> GetPosts(int page);
        List<Post> GetPostsByAuthorHash(string hash);
        List<Post> GetPostsByBlog(List<EBlogs> blogs, int page);
        Task<List<Post>> GetPostsByHashes(string hashes);
        bool Import(List<Post> posts);
        Task<List<Post>> Search(string text, List<EBlogs> blogs, int page);
        /// <summary>
        /// hashLocal is optional, defaulting to an empty string; time is a long.
        /// </summary>
        Task<bool> SetPlayback(Post post, long time, string hashLocal = "");
    }
}
