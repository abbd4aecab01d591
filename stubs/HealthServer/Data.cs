// Stand-in for the regional health-record services and the sign-in service, made for this project:
// the data file's records and the state kept in memory while the server runs.
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace HealthServer;

public class DataFile
{
    public List<Account> Accounts = new();
    public List<Patient> Patients = new();
    public List<Physician> Physicians = new();
    public List<Product> Products = new();
    public List<DrugPrescription> Prescriptions = new();
    public List<VisitPrescription> VisitPrescriptions = new();
    public List<CvpItem> Cvp = new();
    public List<Cup> Cups = new();
    public List<Slot> Slots = new();
    public List<Certificate> Certificates = new();
    public JArray Faq = new();
    public JArray Notices = new();
    public JArray AppVersions = new();
    public JArray DemoVersions = new();
    public OidcConfig Oidc = new();
}

public class Account { public string Cf, Password; public bool Expired; [JsonIgnore] public int Failures; }

public class Patient
{
    public string Cf, Mpi, Name, Surname, Gender, BirthDate, BirthPlace, Ulss, Gp, Email, Mobile;
    public Address Address = new();
    public bool Servito = true, PrenotazioneVisite = true;
    public List<string> Dependants = new();
    public Consents Consents = new();
}
public class Address { public string Line, City, PostalCode, Province; }
public class Consents { public bool C1, C2, C3; public string At = "today-365 09:00"; }

public class Physician { public string Crm, Cf, Name, Surname, Email, Mobile, Ulss; public JArray Ambulatori = new(); }
public class Product { public string Aic, Descrizione, PrincipioAttivo; }
public class Coded { public string Code, Display; }

public class StateChange { public string State, At, Cup; [JsonIgnore] public DateTime Time; }

public abstract class PrescriptionBase
{
    public string Nre, Cf, Prescriber;
    public Coded Exemption = new() { Code = "NE", Display = "Non esente" };
    public List<StateChange> History = new();
    public DateTime Date => History[0].Time;
    /// <summary>The last change that has already happened (a change dated in the future waits).</summary>
    public StateChange Current => History.Where(h => h.Time <= DateTime.Now).LastOrDefault();
}
public class DrugPrescription : PrescriptionBase { public List<Drug> Drugs = new(); }
public class Drug { public string Aic, Name, GroupCode, GroupName, Note, NotaAifa, NonSubstitutable, Diagnosis; public int Quantity = 1; }
public class VisitPrescription : PrescriptionBase { public string Priority = "P"; public List<Visit> Visits = new(); }
public class Visit { public string Cvp, Display, Version = "1", Grouping, Note; public int Quantity = 1; public Coded Reason = new(); }
public class CvpItem { public string Codice, Descrizione; public bool Prenotabile = true, Form, Laboratorio, Chiamata, Diretta; }
public class Cup { public string Code, Name, Phone, Email; }
public class Slot { public int Id; public string Cup, Start, Location; public List<string> Cvp = new(); public int Minutes = 20; [JsonIgnore] public DateTime Time; [JsonIgnore] public string TakenBy; }
public class Certificate { public string Id, Cf, Kind, Created, RepoId = "2.16.840.1.113883.2.9.2.50.4.6.1", Title; public List<string> Lines = new(); [JsonIgnore] public DateTime Time; }
public class OidcConfig { public string ClientKey = "YOUR_CLIENT_KEY", ClientSecret = "YOUR_CLIENT_SECRET", CallbackUrl = "/authentication/success"; }

/// <summary>A booking made through RVE28, or a call-back request made through RVE138 (waitlist).</summary>
public class Appointment
{
    public string Id, Nre, Cf, Cup, Status, Contact, Note;
    public int SlotId;
    public DateTime Created, End;
}

public class Store
{
    public DataFile Data;
    public readonly object Lock = new();
    public readonly Dictionary<string, string> Tokens = new();       // IHE-SAML token -> CF
    public readonly Dictionary<string, (string Cf, DateTime Until)> Codes = new(); // OIDC code -> CF
    public readonly Dictionary<string, string> AccessTokens = new(); // OIDC access token -> CF
    public readonly Dictionary<string, string> Otl = new();          // one-time change-password link -> CF
    public readonly Dictionary<string, JObject> Devices = new();     // mpi sha + token -> registration
    public readonly HashSet<string> Notifications = new();          // mpi|device
    public readonly List<Appointment> Appointments = new();
    public readonly Dictionary<string, byte[]> Binaries = new();    // RVE28 reminder PDFs
    public int Seq = 1000;

