/*
 * Queries and saves Post rows through the SQLite connection held by BaseRepository. Listing
 * queries page in fixed sizes, 15 rows for feeds and 20 for search, and sort newest first by Date;
 * podcasts are told apart from other posts only by BlogId equal to QUALICAST. Each method catches
 * its own errors, reports them to App Center Crashes and returns an empty list, a blank Post or
 * false instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LandeVel.Enums;
using LandeVel.Models;
using LandeVel.Repository.Interfaces;

namespace LandeVel.Repository
{
    [SQLite.Preserve(AllMembers = true)]
    public class PostRepository : BaseRepository, IPostRepository
    {
        public PostRepository(SQLite.SQLiteConnection conn) : base(conn) { }
        
        public Post GetByHash(string hash)
        {
            try
            {
                // Null when no post has this hash; a new, empty Post when the query itself fails.
                return Connection.Table<Post>().FirstOrDefault(p => hash != null && p.Hash == hash);
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                return new Post();
            }
        }

        public Post GetBySlug(string slug)
        {
            try
            {
                // Same contract as GetByHash, matched on Slug.
                return Connection.Table<Post>().FirstOrDefault(p => slug != null && p.Slug == slug);
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                return new Post();
            }
        }
        
        public List<Post> GetPodcasts(int page)
        {
            try
            {
                // page is zero-based: page 0 skips nothing, page 2 skips 30 rows and takes up to
                // 15.
                return Connection.Table<Post>().Skip(page * 15).Take(15).Where(p => p.BlogId == EBlogs.QUALICAST).OrderByDescending(p => p.Date).ToList();
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                return new List<Post>();
            }
        }

        public List<Post> GetPosts(int page)
        {
            try
            {
                // Same paging as GetPodcasts, over every blog except QUALICAST.
                return Connection.Table<Post>().Skip(page * 15).Take(15).Where(p => p.BlogId != EBlogs.QUALICAST).OrderByDescending(p => p.Date).ToList();
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                return new List<Post>();
            }
        }

        public List<Post> GetPostsByAuthorHash(string hash)
        {
            try
            {
                // The test is reversed: the post's AuthorHash must appear inside the given string,
                // so one string holding several author hashes, such as "a1,b2", returns posts by
                // either. Not paged.
                return Connection.Table<Post>().Where(p => hash != null && hash.Contains(p.AuthorHash)).ToList();
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                return new List<Post>();
            }
        }

        public List<Post> GetPostsByBlog(List<EBlogs> blogs, int page)
        {
            try
            {
                // blogs lists the BlogId values to include; posts from all listed blogs are paged
                // together, 15 per page.
                return Connection.Table<Post>().Skip(page * 15).Take(15).Where(p => blogs.Contains(p.BlogId)).OrderByDescending(p => p.Date).ToList();
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                return new List<Post>();
            }
        }
        public List<Post> GetPostsByHashes(string hashes)
        {
            try
            {
                // Returns early so blank input gives no posts instead of reaching the substring
                // match below.
                if (string.IsNullOrWhiteSpace(hashes))
                    return new List<Post>();

                // As in GetPostsByAuthorHash, a post matches when its Hash occurs anywhere in
                // hashes, so hashes may hold many joined values.
                return Connection.Table<Post>().Where(p => hashes != null && hashes.Contains(p.Hash)).ToList();
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                return new List<Post>();
            }
        }

        public bool Import(List<Post> posts)
        {
            try
            {
                // Each post is inserted or replaced on its own with no transaction; a failure
                // stops the loop, keeps the posts already written and returns false, as does a
                // null list.
                posts.ForEach(p => Connection.InsertOrReplace(p));
                return true;
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                return false;
            }
        }

        public bool SavePost(Post post)
        {
            try
            {
                // Overwrites any stored post with the same primary key, so a save replaces all
                // columns, not only the changed ones.
                Connection.InsertOrReplace(post);
                return true;
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                return false;
            }
        }

        public List<Post> Search(string text, List<EBlogs> blogs, int page)
        {
            try
            {
                // Twenty rows are taken before filtering by blog and title, so matches outside
                // that slice of the table are missed for the page. The title test is a substring
                // match in any letter case (Contains alone is case-sensitive in SQLite's instr).
                return Connection.Table<Post>().Skip(page * 20).Take(20).Where(p => blogs.Contains(p.BlogId) && p.Title.ToLower().Contains(text.ToLower())).OrderByDescending(p => p.Date).ToList();
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                return new List<Post>();
            }
        }
    }
}
