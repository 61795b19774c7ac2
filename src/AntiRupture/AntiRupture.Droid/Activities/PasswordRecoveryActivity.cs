using System;
using System.Net.Http;

using Android.App;
using Android.OS;
using Android.Widget;
using Android.Views;
using Android.Views.InputMethods;

using Newtonsoft.Json;

namespace AntiRupture.Droid
{
    //Define o ícone do app na tela.
    [Activity(Icon = "@drawable/Icon")]
    public class PasswordRecoveryActivity : CustomActivity
    {
        protected TextView lblInformation;
        protected EditText txtUsername;
        protected Button btnSend;

        public PasswordRecoveryActivity() {}

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            //Carregando o layout.
            SetContentView(Resource.Layout.PasswordRecovery);

            //Populando os campos dos inputs.
            SetTitle(Resource.String.login_forgot_your_password);
            lblInformation = FindViewById<TextView>(Resource.Id.lblInformation);
            txtUsername = FindViewById<EditText>(Resource.Id.txtUsername);
            btnSend = FindViewById<Button>(Resource.Id.btnSend);

            //Adicionando conteúdo dos campos dos inputs.
            lblInformation.Text = LocalizableHelper.GetInstance().Get("password_recovery.information", Resources.Configuration.Locale.Language);
            txtUsername.Hint = LocalizableHelper.GetInstance().Get("password_recovery.username", Resources.Configuration.Locale.Language);
            btnSend.Text = LocalizableHelper.GetInstance().Get("password_recovery.send", Resources.Configuration.Locale.Language);

            //Adiciona os eventos dos controles.
            btnSend.Click += delegate
            {
                BtnSendTapped(btnSend, new System.EventArgs());
            };
        }

        private void BtnSendTapped(object sender, System.EventArgs e)
        {
            //Fecha o teclado.
            InputMethodManager imm = ((InputMethodManager)GetSystemService(Android.Content.Context.InputMethodService));
            imm.HideSoftInputFromWindow(txtUsername.WindowToken, 0);

            //Realiza a validação.
            var passwordRecoveryController = new PasswordRecoveryController(Resources.Configuration.Locale.Language);
            var passwordRecoveryValidation = passwordRecoveryController.DoPasswordRecoveryValidation(txtUsername.Text);

            //Retorna caso exista validações pendentes e do fail.
            if (passwordRecoveryValidation != String.Empty)
                return;

            //Realiza a requisição de recuperação de senha.
            var passwordRecovery = passwordRecoveryController.DoPasswordRecovery(txtUsername.Text);

            //Retorna caso existe retorno de fail e valida o retorno de sucesso.
            if (passwordRecovery != String.Empty)
                return;
        }

        protected override void AlertYesButtonAction(string identifier)
        {
        }

        protected override void AlertNoButtonAction(string identifier)
        {
        }
    }
}
