// Stand-in for the regional health-record services, made for this project: the FHIR resources, the
// HL7 CDA documents and the PDF files that the services answer, all built from the stored records.
using System.Globalization;
using System.Text;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;

namespace HealthServer;

public static class Documents
{
    public const string OidCf = "2.16.840.1.113883.2.9.4.3.2", OidMpi = "2.16.840.1.113883.2.9.2.50.4.1.2",
        OidNre = "2.16.840.1.113883.2.9.4.3.8", OidUlss = "2.16.840.1.113883.2.9.4.1.1", Loinc = "2.16.840.1.113883.6.1",
        WorkflowSystem = "2.16.840.1.113883.2.9.2.50.11.1", DrugWorkflow = "urn:oid:2.16.840.1.113883.2.9.2.50.11.1.2",
        VisitWorkflow = "urn:oid:2.16.840.1.113883.2.9.2.50.11.1.1", EventSystem = "regioneveneto eventCodeList v1",
        ConsentCode = "urn:oid:2.16.840.1.113883.2.9.2.50.4.13.";

    // ---------- FHIR ----------

    public static JObject Bundle(IEnumerable<JToken> entries, string type = "searchset")
    {
        var list = new JArray(entries.Select(e => new JObject { ["fullUrl"] = "urn:uuid:" + Guid.NewGuid(), ["resource"] = e }));
        return new JObject { ["resourceType"] = "Bundle", ["id"] = Guid.NewGuid().ToString(), ["type"] = type, ["total"] = list.Count, ["entry"] = list };
    }

    public static JObject Ident(string system, string value) => new() { ["system"] = system, ["value"] = value };

    /// <summary>A DocumentReference as ITI-67 answers it.</summary>
    public static JObject DocRef(string id, Patient p, string typeSystem, string typeCode, string display, DateTime indexed, string url,
        string nre = null, bool master = false, JArray events = null, JArray contained = null, JObject format = null)
    {
        var doc = new JObject
        {
            ["resourceType"] = "DocumentReference",
            ["id"] = id,
            ["status"] = "current",
            ["type"] = new JObject { ["coding"] = new JArray(new JObject { ["system"] = typeSystem, ["code"] = typeCode, ["display"] = display }) },
            ["subject"] = new JObject { ["identifier"] = Ident("urn:oid:" + OidMpi, p.Mpi) },
            ["indexed"] = Store.Iso(indexed),
            ["created"] = Store.Iso(indexed),
            ["content"] = new JArray(new JObject
            {
                ["attachment"] = new JObject { ["contentType"] = url.Contains("/doc_xml/") ? "text/xml" : "application/pdf", ["url"] = url },
                ["format"] = format ?? new JObject { ["system"] = "regioneveneto formatCodes v1", ["code"] = "urn:rve:mef:preMEF:2013:ePrescription" },
            }),
            ["context"] = new JObject(),
        };
        if (master) doc["masterIdentifier"] = Ident("urn:oid:" + OidNre, OidNre + "^" + nre);
        if (nre != null && !master) doc["context"]["related"] = new JArray(new JObject { ["identifier"] = Ident("urn:oid:" + OidNre, nre) });
        if (events != null) doc["context"]["event"] = new JObject { ["coding"] = events };
        if (contained != null) doc["contained"] = contained;
        return doc;
    }

    public static JArray StateEvent(string state) =>
        new(new JObject { ["system"] = EventSystem, ["code"] = state, ["display"] = state });

