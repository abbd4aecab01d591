// Stand-in for the regional booking services (CUP), made for this project: catalogue details
// (RVE140), CUP contacts (RVE139), free slots (RVE27), booking (RVE28 and its reminder PDF),
// cancellation (RVE29), the patient's appointments (RVE137) and call-back requests (RVE138).
using Newtonsoft.Json.Linq;
using static HealthServer.Documents;

namespace HealthServer;

public static partial class Api
{
    static JObject Resource(JToken bundle, string type) =>
        bundle?["entry"]?.Select(e => e["resource"]).OfType<JObject>().FirstOrDefault(x => (string)x["resourceType"] == type);

    static JObject MessageHeader(JToken request, string code) => new()
    {
        ["resourceType"] = "MessageHeader", ["id"] = Guid.NewGuid().ToString(), ["eventUri"] = (string)Resource(request, "MessageHeader")?["eventUri"],
        ["response"] = new JObject { ["identifier"] = (string)Resource(request, "MessageHeader")?["id"] ?? "", ["code"] = code },
    };

    static JObject Outcome(string code, string text) => new()
    {
        ["resourceType"] = "OperationOutcome",
        ["issue"] = new JArray(new JObject
        {
            ["severity"] = "error", ["code"] = "processing",
            ["details"] = new JObject { ["coding"] = new JArray(new JObject { ["system"] = "urn:oid:2.16.840.1.113883.2.9.2.50.6.99", ["code"] = code }), ["text"] = text },
        }),
    };

    /// <summary>
    /// A message Bundle: the MessageHeader first, then the resources. ManageAppointmentResponse looks
    /// for the OperationOutcome among the entries' own properties (entry.Contains(resourceType)), so
    /// its entry carries the outcome's fields beside "resource".
    /// </summary>
    static IResult Message(JToken request, string code, params JObject[] resources)
    {
        var bundle = Bundle(new JToken[] { MessageHeader(request, code) }.Concat(resources), "message");
        foreach (JObject entry in bundle["entry"])
            if ((string)entry["resource"]["resourceType"] == "OperationOutcome")
                foreach (var prop in ((JObject)entry["resource"]).Properties().Reverse()) entry.AddFirst(new JProperty(prop.Name, prop.Value.DeepClone()));
        return Json(bundle);
    }

    /// <summary>The visit prescription a FHIR message is about (ServiceRequest.requisition), checked against the token.</summary>
    static (VisitPrescription, IResult) Prescription(Store s, HttpRequest r, JToken request, JObject serviceRequest = null)
    {
        var nre = (string)(serviceRequest ?? Resource(request, "ServiceRequest"))?["requisition"]?["value"];
        var rx = s.Data.VisitPrescriptions.FirstOrDefault(x => x.Nre == nre);
        if (rx == null) return (null, Error(404, "unknown prescription " + nre));
        return (rx, Deny(s, r, rx.Cf));
    }

