// Stand-in for the regional health-record services, made for this project: who the user is
// (assistance, relations, demographic data, family doctor, contact data) and his consents.
using Newtonsoft.Json.Linq;

namespace HealthServer;

public static partial class Api
{
    public static void MapPatient(WebApplication app, Store s)
    {
        app.MapGet("/get_assistance/{cf}", (string cf) =>
        {
            lock (s.Lock)
            {
                var p = s.Patient(cf);
                var deps = p?.Dependants ?? new List<string>();
                bool servito = p?.Servito ?? false, tutore = deps.Count > 0;
                return Json(new JObject
                {
                    ["cf"] = cf.ToUpperInvariant(),
                    ["servito"] = servito,
                    ["tutore"] = tutore,
                    ["prenotazioneVisite"] = p?.PrenotazioneVisite ?? false,
                    ["mainTutelatiPrenotazioneVisite"] = deps.Any(d => s.Patient(d)?.PrenotazioneVisite == true),
                    ["messaggio"] = servito || tutore ? "" : p == null
                        ? $"Il codice fiscale {cf.ToUpperInvariant()} non risulta tra gli assistiti del Servizio Sanitario Regionale."
                        : "L'utente non risulta assistito dal Servizio Sanitario Regionale e non ha persone a carico.",
                });
            }
        });

        app.MapGet("/get_relations/{cf}", (string cf) =>
        {
            lock (s.Lock)
            {
                var p = s.Patient(cf);
                if (p == null) return Error(404, "unknown patient " + cf);
                var related = p.Dependants.Select(s.Patient).Where(d => d != null).Select(d => new JObject
                {
                    ["resourceType"] = "RelatedPerson",
                    ["id"] = d.Mpi,
                    ["identifier"] = new JArray(
                        new JObject { ["type"] = new JObject { ["coding"] = new JArray(new JObject { ["system"] = "http://hl7.org/fhir/v2/0203", ["code"] = "JPUBBFISC" }) }, ["value"] = d.Cf },
                        new JObject { ["type"] = new JObject { ["coding"] = new JArray(new JObject { ["system"] = "http://hl7.org/fhir/v2/0203", ["code"] = "MPI" }) }, ["value"] = d.Mpi }),
                    ["relationship"] = new JObject { ["text"] = "tutelato" },
                    ["name"] = new JArray(new JObject { ["family"] = d.Surname, ["given"] = new JArray(d.Name) }),
                });
                return Json(new JObject { ["resourceType"] = "Patient", ["id"] = p.Mpi, ["contained"] = new JArray(related) });
            }
        });

        app.MapGet("/rve18", (HttpRequest r) =>
        {
            lock (s.Lock)
            {
                // Only the text after the last '|' is kept, so the identifier system is dropped
                // and any system matches, whereas a FHIR token search on "system|value" must match
                // both the system and the value.
                var cf = IdentValue(Q(r, "identifier"));
                var p = s.Patient(cf);
                if (Deny(s, r, cf) is { } denied) return denied;
                var entries = new JArray();
                if (p != null) entries.Add(new JObject { ["fullurl"] = Base(r) + "/Patient/" + p.Mpi, ["resource"] = Documents.Patient(s, p) });
                return Json(new JObject { ["resourceType"] = "Bundle", ["type"] = "searchset", ["total"] = entries.Count, ["entry"] = entries });
            }
        });

        app.MapGet("/rve15", (HttpRequest r) =>
        {
            lock (s.Lock)
            {
                string crm = Q(r, "crm"), ulss = Q(r, "ulss");
                var found = s.Data.Physicians.Where(d => crm != null ? d.Crm == crm : ulss != null && d.Ulss == ulss).ToList();
                return Json(new JObject
                {
                    ["dati"] = new JArray(found.Select(d => new JObject { ["crm"] = d.Crm, ["nm"] = d.Name.ToUpperInvariant(), ["cn"] = d.Surname.ToUpperInvariant(), ["amb"] = d.Ambulatori })),
                    // The phone numbers of the first doctor's practices, as the renewal request reads them.
                    ["TelefonoAmbulatorio"] = new JArray(found.Take(1).SelectMany(d => d.Ambulatori.Select(a => a["tel"]))),
                });
            }
        });

        app.MapGet("/rve122", (HttpRequest r) =>
        {
            lock (s.Lock)
            {
                // As in /rve18, the system part of the identifier is dropped and the remaining
                // value is looked up as an MPI.
                var p = s.PatientByMpi(IdentValue(Q(r, "identifier")));
                if (p == null) return Error(404, "unknown patient");
                return Deny(s, r, p.Cf) ?? Json(new JObject { ["mail"] = p.Email ?? "", ["cel"] = p.Mobile ?? "" });
            }
        });

        // Contact data (and, when given, the consents c1, c2, c3) of the user or of the "cf" he acts for.
        app.MapGet("/cud/set_consents", (HttpRequest r) =>
        {
            lock (s.Lock)
            {
                var cf = Q(r, "cf") ?? User(s, r);
                if (Deny(s, r, cf) is { } denied) return denied;
                var p = s.Patient(cf);
                if (p == null) return Error(404, "unknown patient");
                if (!string.IsNullOrWhiteSpace(Q(r, "email"))) p.Email = Q(r, "email").Trim();
                if (!string.IsNullOrWhiteSpace(Q(r, "tel"))) p.Mobile = Q(r, "tel").Trim();
                SetConsents(p, Q(r, "c1"), Q(r, "c2"), Q(r, "c3"));
                return Json(new JObject { ["esito"] = "OK", ["mail"] = p.Email, ["cel"] = p.Mobile });
            }
        });

        // The consent message of BackendManager.SetConsensi: consentParameters C1..C3 for sourceSubjectId.
        app.MapPost("/post_consensi", async (HttpRequest r) =>
        {
            var body = await Body(r) as JObject;
            if (body == null) return Error(400, "JSON body expected");
            lock (s.Lock)
            {
                var cf = ((string)body["sourceSubjectId"] ?? "").Split('^')[0];
                if (Deny(s, r, cf) is { } denied) return denied;
                var p = s.Patient(cf);
                if (p == null) return Error(404, "unknown patient");
                string V(string c) => (string)body["consentParameters"]?.FirstOrDefault(x => (string)x["code"] == c)?["value"];
                SetConsents(p, V("C1"), V("C2"), V("C3"));
                if (!string.IsNullOrWhiteSpace((string)body["requestorEmail"])) p.Email = (string)body["requestorEmail"];
                if (!string.IsNullOrWhiteSpace((string)body["requestorTelephone"])) p.Mobile = (string)body["requestorTelephone"];
                return Json(new JObject
                {
                    ["idTransazione"] = body["idTransazione"], ["esito"] = "OK",
                    ["risposta"] = new JObject { ["esito"] = "OK", ["c1"] = p.Consents.C1, ["c2"] = p.Consents.C2, ["c3"] = p.Consents.C3 },
                });
            }
        });
    }

    static void SetConsents(Patient p, string c1, string c2, string c3)
    {
        bool changed = false;
        void Set(string v, ref bool field) { if (bool.TryParse(v, out var b) && b != field) { field = b; changed = true; } }
        Set(c1, ref p.Consents.C1);
        Set(c2, ref p.Consents.C2);
        Set(c3, ref p.Consents.C3);
        if (changed) p.Consents.At = Store.Iso(DateTime.Now);
    }
}