    /// <summary>The Patient resource of RVE18, with the fields the app reads.</summary>
    public static JObject Patient(Store s, Patient p)
    {
        var gp = s.Physician(p.Gp);
        var practitioners = new JArray();
        if (gp != null)
            practitioners.Add(new JObject
            {
                ["resourceType"] = "Practitioner",
                ["identifier"] = new JArray(Ident("CREG", gp.Crm), Ident("urn:oid:" + OidCf, gp.Cf)),
                ["name"] = new JArray(new JObject { ["text"] = (gp.Surname + " " + gp.Name).ToUpperInvariant(), ["family"] = gp.Surname, ["given"] = new JArray(gp.Name) }),
                ["telecom"] = new JArray(
                    new JObject { ["system"] = "email", ["use"] = "home", ["value"] = gp.Email ?? "" },
                    new JObject { ["system"] = "phone", ["use"] = "mobile", ["value"] = gp.Mobile ?? "" }),
            });
        return new JObject
        {
            ["resourceType"] = "Patient",
            ["id"] = p.Mpi,
            ["extension"] = new JArray(
                new JObject
                {
                    ["url"] = "http://hl7.org/fhir/StructureDefinition/birthPlace",
                    ["valueAddress"] = new JObject { ["resourceType"] = "Address", ["city"] = p.BirthPlace, ["country"] = "IT" },
                },
                new JObject { ["url"] = "http://regioneveneto.it/fhir/StructureDefinition/azienda-assistenza", ["authority"] = new JObject { ["reference"] = p.Ulss } }),
            ["identifier"] = new JArray(
                new JObject { ["type"] = new JObject { ["text"] = "MPI" }, ["system"] = "urn:oid:" + OidMpi, ["value"] = p.Mpi },
                new JObject { ["type"] = new JObject { ["text"] = "CF" }, ["system"] = "urn:oid:" + OidCf, ["value"] = p.Cf }),
            ["name"] = new JArray(new JObject { ["resourceType"] = "HumanName", ["family"] = p.Surname.ToUpperInvariant(), ["given"] = new JArray(p.Name.ToUpperInvariant()) }),
            ["telecom"] = new JArray(
                new JObject { ["system"] = "phone", ["use"] = "mobile", ["value"] = p.Mobile ?? "" },
                new JObject { ["system"] = "email", ["use"] = "home", ["value"] = p.Email ?? "" }),
            ["gender"] = p.Gender,
            ["birthDate"] = p.BirthDate,
            ["address"] = new JArray(new JObject
            {
                ["resourceType"] = "Address", ["use"] = "home", ["line"] = new JArray(p.Address.Line ?? ""),
                ["city"] = p.Address.City, ["district"] = p.Address.Province, ["postalCode"] = p.Address.PostalCode, ["country"] = "IT",
            }),
            ["generalPractitioner"] = practitioners,
        };
    }

    /// <summary>An appointment of RVE27/28/137, its slot and place contained as "slN"/"locN".</summary>
    public static JObject Appt(Store s, string id, string status, Slot slot, string nre, string cup, DateTime end, DateTime? created = null, string pdf = null)
    {
        var a = new JObject { ["resourceType"] = "Appointment", ["id"] = id, ["status"] = status };
        if (created != null) a["created"] = Store.Iso(created.Value);
        if (slot != null)
        {
            a["start"] = Store.Iso(slot.Time);
            a["minutesDuration"] = slot.Minutes;
        }
        a["end"] = Store.Iso(end);
        a["basedOn"] = new JArray(new JObject { ["identifier"] = Ident("urn:oid:" + OidNre, nre) });
        var info = new JArray(new JObject { ["identifier"] = Ident("urn:oid:" + OidUlss, cup), ["display"] = s.Cup(cup)?.Name ?? cup });
        if (pdf != null) info.Add(new JObject { ["reference"] = pdf });
        a["supportingInformation"] = info;
        if (slot != null)
            a["contained"] = new JArray(
                new JObject { ["resourceType"] = "Slot", ["id"] = "sl" + slot.Id, ["start"] = Store.Iso(slot.Time), ["end"] = Store.Iso(slot.Time.AddMinutes(slot.Minutes)), ["status"] = slot.TakenBy == null ? "free" : "busy" },
                new JObject { ["resourceType"] = "Location", ["id"] = "loc" + slot.Id, ["name"] = slot.Location });
        return a;
    }

    /// <summary>Last moment a booking may be cancelled: the day before at 23:59, or one hour before when that is past.</summary>
    public static DateTime CancelDeadline(Slot slot)
    {
        var d = slot.Time.Date.AddMinutes(-1);
        return d > DateTime.Now ? d : slot.Time.AddHours(-1);
    }

    // ---------- HL7 CDA (urn:hl7-org:v3) ----------

    static readonly XNamespace V3 = "urn:hl7-org:v3";
    static XElement E(string name, params object[] content) => new(V3 + name, content);
    static XAttribute A(string name, object value) => new(name, value ?? "");
    static XElement Section(string code, string title, params object[] entries) =>
        E("component", E("section", E("code", A("code", code), A("codeSystem", Loinc)), E("title", title), entries));

    static XElement Header(Store s, PrescriptionBase rx, string docCode, string title, DateTime authored)
    {
        var p = s.Patient(rx.Cf);
        var doc = s.Physician(rx.Prescriber) ?? new Physician { Cf = "", Name = "", Surname = "", Ulss = p?.Ulss };
        return E("ClinicalDocument",
            E("typeId", A("root", "2.16.840.1.113883.1.3"), A("extension", "POCD_HD000040")),
            E("id", A("root", OidNre), A("extension", rx.Nre)),
            E("code", A("code", docCode), A("codeSystem", Loinc)),
            E("title", title),
            E("effectiveTime", A("value", Store.Hl7(rx.Date))),
            E("recordTarget", E("patientRole", E("id", A("root", OidCf), A("extension", rx.Cf)),
                E("patient", E("name", E("given", p?.Name), E("family", p?.Surname))))),
            E("author", E("time", A("value", Store.Hl7(authored))), E("assignedAuthor", E("id", A("root", OidCf), A("extension", doc.Cf)),
                E("assignedPerson", E("name", E("given", doc.Name), E("family", doc.Surname))))),
            E("custodian", E("assignedCustodian", E("representedCustodianOrganization", E("id", A("root", OidUlss), A("extension", doc.Ulss)),
                E("name", "Azienda ULSS " + doc.Ulss)))));
    }

