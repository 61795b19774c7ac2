/*
 * Fetches a user ranking from the REST service and shows it both as a list and as a summary of the
 * signed-in user's own rank, activity count and last activity date. OnCreate shows the loading
 * view and sends the request. The nested delegate parses the reply, stores it as
 * OriginalRankingList, and passes it to ShowData. ShowData rewrites the shared RankingList that
 * the RankingAdapter reads and then notifies the adapter. OnCreateView builds the adapter over
 * that same list and, when data is already stored, runs ShowData again so a new view shows it.
 * ShowData writes to TextLabel and to views found in view, so it depends on OnCreateView having
 * run first.
 */
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Java.Util;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace AntiRupture.Droid
{
    public class RankingListFragment : CustomFragment
    {
        /// <summary>
        /// Identifier compared in Success; replies with any other identifier are left unhandled.
        /// </summary>
        public const string RANKING_REQUEST = "rankingRequest";

        protected RestServiceResponseDelegate responseDelegate;

        public RankingListFragment() { }

        /// <summary>
        /// The list exactly as the service returned it, kept so OnCreateView can redraw it;
        /// RankingList is the edited copy the adapter shows.
        /// </summary>
        public List<User> OriginalRankingList { get; set; }
        public List<User> RankingList { get; set; }
        public RankingAdapter RankingAdapter { get; set; }
        public string LanguageISOCode { get; set; }

        public LinearLayout RankingListGroup { get; set; }
        
        public TextView TextLabel { get; set; }
        public TextView RankingPosition { get; set; }
        public TextView ActivitiesCountLabel { get; set; }
        public TextView ActivitiesCount { get; set; }
        public TextView LastActivityLabel { get; set; }
        public TextView LastActivity { get; set; }
        public User UserRanking { get; set; }
        /// <summary>
        /// Root of the inflated layout; ShowData looks up the summary views in it.
        /// </summary>
        public View view { get; set; }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            this.responseDelegate = new RestServiceResponseDelegate(this);
            // ShowData clears and refills this instance rather than assigning a new one, because
            // the adapter built in OnCreateView keeps reading it.
            this.RankingList = new List<User>();
            this.RankingListGroup = Activity.FindViewById<LinearLayout>(Resource.Id.ranking_list);

            ShowLoadingView(Resource.String.loading_data);

            RestService.GetRankingList(RANKING_REQUEST, responseDelegate);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            view = inflater.Inflate(Resource.Layout.ranking_list, container, false);

            var activity = (CustomActivity)this.Activity;
            
            // Toolbar
            Android.Support.V7.Widget.Toolbar toolbar = activity.FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
            toolbar.Visibility = ViewStates.Visible;
            var tolbarTitle = toolbar.FindViewById<TextView>(Resource.Id.toolbar_title);
            tolbarTitle.Text = LocalizableHelper.GetInstance().Get("ranking.title", this.LanguageISOCode);

            activity.SetSupportActionBar(toolbar);
            activity.SupportActionBar.SetDisplayShowTitleEnabled(false);

            var listView = view.FindViewById<ListView>(Resource.Id.brand_list);
            // The adapter starts with -1 as its user position; ShowData replaces that only when
            // the first entry is the signed-in user.
            this.RankingAdapter = new RankingAdapter(activity, RankingList, -1);
            listView.Adapter = this.RankingAdapter;

            var noRegistersLabel = view.FindViewById<TextView>(Resource.Id.no_register_msg);
            noRegistersLabel.Text = LocalizableHelper.GetInstance().Get("generic.data.not.found", this.Resources.Configuration.Locale.Language);

            // Set by Success; when a list is already stored, it is redrawn into this newly
            // inflated view.
            if (this.OriginalRankingList != null)
            {
                noRegistersLabel.Visibility = (OriginalRankingList.Count > 0) ? ViewStates.Gone : ViewStates.Visible;

                this.ShowData(this.OriginalRankingList);
            }

            // Starts with the session user's name; ShowData overwrites it with UserRanking.Name.
            TextLabel = (TextView)view.FindViewById(Resource.Id.rankingUserNameLabel);
            TextLabel.Text = Session.GetInstance().UserInfo.Name;
            ActivitiesCountLabel = view.FindViewById<TextView>(Resource.Id.rankingSendsLabel);
            ActivitiesCountLabel.Text = LocalizableHelper.GetInstance().Get("ranking.points", view.Resources.Configuration.Locale.Language);
            LastActivityLabel = view.FindViewById<TextView>(Resource.Id.rankingLastLabel);
            LastActivityLabel.Text = LocalizableHelper.GetInstance().Get("ranking.last.send", view.Resources.Configuration.Locale.Language);

            this.LanguageISOCode = this.Resources.Configuration.Locale.Language;

            return view;
        }

        /// <summary>
        /// Rebuilds RankingList from the given list and fills in the summary. When the first entry
        /// has the session user's Id, that row is taken as the user's own ranking. It is moved to
        /// its rank position if the rank is 10 or less; otherwise it is dropped from the list and
        /// shown only in the summary.
        /// </summary>
        private void ShowData(List<User> rankingList)
        {
            // RemoveAll with a predicate that always returns true empties the list in place,
            // keeping the instance the adapter holds. A null argument makes AddRange throw; when
            // the call comes from Success, that ends in the service-unavailable alert.
            RankingList.RemoveAll(item => true);
            RankingList.AddRange(rankingList);

            if (RankingList.Count > 0 && Session.GetInstance().UserInfo.Id == RankingList[0].Id)
            {
                // The rank is 1-based and the adapter position is 0-based: rank 3 gives
                // UserPosition 2.
                this.RankingAdapter.UserPosition = RankingList[0].Rupture_Report_Ranking__c - 1;
                this.UserRanking = RankingList[0];
                RankingList.Remove(UserRanking);

                // Example: the user's row plus ten others arrives with rank 3. After removal ten
                // rows remain; reinserting at index 2 makes eleven, and the last row is dropped,
                // leaving ten. With rank 15 the row is not reinserted at all.
                if (UserRanking.Rupture_Report_Ranking__c <= 10)
                {
                    RankingList.Insert(UserRanking.Rupture_Report_Ranking__c - 1, UserRanking);

                    if (RankingList.Count > 10)
                    {
                        var lastPos = RankingList.Count - 1;
                        RankingList.Remove(RankingList[lastPos]);
                    }
                }
            }
            else
            {
                // The user does not head the list, so the session's own UserInfo object is used
                // and its ranking is set to 0 on that object, which makes the summary show dashes.
                UserRanking = Session.GetInstance().UserInfo;
                UserRanking.Rupture_Report_Ranking__c = 0;
            }

            // Only trailing rows with fewer than one activity are removed; a zero-activity row
            // that is followed by an active one stays in the list.
            while (RankingList.Count > 0 && RankingList[RankingList.Count - 1].Number_of_Activities__c < 1) {
                RankingList.Remove(RankingList[RankingList.Count - 1]);
            }

            TextLabel.Text = UserRanking.Name;

            // Looked up in view on every call, so view must already be inflated.
            RankingPosition = (TextView)view.FindViewById(Resource.Id.rankingUserPositionLabel);
            ActivitiesCount = (TextView)view.FindViewById(Resource.Id.rankingActivitiesCount);
            LastActivity = (TextView)view.FindViewById(Resource.Id.rankingLastSend);

            // Either a zero activity count or a zero rank shows dashes in all three summary
            // fields.
            if (UserRanking.Number_of_Activities__c == 0 || UserRanking.Rupture_Report_Ranking__c == 0)
            {
                RankingPosition.Text = "-";
                ActivitiesCount.Text = "-";
                LastActivity.Text = "-";
            }
            else
            {
                RankingPosition.Text = UserRanking.Rupture_Report_Ranking__c.ToString();
                ActivitiesCount.Text = UserRanking.Number_of_Activities__c.ToString();
                // Formatted as two-digit day, two-digit month and four-digit year separated by
                // slashes.
                LastActivity.Text = String.Format("{0:dd/MM/yyyy}", UserRanking.Last_Activity_Start_Date__c);
                LastActivity.Typeface = FontHelper.HelveticaNeueFont(this.Context);
            }

            // Tells the adapter that the shared list changed so the list view redraws.
            this.RankingAdapter.NotifyDataSetChanged();
        }

        protected override void AlertYesButtonAction(string identifier)
        {
            if ("INVALID_CREDENTIALS".Equals(identifier))
            {
                LoginActivity loginActivity = new LoginActivity();
                loginActivity.ForceLogout(this.Activity);
            }
        }

        protected override void AlertNoButtonAction(string identifier)
        {
        }

        /// <summary>
        /// Callback object for RestService: Success parses and displays the ranking, and Failure
        /// shows the alert described by the FailureRequest.
        /// </summary>
        public class RestServiceResponseDelegate : IRestServiceResponseDelegate
        {
            private RankingListFragment _RankingListFragment;

            public RestServiceResponseDelegate(RankingListFragment rankingListFragment)
            {
                _RankingListFragment = rankingListFragment;
            }

            public override void Success(string response, String identifier)
            {
                try
                {
                    _RankingListFragment.RemoveLoadingView();

                    if (identifier.Equals(RankingListFragment.RANKING_REQUEST))
                    {
                        var rootObject = JsonConvert.DeserializeObject<RootObject<User>>(response);

                        // An error-flagged reply shows its response as the alert text and leaves
                        // both RankingList and OriginalRankingList as they were.
                        if (rootObject.hasErrors)
                        {
                            Android.Util.Log.Info("rupture", "has errors");
                            _RankingListFragment.ShowAlert(identifier, null, Convert.ToString(rootObject.response), "OK", null);
                            return;
                        }
                        else
                        {
                            var rankingList = rootObject.queryResponse.data;
                            // Looked up through the activity rather than the stored view; it is
                            // hidden when the reply has rows and shown when it is null or empty.
                            var noRegistersLabel = _RankingListFragment.Activity.FindViewById<TextView>(Resource.Id.no_register_msg);

                            if (rankingList != null && rankingList.Count > 0)
                            {
                                noRegistersLabel.Visibility = ViewStates.Gone;
                            } else
                            {
                                noRegistersLabel.Visibility = ViewStates.Visible;
                            }

                            // Stored before ShowData runs so a later OnCreateView can redraw from
                            // it, even if ShowData then throws.
                            _RankingListFragment.OriginalRankingList = rankingList;
                            _RankingListFragment.ShowData(rankingList);
                        }
                    }
                }
                catch
                {
                    if (identifier.Equals(RankingListFragment.RANKING_REQUEST))
                    {
                        Android.Util.Log.Info("rupture", "exception");
                        _RankingListFragment.ShowAlert(identifier, null, LocalizableHelper.GetInstance().Get("login.message.service-unnavailable", _RankingListFragment.LanguageISOCode), "OK", null);
                        return;
                    }
                }
            }

            public override void Failure(FailureRequest failureRequest, String identifier)
            {
                // Unlike Success, this shows the alert first and removes the loading view
                // afterwards.
                _RankingListFragment.ShowAlert(failureRequest.AlertIdentifier, failureRequest.Title, failureRequest.Message, "OK", null);
                
                _RankingListFragment.RemoveLoadingView();

                Android.Util.Log.Info("rupture", "failure with message: " + failureRequest.response);
            }

            public override bool IsNetworkAvailable()
            {
                return _RankingListFragment.IsNetworkAvailable();
            }
        }
    }
}
