/*
 * Keeps the app's local SQLite store and user settings in step with the remote REST API. Every GET
 * goes through the static Response<T> helper, which turns any failure into null. Post-fetching
 * methods then run the same pass over each post: copy the blog id, join author hashes with colons,
 * build a proxied thumbnail URL and filter the title. Most of them then import posts and authors
 * through a UnitOfWork. Uploads of the profile, actions, lists and device token POST JSON with
 * HttpClient, count only 200 or 202 as success, and flag local data as synced only after such a
 * reply.
 */
#pragma warning disable CA1416
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using RestSharp;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using LandeVel.Dtos;
using LandeVel.Enums;
using LandeVel.Helpers;
using LandeVel.Models;

namespace LandeVel.Services
{
    [PreserveAttribute(AllMembers = true)]
    public class ApiSyncService : BaseService
    {
        /// <summary>
        /// Expression-bodied, so AppSettings.ApiUrl is read again on every use, and a changed URL
        /// applies to the next request.
        /// </summary>
        private static string API_VE => AppSettings.ApiUrl;

        public ApiSyncService(SQLiteConnection conn) : base(conn)
        {
        }

        public async Task<bool> GetPosts(int page)
        {
            // The local page counts articles only, so the API's page must hold the article blogs
            // only (all four are on when this is called); with podcasts in it, articles were skipped.
            var posts = await Response<List<Post>>(Method.GET, "post", $"?page={page}&limit=15{Util.GetStringRequestBlog(Util.GetBlogsPreferences())}");
            var authors = new List<Author>();

            // A failed request yields null here, so nothing is imported and the caller sees false
            // rather than an exception.
            if (posts == null)
                return false;

            posts.ForEach(p =>
            {
                // The nested blog object is flattened into BlogId, which is what the local table
                // filters on; posts without a blog keep their default BlogId.
                if (p.Blog != null)
                    p.BlogId = (EBlogs)p.Blog.Id;

                if (p.Authors != null)
                {
                    // Joins author hashes with ":" and no trailing separator, for example authors
                    // A, B, C give "A:B:C". AuthorHash starts null, and null + "A" is "A" in C#.
                    p.Authors.ForEach(a => p.AuthorHash += a == p.Authors.Last() ? a.Hash : a.Hash + ":");
                    // Authors from every post go into one list for a single bulk import, so an
                    // author of several posts appears several times.
                    authors.AddRange(p.Authors);
                }

                if (p.Image != null)
                    p.CompressImage = "http://i1.wp.com/" + p.Image.Replace("https://", "").Replace("http://", "") + "?h=150";

                p.Title = Util.FilterTitle(p.Title);
            });
            using var unitOfWork = new UnitOfWork(App.GetConnection());
            // The single & evaluates both imports even when the first fails, so authors are still
            // stored; the result is true only if both imports return true.
            return unitOfWork.PostRepository.Import(posts) & unitOfWork.AuthorRepository.Import(authors);
        }

        /// <summary>
        /// Fetches one post without storing it, and on failure returns an empty Post rather than
        /// null, unlike GetPostBySlug.
        /// </summary>
        public async Task<Post> GetPost(string hash)
        {
            // The hash is appended to the path unescaped, so it must already be URL-safe.
            var response = await Response<Post>(Method.GET, "post", "/getByHash/" + hash);

            if (response == null)
                return new Post();

            if (response.Blog != null)
                response.BlogId = (EBlogs)response.Blog.Id;
            response.Authors?.ForEach(a => response.AuthorHash += a == response.Authors.Last() ? a.Hash : a.Hash + ":");

            if (response.Image != null)
                response.CompressImage = "http://i1.wp.com/" + response.Image.Replace("https://", "").Replace("http://", "") + "?h=150";

            response.Title = Util.FilterTitle(response.Title);

            return response;
        }

        public async Task<Post> GetPostBySlug(string slug)
        {
            var response = await Response<Post>(Method.GET, "post", "/getBySlug/" + slug);

            // Null here means the request failed or the slug gave no post, and callers must check
            // for it.
            if (response == null)
                return null;
            if (response.Blog != null)
                response.BlogId = (EBlogs)response.Blog.Id;
            response.Authors?.ForEach(a => response.AuthorHash += a == response.Authors.Last() ? a.Hash : a.Hash + ":");

            if (response.Image != null)
                response.CompressImage = "http://i1.wp.com/" + response.Image.Replace("https://", "").Replace("http://", "") + "?h=150";

            response.Title = Util.FilterTitle(response.Title);

            return response;
        }

