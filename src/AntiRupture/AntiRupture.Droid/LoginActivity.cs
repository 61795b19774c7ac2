/*
 * Login screen. On creation it fills the localized texts and pre-fills the username from
 * KeyStoreHelper. If a stored "UserResponse" exists, it skips the network and calls LoadApp at
 * once. The login button validates through LoginController, shows the loading overlay and calls
 * RestService.DoLogin with the nested RestServiceResponseDelegate. That delegate saves the user to
 * the key store and calls LoadApp, which fills the Session singleton and starts MainActivity for a
 * result. OnActivityResult handles MainActivity's return, and ForceLogout clears the stored login
 * and restarts at this screen.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Android.Util;
using Newtonsoft.Json;
using System.Linq;

namespace AntiRupture.Droid
{
	//Nova Activity
	[Activity(Theme = "@style/Theme.AppCompat.Light.NoActionBar", WindowSoftInputMode = Android.Views.SoftInput.StateHidden)]
	public class LoginActivity : CustomActivity
	{
		/// <summary>
		/// Request code for MainActivity; OnActivityResult only reacts to this value.
		/// </summary>
		public const int RESULT_MESSAGE_CODE = 9999;
		/// <summary>
		/// Intent extra MainActivity may fill with a message to show after it returns.
		/// </summary>
		public const string RESULT_MESSAGE_KEY = "resultMessage";
	    public const string USERNAME_KEY = "username";
	    public const string PASSWORD_KEY = "password";
	    public const string IS_START_FROM_LOGIN_KEY = "isStartFromLogin";
	    public const string INVALID_CREDENTIALS = "invalid_credentials";
	    /// <summary>
	    /// Identifier passed to RestService.DoLogin. RestServiceResponseDelegate.Success ignores
	    /// any response with another identifier.
	    /// </summary>
	    public const string LOGIN_REQUEST = "doLogin";
	    /// <summary>
	    /// Alert identifier for login outcomes; AlertYesButtonAction has no branch for it, so OK
	    /// only closes the dialog.
	    /// </summary>
	    public const string LOGIN_RESPONSE = "loginResponse";

	    // *** Controles da View ***
	    public LinearLayout LoginGroup { get; set; }
	    public ImageView ImgLogo { get; set; }
	    public EditText TxtUsername { get; set; }
		public EditText TxtPassword { get; set; }
		public CheckBox ChkKeepMeLogged { get; set; }
		public Button BtnLogin { get; set; }
		public TextView BtnForgotYourPassword { get; set; }
		/// <summary>
		/// Holds a reference back to this activity so async REST callbacks can update its views.
		/// </summary>
		protected LoginActivity.RestServiceResponseDelegate responseDelegate;

	    protected bool _isKeepMeLogged;
	    /// <summary>
	    /// Makes sure the automatic login from the stored response is attempted at most once per
	    /// instance.
	    /// </summary>
	    protected bool _isActive;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			// Carregando o layout.
			SetContentView(Resource.Layout.Login);

	        // Created before any request is sent, because BtnLoginTapped passes it to RestService.
	        responseDelegate = new LoginActivity.RestServiceResponseDelegate(this);

			// Populando os controles.
			LoginGroup = FindViewById<LinearLayout>(Resource.Id.loginGroup);
			ImgLogo = FindViewById<ImageView>(Resource.Id.logo);
			TxtUsername = FindViewById<EditText>(Resource.Id.txtUsername);
			TxtPassword = FindViewById<EditText>(Resource.Id.txtPassword);
			ChkKeepMeLogged = FindViewById<CheckBox>(Resource.Id.chkKeepMeLogged);
			BtnLogin = FindViewById<Button>(Resource.Id.btnLogin);
			BtnForgotYourPassword = FindViewById<TextView>(Resource.Id.btnForgotYourPassword);

			// Aplica os textos localizados.
			TxtUsername.Hint = LocalizableHelper.GetInstance().Get("login.username", Resources.Configuration.Locale.Language);
			TxtPassword.Hint = LocalizableHelper.GetInstance().Get("login.password", Resources.Configuration.Locale.Language);
	        ChkKeepMeLogged.Text = LocalizableHelper.GetInstance().Get("login.keep.me.logged", Resources.Configuration.Locale.Language);
	        BtnLogin.Text = LocalizableHelper.GetInstance().Get("login.login", Resources.Configuration.Locale.Language);
			BtnForgotYourPassword.Text = LocalizableHelper.GetInstance().Get("login.forgot.your.password", Resources.Configuration.Locale.Language);

			//Adiciona os eventos dos controles.
			ChkKeepMeLogged.Click += delegate
			{
				ChkKeepMeLoggedTapped(ChkKeepMeLogged, new System.EventArgs());
	        };

			BtnLogin.Click += delegate
			{
				BtnLoginTapped(BtnLogin, new System.EventArgs());
	        };

			BtnForgotYourPassword.Click += delegate
			{
				BtnForgotYourPasswordTapped(BtnForgotYourPassword, new System.EventArgs());
	        };

			// GetValueForKey returns null when nothing is stored or reading fails, which leaves
			// the field empty.
			TxtUsername.Text = KeyStoreHelper.GetValueForKey(USERNAME_KEY, "BIAntiRuptureLogin", this);
			// The checkbox starts checked on every creation.
			ChkKeepMeLogged.Checked = true;

			//Carrega o app somente se o usuário tiver feito login anteriormente com sucesso.
			if (!_isActive)
			{
				_isActive = true;
				string userResponse = KeyStoreHelper.GetValueForKey("UserResponse", "BIAntiRuptureLogin", this);
				// Auto-login: the saved user JSON goes straight to LoadApp with no server call.
				if (userResponse != null) LoadApp(userResponse);
			}
	    }

		private void ChkKeepMeLoggedTapped(object sender, System.EventArgs e)
		{
			// Flips _isKeepMeLogged on each tap. Saving the session reads ChkKeepMeLogged.Checked
			// instead.
			_isKeepMeLogged = !_isKeepMeLogged;
		}

		/// <summary>
		/// Faz o login online do usuário para de fato acessar o app.
		/// </summary>
		private void BtnLoginTapped(object sender, System.EventArgs e)
		{
			//Fecha o teclado.
			InputMethodManager imm = ((InputMethodManager)GetSystemService(Context.InputMethodService));
			imm.HideSoftInputFromWindow(TxtUsername.WindowToken, 0);
			// Both fields are cleared from the keyboard, since either one may hold focus.
			imm.HideSoftInputFromWindow(TxtPassword.WindowToken, 0);

			//Realiza a validação.
			var loginController = new LoginController(Resources.Configuration.Locale.Language);
			// An empty string means valid; anything else is the message shown to the user.
			var loginValidation = loginController.DoLoginValidation(TxtUsername.Text, TxtPassword.Text);

			if (loginValidation != string.Empty)
			{
				// Null title and null buttons give the default title and a lone "OK" button.
				ShowAlert("loginValidation", null, loginValidation, null, null);
				return;
			}

			//Realiza a requisição do login.
			ShowLoadingView();
			// The overlay shown above is removed by the delegate in Success, in its catch block,
			// or in Failure.
			RestService.DoLogin(TxtUsername.Text, TxtPassword.Text, LOGIN_REQUEST, responseDelegate);
		}

	    private void BtnForgotYourPasswordTapped(object sender, System.EventArgs e)
	    {
			string message = LocalizableHelper.GetInstance().Get("password_recovery.message.default", Resources.Configuration.Locale.Language);
			string title = LocalizableHelper.GetInstance().Get("generic.user", Resources.Configuration.Locale.Language);

			// Only an "OK" button. Its tap reaches AlertYesButtonAction with this identifier,
			// which opens PasswordRecoveryActivity.
			ShowAlert("DO_PASSWORD_RECOVERY", title, message, "OK", null);
	    }

		/// <summary>
		/// Carrega o app com todas as variáveis de sessão obrigatóriar e redireciona o usário para MainActivity.
		/// </summary>
		/// <param name="userResponse">User response.</param>
		private void LoadApp(string userResponse)
		{
			if (userResponse != null)
			{
				// Any exception while reading package info or parsing the JSON is logged and shown
				// as an alert, and MainActivity is not started.
				try {

					// Carregando as variáveis da sessão.
					PackageInfo pInfo = PackageManager.GetPackageInfo(PackageName, 0);
					Session.GetInstance().LanguageIsoCode = Resources.Configuration.Locale.Language;
					Session.GetInstance().SourceOS = "SDK: " + Android.OS.Build.VERSION.Sdk + "/Release: " + Android.OS.Build.VERSION.Release;
					Session.GetInstance().SourcePlatform = "Android";
					Session.GetInstance().SourceDeviceModel = Android.OS.Build.Model;
					Session.GetInstance().AppName = ApplicationInfo.LoadLabel(PackageManager);
					Session.GetInstance().AppVersion = pInfo.VersionName;
					// userResponse is the User JSON written by
					// RestServiceResponseDelegate.Success, whether it was just received or read
					// back from the key store.
					Session.GetInstance().UserInfo = JsonConvert.DeserializeObject<User>(userResponse);

					// A missing name becomes an empty string, so later code reading Name gets ""
					// instead of null.
					if (Session.GetInstance().UserInfo != null && Session.GetInstance().UserInfo.Name == null)
					{
						Session.GetInstance().UserInfo.Name = string.Empty;
					}
				}
				catch (Exception e)
				{
					Log.Error("AntiRupture", "Failure when trying to recover user info: " + e);

					ShowAlert(LOGIN_RESPONSE, null, LocalizableHelper.GetInstance().Get("login.message.failure", Resources.Configuration.Locale.Language), "OK", null);
					return;
				}

				// Abrindo o app.
				Intent intent = new Intent(ApplicationContext, typeof(MainActivity));

				// Started for a result so that MainActivity's return lands in OnActivityResult
				// with RESULT_MESSAGE_CODE.
				StartActivityForResult(intent, RESULT_MESSAGE_CODE);
			}
		}

		/// <summary>
		/// Método chamado sempre que uma nova activity retorna, faz o tratamento das mensagens para serem mostradas ao usuário.
		/// </summary>
		protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
		{
			base.OnActivityResult(requestCode, resultCode, data);

			// Retornando da MainActivity.
			if (requestCode == RESULT_MESSAGE_CODE)
			{
				//MainActivity retorna uma mensagem de erro padrão na maioria das vezes.
				if (resultCode == Result.Ok)
				{
					// A non-empty message is shown as an alert. Otherwise, and for any non-OK
					// result, the fields are reset.
					var message = data.GetStringExtra(RESULT_MESSAGE_KEY);

					//Caso tenha retornado uma mensagem personalizada, será mostrado, caso contrário, apenas um popup de logout.
					if (!String.IsNullOrEmpty(message))
	                    ShowAlert("activityResult", null, message, null, null);
	                else ResetLoginCredentials();
				}

				//MainActivity retornou um resultado 'não Ok'(iniciado por API).
				else ResetLoginCredentials();
			}
		}

		/// <summary>
		/// Focuses the username field, keeps the username only when the checkbox is checked, and
		/// always clears the password.
		/// </summary>
		public void ResetLoginCredentials()
		{
			TxtUsername.RequestFocus();

			if (!ChkKeepMeLogged.Checked)
			{
				TxtUsername.Text = string.Empty;
			}

			TxtPassword.Text = string.Empty;
		}

		/// <summary>
		/// Takes the calling activity, so it can run from any screen. The Username extra is read
		/// from Session before Session.Clear runs. ClearTask together with NewTask removes existing
		/// activities, so the new LoginActivity starts a fresh task.
		/// </summary>
		public void ForceLogout(Activity _activity)
		{
			var userResponse = KeyStoreHelper.GetValueForKey("UserResponse", "BIAntiRuptureLogin", _activity);
			Intent intent = new Intent(_activity, typeof(LoginActivity));

			if (userResponse != null)
			{
				// Added only when a stored login exists; it must be read before the session is
				// cleared below.
				intent.PutExtra("Username", Session.GetInstance().UserInfo.Username);
			}

			//Clear old activities.
			intent.SetFlags(ActivityFlags.ClearTask | ActivityFlags.NewTask);

			//Clean UserResponse key store
			KeyStoreHelper.DeleteValueForKey("UserResponse", "BIAntiRuptureLogin", _activity);

			//Clean session info.
			Session.GetInstance().Clear();

			_activity.StartActivity(intent);
		}

	    protected override void AlertYesButtonAction(string identifier)
	    {
			// The only identifier with an action. Every other alert simply closes.
			if (identifier.Equals("DO_PASSWORD_RECOVERY"))
			{
				StartActivity(new Intent(this, typeof(PasswordRecoveryActivity)));
			}
	    }

	    protected override void AlertNoButtonAction(string identifier)
	    {
	    }

	    #region RestService Delegate

	    public class RestServiceResponseDelegate : IRestServiceResponseDelegate
		{
			private LoginActivity _activity;

			public RestServiceResponseDelegate(LoginActivity activity)
			{
				this._activity = activity;
			}

			/// <summary>
			/// Handles only LOGIN_REQUEST and has three outcomes. A server-side error shows the
			/// server response. An empty data list shows the invalid-login message. Otherwise the
			/// first user is saved and the app loads.
			/// </summary>
			public override void Success(string response, string identifier)
			{
				try
				{
					if (identifier.Equals(LoginActivity.LOGIN_REQUEST))
					{
						var userRootObject = JsonConvert.DeserializeObject<RootObject<User>>(response);

						if (userRootObject.hasErrors)
						{
							_activity.ShowAlert(LOGIN_RESPONSE, null, userRootObject.response.ToString(), "OK", null);
						}
						else if (userRootObject.queryResponse.data.Count == 0)
						{
							var message = LocalizableHelper.GetInstance().Get("login.message.invalid.login", _activity.Resources.Configuration.Locale.Language);
	                        _activity.ShowAlert(LOGIN_RESPONSE, null, message, "OK", null);
						}
						else
						{
							User user = userRootObject.queryResponse.data.First();
							// The typed password is placed on the user object, so the serialized
							// JSON, and the stored copy if saved, carries it.
							user.Password = _activity.TxtPassword.Text;

							string userResponse = JsonConvert.SerializeObject(user);

							// The username is saved whether or not the checkbox is checked, so
							// OnCreate can pre-fill it next time.
							KeyStoreHelper.SetValueForKey(USERNAME_KEY, user.Username, "BIAntiRuptureLogin", _activity);

							if (_activity.ChkKeepMeLogged.Checked)
							{
								// This entry is what OnCreate reads for automatic login and what
								// ForceLogout deletes.
								KeyStoreHelper.SetValueForKey("UserResponse", userResponse, "BIAntiRuptureLogin", _activity);
							}

							// Called before RemoveLoadingView. The overlay removal is queued on
							// the UI thread after MainActivity has been requested.
							_activity.LoadApp(userResponse);
						}

						_activity.RemoveLoadingView();
					}
				}
				catch (Exception ex)
				{
					// The alert is shown only for the login identifier, but the overlay is removed
					// for any exception.
					if (identifier.Equals(LoginActivity.LOGIN_REQUEST))
					{
						var message = LocalizableHelper.GetInstance().Get("login.message.failure", _activity.Resources.Configuration.Locale.Language);
						_activity.ShowAlert(LOGIN_RESPONSE, null, message, "OK", null);

						Log.Error("AntiRupture", "Exception when trying to get webservice respose for Login: " + ex.ToString());
					}

					_activity.RemoveLoadingView();
				}
			}

			public override void Failure(FailureRequest failureRequest, string identifier)
			{
				// The overlay is removed first. The alert then uses the identifier, title and
				// message carried by failureRequest.
				Log.Error("AntiRupture", "Login failure: " + failureRequest.response);

				_activity.RemoveLoadingView();
				_activity.ShowAlert(failureRequest.AlertIdentifier, failureRequest.Title, failureRequest.Message, "OK", null);
			}

	        public override bool IsNetworkAvailable()
	        {
				// Lets RestService check connectivity through the activity's ConnectivityManager.
				return _activity.IsNetworkAvailable();
	        }
	    }

		#endregion
	}
}
