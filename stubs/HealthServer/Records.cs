// Stand-in for the regional health-record services, made for this project: the document registry
// (ITI-67), the documents themselves (CDA, certificates as PDF), the drug catalogue (RVE10) and the
// printable prescription (RVE21).
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;
using static HealthServer.Documents;

namespace HealthServer;

public static partial class Api
{
    static readonly Dictionary<string, string> ConsentTypes = new()
    {
        ["Consenso FSEr"] = "1", ["Consenso Consultazione"] = "2", ["Consenso Alimentazione Pregresso FSEr"] = "13",
    };

    /// <summary>"gt2024-05-01T10:00" / "lt…": the app sends Italian summer time (UTC+2) without offset.</summary>
    static DateTime? Bound(HttpRequest r, string op)
    {
        var v = r.Query["indexed"].FirstOrDefault(x => x != null && x.StartsWith(op))?[2..];
        if (v == null) return null;
        if (v.Length == 16) v += ":00+02:00";
        return DateTimeOffset.TryParse(v, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out var t) ? t.LocalDateTime : null;
    }

    public static void MapRecords(WebApplication app, Store s, RSA key)
    {
        app.MapGet("/iti67", (HttpRequest r) =>
        {
            lock (s.Lock)
            {
                // The system part of "patient.identifier" is dropped and the value is looked up as
                // an MPI, whereas a FHIR token search matches both the system and the value.
                var p = s.PatientByMpi(IdentValue(Q(r, "patient.identifier")));
                if (p == null) return Json(Bundle(Array.Empty<JToken>()));
                if (Deny(s, r, p.Cf) is { } denied) return denied;
                // With no "type" parameter the set is empty and the bundle comes back with no
                // entries, whereas FHIR treats an absent search parameter as no filter. Every
                // wanted type code must be listed, either comma-separated or in repeated
                // parameters.
                var types = string.Join(",", r.Query["type"]).Split(',', StringSplitOptions.RemoveEmptyEntries).Select(IdentValue).ToHashSet();
                // Only the gt and lt prefixes on "indexed" are read, and both bounds are strict.
                // Values with ge, le, eq or any other FHIR date prefix are ignored, so they do not
                // narrow the result.
                DateTime? gt = Bound(r, "gt"), lt = Bound(r, "lt");
                bool In(DateTime t) => (gt == null || t > gt) && (lt == null || t < lt);
                string b = Base(r), now = Store.Iso(DateTime.Now);
                var docs = new List<JObject>();

                foreach (var rx in s.Data.Prescriptions.Where(x => x.Cf == p.Cf && x.Current != null))
                {
                    var cur = rx.Current;
                    if (types.Contains("57833-6") && In(rx.Date))
                        docs.Add(DocRef("rx-" + rx.Nre, p, Loinc, "57833-6", "Prescrizione farmaceutica", rx.Date, b + "/doc_xml/rx-" + rx.Nre, rx.Nre, master: true));
                    if (types.Contains(DrugWorkflow) && In(cur.Time))
                        docs.Add(DocRef("wf-" + rx.Nre, p, WorkflowSystem, DrugWorkflow, "Workflow prescrizione farmaceutica", cur.Time, b + "/doc_xml/wf-" + rx.Nre, rx.Nre, events: StateEvent(cur.State)));
                    var disp = Dispensing(rx);
                    if (types.Contains("60590-7") && disp != null && In(disp.Time))
                        docs.Add(DocRef("disp-" + rx.Nre, p, Loinc, "60590-7", "Erogazione farmaceutica", disp.Time, b + "/doc_xml/disp-" + rx.Nre, rx.Nre));
                }
                foreach (var rx in s.Data.VisitPrescriptions.Where(x => x.Cf == p.Cf && x.Current != null))
                {
                    var cur = rx.Current;
                    if (types.Contains("57832-8") && In(rx.Date))
                        docs.Add(DocRef("vrx-" + rx.Nre, p, Loinc, "57832-8", "Prescrizione specialistica", rx.Date, b + "/doc_xml/vrx-" + rx.Nre, rx.Nre, master: true));
                    if (types.Contains(VisitWorkflow) && In(cur.Time))
                    {
                        var org = new JArray();
                        if (cur.State == "IN_CARICO" && cur.Cup != null)
                            org.Add(new JObject
                            {
                                ["resourceType"] = "Organization", ["id"] = "org1",
                                ["identifier"] = new JArray(new JObject { ["system"] = OidUlss, ["value"] = cur.Cup }), ["name"] = s.Cup(cur.Cup)?.Name ?? cur.Cup,
                            });
                        docs.Add(DocRef("vwf-" + rx.Nre, p, WorkflowSystem, VisitWorkflow, "Workflow prescrizione specialistica", cur.Time, b + "/doc_xml/vwf-" + rx.Nre, rx.Nre,
                            events: StateEvent(cur.State), contained: org,
                            format: new JObject { ["system"] = "urn:oid:1.3.6.1.4.1.19376.1.2.3", ["code"] = "urn:ihe:iti:xdw:workflowDoc:2011" }));
                    }
                }
                var consents = new[] { p.Consents.C1, p.Consents.C2, p.Consents.C3 };
                foreach (var (type, n) in ConsentTypes)
                    if (types.Contains(type) && consents[n == "1" ? 0 : n == "2" ? 1 : 2])
                        docs.Add(DocRef($"consent-c{n}-{p.Mpi}", p, "regioneveneto typeCodes list v1", type, type, Store.ParseTime(p.Consents.At), $"{b}/doc_xml/consent-c{n}-{p.Mpi}",
                            events: new JArray(new JObject { ["system"] = "urn:oid:2.16.840.1.113883.2.9.2.50.4.13", ["code"] = ConsentCode + n, ["display"] = type }),
                            format: new JObject { ["system"] = "regioneveneto formatCodes v1", ["code"] = "consenso" }));
                foreach (var c in s.Data.Certificates.Where(c => c.Cf == p.Cf && c.Time <= DateTime.Now).OrderByDescending(c => c.Time))
                {
                    var code = c.Kind == "dgc" ? "97500-3" : "30964-1";
                    if (types.Contains(code))
                        docs.Add(DocRef("cert-" + c.Id, p, Loinc, code, c.Title, c.Time, $"{b}/iti43?id={Uri.EscapeDataString(c.Id)}&repoId={Uri.EscapeDataString(c.RepoId)}",
                            format: new JObject { ["system"] = "2.16.840.1.113883.2.9.3.3.6.1.6", ["code"] = "PDF", ["display"] = "Documento PDF" }));
                }
                return Json(Bundle(docs.OrderBy(d => (string)d["indexed"])));
            }
        });

        app.MapGet("/doc_xml/{id}", (HttpRequest r, string id) =>
        {
            lock (s.Lock)
            {
                if (!id.Contains('-')) id = "rx-" + id; // a bare NRE names its prescription
                var dash = id.IndexOf('-');
                string kind = id[..dash], rest = id[(dash + 1)..];
                if (kind == "consent")
                {
                    var parts = rest.Split('-', 2);
                    var p = s.PatientByMpi(parts.ElementAtOrDefault(1));
                    if (p == null) return Error(404, "unknown document " + id);
                    return Deny(s, r, p.Cf) ?? Results.Text(Simple("Consenso " + parts[0].ToUpperInvariant(), id, p.Cf, new[] { ("DATO", Store.ParseTime(p.Consents.At)) }), "text/xml", Encoding.UTF8);
                }
                var rx = s.Prescription(rest);
                if (rx == null || rx.Current == null) return Error(404, "unknown document " + id);
                if (Deny(s, r, rx.Cf) is { } denied) return denied;
                string xml = (kind, rx) switch
                {
                    ("rx", DrugPrescription d) => DrugCda(s, d),
                    ("disp", DrugPrescription d) when Dispensing(d) != null => DrugCda(s, d, Dispensing(d)),
                    ("vrx", VisitPrescription v) => VisitCda(s, v),
                    ("wf" or "vwf", _) => Simple("Workflow", id, rx.Cf, rx.History.Where(h => h.Time <= DateTime.Now).Select(h => (h.State, h.Time))),
                    _ => null,
                };
                return xml == null ? Error(404, "unknown document " + id) : Results.Text(xml, "text/xml", Encoding.UTF8);
            }
        });

        app.MapGet("/rve10", (HttpRequest r) =>
        {
            lock (s.Lock)
            {
                var code = Q(r, "codiceprodotto");
                return Json(new JArray(s.Data.Products.Where(x => x.Aic == code).Select(x => new JObject
                {
                    ["CODICE_PRODOTTO"] = x.Aic, ["DESCRIZIONE_PRODOTTO"] = x.Descrizione, ["PRINCIPIO_ATTIVO"] = x.PrincipioAttivo,
                })));
            }
        });

        // The printable prescription: cf is the patient's CF encrypted (RSA PKCS#1) with the app's certificate.
        app.MapGet("/rve21", (HttpRequest r) =>
        {
            string cf;
            // With no key file found at start-up, key is null and the call throws. The catch then
            // turns every request into a 400, whatever cf is sent.
            try { cf = Encoding.ASCII.GetString(key.Decrypt(Convert.FromBase64String((Q(r, "cf") ?? "").Replace(' ', '+')), RSAEncryptionPadding.Pkcs1)); }
            catch (Exception) { return Error(400, "cf is not a CF encrypted with the service certificate"); }
            lock (s.Lock)
            {
                var rx = s.Prescription(Q(r, "nre"));
                if (rx == null || !string.Equals(rx.Cf, cf, StringComparison.OrdinalIgnoreCase)) return Error(404, "no prescription " + Q(r, "nre") + " for this patient");
                var p = s.Patient(rx.Cf);
                var doc = s.Physician(rx.Prescriber);
                var lines = new List<string>
                {
                    "Numero ricetta elettronica (NRE): " + rx.Nre,
                    $"Assistito: {p?.Surname} {p?.Name} - CF {rx.Cf}",
                    "Data prescrizione: " + rx.Date.ToString("dd/MM/yyyy HH:mm"),
                    $"Medico prescrittore: {doc?.Surname} {doc?.Name} ({doc?.Cf})",
                    $"Esenzione: {rx.Exemption.Code} {rx.Exemption.Display}",
                    "Stato: " + rx.Current?.State, "",
                };
                if (rx is DrugPrescription d) lines.AddRange(d.Drugs.Select(x => $"{x.Quantity} x {x.Name} (AIC {x.Aic}){(x.Note == null ? "" : " - " + x.Note)}"));
                if (rx is VisitPrescription v) lines.AddRange(v.Visits.Select(x => $"{x.Quantity} x {x.Cvp} {x.Display} - priorita {v.Priority}{(x.Note == null ? "" : " - " + x.Note)}"));
                var title = rx is DrugPrescription ? "Promemoria ricetta farmaceutica" : "Promemoria ricetta specialistica";
                return Results.File(Pdf(title, lines), "application/pdf", "ricetta_" + rx.Nre + ".pdf");
            }
        });

        // ITI-43 retrieve through the FSEr translator: the certificate as a base64 PDF.
        app.MapPost("/get_pdf_referto", async (HttpRequest r) =>
        {
            var body = await Body(r);
            lock (s.Lock)
            {
                var id = (string)body?["retrieveParameters"]?["uniqueId"];
                var c = s.Data.Certificates.FirstOrDefault(x => x.Id == id);
                if (c == null) return Json(new JObject { ["esito"] = "KO", ["descrizione"] = "documento non trovato" }, 404);
                return Deny(s, r, c.Cf) ?? Json(new JObject
                {
                    ["idTransazione"] = body["idTransazione"], ["esito"] = "OK",
                    ["risposta"] = new JObject { ["esito"] = "OK", ["mimeType"] = "application/pdf", ["documentPDF"] = Convert.ToBase64String(CertificatePdf(s, c)) },
                });
            }
        });
        app.MapGet("/iti43", (HttpRequest r) =>
        {
            lock (s.Lock)
            {
                // The repoId that /iti67 puts in these links is ignored here and only id picks the
                // certificate, whereas an ITI-43 Retrieve Document Set request names both the
                // repository and the document.
                var c = s.Data.Certificates.FirstOrDefault(x => x.Id == Q(r, "id"));
                if (c == null) return Error(404, "documento non trovato");
                return Deny(s, r, c.Cf) ?? Results.File(CertificatePdf(s, c), "application/pdf", c.Id + ".pdf");
            }
        });
    }

    static StateChange Dispensing(DrugPrescription rx) => rx.History.LastOrDefault(h => h.State == "EROGATA" && h.Time <= DateTime.Now);

    static byte[] CertificatePdf(Store s, Certificate c)
    {
        var p = s.Patient(c.Cf);
        return Pdf(c.Title, new[] { $"Intestatario: {p?.Surname} {p?.Name} - CF {c.Cf}", $"Nato/a il {p?.BirthDate}", "Emesso il " + c.Time.ToString("dd/MM/yyyy"), "Identificativo: " + c.Id, "" }.Concat(c.Lines));
    }
}
