/*
 * Gives each derived test class a running server on a loopback address that is picked once per
 * run, plus a simulated Android device running the app. The constructor starts the server, and
 * Start replaces any previous device. Do feeds commands to the device and returns the resulting
 * screen text, and Login chains these through the login form. Query reads server data over HTTP
 * with Basic authentication, and Dispose removes the device before stopping the server.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Text;
using Android;
using Microsoft.AspNetCore.Builder;
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AntiRupture.Tests
{
    // Each test: a fresh server replacement on one fixed local port, and the app on a new device.
    public abstract class AppTest : IDisposable
    {
        /// <summary>
        /// Initialized once per run, so every server restart in any test listens on the same
        /// address that was exported to the environment.
        /// </summary>
        static readonly string Address = PickAddress();

        static string PickAddress()
        {
            // Port 0 lets the OS choose a free port, which is released again right away, so it is
            // only known to be free at that moment.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var address = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Environment.SetEnvironmentVariable("ANTIRUPTURE_SERVER", address);
            return address;
        }

        protected WebApplication Server;
        protected Device Phone;

        protected AppTest() => StartServer(null);

        protected void StartServer(string seed)
        {
            var args = new[] { "--urls", Address }.Concat(seed == null ? new string[0] : new[] { "--seed", seed }).ToArray();
            Server = AntiRupture.Server.ServerApp.Create(args);
            Server.StartAsync().Wait();
        }

        protected void StopServer()
        {
            Server.StopAsync().Wait();
            ((IDisposable)Server).Dispose();
        }

        protected string Start(string language = "en", string data = null)
        {
            Phone?.Dispose();
            Phone = new Device(typeof(AntiRupture.Droid.SplashActivity).Assembly, language, data);
            return Phone.Start();
        }

        protected string Do(params string[] commands)
        {
            string screen = null;
            // Only the screen after the last command is returned, and with no commands the result
            // is null.
            foreach (var command in commands) { screen = Phone.Do(command); }
            return screen;
        }

        protected string Login(string username = "joao.silva", string password = "senha123", string language = "en")
        {
            Start(language);
            return Do("type txtUsername " + username, "type txtPassword " + password, "tap btnLogin");
        }

        // Runs one of the app's queries on the server as a seed user.
        protected JArray Query(string query, string user = "joao.silva:senha123")
        {
            using var client = new HttpClient();
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(user)));
            var answer = client.GetStringAsync(Address + "/realtime/v001/query?Query=" + Uri.EscapeDataString(query)).Result;
            return (JArray)JObject.Parse(answer)["queryResponse"]["data"];
        }

        public void Dispose()
        {
            Phone?.Dispose();
            StopServer();
        }
    }
}
