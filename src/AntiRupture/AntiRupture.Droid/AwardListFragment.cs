/*
 * Shows the user's award activity calls in a list and opens a detail screen for a tapped row.
 * OnCreate shows a loading view and starts the REST request, and OnCreateView builds the toolbar
 * and a RuptureAdapter over ActivityAwardCallList. When the response arrives, the nested delegate
 * clears and refills that same list instance, notifies the adapter and toggles a "no data" label.
 * A reply with errors, an exception while handling it, or a failed request each end in an alert,
 * and confirming an invalid-credentials alert forces a logout.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Support.V7.Widget;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Locations;
using Android.Util;
using Newtonsoft.Json;

namespace AntiRupture.Droid
{
	public class AwardListFragment : CustomFragment {

		/// <summary>
		/// Passed with the request and echoed back to the delegate, which ignores successes that
		/// carry any other identifier.
		/// </summary>
		public const string AWARD_REQUEST = "activityAwardRequest";

		protected RestServiceResponseDelegate responseDelegate;

		/// <summary>
		/// Holds the raw data of the last successful reply; OnCreateView reads it to set the
		/// no-data label when the reply arrived before the view was built.
		/// </summary>
		public List<ActivityCall> OriginalActivityAwardCallList { get; set; }
		public List<ActivityCall> ActivityAwardCallList { get; set; }

		public RuptureAdapter ActivityCallAwardAdapter { get; set; }

		/// <summary>
		/// Set at the end of OnCreateView and used in the catch block of Success to localize the
		/// fallback message.
		/// </summary>
		public string LanguageISOCode { get; set; }

		/// <summary>
		/// Receives the callbacks of the award request and applies them to the owning fragment.
		/// </summary>
		public class RestServiceResponseDelegate : IRestServiceResponseDelegate
		{
			AwardListFragment _AwardListFragment;

			public RestServiceResponseDelegate(AwardListFragment awardListFragment)
			{
				_AwardListFragment = awardListFragment;
			}

			public override void Success(String response, string identifier)
			{
				try{
					// Runs before any parsing, so the loading view is removed even when the
					// response turns out to be bad.
					_AwardListFragment.RemoveLoadingView();
					if(identifier.Equals(AWARD_REQUEST))
					{
						RootObject<ActivityCall> json = JsonConvert.DeserializeObject<RootObject<ActivityCall>>(response);

						// A reply flagged with errors is shown as an alert with its response text,
						// and the list is left unchanged.
						if (json.hasErrors)
						{
							Android.Util.Log.Info("rupture", "has errors");
							_AwardListFragment.ShowAlert(identifier, null, Convert.ToString(json.response), "OK", null);
						}
						else
						{
							List<ActivityCall> activityCalls = json.queryResponse.data; 
							_AwardListFragment.OriginalActivityAwardCallList = json.queryResponse.data;
							// Looked up through the hosting activity, so the list layout must
							// already be attached to it.
							var noActivityCallAwardFoundTV = _AwardListFragment.Activity.FindViewById<TextView>(Resource.Id.activity_call_no_data_label);

							if (activityCalls != null && activityCalls.Count > 0)
							{
								noActivityCallAwardFoundTV.Visibility = ViewStates.Gone;
							}
							else
							{
								noActivityCallAwardFoundTV.Visibility = ViewStates.Visible;
							}
							// Clearing and refilling in place keeps the instance the adapter
							// holds; assigning a new list would leave the adapter showing the old
							// rows. A null data field simply empties the list.
							_AwardListFragment.ActivityAwardCallList.RemoveAll(item => true);
							_AwardListFragment.ActivityAwardCallList.AddRange(activityCalls ?? new List<ActivityCall>());
							_AwardListFragment.ActivityCallAwardAdapter.NotifyDataSetChanged();
						}
					}
				}
				catch
				{
					// Any exception above, such as a reply that fails to deserialize or lacks
					// queryResponse, lands here, and only the award request gets the localized
					// service-unavailable alert.
					if(identifier.Equals(AWARD_REQUEST))
					{
						Android.Util.Log.Info("rupture", "exception");
						_AwardListFragment.ShowAlert(identifier, null, LocalizableHelper.GetInstance().Get("login.message.service-unnavailable", _AwardListFragment.LanguageISOCode), "OK", null);
					}
				}
			}

			public override void Failure(FailureRequest failureRequest, string identifier)
			{
				// Unlike Success, the identifier argument is not checked and the alert text comes
				// from the failure request itself.
				Android.Util.Log.Info("rupture", "failure with message: " + failureRequest.response);
				_AwardListFragment.RemoveLoadingView();
				_AwardListFragment.ShowAlert (failureRequest.AlertIdentifier, failureRequest.Title, failureRequest.Message, "OK", null);
			}

			public override bool IsNetworkAvailable()
			{
				return _AwardListFragment.IsNetworkAvailable();
			}
		}

		public override void OnCreate(Bundle savedInstanceState) {
			base.OnCreate(savedInstanceState);

			responseDelegate = new RestServiceResponseDelegate (this);
			// Created before the request starts, so Success can refill it and OnCreateView can
			// hand it to the adapter.
			ActivityAwardCallList = new List<ActivityCall>();

			ShowLoadingView (Resource.String.generic_loading_loading_message);

			// Started before OnCreateView runs, so the reply may arrive either before or after the
			// view exists.
			RestService.GetActivityAwardList(AWARD_REQUEST, responseDelegate);
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container,
			Bundle savedInstanceState) {

			View view = inflater.Inflate(Resource.Layout.ActivityCallListLayout, container, false);

			CustomActivity customActivityView = (CustomActivity) this.Activity;
			Android.Support.V7.Widget.Toolbar toolbar= customActivityView.FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbarAwardActivity);

			toolbar.Visibility = ViewStates.Visible;
			TextView toolBarTV = (TextView)toolbar.FindViewById (Resource.Id.title);
			toolBarTV.Text = LocalizableHelper.GetInstance().Get("menu.award.history", view.Resources.Configuration.Locale.Language);

			customActivityView.SetSupportActionBar (toolbar);
			customActivityView.SupportActionBar.SetDisplayShowTitleEnabled (false);

			var ActivityCallListView = view.FindViewById<ListView> (Resource.Id.activity_call_list_view);

			// The adapter shares ActivityAwardCallList, so the delegate's in-place refresh shows
			// up in this list view.
			ActivityCallAwardAdapter = new RuptureAdapter(customActivityView, ActivityAwardCallList);  

			ActivityCallListView.Adapter = ActivityCallAwardAdapter;

			ActivityCallListView.ItemClick += delegate(object sender, ListView.ItemClickEventArgs e) {
				Intent intent = new Intent(customActivityView, typeof(PDVViewActivity));
				// The position indexes the same list the adapter shows, so the tapped row's
				// Account_Id goes to the detail screen.
				intent.PutExtra("Account_Id", ActivityAwardCallList[e.Position].Account_Id);
				StartActivity (intent);
				customActivityView.OverridePendingTransition (Resource.Animation.right_in, Resource.Animation.left_out);
			};

			var noActivityCallAwardFoundTV = view.FindViewById<TextView>(Resource.Id.activity_call_no_data_label);
			noActivityCallAwardFoundTV.Text =  LocalizableHelper.GetInstance().Get("generic.data.not.found", Resources.Configuration.Locale.Language);
			// Null means no reply has been handled yet, and the label keeps its layout default
			// until Success sets it.
			if (this.OriginalActivityAwardCallList != null)
			{
				noActivityCallAwardFoundTV.Visibility = this.OriginalActivityAwardCallList.Count > 0 ? ViewStates.Gone : ViewStates.Visible;
			}

			LanguageISOCode = this.Resources.Configuration.Locale.Language;
			return view;
		}

		protected override void AlertYesButtonAction(string identifier)
		{
			// Only this identifier reacts; any other confirmed alert does nothing.
			if(identifier == "INVALID_CREDENTIALS")
			{
				LoginActivity login = new LoginActivity();
				login.ForceLogout(Activity);
			}
		}
		protected override void AlertNoButtonAction(string identifier)
		{

		}
	}
}
