// Stand-in for the regional account pages (password reset and change, contact data) and for the
// sign-in service (OpenID Connect: /oidc/auth, /oidc/token, /oidc/me), made for this project.
// The sign-in page simply lists the data file's users; following a link signs that user in.
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;

namespace HealthServer;

public static partial class Api
{
    static IResult Page(string title, string body, int status = 200) => Results.Text(
        $"<!DOCTYPE html><html lang=\"it\"><head><meta charset=\"utf-8\"><meta name=\"viewport\" content=\"width=device-width\"><title>{H(title)}</title>" +
        "<style>body{font-family:sans-serif;margin:1.5em}input{display:block;margin:.3em 0 1em;padding:.4em;width:100%;max-width:24em}li{margin:.6em 0}</style></head>" +
        $"<body><h1>{H(title)}</h1>{body}</body></html>", "text/html", Encoding.UTF8, status);

    static string H(string s) => WebUtility.HtmlEncode(s ?? "");
    static string Hidden(string name, string value) => value == null ? "" : $"<input type=\"hidden\" name=\"{name}\" value=\"{H(value)}\">";

    /// <summary>Request values from the query or, for a POST form, from the form.</summary>
    static async Task<Func<string, string>> Fields(HttpRequest r)
    {
        var form = r.HasFormContentType ? await r.ReadFormAsync() : null;
        return name => form?[name].FirstOrDefault() ?? r.Query[name].FirstOrDefault();
    }

    /// <summary>The app sends either the password or, from its store, Base64(SHA-256(password)).</summary>
    static bool PasswordMatches(Account a, string given) =>
        given != null && (given == a.Password || given.Replace(' ', '+') == Store.Sha256B64(a.Password));

    /// <summary>The account a page may change: by one-time link (otl) or by username and password.</summary>
    static Account PageAccount(Store s, Func<string, string> f)
    {
        if (f("otl") is { } otl) return s.Otl.TryGetValue(otl, out var cf) ? s.Account(cf) : null;
        var acc = s.Account(f("username"));
        return acc != null && PasswordMatches(acc, f("password")) ? acc : null;
    }

