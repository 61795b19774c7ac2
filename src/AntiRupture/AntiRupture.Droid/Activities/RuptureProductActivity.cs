/*
 * Shows the products of one rupture report picked from the history. OnCreate reads the report,
 * passed as JSON in the "Activity" intent extra, and shows its account name and start date. It
 * then binds an empty list to the adapter, shows the loading view and asks RestService for the
 * report's products. The nested RestServiceResponseDelegate gets the reply, hides the loading view
 * and refills that same list in place, or shows the no-data label when nothing comes back. Server
 * errors, exceptions and request failures end in an alert, and an INVALID_CREDENTIALS alert's yes
 * button forces a logout.
 */
using System;
using System.Collections.Generic;

using Android.App;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;

using Newtonsoft.Json;

namespace AntiRupture.Droid
{
    //Produtos de um reporte de ruptura do histórico.
    [Activity(Theme = "@style/Theme.AppCompat.Light.NoActionBar")]
    public class RuptureProductActivity : CustomActivity
    {
        /// <summary>
        /// Identifier sent with the product request and compared by the delegate, so a reply is
        /// applied only when it belongs to this request.
        /// </summary>
        public const string ACTIVITY_PRODUCT_REQUEST = "activityProductRequest";

        /// <summary>
        /// Created in OnCreate before the request is sent, because the delegate needs this activity
        /// to reach its controls and list.
        /// </summary>
        protected RuptureProductActivity.RestServiceResponseDelegate responseDelegate;

        // *** Controles da View ***
        protected TextView txtAccountName;
        protected TextView txtDate;
        protected TextView lblNoData;
        protected ListView lstProducts;

        protected ActivityCall activityCall;
        /// <summary>
        /// The delegate only clears and refills this list and never assigns a new one, then calls
        /// NotifyDataSetChanged so the list view redraws from it.
        /// </summary>
        protected List<ActivityProduct> activityProductList;
        protected ActivityProductAdapter activityProductAdapter;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            //Carregando o layout.
            SetContentView(Resource.Layout.RuptureProduct);

            responseDelegate = new RuptureProductActivity.RestServiceResponseDelegate(this);

            //Toolbar com o botão de voltar.
            Android.Support.V7.Widget.Toolbar toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
            TextView toolbarTitle = toolbar.FindViewById<TextView>(Resource.Id.toolbar_title);
            toolbarTitle.Text = LocalizableHelper.GetInstance().Get("rupture.product.title", Resources.Configuration.Locale.Language);

            SetSupportActionBar(toolbar);
            SupportActionBar.SetDisplayShowTitleEnabled(false);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);

            //Populando os controles.
            txtAccountName = FindViewById<TextView>(Resource.Id.rupture_product_account_name);
            txtDate = FindViewById<TextView>(Resource.Id.rupture_product_date);
            lblNoData = FindViewById<TextView>(Resource.Id.rupture_product_no_data_label);
            lstProducts = FindViewById<ListView>(Resource.Id.rupture_product_list);

            lblNoData.Text = LocalizableHelper.GetInstance().Get("generic.data.not.found", Resources.Configuration.Locale.Language);
            // Hidden until a reply arrives with no products.
            lblNoData.Visibility = ViewStates.Gone;

            activityProductList = new List<ActivityProduct>();
            activityProductAdapter = new ActivityProductAdapter(this, activityProductList);
            lstProducts.Adapter = activityProductAdapter;

            //Dados do reporte recebido.
            activityCall = JsonConvert.DeserializeObject<ActivityCall>(Intent.GetStringExtra("Activity"));

            txtAccountName.Text = activityCall.Account_Name;
            // The '/' in the pattern is the current culture's date separator, so the label reads
            // as the "generic.date" text, then ": ", then day/month/year with a 24-hour time.
            txtDate.Text = LocalizableHelper.GetInstance().Get("generic.date", Resources.Configuration.Locale.Language) + ": " + String.Format("{0:dd/MM/yyyy HH:mm:ss}", activityCall.Start_Date);

