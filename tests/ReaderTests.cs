/*
 * Tests the post reader and the comments page. It covers a post's content, authors and image,
 * marking a post read from the menu, and sharing an episode from both the reader and the player.
 * It also covers the Disqus thread page built for comments, both signed in and signed out. Shown
 * returns the top page of the navigation stack, and CommentPage pulls the HTML given to that
 * page's WebviewComments view. This lets assertions inspect view state that the printed screen
 * does not show.
 */
using System;
using System.Linq;
using LandeVel.Enums;
using LandeVel.Helpers;
using LandeVel.Host;
using LandeVel.Models;
using LandeVel.Services;
using LandeVel.Views;
using Xamarin.Forms;
using Xunit;

namespace LandeVel.Tests
{
    public class ReaderTests
    {
        static Page Shown(Phone phone) => phone.App.MainPage.Navigation.NavigationStack.Last();

        /// <summary>
        /// Throws if the top page has no WebviewComments or if its source is not an HTML source.
        /// </summary>
        static string CommentPage(Phone phone) => ((HtmlWebViewSource)Shown(phone).FindByName<WebView>("WebviewComments").Source).Html;

        [Fact]
        public void ReadingAPostShowsItWithItsAuthorsAndMarksItReadFromTheMenuWithTheReadDate()
        {
            var post = FeedTests.Seed.Posts.First(p => p.Hash == "b1p04");
            var phone = Phones.SignedIn("leitora@example.com");
            var screen = Phones.Past(phone, "scroll", "tap " + FeedTests.Title(post));
            Assert.Contains("=== PostReaderPage", screen);
            Assert.Contains(FeedTests.Title(post) + "\nBlog da Qualidade\n", screen);
            Assert.Contains($"<web> Por Ana Ribeiro, Bruno Lima em {FeedTests.Day(post)} {FeedTests.Title(post)} – ", screen);
            // The image comes from the view model's ImagePost, a URI source whose path ends with
            // the post hash.
            Assert.EndsWith("/images/b1p04.png", ((UriImageSource)((PostReaderPage)Shown(phone)).PostReaderViewModel.ImagePost).Uri.ToString());

            Assert.Contains("[Marcar como lida]", phone.Do("tap dots"));
            phone.Do("answer Marcar como lida");
            Assert.Contains("[toast] Postagem marcada como lida", Phones.Printed);
            Assert.True(Preferences.IsRead("b1p04"));
            // Once the post is read, the menu no longer offers to mark it read.
            Assert.DoesNotContain("[Marcar como lida]", phone.Do("tap dots"));
            // The read date is kept on the user action for the post and must fall within the last
            // two minutes.
            using (var conn = App.GetConnection())
                Assert.True(new UserActionService(conn).GetByPostHash("b1p04").DateRead > DateTimeOffset.UtcNow.AddMinutes(-2));

            // A post stored with its body shows its web image; with the API down, a post stored
            // without its body opens as stored.
            var stored = FeedTests.Seed.Posts.First(p => p.Hash == "b1p05");
            using (var conn = App.GetConnection())
                conn.Execute("UPDATE posts SET Content = ? WHERE Hash = ?", "<p>Guardado</p>", stored.Hash);
            // Cancelar dismisses the menu opened by the previous tap, before going back to the
            // feed.
            Phones.Past(phone, "answer Cancelar", "back", "tap " + FeedTests.Title(stored));
            Assert.EndsWith("/images/b1p05.png", ((UriImageSource)((PostReaderPage)Shown(phone)).PostReaderViewModel.ImagePost).Uri.ToString());
            var other = FeedTests.Seed.Posts.First(p => p.Hash == "b1p06");
            // Switching AppSettings.ApiUrl to a closed port makes any fetch of b1p06's body fail,
            // yet the post must still open without errors.
            AppSettings.ApiUrl = PushTests.ClosedApiUrl();
            Assert.Contains(FeedTests.Title(other) + "\nBlog da Qualidade\n", Phones.Past(phone, "back", "tap " + FeedTests.Title(other)));
            Assert.Empty(phone.Errors);
        }

