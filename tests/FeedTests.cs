/*
 * Checks the main feed, the podcasts tab and the PostService queries, using the posts in seed.json
 * as the expected data. Feed brings a new folder past the welcome and starts it again with nobody
 * signed in. Rows turns the numbered lines of a screen into positions in the whole list, so rows
 * seen across several scrolls can be merged into one dictionary. AfterBlog, Title and Day format
 * shown rows and seed entries the same way, so the two can be compared directly. PodcastCells
 * walks the live element tree to check cell types.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using LandeVel.Api;
using LandeVel.Enums;
using LandeVel.Helpers;
using LandeVel.Host;
using LandeVel.Models;
using LandeVel.Services;
using LandeVel.ViewCells;
using LandeVel.ViewModels;
using Xamarin.Forms;
using Xunit;

namespace LandeVel.Tests
{
    public class FeedTests
    {
        /// <summary>
        /// Loaded once per process; tests derive expected rows from its posts, in the order they
        /// appear there.
        /// </summary>
        internal static readonly Catalog Seed = Catalog.Load(Path.Combine(Path.GetDirectoryName(typeof(Catalog).Assembly.Location), "seed.json"));

        /// <summary>A second launch after the welcome: the main page with the feed, nobody signed in.</summary>
        internal static Phone Feed(string folder = null)
        {
            folder ??= Phones.NewFolder();
            Phones.Past(Phone.Start(folder, Api.Url), "tap Avançar", "tap Avançar", "tap Avançar");
            return Phone.Start(folder, Api.Url);
        }

        /// <summary>The list rows on the screen by their place in the whole list (1 = first).</summary>
        static Dictionary<int, string> Rows(string screen)
        {
            // When the list is scrolled, the screen carries a "(rows N-" marker. With "(rows 11-",
            // the line "3. x" becomes row 13 (11 + 3 - 1); without the marker, numbering starts at
            // 1.
            var range = Regex.Match(screen, @"\(rows (\d+)-");
            var first = range.Success ? int.Parse(range.Groups[1].Value) : 1;
            return Regex.Matches(screen, @"^(\d+)\. (.*)$", RegexOptions.Multiline)
                .ToDictionary(m => first + int.Parse(m.Groups[1].Value) - 1, m => m.Groups[2].Value);
        }

        /// <summary>A feed row without its blog: "title | date".</summary>
        static string AfterBlog(string row) => row.Substring(row.IndexOf('|') + 2);

        /// <summary>
        /// Seed titles are HTML-encoded, so they are decoded to match the text on screen.
        /// </summary>
        internal static string Title(LandeVel.Api.Entry post) => WebUtility.HtmlDecode(post.Title);

        /// <summary>
        /// Dates are shown in local time as dd/MM/yyyy, so the seed date is converted the same way.
        /// </summary>
        internal static string Day(LandeVel.Api.Entry post) => post.Date.ToLocalTime().ToString("dd/MM/yyyy");

        [Fact]
        public void FeedShowsEveryArticleNewestFirstWithHighlightsAndLoadsOlderOnesOnScroll()
        {
            var phone = Feed();
            var screen = phone.Screen();
            // The header shows two cards, the first at position 1 of 4 highlights.
            Assert.Contains("<cards 2: 1 of 4>", screen);
            Assert.Contains("[Novo guia: riscos na ISO 9001]", screen);

            var rows = Rows(screen);
            // Two scrolls load older pages, and rows merged by position overwrite any overlap
            // between screens.
            foreach (var row in Rows(phone.Do("scroll")).Concat(Rows(phone.Do("scroll"))))
                rows[row.Key] = row.Value;
            Assert.Contains("scroll for more", phone.Screen());
            // The rows must equal the seed's non-podcast posts in seed order, and there must be at
            // least 25 of them.
            var articles = Seed.Posts.Where(p => p.Blog.Id != (int)EBlogs.QUALICAST).Take(rows.Count)
                .Select(p => $"{Title(p)} | {Day(p)}");
            Assert.Equal(articles, rows.OrderBy(r => r.Key).Select(r => AfterBlog(r.Value)));
            Assert.True(rows.Count >= 25);

            // A highlight without a header shows its post's title.
            Assert.Contains("[Qualicast #18 – Qualidade em serviços]", Phones.Past(phone, "scroll up", "scroll up", "swipe +1 2"));
            // Swiping back and tapping a highlight opens its post in the reader.
            var reader = Phones.Past(phone, "swipe -1 2", "tap Novo guia: riscos na ISO 9001");
            Assert.Contains("=== PostReaderPage", reader);
            Assert.Contains("ISO 9001:2015 – o que mudou na gestão de riscos", reader);
            Assert.Contains("gestão de riscos – ", reader);
        }

        [Fact]
        public void RefreshPutsPostsNewerThanTheLastSyncOnTopMarkedNewAndNewPodcastsOnTheirTab()
        {
            // The store as a sync on 26/11 left it: the posts and episodes up to then, none newer.
            var folder = Phones.NewFolder();
            // Three pages of posts and podcasts are fetched into the store. Deleting every post
            // after the cut-off leaves the store as a sync at that moment would have.
            Phones.Past(Phone.Start(folder, Api.Url), "tap Avançar", "tap Avançar", "tap Avançar");
            var cut = new DateTimeOffset(2026, 11, 26, 0, 0, 0, TimeSpan.FromHours(-3));
            var sync = new ApiSyncService(null);
            for (int page = 0; page < 3; page++)
                Assert.True(sync.GetPosts(page).Result && sync.GetPodcast(page).Result);
            using (var conn = App.GetConnection())
                conn.Table<Post>().ToList().Where(p => p.Date > cut).ToList().ForEach(p => conn.Delete(p));

            var phone = Phone.Start(folder, Api.Url);
            // Before the refresh, the first row is the newest post that was kept.
            Assert.StartsWith("Blog da Qualidade | Auditoria interna", Rows(phone.Screen())[1]);
            // Refresh fetches the posts newer than LastSync. They go on top, marked NOVIDADE
            // instead of a date, in seed order.
            AppSettings.LastSync = cut;
            var rows = Rows(phone.Do("tap refresh"));
            var newer = Seed.Posts.Where(p => p.Date > cut && p.Blog.Id != (int)EBlogs.QUALICAST).ToList();
            Assert.Equal(newer.Select(p => $"{Title(p)} | NOVIDADE"), rows.Values.Take(newer.Count).Select(AfterBlog));
            foreach (var row in Rows(phone.Do("scroll")).Concat(Rows(phone.Do("scroll"))))
                rows[row.Key] = row.Value;
            // Older rows follow straight after the new ones, and no row appears twice.
            Assert.StartsWith("Blog da Qualidade | Auditoria interna", rows[newer.Count + 1]);
            Assert.Equal(rows.Count, rows.Values.Distinct().Count());
            // Refresh moves LastSync to the current time.
            Assert.True(AppSettings.LastSync > DateTimeOffset.Now.AddMinutes(-1));

            // On the podcasts tab, the two episodes past the cut-off are marked Novo, while the
            // older one shows its date.
            var podcasts = Rows(phone.Do("card 2"));
            Assert.EndsWith("| 00:04 | Novo", podcasts[1]);
            Assert.EndsWith("| 00:05 | Novo", podcasts[2]);
            Assert.EndsWith($"| 00:06 | {Day(Seed.Posts.First(p => p.Hash == "b2p03"))}", podcasts[3]);
        }

        [Fact]
        public void BlogsSwitchedOffInTheProfileLeaveTheFeedAndWithNoneLeftItSaysSo()
        {
            var phone = Feed();
            // Switching two blogs off leaves only the posts of the other two in the feed, in seed
            // order.
            var rows = Rows(Phones.Past(phone, "tab Perfil", "toggle Blog da Qualidade", "toggle Ferramentas da Qualidade", "tab Feed"));
            var expected = Seed.Posts.Where(p => p.Blog.Id == (int)EBlogs.BLOG_METROLOGIA || p.Blog.Id == (int)EBlogs.QUALIDADE_PARA_SAUDE).Take(rows.Count)
                .Select(p => $"{Title(p)} | {Day(p)}");
            Assert.Equal(expected, rows.Values.Select(AfterBlog));
            Assert.True(rows.Count >= 10);

            // With all four blogs off, the feed shows the empty-state message and no rows.
            var screen = Phones.Past(phone, "tab Perfil", "toggle Blog da Metrologia", "toggle Blog da Qualidade para Saúde", "tab Feed");
            Assert.Contains("Nenhuma postagem por aqui. Confira os blogs escolhidos no seu perfil.", screen);
            Assert.Empty(Rows(screen));
        }

        [Fact]
        public void PodcastsTabListsEpisodesLoadsMoreOnScrollAndGraysTheListenedOne()
        {
            var phone = Feed();
            var first = Rows(phone.Do("card 2"));
            var episodes = Seed.Posts.Where(p => p.Blog.Id == (int)EBlogs.QUALICAST).ToList();
            // The first page holds ten episodes, with durations formatted as mm:ss.
            Assert.Equal(episodes.Take(10).Select(p => $"[Ouvir] | Qualicast | · | {TimeSpan.FromSeconds(p.Seconds.Value):mm\\:ss} | {Day(p)}"), first.Values);
            // Scrolling loads the rest: the counter shows the full episode count, and the oldest
            // episode's date appears.
            var more = phone.Do("scroll");
            Assert.Contains($"of {episodes.Count})", more);
            Assert.Contains($"{Day(episodes.Last())}", more);

            // The fourth episode lasts 3 s: played through, it counts as listened.
            Phones.Past(phone, "scroll up", "tap 4 Ouvir", "wait 4", "show");
            var cells = PodcastCells(phone);
            // Only the fourth cell, at index 3, uses the listened template; every other cell uses
            // the plain one.
            Assert.IsType<ListenedPodcastViewCell>(cells[3]);
            Assert.All(cells.Where((c, i) => i != 3), c => Assert.IsType<PodcastViewCell>(c));
        }

        [Fact]
        public void RefreshOfflineSaysSoAndKeepsTheLastSyncAndWithTheApiDownSaysThereIsNothingNew()
        {
            var phone = Feed();
            var cut = new DateTimeOffset(2026, 11, 26, 0, 0, 0, TimeSpan.FromHours(-3));
            AppSettings.LastSync = cut;
            var printed = Phones.Printed.Length;
            try
            {
                // An offline refresh shows a no-connection toast and leaves LastSync at the
                // cut-off.
                Phones.Past(phone, "offline", "tap refresh");
                Assert.Contains("[toast] Sem conexão com a internet.", Phones.Printed.Substring(printed));
                Assert.Equal(cut, AppSettings.LastSync);

                // With an address that has no API behind it, an online refresh adds no NOVIDADE
                // rows and reports that there are no more posts.
                AppSettings.ApiUrl = "http://127.0.0.1:9/api/";
                Assert.DoesNotContain("NOVIDADE", Phones.Past(phone, "online", "tap refresh"));
                Assert.Contains("[toast] Não há mais postagens.", Phones.Printed.Substring(printed));
            }
            finally
            {
                // Network access is restored whatever the outcome.
                Xamarin.Essentials.Connectivity.NetworkAccess = Xamarin.Essentials.NetworkAccess.Internet;
            }
        }

        [Fact]
        public void PostQueriesKeepToTheirBlogsNewestFirstPageWithoutGapsOrRepeatsAndSearchTitlesAnyCase()
        {
            Phones.Fresh();
            var start = new DateTimeOffset(2026, 1, 1, 12, 0, 0, TimeSpan.Zero);
            // 50 posts over the five blogs, stored out of date order.
            var posts = Enumerable.Range(0, 50).Select(i => new Post
            {
                Hash = $"t{i:00}",
                Slug = $"nota-{i}",
                BlogId = (EBlogs)(i % 5 + 1),
                Date = start.AddHours(i * 7 % 50),
                Title = i % 3 == 0 ? $"Ciclo PDCA {i}" : $"Nota {i}"
            }).ToList();
            // The expected order for a filter, newest first, as hashes.
            IEnumerable<string> Newest(Func<Post, bool> which) => posts.Where(which).OrderByDescending(p => p.Date).Select(p => p.Hash);
            // Four pages of 15 cover up to 60 rows, more than the 40 non-podcast posts, so any gap
            // or repeat between pages changes the concatenated list.
            IEnumerable<string> Pages(Func<int, List<Post>> page) => Enumerable.Range(0, 4).SelectMany(page).Select(p => p.Hash);

            using var conn = App.GetConnection();
            var service = new PostService(conn);
            Assert.True(service.Import(posts));
            // A full page holds 15 posts.
            Assert.Equal(15, service.GetPosts(0).Count);
            Assert.Equal(Newest(p => p.BlogId != EBlogs.QUALICAST), Pages(service.GetPosts));
            Assert.Equal(Newest(p => p.BlogId == EBlogs.QUALICAST), Pages(service.GetPodcasts));
            var blogs = new List<EBlogs> { EBlogs.BLOG_METROLOGIA, EBlogs.QUALIDADE_PARA_SAUDE };
            Assert.Equal(Newest(p => blogs.Contains(p.BlogId)), Pages(page => service.GetPostsByBlog(blogs, page)));
            // A null blog list gives no posts rather than all posts.
            Assert.Empty(service.GetPostsByBlog(null, 0));

            blogs = new List<EBlogs> { EBlogs.BLOG_QUALIDADE, EBlogs.QUALICAST };
            // Search matches lowercase "pdca" against titles containing "PDCA" and keeps to the
            // given blogs across pages.
            Assert.Equal(Newest(p => blogs.Contains(p.BlogId) && p.Title.Contains("PDCA")), Pages(page => service.Search("pdca", blogs, page).Result));
            Assert.Empty(service.Search("pdca", null, 0).Result);
            Assert.Equal("t07", service.GetBySlug("nota-7").Hash);
            // Hashes are passed with a ':' after each one; the result order is not compared, so it
            // is sorted first.
            Assert.Equal(new[] { "t01", "t02" }, service.GetPostsByHashes("t01:t02:").Result.Select(p => p.Hash).OrderBy(h => h));
            Assert.Empty(service.GetPostsByHashes("").Result);
        }

        [Fact]
        public void SyncDatesKeepTheirOffsetAHalfWrittenPairReadsAsUnsetAndSignOutClearsOnlyThem()
        {
            Phones.Fresh();
            var date = new DateTimeOffset(2026, 11, 26, 21, 30, 0, TimeSpan.FromHours(-3));
            AppSettings.LastSync = AppSettings.DateServerSync = AppSettings.LastFullSync = date;
            var read = AppSettings.LastSync.Value;
            // Both the local date and the offset must come back as written, not just the same
            // instant.
            Assert.Equal((date.DateTime, date.Offset), (read.DateTime, read.Offset));

            // A write cut short between the two values of a pair.
            AppSettings.Instance.Remove("LastSyncOffset");
            AppSettings.Instance.Remove("DateServerSyncTicks");
            Assert.Null(AppSettings.LastSync);
            Assert.Null(AppSettings.DateServerSync);
            Assert.Equal(date, AppSettings.LastFullSync);

            var device = AppSettings.DeviceId;
            // SignOut removes the sync dates, including the leftover half of each pair, but keeps
            // the device identifier.
            AppSettings.SignOut();
            Assert.Null(AppSettings.LastFullSync);
            Assert.False(AppSettings.Instance.Contains("LastSyncTicks") || AppSettings.Instance.Contains("DateServerSyncOffset"));
            Assert.False(string.IsNullOrEmpty(device));
            Assert.Equal(device, AppSettings.DeviceId);
        }

        /// <summary>The cells of the feed's podcast list.</summary>
        static List<Cell> PodcastCells(Phone phone)
        {
            // All yields the element itself and then its logical children, depth first; the
            // podcast list is the ListView bound to a PodcastsViewModel.
            IEnumerable<Element> All(Element e) => new[] { e }.Concat(((IElementController)e).LogicalChildren.SelectMany(All));
            var list = All(phone.App.MainPage).OfType<ListView>().First(l => l.BindingContext is PodcastsViewModel);
            // TemplatedItems gives the cells the list actually built, so their concrete types show
            // which template each row used.
            return list.TemplatedItems.Cast<Cell>().ToList();
        }
    }
}
