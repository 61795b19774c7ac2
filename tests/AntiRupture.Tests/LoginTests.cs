/*
 * Drives the login flow through the simulated device: the splash screen and localized labels,
 * field validation, accepted and refused logins, an unreachable or re-seeded server, the
 * keep-logged option across restarts, logout and password recovery. The restart tests reuse a
 * temporary data directory. Tests that stop the server start one again, so Dispose still has a
 * server to stop.
 */
using System;
using System.IO;
using Android;
using Xunit;

namespace AntiRupture.Tests
{
    public class LoginTests : AppTest
    {
        [Fact]
        public void StartShowsTheSplashThenTheLocalizedLoginScreen()
        {
            // Launch and Idle are used instead of Start so the splash screen can be checked before
            // the login screen replaces it.
            Phone = new Device(typeof(AntiRupture.Droid.SplashActivity).Assembly, "pt");
            Assert.StartsWith("[SplashActivity]", Phone.Launch());
            var screen = Phone.Idle();
            Assert.StartsWith("[LoginActivity]", screen);
            Assert.Contains("txtUsername EditText hint \"Usuário\"", screen);
            Assert.Contains("txtPassword EditText hint \"Senha\"", screen);
            Assert.Contains("btnLogin Button \"Entrar\"", screen);
            Assert.Contains("btnForgotYourPassword TextView \"Esqueceu sua senha?\"", screen);

            Phone.Dispose();
            // This device gets no language argument; back from its first screen is expected to
            // reach the home screen.
            Phone = new Device(typeof(AntiRupture.Droid.SplashActivity).Assembly);
            Phone.Launch();
            Assert.StartsWith("[home screen]", Phone.Do("back"));
        }

        [Fact]
        public void EmptyFieldsShowTheValidationAlert()
        {
            Start();
            Assert.Contains("message TextView \"Enter your username and password.\"", Do("tap btnLogin"));
            // With only the username filled, the alert asks just for the password; btnYes
            // dismisses each alert, leaving no dialog.
            Assert.Contains("message TextView \"Enter your password.\"", Do("tap btnYes", "type txtUsername joao.silva", "tap btnLogin"));
            Assert.DoesNotContain("[dialog]", Do("tap btnYes"));
        }

        [Fact]
        public void LoginOpensTheMapWithTheUserNameInTheDrawer()
        {
            Assert.StartsWith("[MainActivity]", Login());
            Assert.Contains("navigation_header_nickname TextView \"João Silva\"", Do("home"));
        }

        /// <summary>
        /// The cases are a wrong password, an unknown user, and a correct login with the network
        /// off; each must stay on the login screen.
        /// </summary>
        [Theory]
        [InlineData("joao.silva", "errada", "on", "Invalid username or password.")]
        [InlineData("ana.costa", "senha000", "on", "Invalid username or password.")]
        [InlineData("joao.silva", "senha123", "off", "No internet connection.")]
        public void RefusedLoginsShowTheirAlert(string username, string password, string network, string message)
        {
            Start();
            var screen = Do("network " + network, "type txtUsername " + username, "type txtPassword " + password, "tap btnLogin");
            Assert.StartsWith("[LoginActivity]", screen);
            Assert.Contains("message TextView \"" + message, screen);
        }

        [Fact]
        public void UnreachableServerShowsTheServiceAlert()
        {
            // The server is started again in finally so Dispose, which stops the server, still
            // finds one running.
            StopServer();
            try { Assert.Contains("message TextView \"The service is unavailable", Login()); }
            finally { StartServer(null); }
        }

        [Fact]
        public void KeepMeLoggedDecidesWhereTheNextStartGoes()
        {
            // Passing the same data directory to both Start calls lets stored state survive onto
            // the new device.
            var data = Directory.CreateTempSubdirectory().FullName;
            Start("en", data);
            Do("type txtUsername joao.silva", "type txtPassword senha123", "tap btnLogin");
            Assert.StartsWith("[MainActivity]", Start("en", data));

            data = Directory.CreateTempSubdirectory().FullName;
            Start("en", data);
            // After chkKeepMeLogged is tapped, the next start lands on the login screen with the
            // username filled, unlike the untapped case, which goes straight to the map.
            Do("tap chkKeepMeLogged", "type txtUsername joao.silva", "type txtPassword senha123", "tap btnLogin");
            var screen = Start("en", data);
            Assert.StartsWith("[LoginActivity]", screen);
            Assert.Contains("txtUsername EditText \"joao.silva\"", screen);
        }

        [Fact]
        public void LogoutAsksThenReturnsToTheLogin()
        {
            var data = Directory.CreateTempSubdirectory().FullName;
            Start("en", data);
            Do("type txtUsername joao.silva", "type txtPassword senha123", "tap btnLogin");
            Assert.Contains("message TextView \"Do you really want to log out?\"", Do("menu navigation_logout"));
            // btnNo cancels the logout, while btnYes ends the session, and a new device on the
            // same data then starts at login.
            Assert.StartsWith("[MainActivity]", Do("tap btnNo"));
            Assert.StartsWith("[LoginActivity]", Do("menu navigation_logout", "tap btnYes"));
            Assert.StartsWith("[LoginActivity]", Start("en", data));
        }

        [Fact]
        public void PasswordRecoverySendsTheUsername()
        {
            var output = new StringWriter();
            var console = Console.Out;
            // The recovery request is observed through console output, and the original writer is
            // restored in finally for later tests.
            Console.SetOut(output);
            try
            {
                Start();
                Assert.StartsWith("[PasswordRecoveryActivity]", Do("tap btnForgotYourPassword", "tap btnYes"));
                // Sending with an empty username must not produce the request line.
                Do("tap btnSend");
                Assert.DoesNotContain("Password recovery requested", output.ToString());
                Do("type txtUsername maria.souza", "tap btnSend");
                Assert.Contains("Password recovery requested for maria.souza", output.ToString());
            }
            finally { Console.SetOut(console); }
        }

        [Fact]
        public void UnauthorizedAnswerForcesTheLogout()
        {
            Login();
            StopServer();
            var seed = Path.GetTempFileName();
            // Every quoted "senha123" in the seed is replaced, so the password held by the
            // logged-in app no longer matches and the next query is refused with the credentials
            // alert.
            File.WriteAllText(seed, File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "seed.json")).Replace("\"senha123\"", "\"trocada\""));
            StartServer(seed);
            Assert.Contains("message TextView \"Invalid username or password.\"", Do("menu navigation_ranking"));
            Assert.StartsWith("[LoginActivity]", Do("tap btnYes"));
        }
    }
}
