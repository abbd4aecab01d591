/*
 * Builds and sends the requests a prescription needs for contact with the booking centre (CUP),
 * caches CUP contacts, checks whether a prescription can be booked, stores per-user selfie and
 * timestamp values, and merges downloaded prescription documents into the locally stored lists.
 * RVE_138_CreateRequestBody produces the JSON kept in Request138JSON, and
 * RVE_138_CancelScheduleForm later reuses that JSON to stop the request.
 * RVE_139_GetCUPContacts(async) must run before its string overload, because the overload only
 * reads the cached "CUP" entry. Values are read from and written to Store under keys scoped to a
 * user, mostly AppState.CurrentCF.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.Serialization.Json;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.IO;
using JalriZa.BusinessObjects;
using System.Net.Http.Headers;
using JalriZa.State;
using Android.Widget;
using PerpetualEngine.Storage;
using System.Threading.Tasks;
using Android.Content;
using Android.Support.V4.Content;
using Android.Graphics;
using System.Security.Cryptography;

namespace JalriZa
{
    partial class BackendManager
    {
        /// <summary>
        /// Effettua la chiamata per la cancellazione degli appuntamenti CUP
        /// </summary>
        /// <param name="ricetta"> Contiene le informazioni relative alla prescrizione selezionata</param>
        public async static Task<bool> RVE_138_CancelScheduleForm(PrescrizioneVisita ricetta, bool salvaPrescrizione = true)
        {
            // The email and phone placeholders are filled on every cancellation, so a stored body
            // that still holds "##EMAIL" or "##PHONENUMBERMOBILE" takes the user's current values;
            // when a key is missing, its placeholder stays in the text.
            string uri = StaticVariables.RVE138;
            if (Store.ContainsKey("mailuser", AppState.CurrentCF))
            {
                string email = Store.GetEncrypted("mailuser", AppState.CurrentCF);
                ricetta.Request138JSON = ricetta.Request138JSON.Replace("##EMAIL", email);
            }
            if (Store.ContainsKey("celuser", AppState.CurrentCF))
            {
                string celuser = Store.GetEncrypted("celuser", AppState.CurrentCF);
                ricetta.Request138JSON = ricetta.Request138JSON.Replace("##PHONENUMBERMOBILE", celuser);                
            }
            // The cancellation reuses the whole stored request, but the status becomes "stopped"
            // and the original item answers are swapped for the appointment id and destination
            // below.
            var BODY = JObject.Parse(ricetta.Request138JSON);
            BODY["status"] = "stopped";
            string items = @"[
                {
                    ""linkId"": ""idAppointment"",
                    ""answer"": [
                    { ""valueString"": ""##IDAPPOINTMENT""}
                    ]
                },
                {
                    ""linkId"": ""destination"",
                    ""answer"": [
                        {
                            ""valueCoding"": {
                                ""system"": ""urn:oid:2.16.840.1.113883.2.9.4.1.1"",
                                ""code"": ""##ULSS""
                            }
                        }
                    ]
                }
            ]";
            // Plain text replacement with no JSON escaping, so the appointment id and the CUP code
            // must not contain quotes or backslashes, or the DeserializeObject call on the next
            // line fails.
            items = items.Replace("##IDAPPOINTMENT", ricetta.IdAppuntamento);
            items = items.Replace("##ULSS", ricetta.CupContatto_RVE138.Codice);
            BODY["item"] = JsonConvert.DeserializeObject<JToken>(items);
            // A null result from Post is treated as failure; any non-null reply counts as a
            // successful send.
            var json = await Post(uri, BODY.ToString(), "application/fhir+json");
            // invio avvenuto con successo
            if (json != null)
            {
                // Clears every field tied to the contact request, so the prescription no longer
                // appears to be waiting for a callback and a new request can be built.
                ricetta.Request138JSON = null;
                ricetta.DataScadenzaContatto = DateTime.MinValue;
                ricetta.DataRichiestaContatto = DateTime.MinValue;
                ricetta.CupContatto_RVE138 = null;
                ricetta.AttesaRicontatto = false;
                ricetta.IdAppuntamento = null;
                // Callers that save the prescription themselves can pass false to skip this write.
                if (salvaPrescrizione)
                    ricetta.Save();
                return true;
            }
            else
            {
                return false;
            }
        }


        /// <summary>
        /// Fills a FHIR QuestionnaireResponse template by text replacement and returns the JSON as
        /// a string; nothing is sent. Unknown placeholders stay in the output, and values without
        /// EscapeJsonText are inserted as they are.
        /// </summary>
        public static string RVE_138_CreateRequestBody(PrescrizioneVisita ricetta, string usl, ContactType contact, string nota, string requestID = null)
        {
            string template = @"{
		""resourceType"": ""QuestionnaireResponse"",
		""contained"": [
##PATIENT,
			{
				""resourceType"": ""ServiceRequest"",
				""id"": ""##RequestID"",
				""requisition"": {
					""system"": ""urn:oid:2.16.840.1.113883.2.9.4.3.8"",
					""value"": ""##NRE""
				},
				""status"": ""active"",
				""intent"": ""plan"",
				""priority"": ""##PRIORITY"",
				""code"": {
					""coding"": [
##CODE
					]
				},
				""orderDetail"": [
					{
						""text"": ""ESENZIONI"",
						""coding"": [
							{
								""system"": ""urn:oid:2.16.840.1.113883.2.9.2.50.6.22"",
								""code"": ""##ESENZIONE""
							}
						]
					}
				],
				""subject"": {
					""identifier"": {
						""system"": ""urn:oid:2.16.840.1.113883.2.9.2.50.4.1.2"",
						""value"": ""##MPI""
					}
				},
				""authoredOn"": ""##DATAPRESCRIZIONE"",
				""reasonCode"": [
					{
						""coding"": [
##REASON
						]
					}
				],
				""note"": [
##NOTE
				]
			}
		],
		""basedOn"": [
			{
				""reference"": ""###RequestID""
			}
		],
		""status"": ""in-progress"",
		""source"": {
			""reference"": ""###PatientID""
		},
		""item"": [
			{
				""linkId"": ""contactPreference"",
				""answer"": [
					{""valueString"": ""##CONTACTPREF""}
				]
			},
			{
				""linkId"": ""destination"",
				""answer"": [
					{
						""valueCoding"": {
							""system"": ""urn:oid:2.16.840.1.113883.2.9.4.1.1"",
							""code"": ""##USL""
						}
					}
				]
			},
			{
				""linkId"": ""notePreference"",
                ""answer"": [
                    {
                        ""valueString"": ""##NOTA""
                    }
				]
			}
		]
	}
";
            // The stored patient resource is inserted as the first element of "contained", after
            // its own email and phone placeholders are replaced when those keys exist.
            string patientJSON = Store.GetEncrypted("patientJSON", AppState.CurrentCF);
            if (Store.ContainsKey("mailuser", AppState.CurrentCF))
            {
                string email = Store.GetEncrypted("mailuser", AppState.CurrentCF);
                patientJSON = patientJSON.Replace("##EMAIL", email);
            }
            if (Store.ContainsKey("celuser", AppState.CurrentCF))
            {
                string cell = Store.GetEncrypted("celuser", AppState.CurrentCF);
                patientJSON = patientJSON.Replace("##PHONENUMBERMOBILE", cell);
            }

            // Replace is ordinal and case-sensitive, so "##PATIENT" here does not touch
            // "##PatientID", which is filled later with the MPI.
            template = template.Replace("##PATIENT", patientJSON);
            template = template.Replace("##NRE", ricetta.NRE);
            // Maps the prescription priority letter to a FHIR priority: P to routine, D to urgent,
            // B to asap, U to stat; any other value, null included, leaves an empty string.
            if (ricetta.Priorita == "P")
            {
                template = template.Replace("##PRIORITY", "routine");
            }
            else if (ricetta.Priorita == "D")
            {
                template = template.Replace("##PRIORITY", "urgent");
            }
            else if (ricetta.Priorita == "B")
            {
                template = template.Replace("##PRIORITY", "asap");
            } else if (ricetta.Priorita == "U")
            {
                template = template.Replace("##PRIORITY", "stat");
            }
            else
            {
                template = template.Replace("##PRIORITY", "");
            }
            template = template.Replace("##ESENZIONE", ricetta.Esenzione);
            string mpi = Store.GetEncrypted("patientMPI", AppState.CurrentCF);
            template = template.Replace("##MPI", mpi);
            // The template holds "###PatientID", so this leaves a "#" before the MPI; with MPI 123
            // the source reference reads "#123", pointing to a contained resource.
            template = template.Replace("##PatientID", mpi);
            // The same id fills the ServiceRequest "id" and, through "###RequestID", the basedOn
            // reference, so both always match; with no requestID a new token from
            // GetRandomToken(20) is used on each call.
            template = template.Replace("##RequestID", requestID == null ? GetRandomToken(20) : requestID);
            // The zzz specifier writes the UTC offset with a colon, such as +01:00, as FHIR
            // dateTime expects.
            template = template.Replace("##DATAPRESCRIZIONE", ricetta.DataPrescrizione.ToString("yyyy-MM-ddTHH:mm:sszzz"));
            // Any contact type other than Telefono is sent as "email".
            template = template.Replace("##CONTACTPREF", contact == ContactType.Telefono ? "phone" : "email");
            //Determino il destinatario della richiesta (localizzazione del destinatario)
            template = template.Replace("##USL", usl);
            // codici gathers one coding per visit for ServiceRequest.code, and reasonnote gathers
            // one note per visit; both are joined with commas so they form valid JSON array items.
            string codici = "";
            string reasoncode = "";
            string reasonnote = "";
            foreach (Visita v in ricetta.Visite)
            {
                if (codici != "")
                {
                    codici += ",";
                }
                codici += $@"
                    {{
                        ""system"": ""urn:oid:2.16.840.1.113883.2.9.2.50.6.11"",
                        ""code"": ""{v.CodiceCVP}"",
                        ""display"": ""{EscapeJsonText(v.Display)}"",
                        ""version"": ""{v.Versione}""
                    }}";
                if (reasonnote != "")
                {
                    reasonnote += ",";
                }
                // Each note is the CVP code, the description and the doctor's note, escaped
                // together; for code 89.7, description "Visita" and note "controllo" it reads
                // "89.7 Visita Nota del medico: controllo".
                reasonnote += "{\"text\":\"" + EscapeJsonText(v.CodiceCVP + " " + v.Descrizione + " Nota del medico: " + v.NotaDelMedico) + "\"}";
            }
            // Only the first visit supplies the reason code, so Visite must hold at least one
            // visit or this line throws.
            reasoncode += $@"
                    {{
								""system"": ""urn:oid:2.16.840.1.113883.6.103"",
								""code"": ""{ricetta.Visite[0].ReasonCode}"",
								""display"": ""{EscapeJsonText(ricetta.Visite[0].ReasonDisplay)}""
					}}";
            template = template.Replace("##CODE", codici);
            template = template.Replace("##REASON", reasoncode);
            template = template.Replace("##NOTE", reasonnote);
            // The free-text note is escaped because the user types it; "##NOTA" does not match
            // "##NOTE", so the two replacements do not overlap.
            template = template.Replace("##NOTA", EscapeJsonText(nota));
            return template;
        }




        /// <summary>
        /// Recupera la lista dei contatti CUP possibili per una prescrizione
        /// </summary>
        /// <returns>La lista dei contatti CUP possibili</returns>
        public async static Task<JObject> RVE_139_GetCUPContacts()
        {
            // Uses the credentials shared with call 140; a null reply leaves both the cache and
            // the flag as they were.
            JObject content = await ConvertJsonToJObject(StaticVariables.RVE139, StaticVariables.username139_140, StaticVariables.password139_140);
            if (content != null)
            {
                // Cached under the "allusers" scope so the lookup overload can read it no matter
                // which user is current.
                Store.Set<string>("CUP", content.ToString(), "allusers");
                AppState.GotDatiContattoCUP = true;
            }
            return content;
        }

        /// <summary>
        /// Looks up the phone contact for a ULSS code and a service name in the cached list: the
        /// first "content" entry whose "ulss" equals cup, then the array under the key servizio,
        /// then its first element with "tipo" equal to "phone", returning its "contatto" value.
        /// </summary>
        public static string RVE_139_GetCUPContacts(string cup, string servizio)
        {
            JObject contatti = JObject.Parse(Store.Get<string>("CUP", "allusers"));
            if (contatti != null)
            {
                try
                {
                    // If any step finds nothing, First throws and the catch below makes the method
                    // return null; a missing key makes the indexer return null and the following
                    // call throws, with the same outcome.
                    return (string)contatti["content"].Where(x => (string)x["ulss"] == cup).First()[servizio].Where(x => (string)x["tipo"] == "phone").First()["contatto"];
                }
                catch (Exception e)
                {

                }
            }
            return null;
        }




        /// <summary>
        /// Recupera dal backend i dettagli sull'eleggibilità di una prescrizione all'inoltro CUP in aggiunta all'esenzione
        /// </summary>

        public async static Task<bool> RVE_140_GetPrescriptionDetails(string productCode, PrescrizioneVisita prescrizione)
        {
            // An empty product code returns false without marking the prescription as in error.
            if (string.IsNullOrEmpty(productCode))
            {
                return false;
            }

            JObject response = new JObject();

            // Only '#' and '^' are percent-encoded, and they are encoded in the whole query; the
            // code "A^B#1" becomes "codice=A%5EB%231".
            response = await ConvertJsonToJObject(StaticVariables.RVE140 + "?" + ("codice=" + productCode + "&priorita=" + prescrizione.Priorita).Replace("#", "%23").Replace("^", "%5E"), StaticVariables.username139_140, StaticVariables.password139_140);

            if (response != null)
            {
                try
                {
                    // All four flags must exist and be booleans; a missing field or a wrong type
                    // throws, and the catch marks the prescription as in error.
                    prescrizione.Prenotabile = (bool)response["action"]["prenotabile"];
                    prescrizione.Form = (bool)response["action"]["form"];
                    prescrizione.Laboratorio = (bool)response["laboratorio"];
                    prescrizione.Chiamata = (bool)response["chiamata"];
                    // Copies the backend description onto every visit whose Codice equals the
                    // "codice" of a "cvp" node; visits with no matching node keep their
                    // description.
                    foreach (JObject node in response["cvp"])
                    {
                        string name = node["descrizione"].ToString();
                        string v = node["codice"].ToString();
                        if (prescrizione.Visite.Where(x => x.Codice == v).Any())
                        {
                            foreach (Visita visit in prescrizione.Visite.Where(x => x.Codice == v))
                            {
                                visit.Descrizione = name;

                            }
                        }
                    }
                }
                catch
                {
                    prescrizione.InError = true;
                    return false;
                }
            }
            else
            {
                prescrizione.InError = true;
                return false;
            }
            return true;
        }
        /// <summary>
        /// Stores the image as Base64 together with its orientation; null or empty input writes
        /// nothing, so an earlier selfie stays in place.
        /// </summary>
        public static void SetSelfie(byte[] bb, string user, int orientation)
        {
            if ((bb != null) && (bb.Length > 0))
            {
                Store.Set<string>("selfie", Convert.ToBase64String(bb), user);
                Store.Set<string>("selfie_orientation", orientation.ToString(), user);
            }
        }
        /// <summary>
        /// Returns null when the user has no selfie stored.
        /// </summary>
        public static MemoryStream GetSelfie(string user)
        {
            if (Store.ContainsKey("selfie", user))
                return new MemoryStream(Convert.FromBase64String(Store.Get<string>("selfie", user)));
            return null;
        }
        /// <summary>
        /// Defaults to 0 when no orientation was saved.
        /// </summary>
        public static int GetSelfieOrientation(string user)
        {
            if (Store.ContainsKey("selfie_orientation", user))
                return int.Parse(Store.Get<string>("selfie_orientation", user));
            return 0;

        }
        /// <summary>
        /// Dates are parsed with the current culture, so they must have been written in a format
        /// that culture accepts; DateTime.MinValue means never set.
        /// </summary>
        public static DateTime GetLastUpdate(string user)
        {
            if (Store.ContainsKey("LastUpdate", user))
                return DateTime.Parse(Store.Get<string>("LastUpdate", user));
            return DateTime.MinValue;

        }
        public static DateTime GetTokenTime(string user)
        {
            if (Store.ContainsKey("TokenTime", user))
                return DateTime.Parse(Store.Get<string>("TokenTime", user));
            return DateTime.MinValue;

        }



        /// <summary>
        /// Merges a document bundle into the stored prescriptions and dispensed drugs in three
        /// passes over "entry": prescriptions first, then workflow events such as cancellation or
        /// dispensing, then complete dispensing documents. The order matters, because the later
        /// passes look up numbers added by the first. Saves both lists and returns true; exceptions
        /// from the parsing are not caught here.
        /// </summary>
        public async static Task<bool> UnpackRicette(JObject ricette, string user)
        {
            List<Prescrizione> prescrizioni = GetPrescrizioni(user);
            List<Farmaco> farmaciErogati = GetFarmaciErogati(user);
            // A bundle without "entry" returns true without saving, so the stored lists stay as
            // they were.
            if (ricette["entry"] == null)
            {
                return true;
            }
            // Innanzitutto bisogna recuperare le prescrizioni e poi le erogazioni associate
            foreach (JObject ricetta in ricette["entry"])
            {
                string url = (string)ricetta["resource"]["content"][0]["attachment"]["url"];
                if ((string)ricetta["resource"]["type"]["coding"][0]["code"] == "57833-6")
                {
                    // E' una prescrizione
                    Prescrizione prescrizione = new Prescrizione();
                    string numeroricetta = (string)ricetta["resource"]["masterIdentifier"]["value"];
                    // Keeps the text after the first '^'; "X^123" gives "123", and a value with no
                    // '^' is kept whole because IndexOf returns -1.
                    numeroricetta = numeroricetta.Substring(numeroricetta.IndexOf('^') + 1);
                    prescrizione.NumeroRicetta = numeroricetta;
                    // A null state skips the document, so prescriptions with no workflow state in
                    // the bundle are neither added nor updated.
                    string stato = RecuperaStatoDaWorkflow(numeroricetta, ricette);
                    if (stato != null)
                    {
                        prescrizione.Stato = stato;
                        // A known prescription only gets its state updated; the document is
                        // downloaded only for numbers not yet in the list.
                        if (prescrizioni.Where(x => x.NumeroRicetta == numeroricetta).Any())
                        {
                            prescrizioni.Where(x => x.NumeroRicetta == numeroricetta).First().Stato = stato;
                        }
                        else if (await RecuperaDocumento(prescrizione, farmaciErogati, stato, url, user))
                        {
                            prescrizioni.Add(prescrizione);
                        }
                    }
                }
            }



            // E' una ricetta, devo cercare se ci sono dei successori (annullamento, erogazione) e in tal caso aggiornare i dati
            foreach (JObject ricetta in ricette["entry"])
            {
                string url = (string)ricetta["resource"]["content"][0]["attachment"]["url"];
                if ((string)ricetta["resource"]["type"]["coding"][0]["code"] == "urn:oid:2.16.840.1.113883.2.9.2.50.11.1.2")
                {
                    // E' un'annullamento
                    string numeroricetta = (string)ricetta["resource"]["context"]["related"][0]["identifier"]["value"];
                    // The state is the code of the first event coding with that system; if none
                    // matches, First throws.
                    string stato = (string)ricetta["resource"]["context"]["event"]["coding"].Where(x => (string)x["system"] == "regioneveneto eventCodeList v1").First()["code"];
                    if (!prescrizioni.Where(x => x.NumeroRicetta == numeroricetta).Any())
                    {
                        // La prescrizione corrispondente non è in lista, la aggiungo
                        Prescrizione prescrizione = new Prescrizione();
                        // A prescription not found in the list is fetched by number from DOC_XML,
                        // so later steps can use it.
                        if (await RecuperaDocumento(prescrizione, farmaciErogati, stato, StaticVariables.DOC_XML + numeroricetta, user))
                        {
                            prescrizioni.Add(prescrizione);
                        }
                    }
                    // A cancelled prescription is removed, including one just added above.
                    if (stato == "ANNULLATA")
                    {
                        if (prescrizioni.Where(x => x.NumeroRicetta == numeroricetta).Any())
                        {
                            prescrizioni.Remove(prescrizioni.Where(x => x.NumeroRicetta == numeroricetta).First());
                        }
                    }
                    else if (stato == "EROGATA")
                    {
                        //C'è un problema nella data di indicizzazione, nel caso di erogazioni totali c'è una lunghezza maggiore di 10
                        string dataerogazione = (string)ricetta["resource"]["indexed"]; //la data dell'erogazione è quella di avvenuta indicizzazione --> problema nell'erogazione totale
                        // A long indexed value is read as month/day/year from its first 10
                        // characters and rewritten; "03/15/2024 10:00" gives "15 03 2024", while
                        // shorter values are passed on unchanged.
                        if (dataerogazione.Length > 10)
                        {
                            dataerogazione = DateTime.ParseExact(dataerogazione.Substring(0, 10), "MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture).ToString("dd MM yyyy");
                        }
                        // The separate dispensing record is created only when no "60590-7"
                        // document in the bundle refers to this number; otherwise the third pass
                        // handles it.
                        if (!ricette["entry"].Where(x => (string)x["resource"]["type"]["coding"][0]["code"] == "60590-7").Where(y => y["resource"]["context"]["related"].Any() && (string)y["resource"]["context"]["related"][0]["identifier"]["value"] == numeroricetta).Any())
                        {
                            // La prescrizione corrispondente non è in lista (è stata annullata), aggiungo l'erogazione generata
                            ErogazioneDaPrescrizione(numeroricetta, url, user, prescrizioni, farmaciErogati, dataerogazione);
                        }
                    }
                    else
                    {
                        // Any other event state only updates a prescription already in the list.
                        if (prescrizioni.Where(x => x.NumeroRicetta == numeroricetta).Any())
                        {
                            prescrizioni.Where(x => x.NumeroRicetta == numeroricetta).First().Stato = stato;
                        }
                    }

                }
            }

            // Successivamente si cerca e si processano le erogazioni complete
            foreach (JObject ricetta in ricette["entry"])
            {
                string url = (string)ricetta["resource"]["content"][0]["attachment"]["url"];
                if ((string)ricetta["resource"]["type"]["coding"][0]["code"] == "60590-7")
                {
                    // E' una erogazione (completa)
                    string numeroricetta = (string)ricetta["resource"]["context"]["related"][0]["identifier"]["value"];
                    // Strips the prefix up to the first '^' so the number matches the ones stored
                    // in the first pass.
                    numeroricetta = numeroricetta.Substring(numeroricetta.IndexOf('^') + 1);
                    Prescrizione prescrizione = new Prescrizione();
                    string stato = RecuperaStatoDaWorkflow(numeroricetta, ricette);
                    if (stato != null)
                    {
                        prescrizione.Stato = stato;
                        prescrizione.NumeroRicetta = numeroricetta;
                        // The downloaded document replaces every list entry with the same number,
                        // or is added when the number is new.
                        if (await RecuperaDocumento(prescrizione, farmaciErogati, stato, url, user))
                        {

                            if (!prescrizioni.Where(x => x.NumeroRicetta == numeroricetta).Any())
                            {
                                prescrizioni.Add(prescrizione);
                            }
                            else
                            {
                                for (int t = 0; t < prescrizioni.Count(); t++)
                                {
                                    if (prescrizioni[t].NumeroRicetta == numeroricetta)
                                    {
                                        prescrizioni[t] = prescrizione;
                                    }
                                }
                            }
                        }
                    }
                    // Runs for every complete dispensing document, even when no workflow state was
                    // found; the indexed value must be readable as a DateTime.
                    await Erogazione(numeroricetta, url, user, prescrizioni, farmaciErogati, ((DateTime)ricetta["resource"]["indexed"]).ToString("dd MM yyyy"));
                }
            }
            // Cancello le ricette più vecchie di un mese
            for (int i = prescrizioni.Count() - 1; i >= 0; i--)
            {
                // Prescriptions whose date is more than 31 days before now are dropped.
                if (DateTime.Now.Subtract(prescrizioni[i].DataPrescrizione).TotalDays > 31)
                {
                    prescrizioni.RemoveAt(i);
                }
            }

            // Salvo la lista per usi futuri
            SetPrescrizioni(prescrizioni, user);
            // Dispensed drugs are saved after the prescriptions and are not filtered by age.
            SetFarmaciErogati(farmaciErogati, user);
            return true;
        }






    }
}