    static XElement Exemption(PrescriptionBase rx) => Section("57827-8", "Esenzioni",
        E("entry", E("act", A("classCode", "ACT"), A("moodCode", "EVN"),
            E("code", A("code", rx.Exemption.Code), A("codeSystem", "2.16.840.1.113883.2.9.6.1.22"), A("displayName", rx.Exemption.Display)))));

    static XElement Drug(Drug d) => E("manufacturedProduct", E("manufacturedLabeledDrug",
        E("code", A("code", d.Aic), A("codeSystem", "2.16.840.1.113883.2.9.6.1.5"), A("displayName", d.Name),
            d.GroupCode == null ? null : E("translation", A("code", d.GroupCode), A("codeSystem", "2.16.840.1.113883.2.9.6.1.51"), A("displayName", d.GroupName))),
        E("name", d.Name)));

    static XElement DrugEntry(Drug d)
    {
        static XElement Rel(string type, XElement content, bool inversion = false) =>
            E("entryRelationship", inversion ? A("inversionInd", "true") : null, A("typeCode", type), content);
        static XElement Obs(params object[] content) => E("observation", A("classCode", "OBS"), A("moodCode", "EVN"), content);
        static XElement Act(params object[] content) => E("act", A("classCode", "ACT"), A("moodCode", "EVN"), content);
        return E("entry", E("substanceAdministration", A("classCode", "SBADM"), A("moodCode", "RQO"),
            E("consumable", Drug(d)),
            Rel("COMP", E("supply", A("classCode", "SPLY"), A("moodCode", "RQO"), E("quantity", A("value", d.Quantity)))),
            d.Diagnosis == null ? null : Rel("RSON", Obs(E("code", A("nullFlavor", "OTH"), A("codeSystem", "2.16.840.1.113883.6.103"), A("displayName", d.Diagnosis), E("originalText", d.Diagnosis)))),
            d.NonSubstitutable == null ? null : Rel("RSON", Obs(E("code", A("code", d.NonSubstitutable), A("codeSystem", "2.16.840.1.113883.2.9.6.1.52"), A("displayName", "SNCF Codici di stato")))),
            d.NotaAifa == null ? null : Rel("REFR", Act(E("code", A("code", d.NotaAifa), A("codeSystem", "2.16.840.1.113883.2.9.6.1.24"), A("displayName", "Nota AIFA " + d.NotaAifa)))),
            d.Note == null ? null : Rel("SUBJ", Act(E("code", A("code", "48767-8"), A("codeSystem", Loinc)), E("text", d.Note)), true)));
    }

    /// <summary>The drug prescription (57833-6) or, when dispensed is set, its dispensing (60590-7).</summary>
    public static string DrugCda(Store s, DrugPrescription rx, StateChange dispensed = null)
    {
        var root = Header(s, rx, dispensed == null ? "57833-6" : "60590-7", dispensed == null ? "Prescrizione farmaceutica" : "Erogazione farmaceutica", dispensed?.Time ?? rx.Date);
        var body = E("structuredBody", Exemption(rx));
        if (dispensed == null)
            body.Add(Section("57828-6", "Prescrizioni", rx.Drugs.Select(DrugEntry)));
        else
            body.Add(Section("29304-3", "Farmaci erogati", rx.Drugs.Select((d, i) => E("entry", E("supply", A("classCode", "SPLY"), A("moodCode", "EVN"),
                E("id", A("root", "2.16.840.1.113883.2.9.2.50.6.26"), A("extension", "EROGATO-" + rx.Nre + "-" + (i + 1))),
                E("effectiveTime", A("value", Store.Hl7(dispensed.Time))),
                E("quantity", A("value", d.Quantity), d.Quantity.ToString(CultureInfo.InvariantCulture)),
                E("product", Drug(d)))))));
        root.Add(E("component", body));
        return Xml(root);
    }