        [Fact]
        public void APodcastIsSharedFromTheReaderAndFromThePlayer()
        {
            var episode = FeedTests.Seed.Posts.First(p => p.Hash == "b2p01");
            var shared = $"[share] {FeedTests.Title(episode)} {episode.Link}";
            var phone = FeedTests.Feed();
            var reader = Phones.Past(phone, "card 2", "tap 1");
            // Episodes get no menu in the reader.
            Assert.Contains("toolbar: [share_variant] [comments]", reader);
            var printed = Phones.Printed.Length;
            phone.Do("tap share_variant");
            Assert.Contains("=== PlayerPage", phone.Do("tap REPRODUZIR"));
            phone.Do("tap share_variant_white");
            // Exactly two share lines are expected, one from the reader and one from the player,
            // each with the same title and link.
            Assert.Equal(new[] { shared, shared }, Phones.Printed.Substring(printed).Split('\n').Where(l => l.StartsWith("[share]")));
        }

        [Fact]
        public void CommentsOpenTheBlogsThreadOfThePostAndTurnDarkInDarkMode()
        {
            var post = FeedTests.Seed.Posts.First(p => p.Hash == "b1p01");
            var phone = Phones.SignedIn("comenta@example.com");
            Assert.Contains("=== CommentsPage: Comentários", Phones.Past(phone, "tap 1", "tap comments"));
            var html = CommentPage(phone);
            // A Blog da Qualidade post gets the blogdaqualidade shortname, its own link and title,
            // and a white background in light mode.
            Assert.Contains("shortname: \"blogdaqualidade\"", html);
            Assert.Contains($"url: \"{post.Link}\"", html);
            Assert.Contains($"title: \"{FeedTests.Title(post)}\"", html);
            Assert.Contains("background: rgb(255,255,255)", html);

            // Dark mode is switched on from the Perfil tab, and the comments page opened
            // afterwards gets the dark background.
            Phones.Past(phone, "back", "back", "tab Perfil", "toggle Modo escuro", "tab Feed", "tap 1", "tap comments");
            Assert.Contains("background: rgb(21,21,21)", CommentPage(phone));
        }

        [Fact]
        public void CommentsAskASignedOutReaderToSignInAndNoReadDateIsKeptForThem()
        {
            var phone = FeedTests.Feed();
            // A signed-out reader gets an alert asking them to sign in instead of comments.
            // Answering Entrar leads to the login page.
            Assert.Contains("*** alert: Atenção - Entre na sua conta", Phones.Past(phone, "tap 1", "tap comments"));
            Assert.Contains("=== LoginPage", phone.Do("answer Entrar"));
            // Opening a post while signed out stores no user action.
            using (var conn = App.GetConnection())
                Assert.Empty(new UserActionService(conn).GetList());
        }

        [Fact]
        public void CommentPageGetsEachBlogsShortnameTheEscapedUrlAndTitleAndTheDarkBackgroundOnlyInDarkMode()
        {
            string Page(bool dark, EBlogs blog, string title)
            {
                // GetContent is waited on with Result, so this helper runs synchronously.
                var service = new DisqusService(dark);
                service.AddParameters(new Post { BlogId = blog, Link = "https://blogdametrologia.example/r-r/", Title = title });
                return service.GetContent().Result;
            }

            var light = Page(false, EBlogs.BLOG_METROLOGIA, "MSA \"R&R\" C:\\dados");
            Assert.Contains("shortname: \"blogdametrologia\"", light);
            Assert.Contains("url: \"https://blogdametrologia.example/r-r/\"", light);
            // Quotes and backslashes in the title are escaped with a backslash inside the
            // JavaScript string, while the ampersand is left as it is.
            Assert.Contains("title: \"MSA \\\"R&R\\\" C:\\\\dados\"", light);
            Assert.Contains("background: rgb(255,255,255)", light);
            Assert.DoesNotContain("rgb(21,21,21)", light);

            // With dark mode on, only the dark background appears and the white one is absent.
            var dark = Page(true, EBlogs.QUALIDADE_PARA_SAUDE, "Segurança");
            Assert.Contains("shortname: \"qualidadeparasaude\"", dark);
            Assert.Contains("background: rgb(21,21,21)", dark);
            Assert.DoesNotContain("rgb(255,255,255)", dark);
            Assert.Contains("shortname: \"ferramentas-da-qualidade\"", Page(false, EBlogs.FERRAMENTAS_QUALIDADE, "x"));
            Assert.Contains("shortname: \"qualicast\"", Page(false, EBlogs.QUALICAST, "x"));
        }
    }
}