            //Realiza a requisição dos produtos do reporte.
            ShowLoadingView();
            // Success and Failure both remove the loading view shown just before this call.
            RestService.GetProductListByActivity(activityCall.Id, ACTIVITY_PRODUCT_REQUEST, responseDelegate);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == global::Android.Resource.Id.Home)
            {
                Finish();
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// Back does the same as the toolbar's home button: it closes the screen with no further
        /// action.
        /// </summary>
        public override void OnBackPressed()
        {
            Finish();
        }

        /// <summary>
        /// Only the INVALID_CREDENTIALS alert has a yes action, a forced logout; every other
        /// identifier does nothing.
        /// </summary>
        protected override void AlertYesButtonAction(string identifier)
        {
            if (identifier == "INVALID_CREDENTIALS")
            {
                LoginActivity login = new LoginActivity();
                login.ForceLogout(this);
            }
        }

        protected override void AlertNoButtonAction(string identifier)
        {
        }

        #region RestService Delegate

        public class RestServiceResponseDelegate : IRestServiceResponseDelegate
        {
            private RuptureProductActivity _activity;

            public RestServiceResponseDelegate(RuptureProductActivity activity)
            {
                this._activity = activity;
            }

            public override void Success(string response, string identifier)
            {
                try
                {
                    // Removed before the identifier is checked, so the loading view also goes away
                    // for replies to other requests.
                    _activity.RemoveLoadingView();

                    if (identifier.Equals(ACTIVITY_PRODUCT_REQUEST))
                    {
                        var rootObject = JsonConvert.DeserializeObject<RootObject<ActivityProduct>>(response);

                        // On a server-reported error the alert shows the response converted to
                        // text, and the list keeps its current rows.
                        if (rootObject.hasErrors)
                        {
                            Log.Info("rupture", "has errors");
                            _activity.ShowAlert(identifier, null, Convert.ToString(rootObject.response), "OK", null);
                        }
                        else
                        {
                            var activityProducts = rootObject.queryResponse.data;

                            if (activityProducts != null && activityProducts.Count > 0)
                            {
                                _activity.lblNoData.Visibility = ViewStates.Gone;
                                // RemoveAll with an always-true test empties the list in place
                                // before the new rows are added.
                                _activity.activityProductList.RemoveAll(item => true);
                                _activity.activityProductList.AddRange(activityProducts);
                            }
                            else
                            {
                                // A null or empty data list shows the no-data label and clears any
                                // old rows.
                                _activity.lblNoData.Visibility = ViewStates.Visible;
                                _activity.activityProductList.RemoveAll(item => true);
                            }

                            _activity.activityProductAdapter.NotifyDataSetChanged();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any exception while handling the reply, such as JSON that does not match
                    // RootObject or a missing queryResponse, shows the generic service-unavailable
                    // message, but only for the product request.
                    if (identifier.Equals(ACTIVITY_PRODUCT_REQUEST))
                    {
                        Log.Error("AntiRupture", "Exception when trying to get webservice respose for activity products: " + ex.ToString());
                        _activity.ShowAlert(identifier, null, LocalizableHelper.GetInstance().Get("login.message.service-unnavailable", _activity.Resources.Configuration.Locale.Language), "OK", null);
                    }
                }
            }

            public override void Failure(FailureRequest failureRequest, string identifier)
            {
                Log.Error("AntiRupture", "Activity products failure: " + failureRequest.response);

                _activity.RemoveLoadingView();
                // The alert's identifier, title and message come from the failure object, so the
                // yes button acts on failureRequest.AlertIdentifier.
                _activity.ShowAlert(failureRequest.AlertIdentifier, failureRequest.Title, failureRequest.Message, "OK", null);
            }

            public override bool IsNetworkAvailable()
            {
                // Lets the REST service check connectivity through the activity before it sends
                // the request.
                return _activity.IsNetworkAvailable();
            }
        }

        #endregion
    }
}