    static readonly JsonSerializerSettings Settings = new() { DateParseHandling = DateParseHandling.None };

    public static Store Load(string path)
    {
        var data = JsonConvert.DeserializeObject<DataFile>(File.ReadAllText(path), Settings);
        foreach (var rx in data.Prescriptions.Cast<PrescriptionBase>().Concat(data.VisitPrescriptions))
        {
            foreach (var h in rx.History) h.Time = ParseTime(h.At);
            if (rx.History.Count == 0) throw new InvalidDataException("prescription " + rx.Nre + " has no history");
        }
        foreach (var s in data.Slots) s.Time = ParseTime(s.Start);
        foreach (var c in data.Certificates) c.Time = ParseTime(c.Created);
        return new Store { Data = data };
    }

    /// <summary>
    /// A time of the data file: ISO 8601, or relative to the day the server starts, "today",
    /// "today+3 09:30", "today-10 16:00", or "now", "now+2m", "now-3h", "now+1d".
    /// </summary>
    public static DateTime ParseTime(string s)
    {
        s = (s ?? "").Trim();
        if (s.StartsWith("today"))
        {
            var parts = s.Substring(5).Split(' ', 'T', StringSplitOptions.RemoveEmptyEntries);
            var day = DateTime.Today;
            int i = 0;
            if (parts.Length > 0 && (parts[0][0] == '+' || parts[0][0] == '-')) day = day.AddDays(int.Parse(parts[i++], CultureInfo.InvariantCulture));
            return i < parts.Length ? day + TimeSpan.Parse(parts[i], CultureInfo.InvariantCulture) : day;
        }
        if (s.StartsWith("now"))
        {
            var rest = s.Substring(3);
            if (rest == "") return DateTime.Now;
            double n = double.Parse(rest[..^1], CultureInfo.InvariantCulture);
            return rest[^1] switch { 'd' => DateTime.Now.AddDays(n), 'h' => DateTime.Now.AddHours(n), _ => DateTime.Now.AddMinutes(n) };
        }
        return DateTime.Parse(s, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal);
    }

    public static string Iso(DateTime t) => t.ToString("yyyy-MM-dd'T'HH:mm:sszzz", CultureInfo.InvariantCulture);
    public static string Hl7(DateTime t) => t.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture) + t.ToString("zzz", CultureInfo.InvariantCulture).Replace(":", "");
    public static string Sha256Hex(string s) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(s ?? ""))).ToLowerInvariant();
    public static string Sha256B64(string s) => Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(s ?? "")));
    public static string NewToken() => Convert.ToHexString(RandomNumberGenerator.GetBytes(20));

    public Patient Patient(string cf) => Data.Patients.FirstOrDefault(p => string.Equals(p.Cf, cf, StringComparison.OrdinalIgnoreCase));
    public Patient PatientByMpi(string mpi) => Data.Patients.FirstOrDefault(p => p.Mpi == mpi);
    public Account Account(string cf) => Data.Accounts.FirstOrDefault(a => string.Equals(a.Cf, cf, StringComparison.OrdinalIgnoreCase));
    public Physician Physician(string id) => Data.Physicians.FirstOrDefault(p => p.Crm == id || p.Cf == id);
    public Cup Cup(string code) => Data.Cups.FirstOrDefault(c => c.Code == code);
    public CvpItem Cvp(string code) => Data.Cvp.FirstOrDefault(c => c.Codice == code);
    public PrescriptionBase Prescription(string nre) =>
        (PrescriptionBase)Data.Prescriptions.FirstOrDefault(p => p.Nre == nre) ?? Data.VisitPrescriptions.FirstOrDefault(p => p.Nre == nre);

    /// <summary>A user may act for himself and for his dependants.</summary>
    public bool Allowed(string userCf, string cf) =>
        userCf != null && cf != null && (string.Equals(userCf, cf, StringComparison.OrdinalIgnoreCase)
            || (Patient(userCf)?.Dependants.Contains(cf, StringComparer.OrdinalIgnoreCase) ?? false));

    public string IssueToken(string cf) { var t = NewToken(); Tokens[t] = cf.ToUpperInvariant(); return t; }

    /// <summary>Adds a state change now, unless the prescription is already in that state.</summary>
    public void ChangeState(PrescriptionBase rx, string state, string cup = null)
    {
        if (rx.Current?.State == state) return;
        var now = DateTime.Now;
        rx.History.Add(new StateChange { State = state, At = Iso(now), Time = now, Cup = cup });
    }
}