    public static void MapPages(WebApplication app, Store s)
    {
        app.MapMethods("/reset_password", new[] { "GET", "POST" }, async (HttpRequest r) =>
        {
            var f = await Fields(r);
            string cf = f("cf"), email = f("email");
            const string form = "<form method=\"post\" action=\"/reset_password\"><label>Codice fiscale<input name=\"cf\"></label>" +
                "<label>E-mail registrata<input name=\"email\" type=\"email\"></label><button type=\"submit\">Invia</button></form>";
            if (cf == null) return Page("Recupero password", "<p>Inserisci il codice fiscale e l'indirizzo e-mail registrato: riceverai una password temporanea.</p>" + form);
            lock (s.Lock)
            {
                var acc = s.Account(cf.Trim());
                var p = s.Patient(cf.Trim());
                if (acc == null || p?.Email == null || !string.Equals(p.Email, email?.Trim(), StringComparison.OrdinalIgnoreCase))
                    return Page("Recupero password", "<p class=\"error\">Codice fiscale o e-mail non corrispondono a un'utenza registrata.</p>" + form, 400);
                // This stub sends no e-mail, unlike what the page below tells the user. The
                // temporary password is written to the console and shown on the page itself. The
                // account is marked expired and its failure count is cleared, so the next sign-in
                // with that password is expected to go through the change-password page.
                acc.Password = "Tmp-" + Random.Shared.Next(100000, 999999);
                acc.Expired = true;
                acc.Failures = 0;
                Console.WriteLine($"reset_password: temporary password for {acc.Cf} is {acc.Password}");
                return Page("Recupero password", $"<p>Abbiamo inviato una password temporanea a {H(p.Email)}: al primo accesso ti sarà chiesto di cambiarla.</p>" +
                    $"<p><small>(Servizio di prova: la password temporanea è <code id=\"temp\">{H(acc.Password)}</code>.)</small></p>");
            }
        });

        app.MapMethods("/change_password", new[] { "GET", "POST" }, async (HttpRequest r) =>
        {
            var f = await Fields(r);
            lock (s.Lock)
            {
                var acc = PageAccount(s, f);
                if (acc == null) return Page("Cambio password", "<p class=\"error\">Collegamento non valido o scaduto.</p>", 403);
                string pw = f("new_password"), again = f("confirm_password") ?? pw;
                var form = $"<form method=\"post\" action=\"/change_password\">{Hidden("otl", f("otl"))}{Hidden("username", f("username"))}{Hidden("password", f("password"))}" +
                    "<label>Nuova password (almeno 8 caratteri)<input name=\"new_password\" type=\"password\"></label>" +
                    "<label>Conferma la nuova password<input name=\"confirm_password\" type=\"password\"></label><button type=\"submit\">Cambia password</button></form>";
                var intro = $"<p>Utente {H(acc.Cf)}{(acc.Expired ? ": la password è scaduta, scegline una nuova." : "")}</p>";
                if (pw == null) return Page("Cambio password", intro + form);
                string problem = pw.Length < 8 ? "La password deve avere almeno 8 caratteri." : pw != again ? "Le due password non coincidono." :
                    pw == acc.Password ? "La nuova password deve essere diversa dalla precedente." : null;
                if (problem != null) return Page("Cambio password", intro + $"<p class=\"error\">{problem}</p>" + form, 400);
                acc.Password = pw;
                acc.Expired = false;
                acc.Failures = 0;
                if (f("otl") != null) s.Otl.Remove(f("otl"));
                return Page("Cambio password", "<p id=\"done\">Password modificata. Accedi di nuovo con la nuova password.</p>");
            }
        });

        app.MapMethods("/change_data", new[] { "GET", "POST" }, async (HttpRequest r) =>
        {
            var f = await Fields(r);
            lock (s.Lock)
            {
                var acc = PageAccount(s, f);
                var p = acc == null ? null : s.Patient(acc.Cf);
                if (p == null) return Page("Dati di contatto", "<p class=\"error\">Collegamento non valido.</p>", 403);
                bool saving = r.Method == "POST" || f("email") != null || f("mobile") != null;
                if (saving)
                {
                    if (f("email") is { } e && e.Trim() != "") p.Email = e.Trim();
                    if (f("mobile") is { } m && m.Trim() != "") p.Mobile = m.Trim();
                }
                return Page("Dati di contatto", (saving ? "<p id=\"done\">Dati salvati.</p>" : "") +
                    $"<form method=\"post\" action=\"/change_data\">{Hidden("username", f("username"))}{Hidden("password", f("password"))}" +
                    $"<label>E-mail<input name=\"email\" type=\"email\" value=\"{H(p.Email)}\"></label>" +
                    $"<label>Cellulare<input name=\"mobile\" value=\"{H(p.Mobile)}\"></label><button type=\"submit\">Salva</button></form>");
            }
        });

        // ---------- sign-in service ----------

        app.MapGet("/oidc/auth", (HttpRequest r) =>
        {
            lock (s.Lock)
            {
                var o = s.Data.Oidc;
                if (Q(r, "client_id") != o.ClientKey) return Page("Accesso", "<p class=\"error\">Applicazione non riconosciuta.</p>", 400);
                var callback = Q(r, "redirect_uri") ?? o.CallbackUrl;
                if (callback.StartsWith("/")) callback = $"{r.Scheme}://{r.Host}{callback}";
                foreach (var old in s.Codes.Where(c => c.Value.Until < DateTime.Now).Select(c => c.Key).ToList()) s.Codes.Remove(old);
                var links = new StringBuilder("<ul>");
                foreach (var acc in s.Data.Accounts)
                {
                    var p = s.Patient(acc.Cf);
                    var code = Store.NewToken();
                    s.Codes[code] = (acc.Cf, DateTime.Now.AddMinutes(10));
                    var url = $"{callback}{(callback.Contains('?') ? '&' : '?')}code={code}&state={Uri.EscapeDataString(Q(r, "state") ?? "")}&session_state=x";
                    links.Append($"<li><a href=\"{H(url)}\">{H(p?.Name)} {H(p?.Surname)} ({H(acc.Cf)})</a></li>");
                }
                return Page("Accesso con SPID / CIE (servizio di prova)", "<p>Scegli l'utente con cui entrare:</p>" + links + "</ul>");
            }
        });

        app.MapPost("/oidc/token", async (HttpRequest r) =>
        {
            var f = await Fields(r);
            lock (s.Lock)
            {
                var basic = r.Headers.Authorization.ToString();
                var expected = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(s.Data.Oidc.ClientKey + ":" + s.Data.Oidc.ClientSecret));
                if (basic != expected) return Json(new JObject { ["error"] = "invalid_client" }, 401);
                if (f("grant_type") != "authorization_code" || f("code") is not { } code || !s.Codes.Remove(code, out var grant) || grant.Until < DateTime.Now)
                    return Json(new JObject { ["error"] = "invalid_grant" }, 400);
                var access = Store.NewToken();
                s.AccessTokens[access] = grant.Cf;
                static string B64(JObject o) => Convert.ToBase64String(Encoding.UTF8.GetBytes(o.ToString(Newtonsoft.Json.Formatting.None))).TrimEnd('=').Replace('+', '-').Replace('/', '_');
                var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                var idToken = B64(new JObject { ["alg"] = "none", ["typ"] = "JWT" }) + "." +
                    B64(new JObject { ["iss"] = Base(r) + "/oidc", ["sub"] = "spid|" + grant.Cf, ["aud"] = s.Data.Oidc.ClientKey, ["iat"] = now, ["exp"] = now + 3600, ["nickname"] = "TINIT-" + grant.Cf }) + ".";
                return Json(new JObject { ["id_token"] = idToken, ["scope"] = "openid", ["access_token"] = access, ["token_type"] = "Bearer", ["expires_in"] = 3600 });
            }
        });

        app.MapGet("/oidc/me", (HttpRequest r) =>
        {
            lock (s.Lock)
            {
                var h = r.Headers.Authorization.ToString();
                if (!h.StartsWith("Bearer ") || !s.AccessTokens.TryGetValue(h[7..].Trim(), out var cf)) return Json(new JObject { ["error"] = "invalid_token" }, 401);
                var p = s.Patient(cf);
                // The app sends Base64(UTF-8(access_token claim)) as its IHE-SAML token: both forms are valid.
                var claim = Store.NewToken();
                s.Tokens[claim] = cf;
                s.Tokens[Convert.ToBase64String(Encoding.UTF8.GetBytes(claim))] = cf;
                const string ns = "http://jaltaria.com/";
                return Json(new JObject
                {
                    ["sub"] = "spid|" + cf, ["nickname"] = "TINIT-" + cf, ["email"] = p?.Email, ["family_name"] = p?.Surname, ["name"] = p?.Name,
                    [ns + "fullname"] = $"{p?.Name} {p?.Surname}".Trim(), [ns + "phone"] = p?.Mobile, [ns + "mobile"] = p?.Mobile,
                    [ns + "gender"] = p?.Gender == "female" ? "F" : "M", [ns + "date_of_birth"] = p?.BirthDate, [ns + "place_of_birth"] = p?.BirthPlace,
                    [ns + "access_token"] = claim, [ns + "refresh_token"] = Store.NewToken(), [ns + "expires_in"] = 3600, [ns + "access_provider_key"] = "spid",
                });
            }
        });
    }
}
