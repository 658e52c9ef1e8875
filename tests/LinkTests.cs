/*
 * Checks how the app handles a link it is started with. Each test seeds a feed into a fresh data
 * folder, starts a phone on that folder with the link, and inspects what was printed since the
 * start together with the resulting screen. A post link is expected to open the reader. Any other
 * link prints a browser line and leaves the feed showing.
 */
using System.Linq;
using LandeVel.Host;
using Xunit;

namespace LandeVel.Tests
{
    public class LinkTests
    {
        static string Open(string folder, string url)
        {
            // Printed grows for the whole run, so its length before the start marks where this
            // launch's output begins. Appending the screen lets one Contains check cover both the
            // browser lines and the page dump.
            var printed = Phones.Printed.Length;
            var screen = Phone.Start(folder, Api.Url, url).Screen();
            return Phones.Printed.Substring(printed) + screen;
        }

        [Fact]
        public void APostLinkOpensThePostInTheAppAndAnyOtherLinkTheBrowser()
        {
            var folder = Phones.NewFolder();
            FeedTests.Feed(folder);
            var post = FeedTests.Seed.Posts.First(p => p.Hash == "b1p02");
            var opened = Open(folder, post.Link);
            Assert.Contains("=== PostReaderPage", opened);
            Assert.Contains(FeedTests.Title(post) + "\nBlog da Qualidade\n", opened);
            Assert.Contains($"{FeedTests.Day(post)} {FeedTests.Title(post)} – {post.Excerpt}", opened);
            // A post link opened in the app must not also print a browser line.
            Assert.DoesNotContain("[browser]", opened);

            var other = Open(folder, "https://www.example.org/agenda/");
            Assert.Contains("[browser] https://www.example.org/agenda/", other);
            Assert.Contains("=== FeedPage", other);
        }

        [Fact]
        public void APostLinkNotStoredIsFoundOnTheApiByItsSlugAndAnUnknownSlugGoesToTheBrowser()
        {
            var folder = Phones.NewFolder();
            FeedTests.Feed(folder);
            var old = FeedTests.Seed.Posts.First(p => p.Hash == "b1p17");
            var opened = Open(folder, old.Link);
            Assert.Contains("=== PostReaderPage", opened);
            Assert.Contains(FeedTests.Title(old) + "\n", opened);

            // This link is on the blog's host, but its path matches no post, so it must still fall
            // back to the browser.
            var unknown = "https://blogdaqualidade.example/nao-existe/";
            Assert.Contains("[browser] " + unknown, Open(folder, unknown));
        }
    }
}