    public static void MapBooking(WebApplication app, Store s)
    {
        app.MapGet("/rve139", () =>
        {
            lock (s.Lock)
                return Json(new JArray(s.Data.Cups.Select(c => new JObject
                {
                    ["ulss"] = c.Code, ["descrizione"] = c.Name,
                    ["prenotazione"] = new JArray(new[] { ("phone", c.Phone), ("email", c.Email) }.Where(x => x.Item2 != null)
                        .Select(x => new JObject { ["tipo"] = x.Item1, ["contatto"] = x.Item2 })),
                })));
        });

        app.MapGet("/rve140", (HttpRequest r) =>
        {
            lock (s.Lock)
            {
                var items = (Q(r, "codice") ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries).Select(c => s.Cvp(c.Trim())).ToList();
                var known = items.Where(x => x != null).ToList();
                bool all = known.Count > 0 && known.Count == items.Count;
                return Json(new JObject
                {
                    ["action"] = new JObject { ["prenotabile"] = all && known.All(x => x.Prenotabile), ["form"] = known.Any(x => x.Form) },
                    ["laboratorio"] = known.Any(x => x.Laboratorio),
                    ["chiamata"] = known.Any(x => x.Chiamata),
                    ["priorita"] = Q(r, "priorita"),
                    ["cvp"] = new JArray(known.Select(x => new JObject { ["codice"] = x.Codice, ["descrizione"] = x.Descrizione })),
                });
            }
        });

        // Search: proposed appointments from the CUP's free slots that offer every requested code.
        app.MapPost("/rve27", async (HttpRequest r) =>
        {
            var req = await Body(r);
            lock (s.Lock)
            {
                var (rx, denied) = Prescription(s, r, req);
                if (rx == null || denied != null) return denied ?? Error(404, "unknown prescription");
                var cup = (string)Resource(req, "MessageHeader")?["destination"]?[0]?["target"]?["identifier"]?["value"];
                var codes = Resource(req, "ServiceRequest")["code"]?["coding"]?.Select(c => (string)c["code"]).ToList() ?? new List<string>();
                var items = codes.Select(s.Cvp).ToList();
                var none = new JObject { ["resourceType"] = "Appointment", ["id"] = "NC", ["status"] = "entered-in-error" };
                if (rx.Current.State != "DISPONIBILE" || items.Count == 0 || items.Any(x => x == null || x.Form || !x.Prenotabile))
                    return Message(req, "ok", none);
                if (items.Any(x => x.Diretta))
                    return Message(req, "ok", new JObject { ["resourceType"] = "Appointment", ["id"] = "NC", ["status"] = "pending", ["description"] = "Accesso diretto senza prenotazione" });
                var free = s.Data.Slots.Where(x => x.Cup == cup && x.TakenBy == null && x.Time > DateTime.Now && codes.All(x.Cvp.Contains)).OrderBy(x => x.Time).Take(6).ToList();
                if (free.Count == 0) return Message(req, "ok", none);
                return Message(req, "ok", free.Select(x => Appt(s, "P" + x.Id, "proposed", x, rx.Nre, cup, CancelDeadline(x))).ToArray());
            }
        });

        // Booking of the proposed appointment whose contained Slot is "slN".
        app.MapPost("/rve28", async (HttpRequest r) =>
        {
            var req = await Body(r);
            lock (s.Lock)
            {
                var (rx, denied) = Prescription(s, r, req);
                if (rx == null || denied != null) return denied ?? Error(404, "unknown prescription");
                var cup = (string)Resource(req, "MessageHeader")?["destination"]?[0]?["target"]?["identifier"]?["value"];
                var slotId = (string)Resource(req, "Appointment")?["contained"]?.FirstOrDefault(x => (string)x["resourceType"] == "Slot")?["id"];
                var slot = s.Data.Slots.FirstOrDefault(x => "sl" + x.Id == slotId);
                if (rx.Current.State == "IN_CARICO" || s.Appointments.Any(a => a.Nre == rx.Nre && a.Status == "booked"))
                    return Message(req, "fatal-error", Outcome("206", "Ricetta già presa in carico"));
                if (rx.Current.State != "DISPONIBILE")
                    return Message(req, "fatal-error", Outcome("207", "Ricetta non prenotabile: " + rx.Current.State));
                if (slot == null || slot.TakenBy != null || slot.Time <= DateTime.Now || slot.Cup != cup)
                    return Message(req, "fatal-error", Outcome("205", "Disponibilità non più presente"));
                var appt = new Appointment { Id = "A" + (++s.Seq), Nre = rx.Nre, Cf = rx.Cf, Cup = cup, Status = "booked", SlotId = slot.Id, Created = DateTime.Now, End = CancelDeadline(slot) };
                slot.TakenBy = appt.Id;
                s.Appointments.Add(appt);
                foreach (var w in s.Appointments.Where(a => a.Nre == rx.Nre && a.Status == "waitlist")) w.Status = "stopped";
                s.ChangeState(rx, "IN_CARICO", cup);
                var p = s.Patient(rx.Cf);
                s.Binaries["Binary/" + appt.Id] = Pdf("Promemoria prenotazione " + appt.Id, new[]
                {
                    $"Assistito: {p?.Surname} {p?.Name} - CF {rx.Cf}", "Ricetta (NRE): " + rx.Nre,
                    "Prestazioni: " + string.Join(", ", rx.Visits.Select(v => v.Cvp + " " + v.Display)),
                    "Data e ora: " + slot.Time.ToString("dd/MM/yyyy HH:mm"), "Luogo: " + slot.Location, "CUP: " + (s.Cup(cup)?.Name ?? cup),
                    "Disdetta possibile fino al " + appt.End.ToString("dd/MM/yyyy HH:mm"), "Codice prenotazione: " + appt.Id,
                });
                return Message(req, "ok", Appt(s, appt.Id, "booked", slot, rx.Nre, cup, appt.End, appt.Created, "Binary/" + appt.Id));
            }
        });

        app.MapGet("/rve28_base/{**reference}", (HttpRequest r, string reference) =>
        {
            lock (s.Lock)
            {
                var appt = s.Appointments.FirstOrDefault(a => "Binary/" + a.Id == reference);
                if (appt == null || !s.Binaries.TryGetValue(reference, out var pdf)) return Error(404, "no document " + reference);
                return Deny(s, r, appt.Cf) ?? Results.File(pdf, "application/pdf", appt.Id + ".pdf");
            }
        });

        // Cancellation of a booking (or of a call-back request) by the Appointment's id.
        app.MapPost("/rve29", async (HttpRequest r) =>
        {
            var req = await Body(r);
            lock (s.Lock)
            {
                var id = (string)Resource(req, "Appointment")?["id"];
                var appt = s.Appointments.FirstOrDefault(a => a.Id == id && (a.Status == "booked" || a.Status == "waitlist"));
                if (appt == null) return Message(req, "fatal-error", Outcome("404", "Appuntamento non trovato: " + id));
                if (Deny(s, r, appt.Cf) is { } denied) return denied;
                if (appt.Status == "booked")
                {
                    appt.Status = "cancelled";
                    var slot = s.Data.Slots.FirstOrDefault(x => x.Id == appt.SlotId);
                    if (slot != null) slot.TakenBy = null;
                    var rx = s.Prescription(appt.Nre);
                    if (rx?.Current?.State == "IN_CARICO") s.ChangeState(rx, "DISPONIBILE");
                }
                else appt.Status = "stopped";
                return Message(req, "ok", new JObject { ["resourceType"] = "Appointment", ["id"] = appt.Id, ["status"] = "cancelled" });
            }
        });

        app.MapGet("/rve137", (HttpRequest r) =>
        {
            lock (s.Lock)
            {
                string cf = IdentValue(Q(r, "patient.identifier")), nre = IdentValue(Q(r, "basedOn.identifier"));
                if (Deny(s, r, cf) is { } denied) return denied;
                var list = s.Appointments.Where(a => string.Equals(a.Cf, cf, StringComparison.OrdinalIgnoreCase) && a.Nre == nre && (a.Status == "booked" || a.Status == "waitlist"))
                    .OrderByDescending(a => a.Status == "booked").Select(a => a.Status == "booked"
                        ? Appt(s, a.Id, "booked", s.Data.Slots.First(x => x.Id == a.SlotId), a.Nre, a.Cup, a.End, a.Created, "Binary/" + a.Id)
                        : Appt(s, a.Id, "waitlist", null, a.Nre, a.Cup, a.End, a.Created));
                return Json(Bundle(list));
            }
        });

        // Call-back request: status "in-progress" asks the CUP to call back, "stopped" withdraws it.
        app.MapPost("/rve138", async (HttpRequest r) =>
        {
            var req = await Body(r) as JObject;
            lock (s.Lock)
            {
                string Answer(string link, string field = "valueString") => (string)req?["item"]?.FirstOrDefault(i => (string)i["linkId"] == link)?["answer"]?[0]?[field];
                if ((string)req?["status"] == "stopped")
                {
                    var w = s.Appointments.FirstOrDefault(a => a.Id == Answer("idAppointment") && a.Status == "waitlist");
                    if (w == null) return Error(404, "no call-back request " + Answer("idAppointment"));
                    if (Deny(s, r, w.Cf) is { } denied) return denied;
                    w.Status = "stopped";
                    return Json(new JObject { ["resourceType"] = "QuestionnaireResponse", ["id"] = w.Id, ["status"] = "stopped" });
                }
                var sr = req?["contained"]?.OfType<JObject>().FirstOrDefault(x => (string)x["resourceType"] == "ServiceRequest");
                var (rx, denied2) = Prescription(s, r, null, sr);
                if (rx == null || denied2 != null) return denied2 ?? Error(404, "unknown prescription");
                var cup = (string)req["item"]?.FirstOrDefault(i => (string)i["linkId"] == "destination")?["answer"]?[0]?["valueCoding"]?["code"];
                if (s.Cup(cup) == null) return Error(400, "unknown CUP " + cup);
                var appt = s.Appointments.FirstOrDefault(a => a.Nre == rx.Nre && a.Status == "waitlist");
                if (appt == null)
                {
                    appt = new Appointment { Id = "W" + (++s.Seq), Nre = rx.Nre, Cf = rx.Cf, Cup = cup, Status = "waitlist", Created = DateTime.Now, End = DateTime.Now.AddDays(7),
                        Contact = Answer("contactPreference"), Note = Answer("notePreference") };
                    s.Appointments.Add(appt);
                }
                return Json(Appt(s, appt.Id, "waitlist", null, appt.Nre, appt.Cup, appt.End, appt.Created));
            }
        });
    }
}
