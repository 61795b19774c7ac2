/*
 * Loads activity calls from the REST service, lists them, and opens a detail screen when an entry
 * is tapped. OnCreate shows the loading view and sends the request tagged ACTIVITY_REQUEST.
 * OnCreateView builds a RuptureAdapter over ActivityCallList, and the nested delegate later clears
 * and refills that same list and notifies the adapter. Tapping a row serializes the matching
 * ActivityCall to JSON and passes it in the Activity extra of an intent that starts
 * RuptureProductActivity.
 */
using Android.Content;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace AntiRupture.Droid
{
    public class RuptureListFragment : CustomFragment
    {
        /// <summary>
        /// Identifier compared in Success and in its catch block; replies tagged otherwise are left
        /// unhandled.
        /// </summary>
        public const string ACTIVITY_REQUEST = "activityRequest";

        protected RestServiceResponseDelegate responseDelegate;

        public RuptureListFragment() { }

        public LinearLayout RuptureListGroup { get; set; }
        public string LanguageISOCode { get; set; }

        /// <summary>
        /// The last list received from the service, which may be null; OnCreateView uses it to
        /// decide whether the no-data label is shown.
        /// </summary>
        public List<ActivityCall> OriginalActivityCallList { get; set; }
        /// <summary>
        /// Instance shared with the adapter; Success refills it in place instead of reassigning it.
        /// </summary>
        public List<ActivityCall> ActivityCallList { get; set; }
        public RuptureAdapter ActivityCallAdapter { get; set; }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Created here, before OnCreateView builds the adapter on it, so the adapter has an
            // empty list to show until the reply arrives.
            this.ActivityCallList = new List<ActivityCall>();
            this.responseDelegate = new RestServiceResponseDelegate(this);
            RuptureListGroup = Activity.FindViewById<LinearLayout>(Resource.Id.rupture_list);

            ShowLoadingView(Resource.String.loading_data);

            RestService.GetActivityList(ACTIVITY_REQUEST, responseDelegate);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.rupture_list, container, false);

            var activity = (CustomActivity)this.Activity;

            // Toolbar
            Android.Support.V7.Widget.Toolbar toolbar = activity.FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
            toolbar.Visibility = ViewStates.Visible;
            var tolbarTitle = toolbar.FindViewById<TextView>(Resource.Id.toolbar_title);
            tolbarTitle.Text = LocalizableHelper.GetInstance().Get("menu.history", view.Resources.Configuration.Locale.Language);

            this.LanguageISOCode = this.Resources.Configuration.Locale.Language;

            activity.SetSupportActionBar(toolbar);
            activity.SupportActionBar.SetDisplayShowTitleEnabled(false);

            var noRegistersLabel = view.FindViewById<TextView>(Resource.Id.no_register_msg);
            noRegistersLabel.Text = LocalizableHelper.GetInstance().Get("generic.data.not.found", this.Resources.Configuration.Locale.Language);

            // Null until a reply has succeeded; after that, the label reflects whether that reply
            // had any rows.
            if (this.OriginalActivityCallList != null)
            {
                noRegistersLabel.Visibility = (OriginalActivityCallList.Count > 0) ? ViewStates.Gone : ViewStates.Visible;
            }

            var listView = view.FindViewById<ListView>(Resource.Id.brand_list);
            ActivityCallAdapter = new RuptureAdapter(activity, ActivityCallList);

            listView.Adapter = ActivityCallAdapter;

            listView.ItemClick += (sender, e) => {
                // e.Position indexes ActivityCallList directly, which lines up with the rows
                // because the adapter reads the same list; the whole ActivityCall travels as a
                // JSON string.
                String activityCallJson = JsonConvert.SerializeObject(ActivityCallList[e.Position]);
                var ruptureActivity = new Intent(activity, typeof(RuptureProductActivity));
                ruptureActivity.PutExtra("Activity", activityCallJson);
                StartActivity(ruptureActivity);
                // Applies the slide animations to the transition just started, so it has to follow
                // StartActivity.
                activity.OverridePendingTransition(Resource.Animation.right_in, Resource.Animation.right_out);
            };

            return view;
        }

        protected override void AlertNoButtonAction(string identifier)
        {
        }

        protected override void AlertYesButtonAction(string identifier)
        {
            if ("INVALID_CREDENTIALS".Equals(identifier))
            {
                LoginActivity loginActivity = new LoginActivity();
                loginActivity.ForceLogout(this.Activity);
            }
        }

        /// <summary>
        /// Callback object for RestService: Success refills the shared list and toggles the no-data
        /// label, and Failure shows the alert described by the FailureRequest.
        /// </summary>
        public class RestServiceResponseDelegate : IRestServiceResponseDelegate
        {
            private RuptureListFragment _RuptureListFragment;

            public RestServiceResponseDelegate(RuptureListFragment ruptureListFragment)
            {
                _RuptureListFragment = ruptureListFragment;
            }

            public override void Success(string response, String identifier)
            {
                try
                {
                    _RuptureListFragment.RemoveLoadingView();

                    if (identifier.Equals(RuptureListFragment.ACTIVITY_REQUEST))
                    {
                        var rootObject = JsonConvert.DeserializeObject<RootObject<ActivityCall>>(response);

                        // An error-flagged reply shows its response as an alert and leaves the
                        // current list untouched.
                        if (rootObject.hasErrors)
                        {
                            Android.Util.Log.Info("rupture", "has errors");
                            _RuptureListFragment.ShowAlert(identifier, null, Convert.ToString(rootObject.response), "OK", null);
                            return;
                        }
                        else
                        {
                            var activityCallList = rootObject.queryResponse.data;

                            // Stored even when null; in that case OnCreateView leaves the label's
                            // visibility unchanged.
                            _RuptureListFragment.OriginalActivityCallList = activityCallList;

                            var noRegistersLabel = _RuptureListFragment.Activity.FindViewById<TextView>(Resource.Id.no_register_msg);

                            if (activityCallList != null && activityCallList.Count > 0)
                            {
                                noRegistersLabel.Visibility = ViewStates.Gone;
                            }
                            else
                            {
                                noRegistersLabel.Visibility = ViewStates.Visible;
                            }

                            // Emptied and refilled in place; a null data field becomes an empty
                            // list, so the adapter ends up empty while the no-data label is
                            // visible.
                            _RuptureListFragment.ActivityCallList.RemoveAll(item => true);
                            _RuptureListFragment.ActivityCallList.AddRange(activityCallList ?? new List<ActivityCall>());
                            _RuptureListFragment.ActivityCallAdapter.NotifyDataSetChanged();
                        }
                    }
                }
                catch
                {
                    // Any exception thrown above ends here, but only a reply tagged
                    // ACTIVITY_REQUEST raises the service-unavailable alert.
                    if (identifier.Equals(RuptureListFragment.ACTIVITY_REQUEST))
                    {
                        Android.Util.Log.Info("rupture", "exception");
                        _RuptureListFragment.ShowAlert(identifier, null, LocalizableHelper.GetInstance().Get("login.message.service-unnavailable", _RuptureListFragment.LanguageISOCode), "OK", null);
                        return;
                    }
                } 
            }

            /// <summary>
            /// Logs the raw response, removes the loading view, and shows the alert whose
            /// identifier, title and message the FailureRequest provides.
            /// </summary>
            public override void Failure(FailureRequest failureRequest, String identifier)
            {
                Android.Util.Log.Info("rupture", "failure with message: " + failureRequest.response);

                _RuptureListFragment.RemoveLoadingView();
                _RuptureListFragment.ShowAlert(failureRequest.AlertIdentifier, failureRequest.Title, failureRequest.Message, "OK", null);
            }

            public override bool IsNetworkAvailable()
            {
                return _RuptureListFragment.IsNetworkAvailable();
            }
        }

    }
}
