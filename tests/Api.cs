/*
 * Starts the Api.dll server once per test process on a free loopback port, and gives the tests its
 * address and the state it recorded. A free port is found by binding a listener to port 0 and
 * releasing it. The server is then launched with dotnet from the folder of Catalog's assembly. The
 * constructor retries a TCP connect every 100 ms, 200 times (about 20 seconds), and throws if the
 * server never answers. Url adds api/ for the app, and State fetches the _state JSON that the
 * tests parse.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using LandeVel.Api;

namespace LandeVel.Tests
{
    /// <summary>
    /// The API stand-in, started once in this process on a free loopback port.
    /// </summary>
    public static class Api
    {
        public static readonly string Root;

        /// <summary>The app's base address, as host/ gets it from LANDEVEL_API.</summary>
        public static string Url => Root + "api/";

        static Api()
        {
            var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            var port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Root = $"http://127.0.0.1:{port}/";
            var server = Process.Start(new ProcessStartInfo("dotnet", $"Api.dll --urls {Root.TrimEnd('/')}")
            {
                WorkingDirectory = Path.GetDirectoryName(typeof(Catalog).Assembly.Location),
                RedirectStandardOutput = true,
            });
            server.OutputDataReceived += (s, e) => { };
            // The server's output is read and discarded.
            server.BeginOutputReadLine();
            // The server is killed when the test process exits.
            AppDomain.CurrentDomain.ProcessExit += (s, e) => server.Kill();
            for (var i = 0; i < 200; i++)
            {
                try
                {
                    using var client = new TcpClient("127.0.0.1", port);
                    return;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            throw new InvalidOperationException("the API stand-in did not start");
        }

        /// <summary>What the app sent: users, actions, lists and devices.</summary>
        public static string State()
        {
            using var client = new HttpClient();
            return client.GetStringAsync(Root + "_state").Result;
        }
    }
}
