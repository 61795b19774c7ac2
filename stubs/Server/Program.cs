// A small working replacement of the AntiRupture backend (query server), for running the app off-device.
// Start: dotnet run --project stubs/Server [--urls http://127.0.0.1:5080] [--seed FILE]
using System.Globalization;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using Microsoft.Extensions.Primitives;

AntiRupture.Server.ServerApp.Create(args).Run();

namespace AntiRupture.Server
{
    /// <summary>Builds the server: routes mapped, seed loaded, not yet started.
    /// Options: --urls (default http://127.0.0.1:5080; http://127.0.0.1:0 takes a free port, read app.Urls after
    /// StartAsync), --seed FILE (default seed.json next to the assembly). Each instance has its own database.</summary>
    public static class ServerApp
    {
        const string RecoveryPath = "/realtime/v001/password_recovery";
        static readonly JsonSerializerOptions JsonOptions = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        public static WebApplication Create(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            if (string.IsNullOrEmpty(builder.Configuration["urls"])) builder.WebHost.UseUrls("http://127.0.0.1:5080");
            var store = new Store(builder.Configuration["seed"] ?? Path.Combine(AppContext.BaseDirectory, "seed.json"));

            var app = builder.Build();
            app.Lifetime.ApplicationStarted.Register(() =>
                Console.WriteLine("AntiRupture server listening on " + string.Join(", ", app.Urls)));
            app.Lifetime.ApplicationStopped.Register(store.Dispose);

            // Every request needs HTTP Basic auth of a seed user, except the password recovery request.
            app.Use(async (ctx, next) =>
            {
                if (!ctx.Request.Path.StartsWithSegments(RecoveryPath, StringComparison.OrdinalIgnoreCase))
                {
                    string caller = Caller(ctx.Request.Headers.Authorization, store);
                    if (caller == null)
                    {
                        ctx.Response.Headers.WWWAuthenticate = "Basic realm=\"AntiRupture\"";
                        await Error(401, "Invalid credentials").ExecuteAsync(ctx);
                        return;
                    }
                    ctx.Items["caller"] = caller;
                }
                await next(ctx);
            });

            app.MapGet("/realtime/v001/query", (HttpRequest request) => Query(request, store));
            app.MapMethods("/realtime/v001/Activity", ["PATCH"], (HttpRequest request) => SendActivity(request, store));
            app.MapPost(RecoveryPath, (HttpRequest request) => PasswordRecovery(request, store));
            return app;
        }

        static string Caller(StringValues authorization, Store store)
        {
            string header = authorization.ToString();
            if (!header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase)) return null;
            try
            {
                string pair = Encoding.UTF8.GetString(Convert.FromBase64String(header[6..].Trim()));
                int colon = pair.IndexOf(':');
                return colon < 0 ? null : store.Authenticate(pair[..colon], pair[(colon + 1)..]);
            }
            catch (FormatException) { return null; }
        }

        // GET /realtime/v001/query?Query=select F from E Where C [order by O]&Latitude=..&Longitude=..&Latitude_2=..
        //   &Longitude_2=..&Max_Number_Of_Results=n&Visibility_Modes[]=User&IsoCode=.. (IsoCode is ignored)
        static IResult Query(HttpRequest request, Store store)
        {
            var q = request.Query;
            try
            {
                long limit = 100;
                if (!StringValues.IsNullOrEmpty(q["Max_Number_Of_Results"])
                    && (!long.TryParse(q["Max_Number_Of_Results"], NumberStyles.Integer, CultureInfo.InvariantCulture, out limit) || limit < 0))
                    throw new BadRequestException("Max_Number_Of_Results must be a whole number");
                bool ownRowsOnly = q["Visibility_Modes[]"].Any(v => "User".Equals(v, StringComparison.OrdinalIgnoreCase));
                var rows = store.Query(new QueryArgs(q["Query"], Number(q, "Latitude"), Number(q, "Longitude"),
                    Number(q, "Latitude_2"), Number(q, "Longitude_2"), limit, ownRowsOnly, (string)request.HttpContext.Items["caller"]));
                return Answer(200, new
                {
                    hasErrors = false,
                    queryResponse = new
                    {
                        total = rows.Count, per_page = limit, current_page = 1, last_page = 1,
                        @from = rows.Count == 0 ? 0 : 1, to = rows.Count, data = rows,
                    },
                });
            }
            catch (BadRequestException e) { return Error(400, e.Message); }
        }

        static double? Number(IQueryCollection q, string name)
        {
            string text = q[name];
            if (string.IsNullOrEmpty(text)) return null;
            return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double value)
                ? value : throw new BadRequestException(name + " must be a number");
        }

        // PATCH /realtime/v001/Activity with the body RestService.SendRupture / SendAward build.
        static async Task<IResult> SendActivity(HttpRequest request, Store store)
        {
            try
            {
                using var body = await JsonDocument.ParseAsync(request.Body);
                var saved = store.SaveActivities(body.RootElement, (string)request.HttpContext.Items["caller"]);
                return Answer(200, new { hasErrors = false, response = saved.Select(s => new { referenceId = s.ReferenceId, id = s.Id }) });
            }
            catch (JsonException e) { return Error(400, "The body is not JSON: " + e.Message); }
            catch (BadRequestException e) { return Error(400, e.Message); }
        }

        // POST /realtime/v001/password_recovery with the username as plain text or as a JSON string.
        static async Task<IResult> PasswordRecovery(HttpRequest request, Store store)
        {
            string username = (await new StreamReader(request.Body).ReadToEndAsync()).Trim();
            if (username.StartsWith('"'))
            {
                try { username = JsonSerializer.Deserialize<string>(username)?.Trim(); }
                catch (JsonException) { return Error(400, "The body is not a JSON string"); }
            }
            if (string.IsNullOrEmpty(username)) return Error(400, "Missing username");
            if (!store.RecordPasswordRecovery(username)) return Error(404, "Unknown username " + username);
            Console.WriteLine("Password recovery requested for " + username);
            return Answer(200, new { hasErrors = false });
        }

        static IResult Answer(int status, object value) =>
            Results.Text(JsonSerializer.Serialize(value, JsonOptions), "application/json", Encoding.UTF8, status);

        static IResult Error(int status, string message) =>
            Answer(status, new { hasErrors = true, errors = message, response = message });
    }
}
