/*
 * Covers push notifications: the registration token and its delivery to the API, and how a shown
 * notification is titled and opened. The first test starts on an address where nothing listens, so
 * the token is kept unsent. It then restarts the same folder against Api.Url and expects the token
 * sent along with the device id. A push then prints a notification, and tapping it opens the post.
 * The second test calls ShowNotification with each blog id and checks the printed title.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using LandeVel.Helpers;
using LandeVel.Host;
using Xunit;

namespace LandeVel.Tests
{
    public class PushTests
    {
        [Fact]
        public void ATokenUnsentWhileTheApiIsUnreachableIsSentAtTheNextStartAndAPushOpensItsPost()
        {
            var folder = Phones.NewFolder();
            var phone = Phone.Start(folder, ClosedApiUrl());
            Phones.Past(phone, "tap Avançar", "tap Avançar", "tap Avançar", "token token-sem-rede");
            // With the API unreachable, the token is saved but FCMTokenSended stays false.
            Assert.Equal("token-sem-rede", AppSettings.FCMToken);
            Assert.False(AppSettings.FCMTokenSended);
            Assert.DoesNotContain("token-sem-rede", Api.State());

            phone = Phone.Start(folder, Api.Url);
            Assert.True(AppSettings.FCMTokenSended);
            Assert.Contains($"\"FCMToken\":\"token-sem-rede\",\"DeviceId\":\"{AppSettings.DeviceId}\"", Api.State());

            var mark = Phones.Printed.Length;
            // Blog id 4 titles the notification with Blog da Metrologia, and tapping notification
            // 1001 opens the linked post in the reader.
            phone.Do("push 4 https://blogdametrologia.example/incerteza-de-medicao-explicada/ Incerteza de medição");
            Assert.Contains("[notification] 1001 Nova postagem em Blog da Metrologia: Incerteza de medição", Phones.Printed.Substring(mark));
            var screen = phone.Do("notification 1001");
            Assert.Contains("PostReaderPage", screen);
            Assert.Contains("Incerteza de medição explicada", screen);
            Assert.Contains("explicada – ", screen);
        }

        [Fact]
        public void NotificationsAreTitledByTheirBlogAndKeepTheirTitleWithoutOne()
        {
            Phones.Fresh();
            var titles = new Dictionary<string, string>
            {
                ["1"] = "Nova postagem em Blog da Qualidade",
                ["2"] = "Novo Qualicast",
                ["3"] = "Nova postagem em Ferramentas da Qualidade",
                ["4"] = "Nova postagem em Blog da Metrologia",
                ["5"] = "Nova postagem em Blog da Qualidade para Saúde",
                ["9"] = "Nova postagem em Blog da Qualidade",
                [" "] = "Título enviado",
            };
            foreach (var (blog, title) in titles)
            {
                var mark = Phones.Printed.Length;
                // Ids 1 to 5 each give their own title, 9 is expected to use Blog da Qualidade,
                // and a blank id keeps the sent title. Each notification is printed as 1001.
                App.Notification.ShowNotification("Título enviado", "Texto", new Dictionary<string, string> { ["BlogId"] = blog, ["PostLink"] = "https://x.example/p/" });
                Assert.Equal($"[notification] 1001 {title}: Texto\n", Phones.Printed.Substring(mark));
            }
        }

        /// <summary>An API address on a loopback port where nothing listens.</summary>
        internal static string ClosedApiUrl()
        {
            // Binding to port 0 lets the system choose a free port. Stopping the listener at once
            // leaves an address with nothing listening, unless another process takes the port
            // meanwhile.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return $"http://127.0.0.1:{port}/api/";
        }
    }
}
