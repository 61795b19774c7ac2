/*
 * Shows one point of sale (name, address and last report), lists products the user can tick, and
 * sends either a rupture with the product list or an award. The account arrives as JSON in the
 * intent or is fetched by id; in both paths ShowAccount runs first and LoadProducts follows once
 * an account exists. Each server call passes one of the request constants as identifier together
 * with the shared responseDelegate, whose Success chooses its branch by that identifier and calls
 * back into the activity. A loading view is shown before each call, and a successful send ends in
 * FinishWithStatus, which returns the updated account to the caller.
 */
using System;
using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;

using Newtonsoft.Json;

namespace AntiRupture.Droid
{
    //Tela do PDV (farmácia): último reporte, envio de ruptura ou premiação.
    [Activity(Theme = "@style/Theme.AppCompat.Light.NoActionBar")]
    public class PDVViewActivity : CustomActivity
    {
        /// <summary>
        /// Request identifiers are passed to RestService and come back to the delegate to pick the
        /// response branch. They are also used as alert identifiers, so AlertYesButtonAction can
        /// react to them: ACCOUNT_NOT_FOUND closes the screen on OK, and RUPTURE_VALIDATION and the
        /// request identifiers trigger no action.
        /// </summary>
        public const string ACCOUNT_REQUEST = "accountRequest";
        public const string PRODUCT_REQUEST = "productRequest";
        public const string RUPTURE_REQUEST = "ruptureRequest";
        public const string AWARD_REQUEST = "awardRequest";
        public const string ACCOUNT_NOT_FOUND = "accountNotFound";
        public const string RUPTURE_VALIDATION = "ruptureValidation";

        /// <summary>
        /// One delegate instance serves every request of this screen and holds a reference back to
        /// this activity to update it.
        /// </summary>
        protected PDVViewActivity.RestServiceResponseDelegate responseDelegate;

        // *** Controles da View ***
        protected TextView txtAccountName;
        protected TextView txtAccountAddress;
        protected TextView txtLastReport;
        protected TextView lblProducts;
        protected ListView lstProducts;
        protected Button btnSendRupture;
        protected Button btnSendAward;

        /// <summary>
        /// Null until it is filled from the intent JSON or the account request; both send buttons
        /// return early while it is null.
        /// </summary>
        protected Account account;
        /// <summary>
        /// The same list object is handed to productAdapter, so it must be changed in place (see
        /// ShowProducts); assigning a new list here would leave the adapter showing the old one.
        /// </summary>
        protected List<Product> productList;
        protected ProductAdapter productAdapter;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            //Carregando o layout.
            SetContentView(Resource.Layout.PDVView);

            // Created before the request issued at the end of OnCreate, which needs it.
            responseDelegate = new PDVViewActivity.RestServiceResponseDelegate(this);

            //Toolbar com o botão de voltar.
            Android.Support.V7.Widget.Toolbar toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
            TextView toolbarTitle = toolbar.FindViewById<TextView>(Resource.Id.toolbar_title);
            toolbarTitle.Text = LocalizableHelper.GetInstance().Get("pdv.title", Resources.Configuration.Locale.Language);

            SetSupportActionBar(toolbar);
            // The built-in title is hidden because the toolbar_title TextView set above shows the
            // title.
            SupportActionBar.SetDisplayShowTitleEnabled(false);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);

            //Populando os controles.
            txtAccountName = FindViewById<TextView>(Resource.Id.pdv_account_name);
            txtAccountAddress = FindViewById<TextView>(Resource.Id.pdv_account_address);
            txtLastReport = FindViewById<TextView>(Resource.Id.pdv_last_report);
            lblProducts = FindViewById<TextView>(Resource.Id.pdv_products_label);
            lstProducts = FindViewById<ListView>(Resource.Id.pdv_product_list);
            btnSendRupture = FindViewById<Button>(Resource.Id.pdv_send_rupture_button);
            btnSendAward = FindViewById<Button>(Resource.Id.pdv_send_award_button);

