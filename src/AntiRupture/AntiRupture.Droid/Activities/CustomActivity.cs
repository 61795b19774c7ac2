/*
 * Abstract base for the app's AppCompat activities that gives every screen a rotating loading
 * overlay, a shared alert dialog and a network check. Either OnCreate or OnCreateWithCustomTitle
 * builds the overlay. ShowLoadingView and RemoveLoadingView then add and remove it, and
 * IsShowingLoadView records whether it is shown. ShowAlert builds a CustomDialogActivity and sends
 * each button tap back to the subclass through AlertYesButtonAction or AlertNoButtonAction, along
 * with the identifier the caller gave. The alert and overlay methods run their work through
 * RunOnUiThread, so they can be called from background callbacks.
 */
using System;

using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Content;
using Android.Views.Animations;
using Android.Graphics;
using Android.Net;
using Android.Views.InputMethods;

using Newtonsoft.Json;
using Android.Support.V7.App;
using Android.Support.V7.Widget;

namespace AntiRupture.Droid
{
	[Activity(Label = "CustomActivity")]
	public abstract class CustomActivity : AppCompatActivity
	{
		public TextView StatusBarTitle { get; set; }
		public ImageView StatusbarIcon { get; set; }

		public Android.App.AlertDialog alert;
		protected RotateAnimation loadAnimation;
		protected ImageView loadIconView;
		protected RelativeLayout loadingView;
		protected bool IsShowingLoadView { get; set; }

		protected CustomActivity() {}

	    protected override void OnCreate(Bundle savedInstanceState)
	    {
			base.OnCreate(savedInstanceState);

			//Paramenters to implement load view in all activities.
			loadIconView = new ImageView(this);
			// Spins the icon a full 0 to 360 degrees around its own centre, since both pivots are
			// 0.5 relative to the view.
			loadAnimation = new RotateAnimation(0F, 360F, Dimension.RelativeToSelf, 0.5F, Dimension.RelativeToSelf, 0.5F);
			loadingView = new RelativeLayout(this);
			loadingView.AddView(loadIconView);

			//Preparing load animation.
			ActivityHelper.SetupLoadingView(this.loadIconView, loadAnimation, loadingView);
		}

		/// <summary>
		/// Used by subclasses instead of OnCreate when they need the custom title bar. It calls the
		/// platform OnCreate directly, which skips CustomActivity.OnCreate, so it builds the
		/// loading overlay itself. RequestWindowFeature must come before SetContentView, and
		/// SetFeatureInt after it, or the title views below are not found.
		/// </summary>
		protected void OnCreateWithCustomTitle(Bundle savedInstanceState, int layout)
		{
			base.OnCreate(savedInstanceState);

			//Setando um título a tela.
			RequestWindowFeature(WindowFeatures.CustomTitle);

			//Carregando o layout.
			SetContentView(layout);
			Window.SetFeatureInt(WindowFeatures.CustomTitle, Resource.Layout.CustomTitle);
			StatusBarTitle = (TextView)FindViewById(Resource.Id.windowTitle);
			StatusbarIcon = (ImageView)FindViewById(Resource.Id.windowIcon);

			//Paramenters to implement load view in all activities.
			loadIconView = new ImageView(this);
			loadAnimation = new RotateAnimation(0F, 360F, Dimension.RelativeToSelf, 0.5F, Dimension.RelativeToSelf, 0.5F);
			loadingView = new RelativeLayout(this);
			loadingView.AddView(loadIconView);

			//Preparing load animation.
			ActivityHelper.SetupLoadingView(this.loadIconView, loadAnimation, loadingView);
		}

		/// <summary>
		/// A null title falls back to the localized "generic.attention" text, and a null yesButton
		/// falls back to "OK". A null noButton hides the second button. Either button also closes
		/// the dialog, because the dialog's constructor attaches Dismiss before these handlers are
		/// added.
		/// </summary>
		public void ShowAlert(String identifier, String title, String message, String yesButton, String noButton)
		{
			RunOnUiThread(() =>
			{
				var dialog = new CustomDialogActivity(identifier, this);
				dialog.Title = title ?? LocalizableHelper.GetInstance().Get("generic.attention", Resources.Configuration.Locale.Language);
				dialog.Message = message;
				dialog.ButtonYesText = (yesButton != null) ? yesButton : "OK";
				dialog.YesButtonAction = (object sender, EventArgs e) => 
				{
					AlertYesButtonAction(identifier);
				};

				if (noButton != null)
				{
					dialog.ButtonNoText = noButton;
					dialog.NoButtonAction = (object sender, EventArgs e) =>
					{
						AlertNoButtonAction(identifier);
					};
				} 
				else dialog.HideNoButton();

				dialog.Show();
			});
		}

		/// <summary>
		/// The flag is checked and set inside the UI-thread lambda, so repeated calls never add the
		/// overlay twice.
		/// </summary>
		public void ShowLoadingView(int backgroundColor = Resource.Color.app_split_between_blue_grey_and_darker_blue)
		{
			RunOnUiThread(() =>
			{
				if(!IsShowingLoadView)
				    ActivityHelper.ShowLoadingView(this, loadIconView, loadAnimation, loadingView, backgroundColor);

				IsShowingLoadView = true;
			});
		}

		/// <summary>
		/// No guard here: the helper is called even when the overlay is not shown, and the flag is
		/// always cleared.
		/// </summary>
		public void RemoveLoadingView()
		{
			RunOnUiThread(() =>
			{
				ActivityHelper.RemoveLoadingView(loadIconView, loadingView, this);
				IsShowingLoadView = false;
			});
		}

		/// <summary>
		/// Returns false when there is no active network (ActiveNetworkInfo is null) or when the
		/// active one is not connected.
		/// </summary>
		public bool IsNetworkAvailable()
		{
			var connectivityManager = (ConnectivityManager)GetSystemService(ConnectivityService);
			var activeConnection = connectivityManager.ActiveNetworkInfo;

			return (activeConnection != null) && activeConnection.IsConnected;
		}

		/// <summary>
		/// Subclasses branch on the identifier that was passed to ShowAlert.
		/// </summary>
		protected abstract void AlertYesButtonAction(String identifier);
		protected abstract void AlertNoButtonAction(String identifier);
	}
}
