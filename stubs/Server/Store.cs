// A small working replacement of the AntiRupture backend (query server): its data, in an in-memory SQLite database.
using System.Globalization;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace AntiRupture.Server
{
    /// <summary>A request the store cannot serve; answered 400 with the message.</summary>
    public class BadRequestException(string message) : Exception(message) { }

    /// <summary>What one GET /query asks: the app's select plus the request's numbers.</summary>
    public record QueryArgs(string Query, double? Latitude, double? Longitude, double? Latitude2, double? Longitude2,
        long Limit, bool OwnRowsOnly, string CallerId);

    /// <summary>One open in-memory SQLite connection per server instance, loaded from a seed file.</summary>
    public sealed class Store : IDisposable
    {
        const string Schema = @"
CREATE TABLE Base_User (Id TEXT PRIMARY KEY, Username TEXT NOT NULL UNIQUE, Password TEXT NOT NULL, Name TEXT,
  Email TEXT, Nick_Name TEXT, Company_Name TEXT, Profile_Name TEXT);
CREATE TABLE Base_Account (Id TEXT PRIMARY KEY, Name TEXT, Fiscal_Id TEXT UNIQUE, Selling_Address_Line_1 TEXT,
  Selling_Address_Line_2 TEXT, Selling_Address_Number TEXT, Selling_Postal_Code TEXT, Selling_Province TEXT,
  Selling_City TEXT, Selling_State TEXT, Selling_Region TEXT, Selling_Country TEXT, Selling_Geo_Point TEXT,
  Multi_Position TEXT, Record_Type_Name TEXT);
CREATE TABLE Base_Product (Id TEXT PRIMARY KEY, Code TEXT, Name TEXT, Record_Type_Name TEXT, External_Id_1 TEXT UNIQUE,
  Parent_Product_Name TEXT, Is_Active INTEGER NOT NULL DEFAULT 1);
CREATE TABLE Base_Activity (Seq INTEGER PRIMARY KEY, Id TEXT NOT NULL UNIQUE, Name TEXT, Record_Type_Name TEXT,
  Account_Id TEXT REFERENCES Base_Account(Id), Owner_Id TEXT REFERENCES Base_User(Id), Start_Date TEXT, Status TEXT,
  Source_Platform__c TEXT, Source_OS__c TEXT, Source_Device_Model__c TEXT, Mobile_App_Name__c TEXT, Mobile_App_Version__c TEXT);
CREATE TABLE Base_Activity_Product (Seq INTEGER PRIMARY KEY, Id TEXT NOT NULL UNIQUE,
  Activity_Id TEXT REFERENCES Base_Activity(Id), Product_Id TEXT REFERENCES Base_Product(Id));
CREATE TABLE Password_Recovery (Id INTEGER PRIMARY KEY, Username TEXT NOT NULL, Requested_At TEXT NOT NULL);";

        // Each entity the app queries, as a select over the base tables with its computed fields as columns.
        // $me = the caller's Id; $own = the caller's Id when only the caller's rows are asked (Visibility_Modes[]=User).
        static readonly Dictionary<string, string> Entities = new(StringComparer.OrdinalIgnoreCase)
        {
            // Ranking: 1 = most Pharmacy_Call reports, among the users of the same company and profile; a rep sees
            // the users of their own company only.
            ["User"] = @"SELECT * FROM (SELECT u.Id, u.Username, u.Name, u.Email, u.Nick_Name, u.Company_Name, u.Profile_Name,
    COALESCE(s.N, 0) AS Number_of_Activities__c, s.Last AS Last_Activity_Start_Date__c,
    ROW_NUMBER() OVER (PARTITION BY u.Company_Name, u.Profile_Name
      ORDER BY COALESCE(s.N, 0) DESC, s.Last DESC, u.Name) AS Rupture_Report_Ranking__c,
    CASE WHEN u.Id = $me THEN 1 ELSE 0 END AS Order_By_My_Id__c
  FROM Base_User u LEFT JOIN (SELECT Owner_Id, COUNT(*) AS N, MAX(Start_Date) AS Last FROM Base_Activity
    WHERE Record_Type_Name = 'Pharmacy_Call__c' GROUP BY Owner_Id) s ON s.Owner_Id = u.Id)
  WHERE Company_Name = (SELECT Company_Name FROM Base_User WHERE Id = $me)",
            ["Account"] = @"SELECT a.*,
    geo_distance(a.Selling_Geo_Point, $lat, $lng) AS Selling_Geo_Distance,
    geo_distance(a.Selling_Geo_Point, $lat2, $lng2) AS Selling_Geo_Distance_2,
    COALESCE(a.Name, '') || ' ' || COALESCE(a.Fiscal_Id, '') || ' ' || COALESCE(a.Selling_Address_Line_1, '') || ' ' ||
      COALESCE(a.Selling_City, '') AS Text_Search_Vector,
    CASE l.Record_Type_Name WHEN 'Pharmacy_Call__c' THEN 'Rupture' WHEN 'Award_Call__c' THEN 'Award' END AS Last_Rupture_Status__c,
    l.Start_Date AS Last_Rupture_Start_Date__c
  FROM Base_Account a LEFT JOIN (SELECT Account_Id, Record_Type_Name, Start_Date,
      ROW_NUMBER() OVER (PARTITION BY Account_Id ORDER BY Start_Date DESC, Seq DESC) AS Rn
    FROM Base_Activity WHERE Record_Type_Name IN ('Pharmacy_Call__c', 'Award_Call__c')) l
    ON l.Account_Id = a.Id AND l.Rn = 1",
            ["Product"] = "SELECT * FROM Base_Product",
            ["Activity"] = @"SELECT t.Id, t.Name, t.Record_Type_Name, t.Account_Id, a.Name AS Account_Name, t.Owner_Id,
    u.Name AS Owner_Name, t.Start_Date, t.Status, t.Source_Platform__c, t.Source_OS__c, t.Source_Device_Model__c,
    t.Mobile_App_Name__c, t.Mobile_App_Version__c
  FROM Base_Activity t LEFT JOIN Base_Account a ON a.Id = t.Account_Id LEFT JOIN Base_User u ON u.Id = t.Owner_Id
  WHERE $own IS NULL OR t.Owner_Id = $own",
            ["Activity_Product"] = @"SELECT ap.Id, ap.Activity_Id, ap.Product_Id, p.Name AS Product_Name,
    p.Parent_Product_Name, p.External_Id_1
  FROM Base_Activity_Product ap JOIN Base_Product p ON p.Id = ap.Product_Id JOIN Base_Activity t ON t.Id = ap.Activity_Id
  WHERE $own IS NULL OR t.Owner_Id = $own",
        };

        static readonly Regex Select = new(
            @"^\s*select\s+(?<f>.+?)\s+from\s+(?<e>\w+)(?:\s+where\s+(?<w>.+?))?(?:\s+order\s+by\s+(?<o>.+?))?\s*$",
            RegexOptions.IgnoreCase | RegexOptions.Singleline);
        static readonly Regex Literal = new("'(?:[^']|'')*'");
        static readonly Regex TextSearch = new(@"\bText_Search_Vector\s*=\s*(\$s\d+)", RegexOptions.IgnoreCase);
        static readonly string[] ActivityTypes = ["Pharmacy_Call__c", "Award_Call__c"];
        static readonly string[] ActivityExtras =
            ["Source_Platform__c", "Source_OS__c", "Source_Device_Model__c", "Mobile_App_Name__c", "Mobile_App_Version__c"];

        readonly SqliteConnection db = new("Data Source=:memory:");

        public Store(string seedFile)
        {
            db.Open();
            db.CreateFunction<string, double?, double?, double?>("geo_distance", GeoDistance, isDeterministic: true);
            db.CreateFunction<string, string, bool>("text_match", TextMatch, isDeterministic: true);
            Exec(Schema);
            using var seed = JsonDocument.Parse(File.ReadAllText(seedFile));
            var root = seed.RootElement;
            var now = DateTime.UtcNow;
            Exec("BEGIN");
            InsertRows("Base_User", root.GetProperty("Users"));
            InsertRows("Base_Account", root.GetProperty("Accounts"));
            InsertRows("Base_Product", root.GetProperty("Products"));
            // An activity entry stands for one report per number in Days_Ago (a number or a list of numbers).
            foreach (var group in root.GetProperty("Activities").EnumerateArray())
            {
                string owner = (string)Scalar("SELECT Id FROM Base_User WHERE Username = $v", Str(group, "Owner"))
                    ?? throw new InvalidDataException("Seed activity of unknown user " + Str(group, "Owner"));
                var days = group.GetProperty("Days_Ago");
                foreach (var day in days.ValueKind == JsonValueKind.Array ? days.EnumerateArray().ToList() : [days])
                {
                    if (Scalar("SELECT Id FROM Base_Account WHERE Id = $v", Str(group, "Account")) == null)
                        throw new InvalidDataException("Seed activity of unknown account " + Str(group, "Account"));
                    string id = InsertActivity(Str(group, "Type"), Str(group, "Account"), owner,
                        now.AddDays(-day.GetDouble()), "Submitted", new Dictionary<string, string>());
                    if (group.TryGetProperty("Products", out var products))
                        foreach (var product in products.EnumerateArray())
                            InsertActivityProduct(id, ProductId(product.GetString())
                                ?? throw new InvalidDataException("Seed activity of unknown product " + product));
                }
            }
            Exec("COMMIT");
        }

        public void Dispose() => db.Dispose();

        /// <summary>The Id of the user with this username and password, else null.</summary>
        public string Authenticate(string username, string password)
        {
            lock (db) return (string)Scalar("SELECT Id FROM Base_User WHERE Username = $v AND Password = $w", username, password);
        }

        /// <summary>Records a password recovery request; false when the username is unknown.</summary>
        public bool RecordPasswordRecovery(string username)
        {
            lock (db)
            {
                if (Scalar("SELECT Id FROM Base_User WHERE Username = $v", username) == null) return false;
                Exec("INSERT INTO Password_Recovery (Username, Requested_At) VALUES ($v, $w)", username, IsoDate(DateTime.UtcNow));
                return true;
            }
        }

        /// <summary>Runs the app's "select F from E Where C [order by O]"; rows keyed by the field names as written.</summary>
        public List<Dictionary<string, object>> Query(QueryArgs args)
        {
            if (string.IsNullOrWhiteSpace(args.Query)) throw new BadRequestException("Missing Query");
            // String literals become parameters, so the rest can be matched and checked without looking inside them.
            var literals = new List<string>();
            string masked = Literal.Replace(args.Query, m =>
            {
                literals.Add(m.Value[1..^1].Replace("''", "'"));
                return "$s" + (literals.Count - 1);
            });
            if (masked.Contains('\'')) throw new BadRequestException("Unterminated string in Query");
            if (masked.Contains(';')) throw new BadRequestException("Only one select statement is allowed");
            var m = Select.Match(masked);
            if (!m.Success) throw new BadRequestException("Query must be: select F from E [Where C] [order by O]");
            if (!Entities.TryGetValue(m.Groups["e"].Value, out string entitySql))
                throw new BadRequestException("Unknown entity " + m.Groups["e"].Value);
            var fields = m.Groups["f"].Value.Split(',').Select(f => f.Trim()).ToList();
            if (fields.Any(f => !Regex.IsMatch(f, @"^\w+$"))) throw new BadRequestException("Fields must be plain names");
            string entity = Entities.Keys.First(k => k.Equals(m.Groups["e"].Value, StringComparison.OrdinalIgnoreCase));
            var sql = new StringBuilder($"WITH \"{entity}\" AS ({entitySql}) SELECT {string.Join(", ", fields)} FROM \"{entity}\"");
            if (m.Groups["w"].Success) sql.Append(" WHERE ").Append(TextSearch.Replace(m.Groups["w"].Value, "text_match(Text_Search_Vector, $1)"));
            if (m.Groups["o"].Success) sql.Append(" ORDER BY ").Append(m.Groups["o"].Value);
            sql.Append(" LIMIT $limit");

            lock (db)
            {
                using var cmd = db.CreateCommand();
                cmd.CommandText = sql.ToString();
                for (int i = 0; i < literals.Count; i++) cmd.Parameters.AddWithValue("$s" + i, literals[i]);
                cmd.Parameters.AddWithValue("$lat", (object)args.Latitude ?? DBNull.Value);
                cmd.Parameters.AddWithValue("$lng", (object)args.Longitude ?? DBNull.Value);
                cmd.Parameters.AddWithValue("$lat2", (object)args.Latitude2 ?? DBNull.Value);
                cmd.Parameters.AddWithValue("$lng2", (object)args.Longitude2 ?? DBNull.Value);
                cmd.Parameters.AddWithValue("$me", (object)args.CallerId ?? DBNull.Value);
                cmd.Parameters.AddWithValue("$own", args.OwnRowsOnly ? args.CallerId : DBNull.Value);
                cmd.Parameters.AddWithValue("$limit", args.Limit);
                try
                {
                    using var reader = cmd.ExecuteReader();
                    var rows = new List<Dictionary<string, object>>();
                    while (reader.Read())
                    {
                        var row = new Dictionary<string, object>();
                        for (int i = 0; i < fields.Count; i++) row[fields[i]] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                        rows.Add(row);
                    }
                    return rows;
                }
                catch (SqliteException e) { throw new BadRequestException(e.Message); }
            }
        }

        /// <summary>Runs the Insert/Update operations of a PATCH /Activity body for the caller, all or nothing;
        /// returns (referenceId, Id) per operation.</summary>
        public List<(string ReferenceId, string Id)> SaveActivities(JsonElement body, string callerId)
        {
            if (body.ValueKind != JsonValueKind.Object || !body.TryGetProperty("data", out var data) || data.ValueKind != JsonValueKind.Array)
                throw new BadRequestException("The body needs a data array");
            lock (db)
            {
                Exec("BEGIN");
                try
                {
                    var inserted = new Dictionary<string, string>();
                    var result = new List<(string, string)>();
                    foreach (var op in data.EnumerateArray())
                    {
                        string reference = Str(op, "referenceId"), operation = Str(op, "operation");
                        if (reference == null || op.ValueKind != JsonValueKind.Object || !op.TryGetProperty("payload", out var payload)
                            || payload.ValueKind != JsonValueKind.Object)
                            throw new BadRequestException("Each operation needs a referenceId and a payload");
                        string id;
                        if ("Insert".Equals(operation, StringComparison.OrdinalIgnoreCase))
                        {
                            string type = Str(payload, "Record_Type_Name");
                            if (!ActivityTypes.Contains(type)) throw new BadRequestException("Unknown Record_Type_Name " + type);
                            string fiscalId = Str(payload, "Account_Name.Fiscal_Id");
                            string account = (string)Scalar("SELECT Id FROM Base_Account WHERE Fiscal_Id = $v", fiscalId)
                                ?? throw new BadRequestException("Unknown account Fiscal_Id " + fiscalId);
                            id = InsertActivity(type, account, callerId, DateTime.UtcNow, Str(payload, "Status") ?? "Open",
                                ActivityExtras.ToDictionary(k => k, k => Str(payload, k)));
                            if (op.TryGetProperty("relatedBusinessObjects", out var related) && related.ValueKind == JsonValueKind.Array)
                                foreach (var item in related.EnumerateArray())
                                {
                                    string external = item.ValueKind == JsonValueKind.Object && item.TryGetProperty("payload", out var p)
                                        ? Str(p, "Product_Name.External_Id_1") : null;
                                    InsertActivityProduct(id, ProductId(external)
                                        ?? throw new BadRequestException("Unknown product External_Id_1 " + external));
                                }
                            inserted[reference] = id;
                        }
                        else if ("Update".Equals(operation, StringComparison.OrdinalIgnoreCase))
                        {
                            if (!inserted.TryGetValue(reference, out id)) throw new BadRequestException("Unknown referenceId " + reference);
                            if (Str(payload, "Status") is string status) Exec("UPDATE Base_Activity SET Status = $v WHERE Id = $w", status, id);
                        }
                        else throw new BadRequestException("Unknown operation " + operation);
                        result.Add((reference, id));
                    }
                    Exec("COMMIT");
                    return result;
                }
                catch { Exec("ROLLBACK"); throw; }
            }
        }

        string InsertActivity(string type, string accountId, string ownerId, DateTime start, string status, Dictionary<string, string> extras)
        {
            long seq = (long)Scalar("SELECT COALESCE(MAX(Seq), 0) + 1 FROM Base_Activity");
            string id = $"ACV-{seq:D6}";
            using var cmd = db.CreateCommand();
            cmd.CommandText = @"INSERT INTO Base_Activity (Seq, Id, Name, Record_Type_Name, Account_Id, Owner_Id, Start_Date, Status,
  Source_Platform__c, Source_OS__c, Source_Device_Model__c, Mobile_App_Name__c, Mobile_App_Version__c)
  VALUES ($seq, $id, $name, $type, $account, $owner, $start, $status, $p1, $p2, $p3, $p4, $p5)";
            cmd.Parameters.AddWithValue("$seq", seq);
            cmd.Parameters.AddWithValue("$id", id);
            cmd.Parameters.AddWithValue("$name", $"ACT-{seq:D6}");
            cmd.Parameters.AddWithValue("$type", type);
            cmd.Parameters.AddWithValue("$account", accountId);
            cmd.Parameters.AddWithValue("$owner", ownerId);
            cmd.Parameters.AddWithValue("$start", IsoDate(start));
            cmd.Parameters.AddWithValue("$status", status);
            for (int i = 0; i < ActivityExtras.Length; i++)
                cmd.Parameters.AddWithValue("$p" + (i + 1), (object)extras.GetValueOrDefault(ActivityExtras[i]) ?? DBNull.Value);
            cmd.ExecuteNonQuery();
            return id;
        }

        void InsertActivityProduct(string activityId, string productId)
        {
            long seq = (long)Scalar("SELECT COALESCE(MAX(Seq), 0) + 1 FROM Base_Activity_Product");
            Exec("INSERT INTO Base_Activity_Product (Seq, Id, Activity_Id, Product_Id) VALUES ($seq, 'ACP-' || printf('%06d', $seq), $v, $w)",
                activityId, productId, seq);
        }

        string ProductId(string externalId) => (string)Scalar("SELECT Id FROM Base_Product WHERE External_Id_1 = $v", externalId);

        // Seed rows: each JSON object's properties are the table's columns.
        void InsertRows(string table, JsonElement rows)
        {
            foreach (var row in rows.EnumerateArray())
            {
                var props = row.EnumerateObject().ToList();
                if (props.Any(p => !Regex.IsMatch(p.Name, @"^\w+$"))) throw new InvalidDataException("Bad seed column in " + table);
                using var cmd = db.CreateCommand();
                cmd.CommandText = $"INSERT INTO {table} ({string.Join(", ", props.Select(p => p.Name))}) " +
                    $"VALUES ({string.Join(", ", props.Select((p, i) => "$c" + i))})";
                for (int i = 0; i < props.Count; i++)
                {
                    var v = props[i].Value;
                    cmd.Parameters.AddWithValue("$c" + i, v.ValueKind switch
                    {
                        JsonValueKind.String => v.GetString(),
                        JsonValueKind.Number => v.TryGetInt64(out long l) ? l : v.GetDouble(),
                        JsonValueKind.True => 1,
                        JsonValueKind.False => 0,
                        _ => DBNull.Value,
                    });
                }
                cmd.ExecuteNonQuery();
            }
        }

        // Small helpers: $v, $w and $seq are the optional parameters of Exec / Scalar.
        object Scalar(string sql, object v = null, object w = null)
        {
            using var cmd = Command(sql, v, w, null);
            var result = cmd.ExecuteScalar();
            return result is DBNull ? null : result;
        }

        void Exec(string sql, object v = null, object w = null, object seq = null)
        {
            using var cmd = Command(sql, v, w, seq);
            cmd.ExecuteNonQuery();
        }

        SqliteCommand Command(string sql, object v, object w, object seq)
        {
            var cmd = db.CreateCommand();
            cmd.CommandText = sql;
            if (sql.Contains("$v")) cmd.Parameters.AddWithValue("$v", v ?? DBNull.Value);
            if (sql.Contains("$w")) cmd.Parameters.AddWithValue("$w", w ?? DBNull.Value);
            if (sql.Contains("$seq")) cmd.Parameters.AddWithValue("$seq", seq ?? DBNull.Value);
            return cmd;
        }

        static string Str(JsonElement obj, string name) =>
            obj.ValueKind == JsonValueKind.Object && obj.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : null;

        static string IsoDate(DateTime utc) => utc.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'", CultureInfo.InvariantCulture);

        /// <summary>Metres along the great circle (haversine, earth radius 6371 km) from (lat, lng) to a "lng,lat" point.</summary>
        static double? GeoDistance(string point, double? lat, double? lng)
        {
            var parts = point?.Split(',');
            if (lat == null || lng == null || parts?.Length != 2
                || !double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out double pLng)
                || !double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double pLat)) return null;
            static double Rad(double d) => d * Math.PI / 180;
            double dLat = Rad(pLat - lat.Value), dLng = Rad(pLng - lng.Value);
            double h = Math.Pow(Math.Sin(dLat / 2), 2) + Math.Cos(Rad(lat.Value)) * Math.Cos(Rad(pLat)) * Math.Pow(Math.Sin(dLng / 2), 2);
            return Math.Round(2 * 6371000 * Math.Asin(Math.Min(1, Math.Sqrt(h))), 1);
        }

        /// <summary>True when every word of the text is a case- and accent-insensitive prefix of some word of the vector.</summary>
        static bool TextMatch(string vector, string text)
        {
            // A word is compared without its punctuation ("12.345.678/0001-90" -> "12345678000190"); the vector also
            // holds the pieces between punctuation ("12", "345", ...).
            static string Fold(string s) => new(s.Normalize(NormalizationForm.FormD)
                .Where(c => CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark).ToArray());
            static IEnumerable<string> Words(string s, bool pieces) => Fold(s ?? "").ToLowerInvariant()
                .Split((char[])null, StringSplitOptions.RemoveEmptyEntries)
                .SelectMany(w => (pieces ? Regex.Split(w, @"[^\p{L}\p{N}]+") : []).Append(Regex.Replace(w, @"[^\p{L}\p{N}]", "")))
                .Where(w => w.Length > 0);
            var vectorWords = Words(vector, true).ToList();
            return Words(text, false).All(t => vectorWords.Any(v => v.StartsWith(t, StringComparison.Ordinal)));
        }
    }
}
