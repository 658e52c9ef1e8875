/*
 * Exercises the user's post lists end to end. It covers favourites set from the reader and the
 * player, and own lists created, filled, renamed and deleted through the UI. It also covers a list
 * made offline and sent on the next start, the hash-list helpers in Preferences, and MyListService
 * with ApiSyncService called directly. Assertions compare three views of the same data: the
 * screens and toasts the phone prints, the rows read back through App.GetConnection, and the JSON
 * state reported by Api.State(). Favourites keep each hash followed by '::', while an own list's
 * Posts keeps each hash followed by a single ':'.
 */
using System;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using LandeVel.Host;
using LandeVel.Models;
using LandeVel.Services;
using Xamarin.Essentials;
using Xunit;

namespace LandeVel.Tests
{
    public class ListTests
    {
        /// <summary>The list as the API stand-in received it, or null.</summary>
        static JsonElement? ListInApi(string identifier) => JsonDocument.Parse(Api.State()).RootElement.GetProperty("lists")
            .EnumerateArray().Where(l => l.GetProperty("Identifier").GetString() == identifier).Select(l => (JsonElement?)l).FirstOrDefault();

        /// <summary>
        /// Reads the FavoritePosts string from the preferences of the user whose IdentIdentifier
        /// matches the signed-in User. Single throws if no user, or more than one user, has that
        /// identifier.
        /// </summary>
        static string FavoritesInApi() => JsonDocument.Parse(Api.State()).RootElement.GetProperty("users").EnumerateArray()
            .Single(u => u.GetProperty("IdentIdentifier").GetString() == User.IdentIdentifier)
            .GetProperty("Preferences").GetProperty("FavoritePosts").GetString();

        /// <summary>
        /// Returns the first stored list with that name, or null when there is none. It opens and
        /// disposes its own connection on each call.
        /// </summary>
        static MyList Stored(string name)
        {
            using var conn = App.GetConnection();
            return conn.Table<MyList>().FirstOrDefault(l => l.Name == name);
        }

        [Fact]
        public void FavouritesFromReaderAndPlayerFillTheFavoritesListUntilUnfavourited()
        {
            var phone = Phones.SignedIn("t2-favorites@example.com");
            // Later toasts are read only from this offset, so output from signing in does not
            // count.
            var printed = Phones.Printed.Length;
            Phones.Past(phone, "tap ISO 9001:2015", "tap dots", "answer Favoritar");
            Assert.Contains("[toast] Postagem adicionada aos favoritos", Phones.Printed.Substring(printed));
            Phones.Past(phone, "back", "tap Podcasts", "tap 1", "tap REPRODUZIR", "tap dots", "answer Favoritar");

            // Both favourites reach the API in the order they were added: the article b1p01 from
            // the reader, then the episode b2p01 from the player.
            Assert.Equal("b1p01::b2p01::", FavoritesInApi());
            Assert.Contains("Favoritos | 2 posts", Phones.Past(phone, "back", "back", "tab Minhas listas"));
            var list = phone.Do("tap Favoritos");
            Assert.Contains("[Artigos]", list);
            Assert.Contains("[Podcasts]", list);

            // Unfavouriting asks for confirmation before the post is removed. Going back then
            // shows the favourites list without its articles section.
            Phones.Past(phone, "tap ISO 9001:2015", "tap dots", "answer Desfavoritar", "answer Sim", "back");
            Assert.Contains("[toast] Postagem removida dos favoritos", Phones.Printed.Substring(printed));
            Assert.DoesNotContain("[Artigos]", phone.Screen());
            Phones.Past(phone, "tap 1", "tap REPRODUZIR", "tap dots", "answer Desfavoritar", "answer Sim", "back", "back");
            Assert.Contains("Nenhuma postagem por aqui", phone.Screen());
            // After both removals, neither the local preference nor the API holds any favourite
            // hash.
            Assert.Equal("", Preferences.FavoritePosts);
            Assert.Equal("", FavoritesInApi());
        }