            //Aplica os textos localizados.
            lblProducts.Text = LocalizableHelper.GetInstance().Get("pdv.products", Resources.Configuration.Locale.Language);
            btnSendRupture.Text = LocalizableHelper.GetInstance().Get("pdv.send.rupture", Resources.Configuration.Locale.Language);
            btnSendAward.Text = LocalizableHelper.GetInstance().Get("pdv.send.award", Resources.Configuration.Locale.Language);

            //Lista de produtos: o toque na linha marca ou desmarca o produto.
            productList = new List<Product>();
            productAdapter = new ProductAdapter(this, productList);
            lstProducts.Adapter = productAdapter;
            lstProducts.ItemClick += delegate (object sender, AdapterView.ItemClickEventArgs e)
            {
                // Flips the Selected flag on the Product in productList; NotifyDataSetChanged
                // redraws the rows so the check box reflects it, since ProductAdapter reads
                // Selected on each bind.
                productList[e.Position].Selected = !productList[e.Position].Selected;
                productAdapter.NotifyDataSetChanged();
            };

            //Adiciona os eventos dos controles.
            btnSendRupture.Click += delegate
            {
                BtnSendRuptureTapped(btnSendRupture, new System.EventArgs());
            };

            btnSendAward.Click += delegate
            {
                BtnSendAwardTapped(btnSendAward, new System.EventArgs());
            };

