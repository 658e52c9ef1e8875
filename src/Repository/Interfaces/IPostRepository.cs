/*
 * Reads and writes of stored posts: paged lists by kind or blog, lookups by hash, slug or author,
 * bulk import, single save and a paged title search.
 */
using System.Collections.Generic;
using LandeVel.Enums;
using LandeVel.Models;

namespace LandeVel.Repository.Interfaces
{
    public interface IPostRepository
    {
        List<Post> GetPosts(int page);
        List<Post> GetPodcasts(int page);
        List<Post> GetPostsByBlog(List<EBlogs> blogs, int page);
        List<Post> GetPostsByAuthorHash(string hash);
        List<Post> GetPostsByHashes(string hashes);
        bool Import(List<Post> posts);
        Post GetByHash(string hash);
        Post GetBySlug(string slug);
        bool SavePost(Post post);

        List<Post> Search(string txt, List<EBlogs> blogs, int page);
    }
}
