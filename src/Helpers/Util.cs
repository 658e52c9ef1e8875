using Microsoft.AppCenter.Crashes;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using LandeVel.Enums;
using LandeVel.Models;
using LandeVel.Services;
using LandeVel.Views;
using Xamarin.Forms;

namespace LandeVel.Helpers
{
    /// <summary>
    /// The app's own helpers: titles, blog filters, images made local and links opened.
    /// </summary>
    public static class Util
    {
        private static readonly HttpClient Http = new HttpClient();

        // An <img> tag's src attribute holding a web address, quoted with " or '.
        private static readonly Regex ImgSrc = new Regex("(<img\\b[^>]*?\\bsrc\\s*=\\s*)([\"'])(https?://[^\"']+)\\2", RegexOptions.IgnoreCase);

        /// <summary>
        /// A post title as the blog sends it made plain text: tags dropped, HTML entities decoded.
        /// </summary>
        public static string FilterTitle(string title)
        {
            if (title == null)
                return null;

            return WebUtility.HtmlDecode(Regex.Replace(title, "<[^>]*>", "")).Trim();
        }

        /// <summary>
        /// The article blogs switched on in the preferences.
        /// </summary>
        public static List<EBlogs> GetBlogsPreferences()
        {
            var blogs = new List<EBlogs>();

            if (Preferences.QualityBlog)
                blogs.Add(EBlogs.BLOG_QUALIDADE);
            if (Preferences.QualityTools)
                blogs.Add(EBlogs.FERRAMENTAS_QUALIDADE);
            if (Preferences.MetrologyBlog)
                blogs.Add(EBlogs.BLOG_METROLOGIA);
            if (Preferences.QualityForHealth)
                blogs.Add(EBlogs.QUALIDADE_PARA_SAUDE);

            return blogs;
        }

        /// <summary>
        /// The blog filter of a post request, one "&amp;blogs=N" per blog, e.g. "&amp;blogs=1&amp;blogs=3".
        /// </summary>
        public static string GetStringRequestBlog(List<EBlogs> blogs)
        {
            return string.Concat((blogs ?? new List<EBlogs>()).Select(b => "&blogs=" + (int)b));
        }

        /// <summary>
        /// The image at a web address as base64 text. Anything else, or an image that can't be
        /// fetched, comes back as it was.
        /// </summary>
        public static string ConvertWebImageToBase64(string url)
        {
            if (!IsWebAddress(url))
                return url;

            try
            {
                var bytes = Task.Run(() => Http.GetByteArrayAsync(url)).GetAwaiter().GetResult();
                return Convert.ToBase64String(bytes);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                return url;
            }
        }

        /// <summary>
        /// Replaces the web address of each &lt;img src&gt; in the HTML by a data URI of the
        /// downloaded image, so the post reads offline. Images that can't be fetched are left as
        /// they were.
        /// </summary>
        public static async Task<string> ConvertWebContentInLocalContent(string html)
        {
            if (string.IsNullOrEmpty(html))
                return html;

            var dataUris = new Dictionary<string, string>();
            foreach (var url in ImgSrc.Matches(html).Cast<Match>().Select(m => m.Groups[3].Value).Distinct())
            {
                try
                {
                    using var response = await Http.GetAsync(WebUtility.HtmlDecode(url));
                    if (!response.IsSuccessStatusCode)
                        continue;

                    var bytes = await response.Content.ReadAsByteArrayAsync();
                    var type = response.Content.Headers.ContentType?.MediaType ?? "image/jpeg";
                    dataUris[url] = $"data:{type};base64,{Convert.ToBase64String(bytes)}";
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                }
            }

            return ImgSrc.Replace(html, m => dataUris.TryGetValue(m.Groups[3].Value, out var data)
                ? m.Groups[1].Value + m.Groups[2].Value + data + m.Groups[2].Value
                : m.Value);
        }

        /// <summary>
        /// An image stored as base64 text (a downloaded post's image, the profile photo) as an
        /// ImageSource. A web address is used as it is.
        /// </summary>
        public static ImageSource ConvertBase64ToImageSource(this string base64)
        {
            if (string.IsNullOrWhiteSpace(base64))
                return null;

            if (IsWebAddress(base64))
                return ImageSource.FromUri(new Uri(base64));

            var bytes = Convert.FromBase64String(base64);
            return ImageSource.FromStream(() => new MemoryStream(bytes));
        }

        /// <summary>
        /// A link to a post of the blogs opens the post in the app, found by its slug (the last
        /// path segment): a post stored with its content (a download) as it is, else from the API,
        /// else the stored one. Any other link, or a post found nowhere, opens in the browser.
        /// </summary>
        public static async Task OpenUrl(string url)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(url))
                    return;

                if (Uri.TryCreate(url, UriKind.Absolute, out var uri) && IsWebAddress(url) && IsPostLink(uri))
                {
                    var slug = uri.Segments.Last().Trim('/');
                    if (slug.Length > 0)
                    {
                        Post post;
                        using (var conn = App.GetConnection())
                            post = new PostService(conn).GetBySlug(slug);

                        if (string.IsNullOrEmpty(post?.Content))
                            post = await new ApiSyncService(null).GetPostBySlug(slug) ?? post;

                        if (post?.Hash != null)
                        {
                            await Application.Current.MainPage.Navigation.PushAsync(new PostReaderPage(null, null, post));
                            return;
                        }
                    }
                }

                await Xamarin.Essentials.Browser.OpenAsync(url);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        private static bool IsWebAddress(string value)
        {
            return value != null
                && (value.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || value.StartsWith("https://", StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The blogs' hosts are known from the links of the posts already stored; the API's own
        /// host counts too.
        /// </summary>
        private static bool IsPostLink(Uri uri)
        {
            if (Uri.TryCreate(AppSettings.ApiUrl, UriKind.Absolute, out var api) && api.Host == uri.Host)
                return true;

            var withPath = "://" + uri.Host + "/";
            var withPort = "://" + uri.Host + ":";
            using var conn = App.GetConnection();
            return conn.Table<Post>().Where(p => p.Link.Contains(withPath) || p.Link.Contains(withPort)).Count() > 0;
        }
    }
}