            //Carrega o PDV recebido ou busca pelo Id.
            string accountJson = Intent.GetStringExtra("Account");
            // There are two entry paths: an "Account" extra holding a serialized account, or an
            // "Account_Id" extra used to fetch it from the server.
            if (accountJson != null)
            {
                account = JsonConvert.DeserializeObject<Account>(accountJson);
                ShowAccount();
                LoadProducts();
            }
            else
            {
                // With account still null, ShowAccount blanks the three labels until the account
                // response arrives.
                ShowAccount();
                ShowLoadingView();
                RestService.GetAccountById(Intent.GetStringExtra("Account_Id"), ACCOUNT_REQUEST, responseDelegate);
            }
        }

        /// <summary>
        /// Mostra o nome, o endereço e o último reporte do PDV.
        /// </summary>
        private void ShowAccount()
        {
            if (account == null)
            {
                txtAccountName.Text = String.Empty;
                txtAccountAddress.Text = String.Empty;
                txtLastReport.Text = String.Empty;
                return;
            }

            txtAccountName.Text = account.Name;
            txtAccountAddress.Text = account.FullAddress();

            string status;
            // "Rupture" and "Award" get localized labels, any other value is shown as it is, and a
            // null or empty status leads to the no-report text below.
            if (account.Last_Rupture_Status__c == "Rupture")
            {
                status = LocalizableHelper.GetInstance().Get("pdv.status.rupture", Resources.Configuration.Locale.Language);
            }
            else if (account.Last_Rupture_Status__c == "Award")
            {
                status = LocalizableHelper.GetInstance().Get("pdv.status.award", Resources.Configuration.Locale.Language);
            }
            else
            {
                status = account.Last_Rupture_Status__c;
            }

            if (String.IsNullOrEmpty(status))
            {
                txtLastReport.Text = LocalizableHelper.GetInstance().Get("pdv.no.report", Resources.Configuration.Locale.Language);
            }
            else
            {
                // The date is written as two-digit day and month and a four-digit year, or "-"
                // when there is none; status and date are passed as the first and second arguments
                // to the localized template.
                string date = account.Last_Rupture_Start_Date__c != null ? String.Format("{0:dd/MM/yyyy}", account.Last_Rupture_Start_Date__c) : "-";
                txtLastReport.Text = String.Format(LocalizableHelper.GetInstance().Get("pdv.last.report", Resources.Configuration.Locale.Language), status, date);
            }
        }

        /// <summary>
        /// Carrega os produtos da sessão (sincronizados hoje) ou do servidor.
        /// </summary>
        private void LoadProducts()
        {
            List<Product> products = Session.GetInstance().Products;

            // The cached list is reused only when it was synchronized on today's date. An empty
            // but non-null list also counts as cached, while a sync from an earlier day forces a
            // new request.
            if (products != null && Session.GetInstance().LastProductSynchronize.Date == DateTime.Today)
            {
                ShowProducts(products);

                // This check is needed because on the intent path no loading view was shown before
                // LoadProducts ran.
                if (IsShowingLoadView)
                {
                    RemoveLoadingView();
                }
            }
            else
            {
                ShowLoadingView();
                RestService.GetProductList(PRODUCT_REQUEST, responseDelegate);
            }
        }

        private void ShowProducts(List<Product> products)
        {
            // Clears the list in place with an always-true predicate, keeping the reference that
            // productAdapter holds.
            productList.RemoveAll(item => true);
            productList.AddRange(products);
            productAdapter.NotifyDataSetChanged();
        }

        /// <summary>
        /// Envia a ruptura com os produtos selecionados.
        /// </summary>
        private void BtnSendRuptureTapped(object sender, System.EventArgs e)
        {
            // Tapping does nothing while the account is still loading or was not found.
            if (account == null)
            {
                return;
            }

            //Realiza a validação.
            if (!productList.Exists(product => product.Selected))
            {
                string message = LocalizableHelper.GetInstance().Get("pdv.message.no.product.selected", Resources.Configuration.Locale.Language);
                ShowAlert(RUPTURE_VALIDATION, null, message, "OK", null);
                return;
            }

            ShowLoadingView();
            // The whole productList is passed, selected and unselected entries alike.
            RestService.SendRupture(account, productList, RUPTURE_REQUEST, responseDelegate);
        }

        /// <summary>
        /// Envia a premiação do PDV.
        /// </summary>
        private void BtnSendAwardTapped(object sender, System.EventArgs e)
        {
            if (account == null)
            {
                return;
            }

            // An award needs no product selection and has no validation step.
            ShowLoadingView();
            RestService.SendAward(account, AWARD_REQUEST, responseDelegate);
        }

        /// <summary>
        /// Atualiza o último reporte do PDV e devolve o PDV para a tela anterior (o mapa atualiza o marcador).
        /// </summary>
        private void FinishWithStatus(string status)
        {
            // The status and local time are set on the object so the caller can show the new
            // report without fetching the account again.
            account.Last_Rupture_Status__c = status;
            account.Last_Rupture_Start_Date__c = DateTime.Now;

            var data = new Intent();
            data.PutExtra("Account", JsonConvert.SerializeObject(account));
            // The account is returned under the same "Account" extra key that OnCreate reads.
            SetResult(Result.Ok, data);
            Finish();
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // The toolbar's up arrow arrives as the platform Home id, enabled in OnCreate.
            if (item.ItemId == global::Android.Resource.Id.Home)
            {
                Finish();
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        public override void OnBackPressed()
        {
            // Finishing without SetResult leaves the caller with the default canceled result, so
            // no account comes back.
            Finish();
        }

        protected override void AlertYesButtonAction(string identifier)
        {
            // This identifier is not one of this class's constants; alerts raised from Failure use
            // failureRequest.AlertIdentifier instead of the request identifier.
            if (identifier == "INVALID_CREDENTIALS")
            {
                LoginActivity login = new LoginActivity();
                login.ForceLogout(this);
            }
            else if (identifier == ACCOUNT_NOT_FOUND)
            {
                Finish();
            }
        }

        protected override void AlertNoButtonAction(string identifier)
        {
        }

        #region RestService Delegate

        /// <summary>
        /// Receives every server response of this screen and routes it by identifier into the
        /// owning activity.
        /// </summary>
        public class RestServiceResponseDelegate : IRestServiceResponseDelegate
        {
            private PDVViewActivity _activity;

            public RestServiceResponseDelegate(PDVViewActivity activity)
            {
                this._activity = activity;
            }

            public override void Success(string response, string identifier)
            {
                try
                {
                    if (identifier.Equals(ACCOUNT_REQUEST))
                    {
                        var accountRootObject = JsonConvert.DeserializeObject<RootObject<Account>>(response);

                        if (accountRootObject.hasErrors)
                        {
                            // On a server-side error, the response content is turned into the
                            // alert message with Convert.ToString.
                            _activity.RemoveLoadingView();
                            _activity.ShowAlert(identifier, null, Convert.ToString(accountRootObject.response), "OK", null);
                        }
                        else if (accountRootObject.queryResponse.data == null || accountRootObject.queryResponse.data.Count == 0)
                        {
                            // When the query returns no record, the ACCOUNT_NOT_FOUND identifier
                            // makes OK close the screen.
                            _activity.RemoveLoadingView();
                            var message = LocalizableHelper.GetInstance().Get("generic.not.found", _activity.Resources.Configuration.Locale.Language);
                            _activity.ShowAlert(ACCOUNT_NOT_FOUND, null, message, "OK", null);
                        }
                        else
                        {
                            // Only the first record is used. The loading view stays up here:
                            // LoadProducts either removes it (cached products) or keeps it for the
                            // product request.
                            _activity.account = accountRootObject.queryResponse.data[0];
                            _activity.ShowAccount();
                            _activity.LoadProducts();
                        }
                    }
                    else if (identifier.Equals(PRODUCT_REQUEST))
                    {
                        // Removed first because every product branch ends the request.
                        _activity.RemoveLoadingView();

                        var productRootObject = JsonConvert.DeserializeObject<RootObject<Product>>(response);

                        if (productRootObject.hasErrors)
                        {
                            _activity.ShowAlert(identifier, null, Convert.ToString(productRootObject.response), "OK", null);
                        }
                        else
                        {
                            // Null data becomes an empty list, so today is still marked as
                            // synchronized and no new request is made until tomorrow.
                            var products = productRootObject.queryResponse.data ?? new List<Product>();

                            //Guardando os produtos na sessão para as próximas telas do dia.
                            Session.GetInstance().Products = products;
                            // LoadProducts compares only the Date part of this timestamp with
                            // today's date.
                            Session.GetInstance().LastProductSynchronize = DateTime.Now;

                            _activity.ShowProducts(products);
                        }
                    }
                    else if (identifier.Equals(RUPTURE_REQUEST) || identifier.Equals(AWARD_REQUEST))
                    {
                        _activity.RemoveLoadingView();

                        var sendRootObject = JsonConvert.DeserializeObject<RootObject<object>>(response);

                        if (sendRootObject.hasErrors)
                        {
                            _activity.ShowAlert(identifier, null, Convert.ToString(sendRootObject.response), "OK", null);
                        }
                        else
                        {
                            // The status strings match those that ShowAccount maps to localized
                            // labels.
                            _activity.FinishWithStatus(identifier.Equals(RUPTURE_REQUEST) ? "Rupture" : "Award");
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any exception, such as malformed JSON or a missing queryResponse, ends here.
                    // The request identifier becomes the alert identifier, so an account request
                    // that fails this way leaves the screen open with blank labels.
                    Log.Error("AntiRupture", "Exception when trying to get webservice respose for PDV (" + identifier + "): " + ex.ToString());

                    _activity.RemoveLoadingView();

                    var message = LocalizableHelper.GetInstance().Get("login.message.service-unnavailable", _activity.Resources.Configuration.Locale.Language);
                    _activity.ShowAlert(identifier, null, message, "OK", null);
                }
            }

            public override void Failure(FailureRequest failureRequest, string identifier)
            {
                Log.Error("AntiRupture", "PDV failure (" + identifier + "): " + failureRequest.response);

                _activity.RemoveLoadingView();
                // The alert identifier, title and message all come from the FailureRequest, not
                // from the request identifier.
                _activity.ShowAlert(failureRequest.AlertIdentifier, failureRequest.Title, failureRequest.Message, "OK", null);
            }

            public override bool IsNetworkAvailable()
            {
                return _activity.IsNetworkAvailable();
            }
        }

        #endregion
    }
}