        public async Task<List<Post>> GetPostsByDate()
        {
            // LastSync is sent as yyyy-MM-dd. Without a last sync the parameter is left empty
            // ("date="), and the server decides what that returns.
            var query = "/getByDate?date=" + (AppSettings.LastSync.HasValue ? AppSettings.LastSync.Value.ToString("yyyy-MM-dd") : "");
            var posts = await Response<List<Post>>(Method.GET, "post", query);

            // Null, not an empty list, signals a failed request to the caller.
            if (posts == null)
                return null;
            var authors = new List<Author>();

            posts.ForEach(p =>
            {
                if (p.Blog != null)
                    p.BlogId = (EBlogs)p.Blog.Id;

                if (p.Authors != null)
                {
                    p.Authors.ForEach(a => p.AuthorHash += a == p.Authors.Last() ? a.Hash : a.Hash + ":");
                    authors.AddRange(p.Authors);
                }

                if (p.Image != null)
                    p.CompressImage = "http://i1.wp.com/" + p.Image.Replace("https://", "").Replace("http://", "") + "?h=150";

                p.Title = Util.FilterTitle(p.Title);
            });
            using var unitOfWork = new UnitOfWork(App.GetConnection());
            // The import results are ignored, and the fetched posts are returned even if storing
            // them failed.
            unitOfWork.PostRepository.Import(posts);
            unitOfWork.AuthorRepository.Import(authors);

            return posts;
        }

        public async Task<bool> GetPodcast(int page)
        {
            // Same paging as GetPosts, with the filter fixed to the podcast blog.
            var posts = await Response<List<Post>>(Method.GET, "post", $"?page={page}&limit=15&blogs={(int)EBlogs.QUALICAST}");
            var authors = new List<Author>();

            if (posts == null)
                return false;

            posts.ForEach(p =>
            {
                if (p.Blog != null)
                    p.BlogId = (EBlogs)p.Blog.Id;

                if (p.Authors != null)
                {
                    p.Authors.ForEach(a => p.AuthorHash += a == p.Authors.Last() ? a.Hash : a.Hash + ":");
                    authors.AddRange(p.Authors);
                }

                if (p.Image != null)
                    p.CompressImage = "http://i1.wp.com/" + p.Image.Replace("https://", "").Replace("http://", "") + "?h=150";

                p.Title = Util.FilterTitle(p.Title);
            });
            using var unitOfWork = new UnitOfWork(App.GetConnection());
            return unitOfWork.PostRepository.Import(posts) & unitOfWork.AuthorRepository.Import(authors);
        }

        public async Task<bool> GetPostsByBlog(List<EBlogs> blogs, int page)
        {
            // The request fragment is built from the blogs the caller passes rather than from
            // stored preferences, as GetPosts does.
            var blog = Util.GetStringRequestBlog(blogs);
            var posts = await Response<List<Post>>(Method.GET, "post", $"?page={page}&limit=15{blog}");
            var authors = new List<Author>();

            if (posts == null)
                return false;

            posts.ForEach(p =>
            {
                if (p.Blog != null)
                    p.BlogId = (EBlogs)p.Blog.Id;

                if (p.Authors != null)
                {
                    p.Authors.ForEach(a => p.AuthorHash += a == p.Authors.Last() ? a.Hash : a.Hash + ":");
                    authors.AddRange(p.Authors);
                }

                if (p.Image != null)
                    p.CompressImage = "http://i1.wp.com/" + p.Image.Replace("https://", "").Replace("http://", "") + "?h=150";

                p.Title = Util.FilterTitle(p.Title);
            });
            using var unitOfWork = new UnitOfWork(App.GetConnection());
            // Both imports run because of the non-short-circuit &, and the result is true only
            // when both succeed.
            return unitOfWork.PostRepository.Import(posts) & unitOfWork.AuthorRepository.Import(authors);
        }

