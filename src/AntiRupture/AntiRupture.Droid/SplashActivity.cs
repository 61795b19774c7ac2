using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V7.App;

namespace AntiRupture.Droid
{
	//Nova Activity
	[Activity(Theme = "@style/SplashTheme", MainLauncher = true, NoHistory = true)]
	public class SplashActivity : CustomActivity
	{
		private Android.OS.Handler handler = new Android.OS.Handler();
		private Action action;

		public SplashActivity()
		{

		}
		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			//Carregando o layout de splash.
			SetContentView(Resource.Layout.Splash);
		}

		public override void OnCreate(Bundle savedInstanceState, PersistableBundle persistentState)
		{
			//Adicionando o splash.
			base.OnCreate(savedInstanceState, persistentState);
			SetContentView(Resource.Layout.Splash);

			//Removendo o título da splash.
			RequestWindowFeature(Android.Views.WindowFeatures.NoTitle);
		}

		//Inicaliza a Activity Login, somente após 2,5 segundos de espera.
		protected override void OnResume()
		{
			base.OnResume();

			// A new delegate is made on each resume. OnPause removes callbacks by this reference,
			// so the field must hold the delegate that was posted last, or Login would still open
			// after the user leaves.
			action = new Action(() =>
			{
				// NoHistory keeps the splash off the back stack once Login starts, so Back from
				// Login does not return here.
				this.StartActivity(new Intent(Android.App.Application.Context, typeof(LoginActivity)));
			});

			handler.PostDelayed(action, 2500);
		}

		//Cancela a abertura da Login se o usuário sair da splash antes.
		protected override void OnPause()
		{
			base.OnPause();

			handler.RemoveCallbacks(action);
		}

	    protected override void AlertYesButtonAction(string identifier)
	    {
	    }

	    protected override void AlertNoButtonAction(string identifier)
	    {
	    }
	}
}
