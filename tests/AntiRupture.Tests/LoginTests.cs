using Android;
using Xunit;

namespace AntiRupture.Tests
{
    public class LoginTests : AppTest
    {
        [Fact]
        public void StartShowsTheSplashThenTheLocalizedLoginScreen()
        {
            Phone = new Device(typeof(AntiRupture.Droid.SplashActivity).Assembly, "pt");
            Assert.StartsWith("[SplashActivity]", Phone.Launch());
            var screen = Phone.Idle();
            Assert.StartsWith("[LoginActivity]", screen);
            Assert.Contains("txtUsername EditText hint \"Usuário\"", screen);
            Assert.Contains("txtPassword EditText hint \"Senha\"", screen);
            Assert.Contains("btnLogin Button \"Entrar\"", screen);
            Assert.Contains("btnForgotYourPassword TextView \"Esqueceu sua senha?\"", screen);
        }

        [Fact]
        public void EmptyFieldsShowTheValidationAlert()
        {
            Start();
            Assert.Contains("message TextView \"Enter your username and password.\"", Do("tap btnLogin"));
            Assert.Contains("message TextView \"Enter your password.\"", Do("tap btnYes", "type txtUsername joao.silva", "tap btnLogin"));
            Assert.DoesNotContain("[dialog]", Do("tap btnYes"));
        }
    }
}