        /// <summary>
        /// Search results are returned for display only; nothing is imported and no author list is
        /// collected.
        /// </summary>
        public async Task<List<Post>> SearchAPI(string text, List<EBlogs> blogs, int page)
        {
            var blog = Util.GetStringRequestBlog(blogs);
            // The search text is escaped so spaces and symbols survive the query string, for
            // example "a b" becomes "a%20b". Pages hold 10 results here, against 15 in the feed
            // methods.
            var posts = await Response<List<Post>>(Method.GET, "post", $"/search?text={Uri.EscapeDataString(text)}&blogs={blog}&page={page}&limit=10");

            // A failed search looks the same as a search with no hits: an empty list.
            if (posts == null)
                return new List<Post>();

            posts.ForEach(p =>
            {
                if (p.Blog != null)
                    p.BlogId = (EBlogs)p.Blog.Id;

                if (p.Authors != null)
                {
                    p.Authors.ForEach(a => p.AuthorHash += a == p.Authors.Last() ? a.Hash : a.Hash + ":");
                }

                if (p.Image != null)
                    p.CompressImage = "http://i1.wp.com/" + p.Image.Replace("https://", "").Replace("http://", "") + "?h=150";

                p.Title = Util.FilterTitle(p.Title);
            });

            return posts;
        }


        /// <summary>
        /// Shared GET helper. Any exception is reported to crash monitoring and turned into null,
        /// so callers treat null as "request failed". An error status gives null too: its body is
        /// not the object asked for.
        /// </summary>
        public static async Task<T> Response<T>(
            Method httpMethod,
            string method,
            string param,
            string token = null,
            string mediaType = "application/json",
            string api = null
            ) where T : class
        {
            try
            {
                // The api argument overrides the base URL, so other hosts can reuse this helper.
                var client = new RestClient(api ?? API_VE);
                // The path is a plain concatenation, so param must start with "/" or "?". For
                // example "post" + "/getByHash/x" gives "post/getByHash/x", and "post" + "?page=2"
                // gives "post?page=2".
                var request = new RestRequest(method + param, httpMethod);
                request.AddHeader("Accept", mediaType);
                var response = await client.ExecuteTaskAsync<T>(request);
                // Any status outside 200–299, such as 404 or 500, returns null before the body is
                // parsed.
                if ((int)response.StatusCode < 200 || (int)response.StatusCode > 299)
                    return default;
                return JsonToObject<T>(response.Content);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                return default;
            }
        }

        private static T JsonToObject<T>(string jsonResult) where T : class
        {
            // When string is requested, the raw body is handed back as is instead of being parsed
            // as JSON.
            if (typeof(T) == typeof(string))
                return jsonResult as T;
            return JsonConvert.DeserializeObject<T>(jsonResult);
        }

        public async Task<bool> SaveUserData()
        {
            try
            {
                // Copies the current User profile and Preferences flags into DTOs so that only
                // these fields are serialized and sent.
                var user = new UserDto
                {
                    Name = User.Name,
                    IdentIdentifier = User.IdentIdentifier,
                    IdentEmail = User.IdentEmail,
                    GoogleIdentifier = User.GoogleIdentifier,
                    GoogleEmail = User.GoogleEmail,
                    LinkedinIdentifier = User.LinkedinIdentifier,
                    LinkedinEmail = User.LinkedinEmail,
                    AppleIdentifier = User.AppleIdentifier,
                    AppleEmail = User.AppleEmail,
                    Birthday = User.Birthday,
                    MobileNumber = User.MobileNumber,
                    PhoneNumber = User.PhoneNumber,
                    CompanyName = User.CompanyName,
                    CompanyPhoneNumber = User.CompanyPhoneNumber,
                    Preferences = new UserPreferenceDto()
                    {
                        QualityBlog = Preferences.QualityBlog,
                        QualityTools = Preferences.QualityTools,
                        QualityForHealth = Preferences.QualityForHealth,
                        MetrologyBlog = Preferences.MetrologyBlog,
                        NewArticles = Preferences.NewArticles,
                        NewPodcasts = Preferences.NewPodcasts,
                        NewVideos = Preferences.NewVideos,
                        DarkMode = Preferences.DarkMode,
                        DownloadPosts = Preferences.DownloadPosts,
                        FavoritePosts = Preferences.FavoritePosts,
                        ReadPosts = Preferences.ReadPosts
                    }
                };

                var userString = JsonConvert.SerializeObject(user);

                using var client = new HttpClient();
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                using var stringContent = new StringContent(userString, Encoding.UTF8, "application/json");
                var request = await client.PostAsync($"{API_VE}user/save", stringContent);
                // Only 200 and 202 count as saved; other 2xx codes such as 201 or 204 return
                // false.
                return request.StatusCode == System.Net.HttpStatusCode.OK || request.StatusCode == System.Net.HttpStatusCode.Accepted;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                return false;
            }
        }

