/*
 * Shows accounts on a map around the user or around the map's centre and keeps the camera turned
 * to match the device's heading. Location comes from a fused location client that is built in
 * OnCreateView and connected in OnResume or OnMapReady. OnConnected and OnMapReady each run their
 * start-up logic once per instance. Camera animations end in MapAnimateCallback.OnFinish, which
 * calls GetAccountList. The nested response delegate then parses the account list, draws markers
 * through AddMarkers and hides the loading spinner. Marker titles hold indexes into the static
 * account list, which the info window, the info-window click handler and
 * SetMapMarkerIconWithAccount all read. The view, the client, the map centre, the list and the
 * activity are static, so they are cleared on construction and again in OnDestroy.
 */
using Android.Content;
using Android.Gms.Common;
using Android.Gms.Location;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.OS;
using Android.App;
using Android.Gms.Common.Apis;
using Android.Hardware;
using Android.Locations;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Support.V7.App;
using Java.Lang;
using Object = Java.Lang.Object;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using Android.Support.V4.Widget;
using System.Globalization;
using System.Collections.Generic;
using Newtonsoft.Json;
using Android.Util;
using System;
using Android.Support.V7.Widget;

namespace AntiRupture.Droid
{
    public class SearchMapFragment : CustomFragment, IOnMapReadyCallback, GoogleApiClient.IConnectionCallbacks, GoogleApiClient.IOnConnectionFailedListener, ILocationListener, ISensorEventListener
    {
        /// <summary>
        /// Kept across instances and inflated only when null. The click and focus handlers are
        /// attached only when the view is freshly inflated, so a reused view does not get a second
        /// set of handlers.
        /// </summary>
        private static View _searchMapView;
        /// <summary>
        /// Static so the nested adapter and callback can reach it as SearchMapFragment._apiClient.
        /// It is built only when Play Services is available; otherwise it stays null.
        /// </summary>
        private static GoogleApiClient _apiClient;
        /// <summary>
        /// Set on the first OnConnected. Later reconnects, for example after OnPause disconnects,
        /// then only request location updates again and do not reposition the camera.
        /// </summary>
        private bool _isBootedOnConnected;
        /// <summary>
        /// Makes OnMapReady configure the map and attach its handlers only once per instance, even
        /// though GetMapAsync is called again from OnCreateView and the click handlers.
        /// </summary>
        private bool _isBootedOnMapReady;
        /// <summary>
        /// Identifier sent with each account request. The delegate checks it in Success and in its
        /// catch block.
        /// </summary>
        public const string LOCATION_REQUEST = "locationRequest";
        protected RestServiceResponseDelegate _responseDelegate;

        protected SupportMapFragment _mapFrag = null;
        /// <summary>
        /// Stays null until OnConnected finds no last location. From then on, every OnConnected
        /// requests updates again with this same request.
        /// </summary>
        protected LocationRequest _locRequest;
        protected bool _isGooglePlayServicesInstalled;
        protected RotateAnimation _loadAnimation;
        protected View _loadImageView;
        protected View _txvSearchThisArea;
        /// <summary>
        /// Magnetic declination in degrees, computed in OnLocationChanged and added to the sensor
        /// azimuth. It stays 0 until the first location update arrives.
        /// </summary>
        protected float _declination;
        /// <summary>
        /// Holds 16 elements because GetRotationMatrixFromVector accepts either a 3x3 or a 4x4
        /// matrix array, and GetOrientation reads it back in the same size.
        /// </summary>
        protected float[] _rotationMatrix = new float[16];
        public Android.Support.V7.App.ActionBarDrawerToggle mDrawerToggle { get; set; }
        /// <summary>
        /// Static and set in OnCreate. MarkerInfoWindowAdapter uses it to get its layout inflater.
        /// </summary>
        private static MainActivity MainActivity { get; set; }
        public EditText fullTextSearchEditText { get; set; }
        /// <summary>
        /// The map centre used for account searches. The CameraChange handler edits it in place.
        /// When it is assigned from _currentLocation or lastLocation, both names refer to the same
        /// object, so camera moves change both.
        /// </summary>
        public static Android.Locations.Location _mapLocation { get; set; }
        public Android.Locations.Location _currentLocation { get; set; }
        /// <summary>
        /// Replaced only when AddMarkers receives a non-null list. Each marker title is an index
        /// into this list, including indexes of accounts that were skipped for having no geo point.
        /// </summary>
        private static List<Account> AccountListByLocation { get; set; }
        public GoogleMap Map { get; set; }
        public Marker LastSelectedMarker { get; set; }
        /// <summary>
        /// Set true by GetAccountList and cleared by AddMarkers and by the delegate. A "search this
        /// area" tap is ignored while it is true.
        /// </summary>
        public bool IsRefreshing { get; set; }
        public string LanguageISOCode { get; set; }

        /// <summary>
        /// Reset all the static variables for the singleton
        /// </summary>
        private void ResetStaticVariables()
        {
            _searchMapView = null;
            _mapLocation = null;
            _apiClient = null;
            AccountListByLocation = null;
            MainActivity = null;
        }

