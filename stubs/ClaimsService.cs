// Stands in for the remote claims service that MelvaZo reaches through Utility.callZephyrAPI
// (sign-in, password reset, chemist profile, patients, scripts, batches, statements, lists).
// Every reply is computed from data kept in memory, seeded from seed.json at start and changed
// by earlier calls; nothing is written back to the file. Only the keys issued at sign-in last: they
// are kept in sessions.json beside seed.json, so they stay valid after a restart, and any other key
// gets 401. Replies use the member names of the client's zephyrResponseDataList and
// ZephyrProfileResponse (src/zephyrData.cs).
// A password-reset code is printed on the console instead of being mailed.
// checkBatchRequirements rule: a script of the batch must be sent in on paper when it is a manual
// script (its dispenseScriptID starts with "manualSx") or its pharmAmount is 100 or more.
using System.Globalization;
using System.Security.Cryptography;
using System.Text.Json;

namespace MelvaZo.Stubs;

public static class ClaimsService
{
    public static WebApplication Create(string url, string seedPath)
    {
        var json = new JsonSerializerOptions(JsonSerializerDefaults.Web) { PropertyNamingPolicy = null };
        var data = JsonSerializer.Deserialize<Store>(File.ReadAllText(seedPath), json);
        string sessionsPath = Path.Combine(Path.GetDirectoryName(seedPath), "sessions.json");
        var sessions = File.Exists(sessionsPath) ? JsonSerializer.Deserialize<Dictionary<string, Session>>(File.ReadAllText(sessionsPath), json) : new Dictionary<string, Session>();
        var errors = new List<ErrorEntry>();
        string resetCode = null;
        var gate = new SemaphoreSlim(1, 1);
        var open = new[] { "/register/loginV112", "/register/passwordReset", "/register/tokenValidate" };

        var builder = WebApplication.CreateBuilder();
        builder.WebHost.UseUrls(url);
        builder.Logging.ClearProviders();
        builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);
        var app = builder.Build();

        // One request at a time, so the handlers below can change the data without locks. All but
        // the sign-in and reset calls need a bearer token that this service issued.
        app.Use(async (context, next) =>
        {
            await gate.WaitAsync();
            try
            {
                string path = context.Request.Path.Value?.TrimEnd('/') ?? "";
                string header = context.Request.Headers.Authorization.ToString();
                string token = header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? header.Substring(7).Trim() : "";
                if (!open.Contains(path, StringComparer.OrdinalIgnoreCase) && !sessions.ContainsKey(token))
                    context.Response.StatusCode = 401;
                else
                    await next();
            }
            finally
            {
                gate.Release();
            }
        });

        Patient Find(int claimID) => data.patients.FirstOrDefault(p => p.ClaimID == claimID);
        // Scripts as the lists show them, with their patient's current name.
        List<Script> Named(IEnumerable<Script> scripts) => scripts
            .Select(s => Find(s.ClaimID) is Patient p ? s with { FirstName = p.FirstName, LastName = p.LastName } : s)
            .ToList();

        app.MapPost("/register/loginV112", (Login body, HttpRequest request) =>
        {
            bool ok = string.Equals(body.ChemShortCode, data.chemist.ChemShortCode, StringComparison.OrdinalIgnoreCase)
                && body.chemistPassword == data.chemist.password;
            if (!ok) return Results.Json(new { Result = false });
            var session = new Session(NewKey(), NewKey(), request.Headers["deviceInfo"].ToString());
            string token = NewKey();
            sessions[token] = session;
            File.WriteAllText(sessionsPath, JsonSerializer.Serialize(sessions, json));
            return Results.Json(new { Result = true, token, session.refreshToken, session.validationToken });
        });

        app.MapPost("/register/passwordReset", (Reset body) =>
        {
            if (!string.Equals(body.email, data.chemist.email, StringComparison.OrdinalIgnoreCase))
                return Results.Json(new { Result = false });
            resetCode = RandomNumberGenerator.GetInt32(0, 1000000).ToString("D6", CultureInfo.InvariantCulture);
            Console.WriteLine("Claims service: password reset code for " + data.chemist.email + " is " + resetCode);
            return Results.Json(new { Result = true });
        });

