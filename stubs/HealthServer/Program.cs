// Stand-in for the regional health-record services and the sign-in service that the JalriZa app
// calls, made for this project: every answer is computed from the JSON data file given on the
// command line and from the request; changes (bookings, consents, passwords, ...) stay in memory.
//   dotnet run --project stubs/HealthServer -- --urls http://127.0.0.1:5080 stubs/HealthServer/sample-data.json
// Options: --key=<pem> (private key of the app's fse.cer), --callback=<url> (default sign-in callback).
using System.Security.Cryptography;
using System.Text;
using HealthServer;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

string dataPath = null, keyPath = null, callback = null;
var webArgs = new List<string>();
for (int i = 0; i < args.Length; i++)
{
    var a = args[i];
    if (a.StartsWith("--key=")) keyPath = a[6..];
    else if (a.StartsWith("--callback=")) callback = a[11..];
    else if (a.StartsWith("--"))
    {
        webArgs.Add(a);
        if (!a.Contains('=') && i + 1 < args.Length) webArgs.Add(args[++i]);
    }
    else dataPath ??= a;
}
dataPath ??= Path.Combine(AppContext.BaseDirectory, "sample-data.json");
// A relative path is looked up from the current directory and from its parents.
for (var dir = Directory.GetCurrentDirectory(); !File.Exists(dataPath) && !Path.IsPathRooted(dataPath) && dir != null; dir = Path.GetDirectoryName(dir))
    if (File.Exists(Path.Combine(dir, dataPath))) dataPath = Path.Combine(dir, dataPath);
var store = Store.Load(dataPath);
if (callback != null) store.Data.Oidc.CallbackUrl = callback;
keyPath ??= new[] { Path.Combine(Path.GetDirectoryName(Path.GetFullPath(dataPath)), "fse-key.pem"), Path.Combine(AppContext.BaseDirectory, "fse-key.pem") }.FirstOrDefault(File.Exists);
RSA key = null;
if (keyPath != null && File.Exists(keyPath)) { key = RSA.Create(); key.ImportFromPem(File.ReadAllText(keyPath)); }

var builder = WebApplication.CreateBuilder(webArgs.ToArray());
builder.Logging.SetMinimumLevel(LogLevel.Warning);
var app = builder.Build();
app.Use(async (ctx, next) =>
{
    await next();
    Console.WriteLine($"{DateTime.Now:HH:mm:ss} {ctx.Request.Method} {ctx.Request.Path} -> {ctx.Response.StatusCode}");
});
Api.MapAccounts(app, store);
Api.MapPatient(app, store);
Api.MapRecords(app, store, key);
Api.MapBooking(app, store);
Api.MapPages(app, store);
Console.WriteLine($"HealthServer: {store.Data.Patients.Count} patients, {store.Data.Prescriptions.Count} drug and {store.Data.VisitPrescriptions.Count} visit prescriptions from {dataPath}; key {(key == null ? "missing" : keyPath)}");
app.Run();

namespace HealthServer
{
    public static partial class Api
    {
        public static IResult Json(JToken t, int status = 200) => Results.Text(t.ToString(Formatting.None), "application/json", Encoding.UTF8, status);
        public static IResult Error(int status, string message) => Json(new JObject { ["error"] = message }, status);

        public static JToken Parse(string s)
        {
            using var r = new JsonTextReader(new StringReader(s)) { DateParseHandling = DateParseHandling.None };
            return JToken.ReadFrom(r);
        }

        public static async Task<JToken> Body(HttpRequest r)
        {
            try { return Parse(await new StreamReader(r.Body).ReadToEndAsync()); }
            catch (JsonException) { return null; }
        }

        public static string Base(HttpRequest r) => $"{r.Scheme}://{r.Host}";
        public static string Q(HttpRequest r, string name) => r.Query[name].FirstOrDefault();
        /// <summary>The value of "system|value" (the '|' may come escaped as %7C, already decoded here).</summary>
        public static string IdentValue(string s) => s == null ? null : s[(s.LastIndexOf('|') + 1)..].Trim();

        /// <summary>The CF the request's "IHE-SAML token" header was issued to, or null.</summary>
        public static string User(Store s, HttpRequest r)
        {
            var h = r.Headers.Authorization.ToString();
            if (!h.StartsWith("IHE-SAML ", StringComparison.OrdinalIgnoreCase)) return null;
            // The header value is used only as a key into the in-memory token table and is never
            // parsed or verified as a SAML assertion, whereas an IHE XUA token is a signed SAML
            // assertion.
            return s.Tokens.TryGetValue(h[9..].Trim(), out var cf) ? cf : null;
        }

        /// <summary>Null when the request's token may act for cf; otherwise 401 or 403.</summary>
        public static IResult Deny(Store s, HttpRequest r, string cf)
        {
            var user = User(s, r);
            if (user == null) return Error(401, "missing or unknown IHE-SAML token");
            return s.Allowed(user, cf) ? null : Error(403, $"{user} may not act for {cf}");
        }

        // ---------- versions, notices, FAQ, login (RVE1A), device registrations ----------