        public SearchMapFragment()
        {
            ResetStaticVariables();
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            this._responseDelegate = new RestServiceResponseDelegate(this);
            // Placeholder position with fixed coordinates, so _currentLocation is never null
            // before a real fix. OnConnected's no-fix branch animates to it, and
            // SearchMapGoToLocation falls back to it.
            this._currentLocation = new Android.Locations.Location("DummyProvider");
            _currentLocation.Latitude = -23.623145;
            _currentLocation.Longitude = -46.699655;

            // Initialize a reference to our main activity context as well.
            MainActivity = (MainActivity)Activity;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Stored so the response delegate can localise its error message.
            LanguageISOCode = Resources.Configuration.Locale.Language;

            // The statics are shared, so another instance's reset can clear this after OnCreate.
            // It is assigned again here before it is used below.
            if (MainActivity == null)
            {
                MainActivity = (MainActivity)Activity;
            }

            // Check if Google Play Services is installed on the device or not.
            _isGooglePlayServicesInstalled = IsGooglePlayServicesInstalled();

            if (_isGooglePlayServicesInstalled == true)
            {
                //lets create the API client required to get the location.
                _apiClient = new GoogleApiClient.Builder(MainActivity, this, this).AddApi(Android.Gms.Location.LocationServices.API).Build();
            }
            else
            {
                Log.Error("OnActivityCreated", "Google Play Services is not installed");
            }

            Android.Support.V7.Widget.Toolbar mainToolbar = MainActivity.FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.main_toolbar);
            // The main toolbar is hidden, and this view's own toolbar becomes the support action
            // bar.
            mainToolbar.Visibility = ViewStates.Gone;

            var drawerLayout = MainActivity.FindViewById<DrawerLayout>(Resource.Id.drawer_layout);
            var isNewView = false;

            if (_searchMapView == null)
            {
                _searchMapView = inflater.Inflate(Resource.Layout.SearchMap_View, container, false);
                isNewView = true;
            }

            var toolbar = _searchMapView.FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.search_map_toolbar);
            MainActivity.SetSupportActionBar(toolbar);
            MainActivity.SupportActionBar.SetDisplayShowTitleEnabled(false);
            MainActivity.SupportActionBar.SetDisplayHomeAsUpEnabled(true);

            // Removes the toggle from an earlier OnCreateView, so the drawer does not keep
            // collecting listeners when the view is shown again.
            if (mDrawerToggle != null)
            {
                drawerLayout.RemoveDrawerListener(mDrawerToggle);
            }
            mDrawerToggle = new Android.Support.V7.App.ActionBarDrawerToggle(MainActivity, drawerLayout, toolbar,
                                                       Resource.String.DrawerOpen, Resource.String.DrawerClose);
            drawerLayout.AddDrawerListener(mDrawerToggle);
            // Brings the hamburger indicator in line with the drawer's current open or closed
            // state.
            mDrawerToggle.SyncState();

            fullTextSearchEditText = _searchMapView.FindViewById<EditText>(Resource.Id.search_map_esp_fuzzy_search);
            fullTextSearchEditText.Hint = LocalizableHelper.GetInstance().Get("generic.search", Resources.Configuration.Locale.Language);
            if (isNewView)
            {
                fullTextSearchEditText.FocusChange += OnFocusChange;
            }
            // Reuses a child map fragment that already exists and creates and attaches one only if
            // none is found. The map callback is requested in both cases.
            _mapFrag = (SupportMapFragment)ChildFragmentManager.FindFragmentById(Resource.Id.map);
            if (_mapFrag == null)
            {
                _mapFrag = SupportMapFragment.NewInstance();
                ChildFragmentManager.BeginTransaction().Replace(Resource.Id.map, _mapFrag).Commit();
            }
            _mapFrag.GetMapAsync(this);

            #region search text

            TextView searchAreaTextView = _searchMapView.FindViewById<TextView>(Resource.Id.search_map_search_this_area_text);
            searchAreaTextView.Text = LocalizableHelper.GetInstance().Get("search.this.area", Resources.Configuration.Locale.Language);
            RelativeLayout searchAreaLayout = _searchMapView.FindViewById<RelativeLayout>(Resource.Id.search_map_search_this_area_layout);
            if (isNewView)
            {
                searchAreaLayout.Click += (object sender, EventArgs e) =>
                {
                    // May be null when no fix exists yet or when the client is not connected.
                    Android.Locations.Location lastLocation = Android.Gms.Location.LocationServices.FusedLocationApi.GetLastLocation(_apiClient);
                    if (IsRefreshing == false)
                    {
                        if (Map == null)
                        {
                            _mapFrag.GetMapAsync(this);
                        }
                        // Without a fix, the camera target stands in for the user position, so the
                        // user and map coordinates sent below are the same.
                        if (lastLocation == null && Map != null && Map.CameraPosition != null && Map.CameraPosition.Target != null)
                        {
                            lastLocation = new Android.Locations.Location("DummyProvider");
                            lastLocation.Latitude = Map.CameraPosition.Target.Latitude;
                            lastLocation.Longitude = Map.CameraPosition.Target.Longitude;
                        }

                        if (Map != null && lastLocation != null)
                        {
                            // Sends the user position together with the current camera target.
                            // GetAccountList replaces the target when either of its coordinates is
                            // exactly 0.
                            GetAccountList(lastLocation.Latitude, lastLocation.Longitude, Map.CameraPosition.Target.Latitude, Map.CameraPosition.Target.Longitude);
                        }
                    }
                };
            }

