/*
 * Builds and sends requests to a health-records backend and turns the replies into app state. One
 * method sends a FHIR message bundle that cancels a booked appointment. Several ITI-67 document
 * queries are parsed into consent flags or document references, or handed to unpack helpers. Other
 * methods fetch a document as PDF bytes, build a URL carrying an RSA-encrypted tax code, and look
 * up contact details. Most methods read patient data from the encrypted Store under a tax code
 * held in AppState and send AppState.Token with each request. The certificate queries fill in the
 * repository id, entry id and format code that TraduttoreFSEr_ITI43 needs to retrieve a file.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using JalriZa.Models;
using JalriZa.State;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Linq;
using System.Collections.Specialized;
using System.Threading;
using JaltaRia.AuthenticationSdk;

namespace JalriZa
{
    partial class BackendManager
    {
        /// <summary>
        /// Fills the bundle template by plain string replacement, posts it and returns whatever
        /// ManageAppointmentDeleteResponse decides; statofinale and salvaPrescrizione only pass
        /// through to that handler. It returns false when the Appointment cannot be rebuilt, when
        /// Post returns null and when Post throws.
        /// </summary>
        public async static System.Threading.Tasks.Task<Boolean> RVE_29_AppointmentDelete(BusinessObjects.PrescrizioneVisita ricetta, string statofinale, bool salvaPrescrizione = true, bool fromUserAction = false)
        {
            // The transaction code is the target handed to Post below.
            String TransactionCode = StaticVariables.RVE29;
            // Placeholders start with ##. ##PATIENT and ##APPOINTMENT take whole JSON objects, and
            // ##CODE, ##REASON and ##NOTE take comma-joined array items. Every other placeholder
            // sits inside quotes, so its value must already be escaped, which JsonStringContent
            // does.
            String requestTemplate =
@"{
    ""resourceType"": ""Bundle"",
    ""type"": ""message"",
    ""entry"": [
        {
            ""resource"": {
                ""destination"": [
                    {
                        ""endpoint"": """",
                        ""target"": {
                            ""identifier"": {
                                ""system"": ""##OIDCUP"",
                                ""value"": ""##CUP""
                            }
                        }
                    }
                ],
                ""eventUri"": ""urn:uuid:7f018452-3e5e-4198-89c1-4c7c3a3d8647"",
                ""id"": ""##ID"",
                ""resourceType"": ""MessageHeader"",
                ""sender"": {
                    ""identifier"": {
                        ""system"": ""urn:oid:2.16.840.1.113883.2.9.2.50.4.5"",
                        ""value"": ""urn:uuid:10dc7b40-7b73-42e2-97cb-071cee640b4a""
                    }
                },
                ""source"": {""endpoint"": """"}
            }
        },
        {
            ""resource"": ##PATIENT
        },
        {
            ""resource"": {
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
                ""quantityQuantity"": {""value"": ""5""},
                ""subject"": {
                    ""identifier"": {
                        ""system"": ""urn:oid:2.16.840.1.113883.2.9.2.50.4.1.2"",
                        ""value"": ""##MPI""
                    }
                },
                ""occurrencePeriod"": {
					""start"": """",
					""end"": """"
				},
               ""authoredOn"": ""##DATAPRESCRIZIONE"",
                ""requester"": {
                    ""identifier"": {
                        ""system"": ""urn:oid:2.16.840.1.113883.2.9.4.3.2"",
                        ""value"": ""##CFMEDICO""
                    }
                },
                ""reasonCode"": [
                    {
                        ""coding"": [
##REASON
                        ]
                    }
                ],
                ""supportingInfo"": [
                    {
                        ""identifier"": {
                            ""system"": ""urn:oid:2.16.840.1.113883.2.9.4.1.1"",
                            ""value"": ""##ASLMEDICO""
                        }
                    }
                ],
                ""note"": [
##NOTE
                ]
            }
        },
        {
            ""resource"": ##APPOINTMENT
        }
    ]
}
";
            // Patient JSON, e-mail and mobile number are all read from the encrypted Store under
            // the currently selected tax code, not the login one.
            string patient = Store.GetEncrypted("patientJSON", AppState.CurrentCF); 
			string useremail = Store.GetEncrypted("mailuser", AppState.CurrentCF);
            string usercel = Store.GetEncrypted("celuser", AppState.CurrentCF);
			// Contact values are escaped before they replace the placeholders inside the stored
			// patient text, so a quote or backslash in them cannot break the JSON.
			patient = patient.Replace("##PHONENUMBERMOBILE", JsonStringContent(usercel));
			patient = patient.Replace("##EMAIL", JsonStringContent(useremail));
			// The patient text goes in unescaped as a JSON object. It is inserted before the later
			// replacements, so any ##PatientID it carries is filled at the MPI step.
			requestTemplate = requestTemplate.Replace("##PATIENT", patient);
            requestTemplate = requestTemplate.Replace("##NRE", JsonStringContent(ricetta.NRE));
            // Priority letters map as P to routine, D to urgent, B to asap and U to stat. The
            // comparison is case-sensitive, so "p", null or any other value leaves an empty
            // priority string.
            if (ricetta.Priorita == "P") requestTemplate = requestTemplate.Replace("##PRIORITY", "routine");
            else if (ricetta.Priorita == "D") requestTemplate = requestTemplate.Replace("##PRIORITY", "urgent");
            else if (ricetta.Priorita == "B") requestTemplate = requestTemplate.Replace("##PRIORITY", "asap");
            else if (ricetta.Priorita == "U") requestTemplate = requestTemplate.Replace("##PRIORITY", "stat");
			else requestTemplate = requestTemplate.Replace("##PRIORITY", "");
            requestTemplate = requestTemplate.Replace("##ESENZIONE", JsonStringContent(ricetta.Esenzione));
            // One MPI value fills both the ServiceRequest subject and any ##PatientID that the
            // patient JSON brought in.
            var MPI = Store.GetEncrypted("patientMPI", AppState.CurrentCF);
            requestTemplate = requestTemplate.Replace("##MPI", JsonStringContent(MPI));
            requestTemplate = requestTemplate.Replace("##PatientID", JsonStringContent(MPI));
            // The MessageHeader id and the ServiceRequest id each come from their own
            // GetRandomToken(20) call and are inserted without escaping.
            requestTemplate = requestTemplate.Replace("##ID", BackendManager.GetRandomToken(20));
            requestTemplate = requestTemplate.Replace("##RequestID", BackendManager.GetRandomToken(20));
            // The zzz specifier writes the local offset with a colon, for example +01:00, as an
            // ISO-style timestamp needs.
            requestTemplate = requestTemplate.Replace("##DATAPRESCRIZIONE", ricetta.DataPrescrizione.ToString("yyyy-MM-ddTHH:mm:sszzz"));
            // The caller's flag picks the destination. A user action targets the booked CUP with
            // one system OID; otherwise the fixed value "050" is used with another OID.
            if (fromUserAction) 
			{
				requestTemplate = requestTemplate.Replace("##CUP", JsonStringContent(ricetta.PrenotazioneBooked.CUP));
				requestTemplate = requestTemplate.Replace("##OIDCUP", "urn:oid:2.16.840.1.113883.2.9.4.1.1");
			}
            else 
			{
				requestTemplate = requestTemplate.Replace("##CUP", "050");
				requestTemplate = requestTemplate.Replace("##OIDCUP", "urn:oid:2.16.840.1.113883.2.9.4.2.1");
			}
			requestTemplate = requestTemplate.Replace("##ASLMEDICO", JsonStringContent(ricetta.AziendaULSSDelMedico));
            requestTemplate = requestTemplate.Replace("##CFMEDICO", JsonStringContent(ricetta.MedicoPrescrittoreCF));
            // Each visit adds one coding item and one note item. A comma goes in only before items
            // after the first, so the fragments form valid array content. An empty Visite list
            // leaves both strings empty.
            string code = "";
            string reason = "";
            string note = "";
            foreach (var visita in ricetta.Visite)
            {
                if (code != "") code += ",";
                code +=
$@"
                    {{
                        ""system"": ""urn:oid:2.16.840.1.113883.2.9.2.50.6.11"",
                        ""code"": ""{JsonStringContent(visita.CodiceCVP)}"",
                        ""display"": ""{JsonStringContent(visita.Display)}"",
                        ""version"": ""{JsonStringContent(visita.Versione)}""
                    }}";
                if (reason != "") reason += ",";
				
				if(note != "") note += ",";
				note += @"{""text"":""" + JsonStringContent(visita.NotaDelMedico) + @"""}";
            }
            // The reason coding is built once, from the first visit only. This requires at least
            // one visit: an empty Visite list makes the indexing throw here, outside any try
            // block.
            reason +=
$@"
                    {{
								""system"": ""urn:oid:2.16.840.1.113883.6.103"",
								""code"": ""{JsonStringContent(ricetta.Visite[0].ReasonCode)}"",
								""display"": ""{JsonStringContent(ricetta.Visite[0].ReasonDisplay)}""
					}}";
            
            // These fragments land inside the template's coding and note arrays, which supply the
            // surrounding brackets.
            requestTemplate = requestTemplate.Replace("##CODE", code);
            requestTemplate = requestTemplate.Replace("##REASON", reason);
			requestTemplate = requestTemplate.Replace("##NOTE", note);
			try 
			{
                // The Appointment is deep-cloned so that stripping it does not alter the stored
                // booking. Every property named contained, at any depth, is removed. ToList
                // finishes the Descendants walk before any removal, because removing nodes during
                // that enumeration would break it.
                var appointment = ricetta.PrenotazioneBooked.Appointment.DeepClone();
                ((JObject)appointment).Descendants().OfType<JProperty>().Where(attr => attr.Name == "contained").ToList().ForEach(el => ((JToken)el).Remove());
                // The booked Slot and Location become the new contained array. This array is
                // appended as the Appointment's last property.
                JArray contained = new JArray { ricetta.PrenotazioneBooked.Slot, ricetta.PrenotazioneBooked.Location };
				// Last() throws on an Appointment with no properties. A null or non-object
				// Appointment also fails above; in every such case the catch returns false before
				// anything is sent.
				appointment.Last().AddAfterSelf(new JProperty("contained", contained));
				requestTemplate = requestTemplate.Replace("##APPOINTMENT", appointment.ToString());
            }
			catch (Exception) 
			{
                return false;
			}
			
			
            try
            {
                // The bundle is posted with the FHIR JSON media type. Only a non-null reply
                // reaches the response handler; a null reply or an exception falls through to
                // false.
                JObject res = await Post(TransactionCode, requestTemplate, "application/fhir+json");
                if(res != null)
                {
                    return ManageAppointmentDeleteResponse(res, ricetta, statofinale, salvaPrescrizione);
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Escapes a string for insertion between quotes that already exist. JsonConvert.ToString
        /// wraps the value in double quotes and escapes it, and the Substring strips that outer
        /// pair. For example, a"b becomes "a\"b" and then a\"b. Null gives an empty string, so
        /// missing fields turn into "".
        /// </summary>
        private static string JsonStringContent(string value)
        {
            if (value == null) return "";
            string quoted = JsonConvert.ToString(value);
            return quoted.Substring(1, quoted.Length - 2);
        }

        /// <summary>
        /// Uses the current local time as the upper bound of the indexed window.
        /// </summary>
        public static async System.Threading.Tasks.Task<JObject> ITI67_GetDocumentReference(string mpi, string user, DateTime dateFrom)
        {
            DateTime dateTo = DateTime.Now;
            return await ITI67_GetDocumentReference(mpi, user, dateFrom, dateTo);
        }

        /// <summary>
        /// Queries document references for the patient's MPI and a fixed set of type codes within
        /// an indexed window. It returns the reply only if UnpackRicette succeeds, and null when
        /// there is no reply or unpacking fails.
        /// </summary>
        public static async System.Threading.Tasks.Task<JObject> ITI67_GetDocumentReference(string mpi, string user, DateTime dateFrom, DateTime dateTo)
        {
            var jo = new JObject();
            string TransactionCode = StaticVariables.ITI67;

            string strDateFrom = "";
            // The time is captured before the request, so the value saved under ITI67_Date marks
            // when the query started.
            DateTime now = DateTime.Now;

                    // The lower bound is converted to UTC, shifted by two hours, moved back one
                    // day and cut to minutes. A dateFrom of 10:00 local at UTC+1 becomes 09:00
                    // UTC, then 11:00, on the previous day. The gt operator excludes that instant
                    // itself.
                    strDateFrom = "&indexed=gt" + dateFrom.ToUniversalTime().AddHours(2).AddDays(-1).ToString("yyyy-MM-ddTHH:mm");

            // The MPI is concatenated unencoded after the system and a '|'. The upper bound is
            // dateTo in UTC plus three hours, compared with lt.
            jo = await ConvertJsonToJObject(TransactionCode
                          + "?patient.identifier=urn:oid:2.16.840.1.113883.2.9.2.50.4.1.2|" + mpi
                          + "&type=urn:oid:2.16.840.1.113883.6.1|57833-6,urn:oid:2.16.840.1.113883.6.1|60590-7,urn:oid:2.16.840.1.113883.2.9.2.50.11.1|urn:oid:2.16.840.1.113883.2.9.2.50.11.1.2"
                          + strDateFrom
                          + "&indexed=lt" + dateTo.ToUniversalTime().AddHours(3).ToString("yyyy-MM-ddTHH:mm"),
                          "",
                          "",
                          AppState.Token);

            if(jo != null)
            {
                // The timestamp is saved before unpacking, so it is recorded even when
                // UnpackRicette fails and null is returned.
                Store.Set<DateTime>("ITI67_Date", now, user);
                if(await UnpackRicette(jo, user)) return jo;
                return null;
            }
            else
            {
                return null;
            }
            
        }


        /// <summary>
        /// Runs the same windowed query with other type codes and a format filter, then reports a
        /// status code. It returns 0 when UnpackVisite succeeds, 1 when unpacking fails and 2 when
        /// no reply arrived.
        /// </summary>
        public static async System.Threading.Tasks.Task<int> ITI67_GetDocumentReference_Visite(string mpi, string user, DateTime dateFrom, DateTime dateTo)
        {
            var jo = new JObject();
            string TransactionCode = StaticVariables.ITI67;

            string strDateFrom = "";

            strDateFrom = "&indexed=gt" + dateFrom.ToUniversalTime().AddHours(2).AddDays(-1).ToString("yyyy-MM-ddTHH:mm");

            jo = await ConvertJsonToJObject(TransactionCode
                          + "?patient.identifier=urn:oid:2.16.840.1.113883.2.9.2.50.4.1.2|" + mpi
                          + "&type=urn:oid:2.16.840.1.113883.6.1|57832-8,urn:oid:2.16.840.1.113883.2.9.2.50.11.1|urn:oid:2.16.840.1.113883.2.9.2.50.11.1.1"
                          + strDateFrom
                          + "&indexed=lt" + dateTo.ToUniversalTime().AddHours(3).ToString("yyyy-MM-ddTHH:mm")
                          + "&format=regioneveneto formatCodes v1|urn:rve:mef:preMEF:2013:ePrescription,urn:oid:1.3.6.1.4.1.19376.1.2.3|urn:ihe:iti:xdw:workflowDoc:2011",
                          "",
                          "",
                          AppState.Token);

            if (jo != null)
            {
                if (await UnpackVisite(jo, user)) return 0;
                return 1;
            }
            else
            {
                return 2;
            }

        }

		/// <summary>
		/// Looks up three consent document types. Each entry's context.event codings are checked
		/// against three codes, which set C1, C2 and C3. The method returns C1, and
		/// BackendIsWorking records whether the reply could be used.
		/// </summary>
		public static async System.Threading.Tasks.Task<Boolean> ITI67_GetConsensi(string mpi, string user)
		{
			var jo = new JObject();

			string TransactionCode = StaticVariables.ITI67;

			jo = await ConvertJsonToJObject(
                    TransactionCode
					+ "?patient.identifier=urn:oid:2.16.840.1.113883.2.9.2.50.4.1.2|" + mpi
					+ "&type=regioneveneto typeCodes list v1|Consenso FSEr,regioneveneto typeCodes list v1|Consenso Consultazione,regioneveneto typeCodes list v1|Consenso Alimentazione Pregresso FSEr",
                    "",
                    "",
                    AppState.Token);
            

			if (jo != null)
			{
                bool consenso1 = false;
                bool consenso2 = false;
                bool consenso3 = false;
				// A reply with no entries counts as a working backend with no main consent. Only
				// C1 is reset to false; C2 and C3 keep their earlier values before the save.
				if (jo["entry"] != null && jo["entry"].Any())
				{
                    try
                    {
                        foreach (var entry in jo["entry"])
                        {
                            // Codings that lack a system or code are skipped. An entry without
                            // context, event or coding throws, and the catch marks the backend as
                            // not working. Because the flags are assigned only after every entry
                            // is scanned, a failure leaves them untouched.
                            foreach (var coding in ((JObject)entry["resource"]["context"]["event"])["coding"].ToList<JToken>().Where(token => ((JObject)token)["system"] != null && ((JObject)token)["code"] != null))
                            {
                                if (coding["code"].Value<string>() == "urn:oid:2.16.840.1.113883.2.9.2.50.4.13.1") consenso1 = true;
                                if (coding["code"].Value<string>() == "urn:oid:2.16.840.1.113883.2.9.2.50.4.13.2") consenso2 = true;
                                if (coding["code"].Value<string>() == "urn:oid:2.16.840.1.113883.2.9.2.50.4.13.13") consenso3 = true;
                            }
                        }

                        // Flags start false each call, so a consent that appears in no entry is
                        // cleared here and saved for the user.
                        AppState.Consensi.C1 = consenso1;
						AppState.Consensi.C2 = consenso2;
						AppState.Consensi.C3 = consenso3;
						AppState.Consensi.SaveTostore(user);
                        AppState.Consensi.BackendIsWorking = true;
                        return consenso1;
                    }
                    catch (Exception)
                    {
                        AppState.Consensi.BackendIsWorking = false;
                    }

                    
				}
				else
				{
					AppState.Consensi.C1 = false;
					AppState.Consensi.BackendIsWorking = true;
					AppState.Consensi.SaveTostore(user);
					return false;
				}
			}
			else
			{
				AppState.Consensi.BackendIsWorking = false;
			}
            // Reached on a null reply or a parse failure. The last saved flags are reloaded, and
            // the stored C1 is returned.
            AppState.Consensi.LoadFromstore(user);

            return AppState.Consensi.C1;

		}
        
        /// <summary>
        /// Uses only the first entry of the reply. The entry id and repository id come from the
        /// attachment URL's query string, and the format code comes from the content. Any parsing
        /// failure marks the backend as not working and returns null, as does an empty or missing
        /// reply.
        /// </summary>
        public static async System.Threading.Tasks.Task<DocumentReference> ITI67_GetCertificatoVaccinale(string mpi, string user)
        {
            var jo = new JObject();

            string TransactionCode = StaticVariables.ITI67;

            jo = await ConvertJsonToJObject(
                    TransactionCode
                    + "?patient.identifier=urn:oid:2.16.840.1.113883.2.9.2.50.4.1.2|" + mpi
                    + "&type=2.16.840.1.113883.6.1|30964-1",
                    "",
                    "",
                    AppState.Token);


            if (jo != null)
            {
                
                if (jo["entry"] != null && jo["entry"].Any())
                {
                    try
                    {
                        var doc = (JObject)jo["entry"][0];
                        var ctx = (JObject)doc["resource"]["context"];

                        // Missing id or repoId parameters make Get return null for that field
                        // rather than throw.
                        NameValueCollection strParams = new Uri((String)doc["resource"]["content"][0]["attachment"]["url"]).ParseQueryString();

                        DocumentReference documentReference = new DocumentReference();
                        documentReference.DocumentEntryUniqueId = strParams.Get("id");
                        documentReference.RepositoryUniqueId = strParams.Get("repoId");

                        documentReference.FormatCode = new Models.Coding();
                        documentReference.FormatCode.Code = (string)doc["resource"]["content"][0]["format"]["code"];
                        documentReference.FormatCode.System = (string)doc["resource"]["content"][0]["format"]["system"];

                        // The creation time is set to the moment of parsing, not read from the
                        // document.
                        documentReference.Created = DateTime.Now;

                        var codings = (JArray)doc["resource"]["type"]["coding"];

                        // If no coding has that system, FirstOrDefault yields null, the indexing
                        // throws, and the catch returns null.
                        documentReference.TypeCode = (string)codings.FirstOrDefault(c => (string)c["system"] == "2.16.840.1.113883.6.1")["code"];

                        return documentReference;
                    }
                    catch (Exception)
                    {
                        AppState.Consensi.BackendIsWorking = false;
                        return null;
                    }


                }
                else
                {
                    return null;
                }
            }
            return null;

        }

        /// <summary>
        /// Builds a document reference for every entry of the reply and returns an empty list for
        /// none. A null reply or a missing or empty entry array returns null, not an empty list.
        /// </summary>
        public static async System.Threading.Tasks.Task<List<DocumentReference>> ITI67_GetCertificatoDGC(string mpi, string user)
        {
            var tempList = new List<DocumentReference>();
            var jo = new JObject();

            string TransactionCode = StaticVariables.ITI67;

            jo = await ConvertJsonToJObject(
                    TransactionCode
                    + "?patient.identifier=urn:oid:2.16.840.1.113883.2.9.2.50.4.1.2|" + mpi
                    + "&type=2.16.840.1.113883.6.1|97500-3",
                    "",
                    "",
                    AppState.Token);


            if (jo != null)
            {

                if (jo["entry"] != null && jo["entry"].Any())
                {
                    try
                    {
                        // Each entry must be a JSON object; anything else throws an invalid cast,
                        // and the outer catch discards the whole list.
                        foreach (JObject entry in jo["entry"])
                        {
                            var ctx = (JObject)entry["resource"]["context"];


                            NameValueCollection strParams = new Uri((String)entry["resource"]["content"][0]["attachment"]["url"]).ParseQueryString();

                            DocumentReference documentReference = new DocumentReference();
                            documentReference.DocumentEntryUniqueId = strParams.Get("id");
                            documentReference.RepositoryUniqueId = strParams.Get("repoId");

                            documentReference.FormatCode = new Models.Coding();
                            documentReference.FormatCode.Code = (string)entry["resource"]["content"][0]["format"]["code"];
                            documentReference.FormatCode.System = (string)entry["resource"]["content"][0]["format"]["system"];

                            var codings = (JArray)entry["resource"]["type"]["coding"];

                            documentReference.TypeCode = (string)codings.FirstOrDefault(c => (string)c["system"] == "2.16.840.1.113883.6.1")["code"];
                            // A FormatException while reading created skips only that entry. Any
                            // other exception reaches the outer catch and returns null for the
                            // whole call.
                            try
                            {
                                documentReference.Created = (DateTime)entry["resource"]["created"];
                                tempList.Add(documentReference);
                            }
                            catch(FormatException)
                            {
                                continue;
                            }
                            
                        }

                        return tempList;
                    }
                    catch (Exception)
                    {
                        AppState.Consensi.BackendIsWorking = false;
                        return null;
                    }


                }
                else
                {
                    return null;
                }
            }
            return null;

        }
        /// <summary>
        /// Asks the document service for one document and returns its PDF bytes. The request is a
        /// JSON body built from the reference's repository id, entry id and format code. It returns
        /// null for a null reference, a non-success status, an esito other than OK, a timeout, or
        /// any exception, which is printed to the console.
        /// </summary>
        public static async System.Threading.Tasks.Task<byte[]> TraduttoreFSEr_ITI43(string mpi, string user, DocumentReference documentReference)
        {
            if (documentReference == null) return null;
            
            // A new Random is created on every call, and the transaction id lies between 0 and
            // 99999998.
            Random rnd = new Random();
            JObject jrequest = new JObject
                       (
                           new JProperty("idTransazione", rnd.Next(99999999)),
                           new JProperty("transazione", "ITI-43"),
                           new JProperty("operazione", "view"),
                           new JProperty("sourceSubjectId", user + "^^^&amp;2.16.840.1.113883.2.9.4.3.2&amp;ISO"),
                           new JProperty("retrieveParameters",
                                new JObject(
                                    new JProperty("repositoryUniqueId", documentReference.RepositoryUniqueId),
                                    new JProperty("uniqueId", documentReference.DocumentEntryUniqueId),
                                    new JProperty("formatCode",
                                        new JObject(
                                            new JProperty("code", documentReference.FormatCode.Code),
                                            new JProperty("display", documentReference.FormatCode.Display),
                                            new JProperty("codingScheme", documentReference.FormatCode.System)
                                        )
                                    )
                                )
                            )
                        );

            // A fresh client is created for each call. The Authorization header is added only when
            // a token is present, so an empty token sends the request without it.
            HttpClient client = new HttpClient();

            string token = AppState.Token;
            if (!String.IsNullOrEmpty(token))
            {
                client.DefaultRequestHeaders.Add("Authorization", "IHE-SAML " + token);
            }
            string redirUrl = StaticVariables.GET_PDF_REFERTO;
            try
            {
                // The post runs on the thread pool and waits at most SOCKET_TIMEOUT. WaitAny
                // returns -1 on a timeout; the request is then cancelled and an exception thrown,
                // which the catch below turns into null. taskk.Result rethrows a failed post, and
                // that is caught the same way.
                var response = await Task.Run(() =>
                {
                    var cancellationTokenSource = new CancellationTokenSource();
                    var httpContent = new StringContent(jrequest.ToString(Formatting.None), Encoding.UTF8, "application/json");
                    var taskk = client.PostAsync(redirUrl, httpContent, cancellationTokenSource.Token);
                    if (Task.WaitAny(new[] { taskk }, SOCKET_TIMEOUT) < 0)
                    {
                        cancellationTokenSource.Cancel();
                        throw new Exception("The network request timed out. Please check your network connection.");
                    }
                    return taskk.Result;
                }).ConfigureAwait(continueOnCapturedContext: false);


                if (response.IsSuccessStatusCode)
                {
                    var result = JObject.Parse(await response.Content.ReadAsStringAsync());
                    // A missing esito makes the string cast null, so Equals throws. The catch then
                    // makes the method return null.
                    if (((string)result["esito"]).Equals("OK"))
                    {
                        // Invalid base64 in documentPDF throws FormatException, and that too ends
                        // in null.
                        return System.Convert.FromBase64String((string)result["risposta"]["documentPDF"]);
                    }
                    else return null;
                }

            }
            catch (Exception ex)
            {
                System.Console.Write(ex.StackTrace);
            }
            return null;
        }
     
        /// <summary>
        /// Returns the RVE21 URL with the tax code RSA-encrypted by the public key of an embedded
        /// certificate. The base64 ciphertext has =, + and / percent-encoded by hand so it survives
        /// as a query value: ab+c/d== becomes ab%2Bc%2Fd%3D%3D. The nre is appended without
        /// encoding.
        /// </summary>
        public static string RVE21_GetPDFPrescriptionRequest(string nre, string cf)
        {
            #region ENCRYPTION
            // The resource is looked up in the assembly that defines CustomLabel, and its name
            // must match the embedded resource exactly.
            var assembly = typeof(JalriZa.PCL.CustomLabel).Assembly;
            Stream resourceStream = assembly.GetManifestResourceStream("JalriZa.PCL.Cert.fse.cer");
            X509Certificate2 certificate;
            string CFCriptato = "";
            using (var ms = new MemoryStream())
            {
                resourceStream.CopyTo(ms);
                certificate = new X509Certificate2(ms.ToArray());
                // The tax code is encoded as ASCII, so any non-ASCII character becomes '?'.
                // PKCS#1 v1.5 padding, so the ciphertext differs on every call.
                byte[] plainText = Encoding.ASCII.GetBytes(cf);
                byte[] encryptedData = certificate.GetRSAPublicKey().Encrypt(plainText, System.Security.Cryptography.RSAEncryptionPadding.Pkcs1);
                CFCriptato = Convert.ToBase64String(encryptedData).Replace("=", "%3D").Replace("+", "%2B").Replace("/", "%2F");
            }

            #endregion

            String TransactionCode = StaticVariables.RVE21;
            return TransactionCode + "?nre=" + nre + "&cf=" + CFCriptato;
        }

        /// <summary>
        /// Fills the stored e-mail and mobile number for the login user and every tutelato, and
        /// sets GotDatiContatto. After a SPID login no request is made. Otherwise the backend reply
        /// is used when present, and stored values are kept as a fallback when it is not. The
        /// method returns the raw reply, or null.
        /// </summary>
        public static async System.Threading.Tasks.Task<JObject> RVE_122_GetContactDetails(String username)
        {
            if(AppState.FromSpid)
            {
                // The SPID branch reads the values under the passed username, copies them to each
                // tutelato, sets GotDatiContatto true even if they are empty, and returns null.
                var mailuser = Store.GetEncrypted("mailuser", username);
                var celuser = Store.GetEncrypted("celuser", username);
                        foreach (var tutelato in AppState.Tutelati)
                        {
                            Store.SetEncrypted("mailuser", mailuser, tutelato);
                            Store.SetEncrypted("celuser", celuser, tutelato);
                        }

                    AppState.GotDatiContatto = true;
                    return null;
            }
            else
            {
                if (String.IsNullOrEmpty(username)) return null;

                // The MPI is read under the login tax code, not the passed username; %7C is the
                // encoded '|' separating system and value.
                var MPI = Store.GetEncrypted("patientMPI", AppState.LoginCF);
                var jrequest = await ConvertJsonToJObject(
                   StaticVariables.RVE122
                   + "?identifier=urn:oid:2.16.840.1.113883.2.9.2.50.4.1.2%7C" + MPI,
                    "",
                    "",
                    AppState.Token);
                if (jrequest != null)
                {
                    // A failure part way through keeps whatever was already written.
                    // GotDatiContatto is left unchanged if that line was not reached.
                    try
                    {
                        // Missing fields become empty strings, so the stored values are never
                        // null.
                        var mail = jrequest["mail"]?.Value<string>() ?? "";
                        var cel = jrequest["cel"]?.Value<string>() ?? "";
                        Store.SetEncrypted("mailuser", mail, AppState.LoginCF);
                        Store.SetEncrypted("celuser", cel, AppState.LoginCF);
                        AppState.GotDatiContatto = true;

                        // Fresh values overwrite every tutelato's stored values unconditionally,
                        // unlike the fallback branch below.
                        foreach (var tutelato in AppState.Tutelati)
                        {
                            Store.SetEncrypted("mailuser", mail, tutelato);
                            Store.SetEncrypted("celuser", cel, tutelato);
                        }
                    }
                    catch (Exception)
                    {

                    }
                }
                else
                {
                    // Without a reply, missing keys are created empty, and GotDatiContatto is true
                    // only if both stored values are non-empty. For example, a stored mail and a
                    // missing cel key create an empty cel and set the flag to false.
                    String mailuser = "";
                    String celuser = "";
                    bool val = false;
                    if (!Store.ContainsKey("mailuser", AppState.LoginCF))
                    {
                        Store.SetEncrypted("mailuser", mailuser, AppState.LoginCF);
                        val = true;
                    }
                    else
                    {
                        mailuser = Store.GetEncrypted("mailuser", AppState.LoginCF);
                        if (mailuser == "") val = true;
                    }

                    if (!Store.ContainsKey("celuser", AppState.LoginCF))
                    {
                        Store.SetEncrypted("celuser", celuser, AppState.LoginCF);
                        val = true;
                    }
                    else
                    {
                        celuser = Store.GetEncrypted("celuser", AppState.LoginCF);
                        if (celuser == "") val = true;
                    }
                    AppState.GotDatiContatto = !val;

                    // Only tutelati that lack a key receive the login user's value, or an empty
                    // string, so existing per-tutelato values are kept.
                    foreach (var tutelato in AppState.Tutelati)
                    {
                        if (!Store.ContainsKey("mailuser", tutelato))
                        {
                            Store.SetEncrypted("mailuser", mailuser, tutelato);
                        }

                        if (!Store.ContainsKey("celuser", tutelato))
                        {
                            Store.SetEncrypted("celuser", celuser, tutelato);
                        }
                    }
                }

                // This is the raw reply, or null when the fallback branch ran.
                return jrequest;
            }

        }
    

    
	}
}
