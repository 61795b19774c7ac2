/*
 * Shows a localized help page inside a fragment. When the view is created, the fragment shows the
 * host activity's toolbar with a translated title. It then builds the help URL for the device
 * language and starts loading it in a WebView, showing a loading view meanwhile. HelpWebViewClient
 * is given the fragment so that it can remove that loading view when a page finishes loading.
 */
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Webkit;
using System;
using Android.Support.V4.App;
using Android.Widget;

using Android.Support.V4.Content;
using Android.Runtime;
using Android;

namespace AntiRupture.Droid
{
    public class HelpFragment : CustomFragment
    {
        public WebView helpWebview;

        public HelpFragment() { }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var fragmentView = inflater.Inflate(Resource.Layout.help_layout, container, false);

            CustomActivity activity = ((CustomActivity)this.Activity);

            // Toolbar
            Android.Support.V7.Widget.Toolbar toolbar = activity.FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
            // The toolbar belongs to the host activity, so the fragment must make it visible and
            // set its title itself.
            toolbar.Visibility = ViewStates.Visible;
            var tolbarTitle = toolbar.FindViewById<TextView>(Resource.Id.toolbar_title);
            // The title text comes from the "menu.help" key for the device locale's language.
            tolbarTitle.Text = LocalizableHelper.GetInstance().Get("menu.help", fragmentView.Resources.Configuration.Locale.Language);

            activity.SetSupportActionBar(toolbar);
            // This hides the action bar's built-in title, so only the custom toolbar_title text is
            // shown.
            activity.SupportActionBar.SetDisplayShowTitleEnabled(false);

            var selectedLanguage = LocalizableHelper.GetInstance().GetLanguage(fragmentView.Resources.Configuration.Locale.Language);
            var url = "https://www.help-portal.example/LANGUAGE_ISO_CODE/_tenant/sample-tenant/help";

            // The placeholder path segment is replaced with the language code that
            // LocalizableHelper picks for the device locale.
            url = url.Replace("LANGUAGE_ISO_CODE", selectedLanguage);

            helpWebview = fragmentView.FindViewById<WebView>(Resource.Id.web_view);
            // The client has to be attached before LoadUrl so it receives the finish callback that
            // removes the loading view.
            helpWebview.SetWebViewClient(new HelpWebViewClient(this));
            helpWebview.LoadUrl(url);

            // This stays on screen until HelpWebViewClient.OnPageFinished calls RemoveLoadingView
            // on this fragment.
            ShowLoadingView(Resource.String.loading_data);

            return fragmentView;
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);   
        }

        protected override void AlertNoButtonAction(string identifier)
        {
        }

        protected override void AlertYesButtonAction(string identifier)
        {
        }
    }

    /// <summary>
    /// Ties page-load completion back to the HelpFragment it was created with, and otherwise keeps
    /// the base WebViewClient behaviour.
    /// </summary>
    public class HelpWebViewClient : WebViewClient
    {
        private HelpFragment _parent;

        public HelpWebViewClient(HelpFragment parent)
        {
            _parent = parent;
        }

        public override void OnPageFinished(WebView view, string url)
        {
            base.OnPageFinished(view, url);

            // This runs for each finished page load, including later navigations inside the web
            // view.
            _parent.RemoveLoadingView();
        }
    }
}
