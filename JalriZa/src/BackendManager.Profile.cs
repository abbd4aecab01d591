/*
 * Sends requests to backend services and turns their JSON or XML replies into app state, covering
 * booking replies, profile flags, guardian relations, consents and reference lists. Booking and
 * cancellation replies are bundles of entries: the MessageHeader response code picks the outcome,
 * and the Appointment entry fills the prescription's booking before the prescription is saved.
 * Profile methods write their flags and the list of relations into AppState and into Store, keyed
 * by fiscal code, so the stored values can be read back when the service does not answer. Most
 * calls go through ConvertJsonToJObject or ConvertToXML. SetConsensi posts its own request and
 * waits at most SOCKET_TIMEOUT for it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using JalriZa.State;
using JalriZa.AllView;
using JalriZa.BusinessObjects;
using System.Xml;

namespace JalriZa
{
	partial class BackendManager
	{
		/// <summary>
		/// Passed to Task.WaitAny in SetConsensi, so it is a wait in milliseconds. It is read once
		/// from StaticVariables when the class is initialised.
		/// </summary>
		private static int SOCKET_TIMEOUT = StaticVariables.SOCKET_TIMEOUT;

		/// <summary>
		/// Returns "Error", "OK", "OK+/-30MIN", "RicettaGiàPresaInCarico", "NonPiùDisp" or
		/// "NuovaDisponibilità". A reply without a MessageHeader entry throws to the caller,
		/// because that lookup sits outside any try.
		/// </summary>
		public static async Task<string> ManageAppointmentResponse(JObject jo, PrescrizioneVisita ricetta, Prenotazione prenotazione, string cup)
		{
			// Stays "Error" when the header code is none of the handled ones, or when an "ok"
			// reply is not "booked". The prescription is still saved in both cases.
			string responseMsg = "Error";

			//controllo che il campo della risposta sia ok
			string addResult = jo["entry"].Where(x => x["resource"]["resourceType"].Value<string>() == "MessageHeader").First()["resource"]["response"]["code"].ToString();

			// A missing Appointment entry leaves this empty, and processing goes on. Only the id
			// "NC" stops early, and that return skips saving the prescription.
			string idAppointment = "";
			try
			{
				idAppointment = jo["entry"].Where(x => x["resource"]["resourceType"].Value<string>() == "Appointment").First()["resource"]["id"].ToString();
			}
			catch
			{
				//C'e' stato un fallimento 
			}
			if (idAppointment == "NC")
				return "Error";

			if (addResult == "ok")
			{
				//leggo l'appuntamento che ho prenotato
				JToken prenotazioneJt = jo["entry"].Where(x => x["resource"]["resourceType"].Value<string>() == "Appointment").First()["resource"];
				//STATO DI PRENOTAZIONE
				if (prenotazioneJt["status"].ToString() == "booked")
				{
					string responseSlotStart;
					try
					{
						// Finds the first "resourceType" property equal to "Slot" anywhere under
						// contained. The next line then keeps the contained element that holds
						// that same property token. Any miss throws and is turned into "err".
						var resourceTypeSlot = ((JArray)prenotazioneJt["contained"]).Descendants().OfType<JProperty>().Where(attr => attr.Name == "resourceType").Where(x => x.Value.Value<string>() == "Slot").FirstOrDefault();
						responseSlotStart = prenotazioneJt["contained"].Where(x => x.Contains(resourceTypeSlot)).First()["start"].ToString();
					}
					catch
					{
						responseSlotStart = "err";
					}

					string prenotazioneSlotStart;
					try
					{
						prenotazioneSlotStart = prenotazione.Slot["start"].ToString();
					}
					catch
					{
						prenotazioneSlotStart = "err";
					}

					// Both start times must be readable before the result becomes OK and the PDF
					// is fetched. Otherwise responseMsg stays "Error", but the booking fields
					// below are still filled.
					if (responseSlotStart != "err" && prenotazioneSlotStart != "err")
					{
						//controllo che la risposta sia uguale alla prenotazione che ho effettuato
						if (responseSlotStart == prenotazioneSlotStart)
						{
							responseMsg = "OK";
						}
						else
						{
							responseMsg = "OK+/-30MIN";
						}

						// Passes the first "reference" under supportingInformation, the
						// appointment id and the current fiscal code. It is awaited before the
						// booking fields are set, so a throw here skips them and the save.
						await BackendManager.RVE_28_GetDocumentPdf(((JArray)prenotazioneJt["supportingInformation"]).Descendants().OfType<JProperty>().Where(attr => attr.Name == "reference").FirstOrDefault().Value.ToString(),
						prenotazioneJt["id"].Value<string>(),
						AppState.CurrentCF);

					}

					prenotazione.Appointment = prenotazioneJt;
					DateTime parsedDateTime;
					// When the slot start was "err" the parse fails, and DataDisponibilita keeps
					// its earlier value.
					if (DateTime.TryParse(responseSlotStart, out parsedDateTime))
					{
						prenotazione.DataDisponibilita = parsedDateTime;
					}
					prenotazione.DataFineAnnullamentoPrenotazione = prenotazioneJt["end"].Value<DateTime>();
					// Replaces the slot sent with the request by the one in the reply. Unlike the
					// guarded lookup above, a reply without a Slot or Location entry throws here.
					prenotazione.Slot = prenotazioneJt["contained"].Where(x => x["resourceType"].Value<string>() == "Slot").First();
					prenotazione.Location = prenotazioneJt["contained"].Where(x => x["resourceType"].Value<string>() == "Location").First();
					prenotazione.StatoAppuntamento = prenotazioneJt["status"].Value<string>();
					prenotazione.CodicePrenotazione = prenotazioneJt["id"].Value<string>();

				}

			}
			else if (addResult == "fatal-error")
			{
				var operationOutcomeCode = "";
				try
				{
					// Reads the code of the first coding of the first issue in the
					// OperationOutcome entry. If any part is missing the code stays empty, which
					// leads to "NonPiùDisp".
					var resourceTypeOperationOutcome = ((JArray)jo["entry"]).Descendants().OfType<JProperty>().Where(attr => attr.Name == "resourceType").Where(x => x.Value.Value<string>() == "OperationOutcome").FirstOrDefault();
					operationOutcomeCode = jo["entry"].Where(x => x.Contains(resourceTypeOperationOutcome)).First()["issue"][0]["details"]["coding"][0]["code"].ToString();
				}
				catch
				{
				}

				//prenotazione già presa in carico
				if (operationOutcomeCode == "206")
				{
					responseMsg = "RicettaGiàPresaInCarico";
				}
				else
				{
					responseMsg = "NonPiùDisp";
				}
			}
			else if (addResult == "trasient-error")
			{
				// Reads the status from the second entry's resource. Any status other than
				// "proposed" leaves the result as "Error".
				if (jo["entry"][1]["resource"]["status"].ToString() == "proposed")
				{
					responseMsg = "NuovaDisponibilità";
				}
			}

			//salviamo la ricetta
			prenotazione.CUP = cup;
			// The booking is attached whatever the outcome. PrenotataInApp is set only for the two
			// OK results, and Stato changes only for those and for the already-taken case.
			ricetta.PrenotazioneBooked = prenotazione;
			ricetta.PrenotataInApp = (responseMsg == "OK" || responseMsg == "OK+/-30MIN");
			if (responseMsg == "RicettaGiàPresaInCarico" || responseMsg == "OK" || responseMsg == "OK+/-30MIN")
			{
				ricetta.Stato = "IN_CARICO";
			}
			ricetta.Save();

			return responseMsg;
		}

		/// <summary>
		/// Returns true only when the header code is "ok". Any exception, including a reply without
		/// a MessageHeader, gives false.
		/// </summary>
		public static bool ManageAppointmentDeleteResponse(JObject jo, PrescrizioneVisita ricetta, string statofinale, bool salvaPrescrizione = true)
		{
			try
			{
				//controllo che il campo della risposta sia ok
				var addResult = jo["entry"].Where(x => x["resource"]["resourceType"].Value<string>() == "MessageHeader").First()["resource"]["response"]["code"].ToString();

				string idAppointment = "";
				try
				{
					idAppointment = jo["entry"].Where(x => x["resource"]["resourceType"].Value<string>() == "Appointment").First()["resource"]["id"].ToString();
				}
				catch
				{
					//C'e' stato un fallimento 
				}
				if (idAppointment == "NC")
					return false;

				if (addResult == "ok")
				{
					//rimuoviamo la prenotazione dalla ricetta
					ricetta.PrenotazioneBooked = null;
					ricetta.PrenotataInApp = false;
					//lo stato finale è DISPONIBILE quando la ricetta torna da prenotarsi, ATTENZIONE: quando l'aggiorno in tutti gli altri casi lasciare stato vuoto
					if (!string.IsNullOrEmpty(statofinale))
					{
						ricetta.Stato = "DISPONIBILE";
					}
					// Passing false leaves saving to the caller.
					if (salvaPrescrizione)
					{
						ricetta.Save();
					}
					return true;
				}
				else
				{
					return false;
				}
			}
			catch (Exception e)
			{
				return false;
			}

		}

		/// <summary>
		/// Returns the "content" entry whose "so" field matches this platform's code, or null.
		/// </summary>
		public static async Task<JObject> GetMinimumVersion()
		{
			JObject jObj = new JObject();

			jObj = await BackendManager.ConvertJsonToJObject(StaticVariables.CHECK_VERSION);

			string DeviceType = null;

			// Any other platform leaves DeviceType null. The Equals call then throws inside the
			// try, and the method returns null.
			switch (Device.RuntimePlatform)
			{
				case Device.Android:
					DeviceType = "AND";
					break;
				case Device.iOS:
					DeviceType = "IOS";
					break;
			}

			if (jObj != null && jObj["content"] != null)
			{
				try
				{
					return jObj["content"].FirstOrDefault(x =>
						DeviceType.Equals(x["so"].Value<string>())) as JObject;
				}
				catch (Exception e)
				{
					return null;
				}
			}
			return null;
		}

		/// <summary>
		/// Calls the full overload with empty username, password and token.
		/// </summary>
		public static async Task<string> GetAssistance(string cf)
		{
			return await GetAssistance(cf, "", "", "");
		}

		/// <summary>
		/// Reads whether the user is served by the regional service, is a guardian and may book
		/// visits, keeps the flags in AppState and in the store (for the offline login), and
		/// returns the service's message for a user who is neither served nor a guardian.
		/// </summary>
		public static async Task<string> GetAssistance(string cf, string username, string password, string token)
		{
			JObject jObj = await ConvertJsonToJObject(StaticVariables.GET_ASSISTANCE + cf, username, password, token);
			// A null reply clears Servito and Tutore in memory only. The booking flags and the
			// stored values keep what they held before.
			if (jObj == null)
			{
				AppState.Servito = false;
				AppState.Tutore = false;
				return "Servizio momentaneamente non disponibile. Riprova più tardi.";
			}
			// A field missing from the reply reads as false.
			AppState.Servito = jObj["servito"]?.Value<bool>() ?? false;
			AppState.Tutore = jObj["tutore"]?.Value<bool>() ?? false;
			AppState.PrenotazioneVisite = jObj["prenotazioneVisite"]?.Value<bool>() ?? false;
			AppState.MainTutelatiPrenotazioneVisite = jObj["mainTutelatiPrenotazioneVisite"]?.Value<bool>() ?? false;
			Store.Set<bool>("Servito", AppState.Servito, cf);
			Store.Set<bool>("Tutore", AppState.Tutore, cf);
			Store.Set<bool>("PrenotazioneVisite", AppState.PrenotazioneVisite, cf);
			Store.Set<bool>("MainTutelatiPrenotazioneVisite", AppState.MainTutelatiPrenotazioneVisite, cf);
			// Returns null when the reply has no "messaggio".
			return jObj["messaggio"]?.Value<string>();
		}

		/// <summary>
		/// Any exception, including a null reply, is rethrown to the caller. A reply without
		/// "content" gives false.
		/// </summary>
		public static async Task<bool> GetCurrentProfilePren(string cf)
		{
			JObject jObj = null;
			try
			{
				jObj = await BackendManager.ConvertJsonToJObject(StaticVariables.GET_ASSISTANCE + cf, "<SERVICE_USER>", "<SERVICE_PASSWORD>");

				if (jObj["content"] != null)
				{
					var assistito = jObj["content"].FirstOrDefault(x =>
						x["assistito"].HasValues) as JObject;
					var Assistito = assistito["assistito"];
					bool privacyPren = Assistito?.Value<bool>() ?? false;

					return privacyPren;
				}
			}
			catch (Exception e)
			{
				throw;
			}
			return false;
		}

		public static async Task GetRelations(string cf)
		{
			JObject patientRelations = await BackendManager.ConvertJsonToJObject(StaticVariables.GET_RELATIONS + cf, "<SERVICE_USER>", "<SERVICE_PASSWORD>");

			// When the service does not answer, the list saved at the last successful call is
			// restored if there is one. HasError is then raised.
			if (patientRelations == null)
			{
				if (Store.ContainsKey("ListaTutelati", cf))
				{
					AppState.Tutelati = Store.Get<List<String>>("ListaTutelati", cf);
				}
				AppState.HasError = true;
				return;
			}


            // A reply without "contained" leaves both AppState.Tutelati and the stored list
            // unchanged.
            if (patientRelations["contained"] != null)
            {
                // The list is rebuilt from scratch, so relations that are no longer returned are
                // dropped.
                AppState.Tutelati = new List<String>();

                foreach (var x in patientRelations["contained"])
                {
                    // Takes the identifier whose first coding code equals JPUBBFISC. A relation
                    // without one makes the indexer throw out of GetRelations.
                    var codiceFiscaleTutelato = x["identifier"].FirstOrDefault(p => p[Constants.fields.type][Constants.fields.coding][0][Constants.fields.code].Value<string>().Equals(Constants.fields.JPUBBFISC))["value"].Value<string>();
                    AppState.Tutelati.Add(codiceFiscaleTutelato);

                    //IMPORTANT!!
                    //we retrieve each relation patient's data in order to sync the data with the one of the used profile (for real time update of the tessera sanitaria and consensi consultazionde sui tutelati)
                    await RetrievePatientData(codiceFiscaleTutelato, null, false);

                    //We check if there are parameters (C1, C2 or C3) changed by professionals
                    if (Store.ContainsKey("patientMPI", codiceFiscaleTutelato))
                    {
                        //Retrieving any change on the consents parameters C1,C2,C3
                        string mpi = Store.GetEncrypted("patientMPI", codiceFiscaleTutelato);

                        // Runs only for relations whose MPI is already in the store.
                        await SanitaLogin.checkConsensi(codiceFiscaleTutelato, mpi);
                    }
                }

                // The list is written only after every relation has been processed. A throw inside
                // the loop leaves the previously stored list in place.
                Store.Set<List<String>>("ListaTutelati", AppState.Tutelati, cf);
            }
		}

		/// <summary>
		/// Returns an empty string when the call fails or the path is not found.
		/// </summary>
		public static async Task<String> GetAnonimousId(string mpi)
		{
			var id = "";
			var result = await BackendManager.ConvertToXML(String.Format(StaticVariables.PATIENTANONYMISATION, mpi), "<SERVICE_USER>", "<SERVICE_PASSWORD>");
			if (result != null)
			{
				var nsmgr = new XmlNamespaceManager(((XmlDocument)(result)).NameTable);
				nsmgr.AddNamespace("p", "http://hl7.org/fhir");
				try
				{
					// The path reads the value attribute of the first parameter's valueIdentifier.
					// When it matches nothing, SelectSingleNode yields null and reading Value
					// throws.
					id = ((XmlDocument)(result)).SelectSingleNode("//p:parameter/p:valueIdentifier/p:value/@value", nsmgr).Value;
				}
				catch (Exception e)
				{
					id = "";
				}
			}
			return id;
		}



		/// <summary>
		/// Returns null when the request or the deserialisation fails.
		/// </summary>
		public static async Task<List<Segnalazione>> GetSegnalazioni()
		{
			var segnalazioni = await BackendManager.ConvertJsonToObject<List<Segnalazione>>(StaticVariables.SEGNALAZIONI);
			if (segnalazioni != null)
			{
				return segnalazioni;
			}

			return null;
		}

		/// <summary>
		/// Never returns null. A failed request gives an empty list.
		/// </summary>
		public static async Task<List<Faq>> GetFaq()
		{
			JObject jObj = new JObject();

			var url = StaticVariables.FAQ;

			var faqs = new List<Faq>();

			jObj = await BackendManager.ConvertJsonToJObject(url);

			if (jObj != null && jObj["content"] != null)
			{
				try
				{
					// An entry that Faq cannot read ends the loop, and the entries read before it
					// are kept.
					foreach (var x in jObj["content"])
					{
						faqs.Add(new Faq((JObject) x));
					}
				}
				catch (Exception e)
				{
				}

				return faqs;
			}
			return faqs;
		}

		/// <summary>
		/// Clears the stored token time and last update for this user, the in-memory token and the
		/// contact flags, then removes every WebView cookie.
		/// </summary>
		public static void Logout(string user)
		{
			((App)Xamarin.Forms.Application.Current).menuView = null;

			if (Store.ContainsKey("TokenTime", user))
			{
				Store.Delete("TokenTime", user);
			}

			if (Store.ContainsKey("LastUpdate", user))
			{
				Store.Delete("LastUpdate", user);
			}

			AppState.Token = null;
			AppState.GotDatiContatto = false;
			AppState.GotDatiContattoCUP = false;

			//delete cookies
			if ((int) Android.OS.Build.VERSION.SdkInt >= 21)
			{
				// API level 21 and above clears the cookies directly.
				Android.Webkit.CookieManager.Instance.RemoveAllCookies(null);
			}
			else
			{
				// Older API levels need a CookieSyncManager started around the removal.
				var cookieSyncMngr = Android.Webkit.CookieSyncManager.CreateInstance(Xamarin.Forms.Forms.Context);
				cookieSyncMngr.StartSync();
				Android.Webkit.CookieManager.Instance.RemoveAllCookie();
				cookieSyncMngr.StopSync();
			}
		}

		/// <summary>
		/// Sends the C1, C2 and C3 values from AppState.Consensi as "true" or "false", with the
		/// IHE-SAML token when one is present. It returns true only for a success status whose
		/// risposta.esito is "OK".
		/// </summary>
		public static async Task<bool> SetConsensi(String email, String tel)
		{
            //{0}  : TransactionId
            //{1}  : CurrentCF
            //{2}  : LoginCF
            //{3}  : C1
            //{4}  : C2
            //{5}  : C3
            //{6}  : Email
            //{7}  : Tel
            //{8}  : DisclosureId
			var requestBody = @"{{
    ""idTransazione"": ""{0}"",
    ""transazione"": ""trasmettiConsenso"",
    ""operazione"": ""aggiornamento"",
    ""sourceSubjectId"": ""{1}^^^&amp;2.16.840.1.113883.2.9.4.3.2&amp;ISO"",
    ""requestorId"": ""{2}^^^&amp;2.16.840.1.113883.2.9.4.3.2&amp;ISO"",
    ""consentParameters"": [
        {{
            ""code"": ""C1"",
            ""value"": ""{3}""
        }},
        {{
            ""code"": ""C2"",
            ""value"": ""{4}""
        }},
        {{
            ""code"": ""C3"",
            ""value"": ""{5}""
        }}
    ],
    ""requestorEmail"": ""{6}"",
    ""requestorTelephone"": ""{7}"",
    ""guardians"": [],
    ""organizationId"": ""050"",
    ""operatorLocality"": """",
    ""disclosureId"": ""{8}"",
    ""requestorIdentificationDocument"": {{
        ""value"": """",
        ""type"": """",
        ""expireDate"": """",
        ""mimeType"": """",
        ""base64Body"": """"
    }}
}}";
            // The arguments fill {0} to {8} in order. Braces in the template are doubled so that
            // String.Format keeps them literal.
            var message = String.Format(requestBody,
				"1234567890",
				AppState.CurrentCF,
				AppState.LoginCF,
				AppState.Consensi.C1 ? "true" : "false",
				AppState.Consensi.C2 ? "true" : "false",
				AppState.Consensi.C3 ? "true" : "false",
				email,
				tel,
				"050^0001");
			try
			{
				using (var client = new HttpClient())
				{
					var auth = AppState.Token;
					if (!string.IsNullOrEmpty(auth))
					{
						client.DefaultRequestHeaders.Add("Authorization", "IHE-SAML " + auth);
					}
					var redirUrl = StaticVariables.POST_CONSENSI;

					var response = await Task.Run(() =>
					{
						var cancelation = new System.Threading.CancellationTokenSource();
						var stringContent = new StringContent(message, Encoding.UTF8, "application/json");

						Task<HttpResponseMessage> x = client.PostAsync(redirUrl, stringContent, cancelation.Token);
						// WaitAny returns -1 when SOCKET_TIMEOUT passes first. The request is then
						// cancelled and the thrown exception is caught below, so the method
						// returns false.
						if (Task.WaitAny(new Task[] { x }, SOCKET_TIMEOUT) < 0)
						{
							cancelation.Cancel();
							throw new Exception("The network request timed out. Please check your network connection.");
						}
						else
						{
							return x.GetAwaiter().GetResult();
						}
					}).ConfigureAwait(false); ;
					if (response.IsSuccessStatusCode)
					{
						var content = await response.Content.ReadAsStringAsync();
						JObject jsonResponse = JObject.Parse(content);
						// A reply without risposta or esito throws, and is logged and turned into
						// false.
						return "OK".Equals(jsonResponse["risposta"]["esito"].Value<string>());
					}
				}
			}
			catch (Exception e)
			{
				Console.Write(e.StackTrace);
			}

			return false;
		}
		//get random token
		public static string GetRandomToken(int nChars)
		{
			// Each random byte is reduced modulo 16. Since 256 is a multiple of 16, each hex digit
			// is equally likely: a byte of 200 gives 200 % 16 = 8, which is "8", and 250 gives 10,
			// which is "A". An nChars of 0 returns an empty string.
			string chars = "0123456789ABCDEF";
			string token = "";
			using (var rand = RandomNumberGenerator.Create())
			{
				var buffer = new byte[1];
				for (int index = 0; index < nChars; index++)
				{
					rand.GetBytes(buffer);
					token += chars.Substring(buffer[0] % chars.Length, 1);
				}
			}
			return token;
		}
	}
}