            View currentLocationLayout = _searchMapView.FindViewById<View>(Resource.Id.search_map_current_location_layout);
            if (isNewView)
            {
                // Button that centres on the user. It first checks whether any location provider
                // is enabled.
                currentLocationLayout.Click += (object sender, EventArgs e) =>
                {
                    LocationManager lm = (LocationManager)MainActivity.GetSystemService(Context.LocationService);
                    // When both the GPS and network providers are off, the alert uses the
                    // identifier LOCATION_DISABLE. Its yes button opens the location settings in
                    // AlertYesButtonAction.
                    if (!lm.IsProviderEnabled(LocationManager.GpsProvider) && !lm.IsProviderEnabled(LocationManager.NetworkProvider))
                    {
                        string locationDisabledMessage = LocalizableHelper.GetInstance().Get("generic.location.disable", Resources.Configuration.Locale.Language);
                        string attentionText = LocalizableHelper.GetInstance().Get("generic.attention", Resources.Configuration.Locale.Language);
                        string yesOptionText = LocalizableHelper.GetInstance().Get("generic.yes", Resources.Configuration.Locale.Language);
                        string noOptionText = LocalizableHelper.GetInstance().Get("generic.no", Resources.Configuration.Locale.Language);
                        ShowAlert("LOCATION_DISABLE", attentionText, locationDisabledMessage, yesOptionText, noOptionText);
                    }
                    else
                    {
                        Android.Locations.Location lastLocation = Android.Gms.Location.LocationServices.FusedLocationApi.GetLastLocation(_apiClient);
                        if (lastLocation != null)
                        {
                            this._currentLocation = lastLocation;
                            // Both fields now point to the same fix object, so later camera moves
                            // also edit _currentLocation.
                            _mapLocation = lastLocation;
                            if (Map == null)
                            {
                                _mapFrag.GetMapAsync(this);
                            }
                            if (Map != null && this._currentLocation != null)
                            {
                                var newCameraPosition = new CameraPosition.Builder()
                                .Target(new LatLng(this._currentLocation.Latitude, this._currentLocation.Longitude))
                                .Zoom(13.5f)
                                .Build();
                                // When the animation finishes, MapAnimateCallback fetches accounts
                                // around the new centre.
                                Map.AnimateCamera(CameraUpdateFactory.NewCameraPosition(newCameraPosition), new MapAnimateCallback(this));
                            }
                        }
                    }
                };

            }

            // Same view as searchAreaTextView. ShowLoading hides it while the spinner runs, and
            // RemoveLoading shows it again.
            this._txvSearchThisArea = _searchMapView.FindViewById<TextView>(Resource.Id.search_map_search_this_area_text);
            this._loadImageView = _searchMapView.FindViewById<View>(Resource.Id.search_map_loading_image);

            // Spinner that turns about its own centre, one turn every 2000 ms at a constant speed,
            // repeating until RemoveLoading clears it.
            this._loadAnimation = new RotateAnimation(0f, 360f, Dimension.RelativeToSelf, .5f, Dimension.RelativeToSelf, .5f);
            this._loadAnimation.Duration = 2000;
            this._loadAnimation.FillAfter = true;
            this._loadAnimation.RepeatCount = Android.Views.Animations.Animation.Infinite;
            this._loadAnimation.Interpolator = new LinearInterpolator();
            #endregion

