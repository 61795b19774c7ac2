/*
 * Provides a search screen with two modes, switched by tapping two selector layouts: accounts
 * fetched from the app's REST service, and addresses from Google Places autocomplete. Typing
 * restarts a 500 ms timer. When it fires, SearchForKeyword sends a request for the current mode if
 * the text has more than three characters and differs from that mode's last query; otherwise it
 * empties that mode's list. Account replies arrive through the nested RestServiceResponseDelegate
 * and address replies through AutocompleteResult, and both refill the lists that the adapters
 * read. Picking an account opens a detail activity, while picking an address resolves it in
 * PlaceResult, moves MainActivity's map there and pops this fragment.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using System.Collections.Generic;
using System;
using Newtonsoft.Json;
using AntiRupture.Droid;
using Android.Util;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Gms.Common.Apis;
using System.Timers;
using Android.Net;
using Android.Content;
using Android.Gms.Common;
using Android.Gms.Maps.Model;
using Android.Gms.Location.Places;
using AntiRupture;
using Android.Gms.Common.Data;
using Android.Text.Style;
using Java.Interop;
using Android.Views.InputMethods;

namespace AntiRupture.Droid
{
    /// <summary>
    /// Search list fragment.
    /// </summary>
    public class SearchListFragment : CustomFragment,
        GoogleApiClient.IConnectionCallbacks,
        GoogleApiClient.IOnConnectionFailedListener
    {
        private View _searchListView;
        /// <summary>
        /// Tag sent with each account search so that Success can recognise the reply; replies
        /// carrying another tag are not parsed.
        /// </summary>
        private const String ACCOUNT_SEARCH_REQUEST = "AccountSearchRequest";
        private const String MAP_ADDRESS_SEARCH_REQUEST = "MapAddressSearchRequest";
        public const double RADIUS = 2000;
        public View toolbar { get; set; }
        public EditText fullTextSearchEditText { get; set; }
        public View searchIcon { get; set; }
        public ProgressBar progressIcon { get; set; }
        public List<Account> AccountList { get; set; }
        public List<MapResultItem> MapResultItemList { get; set; }
        public SearchListAccountAdapter SearchListAccountAdapter { get; set; }
        public SearchListAddressAdapter SearchListAddressAdapter { get; set; }
        public String LanguageISOCode { get; set; }


        /// <summary>
        /// Debounce timer for typing. It is replaced on every text change, so only the last
        /// keystroke within 500 ms leads to a search.
        /// </summary>
        System.Timers.Timer _Timer;
        /// <summary>
        /// Current mode, either "Account" or "Address"; both the search branch and the clear branch
        /// of SearchForKeyword switch on it.
        /// </summary>
        String _SearchContent;
        /// <summary>
        /// Last query sent in each mode. A search is skipped when the text equals it, and it is
        /// reset to empty when the text gets too short, so that retyping the same word searches
        /// again.
        /// </summary>
        String _LastAccountFullTextSearch;
        String _LastAddressFullTextSearch;

        protected bool _isGooglePlayServicesInstalled;
        private GoogleApiClient _apiClient;
        private ListView _SearchAccountListView;
        private ListView _SearchAddressListView;
        private ImageView _GoogleMapsDisclaimer;

        private View _SerchAccountSelectedIndicatorView;
        private View _SerchAddressSelectedIndicatorView;

        /// <summary>
        /// Search centre, read from the arguments in OnCreate. It is sent with account requests and
        /// used to build the address prediction box.
        /// </summary>
        private double _UserLatitude;
        private double _UserLongitude;

        protected SearchListFragment.RestServiceResponseDelegate responseDelegate;

        
        /// <summary>
        /// Raises the create event.
        /// </summary>
        /// <param name="savedInstanceState">Saved instance state.</param>
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Created before any search can run, because SearchForKeyword passes it to
            // RestService.
            this.responseDelegate = new RestServiceResponseDelegate(this);
            this.HasOptionsMenu = true;

            _SearchContent = "Account";
            _LastAccountFullTextSearch = string.Empty;
            _LastAddressFullTextSearch = string.Empty;

            // GetDouble yields 0 for a missing key, so arguments without these keys centre
            // searches at latitude 0, longitude 0.
            _UserLatitude = Arguments.GetDouble("userLatitude");
            _UserLongitude = Arguments.GetDouble("userLongitude");

            _isGooglePlayServicesInstalled = IsGooglePlayServicesInstalled();

            // Without Play Services, _apiClient stays null. The address search, OnResume and
            // OnPause all check for null, so address mode then never sends a request.
            if (_isGooglePlayServicesInstalled)
            {
                // Only the Places geo data API is requested. The client is connected in OnResume,
                // not here, and its callbacks land in OnConnected and OnConnectionFailed on this
                // fragment.
                _apiClient = new GoogleApiClient.Builder(this.Activity)
                        .AddConnectionCallbacks(this)
                        .AddOnConnectionFailedListener(this)
                        .AddApi(Android.Gms.Location.Places.PlacesClass.GEO_DATA_API)
                        .Build();
            }
            else
            {
                Log.Error("OnActivityCreated", "Google Play Services is not installed");
            }
        }

        /// <summary>
        /// Raises the create view event.
        /// </summary>
        /// <param name="inflater">Inflater.</param>
        /// <param name="container">Container.</param>
        /// <param name="savedInstanceState">Saved instance state.</param>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container,
            Bundle savedInstanceState)
        {
            this.LanguageISOCode = this.Resources.Configuration.Locale.Language;

            // The inflated view is cached, so coming back to this fragment reuses the same view
            // tree, including each list's visibility.
            if (_searchListView == null)
            {
                _searchListView = inflater.Inflate(Resource.Layout.SearchListView, container, false);
            }
            return _searchListView;
        }

        /// <summary>
        /// Raises the activity created event.
        /// </summary>
        /// <param name="savedInstanceState">Saved instance state.</param>
        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);
            // Views are looked up through the hosting activity rather than through this fragment's
            // view, so the activity's layout must contain these ids. The cast also requires the
            // host to be a CustomActivity.
            Android.Support.V7.Widget.Toolbar toolbar = Activity.FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);

            CustomActivity activity = (CustomActivity)this.Activity;
            activity.SetSupportActionBar(toolbar);
            activity.SupportActionBar.SetDisplayShowTitleEnabled(false);
            activity.SupportActionBar.SetDisplayHomeAsUpEnabled(true);

            fullTextSearchEditText = Activity.FindViewById<EditText>(Resource.Id.fullTextSearchEditText);
            fullTextSearchEditText.Hint = LocalizableHelper.GetInstance().Get("generic.search", this.Resources.Configuration.Locale.Language);

            searchIcon = Activity.FindViewById<View>(Resource.Id.searchIcon);
            progressIcon = Activity.FindViewById<ProgressBar>(Resource.Id.progressSearchIcon);
            
            // Each edit only schedules a search through the debounce timer; it does not search at
            // once.
            fullTextSearchEditText.AfterTextChanged += AfterTextChanged;
            fullTextSearchEditText.FocusableInTouchMode = true;
            fullTextSearchEditText.RequestFocus();

            // The adapters receive these same list instances. Later code must therefore mutate
            // them in place (RemoveAll, Add, AddRange) rather than assign new lists, or the
            // adapters would keep showing the old ones.
            this.AccountList = new List<Account>();
            this.MapResultItemList= new List<MapResultItem>();

            _SearchAccountListView = Activity.FindViewById<ListView>(Resource.Id.SearchAccountListView);
            this.SearchListAccountAdapter = new SearchListAccountAdapter(this.Activity, this.AccountList);
            _SearchAccountListView.Adapter = this.SearchListAccountAdapter;
            _SearchAccountListView.ItemClick += delegate(object sender, AdapterView.ItemClickEventArgs e)
            {
                if (Activity != null)
                {
                    // The tapped account is handed to the detail activity as a JSON string under
                    // the "Account" extra.
                    String accountJSON = JsonConvert.SerializeObject(this.AccountList[e.Position]);

                    Intent pdvListIntent = new Intent(Activity, typeof(PDVViewActivity));
                    pdvListIntent.PutExtra("Account", accountJSON);
                    StartActivity(pdvListIntent);
                    Activity.OverridePendingTransition(Resource.Animation.fragment_slide_up_enter, Resource.Animation.fragment_stayput);
                }
            };

            _SearchAddressListView = Activity.FindViewById<ListView>(Resource.Id.SearchAdressListView); 
            this.SearchListAddressAdapter = new SearchListAddressAdapter(this.Activity, this.MapResultItemList);
            _SearchAddressListView.Adapter = this.SearchListAddressAdapter;
            _SearchAddressListView.ItemClick += delegate (object sender, AdapterView.ItemClickEventArgs e)
            {
                if (Activity != null)
                {
                    // A tapped address carries only a place id, so its coordinates are fetched
                    // asynchronously and handled in PlaceResult.
                    Android.Gms.Common.Apis.IPendingResult pendingPlace = Android.Gms.Location.Places.PlacesClass.GeoDataApi.GetPlaceById(_apiClient, MapResultItemList[e.Position].Place_Id) ;
                    pendingPlace.SetResultCallback<PlaceBuffer>(PlaceResult);
                }

            };

            _GoogleMapsDisclaimer = Activity.FindViewById<ImageView>(Resource.Id.GoogleMapsDisclaimer);

            _SerchAccountSelectedIndicatorView = Activity.FindViewById<View>(Resource.Id.selectorAccountSelectedIndicatorView);
            _SerchAddressSelectedIndicatorView = Activity.FindViewById<View>(Resource.Id.selectorAddressSelectedIndicatorView);

            TextView accountLabel = Activity.FindViewById<TextView>(Resource.Id.SelectorAccountLabel);
            TextView addressLabel = Activity.FindViewById<TextView>(Resource.Id.SelectorAddressLabel);

            accountLabel.Text = LocalizableHelper.GetInstance().Get("search.selector.account", this.Resources.Configuration.Locale.Language);
            addressLabel.Text = LocalizableHelper.GetInstance().Get("search.selector.address",this.Resources.Configuration.Locale.Language);

            LinearLayout accountLayout = Activity.FindViewById<LinearLayout>(Resource.Id.accountSelectorLayout);
            // Switching to account mode swaps the visible list, hides the Google attribution image
            // and moves the selection bar. It then searches so that the current text applies to
            // the new mode.
            accountLayout.Click += delegate(object sender, EventArgs e) {

                _SearchContent = "Account";
                _SearchAccountListView.Visibility =  ViewStates.Visible ;
                _SearchAddressListView.Visibility = ViewStates.Gone ;
                _GoogleMapsDisclaimer.Visibility = ViewStates.Gone ;
                _SerchAccountSelectedIndicatorView.Visibility = ViewStates.Visible ;
                _SerchAddressSelectedIndicatorView.Visibility = ViewStates.Invisible ;
                SearchForKeyword();
            };


            LinearLayout addressLayout = Activity.FindViewById<LinearLayout>(Resource.Id.addressSelectorLayout);
            addressLayout.Click += delegate (object sender, EventArgs e) {
                _SearchContent = "Address";
                _SearchAccountListView.Visibility = ViewStates.Gone;
                _SearchAddressListView.Visibility = ViewStates.Visible;
                _GoogleMapsDisclaimer.Visibility = ViewStates.Visible;
                _SerchAccountSelectedIndicatorView.Visibility = ViewStates.Invisible;
                _SerchAddressSelectedIndicatorView.Visibility = ViewStates.Visible;
                SearchForKeyword();
            };

            // The mode is taken from the address list's current visibility rather than always
            // starting in account mode. With the cached view this keeps the last chosen mode; the
            // first time, the layout's own visibility decides.
            if (_SearchAddressListView.Visibility == ViewStates.Visible)
            {
                _SearchContent = "Address";
                _SearchAccountListView.Visibility = ViewStates.Gone;
                _SearchAddressListView.Visibility = ViewStates.Visible;
                _GoogleMapsDisclaimer.Visibility = ViewStates.Visible;
                _SerchAccountSelectedIndicatorView.Visibility = ViewStates.Invisible;
                _SerchAddressSelectedIndicatorView.Visibility = ViewStates.Visible;
            }
            else {
                _SearchContent = "Account";
                _SearchAccountListView.Visibility = ViewStates.Visible;
                _SearchAddressListView.Visibility = ViewStates.Gone;
                _GoogleMapsDisclaimer.Visibility = ViewStates.Gone;
                _SerchAccountSelectedIndicatorView.Visibility = ViewStates.Visible;
                _SerchAddressSelectedIndicatorView.Visibility = ViewStates.Invisible;
            }


            // Searches for any text already in the box. With fewer than four characters, this just
            // clears the current mode's list.
            SearchForKeyword();
        }

        /// <summary>
        /// Returns true only when Play Services reports success. Every other result gives false;
        /// resolvable errors are also logged with their description.
        /// </summary>
        private bool IsGooglePlayServicesInstalled()
        {
            var queryResult = GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(Activity);
            if (queryResult == ConnectionResult.Success)
            {
                Log.Info("MainActivity", "Google Play Services is installed on this device.");
                return true;
            }

            if (GoogleApiAvailability.Instance.IsUserResolvableError(queryResult))
            {
                var errorString = GoogleApiAvailability.Instance.GetErrorString(queryResult);
                Log.Error("ManActivity", "There is a problem with Google Play Services on this device: {0} - {1}", queryResult, errorString);
            }

            return false;
        }



        #region TextEvents
        /// <summary>
        /// Each keystroke stops and drops the pending timer and starts a new 500 ms one. For
        /// example, typing four letters 200 ms apart fires a single search about 500 ms after the
        /// last letter.
        /// </summary>
        public void AfterTextChanged(object sender, EventArgs e)
        {
            if (_Timer != null)
            {
                _Timer.Stop();
                _Timer = null;
            }

            _Timer = new System.Timers.Timer(500);
            _Timer.Elapsed += new ElapsedEventHandler(OnTimedEvent);
            _Timer.Start();
        }

        /// <summary>
        /// System.Timers raises Elapsed on a pool thread, which is why SearchForKeyword posts its
        /// view changes with RunOnUiThread. The timer is stopped so that it fires once, and the
        /// field is cleared only if no newer timer has replaced it.
        /// </summary>
        private void OnTimedEvent(Object sender, ElapsedEventArgs e)
        {
            this.SearchForKeyword();
            ((System.Timers.Timer)sender).Stop();
            if (_Timer == sender) _Timer = null;
        }
        

        private void SearchForKeyword()
        {
            // A timer or connection callback can arrive after the fragment has left its activity;
            // returning here keeps the method from touching views that no longer have an activity.
            if (Activity == null)
            {
                return;
            }

            // A query needs at least four characters: "abcd" searches, while "abc" clears the
            // current mode's list.
            if (fullTextSearchEditText.Text.Length > 3)
            {
                if (_SearchContent == "Account")
                {
                    // Skips repeat requests, for example when switching modes back and forth with
                    // unchanged text.
                    if (_LastAccountFullTextSearch != fullTextSearchEditText.Text)
                    {
                        _LastAccountFullTextSearch = fullTextSearchEditText.Text;

                        Activity.RunOnUiThread(delegate
                        {
                            searchIcon.Visibility = ViewStates.Gone;
                            progressIcon.Visibility = ViewStates.Visible;
                        });

                        // The reply comes back through responseDelegate tagged
                        // ACCOUNT_SEARCH_REQUEST, and the progress icon shown above is reset
                        // there.
                        RestService.GetAccountListByFullTextSearch(fullTextSearchEditText.Text, _UserLatitude, _UserLongitude, ACCOUNT_SEARCH_REQUEST, this.responseDelegate);
                    }
                }
                else {

                    // If the client is not connected yet, the query is not recorded as sent, so
                    // the search in OnConnected can still run it.
                    if (_apiClient != null && _apiClient.IsConnected)
                    {
                        if (_LastAddressFullTextSearch != fullTextSearchEditText.Text)
                        {
                            _LastAddressFullTextSearch = fullTextSearchEditText.Text;

                            Activity.RunOnUiThread(delegate
                            {
                                searchIcon.Visibility = ViewStates.Gone;
                                progressIcon.Visibility = ViewStates.Visible;
                            });

                            // Box reaching about 5 km each way from the user, used to bias
                            // predictions. At latitude 0 that is ±0.045 degrees in both
                            // directions; at latitude 60 it is still ±0.045 of latitude but ±0.090
                            // of longitude.
                            LatLngBounds bounds = new LatLngBounds.Builder()
                                                      .Include(new LatLng(_UserLatitude - KmToLatitudeDegrees(5), _UserLongitude))
                                                      .Include(new LatLng(_UserLatitude, _UserLongitude + KmToLongitudeDegrees(5, _UserLatitude)))
                                                      .Include(new LatLng(_UserLatitude + KmToLatitudeDegrees(5), _UserLongitude))
                                                      .Include(new LatLng(_UserLatitude, _UserLongitude - KmToLongitudeDegrees(5, _UserLatitude)))
                                                      .Build();

                            // Asks only for geocode-type predictions.
                            AutocompleteFilter typeFilter = new AutocompleteFilter.Builder()
                                                       .SetTypeFilter(AutocompleteFilter.TypeFilterGeocode)
                                                       .Build();

                            Android.Gms.Common.Apis.IPendingResult predictionResult = Android.Gms.Location.Places.PlacesClass.GeoDataApi.GetAutocompletePredictions(_apiClient, fullTextSearchEditText.Text, bounds, typeFilter);
                            predictionResult.SetResultCallback<AutocompletePredictionBuffer>(AutocompleteResult);

                        }
                    }
                }

            }

            else
            {
                // The text is too short, so the current mode's list is emptied and its last query
                // reset. This runs on the UI thread because the adapters read these lists.
                Activity.RunOnUiThread(delegate {

                    if (_SearchContent == "Account")
                    {
                        _LastAccountFullTextSearch = string.Empty;
                        this.AccountList.RemoveAll(item => true);
                        this.SearchListAccountAdapter.NotifyDataSetChanged();
                    }
                    else {
                        _LastAddressFullTextSearch = string.Empty;
                        this.MapResultItemList.RemoveAll(item => true);
                        this.SearchListAddressAdapter.NotifyDataSetChanged();
                    }
                });
            }
        }

        /// <summary>
        /// On a failed status, the status message is toasted and the old list kept. On success, the
        /// list is cleared and refilled in place, skipping entries whose cast gives null. The
        /// buffer is released in both cases, so no prediction may be used after this method.
        /// </summary>
        public void AutocompleteResult(AutocompletePredictionBuffer buffer)
        {
            Activity.RunOnUiThread(delegate {

                searchIcon.Visibility = ViewStates.Visible;
                progressIcon.Visibility = ViewStates.Gone;
            });

            if (!buffer.Status.IsSuccess)
            {
                Android.Widget.Toast.MakeText(Activity, buffer.Status.StatusMessage, ToastLength.Long).Show();
            }
            else {

                this.MapResultItemList.RemoveAll(item => true);

                for (int i = 0; i < buffer.Count; i++)
                {
                    IAutocompletePrediction prediction = buffer.Get(i).JavaCast<IAutocompletePrediction>();
                    if (prediction != null)
                    {
                        MapResultItem item = new MapResultItem();

                        // Null is passed as the highlight style, so the texts carry no match
                        // highlighting when turned into plain strings.
                        item.Primary_Text = prediction.GetPrimaryTextFormatted((CharacterStyle)null).ToString();
                        item.Secondary_Text = prediction.GetSecondaryTextFormatted((CharacterStyle)null).ToString();
                        item.Place_Id = prediction.PlaceId;

                        this.MapResultItemList.Add(item);
                    }
                }

                Activity.RunOnUiThread(delegate
                {
                    this.SearchListAddressAdapter.NotifyDataSetChanged();
                });
            }

            buffer.Release();
        }

        /// <summary>
        /// Takes only the first place in the buffer and copies its coordinates out before Release,
        /// since buffer items must not be used once the buffer is released. The map is moved and
        /// the screen closed only on success; a failed status or an empty buffer just logs the
        /// error and stays on the search screen.
        /// </summary>
        public void PlaceResult(PlaceBuffer placeBuffer)
        {
            double newLatitude = 0;
            double newLongitude = 0;
            bool success = false;

            if (placeBuffer.Status.IsSuccess && placeBuffer.Count > 0)
            {
                success = true;

                foreach(IPlace myPlace in placeBuffer)
                {
                    newLatitude = myPlace.LatLng.Latitude;
                    newLongitude = myPlace.LatLng.Longitude;
                    break;
                }
            }
            else
            {
                Log.Error("SearchListFragment", "Place not found");
            }

            placeBuffer.Release();

            if (success)
            {
                // The host must be a MainActivity for this cast.
                MainActivity activity = (MainActivity)this.Activity;
                activity.SearchMapGoToLocation(newLatitude, newLongitude);

                GoBack();
            }

        }


        #endregion


        /// <summary>
        /// Raises the options item selected event.
        /// </summary>
        /// <param name="item">Item.</param>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // The up arrow enabled in OnActivityCreated closes the search the same way a chosen
            // address does.
            if (item.ItemId == global::Android.Resource.Id.Home)
            {
                GoBack();
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }


        protected void GoBack()
        {
            // Does nothing when the back stack is empty, so this fragment must have been added to
            // the back stack for closing to work. Before popping, it re-enables MainActivity's
            // drawer toggle and hides the keyboard through the window token of the activity's
            // focused view.
            if (this.FragmentManager.BackStackEntryCount > 0)
            {
                MainActivity activity = (MainActivity)this.Activity;
                activity.DrawerToggleEnabled = true;

                InputMethodManager inputMethodManager = (InputMethodManager)activity.GetSystemService(Android.Content.Context.InputMethodService);
                inputMethodManager.HideSoftInputFromWindow(activity.CurrentFocus.WindowToken, HideSoftInputFlags.NotAlways);

                this.FragmentManager.PopBackStack();
            }
        }

        #region Calculation
        /// <summary>
        /// Uses a mean Earth radius of 6371 km. One degree is 2π·6371/360 ≈ 111.19 km, so 5 km ≈
        /// 0.04497 degrees.
        /// </summary>
        public double KmToLatitudeDegrees(double kms)
        {
            double EARTH_RADIUS_KM = 6371.0;
            var degLatKmAvg = 360.0 / (2 * Math.PI * EARTH_RADIUS_KM);
            return kms * degLatKmAvg;
        }

        /// <summary>
        /// Scales the radius by the cosine of the latitude, because lines of longitude converge. At
        /// latitude 60 the radius is 3185.5 km, so 5 km ≈ 0.0899 degrees. Near ±90 the cosine
        /// approaches zero and the result grows without bound.
        /// </summary>
        public double KmToLongitudeDegrees(double kms, double atLatitude)
        {
            double EARTH_RADIUS_KM = 6371.0;
            // π/180, for converting degrees to radians before Math.Cos.
            double DEG_TO_RAD = 0.017453292519943295769236907684886;
            var r = EARTH_RADIUS_KM * Math.Cos(atLatitude * DEG_TO_RAD);
            double degLonKm = 360.0 / (2 * Math.PI * r);
            return kms * degLonKm;
        }

        #endregion
         


        /// <summary>
        /// FailureRequest gives INVALID_CREDENTIALS for an HTTP 401, so confirming that alert logs
        /// the user out; other identifiers do nothing.
        /// </summary>
        protected override void AlertYesButtonAction(string identifier)
        {
            if (identifier.Equals("INVALID_CREDENTIALS"))
            {
                LoginActivity loginActivity = new LoginActivity();
                loginActivity.ForceLogout(this.Activity);
            }
        }

        protected override void AlertNoButtonAction(string identifier)
        {
        }


        /// <summary>
        /// Reruns the search once Places connects, which covers text typed in address mode before
        /// the connection existed.
        /// </summary>
        public void OnConnected(Bundle connectionHint)
        {
            SearchForKeyword();
        }

        public void OnConnectionSuspended(int cause)
        {
        }

        public void OnConnectionFailed(ConnectionResult result)
        {
        }

        /// <summary>
        /// The client is connected on resume and disconnected on pause, so it is live only while
        /// the fragment is in the foreground, and each resume reaches OnConnected again.
        /// </summary>
        public override void OnResume()
        {
            base.OnResume();

            if (_apiClient != null)
            {
                if (!_apiClient.IsConnected)
                {
                    _apiClient.Connect();
                }
            }
        }

        public override void OnPause()
        {
            if (_apiClient != null)
            {
                if (_apiClient.IsConnected)
                {
                    _apiClient.Disconnect();
                }
            }


            base.OnPause();
        }

        /* Search handlers */
        public class RestServiceResponseDelegate : IRestServiceResponseDelegate
        {
            /// <summary>
            /// Back reference used to reach the fragment's lists, adapters and icons; view changes
            /// are posted through its activity's RunOnUiThread.
            /// </summary>
            private SearchListFragment _SearchListFragment;

            public RestServiceResponseDelegate(SearchListFragment searchListFragment)
            {
                this._SearchListFragment = searchListFragment;
            }

            /// <summary>
            /// Restores the search icon for any reply, then parses only account-search replies as
            /// RootObject&lt;Account&gt;. An error flag shows the server's response text in an
            /// alert. Otherwise the list is replaced in place and the adapter notified. Parse
            /// exceptions are caught and logged with the raw response, which leaves the previous
            /// results on screen.
            /// </summary>
            public override void Success(String response, String identifier)
            {
                Android.Util.Log.Info("rupture", "success");

                if (this._SearchListFragment.Activity == null)
                {
                    return;
                }

                this._SearchListFragment.Activity.RunOnUiThread(delegate {

                    this._SearchListFragment.searchIcon.Visibility = ViewStates.Visible;
                    this._SearchListFragment.progressIcon.Visibility = ViewStates.Gone;
                });

                try
                {
                    if (identifier.Equals(ACCOUNT_SEARCH_REQUEST))
                    {
                        RootObject<Account> result = JsonConvert.DeserializeObject<RootObject<Account>>(response);
                        if (result.hasErrors)
                        {
                            Android.Util.Log.Info("ActiveRupture", "Account Search Request has errors");
                            this._SearchListFragment.ShowAlert(identifier, null, Convert.ToString(result.response), "OK", null);
                        }
                        else
                        {
                            this._SearchListFragment.Activity.RunOnUiThread(delegate
                            {
                                this._SearchListFragment.AccountList.RemoveAll(item => true);
                                this._SearchListFragment.AccountList.AddRange(result.queryResponse.data);
                                this._SearchListFragment.SearchListAccountAdapter.NotifyDataSetChanged();
                            });
                        }
                    }
                }
                catch (System.Exception exception)
                {
                    if (identifier.Equals(ACCOUNT_SEARCH_REQUEST))
                    {
                        Android.Util.Log.Info("rupture", "exception: " + exception.ToString());
                        Android.Util.Log.Info("rupture", "response for exception: " + response);
                    }
                }
            }


            /// <summary>
            /// Shows the alert with the FailureRequest's identifier, title and message, so a 401
            /// leads to AlertYesButtonAction and logout. It then restores the search icon if the
            /// fragment still has an activity.
            /// </summary>
            public override void Failure(FailureRequest failureRequest, String identifier)
            {
                Android.Util.Log.Info("rupture", "failure with message: " + failureRequest.response);

                _SearchListFragment.ShowAlert(failureRequest.AlertIdentifier, failureRequest.Title, failureRequest.Message, "OK", null);

                if (this._SearchListFragment.Activity != null)
                {
                    this._SearchListFragment.Activity.RunOnUiThread(delegate {
                        this._SearchListFragment.searchIcon.Visibility = ViewStates.Visible;
                        this._SearchListFragment.progressIcon.Visibility = ViewStates.Gone;
                    });
                }
            }

            /// <summary>
            /// Lets RestService check connectivity through the activity that CustomFragment saved
            /// in OnCreate.
            /// </summary>
            public override bool IsNetworkAvailable()
            {
                return this._SearchListFragment.IsNetworkAvailable();
            }
        }
    }
        

}