        public async Task GetPreferences(string hash)
        {
            // Asks for the user with preferences included; the hash is placed in the query
            // unescaped.
            var user = await Response<UserDto>(Method.GET, "user", "/getUser?identifier=" + hash + "&preferences=true");

            // A failed fetch, or an answer without the preferences asked for, leaves the local
            // profile and preferences as they were.
            if (user?.Preferences == null)
                return;
            // Every field is overwritten with the server's value, so a field the server returns as
            // null also becomes null locally.
            User.Name = user.Name;
            User.IdentIdentifier = user.IdentIdentifier;
            User.AppleEmail = user.AppleEmail;
            User.AppleIdentifier = user.AppleIdentifier;
            User.Birthday = user.Birthday;
            User.CompanyName = user.CompanyName;
            User.CompanyPhoneNumber = user.CompanyPhoneNumber;
            User.GoogleEmail = user.GoogleEmail;
            User.GoogleIdentifier = user.GoogleIdentifier;
            User.IdentEmail = user.IdentEmail;
            User.LinkedinEmail = user.LinkedinEmail;
            User.LinkedinIdentifier = user.LinkedinIdentifier;
            User.MobileNumber = user.MobileNumber;
            User.PhoneNumber = user.PhoneNumber;
            // Reading flags such as FavoritePosts and ReadPosts are replaced wholesale, not merged
            // with local ones.
            Preferences.DarkMode = user.Preferences.DarkMode;
            Preferences.MetrologyBlog = user.Preferences.MetrologyBlog;
            Preferences.NewArticles = user.Preferences.NewArticles;
            Preferences.NewPodcasts = user.Preferences.NewPodcasts;
            Preferences.NewVideos = user.Preferences.NewVideos;
            Preferences.QualityBlog = user.Preferences.QualityBlog;
            Preferences.QualityForHealth = user.Preferences.QualityForHealth;
            Preferences.QualityTools = user.Preferences.QualityTools;
            Preferences.FavoritePosts = user.Preferences.FavoritePosts;
            Preferences.ReadPosts = user.Preferences.ReadPosts;
            Preferences.DownloadPosts = user.Preferences.DownloadPosts;
        }

        public async Task<List<Highlight>> GetHighlight()
        {
            var list = await Response<List<Highlight>>(Method.GET, "highlight", "");

            // Missing banner fields are filled from the linked post: its image when ImageUrl is
            // null, and its filtered title when Header is null. Values the server sent are kept.
            list?.ForEach(obj =>
            {
                if (obj.Post != null && obj.ImageUrl == null)
                {
                    obj.ImageUrl = obj.Post.Image;
                }

                if (obj.Post != null && obj.Header == null)
                {
                    obj.Header = Util.FilterTitle(obj.Post.Title);
                }
            });

            // Returns null when the request failed, otherwise a new list holding the same items.
            return list?.ToList();
        }

        public async Task<bool> SendTelemetry()
        {
            try
            {
                var service = new UserActionService(Connection);
                // With nothing returned there is nothing to send, so true is returned without any
                // request.
                var userActions = service.GetListSync();
                if (userActions.Count == 0)
                    return true;
                var userActionsString = JsonConvert.SerializeObject(userActions);

                using var client = new HttpClient();
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                using var stringContent = new StringContent(userActionsString, Encoding.UTF8, "application/json");
                var request = await client.PostAsync($"{API_VE}user/saveActions", stringContent);

                // On a rejected upload SetSync is not called, so the actions stay as they were
                // locally.
                if (request.StatusCode != System.Net.HttpStatusCode.OK && request.StatusCode != System.Net.HttpStatusCode.Accepted)
                    return false;

                // SetSync gets the same list that was uploaded, so actions recorded during the
                // request are not marked.
                service.SetSync(userActions);
                return true;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                return false;
            }
        }

        public async Task<bool> GetTelemetry()
        {
            try
            {
                var userIdentifier = User.GetUserIdentifier();
                // Actions are fetched by the identifier User.GetUserIdentifier gives.
                var userActions = await Response<List<UserAction>>(Method.GET, "user", "/getActions/" + userIdentifier);

                if (userActions == null)
                    return false;

                // The result is whatever UserActionService.Import reports for storing the
                // downloaded actions.
                return await new UserActionService(Connection).Import(userActions);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                return false;
            }
        }

        public async Task<bool> GetMyLists()
        {
            try
            {
                // A null result (request failed) returns false and leaves the local lists
                // untouched.
                var result = await Response<List<MyList>>(Method.GET, "mylist", "/getMyList/" + User.GetUserIdentifier());
                if (result == null) return false;

                using var unitOfWork = new UnitOfWork(Connection);
                // The import outcome is not checked, so true only means the download succeeded.
                unitOfWork.MyListRepository.Import(result);
                return true;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                return false;
            }
        }