            return _searchMapView;
        }

        /// <summary>
        /// Focusing the search box opens SearchListFragment. DrawerToggleEnabled is set false
        /// before the transaction, so focus events while it is false open nothing.
        /// </summary>
        public void OnFocusChange(object sender, EventArgs e)
        {
            if (MainActivity.DrawerToggleEnabled == true)
            {
                MainActivity.DrawerToggleEnabled = false;
                SearchListFragment searchListFragment = new SearchListFragment();
                Android.Locations.Location lastLocation = Android.Gms.Location.LocationServices.FusedLocationApi.GetLastLocation(_apiClient);

                Bundle searchBundle = new Bundle();
                // Coordinates are added only when a fix exists; otherwise the list fragment gets
                // an empty bundle.
                if (lastLocation != null)
                {
                    searchBundle.PutDouble("userLatitude", lastLocation.Latitude);
                    searchBundle.PutDouble("userLongitude", lastLocation.Longitude);
                }
                searchListFragment.Arguments = searchBundle;
                Android.Support.V4.App.FragmentManager fragmentManager = MainActivity.SupportFragmentManager;
                // Added to the back stack so Back returns to this map.
                fragmentManager.BeginTransaction()
                    .Replace(Resource.Id.content_frame, searchListFragment, "SearchList")
                    .AddToBackStack(null)
                    .Commit();
            }
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);
        }

        public override void OnDestroy()
        {
            base.OnDestroy();

            // Reset all static variables
            ResetStaticVariables();
        }

        public override void OnResume()
        {
            base.OnResume();
            // Passes the lifecycle call on to the child map fragment.
            _mapFrag.OnResume();
            Log.Debug("OnResume", "OnResume called, connecting to client...");
            // Reconnects after OnPause disconnected the client. OnConnected then requests updates
            // again if _locRequest exists.
            if (_apiClient != null && !_apiClient.IsConnected)
            {
                _apiClient.Connect();
            }

            SensorManager sensorManager = (SensorManager)Activity.GetSystemService(Context.SensorService);
            // The rotation vector sensor feeds OnSensorChanged at the UI rate, which drives the
            // camera bearing.
            sensorManager.RegisterListener(this, sensorManager.GetDefaultSensor(SensorType.RotationVector), SensorDelay.Ui);
        }

        /// <summary>
        /// Declared async void. base.OnPause, the map pause and sensor unregistration run at once,
        /// and the client disconnects only after the awaited removal of location updates.
        /// </summary>
        public override async void OnPause()
        {
            base.OnPause();
            _mapFrag.OnPause();
            ((SensorManager)Activity.GetSystemService(Context.SensorService)).UnregisterListener(this);

            if (_apiClient != null && _apiClient.IsConnected)
            {
                await Android.Gms.Location.LocationServices.FusedLocationApi.RemoveLocationUpdates(_apiClient, this);
                _apiClient.Disconnect();
            }
        }

        /// <summary>
        /// Check if Google Play Services is installed and up to date.
        /// </summary>
        private bool IsGooglePlayServicesInstalled()
        {
            // Anything other than Success returns false. A user-resolvable problem is also logged
            // with its error text, but no dialog is shown.
            var queryResult = GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(MainActivity);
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

        #region IConnectionCallbacks implementation

        public void OnConnected(Bundle bundle)
        {
            //updates removed on pause are requested again on reconnect
            if (_locRequest != null)
            {
                // Requests the updates again that were removed in OnPause.
                Android.Gms.Location.LocationServices.FusedLocationApi.RequestLocationUpdates(_apiClient, _locRequest, this);
            }

            //lets make sure we load the location only on boot
            if (!_isBootedOnConnected)
            {
                _isBootedOnConnected = true;

                // A null result sends the boot into the branch that creates a location request. A
                // non-null result positions the map directly.
                var location = Android.Gms.Location.LocationServices.FusedLocationApi.GetLastLocation(_apiClient);
                if (location == null)
                {
                    // Creates the request, subscribes to updates and animates to _currentLocation,
                    // which may still be the placeholder position set in OnCreate.
                    MainActivity.RunOnUiThread(() =>
                    {
                        // Location request is really just a data structure that specifies the frequency
                        // priority and interval to use in receiving regular location updates for the
                        // client. LocationServices.FusedLocationApi
                        _locRequest = new LocationRequest();
                        // The priority value is passed as it stands. Updates are asked for every
                        // 10000 ms and accepted as often as every 1000 ms.
                        _locRequest.SetPriority(100).SetFastestInterval(1000).SetInterval(10000);

                        // Request regular location updates from the api client.
                        Android.Gms.Location.LocationServices.FusedLocationApi.RequestLocationUpdates(_apiClient, _locRequest, this);

                        // Animate to the current location
                        CameraPosition newCameraPosition = new CameraPosition.Builder()
                        .Target(new LatLng(_currentLocation.Latitude, _currentLocation.Longitude))
                        .Zoom(13.5f)
                        .Build();
                        // Without a map there is no animation, and the boot flag is already set,
                        // so this positioning is not retried.
                        if (Map != null)
                        {
                            Map.AnimateCamera(CameraUpdateFactory.NewCameraPosition(newCameraPosition), new MapAnimateCallback(this));
                        }
                    });
                }
                else if (Map != null)
                {
                    _currentLocation = location;
                    // An existing map centre, such as one restored from the static field, is kept
                    // rather than replaced by the fix.
                    if (_mapLocation == null)
                    {
                        _mapLocation = _currentLocation;
                    }

                    // Animate to the current location
                    CameraPosition newCameraPosition = new CameraPosition.Builder()
                    .Target(new LatLng(location.Latitude, location.Longitude))
                    .Zoom(13.5f)
                    .Build();
                    // The animation's OnFinish starts the account fetch for this position.
                    Map.AnimateCamera(CameraUpdateFactory.NewCameraPosition(newCameraPosition), new MapAnimateCallback(this));
                }
            }
        }

        public void OnDisconnected()
        {
            Log.Info("LocationClient", "Now disconnected from client");
        }

        #endregion

        #region IOnConnectionFailedListener implementation

        public void OnConnectionFailed(Android.Gms.Common.ConnectionResult result)
        {
            // Only logs; the client is not reconnected here, so the next attempt is the one in
            // OnResume or OnMapReady.
            Log.Info("LocationClient", "Connection failed, attempting to reach google play services");
        }

        /// <summary>
        /// Each update replaces _currentLocation. GeomagneticField takes the time in milliseconds
        /// since the epoch, and its declination feeds the sensor bearing.
        /// </summary>
        public void OnLocationChanged(Android.Locations.Location location)
        {
            this._currentLocation = location;
            var mGeomagneticField = new GeomagneticField((float)location.Latitude, (float)location.Longitude, (float)location.Altitude, DateTimeOffset.Now.ToUnixTimeMilliseconds());
            _declination = mGeomagneticField.Declination;
        }

        public void OnConnectionSuspended(int i)
        {
        }
        #endregion

        #region IOnMapReadyCallback implementation

        public void OnMapReady(GoogleMap googleMap)
        {
            if (!_isBootedOnMapReady)
            {
                _isBootedOnMapReady = true;
                this.Map = googleMap;
                Map.UiSettings.ZoomControlsEnabled = true;
                Map.MyLocationEnabled = true;
                // The adapter renders each info window from AccountListByLocation, using the
                // marker title as the index.
                Map.SetInfoWindowAdapter(new MarkerInfoWindowAdapter(this));

                // Because _mapLocation is static, a centre from an earlier display is restored
                // here without animation.
                if (_mapLocation != null)
                {
                    CameraUpdate center = CameraUpdateFactory.NewLatLng(new LatLng(_mapLocation.Latitude, _mapLocation.Longitude));
                    this.Map.MoveCamera(center);
                }

                // Check if the apiClient is already started not connected. if so make sure is connected
                if (_apiClient != null && !_apiClient.IsConnected)
                {
                    _apiClient.Connect();
                }

                // Copies each new camera target into the existing _mapLocation. When it is null,
                // nothing is created, so the centre stays unset until another path assigns it.
                Map.CameraChange += (object sender, GoogleMap.CameraChangeEventArgs e) =>
                {
                    if (_mapLocation != null)
                    {
                        _mapLocation.Latitude = ((GoogleMap)sender).CameraPosition.Target.Latitude;
                        _mapLocation.Longitude = ((GoogleMap)sender).CameraPosition.Target.Longitude;
                    }
                };

                Map.InfoWindowClick += MapOnInfoWindowClick;
            }
        }

        private void MapOnInfoWindowClick(object sender, GoogleMap.InfoWindowClickEventArgs e)
        {
            // The title is the account's index in AccountListByLocation, as set in AddMarkers.
            int index = int.Parse(e.Marker.Title);
            var account = AccountListByLocation[index];
            var jsonAccount = JsonConvert.SerializeObject(account);
            LastSelectedMarker = e.Marker;
            Intent i = new Intent(MainActivity, typeof(PDVViewActivity));
            i.PutExtra("Account", jsonAccount);
            // The account goes to PDVViewActivity as JSON in the "Account" extra, with request
            // code 0.
            StartActivityForResult(i, 0);
            MainActivity.OverridePendingTransition(Resource.Animation.animation_slide_in_left, Resource.Animation.animation_slide_out_left);
        }

        #endregion

        protected override void AlertNoButtonAction(string identifier)
        {
            //Do nothing
        }

        protected override void AlertYesButtonAction(string identifier)
        {
            // INVALID_CREDENTIALS logs out through ForceLogout, and LOCATION_DISABLE opens the
            // system location settings. Any other identifier does nothing.
            if (identifier.Equals("INVALID_CREDENTIALS"))
            {
                LoginActivity loginActivity = new LoginActivity();
                loginActivity.ForceLogout(MainActivity);
            }
            else if (identifier.Equals("LOCATION_DISABLE"))
            {
                var intent = new Intent(Android.Provider.Settings.ActionLocationSourceSettings);
                StartActivity(intent);
            }
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // The drawer toggle handles the home button first. Other items fall through to the
            // base class.
            if (mDrawerToggle.OnOptionsItemSelected(item))
            {
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        public void OnProviderDisabled(string provider)
        {
        }

        public void OnProviderEnabled(string provider)
        {
        }

        public void OnStatusChanged(string provider, [GeneratedEnum] Availability status, Bundle extras)
        {
        }
        /// <summary>
        /// The result comes back later through _responseDelegate.Success or Failure. It does not
        /// come from this method.
        /// </summary>
        private void GetAccountList(double userLatitude, double userLongitude, double mapLatitude, double mapLongitude)
        {
            IsRefreshing = true;
            ShowLoading();
            // A map coordinate of exactly 0 counts as unset. For example, map (0, 12.3) with user
            // (4.5, 6.7) becomes map (4.5, 6.7), and that value is also written into _mapLocation.
            if (mapLatitude.Equals(0) || mapLongitude.Equals(0))
            {
                mapLatitude = userLatitude;
                mapLongitude = userLongitude;
                _mapLocation.Latitude = mapLatitude;
                _mapLocation.Longitude = mapLongitude;
            }
            RestService.GetAccountListByLocation(
                userLatitude,
                userLongitude,
                mapLatitude,
                mapLongitude,
                LOCATION_REQUEST,
                _responseDelegate
            );
        }

        /// <summary>
        /// ShowLoading and RemoveLoading toggle the spinner and the "search this area" label as a
        /// pair.
        /// </summary>
        public void ShowLoading()
        {
            this._loadImageView.StartAnimation(_loadAnimation);
            this._loadImageView.Visibility = ViewStates.Visible;
            this._txvSearchThisArea.Visibility = ViewStates.Gone;
        }

        public void RemoveLoading()
        {
            this._loadImageView.ClearAnimation();
            this._loadImageView.Visibility = ViewStates.Gone;
            this._txvSearchThisArea.Visibility = ViewStates.Visible;
        }
        
        /// <summary>
        /// Called with no argument, it redraws from the stored list. Called with a list, it stores
        /// that list first.
        /// </summary>
        private void AddMarkers(List<Account> accountList = null)
        {
            if (accountList != null)
            {
                AccountListByLocation = accountList;
            }

            // With an empty list, the old markers and camera stay as they are, and only
            // IsRefreshing is cleared.
            if (Map != null && AccountListByLocation.Count > 0)
            {
                // Clears every earlier marker so that the titles match positions in the new list.
                Map.Clear();
                var builder = new LatLngBounds.Builder();
                int index = 0;
                foreach (Account account in AccountListByLocation)
                {
                    // An account without a geo point has no marker; the index keeps the marker titles on the list positions.
                    if (account.Selling_Geo_Point == null)
                    {
                        index++;
                        continue;
                    }

                    // The geo point is stored as "longitude,latitude" and parsed with the
                    // invariant culture. For example, "12.5,-3.25" gives lat -3.25 and lng 12.5.
                    double lat = double.Parse(account.Selling_Geo_Point.Split(',')[1], CultureInfo.InvariantCulture);
                    double lng = double.Parse(account.Selling_Geo_Point.Split(',')[0], CultureInfo.InvariantCulture);

                    MarkerOptions marker = new MarkerOptions();
                    marker.SetPosition(new LatLng(lat, lng));
                    // The title is the list position, which later lookups parse back with
                    // int.Parse.
                    marker.SetTitle(index.ToString());
                    var markerOfMapPoint = Map.AddMarker(marker);

                    SetMapMarkerIcon(markerOfMapPoint, account);

                    // Every drawn marker widens the bounds that the camera is fitted to below.
                    builder.Include(markerOfMapPoint.Position);
                    index++;
                }

                var bounds = builder.Build();
                // 40 dp converted to pixels through the display metrics. At density 2.0 this gives
                // 80 px of padding around the fitted markers.
                var markerPadding = (int)Android.Util.TypedValue.ApplyDimension(Android.Util.ComplexUnitType.Dip, 40, this.Resources.DisplayMetrics);
                var mapBoundsCenter = CameraUpdateFactory.NewLatLngBounds(bounds, markerPadding);
                Map.AnimateCamera(mapBoundsCenter);
            }

            this.IsRefreshing = false;
        }

        public void OnAccuracyChanged(Sensor sensor, [GeneratedEnum] SensorStatus accuracy)
        {
            
        }

        public void OnSensorChanged(SensorEvent e)
        {
            var list = new List<float>(e.Values);
            if (e.Sensor.Type == SensorType.RotationVector)
            {
                // Turns the rotation vector into a rotation matrix, which GetOrientation then
                // turns into azimuth, pitch and roll in radians.
                SensorManager.GetRotationMatrixFromVector(_rotationMatrix, list.ToArray());
                var orientation = new float[3];
                SensorManager.GetOrientation(_rotationMatrix, orientation);
                // Converts the azimuth from radians to degrees and adds the declination. For
                // example, 0.5 rad gives about 28.65°, and with a declination of -20 the bearing
                // is about 8.65.
                var bearing = (float)(57.29577951308232 * orientation[0]) + _declination;
                UpdateCamera(bearing);
            }
        }

        /// <summary>
        /// Ignored until OnMapReady has set Map.
        /// </summary>
        void UpdateCamera(float bearing)
        {
            if (Map == null)
            {
                return;
            }

            var oldPos = Map.CameraPosition;

            // Copies the current target, zoom and tilt and changes only the bearing. MoveCamera is
            // used because this runs at sensor rate.
            var pos = new CameraPosition.Builder(oldPos).Bearing(bearing).Build();
            Map.MoveCamera(CameraUpdateFactory.NewCameraPosition(pos));
        }

        /// <summary>
        /// The search fetch uses the given coordinates as the map centre and the last fix, or
        /// _currentLocation, as the user position.
        /// </summary>
        public void SearchMapGoToLocation(double latitude ,double longitude)
        {
            if (Map != null)
            {
                var newCameraPosition = new CameraPosition.Builder()
                .Target(new LatLng(latitude, longitude))
                .Zoom(13.5f)
                .Build();
                Map.MoveCamera(CameraUpdateFactory.NewCameraPosition(newCameraPosition));
                Map.AnimateCamera(CameraUpdateFactory.NewCameraPosition(newCameraPosition), new MapAnimateCallback(this));

                // Falls back to _currentLocation, which is at least the placeholder set in
                // OnCreate, so location is not null here.
                Android.Locations.Location location = Android.Gms.Location.LocationServices.FusedLocationApi.GetLastLocation(_apiClient) ?? _currentLocation;
                IsRefreshing = true;
                ShowLoading();
                GetAccountList(location.Latitude, location.Longitude, latitude, longitude);
            }
        }

        private void SetMapMarkerIcon(Marker marker, Account account)
        {
            // A null status matches none of these comparisons and ends in the final azure branch.
            if (account.Last_Rupture_Status__c == string.Empty)
            {
                marker.SetIcon(BitmapDescriptorFactory.DefaultMarker(BitmapDescriptorFactory.HueAzure));
            }
            else
            if (account.Last_Rupture_Status__c == "Award")
            {
                // "Award" turns green only when the start date is set and not earlier than 30 days
                // before now. For example, 10 days ago gives green, and 45 days ago or a null date
                // gives azure.
                DateTime lastRupture30 = DateTime.Now.AddDays(-30);
                if ((account.Last_Rupture_Start_Date__c == null) || 
                    (account.Last_Rupture_Start_Date__c != null && DateTime.Compare((DateTime)account.Last_Rupture_Start_Date__c, lastRupture30) < 0))
                {
                    marker.SetIcon(BitmapDescriptorFactory.DefaultMarker(BitmapDescriptorFactory.HueAzure));
                }
                else
                {
                    marker.SetIcon(BitmapDescriptorFactory.DefaultMarker(BitmapDescriptorFactory.HueGreen));
                }
            }
            else
            if (account.Last_Rupture_Status__c == "Rupture")
            {
                // "Rupture" is the only status that gives red.
                marker.SetIcon(BitmapDescriptorFactory.DefaultMarker(BitmapDescriptorFactory.HueRed));
            }
            else
            {
                marker.SetIcon(BitmapDescriptorFactory.DefaultMarker(BitmapDescriptorFactory.HueAzure));
            }
        }

        public void SetMapMarkerIconWithAccount(Marker marker, Account _account)
        {
            // Looks up the list entry at the marker's index. It is replaced and recoloured only
            // when its Id matches the updated account; otherwise nothing changes.
            var accountFromList = AccountListByLocation[int.Parse(marker.Title)];
            if (accountFromList.Id == _account.Id)
            {
                //Lets atributte acccount update to account refence of idexed list
                AccountListByLocation[int.Parse(marker.Title)] = _account;
                SetMapMarkerIcon(marker, _account);
            }
        }

        /// <summary>
        /// Receives RestService results for the parent fragment and keeps the last parsed list in
        /// AccountList.
        /// </summary>
        public class RestServiceResponseDelegate : IRestServiceResponseDelegate
        {
            private SearchMapFragment _parent;
            public List<Account> AccountList { get; set; }

            public RestServiceResponseDelegate(SearchMapFragment parent)
            {
                _parent = parent;
            }

            public override void Success(string response, string identifier)
            {
                try
                {
                    // Responses that arrive after the fragment is detached, or that carry another
                    // identifier, are ignored. The finally block still stops the spinner.
                    if (_parent != null && _parent.IsAdded == true && identifier.Equals(LOCATION_REQUEST))
                    {
                        // The response is JSON wrapping the accounts in queryResponse.data. A
                        // parse failure goes to the catch below.
                        var objMapLocation = JsonConvert.DeserializeObject<RootObject<Account>>(response);
                        AccountList = objMapLocation.queryResponse.data;
                        _parent.AddMarkers(AccountList);
                    }
                }
                catch (System.Exception e)
                {
                    // Only account-list failures are logged and shown as the service-unavailable
                    // alert, in the language captured in OnCreateView.
                    if (identifier.Equals(LOCATION_REQUEST))
                    {
                        Log.Error("AntiRupture", "Exception when trying to get webservice respose for account list: " + e);
                        Log.Error("AntiRupture", "Exception Response: " + response);

                        var message = LocalizableHelper.GetInstance().Get("login.message.service-unnavailable", _parent.LanguageISOCode);
                        _parent.ShowAlert(identifier, null, message, "OK", null);
                    }
                }
                finally
                {
                    // Runs after success, failure or a skipped response, so the spinner and
                    // IsRefreshing are reset in every case.
                    _parent.RemoveLoading();
                    _parent.IsRefreshing = false;
                }
            }

            /// <summary>
            /// Stops loading and shows the alert that the failure request supplies.
            /// </summary>
            public override void Failure(FailureRequest failureRequest, string identifier)
            {
                Log.Error("AntiRupture", "Failure when trying to get webservice respose for account list: " + failureRequest.response);
                _parent.RemoveLoading();
                _parent.IsRefreshing = false;
                _parent.ShowAlert(failureRequest.AlertIdentifier, failureRequest.Title, failureRequest.Message, "OK", null);
            }

            public override bool IsNetworkAvailable()
            {
                // Uses the parent fragment's network check.
                return _parent.IsNetworkAvailable();
            }
        }

        /// <summary>
        /// Builds a marker's info window from the account at the marker's title index.
        /// </summary>
        protected class MarkerInfoWindowAdapter : Object, GoogleMap.IInfoWindowAdapter
        {
            protected SearchMapFragment _parent;
            protected readonly View _mWindow;
            protected readonly View _mContents;

            internal MarkerInfoWindowAdapter(SearchMapFragment parent)
            {
                this._parent = parent;
                // Inflated once and reused for every marker. It uses the static MainActivity's
                // inflater.
                _mWindow = MainActivity.LayoutInflater.Inflate(Resource.Layout.search_map_info_window, null);
            }

            /// <summary>
            /// In the Maps API, a non-null view from GetInfoWindow replaces the whole window, and
            /// GetInfoContents is consulted only when it returns null.
            /// </summary>
            public View GetInfoWindow(Marker marker)
            {
                Render(marker, _mWindow);
                return _mWindow;
            }

            public View GetInfoContents(Marker marker)
            {
                Render(marker, _mContents);
                return _mContents;
            }

            protected void Render(Marker marker, View view)
            {
                int index = int.Parse(marker.Title);
                //GET SELECTED LOCAL INFO
                Account account = AccountListByLocation[index];

                // Get the distance between current user location and the account selected.
                var distanceResults = new float[1];

                // Account Name
                var txvMapInfoAccountName = view.FindViewById<TextView>(Resource.Id.search_map_info_window_account_name);
                txvMapInfoAccountName.Text = account.Name;

                // Account Address
                var txvMapInfoAccountAddress = view.FindViewById<TextView>(Resource.Id.search_map_acc_address_col1);
                // Joins address line, number and postal code with ", ".
                txvMapInfoAccountAddress.Text = account.Selling_Address_Line_1 + ", " + account.Selling_Address_Number + ", " + account.Selling_Postal_Code;

                var txvMapInfoAccountDistance = view.FindViewById<TextView>(Resource.Id.search_map_info_window_acc_distance);
                Android.Locations.Location lastLocation = Android.Gms.Location.LocationServices.FusedLocationApi.GetLastLocation(SearchMapFragment._apiClient);

                // The distance needs both the account's geo point and a current fix; otherwise the
                // field is left blank.
                if (account.Selling_Geo_Point != null && lastLocation != null)
                {
                    var accountGeoLocation = account.Selling_Geo_Point.Split(',');
                    // Uses the same "longitude,latitude" order as AddMarkers. DistanceBetween
                    // writes the distance in metres into distanceResults[0].
                    Android.Locations.Location.DistanceBetween(lastLocation.Latitude, lastLocation.Longitude,
                        System.Convert.ToDouble(accountGeoLocation[1], CultureInfo.InvariantCulture),
                        System.Convert.ToDouble(accountGeoLocation[0], CultureInfo.InvariantCulture), distanceResults);
                    if (distanceResults[0] >= 0)
                    {
                        // The distance is stored on the account as a string and parsed back on the
                        // next line.
                        account.Selling_Geo_Distance = distanceResults[0].ToString();
                    }
                    double distance = System.Math.Round(double.Parse(account.Selling_Geo_Distance) / 1000, 2);
                    // Metres become kilometres rounded to 2 places. For example, 1534.7 m shows
                    // 1.53Km, 500 m shows 500m, and exactly 1000 m gives 1, which is not greater
                    // than 1 and so shows 1000m.
                    txvMapInfoAccountDistance.Text = distance > 1 ? distance + "Km" : distance * 1000 + "m";
                }
                else
                {
                    txvMapInfoAccountDistance.Text = string.Empty;
                }
            }
        }

        /// <summary>
        /// Completion callback for camera animations. It turns a finished move into an account
        /// search.
        /// </summary>
        public class MapAnimateCallback : Object, GoogleMap.ICancelableCallback
        {
            SearchMapFragment _parent;

            public MapAnimateCallback(SearchMapFragment parent)
            {
                this._parent = parent;
            }

            /// <summary>
            /// A cancelled animation starts no search.
            /// </summary>
            public void OnCancel()
            {
                //Do Nothing
            }

            public void OnFinish()
            {
                Android.Locations.Location currentLocation = Android.Gms.Location.LocationServices.FusedLocationApi.GetLastLocation(SearchMapFragment._apiClient);

                // Searches only while the fragment is attached and a fix exists.
                if (_parent != null && _parent.IsAdded == true && currentLocation != null)
                {
                    // The map centre comes from the static _mapLocation when it is set and from
                    // the user's fix otherwise.
                    double mapLat = SearchMapFragment._mapLocation == null ? currentLocation.Latitude : SearchMapFragment._mapLocation.Latitude;
                    double mapLon = SearchMapFragment._mapLocation == null ? currentLocation.Longitude : SearchMapFragment._mapLocation.Longitude;
                    _parent.GetAccountList(currentLocation.Latitude, currentLocation.Longitude, mapLat, mapLon);
                }
            }
            
        }
    }
}
