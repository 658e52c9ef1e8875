/*
 * End-to-end checks of accounts start a Phone in a data folder, send it text commands and compare
 * the screens it returns with the API's recorded state, the local database and the app settings.
 * Most tests begin from Phones.Fresh or Phones.SignedIn, or from a folder that was walked through
 * the three welcome steps and then started again with Phone.Start, so each launch reads what
 * earlier launches stored. ApiUser parses Api.State and picks the last saved copy of a user by
 * e-mail. ErrorApiUrl opens a local listener that fails every request; together with a closed port
 * and a wrong path, it drives the sync service's failure paths. AssertPalette reads the theme
 * entries from the app's resource dictionary.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using LandeVel.Enums;
using LandeVel.Helpers;
using LandeVel.Host;
using LandeVel.Models;
using LandeVel.Services;
using LandeVel.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace LandeVel.Tests
{
    public class AccountTests
    {
        [Fact]
        public void ProfileOffersSignInThenShowsTheUserAndSavesSwitchesThatTheFeedFollows()
        {
            var folder = Phones.NewFolder();
            // The first launch is walked through the three Avançar steps, so the second
            // Phone.Start from the same folder opens on the main page with nobody signed in.
            Phones.Past(Phone.Start(folder, Api.Url), "tap Avançar", "tap Avançar", "tap Avançar");
            var phone = Phone.Start(folder, Api.Url);
            Assert.Contains("[Entrar]", phone.Do("tab Perfil"));
            // Signed out, the profile menu still lists Editar and Sair, and choosing Sair raises a
            // warning alert instead of logging out.
            Assert.Contains("1. Editar\n2. Sair", phone.Do("tap dots"));
            Assert.Contains("alert: Atenção - Entre na sua conta", phone.Do("tap Sair"));
            // Cancelar dismisses that alert before the sign-in form is filled in and submitted.
            Phones.Past(phone, "answer Cancelar", "tap Entrar", "type E-mail perfil@example.com", "type Senha segredo1", "tap Entrar");

            // After sign-in the profile shows the account's name line and no longer offers Entrar.
            var screen = phone.Do("tab Perfil");
            Assert.Contains("perfil\n", screen);
            Assert.DoesNotContain("[Entrar]", screen);
            phone.Do("toggle Blog da Qualidade");
            // The switch is saved to the API at once, so the last stored copy of the user already
            // has QualityBlog false.
            Assert.False(ApiUser("perfil@example.com").GetProperty("Preferences").GetProperty("QualityBlog").GetBoolean());
            // Feed rows read "blog | title | date", so matching on "blog |" shows that the
            // switched-off blog's rows are gone and the other blog's rows remain.
            screen = phone.Do("tab Feed");
            Assert.Contains("Ferramentas da Qualidade |", screen);
            Assert.DoesNotContain("Blog da Qualidade |", screen);
            // The menu's Editar entry must open the edit page once someone is signed in.
            Assert.Contains("EditProfile", Phones.Past(phone, "tab Perfil", "tap dots", "tap Editar"));
        }

        [Fact]
        public void EditProfileMasksPhonesAndSavesNameCompanyPhotoAndLinkedAccounts()
        {
            // A few arbitrary bytes in a file serve as the picked photo, and the finally block
            // resets the picker with an empty photo command.
            var phone = Phones.SignedIn("edita@example.com");
            var photo = Path.Combine(Phones.NewFolder(), "me.png");
            File.WriteAllBytes(photo, new byte[] { 0x89, 0x50, 0x4E, 0x47, 1, 2, 3 });
            try
            {
                // The numbers are typed as plain digits and masked on input, and tap camera takes
                // the prepared photo.
                Phones.Past(phone, "photo " + photo, "tab Perfil", "tap dots", "tap Editar", "type Nome Edite Souza", "type Celular 11987654321",
                    "type Empresa Qualy", "type Telefone da empresa 1133334444", "tap camera");
                // Typing 15 digits into Telefone keeps only the first 11, so 113456789012345 is
                // shown as (11)34567-8901; the extra digits are dropped rather than rejected.
                var screen = phone.Do("type Telefone 113456789012345");
                Assert.Contains("<2 Celular: (11)98765-4321>", screen);
                Assert.Contains("<3 Telefone: (11)34567-8901>", screen);
                // Ten digits take the shorter mask, with four digits before the dash: 1133334444
                // becomes (11)3333-4444.
                Assert.Contains("<5 Telefone da empresa: (11)3333-4444>", screen);
                // Linking an account replaces its button, so the button's absence shows that the
                // link went through.
                Assert.DoesNotContain("[Entrar com Google]", phone.Do("tap Entrar com Google"));
                Assert.DoesNotContain("[Entrar com LinkedIn]", phone.Do("tap Entrar com LinkedIn"));
                Assert.Contains("Edite Souza", phone.Do("tap Salvar"));
            }
            finally
            {
                phone.Do("photo");
            }

            // The API keeps the masked forms of the numbers, not the raw digits. It also keeps a
            // non-empty Google identifier and the signed-in e-mail as the LinkedIn e-mail. The
            // locally stored profile image is the photo file in Base64.
            var user = ApiUser("edita@example.com");
            Assert.Equal("Edite Souza", user.GetProperty("Name").GetString());
            Assert.Equal("(11)98765-4321", user.GetProperty("MobileNumber").GetString());
            Assert.Equal("(11)34567-8901", user.GetProperty("PhoneNumber").GetString());
            Assert.Equal("Qualy", user.GetProperty("CompanyName").GetString());
            Assert.Equal("(11)3333-4444", user.GetProperty("CompanyPhoneNumber").GetString());
            Assert.NotEqual("", user.GetProperty("GoogleIdentifier").GetString());
            Assert.Equal("edita@example.com", user.GetProperty("LinkedinEmail").GetString());
            Assert.Equal(Convert.ToBase64String(File.ReadAllBytes(photo)), User.ImageProfile);
        }

        [Fact]
        public void SignUpChecksTheFieldsRatesThePasswordAndSignsTheNewAccountIn()
        {
            var phone = Phones.Fresh();
            // An empty form submitted from the sign-up page gives four required-field errors, one
            // "Campo obrigatório" line for each.
            var screen = Phones.Past(phone, "tap Avançar", "tap Avançar", "tap Avançar", "tap Criar conta", "tap Salvar");
            Assert.Equal(4, screen.Split('\n').Count(line => line == "Campo obrigatório"));
            // Strength is rated as the password is typed: three characters are under the minimum,
            // while abc1!! rates Aceitável.
            Assert.Contains("A senha deve ter no mínimo 6 caracteres.", phone.Do("type Senha abc"));
            Assert.Contains("Aceitável", phone.Do("type Senha abc1!!"));
            // A confirmation that differs only in its last character blocks sign-up, and the phone
            // stays on SignUpPage.
            screen = Phones.Past(phone, "type Nome Nina Prado", "type E-mail nina@example.com", "type Confirmar senha abc1!?", "tap Salvar");
            Assert.Contains("As senhas não conferem.", screen);
            Assert.Contains("SignUpPage", screen);

            // Printed keeps growing for the whole run, so the text from mark onwards holds only
            // what this sign-up printed.
            var mark = Phones.Printed.Length;
            Assert.Contains("FeedPage", Phones.Past(phone, "type Confirmar senha abc1!!", "tap Salvar"));
            Assert.Contains("[sign-in] signed up Nina Prado nina@example.com", Phones.Printed.Substring(mark));
            Assert.Contains("Nina Prado", phone.Do("tab Perfil"));
            // The new account reaches the API under the name given in the form.
            Assert.Equal("Nina Prado", ApiUser("nina@example.com").GetProperty("Name").GetString());
        }

        [Fact]
        public void SignInBringsTheAccountsProfilePreferencesFavouritesAndListsFromTheApi()
        {
            var phone = Phones.SignedIn("volta@example.com");
            // The first phone favourites post 1, creates the list Leituras, switches a blog off
            // and renames the account.
            Phones.Past(phone, "tap 1", "tap dots", "answer Favoritar", "back", "tab Minhas listas", "tap Nova lista", "type Nome da lista Leituras", "tap Criar",
                "tab Perfil", "toggle Ferramentas da Qualidade", "tap dots", "tap Editar", "type Nome Volta Lima", "tap Salvar");

            // A second phone signing in to the same account has to rebuild all of this from the
            // API alone.
            var other = Phones.SignedIn("volta@example.com");
            var screen = other.Do("tab Perfil");
            Assert.Contains("Volta Lima", screen);
            Assert.Contains("(off) Ferramentas da Qualidade", screen);
            screen = other.Do("tab Minhas listas");
            // The favourite made on the first phone counts towards the Favoritos list.
            Assert.Contains("Favoritos | 1 posts", screen);
            Assert.Contains("Leituras", screen);
        }

        [Fact]
        public void LogOutClearsTheUserPreferencesAndLists()
        {
            var phone = Phones.SignedIn("sai@example.com");
            Phones.Past(phone, "tap 1", "tap dots", "answer Favoritar", "back", "tab Minhas listas", "tap Nova lista", "type Nome da lista Minha", "tap Criar",
                "tab Perfil", "toggle Novos vídeos", "tap dots", "tap Sair");
            // Sair asks for confirmation, and Sim logs out and returns to the feed.
            var screen = phone.Do("answer Sim");

            Assert.Contains("FeedPage", screen);
            screen = phone.Do("tab Perfil");
            Assert.Contains("[Entrar]", screen);
            // Logging out resets the profile switches, so Novos vídeos, which was turned off
            // before, reads on again.
            Assert.Contains("(on) Novos vídeos", screen);
            // The stored user identifier and the favourite hashes are both emptied.
            Assert.Equal("", User.GetUserIdentifier());
            Assert.Equal("", Preferences.FavoritePosts);
            screen = phone.Do("tab Minhas listas");
            Assert.Contains("Favoritos | 0 posts", screen);
            // The tab title itself contains "Minha", so it is cut out before checking that the
            // list named Minha is gone.
            Assert.DoesNotContain("Minha", screen.Replace("Minhas listas", ""));
            using var db = App.GetConnection();
            // The lists are deleted from the local MyList table, not just hidden from the screen.
            Assert.Equal(0, db.Table<MyList>().Count());
        }

        [Fact]
        public void DarkModeSwitchesThePaletteAndTheStatusBarAndLastsAcrossLaunches()
        {
            var folder = Phones.NewFolder();
            Phones.Past(Phone.Start(folder, Api.Url), "tap Avançar", "tap Avançar", "tap Avançar");
            var phone = Phone.Start(folder, Api.Url);
            var mark = Phones.Printed.Length;
            // Turning dark mode on makes "[status bar] DARK" the last printed line, and it
            // switches the palette to a black page, white text and the close icon.
            Phones.Past(phone, "tab Perfil", "toggle Modo escuro");
            Assert.EndsWith("[status bar] DARK\n", Phones.Printed.Substring(mark));
            AssertPalette("#000000", "#FFFFFF", "close");

            // A new start from the same folder must restore dark mode and its palette before any
            // page is visited.
            phone = Phone.Start(folder, Api.Url);
            AssertPalette("#000000", "#FFFFFF", "close");
            Assert.Contains("(on) Modo escuro", phone.Do("tab Perfil"));

            mark = Phones.Printed.Length;
            phone.Do("toggle Modo escuro");
            // Turning it off prints LIGHT, gives the light grey page with black text and switches
            // to the dark_close icon.
            Assert.EndsWith("[status bar] LIGHT\n", Phones.Printed.Substring(mark));
            AssertPalette("#F7F7F7", "#000000", "dark_close");
        }

        [Fact]
        public void PendingActionsAreSentAtTheNextStartAndFetchedAtSignInOnAnotherPhone()
        {
            var phone = Phones.SignedIn("acoes@example.com");
            var folder = Phone.DefaultDataFolder;
            // Favouriting post 2 creates exactly one local action that is not yet synced, and the
            // API does not know its identifier yet.
            Phones.Past(phone, "tap 2", "tap dots", "answer Favoritar", "back");
            var pending = Actions().Single(a => !a.Sync && a.DateFavored != null);
            Assert.DoesNotContain(pending.Identifier, Api.State());

            // A restart from the same data folder sends the pending action. The record is then
            // flagged as synced, and the API holds its post hash and the signed-in user's
            // identifier.
            Phone.Start(folder, Api.Url);
            Assert.True(Actions().Single(a => a.Identifier == pending.Identifier).Sync);
            var sent = JsonDocument.Parse(Api.State()).RootElement.GetProperty("actions").EnumerateArray()
                .Single(a => a.GetProperty("Identifier").GetString() == pending.Identifier);
            Assert.Equal(pending.PostHash, sent.GetProperty("PostHash").GetString());
            Assert.Equal(User.IdentIdentifier, sent.GetProperty("UserIdentifier").GetString());

            // Signing in again imports the account's actions from the API, and the fetched record
            // keeps its favourite date and counts as synced.
            Phones.SignedIn("acoes@example.com");
            var fetched = Actions().Single(a => a.Identifier == pending.Identifier);
            Assert.Equal(pending.PostHash, fetched.PostHash);
            Assert.NotNull(fetched.DateFavored);
            Assert.True(fetched.Sync);
        }

        [Fact]
        public void SignUpNeedsEveryFieldAndAMatchingConfirmationAndRatesPasswordsInTiers()
        {
            // A name of a single space fails Validade and sets EmptyName, so whitespace counts as
            // empty; a real name then lets the same form pass.
            var form = new SignUpViewModel("c", 5, "a", QualiexAuth.EEnvironmentType.Prod) { Name = " ", Email = "t@example.com", Password = "abc", ConfirmPassword = "abc" };
            Assert.False(form.Validade());
            Assert.True(form.EmptyName);
            form.Name = "Tia";
            Assert.True(form.Validade());

            // Each tier pairs a password with the message and strength that CheckPasswordStrength
            // must set. Fewer than 6 or more than 15 characters gives strength 0. Eight lowercase
            // letters give 0.2, and adding digits gives 0.4. Six characters mixing letters, a
            // digit and symbols give 0.6. Mixed case with a symbol gives 0.8, and the same mix at
            // the 15-character limit gives 1.
            var tiers = new (string Password, string Message, float Strength)[]
            {
                ("abc12", "A senha deve ter no mínimo 6 caracteres.", 0),
                ("Abcdefgh12!xyzwq", "A senha deve ter no máximo 15 caracteres.", 0),
                ("abcdefgh", "Muito fraca", 0.2f),
                ("abcdef12", "Fraca", 0.4f),
                ("abc1!!", "Aceitável", 0.6f),
                ("Abcdef12!x", "Forte", 0.8f),
                ("Abcdefgh12!xyzw", "Muito forte", 1),
            };
            foreach (var tier in tiers)
            {
                form.Password = tier.Password;
                form.CheckPasswordStrength();
                // Message and strength are compared as one pair, so a failure shows both values.
                Assert.Equal((tier.Message, tier.Strength), (form.PasswordStrengthMessage, form.PasswordStrength));
            }
        }

        [Fact]
        public void EachActionOnAPostLeavesItsOneRecordUnsentUntilMarkedSentAndFetchedActionsCountAsSent()
        {
            Phones.Fresh();
            using var db = App.GetConnection();
            var actions = new UserActionService(db);
            // SetDateFavored returns true and leaves exactly one unsynced record for the post.
            Assert.True(actions.SetDateFavored("b1p01", DateTimeOffset.UtcNow).Result);
            var pending = actions.GetListSync();
            Assert.Equal("b1p01", pending.Single().PostHash);
            // SetSync marks the records it is given as synced, which empties the unsynced list.
            actions.SetSync(pending).Wait();
            Assert.Empty(actions.GetListSync());

            // A later action on the same post reuses the same record, with the same Identifier. It
            // keeps the favourite date, adds the read date and makes the record unsynced again.
            actions.SetDateRead("b1p01", DateTimeOffset.UtcNow).Wait();
            var again = actions.GetListSync().Single();
            Assert.Equal(pending[0].Identifier, again.Identifier);
            Assert.NotNull(again.DateFavored);
            Assert.NotNull(again.DateRead);

            // Imported actions are stored as synced, so the unsynced list still holds only the
            // record for b1p01.
            actions.Import(new System.Collections.Generic.List<UserAction> { new UserAction { Identifier = "de-outro-aparelho", PostHash = "b1p02" } }).Wait();
            Assert.True(actions.GetByPostHash("b1p02").Sync);
            Assert.Single(actions.GetListSync());
            // A null post hash is refused, and the call returns false.
            Assert.False(actions.SetDateFavored(null, DateTimeOffset.UtcNow).Result);
        }

        [Fact]
        public async Task ApiSyncReportsFailureAndKeepsLocalDataWhenTheApiIsDownOrAnswersWithAnError()
        {
            Phones.Fresh();
            // A local user, an FCM token, a pending action and an unsynced list are set up, so
            // that each failing call can be checked to leave them untouched.
            User.IdentIdentifier = "conta-sem-api";
            User.Name = "Local";
            AppSettings.FCMToken = "token-sem-api";
            using var db = App.GetConnection();
            await new UserActionService(db).SetDateFavored("b1p01", DateTimeOffset.UtcNow);
            new MyListService(db).Import(new System.Collections.Generic.List<MyList> { new MyList { Identifier = "l1", Name = "Local", UserIdentifier = "conta-sem-api" } });

            // Three kinds of failure are covered: a closed port, an address where the API does not
            // answer under nada/, and a server that answers 500 with a JSON body.
            foreach (var url in new[] { PushTests.ClosedApiUrl(), Api.Root + "nada/", ErrorApiUrl() })
            {
                AppSettings.ApiUrl = url;
                // Each call gets a new service on its own connection.
                ApiSyncService Sync() => new ApiSyncService(App.GetConnection());
                Assert.False(await Sync().SaveUserData());
                Assert.False(await Sync().SendTelemetry());
                Assert.False(await Sync().SendDontSyncMyList());
                Assert.False(await Sync().SendFCMToken());
                Assert.False(await Sync().GetTelemetry());
                Assert.False(await Sync().GetMyLists());
                Assert.False(await Sync().GetPosts(0));
                // GetPreferences returns nothing to check here; it only has to finish without
                // throwing.
                await Sync().GetPreferences("conta-sem-api");
                // The read calls fall back to empty results: a post without a hash, no post for
                // the slug, and an empty search.
                Assert.Null((await Sync().GetPost("b1p01")).Hash);
                Assert.Null(await Sync().GetPostBySlug("incerteza-de-medicao-explicada"));
                Assert.Empty(await Sync().SearchAPI("ISO", new System.Collections.Generic.List<EBlogs>(), 0));

                // Nothing local is lost or overwritten: the action stays pending, the list stays
                // unsynced, the token stays unsent and the name stays Local.
                Assert.Single(new UserActionService(db).GetListSync());
                Assert.Equal("Local", new MyListService(db).GetListDontSync().Single().Name);
                Assert.False(AppSettings.FCMTokenSended);
                Assert.Equal("Local", User.Name);
            }
        }

        /// <summary>An API address that answers every request with a server error and a JSON body.</summary>
        static string ErrorApiUrl()
        {
            // The address from ClosedApiUrl is taken by this listener, so requests to it land in
            // the loop below.
            var url = PushTests.ClosedApiUrl();
            var listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            // The loop runs on a pool thread for the rest of the process. Each request gets status
            // 500 and a small JSON error body, and then the response is closed.
            Task.Run(async () =>
            {
                while (true)
                {
                    var context = await listener.GetContextAsync();
                    context.Response.StatusCode = 500;
                    await context.Response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes("{\"Message\":\"Erro interno\"}"));
                    context.Response.Close();
                }
            });
            return url;
        }

        /// <summary>
        /// Each call opens a new connection and reads every stored action, synced or not.
        /// </summary>
        static System.Collections.Generic.List<UserAction> Actions()
        {
            using var db = App.GetConnection();
            return db.Table<UserAction>().ToList();
        }

        /// <summary>
        /// The three resources compared here are the ones the dark-mode switch changes; page and
        /// text colours are given as hex strings.
        /// </summary>
        static void AssertPalette(string page, string text, string closeIcon)
        {
            var resources = Application.Current.Resources;
            Assert.Equal(Color.FromHex(page), resources["PageBackgroundColor"]);
            Assert.Equal(Color.FromHex(text), resources["PrimaryTextColor"]);
            Assert.Equal(closeIcon, resources["CloseImageSource"]);
        }

        /// <summary>The user the app saved to the API, by e-mail.</summary>
        internal static JsonElement ApiUser(string email) =>
            JsonDocument.Parse(Api.State()).RootElement.GetProperty("users").EnumerateArray()
                .Last(u => u.GetProperty("IdentEmail").GetString() == email);
    }
}