        [Fact]
        public void OwnListIsCreatedFilledRenamedAndDeletedAndEachChangeReachesTheApi()
        {
            var phone = Phones.SignedIn("t2-lists@example.com");
            var lists = phone.Do("tab Minhas listas");
            // A newly signed-in account already shows the Favoritos and Downloads lists, each with
            // no posts.
            Assert.Contains("Favoritos | 0 posts", lists);
            Assert.Contains("Downloads | 0 posts", lists);
            Assert.Contains("Leituras | 0 posts", Phones.Past(phone, "tap Nova lista", "type Nome da lista Leituras", "tap Criar"));
            // The stored row's Identifier is the key used to find the same list in the API state.
            var id = Stored("Leituras").Identifier;
            Assert.Equal("Leituras", ListInApi(id)?.GetProperty("Name").GetString());

            var printed = Phones.Printed.Length;
            Assert.Contains("PostReaderPage", Phones.Past(phone, "tab Feed", "tap ISO 9001:2015", "tap dots", "answer Adicionar à lista", "tap Leituras"));
            Assert.Contains("PostReaderPage", Phones.Past(phone, "back", "tap Podcasts", "tap 1", "tap ADICIONAR", "tap Leituras"));
            // Each addition, one from the reader and one from the player, prints one toast, so
            // exactly two are expected.
            Assert.Equal(2, Regex.Matches(Phones.Printed.Substring(printed), "Postagem adicionada à lista").Count);
            // An own list separates hashes with a single ':', unlike the '::' of favourites.
            Assert.Equal("b1p01:b2p01:", ListInApi(id)?.GetProperty("Posts").GetString());
            Assert.Contains("Leituras | 2 posts", Phones.Past(phone, "back", "tab Minhas listas"));
            var opened = phone.Do("tap Leituras");
            Assert.Contains("[Artigos]", opened);
            Assert.Contains("ISO 9001:2015", opened);
            Assert.Contains("[Ouvir] | Qualicast", phone.Do("tap Podcasts"));

            // Removing the article from inside the list returns to that list's posts page. Only
            // the episode remains on the API.
            var after = Phones.Past(phone, "tap Artigos", "tap ISO 9001:2015", "tap dots", "answer Remover da lista", "answer Sim");
            Assert.Contains("MyListPostsPage: Leituras", after);
            Assert.DoesNotContain("[Artigos]", after);
            Assert.Equal("b2p01:", ListInApi(id)?.GetProperty("Posts").GetString());

            Assert.Contains("MyListPostsPage: Estudos", Phones.Past(phone, "tap dots", "answer Renomear", "type Nome da lista Estudos", "tap Renomear"));
            Assert.Equal("Estudos", ListInApi(id)?.GetProperty("Name").GetString());
            // Deleting the list returns to the lists page. The API keeps the list but with Removed
            // set.
            var gone = Phones.Past(phone, "tap dots", "answer Remover");
            Assert.Contains("MyListPage", gone);
            Assert.DoesNotContain("Estudos", gone);
            Assert.True(ListInApi(id)?.GetProperty("Removed").GetBoolean());
        }

        [Fact]
        public void ListsChangedOfflineAreKeptAndSentAtTheNextOnlineStart()
        {
            var phone = Phones.SignedIn("t2-offline-list@example.com");
            // The signed-in phone's data folder is read from LANDEVEL_DATA, so the second start
            // below opens the same data.
            var folder = Environment.GetEnvironmentVariable("LANDEVEL_DATA");
            try
            {
                Phones.Past(phone, "offline", "tab Minhas listas", "tap Nova lista", "type Nome da lista Viagem", "tap Criar");
            }
            finally
            {
                // Going back online in finally keeps a failed step from leaving the shared phone
                // state offline for later tests.
                phone.Do("online");
            }
            var list = Stored("Viagem");
            // A list created offline is stored with MylistSync false and has not reached the API.
            Assert.False(list.MylistSync);
            Assert.Null(ListInApi(list.Identifier));

            // A new start on the same folder while online sends the pending list. After that, the
            // API has it and the row's MylistSync is true.
            Assert.Contains("Viagem | 0 posts", Phone.Start(folder, Api.Url).Do("tab Minhas listas"));
            Assert.Equal("Viagem", ListInApi(list.Identifier)?.GetProperty("Name").GetString());
            Assert.True(Stored("Viagem").MylistSync);
        }