        app.MapPost("/register/tokenValidate", (Reset body) =>
        {
            if (!string.Equals(body.email, data.chemist.email, StringComparison.OrdinalIgnoreCase))
                return Results.NotFound();
            if (resetCode == null || body.token != resetCode || string.IsNullOrEmpty(body.chemistPass))
                return Results.Json(new { Result = false });
            data.chemist.password = body.chemistPass;
            resetCode = null;
            return Results.Json(new { Result = true });
        });

        app.MapGet("/chemists/getChemistProfile", () =>
        {
            var c = data.chemist;
            return Results.Json(new { c.ServerName, c.zStoreKey, c.dispenseType, c.infoData, c.ChemShortCode, c.dbUserName, c.dbPass, c.dbTestPass });
        });

        app.MapPost("/chemists/updateChemistDispenseSettingsV113", (DispenseSettings body) =>
        {
            data.chemist.ServerName = body.ServerName;
            data.chemist.zStoreKey = body.zStoreKey;
            data.chemist.dispenseType = body.dispenseType;
            data.chemist.infoData = body.infoData;
            return Results.Json(new { Result = true });
        });

        app.MapGet("/lists/getDispenseSystems", () => Results.Json(new { Result = true, data.dispenseSystems }));

        app.MapGet("/lists/getZephyrPatientList", () => Results.Json(new { Result = true, data.patients }));

        app.MapGet("/lists/activePatientsToMatch", () => Results.Json(new
        {
            Result = true,
            patients = data.patients.Where(p => p.activeClaim && p.archive == 0 && string.IsNullOrEmpty(p.dispenseID)).ToList()
        }));

        app.MapGet("/lists/getPatientHistory/{claimID:int}", (int claimID) =>
            Results.Json(new { Result = Find(claimID) != null, scripts = Named(data.scripts.Where(s => s.ClaimID == claimID)) }));

        app.MapGet("/lists/getScriptsWithDispenseID/{claimID:int}", (int claimID) => Results.Json(new
        {
            Result = Find(claimID) != null,
            scripts = Named(data.scripts.Where(s => s.ClaimID == claimID && !string.IsNullOrEmpty(s.dispenseScriptID)))
        }));

        app.MapGet("/scripts/getManualScripts/{claimID:int}", (int claimID) => Results.Json(new
        {
            Result = Find(claimID) != null,
            scripts = data.manualScripts.Where(s => s.ClaimID == claimID && s.BatchID == null).ToList()
        }));

