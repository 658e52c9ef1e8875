/*
 * Reads and updates locally stored posts, with each call going through a new unit of work on the
 * inherited connection. Beyond plain repository pass-throughs, it clears the body of a downloaded
 * post and records how far a podcast post has been played.
 */
using System;
using System.Collections.Generic;
using SQLite;
using System.Threading.Tasks;
using LandeVel.Enums;
using LandeVel.Helpers;
using LandeVel.Models;
using LandeVel.Services.Interfaces;

namespace LandeVel.Services
{
    [Preserve(AllMembers = true)]
    public class PostService : BaseService, IPostService
    {
        public PostService(SQLiteConnection conn): base(conn)
        { }

        /// <summary>
        /// Método para deletar o corpo de uma postagem previamente baixada
        /// </summary>
        public async Task<bool> DeletePostDownload(string hash)
        {
            // The post is fetched through ApiSyncService, its content is blanked and it is saved
            // locally. It leaves the download preferences only when that save succeeds, so after a
            // failed save it stays listed as downloaded.
            var apiSync = new ApiSyncService(Connection);
            var post = await apiSync.GetPost(hash);
            if (post == null)
                return false;

            post.Content = "";

            var unitOfWork = new UnitOfWork(Connection);
            var success = unitOfWork.PostRepository.SavePost(post);

            if (success)
            {
                Preferences.RemovePostInDownload(post.Hash);
            }

            return success;
        }

        public Post GetByHash(string hash)
        {
            var unitOfWork = new UnitOfWork(Connection);
            return unitOfWork.PostRepository.GetByHash(hash);
        }

        public Post GetBySlug(string slug)
        {
            var unitOfWork = new UnitOfWork(Connection);
            return unitOfWork.PostRepository.GetBySlug(slug);
        }

        /// <summary>
        /// Método que retorna todos os Podcast
        /// </summary>
        public List<Post> GetPodcasts(int page)
        {
            // The repository handles paging, and the page value is passed through unchanged.
            var unitOfWork = new UnitOfWork(Connection);
            return unitOfWork.PostRepository.GetPodcasts(page);
        }

        public List<Post> GetPosts(int page)
        {
            var unitOfWork = new UnitOfWork(Connection);
            return unitOfWork.PostRepository.GetPosts(page);
        }

        public List<Post> GetPostsByAuthorHash(string hash)
        {
            var unitOfWork = new UnitOfWork(Connection);
            return unitOfWork.PostRepository.GetPostsByAuthorHash(hash);
        }

        public List<Post> GetPostsByBlog(List<EBlogs> blogs, int page)
        {
            var unitOfWork = new UnitOfWork(Connection);
            return unitOfWork.PostRepository.GetPostsByBlog(blogs, page);
        }

        /// <summary>
        /// Marked async but awaits nothing, so the query runs synchronously before the task is
        /// returned; Search below works the same way.
        /// </summary>
        public async Task<List<Post>> GetPostsByHashes(string hashes)
        {
            var unitOfWork = new UnitOfWork(Connection);
            return unitOfWork.PostRepository.GetPostsByHashes(hashes);
        }

        public bool Import(List<Post> posts)
        {
            var unitOfWork = new UnitOfWork(Connection);
            return unitOfWork.PostRepository.Import(posts);
        }

        public async Task<List<Post>> Search(string text, List<EBlogs> blogs, int page)
        {
            var unitOfWork = new UnitOfWork(Connection);
            return unitOfWork.PostRepository.Search(text, blogs, page);
        }

        public async Task<bool> SetPlayback(Post post, long time, string hashLocal = "")
        {
            // A non-blank hashLocal replaces the passed post with the stored one, so the stored
            // row, not the caller's copy, gets the new time.
            if (!string.IsNullOrWhiteSpace(hashLocal))
                post = GetByHash(hashLocal);

            // A null post, passed or not found by hashLocal, saves nothing.
            if (post == null)
                return false;
            // The time is stored as given; PodcastService passes ticks, for example 600000000 for
            // a position of one minute.
            post.PlaybackTime = time;

            //Salvar no Local
            var unitOfWork = new UnitOfWork(Connection);
            return unitOfWork.PostRepository.SavePost(post);
        }
    }
}
