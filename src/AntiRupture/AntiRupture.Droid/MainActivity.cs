/*
 * Hosts a navigation drawer and swaps one fragment at a time into content_frame. OnCreate builds
 * the toolbar, the drawer toggle and the header name from the session, creates one instance of
 * each screen fragment and opens on the search map. Drawer choices and Back both go through
 * ReplaceFragment, which reuses back-stack entries named after each fragment's class. Logout asks
 * for confirmation through an alert whose identifier is matched in AlertYesButtonAction. Results
 * from another activity that carry an "Account" JSON extra update the icon of the map's last
 * selected marker.
 */
using System;
using Android.Support.V7.App;
using Android.Content.PM;
using Android.Support.V4.Widget;
using Android.OS;
using Toolbar = Android.Support.V7.Widget.Toolbar;
using Android.Views;
using Android.Support.Design.Widget;
using Android.Widget;
using Fragment = Android.Support.V4.App.Fragment;
using Android.Runtime;
using Android.Graphics;
using Android.Content;
using AntiRupture.Droid;

namespace AntiRupture.Droid
{
    /// <summary>
    /// Rotation, screen size and keyboard changes are handled in place, so the activity is not
    /// recreated and the fragment fields below stay alive.
    /// </summary>
    [Android.App.Activity(Name = "com.syvalix.gallabex.antirupture.MainActivity", ConfigurationChanges =
        ConfigChanges.KeyboardHidden | ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class MainActivity : CustomActivity
    {
        /// <summary>
        /// Identifier passed to ShowAlert for the logout question and compared in
        /// AlertYesButtonAction to pick the action.
        /// </summary>
        public const string LOGOUT_REQUEST = "exit";
        /// <summary>
        /// These tags name the fragments in transactions, and FindFragmentByTag uses them to locate
        /// the fragments later.
        /// </summary>
        public const string SEARCH_MAP_FRAGMENT_TAG = "SearchMap";
        public const string SEARCH_LIST_FRAGMENT_TAG = "SearchList";
        public const string AWARD_LIST_FRAGMENT_TAG = "AwardList";
        public const string RANKING_LIST_FRAGMENT_TAG = "RankingList";
        public const string RUPTURE_LIST_FRAGMENT_TAG = "RuptureList";
        public const string HELP_FRAGMENT_TAG = "Help";
        public const string BRAND_LIST_FRAGMENT_TAG = "BrandList";
        DrawerLayout mDrawerLayout;
        /// <summary>
        /// Each fragment is created once in OnCreate and the same instance is reused on every
        /// navigation to that screen.
        /// </summary>
        private SearchMapFragment searchMap;
        private AwardListFragment awardListFragment;
        private RankingListFragment rankingListFragment;
        private RuptureListFragment ruptureListFragment;
        private HelpFragment helpFragment;
        private BrandListFragment brandListFragment;
        public ActionBarDrawerToggle mDrawerToggle { get; set; }
        /// <summary>
        /// When false, OnOptionsItemSelected bypasses the drawer toggle; OnCreate and OnBackPressed
        /// set it back to true.
        /// </summary>
        public bool DrawerToggleEnabled { get; set; }
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            DrawerToggleEnabled = true;
            SetContentView(Resource.Layout.activity_main);
            mDrawerLayout = FindViewById<DrawerLayout>(Resource.Id.drawer_layout);
            var toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);
            base.SupportActionBar.SetDisplayShowTitleEnabled(false);

            TextView toolbarText = (TextView)toolbar.FindViewById(Resource.Id.toolbar_textview);
            toolbarText.SetText(Resource.String.app_name);

            var navigationView = FindViewById<NavigationView>(Resource.Id.nav_view);
            navigationView.NavigationItemSelected += NavigationView_NavigationItemSelected;
            View headerView = navigationView.GetHeaderView(0);
            TextView textView = headerView.FindViewById<TextView>(Resource.Id.navigation_header_nickname);
            // Expects the session's UserInfo to be filled before this activity starts.
            textView.Text = Session.GetInstance().UserInfo.Name;
            mDrawerToggle = new ActionBarDrawerToggle(
                               this,                           //Host Activity
                               mDrawerLayout,                  //DrawerLayout
                               toolbar,                        //Toolbar
                               Resource.String.drawer_open,    //Opened Message
                               Resource.String.drawer_close    //Closed Message
                               );

            mDrawerLayout.AddDrawerListener(mDrawerToggle);
            // Brings the toolbar's drawer icon into line with the drawer's current open or closed
            // state.
            mDrawerToggle.SyncState();


            searchMap = new SearchMapFragment();
            awardListFragment = new AwardListFragment();
            rankingListFragment = new RankingListFragment();
            ruptureListFragment = new RuptureListFragment();
            helpFragment = new HelpFragment();
            brandListFragment = new BrandListFragment();

            this.ReplaceFragment(searchMap, SEARCH_MAP_FRAGMENT_TAG);
        }

        private void NavigationView_NavigationItemSelected(object sender, NavigationView.NavigationItemSelectedEventArgs e)
        {

            // An id not listed here does nothing, but the drawer still closes afterwards.
            switch (e.MenuItem.ItemId)
            {
                case Resource.Id.navigation_searchMap:
                    this.ReplaceFragment(searchMap, SEARCH_MAP_FRAGMENT_TAG);

                    break;
                case Resource.Id.navigation_awards:
                    this.ReplaceFragment(awardListFragment, AWARD_LIST_FRAGMENT_TAG);
                    break;
                case Resource.Id.navigation_ranking:
                    this.ReplaceFragment(rankingListFragment, RANKING_LIST_FRAGMENT_TAG);
                    break;
                case Resource.Id.navigation_ruptureLog:
                    this.ReplaceFragment(ruptureListFragment, RUPTURE_LIST_FRAGMENT_TAG);
                    break;
                case Resource.Id.navigation_brands:
                    this.ReplaceFragment(brandListFragment, BRAND_LIST_FRAGMENT_TAG);
                    break;
                case Resource.Id.navigation_help:
                    this.ReplaceFragment(helpFragment, HELP_FRAGMENT_TAG);
                    break;
                case Resource.Id.navigation_logout:
                    // Each text is looked up by key in the device's current language.
                    string messageExit = LocalizableHelper.GetInstance().Get("generic.message.question.exit", this.Resources.Configuration.Locale.Language);
                    string title = LocalizableHelper.GetInstance().Get("generic.user", this.Resources.Configuration.Locale.Language);
                    string positiveButton = LocalizableHelper.GetInstance().Get("generic.yes", this.Resources.Configuration.Locale.Language);
                    string negativeButton = LocalizableHelper.GetInstance().Get("generic.no", this.Resources.Configuration.Locale.Language);
                    this.ShowAlert(LOGOUT_REQUEST, title, messageExit, positiveButton, negativeButton);
                    break;
            }

            mDrawerLayout.CloseDrawers();

        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (!this.DrawerToggleEnabled)
            {
                return base.OnOptionsItemSelected(item);
            }
            // The toggle consumes taps on the toolbar's drawer icon to open or close the drawer.
            if (mDrawerToggle.OnOptionsItemSelected(item))
            {
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// The back-stack entry is named after the fragment's Java class. PopBackStackImmediate
        /// with flag 0 pops the entries above that name and returns true if any were popped. For
        /// example, with a stack of map, awards, ranking, picking the map pops ranking and awards.
        /// Picking the map again pops nothing, and the tag lookup then finds it, so no new
        /// transaction is made.
        /// </summary>
        private void ReplaceFragment(Fragment fragment, string tag)
        {
            var fragmentName = fragment.Class.Name;

            var fragmentPopped = this.SupportFragmentManager.PopBackStackImmediate(fragmentName, 0);

            if (!fragmentPopped && this.SupportFragmentManager.FindFragmentByTag(tag) == null)
            {
                var transaction = this.SupportFragmentManager.BeginTransaction();
                transaction.Replace(Resource.Id.content_frame, fragment, tag);
                transaction.AddToBackStack(fragmentName);
                transaction.Commit();
            }

        }

        public override void OnBackPressed()
        {
            // When the map is the visible screen, Back sends the user to the home screen instead
            // of popping, which leaves this activity and its stack in place.
            Fragment fragmentSearchMap = searchMap.FragmentManager.FindFragmentByTag(SEARCH_MAP_FRAGMENT_TAG);
            if (fragmentSearchMap != null && fragmentSearchMap.IsVisible)
            {
                Intent intent = new Intent(Intent.ActionMain);
                intent.AddCategory(Intent.CategoryHome);
                intent.SetFlags(ActivityFlags.NewTask);
                StartActivity(intent);
            }
            else
            {
                // Any other screen goes back to the map: drawer handling is turned back on and the
                // keyboard is hidden first.
                this.DrawerToggleEnabled = true;
                Android.Views.InputMethods.InputMethodManager inputMethodManager = (Android.Views.InputMethods.InputMethodManager)GetSystemService(Android.Content.Context.InputMethodService);
                if (this.CurrentFocus != null)
                {
                    // With NotAlways, a keyboard that the user opened explicitly stays open.
                    inputMethodManager.HideSoftInputFromWindow(this.CurrentFocus.WindowToken, Android.Views.InputMethods.HideSoftInputFlags.NotAlways);
                }
                this.ReplaceFragment(searchMap, SEARCH_MAP_FRAGMENT_TAG);
            }
        }

        /// <summary>
        /// Choosing No for any alert does nothing beyond closing it.
        /// </summary>
        protected override void AlertNoButtonAction(String identifier)
        {

        }
        protected override void AlertYesButtonAction(String identifier)
        {
            // Only the logout question triggers an action on Yes.
            if (identifier.Equals(LOGOUT_REQUEST))
            {
                LoginActivity loginActivity = new LoginActivity();
                loginActivity.ForceLogout(this);
            }
        }

        public void SearchMapGoToLocation(double latitude, double longitude)
        {
            // Looks up the map by tag, so this expects the map fragment to have been added.
            SearchMapFragment fragmentSearchMap = (SearchMapFragment)this.SupportFragmentManager.FindFragmentByTag(SEARCH_MAP_FRAGMENT_TAG);
            fragmentSearchMap.SearchMapGoToLocation(latitude, longitude);
        }

        private void SetMapMarkerIcon(Account account)
        {
            SearchMapFragment fragmentSearchMap = (SearchMapFragment)this.SupportFragmentManager.FindFragmentByTag(SEARCH_MAP_FRAGMENT_TAG);

            // Applies the returned account to whichever marker the map last recorded as selected.
            fragmentSearchMap.SetMapMarkerIconWithAccount(fragmentSearchMap.LastSelectedMarker, account);
        }

        public override void OnConfigurationChanged(Android.Content.Res.Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Android.App.Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // requestCode is not checked, so any Ok result that carries an "Account" extra updates
            // the marker. A missing extra is ignored.
            if (resultCode == Android.App.Result.Ok)
            {
                string accountJson = data.GetStringExtra("Account");
                if (accountJson != null)
                {
                    Account account = Newtonsoft.Json.JsonConvert.DeserializeObject<Account>(accountJson);
                    SetMapMarkerIcon(account);
                }
            }
        }
    }

}
