/*
 * Builds requests for a realtime REST API and reports each outcome to a caller-supplied
 * IRestServiceResponseDelegate, tagged with the caller's identifier. Each public method composes a
 * relative path, most of them a "select … from … Where …" query string, and hands it to
 * RunAsyncRequest. RunAsyncRequest checks the network, sends GET through RunGetAsync and every
 * other method through RunSendAsync, and reports timeouts, cancellations and HttpRequestExceptions
 * as a 408 failure. Both senders prepend the server address and add a Basic authorization header
 * built from Session. DoLogin must therefore run first, because it is what stores the credentials
 * in Session.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;
using Newtonsoft.Json;

namespace AntiRupture
{
	public static class RestService
	{

		/// <summary>
		/// Seconds before the CancellationTokenSource created in RunAsyncRequest cancels the
		/// request.
		/// </summary>
		private const int TIMEOUT = 60;

		#region Controllers

		/// <summary>
		/// The credentials are stored before the request is sent because RunGetAsync reads
		/// Session.Autorization when it builds the header. The query selects the user row with this
		/// username within one fixed company name.
		/// </summary>
		public static void DoLogin(string Username, string Password, string identifier, IRestServiceResponseDelegate responseDelegate)
		{
			Session.GetInstance().UserInfo.Username = Username;
			Session.GetInstance().UserInfo.Password = Password;

			string Fields = "Id, Username, Name, Email, Nick_Name, Number_of_Activities__c, Last_Activity_Start_Date__c, Rupture_Report_Ranking__c";
			string Entity = "User";
			string Filter = "Username = '" + EscapeQueryValue(Username) + "' AND Company_Name = 'Syvalix Gallabex'";

			var url = "/realtime/v001/query" +
				"?Query=select " + Fields + " from " + Entity + " Where " + Filter;
            
			RunAsyncRequest(url, string.Empty, "GET", identifier, responseDelegate);
		}

        /// <summary>
        /// The coordinates are appended as extra URL parameters after the order-by clause. ToString
        /// uses the current culture, so a comma decimal separator is replaced with a dot; for
        /// example, "-9,14" becomes "-9.14".
        /// </summary>
        public static void GetAccountListByFullTextSearch(string search, double userLatitude, double userLongitude, string identifier, IRestServiceResponseDelegate responseDelegate)
        {
            string Fields = "Id, Name, Fiscal_Id, Selling_Address_Line_1, Selling_Address_Line_2, Selling_Address_Number, Selling_Postal_Code, Selling_Province, Selling_City, Selling_State, Selling_Geo_Point, Selling_Geo_Distance, Multi_Position, Last_Rupture_Status__c, Last_Rupture_Start_Date__c";
            string Entity = "Account";
            string Filter = "Text_Search_Vector = '" + EscapeQueryValue(search) + "' AND Record_Type_Name IN ('Pharmacy__c', 'Pharmacy_Chain__c') order by Selling_Geo_Distance ASC" +
                "&Latitude=" + userLatitude.ToString().Replace(',', '.') + "&Longitude=" + userLongitude.ToString().Replace(',', '.');

            var url = "/realtime/v001/query" +
                "?Query=select " + Fields + " from " + Entity + " Where " + Filter;
			
			RunAsyncRequest(url, string.Empty, "GET", identifier, responseDelegate);

        }

        /// <summary>
        /// Sends two coordinate pairs, the user's position and the map position, keeps accounts
        /// with Selling_Geo_Distance_2 below 2000, and orders them by Selling_Geo_Distance. At most
        /// 1000 results are returned.
        /// </summary>
        public static void GetAccountListByLocation(double userLatitude, double userLongitude, double mapLatitude, double mapLongitude, string identifier, IRestServiceResponseDelegate responseDelegate)
        {
            string Fields = "Id, Name, Fiscal_Id, Selling_Address_Line_1, Selling_Address_Line_2, Selling_Address_Number, Selling_Postal_Code, Selling_Province, Selling_City, Selling_State, Selling_Geo_Point, Selling_Geo_Distance, Multi_Position, Last_Rupture_Status__c, Last_Rupture_Start_Date__c";
            string Entity = "Account";
            string Filter = "Record_Type_Name IN ('Pharmacy__c', 'Pharmacy_Chain__c') AND Selling_Geo_Distance_2 < 2000 order by Selling_Geo_Distance ASC" +
				"&Latitude=" + userLatitude.ToString().Replace(',', '.') + "&Longitude=" + userLongitude.ToString().Replace(',', '.') + "&Latitude_2=" + mapLatitude.ToString().Replace(',', '.') + "&Longitude_2=" + mapLongitude.ToString().Replace(',', '.');

            var url = "/realtime/v001/query" +
                "?Query=select " + Fields + " from " + Entity + " Where " + Filter + "&Max_Number_Of_Results=1000";

			RunAsyncRequest(url, string.Empty, "GET", identifier, responseDelegate);

        }
		
        /// <summary>
        /// Unlike the two list queries, this selects no Selling_Geo_Distance and sends no
        /// coordinates. The filter matches a single Id, and results are capped at 10.
        /// </summary>
        public static void GetAccountById(string AccountId, string identifier, IRestServiceResponseDelegate responseDelegate)
        {
            string Fields = "Id, Name, Fiscal_Id, Selling_Address_Line_1, Selling_Address_Line_2, Selling_Address_Number, Selling_Postal_Code, Selling_Province, Selling_City, Selling_State, Selling_Geo_Point, Multi_Position, Last_Rupture_Status__c, Last_Rupture_Start_Date__c";
            string Entity = "Account";
			string Filter = "Id='" + EscapeQueryValue(AccountId) + "'";

            var url = "/realtime/v001/query" +
                "?Query=select " + Fields + " from " + Entity + " Where " + Filter + "&Max_Number_Of_Results=10";

			RunAsyncRequest(url, string.Empty, "GET", identifier, responseDelegate);

        }

        /// <summary>
        /// Returns active Product records of record type Brand__c, sorted by name, capped at 1000.
        /// </summary>
        public static void GetBrandList(string identifier, IRestServiceResponseDelegate responseDelegate)
        {
            string Fields = "Id, Code, Name, Record_Type_Name, External_Id_1";
            string Entity = "Product";
			string Filter = "Record_Type_Name = 'Brand__c' AND Is_Active = 1";
			
            string Order_By_Value = "Name asc";

            var url = "/realtime/v001/query" +
                "?Query=select " + Fields + " from " + Entity + " Where " + Filter + " order by " + Order_By_Value + "&Max_Number_Of_Results=1000";

			RunAsyncRequest(url, string.Empty, "GET", identifier, responseDelegate);
        }
		
        /// <summary>
        /// Same query shape as GetBrandList, but for record type Order__c, and it also selects
        /// Parent_Product_Name.
        /// </summary>
        public static void GetProductList(string identifier, IRestServiceResponseDelegate responseDelegate)
        {
            string Fields = "Id, Code, Name, Record_Type_Name, External_Id_1, Parent_Product_Name";
            string Entity = "Product";
			string Filter = "Record_Type_Name = 'Order__c' AND Is_Active = 1";
			
            string Order_By_Value = "Name asc";

            var url = "/realtime/v001/query" +
                "?Query=select " + Fields + " from " + Entity + " Where " + Filter + " order by " + Order_By_Value + "&Max_Number_Of_Results=1000";

			RunAsyncRequest(url, string.Empty, "GET", identifier, responseDelegate);
        }

        /// <summary>
        /// Sends the JSON body with PATCH to the Activity endpoint. SendRupture and SendAward both
        /// finish by calling this.
        /// </summary>
        public static void SendActivity(string content, string identifier, IRestServiceResponseDelegate responseDelegate)
		{
			var url = "/realtime/v001/Activity";
			RunAsyncRequest(url, content, "PATCH", identifier, responseDelegate);
        }

		/// <summary>
		/// Returns the newest 100 Pharmacy_Call__c activities, restricted by the User visibility
		/// mode.
		/// </summary>
		public static void GetActivityList(string identifier, IRestServiceResponseDelegate responseDelegate)
		{
            string Fields = "Id, Name, Record_Type_Name, Account_Name, Account_Id, Owner_Name, Start_Date, Status";
            string Entity = "Activity";
            string Filter = "Record_Type_Name = 'Pharmacy_Call__c'";
            string Order_By_Value = "Start_Date desc";
			
            var url = "/realtime/v001/query" +
                "?Query=select " + Fields + " from " + Entity + " Where " + Filter + " order by " + Order_By_Value + "&Max_Number_Of_Results=100&Visibility_Modes[]=User";

			RunAsyncRequest(url, string.Empty, "GET", identifier, responseDelegate);
		}

        /// <summary>
        /// Same query as GetActivityList, but for Award_Call__c activities.
        /// </summary>
        public static void GetActivityAwardList(string identifier, IRestServiceResponseDelegate responseDelegate)
        {
            string Fields = "Id, Name, Record_Type_Name, Account_Name, Account_Id, Owner_Name, Start_Date, Status";
            string Entity = "Activity";
            string Filter = "Record_Type_Name = 'Award_Call__c'";
            string Order_By_Value = "Start_Date desc";

            var url = "/realtime/v001/query" +
                "?Query=select " + Fields + " from " + Entity + " Where " + Filter + " order by " + Order_By_Value + "&Max_Number_Of_Results=100&Visibility_Modes[]=User";

			RunAsyncRequest(url, string.Empty, "GET", identifier, responseDelegate);
        }

        /// <summary>
        /// Lists the products linked to one activity, sorted by product name, with a result cap of
        /// 1000000.
        /// </summary>
        public static void GetProductListByActivity(string activityId, string identifier, IRestServiceResponseDelegate responseDelegate)
		{
            string Fields = "Id, Product_Name, Parent_Product_Name";
			string Entity = "Activity_Product";
			string Filter = "Activity_Id = '" + EscapeQueryValue(activityId) + "'";

			string Order_By_Value = "Product_Name asc";

			var url = "/realtime/v001/query" +
				"?Query=select " + Fields + " from " + Entity + " Where " + Filter + " order by " + Order_By_Value + "&Max_Number_Of_Results=1000000";

			RunAsyncRequest(url, string.Empty, "GET", identifier, responseDelegate);
		}

        /// <summary>
        /// Returns at most 11 users, excluding one profile name. Rows are sorted first by
        /// Order_By_My_Id__c descending, then by Rupture_Report_Ranking__c ascending.
        /// </summary>
        public static void GetRankingList(string identifier, IRestServiceResponseDelegate responseDelegate)
        {
			string Fields = "Id, Name, Number_of_Activities__c, Last_Activity_Start_Date__c, Rupture_Report_Ranking__c";
			string Entity = "User";
			string Filter = "Profile_Name  <> 'TORTETRA CHC Sales Rep Profile'";

			string Order_By_Value = "Order_By_My_Id__c desc, Rupture_Report_Ranking__c asc";

			var url = "/realtime/v001/query" +
				"?Query=select " + Fields + " from " + Entity + " Where " + Filter + " order by " + Order_By_Value + "&Max_Number_Of_Results=11";

			RunAsyncRequest(url, string.Empty, "GET", identifier, responseDelegate);

        }

		/// <summary>
		/// Doubles single quotes so the value stays inside the quoted literal, then percent-encodes
		/// it for the URL. Example: "a b'c" becomes "a b''c" before encoding. A null value passes
		/// through and concatenates as empty, which yields a filter like Username = ''.
		/// </summary>
		private static string EscapeQueryValue(string value)
		{
			if (value == null) { return null; }
			return Uri.EscapeDataString(value.Replace("'", "''"));
		}

        #endregion

		#region AsyncTasks

		/// <summary>
		/// Declared async void, so callers cannot await it; results arrive only through the
		/// delegate's Success or Failure. The token source cancels after TIMEOUT seconds, and that
		/// cancellation reaches GetAsync or SendAsync.
		/// </summary>
		private async static void RunAsyncRequest(string url, string content, string method, string identifier, IRestServiceResponseDelegate responseDelegate)
		{
			var requestCancellationToken = new CancellationTokenSource(TimeSpan.FromSeconds(RestService.TIMEOUT));

			try
			{
				var network = responseDelegate.IsNetworkAvailable();
                if (!network)
                {
                    FailureRequest failureRequest = new FailureRequest();

                    HttpResponseMessage response = new HttpResponseMessage();
                    string messageContent = LocalizableHelper.GetInstance().Get("generic.no.network", Session.GetInstance().LanguageIsoCode);
                    response.Content = new StringContent(messageContent);
                    // 999 is not a standard HTTP status, so the delegate can tell "no network"
                    // apart from any real server response. No request is sent in this case.
                    response.StatusCode = (System.Net.HttpStatusCode)999;
                    failureRequest.SetResponse(response);
                    responseDelegate.Failure(failureRequest, identifier);
                    return;
                }

                Task asyncTask;
				// The comparison is exact and case-sensitive. Any other string, such as "PATCH",
				// is passed to RunSendAsync as the HTTP method.
				if (method.Equals("GET"))
				{
					asyncTask = RunGetAsync(url, identifier, responseDelegate, requestCancellationToken.Token);
				}
				else
				{
					asyncTask = RunSendAsync(url, content, method, identifier, responseDelegate, requestCancellationToken.Token);
                }

				await asyncTask;

			}
			catch (Exception exception) when (exception is TimeoutException || exception is OperationCanceledException || exception is HttpRequestException)
			{
				requestCancellationToken.Cancel();
				FailureRequest failureRequest = new FailureRequest();
				failureRequest.SetResponse(new HttpResponseMessage(System.Net.HttpStatusCode.RequestTimeout));
				responseDelegate.Failure(failureRequest, identifier);
			}

		}

		/// <summary>
		/// Awaits whichever finishes first: the task, or a completion source that the token's
		/// registration completes. It returns normally in both cases without rethrowing the task's
		/// exception. The registration is disposed once the wait ends.
		/// </summary>
		private static async Task WithCancellation(this Task task, CancellationToken cancellationToken)
		{
			var cancellationCompletionSource = new TaskCompletionSource<bool>();
			using (cancellationToken.Register(delegate { cancellationCompletionSource.TrySetResult(true); }))
				await Task.WhenAny(task, cancellationCompletionSource.Task);
		}

		/// <summary>
		/// Races the task against Task.Delay(timeout) and throws TimeoutException if the delay
		/// wins. Otherwise it awaits the task again, which rethrows any exception the task ended
		/// with.
		/// </summary>
		private static async Task WithTimeout(this Task task, TimeSpan timeout)
		{
			if (task != await Task.WhenAny(task, Task.Delay(timeout)))
				throw new TimeoutException("Time limit exceeded");
			await task;
		}

        /// <summary>
        /// Creates a new HttpClient for each call. IsoCode is appended with "&amp;" because every
        /// GET path built above already contains "?Query=". The body is read before the status
        /// check, so Success receives the text and Failure receives the response. The response is
        /// disposed when this method returns.
        /// </summary>
        private static async Task RunGetAsync(string url, string identifier, IRestServiceResponseDelegate responseDelegate, CancellationToken ct)
        {
            
			using HttpClient client = new HttpClient();
			client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Basic", Session.GetInstance().Autorization);

            url = BINamingHelper.GetInstance().CurrentEnvironment.Server + url;
            if (!string.IsNullOrEmpty(Session.GetInstance().LanguageIsoCode))
            {
				url += "&IsoCode=" + Session.GetInstance().LanguageIsoCode;
            }

            using HttpResponseMessage response = await client.GetAsync(url, ct);


            var result = await response.Content.ReadAsStringAsync();

            if (!response.IsSuccessStatusCode)
            {
                FailureRequest failureRequest = new FailureRequest();
                failureRequest.SetResponse(response);
                responseDelegate.Failure(failureRequest, identifier);
                return;
            }

            responseDelegate.Success(result, identifier);

        }

		/// <summary>
		/// Does the same as RunGetAsync, but with a request body and without the IsoCode parameter.
		/// </summary>
		private static async Task RunSendAsync(string url, string content, string method, string identifier, IRestServiceResponseDelegate responseDelegate, CancellationToken ct)
        {

			using HttpClient client = new HttpClient();
			client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Basic", Session.GetInstance().Autorization);

            url = BINamingHelper.GetInstance().CurrentEnvironment.Server + url;
            
			using HttpRequestMessage httpRequestMessage = new HttpRequestMessage(new HttpMethod(method), url);
			httpRequestMessage.Content = new StringContent(content, Encoding.UTF8);
			// Replaces the text/plain content type that StringContent sets by default, so the
			// server reads the body as JSON.
			httpRequestMessage.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

			using HttpResponseMessage response = await client.SendAsync(httpRequestMessage, ct);


            var result = await response.Content.ReadAsStringAsync();

            if (!response.IsSuccessStatusCode)
            {
                FailureRequest failureRequest = new FailureRequest();
                failureRequest.SetResponse(response);
                responseDelegate.Failure(failureRequest, identifier);
                return;
            }

            responseDelegate.Success(result, identifier);

        }

        #endregion
		
		#region JSON

		/// <summary>
		/// Sends one JSON document with two operations that share referenceId "REF01". The Insert
		/// creates an Open Pharmacy_Call__c activity, with one "Activity/Activity Product" child
		/// for each selected product. The Update then sets the same activity's Status to Submitted.
		/// Shape:
		/// {"data":[{"referenceId":"REF01","operation":"Insert","payload":{…},"relatedBusinessObjects":[{"linkName":…,"payload":{"Product_Name.External_Id_1":…}}]},{…"operation":"Update"…}]}.
		/// </summary>
		public static void SendRupture(Account account, List<Product> productList, string identifier, IRestServiceResponseDelegate responseDelegate)
		{

            Dictionary<string, string> activityPayload = new Dictionary<string, string>();
            activityPayload.Add("Record_Type_Name", "Pharmacy_Call__c");
            // The account is referenced by its Fiscal_Id rather than its Id.
            activityPayload.Add("Account_Name.Fiscal_Id", account.Fiscal_Id);
			activityPayload.Add("Status", "Open");
            activityPayload.Add("Source_Platform__c", Session.GetInstance().SourcePlatform);
            activityPayload.Add("Source_OS__c", Session.GetInstance().SourceOS);
            activityPayload.Add("Source_Device_Model__c", Session.GetInstance().SourceDeviceModel);

            activityPayload.Add("Mobile_App_Name__c", Session.GetInstance().AppName);
            activityPayload.Add("Mobile_App_Version__c", Session.GetInstance().AppVersion);

            List<object> relatedBusinessObjects = new List<object>();
            foreach (var product in productList)
			{
				// Only products with Selected set are linked. If none are selected,
				// relatedBusinessObjects is sent as an empty array.
				if (product.Selected)
				{
					var activityProduct = new Dictionary<string, object>
					{
										{ "linkName", "Activity/Activity Product" },

					};

					var activityProductPayload = new Dictionary<string, string>
					{
										{ "Product_Name.External_Id_1",  product.External_Id_1}
					};

					activityProduct.Add("payload", activityProductPayload);
					relatedBusinessObjects.Add(activityProduct);
				}
			}
            var insertOperation = new Dictionary<string, object>
				{
					{ "referenceId", "REF01" },
					{ "operation", "Insert" },
					{"payload", activityPayload },
					{"relatedBusinessObjects", relatedBusinessObjects }

				};

            var updatePayload = new Dictionary<string, string>
				{
					{ "Status",  "Submitted"}
				};
            var updateOperation = new Dictionary<string, object>
				{
					{ "referenceId", "REF01" },
					{ "operation", "Update" },
					{"payload", updatePayload }
				};            

			// The Insert is placed before the Update so that the Update's "REF01" refers to the
			// activity the Insert creates.
			var list = new List<object>
				{
					insertOperation,
					updateOperation,
				};

            var dataRoot = new Dictionary<string, object>
			{
				{ "data", list }
			};

            string json = JsonConvert.SerializeObject(dataRoot);

			SendActivity(json, identifier, responseDelegate);

		}

        /// <summary>
        /// Unlike SendRupture, this sends a single Insert of an Award_Call__c activity already in
        /// Submitted status, with no products and no follow-up Update.
        /// </summary>
        public static void SendAward(Account account, string identifier, IRestServiceResponseDelegate responseDelegate)
        {

            Dictionary<string, string> activityPayload = new Dictionary<string, string>();
            activityPayload.Add("Record_Type_Name", "Award_Call__c");
            activityPayload.Add("Account_Name.Fiscal_Id", account.Fiscal_Id);
            activityPayload.Add("Status", "Submitted");
            activityPayload.Add("Source_Platform__c", Session.GetInstance().SourcePlatform);
            activityPayload.Add("Source_OS__c", Session.GetInstance().SourceOS);
            activityPayload.Add("Source_Device_Model__c", Session.GetInstance().SourceDeviceModel);

            activityPayload.Add("Mobile_App_Name__c", Session.GetInstance().AppName);
            activityPayload.Add("Mobile_App_Version__c", Session.GetInstance().AppVersion);

            var root = new Dictionary<string, object>
				{
					{ "referenceId", "REF01" },
					{ "operation", "Insert" },
					{"payload", activityPayload }
				};

            var list = new List<object>
				{
					root
				};

            var dataRoot = new Dictionary<string, object>
			{
				{ "data", list }
			};

            string json = JsonConvert.SerializeObject(dataRoot);

            SendActivity(json, identifier, responseDelegate);

		}

		#endregion

	}
}