        // Every ticked script of a known patient becomes part of one new batch and of that
        // patient's history, unpaid; a kept manual script with the same dispenseScriptID is batched.
        app.MapPost("/scripts/addNewBatch", (Upload body) =>
        {
            int batchID = data.batches.Select(b => b.BatchID).DefaultIfEmpty(0).Max() + 1;
            var added = new List<Script>();
            foreach (var patient in body.patients ?? [])
            {
                int claimID = patient.ClaimID != 0 ? patient.ClaimID : patient.CustomerID;
                if (Find(claimID) == null) continue;
                foreach (var script in (patient.scripts ?? []).Where(s => s != null && s.claimItem))
                    added.Add(script with { ClaimID = claimID, FirstName = null, LastName = null, PaymentID = null, BatchID = batchID, StatementID = null });
            }
            if (added.Count == 0) return Results.Json(new { Result = false });
            data.batches.Add(new Batch(batchID, DateTime.Now.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture)));
            data.scripts.AddRange(added);
            foreach (var manual in data.manualScripts.Where(m => m.BatchID == null && added.Any(a => a.dispenseScriptID == m.dispenseScriptID)))
                manual.BatchID = batchID;
            return Results.Json(new { Result = true, newID = batchID });
        });

        app.MapGet("/scripts/checkBatchRequirements/{batchID:int}", (int batchID) => Results.Json(new
        {
            Result = true,
            scripts = Named(data.scripts.Where(s => s.BatchID == batchID
                && ((s.dispenseScriptID ?? "").StartsWith("manualSx", StringComparison.OrdinalIgnoreCase) || s.pharmAmount >= 100)))
        }));

        app.MapGet("/lists/getChemistBatches", () => Results.Json(new { Result = true, data.batches }));

        app.MapGet("/lists/getScriptsInBatch/{batchID:int}", (int batchID) =>
            Results.Json(new { Result = true, scripts = Named(data.scripts.Where(s => s.BatchID == batchID)) }));

        app.MapGet("/lists/getStatementList", () => Results.Json(new
        {
            Result = true,
            statements = data.statements.Select(st => new
            {
                st.StatementID,
                st.StatementDate,
                StatementTotal = Math.Round(data.scripts.Where(s => s.StatementID == st.StatementID).Sum(s => s.pharmAmount), 2)
            }).ToList()
        }));

        app.MapGet("/lists/getScriptsInStatement/{statementID:int}", (int statementID) =>
            Results.Json(new { Result = true, scripts = Named(data.scripts.Where(s => s.StatementID == statementID)) }));

        app.MapGet("/customers/getCustomerData/{claimID:int}", (int claimID) =>
        {
            var patient = Find(claimID);
            return Results.Json(new { Result = patient != null, patients = patient == null ? [] : new List<Patient> { patient } });
        });

        app.MapPost("/customers/updateCustomerV116", (Patient body) =>
        {
            var p = data.patients.FirstOrDefault(x => x.CustomerID == body.CustomerID);
            if (p != null)
            {
                (p.FirstName, p.LastName, p.dateOfBirth, p.custPhone) = (body.FirstName, body.LastName, body.dateOfBirth, body.custPhone);
                (p.Address, p.SuburbName, p.Postcode) = (body.Address, body.SuburbName, body.Postcode);
                (p.InsCompID, p.ClaimNumber, p.Designator, p.EmployerID) = (body.InsCompID, body.ClaimNumber, body.Designator, body.EmployerID);
                (p.DateOfInjury, p.Injury, p.ClaimManager, p.ClaimManagerEmail) = (body.DateOfInjury, body.Injury, body.ClaimManager, body.ClaimManagerEmail);
                (p.LawyerID, p.Comments) = (body.LawyerID, body.Comments);
            }
            return Results.Json(new { Result = p != null });
        });

        app.MapPost("/customers/updateCustomerDispenseID", (Patient body) =>
        {
            var p = data.patients.FirstOrDefault(x => x.CustomerID == body.CustomerID);
            if (p != null) p.dispenseID = body.dispenseID;
            return Results.Json(new { Result = p != null });
        });

        app.MapPost("/customers/deactivateCustomer/{claimID:int}", (int claimID) =>
        {
            var p = Find(claimID);
            if (p != null) p.activeClaim = false;
            return Results.Json(new { Result = p != null });
        });

        app.MapPost("/customers/updateCustomerInfo", (Patient body) =>
        {
            var linked = data.patients.Where(p => !string.IsNullOrEmpty(body.dispenseID) && p.dispenseID == body.dispenseID).ToList();
            foreach (var p in linked)
            {
                (p.FirstName, p.LastName, p.dateOfBirth, p.custPhone) = (body.FirstName, body.LastName, body.dateOfBirth, body.custPhone);
                (p.Address, p.SuburbName, p.Postcode) = (body.Address, body.SuburbName, body.Postcode);
            }
            return Results.Json(new { Result = linked.Count > 0 });
        });

        app.MapPost("/customers/addCustomer", (Patient body) =>
        {
            int id = data.patients.Select(p => p.CustomerID).DefaultIfEmpty(0).Max() + 1;
            data.patients.Add(body with { CustomerID = id, ClaimID = id, activeClaim = true, archive = 0 });
            return Results.Json(new { Result = true, newID = id });
        });

        app.MapGet("/comboData/InsComps", () => Results.Json(new { Result = true, data.inscomps }));
        app.MapGet("/comboData/EmployerData", () => Results.Json(new { Result = true, data.employers }));
        app.MapGet("/comboData/LawyerData", () => Results.Json(new { Result = true, data.lawyers }));

        app.MapGet("/items/manualItemSearch/{**text}", (string text) => Results.Json(new
        {
            Result = true,
            items = data.items.Where(i => (i.ItemName ?? "").Contains(text ?? "", StringComparison.OrdinalIgnoreCase)).ToList()
        }));

        app.MapPost("/errors/logError", (ErrorEntry body) =>
        {
            errors.Add(body);
            Console.WriteLine("Claims service: error logged: " + string.Join(" | ", body.message, body.detail, body.source, body.extra));
            return Results.Json(new { Result = true });
        });

        return app;
    }

    static string NewKey() => Convert.ToHexString(RandomNumberGenerator.GetBytes(32));

    record Session(string refreshToken, string validationToken, string deviceInfo);
    record Login(string ChemShortCode, string chemistPassword);
    record Reset(string email, string chemistPass, string token);
    record DispenseSettings(string ServerName, string zStoreKey, int? dispenseType, string infoData);
    record ErrorEntry(string message, string detail, string source, string extra);
    record Upload(List<UploadPatient> patients);
    record UploadPatient(int CustomerID, int ClaimID, List<Script> scripts);
    record DispenseSystem(int dispenseType, string dispenseName);
    record Item(int ItemID, string ItemName);
    record InsComp(int InsCompID, string InsCompName);
    record Employer(int EmployerID, string EmployerName);
    record Lawyer(int LawyerID, string LawyerName);
    record Batch(int BatchID, string BatchDate);
    record Statement(int StatementID, string StatementDate);

    class Store
    {
        public Chemist chemist { get; set; }
        public List<DispenseSystem> dispenseSystems { get; set; } = [];
        public List<Patient> patients { get; set; } = [];
        public List<Script> scripts { get; set; } = [];
        public List<Script> manualScripts { get; set; } = [];
        public List<Batch> batches { get; set; } = [];
        public List<Statement> statements { get; set; } = [];
        public List<Item> items { get; set; } = [];
        public List<InsComp> inscomps { get; set; } = [];
        public List<Employer> employers { get; set; } = [];
        public List<Lawyer> lawyers { get; set; } = [];
    }

    class Chemist
    {
        public string ChemShortCode { get; set; }
        public string password { get; set; }
        public string email { get; set; }
        public string ServerName { get; set; }
        public string zStoreKey { get; set; }
        public int? dispenseType { get; set; }
        public string infoData { get; set; }
        public string dbUserName { get; set; }
        public string dbPass { get; set; }
        public string dbTestPass { get; set; }
    }

    // The client's zephyrPatientData without its scripts, which the client can't read back.
    record Patient
    {
        public int CustomerID { get; set; }
        public int ClaimID { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Address { get; set; }
        public string SuburbName { get; set; }
        public string Postcode { get; set; }
        public string custPhone { get; set; }
        public string dateOfBirth { get; set; }
        public string dispenseID { get; set; }
        public bool activeClaim { get; set; }
        public int archive { get; set; }
        public int? InsCompID { get; set; }
        public string ClaimNumber { get; set; }
        public string Designator { get; set; }
        public int? EmployerID { get; set; }
        public string DateOfInjury { get; set; }
        public string Injury { get; set; }
        public string ClaimManager { get; set; }
        public string ClaimManagerEmail { get; set; }
        public int? LawyerID { get; set; }
        public string Comments { get; set; }
    }

    // The client's zephyrScriptData, plus the batch and statement the script is in.
    record Script
    {
        public bool isEnabled { get; set; }
        public bool claimItem { get; set; }
        public double pharmAmount { get; set; }
        public double costPrice { get; set; }
        public string dispenseScriptID { get; set; }
        public string dispenseItemID { get; set; }
        public string itemBarcode { get; set; }
        public string patientFirstName { get; set; }
        public string patientSurname { get; set; }
        public int ClaimID { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public int? PaymentID { get; set; }
        public string scriptNumber { get; set; }
        public int? ItemID { get; set; }
        public string ItemName { get; set; }
        public string txtItem { get; set; }
        public string DateDispensed { get; set; }
        public string prescribedDate { get; set; }
        public int? Qty { get; set; }
        public string prescriberName { get; set; }
        public string prescriberNo { get; set; }
        public int? BatchID { get; set; }
        public int? StatementID { get; set; }
    }
}