    /// <summary>The visit prescription (57832-8), the XPaths of RecuperaDocumentoVisite.</summary>
    public static string VisitCda(Store s, VisitPrescription rx)
    {
        var root = Header(s, rx, "57832-8", "Prescrizione specialistica", rx.Date);
        root.Add(E("component", E("structuredBody", Exemption(rx),
            Section("57828-6", "Prescrizioni", rx.Visits.Select(v => E("entry", E("observation", A("classCode", "OBS"), A("moodCode", "RQO"),
                E("code", A("code", v.Cvp), A("codeSystem", "2.16.840.1.113883.2.9.6.1.11"), A("displayName", v.Display),
                    E("translation", A("code", v.Cvp), A("codeSystem", "2.16.840.1.113883.2.9.2.50.6.11"), A("codeSystemVersion", v.Version), A("displayName", v.Display)),
                    v.Grouping == null ? null : E("translation", A("code", v.Cvp), A("codeSystem", "2.16.840.1.113883.2.9.2.50.6.12"),
                        E("qualifier", E("name", A("code", "ACC")), E("value", A("code", v.Grouping))))),
                E("priorityCode", A("code", rx.Priority), A("codeSystem", "2.16.840.1.113883.5.7"),
                    E("translation", A("code", rx.Priority), A("codeSystem", "2.16.840.1.113883.2.9.5.2.3"))),
                E("repeatNumber", A("value", v.Quantity)),
                v.Note == null ? null : E("entryRelationship", A("typeCode", "SUBJ"), E("act", A("classCode", "ACT"), A("moodCode", "EVN"),
                    E("code", A("code", "48767-8"), A("codeSystem", Loinc), A("displayName", "Annotazione narrativa")), E("text", v.Note))),
                v.Reason?.Code == null ? null : E("entryRelationship", A("typeCode", "RSON"), E("observation", A("classCode", "OBS"), A("moodCode", "EVN"),
                    E("code", A("code", v.Reason.Code), A("codeSystem", "2.16.840.1.113883.6.103"), A("displayName", v.Reason.Display)))))))))));
        return Xml(root);
    }

    /// <summary>A small workflow (XDW) or consent document, for the attachment URLs that are not prescriptions.</summary>
    public static string Simple(string kind, string id, string patientCf, IEnumerable<(string, DateTime)> events) =>
        Xml(E("ClinicalDocument", E("id", A("root", "2.16.840.1.113883.2.9.2.50.4.6"), A("extension", id)), E("title", kind),
            E("recordTarget", E("patientRole", E("id", A("root", OidCf), A("extension", patientCf)))),
            events.Select(ev => E("event", A("code", ev.Item1), A("time", Store.Hl7(ev.Item2))))));

    static string Xml(XElement root) => new XDocument(new XDeclaration("1.0", "UTF-8", null), root).Declaration + "\n" + root;

    // ---------- PDF ----------

    /// <summary>A one-page PDF (Helvetica, WinAnsi) with a title and text lines, long lines wrapped.</summary>
    public static byte[] Pdf(string title, IEnumerable<string> lines)
    {
        static string Esc(string t) => t.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)");
        var text = new StringBuilder($"BT /F1 16 Tf 50 790 Td ({Esc(title)}) Tj /F1 11 Tf 0 -30 Td\n");
        int n = 0;
        foreach (var line in lines.SelectMany(l => Wrap(l ?? "", 90)))
        {
            if (++n > 48) break;
            text.Append($"({Esc(line)}) Tj 0 -15 Td\n");
        }
        text.Append("ET");
        var objects = new[]
        {
            "<< /Type /Catalog /Pages 2 0 R >>",
            "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
            "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 4 0 R >> >> /Contents 5 0 R >>",
            "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>",
            $"<< /Length {Encoding.Latin1.GetByteCount(text.ToString())} >>\nstream\n{text}\nendstream",
        };
        var pdf = new StringBuilder("%PDF-1.4\n");
        var offsets = new List<int>();
        for (int i = 0; i < objects.Length; i++)
        {
            offsets.Add(pdf.Length);
            pdf.Append($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
        }
        int xref = pdf.Length;
        pdf.Append($"xref\n0 {objects.Length + 1}\n0000000000 65535 f \n");
        foreach (var o in offsets) pdf.Append(o.ToString("D10") + " 00000 n \n");
        pdf.Append($"trailer\n<< /Size {objects.Length + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
        // Characters outside Latin-1 become '?', so every character is one byte and the offsets hold.
        return Encoding.Latin1.GetBytes(new string(pdf.ToString().Select(c => c > 255 ? '?' : c).ToArray()));
    }

    static IEnumerable<string> Wrap(string line, int width)
    {
        if (line.Length == 0) { yield return ""; yield break; }
        while (line.Length > width)
        {
            int cut = line.LastIndexOf(' ', width);
            if (cut <= 0) cut = width;
            yield return line[..cut];
            line = line[cut..].TrimStart();
        }
        yield return line;
    }
}
