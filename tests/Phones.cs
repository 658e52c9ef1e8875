using System;
using System.IO;
using System.Text;
using LandeVel.Host;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LandeVel.Tests
{
    /// <summary>
    /// Starts the app as host/ does, on a fresh data folder, against the API stand-in; what the
    /// stand-ins print (toasts, shares, notifications) is kept in Printed.
    /// </summary>
    public static class Phones
    {
        static readonly StringWriter printed = new StringWriter(new StringBuilder());

        static Phones()
        {
            Console.SetOut(TextWriter.Synchronized(printed));
        }

        public static string Printed => printed.ToString();

        public static string NewFolder() => Directory.CreateTempSubdirectory("landevel-").FullName;

        public static Phone Fresh(string url = null) => Phone.Start(NewFolder(), Api.Url, url);

        /// <summary>A first launch through the welcome and the sign-in of the given e-mail.</summary>
        public static Phone SignedIn(string email, string url = null)
        {
            var phone = Fresh(url);
            Past(phone, "tap Avançar", "tap Avançar", "tap Avançar", "type E-mail " + email, "type Senha segredo1");
            Assert.Contains("FeedPage", phone.Do("tap Entrar"));
            return phone;
        }

        /// <summary>Runs the commands and returns the last screen.</summary>
        public static string Past(Phone phone, params string[] commands)
        {
            var screen = phone.Screen();
            foreach (var command in commands)
                screen = phone.Do(command);
            return screen;
        }
    }
}
