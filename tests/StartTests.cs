/*
 * Starts a phone twice on the same folder. On the first launch the welcome shows, and three
 * Avançar taps lead to login. The second launch opens the feed page with Minhas listas and Perfil.
 */
using LandeVel.Host;
using Xunit;

namespace LandeVel.Tests
{
    public class StartTests
    {
        [Fact]
        public void FirstLaunchShowsTheWelcomeOnceThenLaterLaunchesOpenTheMainPage()
        {
            var folder = Phones.NewFolder();
            var phone = Phone.Start(folder, Api.Url);
            Assert.Contains("WelcomePage", phone.Screen());
            Assert.Contains("LoginPage", Phones.Past(phone, "tap Avançar", "tap Avançar", "tap Avançar"));

            var again = Phone.Start(folder, Api.Url);
            var screen = again.Screen();
            Assert.Contains("FeedPage", screen);
            Assert.Contains("Minhas listas", screen);
            Assert.Contains("Perfil", screen);
        }
    }
}
