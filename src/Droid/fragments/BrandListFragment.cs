/*
 * Loads the brand list from the REST service when the fragment is created and shows it in a list
 * view. OnCreate shows the loading view and, if a network is available, sends the request tagged
 * BRAND_REQUEST. The nested delegate receives the reply, removes the loading view, and then either
 * binds the deserialized items to a BrandAdapter or shows an alert. OnCreateView sets up the
 * toolbar and records the language code that the delegate later uses for its localized error text.
 * Confirming an alert tagged INVALID_CREDENTIALS calls ForceLogout.
 */
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json;
using System;

namespace AntiRupture.Droid
{
    public class BrandListFragment : CustomFragment
    {
        /// <summary>
        /// Identifier sent with the request and compared in the delegate's Success, so replies
        /// carrying another identifier are left unhandled.
        /// </summary>
        public const string BRAND_REQUEST = "brandRequest";

        /// <summary>
        /// Created in OnCreate and handed to RestService; it holds a reference back to this
        /// fragment so it can update its views.
        /// </summary>
        protected RestServiceResponseDelegate responseDelegate;

        public BrandListFragment() { }

        public LinearLayout BrandListGroup { get; set; }
        public string LanguageISOCode { get; set; }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            this.responseDelegate = new RestServiceResponseDelegate(this);

            // Searched in the activity's view hierarchy, not in this fragment's layout, which
            // OnCreateView inflates later.
            BrandListGroup = Activity.FindViewById<LinearLayout>(Resource.Id.brand_list);

            ShowLoadingView(Resource.String.loading_data);

            // With no network the request is never sent and no reply will remove the loading view,
            // so it is removed here and a NO_NETWORK alert is shown instead.
            if (!IsNetworkAvailable())
            {
                RemoveLoadingView();
                ShowAlert("NO_NETWORK", null, LocalizableHelper.GetInstance().Get("generic.no.network", this.Resources.Configuration.Locale.Language), null, null);
            }
            else
            {
                RestService.GetBrandList(BRAND_REQUEST, responseDelegate);
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.brand_list, container, false);

            var activity = (CustomActivity)this.Activity;

            // Toolbar
            Android.Support.V7.Widget.Toolbar toolbar = activity.FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
            toolbar.Visibility = ViewStates.Visible;
            var tolbarTitle = toolbar.FindViewById<TextView>(Resource.Id.toolbar_title);
            tolbarTitle.SetText(Resource.String.brand);

            // Kept for the delegate, which localizes its service-unavailable message with it.
            LanguageISOCode = this.Resources.Configuration.Locale.Language;
            activity.SetSupportActionBar(toolbar);
            activity.SupportActionBar.SetDisplayShowTitleEnabled(false);

            return view;
        }

        protected override void AlertNoButtonAction(string identifier)
        {
        }

        protected override void AlertYesButtonAction(string identifier)
        {
            // INVALID_CREDENTIALS is the only identifier with a Yes action; alerts tagged
            // BRAND_REQUEST take no action here.
            if ("INVALID_CREDENTIALS".Equals(identifier))
            {
                LoginActivity loginActivity = new LoginActivity();
                loginActivity.ForceLogout(this.Activity);
            }
        }

        /// <summary>
        /// Callback object for RestService: Success and Failure turn service replies into updates
        /// of the owning fragment's views and alerts.
        /// </summary>
        public class RestServiceResponseDelegate : IRestServiceResponseDelegate
        {
            private BrandListFragment _BrandListFragment;

            public RestServiceResponseDelegate(BrandListFragment brandListFragment)
            {
                _BrandListFragment = brandListFragment;
            }

            public override void Success(string response, String identifier)
            {
                // Any exception while parsing or binding drops into the catch below, which shows a
                // generic service-unavailable alert.
                try
                {
                    // Removed before parsing, so the loading view goes away whether or not the
                    // reply can be used.
                    _BrandListFragment.RemoveLoadingView();

                    if (identifier.Equals(BrandListFragment.BRAND_REQUEST))
                    {
                        var rootObject = JsonConvert.DeserializeObject<RootObject<Product>>(response);

                        // The call can succeed while the payload still flags errors; its response
                        // field becomes the alert text, and because the alert identifier is
                        // BRAND_REQUEST, confirming it triggers no logout.
                        if (rootObject.hasErrors)
                        {
                            Android.Util.Log.Info("brand", "has errors");
                            _BrandListFragment.ShowAlert(identifier, null, Convert.ToString(rootObject.response), "OK", null);
                        }
                        else
                        {
                            var brands = rootObject.queryResponse.data;
                            // A new adapter is built from the deserialized items on each reply and
                            // attached to the list view found in the activity by the brand_list
                            // id.
                            BrandAdapter brandAdapter = new BrandAdapter(_BrandListFragment.Activity, brands);
                            var listView = _BrandListFragment.Activity.FindViewById<ListView>(Resource.Id.brand_list);
                            listView.Adapter = brandAdapter;

                            listView.ItemClick += (sender, e) => {
                            };
                        }
                    }
                }
                catch
                {
                    if (identifier.Equals(BrandListFragment.BRAND_REQUEST))
                    {
                        Android.Util.Log.Info("brand", "exception");
                        _BrandListFragment.ShowAlert(identifier, null, LocalizableHelper.GetInstance().Get("login.message.service-unnavailable", _BrandListFragment.LanguageISOCode), "OK", null);
                    }
                }
            }

            /// <summary>
            /// Request-level failure: FailureRequest supplies the alert identifier, title and
            /// message, so an INVALID_CREDENTIALS identifier from here reaches
            /// AlertYesButtonAction.
            /// </summary>
            public override void Failure(FailureRequest failureRequest, String identifier)
            {
                Android.Util.Log.Info("rupture", "failure with message: " + failureRequest.response);

                _BrandListFragment.RemoveLoadingView();
                _BrandListFragment.ShowAlert(failureRequest.AlertIdentifier, failureRequest.Title, failureRequest.Message, "OK", null);
            }

            /// <summary>
            /// Passes the connectivity check through to the fragment.
            /// </summary>
            public override bool IsNetworkAvailable()
            {
                return _BrandListFragment.IsNetworkAvailable();
            }
        }
    }
}
