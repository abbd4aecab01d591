/*
 * Loads a patient's records from the backend and saves what it extracts in Store, encrypted per
 * user. RetrievePatientData reads the demographic bundle and saves name, registry code, physician
 * identifier and contacts, and the MPI. It then passes a deep copy of the patient resource to
 * PatientJSON, which prunes and reshapes it into the stored patientJSON. RetrivePhysicianData
 * reads the medicoCRM, medicoEmail and medicoCellulare values saved by that step, and the
 * prescription and visit methods need its patientMPI, so RetrievePatientData has to run first. The
 * date cursors kept in Store let later calls resume where earlier ones ended, and the
 * Task-returning methods catch exceptions and report false.
 */
using Android.Content;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using JalriZa.AllView;
using JalriZa.BusinessObjects;
using JalriZa.Masterdetail;
using JalriZa.State;
using JalriZa.Utility;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Color = Xamarin.Forms.Color;

namespace JalriZa
{
    partial class BackendManager
    {
        /// <summary>
        /// Fetches the demographic bundle for username, finds the Patient resource and stores its
        /// fields. Any exception that escapes the inner try blocks makes it return false. Progress
        /// on act moves from 0.4 to 0.6 here, and the other retrieval methods continue from 0.8
        /// upward.
        /// </summary>
        public static async Task<bool> RetrievePatientData(String username, ActivityIndicatorView act = null, bool forceUpdate = false)
        {
            try
            {
                if (act != null)
                    act.Progress = 0.4;

                // The first attempt honours the caller's forceUpdate flag.
                JObject patientDemographicData = await RVE18_GetDemographicDataMobile(username, forceUpdate);

                // If the bundle is missing, has no entries or its first entry lacks fullurl, the
                // request is repeated once with forceUpdate set to true.
                if ((patientDemographicData == null) ||
             (patientDemographicData?["entry"] == null) ||
             (patientDemographicData?["entry"].Count() == 0) ||
             (patientDemographicData?["entry"][0]["fullurl"] == null))
                {
                    patientDemographicData = await RVE18_GetDemographicDataMobile(username, true);
                }


                if (patientDemographicData != null && patientDemographicData["entry"].Count() > 0 && patientDemographicData["entry"][0]["fullurl"] != null)
                {
                    JToken patient = null;
                    // Entries come in two shapes: the Patient fields sit either directly on the
                    // entry, which then has its own resourceType, or inside a nested "resource"
                    // object. The second branch unwraps that nested object.
                    if (patientDemographicData["entry"].Where(x => x["resourceType"] != null && x["resourceType"].Value<string>() == "Patient").Any())
                    {
                        patient = patientDemographicData["entry"].Where(x => x["resourceType"].Value<string>() == "Patient").First();
                    }
                    else
                    {
                        patient = patientDemographicData["entry"].Where(x => x["resource"]["resourceType"].Value<string>() == "Patient").First()["resource"];
                    }

                    if (act != null)
                        act.Progress = 0.6;

                    try
                    {
                        // The text is lowercased before ToTitleCase because ToTitleCase leaves
                        // all-uppercase words unchanged, so "SMITH" only becomes "Smith" after
                        // ToLower. A missing name is ignored by the empty catch, and nothing is
                        // stored.
                        String nome = CultureInfo.CurrentCulture.TextInfo.ToTitleCase(patient["name"][0]["given"][0].Value<string>().ToLower());
                        String cognome = CultureInfo.CurrentCulture.TextInfo.ToTitleCase(patient["name"][0]["family"].Value<string>().ToLower());
                        Store.SetEncrypted("nome", nome, username);
                        Store.SetEncrypted("cognome", cognome, username);
                    }
                    catch (Exception)
                    { }
                    try
                    {
                        // The first extension that has an authority supplies the registry code.
                        // PatientJSON extracts the same value again for managingOrganization.
                        String ULSS_IN_USE = patient["extension"].Where(x => x["authority"] != null).First()["authority"]["reference"].Value<string>();
                        Store.SetEncrypted("ULSS", ULSS_IN_USE, username);
                    }
                    catch (Exception)
                    { }
                    // CRM stays empty when no practitioner or no CREG identifier is found. That
                    // empty value is still stored, and RetrivePhysicianData then falls back to
                    // StaticVariables.MEDICO_JSON.
                    String CRM = "";
                    String medicName = "";

                    JToken medico = null;

                    // If the patient has no generalPractitioner array, this Where throws and the
                    // outer catch returns false.
                    if (patient["generalPractitioner"].Where(x => x["resourceType"].Value<string>() == "Practitioner").Any())
                    {
                        medico = patient["generalPractitioner"].Where(x => x["resourceType"].Value<string>() == "Practitioner").FirstOrDefault();
                        // The CREG identifier is matched first by its system and then by its type
                        // text.
                        if (medico["identifier"].Where(x => x["system"].Value<string>() == "CREG").Any())
                        {
                            CRM = medico["identifier"].Where(x => x["system"].Value<string>() == "CREG").First()["value"].Value<string>();
                        }
                        else if (medico["identifier"].Where(x => x["type"]["text"].Value<string>() == "CREG").Any())
                        {
                            CRM = medico["identifier"].Where(x => x["type"]["text"].Value<string>() == "CREG").First()["value"].Value<string>();
                        }
                        medicName = medico["name"][0]["text"].Value<string>();
                    }
                    Store.SetEncrypted("medicoCRM", CRM, username);
                    // The MPI is required: if no identifier has type text "MPI", First throws and
                    // the method returns false. PatientJSON later reads this stored value as the
                    // resource id, so it must be saved before PatientJSON is called.
                    String MPI = patient["identifier"].Where(x => x["type"]["text"].Value<string>() == "MPI").First()["value"].Value<string>();
                    Store.SetEncrypted("patientMPI", MPI, username);
                    if (!Store.ContainsKey("anonimousId", username))
                    {
                        String anonimousIdValue = "";
                        if (!String.IsNullOrEmpty(anonimousIdValue))
                        {
                            Store.SetEncrypted("anonimousId", anonimousIdValue, username);
                        }
                    }

                    try
                    {
                        // If no practitioner was found, medico is null and this lookup throws. The
                        // catch then stores an empty email, so the key always exists after this
                        // step.
                        JToken Email = medico["telecom"].Where(x => x["system"].Value<string>() == "email" && x["use"].Value<string>() == "home").FirstOrDefault();
                        String mail = (Email != null) ? Email["value"].Value<string>() : String.Empty;
                        Store.SetEncrypted("medicoEmail", mail, username);
                    }
                    catch (Exception) { Store.SetEncrypted("medicoEmail", "", username); }
                    try
                    {
                        // Same pattern as the email: the first phone entry with use "mobile" is
                        // stored, and an empty string is stored when none exists or the lookup
                        // fails.
                        JToken Mobile = medico["telecom"].Where(x => x["system"].Value<string>() == "phone" && x["use"].Value<string>() == "mobile").FirstOrDefault();
                        String celle = (Mobile != null) ? Mobile["value"].Value<string>() : String.Empty;
                        Store.SetEncrypted("medicoCellulare", celle, username);
                    }
                    catch (Exception) { Store.SetEncrypted("medicoCellulare", "", username); }

                    String gender = patient["gender"].Value<string>();
                    String comune = patient["address"][0]["city"].Value<string>();
                    int age = 0;
                    // Both "birthDate" and "birthdate" are accepted, and the camel-case key is
                    // preferred when both are present.
                    var birthDateString = patient["birthDate"] == null ? (patient["birthdate"] == null ? "" : patient["birthdate"].Value<string>()) : patient["birthDate"].Value<string>();

                    // If the string is neither 10 nor 8 characters long, birthDate stays at now
                    // and the age works out to 0.
                    DateTime birthDate = DateTime.Now;
                    if (birthDateString.Length == 10)
                    {
                        DateTime.TryParseExact(birthDateString, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out birthDate);
                    }
                    else if (birthDateString.Length == 8)
                    {
                        DateTime.TryParseExact(birthDateString, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out birthDate);
                    }
                    // The age is whole elapsed days divided by 365 and floored, so 7300 days gives
                    // 20, and 7299 days gives 19.99 and so 19.
                    age = Convert.ToInt32(Math.Floor(DateTime.Now.Subtract(birthDate).TotalDays / 365));

                    StaticVariables.Set(age.ToString(), gender, username, comune, medicName);
                    // PatientJSON removes and rewrites properties in place, so it gets a deep
                    // clone and the patient token read above is left unchanged.
                    PatientJSON(patient.DeepClone(), username);
                    return true;
                }
                else
                {
                    await HelpManager.ShowAlert("UknownError", "Info");
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Rewrites patient in place into a reduced resource and stores it as patientJSON under cf.
        /// It keeps resourceType, birthDate, gender, name, identifier, telecom and address, then
        /// adds managingOrganization and id.
        /// </summary>
        public static void PatientJSON(JToken patient, string cf)
        {
            // The birthplace and the registry code are read before the pruning loop below, because
            // that loop removes the extension property they come from.
            JToken line = null;
            if (patient["extension"] != null)
            {
                foreach (JToken extension in patient["extension"])
                {
                    if (extension["url"] != null)
                    {
                        if (extension["url"].Value<string>() ==
                            "http://hl7.org/fhir/StructureDefinition/birthPlace")
                        {
                            line = extension["valueAddress"];

                            // The properties are copied with ToArray first, so replacing one does
                            // not disturb the loop. The birthplace's resourceType property becomes
                            // an empty "line" array.
                            foreach (JProperty prop in line.ToArray())
                            {
                                if (prop.Name == "resourceType")
                                {
                                    prop.Replace(new JProperty("line", new JArray()));
                                }
                            }
                        }
                    }
                }
            }

            string registryCode = "";

            if (patient["extension"] != null && patient["extension"].Where(x => x["authority"] != null).Any())
            {
                registryCode = patient["extension"].Where(x => x["authority"] != null).First()["authority"]["reference"].Value<string>();
            }

            // Any top-level property outside the kept set is removed, and the kept ones are
            // reshaped according to their name.
            foreach (JProperty prop in patient.ToArray())
            {
                if (prop.Name != "resourceType" && prop.Name != "birthDate" && prop.Name != "gender" && prop.Name != "name" && prop.Name != "identifier" && prop.Name != "telecom" && prop.Name != "address")
                {
                    prop.Remove();
                }
                else if (prop.Name == "name")
                {
                    // Only the first name entry is cleaned of resourceType.
                    foreach (JProperty children in prop.Value[0].ToArray())
                    {
                        if (children.Name == "resourceType") children.Remove();
                    }
                }
                else if (prop.Name == "telecom")
                {
                    // The telecom data is replaced wholesale by a fixed template with a mobile and
                    // a home email entry whose values are literal placeholder markers.
                    prop.Value = JToken.Parse(@"[  {
                                        ""system"": ""phone"",
                                        ""use"": ""mobile"",
                                        ""value"": ""##PHONENUMBERMOBILE""
                                    },
                                    {
                                        ""system"": ""email"",
                                        ""use"": ""home"",
                                        ""value"": ""##EMAIL""
                                    } ]");
                }
                else if (prop.Name == "address")
                {
                    // Only addresses whose use is "home" survive. Each one loses resourceType,
                    // drops empty line strings and has "cod_stradario" replaced by "via" in the
                    // rest.
                    foreach (JToken child in prop.Value.ToArray())
                    {
                        if (child["use"] == null || child["use"].ToString() != "home")
                        {
                            child.Remove();
                        }
                        else
                        {
                            foreach (JProperty children in child.ToArray())
                            {
                                if (children.Name == "resourceType")
                                {
                                    children.Remove();
                                }
                                else if (children.Name == "line")
                                {
                                    foreach (JValue item in children.Value.ToArray())
                                    {
                                        if (item.Value.ToString() == "")
                                        {
                                            item.Remove();
                                        }
                                        else
                                        {
                                            item.Value = item.Value<string>().Replace("cod_stradario", "via");
                                        }
                                    }
                                }
                            }
                            // When a birthplace was found, it is inserted into the address array
                            // right after each kept home address.
                            if (line != null)
                            {
                                child.AddAfterSelf(line);
                            }
                        }
                    }
                }
            }
            // managingOrganization is appended last, with an empty value when no extension had an
            // authority.
            patient.Last().AddAfterSelf(
                new JProperty(
                    "managingOrganization",
                    JObject.Parse(
                        "{\"identifier\":{\"system\":\"urn:oid:2.16.840.1.113883.2.9.4.1.1\",\"value\": \"" + registryCode + "\"}}"
                    )
                )
            );
            // The id is inserted right after the first remaining property, using the MPI that
            // RetrievePatientData stored for cf.
            patient.First().AddAfterSelf(new JProperty("id", Store.GetEncrypted("patientMPI", cf)));

            Store.SetEncrypted("patientJSON", patient.ToString(), cf);
        }

        /// <summary>
        /// Builds and saves the physician's contact record. It queries RVE15_PhysicianSearchCRM
        /// when a CRM is stored and otherwise parses StaticVariables.MEDICO_JSON.
        /// </summary>
        public static async Task<bool> RetrivePhysicianData(String username, ActivityIndicatorView act = null, bool forceUpdate = false)
        {
            try
            {
                String medicCRM = Store.GetEncrypted("medicoCRM", username);

                JObject content = null;

                if (medicCRM != "")
                {
                    content = await RVE15_PhysicianSearchCRM(medicCRM, username, forceUpdate);
                }
                else
                {
                    content = JObject.Parse(StaticVariables.MEDICO_JSON);
                }
                if (act != null)
                    act.Progress = 0.8;
                if (content != null)
                {
                    Persona persona;
                    // The contacts key joins AppState.LoginCF with the CRM stored for
                    // AppState.CurrentCF, not for username. Contacts saved earlier are loaded and
                    // then updated, not replaced.
                    if (Store.ContainsKey("medicoContatti", AppState.LoginCF + Store.GetEncrypted("medicoCRM", AppState.CurrentCF)))
                    {
                        persona = JsonConvert.DeserializeObject<Persona>(Store.GetEncrypted("medicoContatti", AppState.LoginCF + Store.GetEncrypted("medicoCRM", AppState.CurrentCF)));
                    }
                    else
                    {
                        persona = new Persona();
                    }

                    String phoneNumb = "";
                    try
                    {
                        // The first clinic phone of the first result is used. A missing path
                        // leaves phoneNumb empty.
                        phoneNumb = content["dati"][0]["amb"][0]["tel"].Value<string>();
                    }
                    catch (Exception)
                    { }
                    try
                    {
                        String nome = content["dati"][0]["nm"].Value<string>();
                        String cognome = content["dati"][0]["cn"].Value<string>();
                        persona.Nome = nome;
                        persona.Cognome = cognome;
                    }
                    catch (Exception)
                    { }
                    // The phone number is always overwritten. Email and mobile are filled from the
                    // stored patient-bundle values only when the saved record has none, so values
                    // already in the record take precedence.
                    persona.Telefono = phoneNumb ?? string.Empty;
                    if (String.IsNullOrEmpty(persona.Email))
                    {
                        persona.Email = Store.GetEncrypted("medicoEmail", username);
                    }
                    if (String.IsNullOrEmpty(persona.Cellulare))
                    {
                        persona.Cellulare = Store.GetEncrypted("medicoCellulare", username);
                    }
                    // medicoTelefono receives the mobile number, not the clinic phone.
                    Store.SetEncrypted("medicoTelefono", persona.Cellulare, username);
                    Store.SetEncrypted("medicoContatti", JsonConvert.SerializeObject(persona), AppState.LoginCF + Store.GetEncrypted("medicoCRM", AppState.CurrentCF));

                    return true;
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        //Interrogazioni su fascicolo sanitario (per web view e controlli interni)
        public static async Task<bool> RetriveRicetteDataHistory(String username, ActivityIndicatorView act = null)
        {
            // It returns false at once unless AppState.Consensi.C1 is set.
            if (!AppState.Consensi.C1) return false;
            try
            {

                String patientMPI = Store.GetEncrypted("patientMPI", username);

                // A stored History_Date cursor overrides the FIRST_DATE_RICETTE starting point.
                DateTime from = StaticVariables.FIRST_DATE_RICETTE;
                if (Store.ContainsKey("History_Date", username))
                {
                    from = Store.Get<DateTime>("History_Date", username);
                }
                // It queries one year at a time. The window ends at from plus one year, or at now
                // when that would pass now, and the exit flag marks the final window.
                DateTime dateTo = from.AddYears(1);
                bool exit = false;
                if (from.AddYears(1) > DateTime.Now)
                {
                    dateTo = DateTime.Now;
                    exit = true;
                }
                JObject retrieved = await ITI67_GetDocumentReference(patientMPI, username, from, dateTo);
                if (retrieved != null)
                {
                    // After each successful window the cursor moves to dateTo and the method calls
                    // itself for the next year. For a start 2.5 years back this makes three calls:
                    // two full years and a last window ending now. A null result stops the chain
                    // and returns false, while the cursor keeps the last completed window.
                    Store.Set<DateTime>("History_Date", dateTo, username);
                    if (exit)
                        return true;
                    return await RetriveRicetteDataHistory(username, act);
                }
                else
                    return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// This method also requires AppState.Consensi.C1.
        /// </summary>
        public static async Task<bool> RetriveRicetteData(String username, ActivityIndicatorView act = null)
        {
            if (!AppState.Consensi.C1) return false;
            try
            {
                String patientMPI = Store.GetEncrypted("patientMPI", username);

                DateTime from = DateTime.Now;
                // Only a single date is passed to ITI67_GetDocumentReference. It defaults to
                // SearchRangeInDays before now and is replaced by a stored ITI67_Date when one
                // exists.
                DateTime dateTo = from.AddDays(-StaticVariables.SearchRangeInDays);
                if (Store.ContainsKey("ITI67_Date", username))
                {
                    dateTo = Store.Get<DateTime>("ITI67_Date", username);
                }

                if (act != null)
                    act.Progress = 0.9;

                JObject retrieved = await ITI67_GetDocumentReference(patientMPI, username, dateTo);
                if (retrieved != null)
                {
                    try
                    {
                        // On success, the launcher badge is cleared and the stored "badge" count
                        // under the empty key is reset to 0. Failures here are ignored and do not
                        // change the result.
                        var context = Xamarin.Forms.Forms.Context;
                        ME.Leolin.Shortcutbadger.ShortcutBadger.RemoveCount(context);
                        Store.Set<int>("badge", 0, "");
                    }
                    catch (Exception)
                    {
                    }
                    return true;
                }
                else
                {
                    await HelpManager.ShowAlert("UknownError", "Info");
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Fetches visit documents from the History_Date_Visite cursor, or from FIRST_DATE_VISITE
        /// when no cursor exists, and requires AppState.Consensi.C1.
        /// </summary>
        public static async Task<bool> RetrieveVisiteData(String username, ActivityIndicatorView act = null)
        {
            if (!AppState.Consensi.C1) return false;
            try
            {
                String patientMPI = Store.GetEncrypted("patientMPI", username);

                DateTime from = StaticVariables.FIRST_DATE_VISITE;
                if (Store.ContainsKey("History_Date_Visite", username))
                {
                    from = Store.Get<DateTime>("History_Date_Visite", username);
                }

                DateTime currentTime = DateTime.Now;
                // The window's end is three hours past now, but the cursor saved afterwards is
                // currentTime itself.
                DateTime dateTo = currentTime.AddHours(3);

                if (act != null)
                    act.Progress = 0.95;

                int retrieved = await ITI67_GetDocumentReference_Visite(patientMPI, username, from, dateTo);
                // Results 0 and 1 both count as success and advance the cursor; 1 also sets
                // AppState.ErrorsEncountered. Any other result leaves the cursor unchanged, sets
                // the flag and returns false.
                if (retrieved == 0 || retrieved == 1)
                {
                    Store.Set<DateTime>("History_Date_Visite", currentTime, username);
                    if (retrieved == 1)
                        AppState.ErrorsEncountered = true;
                    else
                        AppState.ErrorsEncountered = false;

                    return true;
                }
                else
                {
                    AppState.ErrorsEncountered = true;
                    return false;
                }

            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
