using System.Text.RegularExpressions;
using LandeVel.Models;
using Xunit;

namespace LandeVel.Tests
{
    public class SearchTests
    {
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
                phone.Do("online");
            }
            Assert.Contains("Gestão de fornecedores", phone.Do("tap magnify_blue"));
            var once = Phones.Past(phone, "type Buscar PDCA", "enter");
            Assert.Single(Regex.Matches(once, "ciclo PDCA"));

            var first = Phones.Past(phone, "type Buscar qualidade", "enter");
            Assert.Contains("[Artigos]", first);
            Assert.Contains("[Podcasts]", first);
            Assert.True(Rows(Phones.Past(phone, "scroll", "scroll")) > Rows(first));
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