        [Fact]
        public void PreferencesHashListsAddOnceAndRemoveOnlyTheGivenHash()
        {
            // Adding a1 a second time changes nothing, so the string stays a1::b2::c3::. Removing
            // b2, then a1, then the absent x9 leaves only c3::.
            var phone = Phones.Fresh();
            Preferences.AddPostInFavorite("a1");
            Preferences.AddPostInFavorite("b2");
            Preferences.AddPostInFavorite("c3");
            Preferences.AddPostInFavorite("a1");
            Assert.Equal("a1::b2::c3::", Preferences.FavoritePosts);
            Preferences.RemovePostInFavorite("b2");
            Assert.Equal("a1::c3::", Preferences.FavoritePosts);
            Preferences.RemovePostInFavorite("a1");
            Preferences.RemovePostInFavorite("x9");
            Assert.Equal("c3::", Preferences.FavoritePosts);
            Assert.False(Preferences.IsFavorite("a1"));
            Assert.True(Preferences.IsFavorite("c3"));
            // A blank hash is not reported as a favourite, even though the stored string contains
            // separators.
            Assert.False(Preferences.IsFavorite(" "));

            Preferences.AddPostInDownload("a1");
            Preferences.AddPostInDownload("b2");
            Preferences.RemovePostInDownload("a1");
            Assert.Equal("b2::", Preferences.DownloadPosts);
            // Download and read lists follow the same rules: duplicates are ignored, and a null
            // hash is never reported as downloaded. ResetDownload empties the download list.
            Assert.False(Preferences.IsDownloaded(null));
            Preferences.ResetDownload();
            Assert.False(Preferences.IsDownloaded("b2"));

            Preferences.AddPostInRead("r1");
            Preferences.AddPostInRead("r1");
            Assert.Equal("r1::", Preferences.ReadPosts);
            Assert.True(Preferences.IsRead("r1"));
            phone.Do("show");
        }

        [Fact]
        public async Task MyListServiceKeepsColonEndedHashesAndSendsRemovalsWhenItCan()
        {
            var phone = Phones.SignedIn("t2-service@example.com");
            var list = new MyList { Name = "Serviço" };
            using (var conn = App.GetConnection())
            {
                var service = new MyListService(conn);
                Assert.True(await service.Insert(list));
                await service.InsertPostInList(list, new Post { Hash = "b1p01" });
                await service.InsertPostInList(list, new Post { Hash = "b1p02" });
                await service.InsertPostInList(list, new Post { Hash = "b1p03" });
                // Removing the middle hash leaves b1p01:b1p03: both on the list object and on the
                // API, so each change was sent while online.
                await service.DeletePostFromList(list, new Post { Hash = "b1p02" });
            }
            Assert.Equal("b1p01:b1p03:", list.Posts);
            Assert.Equal("b1p01:b1p03:", ListInApi(list.Identifier)?.GetProperty("Posts").GetString());
            Assert.True(Stored("Serviço").MylistSync);

            try
            {
                // Connectivity.NetworkAccess is set directly to force offline. It is restored in
                // finally because it is static and shared with later tests.
                Connectivity.NetworkAccess = NetworkAccess.None;
                using var conn = App.GetConnection();
                Assert.True(await new MyListService(conn).Delete(list));
            }
            finally
            {
                Connectivity.NetworkAccess = NetworkAccess.Internet;
            }
            using (var conn = App.GetConnection())
            {
                var service = new MyListService(conn);
                // Offline, Delete still returns true. The list leaves GetLists but stays in
                // GetListDontSync, and the API copy keeps Removed false.
                Assert.DoesNotContain(service.GetLists(), l => l.Identifier == list.Identifier);
                Assert.Contains(service.GetListDontSync(), l => l.Identifier == list.Identifier);
            }
            Assert.False(ListInApi(list.Identifier)?.GetProperty("Removed").GetBoolean());

            // SendDontSyncMyList sends the pending removal. Afterwards the API shows Removed and
            // no unsynced list is left.
            using (var conn = App.GetConnection())
                Assert.True(await new ApiSyncService(conn).SendDontSyncMyList());
            Assert.True(ListInApi(list.Identifier)?.GetProperty("Removed").GetBoolean());
            using (var conn = App.GetConnection())
                Assert.Empty(new MyListService(conn).GetListDontSync());
            phone.Do("show");
        }
    }
}
