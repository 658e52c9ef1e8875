/*
 * Drives a signed-in phone through search by sending tap, type, scroll and connectivity commands,
 * then checks the screen text each step returns. The first test covers an empty query, offline
 * search over stored feed posts, result tabs, paging and repeated titles. The second turns one
 * blog preference off before searching.
 */
using System.Linq;
using System.Text.RegularExpressions;
using LandeVel.Models;
using Xunit;

namespace LandeVel.Tests
{
    public class SearchTests
    {
        /// <summary>
        /// Reads the total from the "rows a-b of n" footer, so "rows 1-10 of 25" gives 25.
        /// </summary>
        static int Rows(string screen) => int.Parse(Regex.Match(screen, @"rows \d+-\d+ of (\d+)").Groups[1].Value);

        [Fact]
        public void SearchShowsLocalAndApiResultsInTabsLoadsMoreAndSaysWhenNothingMatches()
        {
            var phone = Phones.SignedIn("t2-search@example.com");
            var refused = Phones.Past(phone, "tap magnify", "tap magnify_blue");
            Assert.Contains("Digite o que deseja buscar.", refused);
            Assert.DoesNotContain("[Artigos]", refused);

            try
            {
                // Offline only the posts stored from the feed are found.
                Assert.Contains("Como implantar o ciclo PDCA", Phones.Past(phone, "offline", "type Buscar PDCA", "enter"));
                Assert.Contains("Nenhum resultado encontrado.", Phones.Past(phone, "type Buscar fornecedores", "enter"));
            }
            finally
            {
                // Sitting in finally, this puts the phone back online even when an offline
                // assertion fails, so the later steps run online.
                phone.Do("online");
            }
            Assert.Contains("Gestão de fornecedores", phone.Do("tap magnify_blue"));
            var once = Phones.Past(phone, "type Buscar PDCA", "enter");
            // Exactly one match of the title means the post is not listed twice.
            Assert.Single(Regex.Matches(once, "ciclo PDCA"));

            // A post stored from the feed's second page matches "qualidade" on the device and on the API.
            Preferences.MetrologyBlog = false;
            var first = Phones.Past(phone, "back", "scroll", "scroll", "tap magnify", "type Buscar qualidade", "enter");
            Assert.Contains("[Artigos]", first);
            Assert.Contains("[Podcasts]", first);
            var more = Phones.Past(phone, "scroll", "scroll");
            // Scrolling to the end must load more rows, which raises the total shown in the
            // footer.
            Assert.True(Rows(more) > Rows(first));
            var titles = Regex.Matches(first + phone.Do("scroll up") + more, @"^\d+\. (.+)$", RegexOptions.Multiline).Select(m => m.Groups[1].Value).ToList();
            // Titles are gathered from the first screen, the scrolled-up view and the loaded page.
            // Equal sequences mean no title repeats.
            Assert.Equal(titles.Distinct(), titles);
            var podcasts = phone.Do("tap Podcasts");
            Assert.Contains("[Ouvir] | Qualicast", podcasts);
            Assert.DoesNotContain("Blog da Qualidade |", podcasts);
        }

        [Fact]
        public void SearchLooksOnlyInTheChosenBlogsAndAlwaysInThePodcasts()
        {
            var phone = Phones.SignedIn("t2-search-blogs@example.com");
            Preferences.QualityBlog = false;
            var screen = Phones.Past(phone, "tap magnify", "type Buscar certificação", "enter");
            Assert.DoesNotContain("[Artigos]", screen);
            Assert.Contains("[Podcasts]", screen);
            Assert.Contains("[Ouvir] | Qualicast", screen);
        }
    }
}