        public static void MapAccounts(WebApplication app, Store s)
        {
            app.MapGet("/check_version", () => { lock (s.Lock) return Json(s.Data.AppVersions); });
            app.MapGet("/demo_version", (HttpRequest r) =>
            {
                lock (s.Lock)
                {
                    var os = Q(r, "os") ?? "";
                    var entry = s.Data.DemoVersions.FirstOrDefault(d => string.Equals((string)d["os"], os, StringComparison.OrdinalIgnoreCase));
                    return entry == null ? Error(404, "no demo version for " + os) : Json(new JObject { ["os"] = entry["os"], ["versione"] = entry["versione"] });
                }
            });
            // Links of the notices to this server's pages ("/page##Title") are given with its address.
            app.MapGet("/segnalazioni", (HttpRequest r) =>
            {
                lock (s.Lock)
                    return Json(new JArray(s.Data.Notices.Where(n => (bool?)n["visibile"] != false).Select(n =>
                    {
                        var notice = (JObject)n.DeepClone();
                        notice["Testo"] = ((string)notice["Testo"])?.Replace("href=\"/", "href=\"" + Base(r) + "/");
                        return notice;
                    })));
            });
            app.MapGet("/faq", () => { lock (s.Lock) return Json(s.Data.Faq); });

            app.MapGet("/rve1a", (HttpRequest r) =>
            {
                lock (s.Lock)
                {
                    static JObject Answer(string esito, string code, string text, string token = null, string otl = null) =>
                        new() { ["esito"] = esito, ["codiceEsito"] = code, ["descrizioneEsito"] = text, ["token"] = token, ["otl"] = otl };
                    var cf = (Q(r, "username") ?? "").Trim().ToUpperInvariant();
                    var acc = s.Account(cf);
                    if (Q(r, "grant_type") != "password" || acc == null) return Json(Answer("KO", "ERR_00054", "Utente non riconosciuto"));
                    if (acc.Failures >= 5) return Json(Answer("KO", "ERR_00064", "Troppi tentativi errati: utenza bloccata, recuperare la password"));
                    if (Q(r, "password") != acc.Password)
                    {
                        acc.Failures++;
                        return Json(acc.Failures >= 5 ? Answer("KO", "ERR_00064", "Troppi tentativi errati: utenza bloccata, recuperare la password")
                                                      : Answer("KO", "ERR_00063", "Credenziali non valide"));
                    }
                    acc.Failures = 0;
                    if (acc.Expired)
                    {
                        var otl = Store.NewToken();
                        s.Otl[otl] = acc.Cf;
                        return Json(Answer("KO", "ERR_00056", "Password scaduta", null, Base(r) + "/change_password?otl=" + otl));
                    }
                    return Json(Answer("OK", "OK", "Autenticazione avvenuta", s.IssueToken(acc.Cf)));
                }
            });

            app.MapPost("/register_device", async (HttpRequest r) => await RegisterDevice(s, r, false));
            app.MapPut("/register_device", async (HttpRequest r) => await RegisterDevice(s, r, true));
            app.MapDelete("/register_device/{sha}/{**token}", (string sha, string token) =>
            {
                lock (s.Lock)
                    return s.Devices.Remove(sha.ToLowerInvariant() + "|" + token, out var reg) ? Json(reg) : Error(404, "device not registered");
            });
            app.MapGet("/register_notifications", (HttpRequest r) => Notifications(s, r, true));
            app.MapGet("/unregister_notifications", (HttpRequest r) => Notifications(s, r, false));
        }

        static async Task<IResult> RegisterDevice(Store s, HttpRequest r, bool update)
        {
            var body = await Body(r) as JObject;
            var mpi = ((string)body?["mpi"])?.ToLowerInvariant();
            var token = (string)body?["token"];
            if (string.IsNullOrEmpty(mpi) || string.IsNullOrEmpty(token)) return Error(400, "token and mpi are required");
            lock (s.Lock)
            {
                if (!s.Data.Patients.Any(p => Store.Sha256Hex(p.Mpi) == mpi)) return Error(400, "unknown patient");
                var id = mpi + "|" + token;
                var exists = s.Devices.TryGetValue(id, out var old);
                if (exists && !update) return Error(409, "device already registered");
                var reg = new JObject
                {
                    ["token"] = token, ["mpi"] = mpi, ["tutelati"] = body["tutelati"] ?? new JArray(),
                    ["applicationEndpoint"] = old?["applicationEndpoint"] ?? "arn:stand-in:endpoint/" + (++s.Seq),
                    ["deviceType"] = body["deviceType"], ["appVersion"] = body["appVersion"],
                };
                s.Devices[id] = reg;
                return Json(reg, exists ? 200 : 201);
            }
        }

        static IResult Notifications(Store s, HttpRequest r, bool register)
        {
            lock (s.Lock)
            {
                var p = s.PatientByMpi(Q(r, "mpi"));
                if (p == null) return Error(404, "unknown mpi");
                if (Deny(s, r, p.Cf) is { } denied) return denied;
                var id = p.Mpi + "|" + (Q(r, "device") ?? "AND");
                var changed = register ? s.Notifications.Add(id) : s.Notifications.Remove(id);
                return Json(new JObject { ["esito"] = "OK", ["mpi"] = p.Mpi, ["registrato"] = s.Notifications.Contains(id), ["modificato"] = changed });
            }
        }
    }
}
