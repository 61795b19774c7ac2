using System;
using Android.Net;
using Android.Content;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V7.App;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using AntiRupture;
using static AntiRupture.RestService;
using Android.Util;
using IRestServiceResponseDelegate = AntiRupture.IRestServiceResponseDelegate;

namespace AntiRupture.Droid
{
    /// <summary>
    /// Base fragment with a shared loading overlay and a yes/no alert. Subclasses decide what the
    /// alert buttons do through the identifier passed to ShowAlert.
    /// </summary>
    public abstract class CustomFragment : Fragment
    {


        public AlertDialog alert;
        protected RotateAnimation loadAnimation;
        protected ImageView loadIconView;
        protected RelativeLayout loadingView;
        private FragmentActivity _activity;

        /// <summary>
        /// Gets or sets the status bar title.
        /// </summary>
        /// <value>The status bar title.</value>
		public TextView StatusBarTitle { get; set; }
        /// <summary>
        /// Gets or sets the statusbar icon.
        /// </summary>
        /// <value>The statusbar icon.</value>
		public ImageView StatusbarIcon { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is showing load view.
        /// </summary>
        /// <value><c>true</c> if this instance is showing load view; otherwise, <c>false</c>.</value>
        protected bool IsShowingLoadView { get; set; }


        protected abstract void AlertYesButtonAction(string identifier);

        protected abstract void AlertNoButtonAction(string identifier);


        /// <summary>
        /// Raises the create event.
        /// </summary>
        /// <param name="savedInstanceState">Saved instance state.</param>
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            loadIconView = new ImageView(this.Activity);
            // Pivots at 0.5 of the view's own size, so the icon spins around its centre.
            loadAnimation = new RotateAnimation(0f, 360f, Dimension.RelativeToSelf, 0.5f, Dimension.RelativeToSelf, 0.5f);

            loadingView = new RelativeLayout(this.Activity);
            loadingView.AddView(loadIconView);
            ActivityHelper.SetupLoadingView(loadIconView, loadAnimation, loadingView);

            // Kept so IsNetworkAvailable can still reach a Context later. It stays null until
            // OnCreate has run.
            _activity = this.Activity;
        }



        /// <summary>
        /// Shows the alert.
        /// </summary>
        /// <param name="title">Title.</param>
        /// <param name="message">Message.</param>
        /// <param name="yesButton">Yes button.</param>
        /// <param name="noButton">No button.</param>
        public void ShowAlert(String identifier, String title, String message, String yesButton, String noButton)
        {
            // Dialogs must be built on the UI thread, because callers include network callbacks.
            this.Activity.RunOnUiThread(delegate {
                CustomDialogActivity dialog = new CustomDialogActivity(identifier, this.Activity)
                {
                    Title = (title == null ? LocalizableHelper.GetInstance().Get("generic.attention", this.Resources.Configuration.Locale.Language) : title),
                    Message = message,
                    ButtonYesText = (yesButton == null ? "OK" : yesButton),
                    YesButtonAction = delegate (object sender, EventArgs e)
                    {
                        this.AlertYesButtonAction(identifier);
                    }
                };

                // With no "no" text there is no "no" action either, and the button is hidden.
                if (noButton != null)
                {
                    dialog.ButtonNoText = noButton;
                    dialog.NoButtonAction = delegate (object sender, EventArgs e)
                    {
                        this.AlertNoButtonAction(identifier);
                    };
                }
                else
                {
                    dialog.HideNoButton();
                }

                dialog.Show();
            });
        }



        #region Load

        /// <summary>
        /// Shows the loading view.
        /// </summary>
        /// <param name="backgroundColor">Background color.</param>
        public virtual void ShowLoadingView(int backgroundColor = Resource.Color.colorLightBackground)
        {
            this.Activity.RunOnUiThread(delegate {

                // Guards against adding the overlay twice. The flag is set either way.
                if (!IsShowingLoadView)
                {
                    ActivityHelper.ShowLoadingView(this.Activity, loadIconView, loadAnimation, loadingView, backgroundColor);
                }

                IsShowingLoadView = true;
            });
        }

        /// <summary>
        /// Removes the loading view.
        /// </summary>
        public virtual void RemoveLoadingView()
        {
            this.Activity.RunOnUiThread(delegate {

                // Runs whether or not the overlay is showing.
                ActivityHelper.RemoveLoadingView(loadIconView, loadingView, this.Activity);
                IsShowingLoadView = false;
            });
        }

        #endregion


        /// <summary>
        /// Checks whether the network is connected.
        /// </summary>
        /// <returns></returns>
        public bool IsNetworkAvailable()
        {
            var connectivityManager = (ConnectivityManager)_activity.GetSystemService(Context.ConnectivityService);
            var activeConnection = connectivityManager.ActiveNetworkInfo;

            // No active network counts as unavailable, just like a network that is present but not
            // connected.
            return (activeConnection != null) && activeConnection.IsConnected;
        }

    }

}