        public async Task<List<Post>> GetPostByList(string hashes)
        {
            // The hashes string goes into the path exactly as the caller built it; its separator
            // format is set by the caller.
            var posts = await Response<List<Post>>(Method.GET, "post", "/getByHashes/" + hashes);
            var authors = new List<Author>();

            if (posts == null)
                return new List<Post>();

            posts.ForEach(p =>
            {
                if (p.Blog != null)
                    p.BlogId = (EBlogs)p.Blog.Id;

                if (p.Authors != null)
                {
                    p.Authors.ForEach(a => p.AuthorHash += a == p.Authors.Last() ? a.Hash : a.Hash + ":");
                    authors.AddRange(p.Authors);
                }

                if (p.Image != null)
                    p.CompressImage = "http://i1.wp.com/" + p.Image.Replace("https://", "").Replace("http://", "") + "?h=150";

                p.Title = Util.FilterTitle(p.Title);
            });
            // Uses this service's own Connection rather than a fresh one from App.GetConnection.
            using var unitOfWork = new UnitOfWork(Connection);
            unitOfWork.PostRepository.Import(posts);
            // The fetched posts are returned whether or not storing them succeeded.
            unitOfWork.AuthorRepository.Import(authors);

            return posts;
        }

        public async Task<bool> SendDontSyncMyList()
        {
            try
            {
                // Collects the lists returned by GetListDontSync; when there are none, no request
                // is made and true is returned.
                var mylists = new MyListService(Connection).GetListDontSync();
                if (mylists.Count == 0)
                    return true;
                var mylistsString = JsonConvert.SerializeObject(mylists);

                using var client = new HttpClient();
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                using var stringContent = new StringContent(mylistsString, Encoding.UTF8, "application/json");
                var request = await client.PostAsync($"{API_VE}mylist/saveMyList", stringContent);

                if (request.StatusCode != System.Net.HttpStatusCode.OK && request.StatusCode != System.Net.HttpStatusCode.Accepted)
                    return false;

                using (var connection = App.GetConnection())
                {
                    // Lists are flagged as synced only after the server accepted them, then
                    // written back through a separate connection that is disposed at the end of
                    // the block.
                    mylists.ForEach(l => l.MylistSync = true);
                    new MyListService(connection).Import(mylists);
                }

                return true;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                return false;
            }
        }

        public async Task<bool> SendMyList(MyList list)
        {
            try
            {
                // A null list has nothing to send and is treated as success.
                if (list == null)
                    return true;

                // Wrapped in a one-item list because saveMyList takes the same array body that
                // SendDontSyncMyList posts.
                var lists = new List<MyList> { list };
                var mylistsString = JsonConvert.SerializeObject(lists);

                using var client = new HttpClient();
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                using var stringContent = new StringContent(mylistsString, Encoding.UTF8, "application/json");
                var request = await client.PostAsync($"{API_VE}mylist/saveMyList", stringContent);

                if (request.StatusCode != System.Net.HttpStatusCode.OK && request.StatusCode != System.Net.HttpStatusCode.Accepted)
                    return false;

                using (var connection = App.GetConnection())
                {
                    // The caller's object is marked synced in place before it is saved, so the
                    // caller sees the flag too.
                    list.MylistSync = true;
                    new MyListService(connection).Update(list);
                }

                return true;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                return false;
            }
        }

        public async Task<bool> SendFCMToken()
        {
            try
            {
                // Links the push token to this device id and the current user identifier in one
                // body.
                var userDevice = new UserDeviceDto
                {
                    FCMToken = AppSettings.FCMToken,
                    DeviceId = AppSettings.DeviceId,
                    UserIdentifier = User.GetUserIdentifier()
                };

                using var client = new HttpClient();
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                using var stringContent = new StringContent(JsonConvert.SerializeObject(userDevice), Encoding.UTF8, "application/json");
                var request = await client.PostAsync($"{API_VE}user/saveDeviceData", stringContent);

                if (request.StatusCode != System.Net.HttpStatusCode.OK && request.StatusCode != System.Net.HttpStatusCode.Accepted)
                    return false;
                // The sent flag is set only after a 200 or 202 reply, so a failed send leaves it
                // unchanged.
                AppSettings.FCMTokenSended = true;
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
