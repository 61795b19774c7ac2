/*
 * Modal dialog with a title, a message and yes/no buttons, inflated from Resource.Layout.Dialog in
 * the constructor. The constructor wires each button to Dismiss. Callers then set the texts
 * through the properties and attach extra handlers through the setter-only action properties. The
 * dialog cannot be closed by tapping outside it.
 */
using System;

using Android.App;
using Android.OS;
using Android.Widget;
using Android.Views;

namespace AntiRupture.Droid
{
	//Nova Activity
	[Activity(Theme = "@style/DialogTheme")]
	public class CustomDialogActivity : Dialog
	{
		private string Identifier { get; set; }
		private TextView title, message;
		private Button btnYes, btnNo;

		public string Title
		{
			get { return title.Text; }
			set { title.Text = value; }
		}

		public string Message
		{
			get { return message.Text; }
			set { message.Text = value; }
		}

		public string ButtonYesText
		{
			get { return btnYes.Text; }
			set { btnYes.Text = value; }
		}

		/// <summary>
		/// Setting a text also makes the button visible, which undoes an earlier HideNoButton.
		/// </summary>
		public string ButtonNoText
		{
			get { return btnNo.Text; }
			set 
			{ 
				btnNo.Visibility = ViewStates.Visible;
				btnNo.Text = value; 
			}
		}

		/// <summary>
		/// Setter-only and uses +=, so every assignment adds a handler rather than replacing one;
		/// the Dismiss handler from the constructor runs first.
		/// </summary>
		public EventHandler YesButtonAction
		{
			set { btnYes.Click += value; }
		}

		public EventHandler NoButtonAction
		{
			set { btnNo.Click += value; }
		}

		public CustomDialogActivity(String identifier, Activity activity)
			: base(activity)
		{
			this.Identifier = identifier;

			//Setando um título a tela.
			RequestWindowFeature((int)WindowFeatures.NoTitle);

			//Carregando o layout.
			this.SetContentView(Resource.Layout.Dialog);
			// Transparent window background so only the layout's own drawing shows.
			Window.SetBackgroundDrawableResource(Android.Resource.Color.Transparent);

			//Populando os controles da tela.
			this.title = (TextView)this.FindViewById(Resource.Id.windowTitle);
			this.message = (TextView)this.FindViewById(Resource.Id.message);

			//Buttons.
			this.btnYes = (Button)this.FindViewById(Resource.Id.btnYes);
			this.btnYes.Click += delegate
			{
				this.Dismiss();
			};

			this.btnNo = (Button)this.FindViewById(Resource.Id.btnNo);
			this.btnNo.Click += delegate
			{
				this.Dismiss();
			};

			//Bloqueia o fechamento do dialog ao cleca fora.
			SetCanceledOnTouchOutside(false);
		}

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
		}

		public void HideNoButton()
		{
			// Gone rather than Invisible, so the hidden button takes no space in the layout.
			btnNo.Visibility = ViewStates.Gone;
		}
	}
}
