// Stands in for the zDispense REST server that src/zDispenseAPI.cs calls at http://<server>:8800/Api/
// (login, clients, scripts and stock prices). Every reply is computed from dispense.json, which
// also holds the DispenseData classes below that MinfosServer.cs shares.
using System.Collections.Concurrent;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace MelvaZo.Stubs;

public static class ZDispenseServer
{
    public static WebApplication Create(string url, string seedPath)
    {
        var data = DispenseData.Load(seedPath);
        var tokens = new ConcurrentDictionary<string, bool>();
        var json = new JsonSerializerOptions { PropertyNamingPolicy = null };

        var builder = WebApplication.CreateBuilder();
        builder.WebHost.UseUrls(url);
        builder.Logging.ClearProviders();
        var app = builder.Build();

        // Everything but the login needs a bearer token that this instance issued.
        app.Use(async (context, next) =>
        {
            if (!context.Request.Path.Equals("/Api/Login/user", StringComparison.OrdinalIgnoreCase))
            {
                string header = context.Request.Headers.Authorization.ToString();
                string token = header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? header.Substring(7).Trim() : "";
                if (token.Length == 0 || !tokens.ContainsKey(token))
                {
                    context.Response.StatusCode = 401;
                    return;
                }
            }
            await next();
        });

        // The password is the uppercase hex SHA-256 of (UTC date ddMMyyyy + store key) followed by
        // the live or test password.
        app.MapPost("/Api/Login/user", (HttpRequest request) =>
        {
            string userName = request.Query["Username"].ToString();
            string password = request.Query["Password"].ToString();
            string prefix = Sha256Hex(DateTime.UtcNow.ToString("ddMMyyyy", CultureInfo.InvariantCulture) + data.Login.StoreKey);
            bool ok = userName == data.Login.UserName
                && (password == prefix + data.Login.Password || password == prefix + data.Login.TestPassword);
            if (!ok) return Results.StatusCode(401);
            string token = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
            tokens[token] = true;
            return Results.Json(new { token }, json);
        });

        app.MapGet("/Api/Client", (HttpRequest request) =>
        {
            var ids = request.Query["ids"].ToString().Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            var found = data.Customers.Where(c => ids.Contains(c.Code.ToString(CultureInfo.InvariantCulture)));
            return Results.Json(found.Select(ToClient).ToList(), json);
        });

        app.MapGet("/Api/Client/Query", (HttpRequest request) =>
        {
            string keyword = request.Query["Keyword"].ToString().Trim();
            var found = data.Customers.Where(c => c.LastName.StartsWith(keyword, StringComparison.OrdinalIgnoreCase));
            return Results.Json(found.Select(ToClient).ToList(), json);
        });

        app.MapGet("/Api/Script/Query", (HttpRequest request) =>
        {
            string patient = request.Query["PatientID"].ToString().Trim();
            if (patient.Length == 0
                || !DispenseData.TryParseUtc(request.Query["DispensedDateFrom"].ToString(), out DateTime from)
                || !TryFlag(request, "isOwing", out bool? owing)
                || !TryFlag(request, "isDeferred", out bool? deferred)
                || !TryFlag(request, "Active", out bool? active))
            {
                return Results.StatusCode(400);
            }
            var found = data.Scripts.Where(s => s.CustomerCode.ToString(CultureInfo.InvariantCulture) == patient && s.DispensedDate > from
                && (owing == null || s.IsOwing == owing)
                && (deferred == null || s.IsDeferred == deferred)
                && (active != true || !s.IsDeleted));
            return Results.Json(found.Select(s => new
            {
                dispenseScriptID = s.Code.ToString(CultureInfo.InvariantCulture),
                dispenseItemID = s.DrugCode,
                itemBarcode = s.Apn,
                scriptNumber = s.ScriptNumber,
                ItemName = s.DrugName,
                DateDispensed = s.DispensedDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
                Qty = s.Quantity,
                pharmAmount = s.Price,
                isOwing = s.IsOwing,
                isDeferred = s.IsDeferred,
            }).ToList(), json);
        });

        app.MapGet("/Api/Stock/CostAndPrice", (HttpRequest request) =>
        {
            var apns = request.Query["apns"].Select(a => a?.Trim()).ToList();
            var found = data.Stock.Where(s => apns.Contains(s.Apn));
            return Results.Json(found.Select(s => new { id = s.DrugCode, apn = s.Apn, lastInvCostEx = s.LastInvCostEx, gstAmount = s.GstAmount }).ToList(), json);
        });

        return app;
    }

    static object ToClient(DispenseData.Customer c) => new
    {
        id = c.Code.ToString(CultureInfo.InvariantCulture),
        FirstName = c.FirstName,
        LastName = c.LastName,
        Address = c.Street,
        homeAddress = c.Street,
        SuburbName = c.Town,
        homePostCode = c.Postcode,
        DateOfBirth = c.DateOfBirth,
        custPhone = c.Phone,
    };

    // An absent or empty flag means "either"; anything but true/false is a bad request.
    static bool TryFlag(HttpRequest request, string name, out bool? value)
    {
        string text = request.Query[name].ToString();
        value = null;
        if (text.Length == 0) return true;
        if (!bool.TryParse(text, out bool parsed)) return false;
        value = parsed;
        return true;
    }

    static string Sha256Hex(string text) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(text)));
}

/// <summary>
/// The contents of dispense.json, shared by the zDispense and minfos stand-ins.
/// </summary>
public sealed class DispenseData
{
    public LoginData Login { get; set; }
    public List<Customer> Customers { get; set; } = new();
    public List<Prescriber> Prescribers { get; set; } = new();
    public List<StockItem> Stock { get; set; } = new();
    public List<Script> Scripts { get; set; } = new();

    public sealed class LoginData
    {
        public string UserName { get; set; }
        public string Password { get; set; }
        public string TestPassword { get; set; }
        public string StoreKey { get; set; }
    }

    public sealed class Customer
    {
        public int Code { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Street { get; set; }
        public string Town { get; set; }
        public string Postcode { get; set; }
        public string DateOfBirth { get; set; }
        public string Phone { get; set; }
    }

    public sealed class Prescriber
    {
        public int Code { get; set; }
        public string FullName { get; set; }
        public string PrescriberNumber { get; set; }
    }

    public sealed class StockItem
    {
        public string DrugCode { get; set; }
        public string Apn { get; set; }
        public double LastInvCostEx { get; set; }
        public double GstAmount { get; set; }
    }

    public sealed class Script
    {
        public int Code { get; set; }
        public int CustomerCode { get; set; }
        public string ScriptNumber { get; set; }
        /// <summary>Read as UTC (the file's dates carry no zone).</summary>
        public DateTime DispensedDate { get; set; }
        public bool IsDeferred { get; set; }
        public bool IsDeleted { get; set; }
        public bool IsOwing { get; set; }
        public int? PrescriberCode { get; set; }
        public string DrugCode { get; set; }
        public string Apn { get; set; }
        public string DrugName { get; set; }
        public int Quantity { get; set; }
        public double Price { get; set; }
    }

    public static DispenseData Load(string path)
    {
        var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
        return JsonSerializer.Deserialize<DispenseData>(File.ReadAllText(path), options);
    }

    /// <summary>
    /// Parses an ISO 8601 date-time such as 2026-06-01T00:00:00Z to UTC; one without a zone counts as UTC.
    /// </summary>
    public static bool TryParseUtc(string text, out DateTime value)
    {
        return DateTime.TryParse(text, CultureInfo.InvariantCulture,
            DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out value);
    }
}
