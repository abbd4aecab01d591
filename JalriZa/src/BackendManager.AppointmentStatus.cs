/*
 * Checks and updates the booking state of a visit prescription against a remote appointment
 * service that answers with FHIR JSON. RVE_137_AppointmentList builds the search URL from the
 * patient code and the prescription's NRE and fetches it with the app token. RVE_137_Update and
 * RVE_137_PrenotazioneTimeoutUpdate run that same search. Depending on the prescription's Stato
 * and the status of the returned Appointment, they fill in a Prenotazione or the callback-request
 * fields, save the prescription, and store the booked PDF encrypted under a key built from the
 * booking code and cf. RVE_138_SendScheduleForm posts a callback request and records the waitlist
 * answer on the prescription.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Formatting;
using Android.Runtime;
using System.Linq;
using Newtonsoft.Json.Linq;
using JalriZa.BusinessObjects;
using System.Threading.Tasks;
using Android.OS;

namespace JalriZa
{
    partial class BackendManager
    {
        /// <summary>
        /// Returns the parsed search result, or null when ConvertJsonToJObject yields null. The
        /// query appends cf as patient.identifier and the NRE as basedOn.identifier, each after a
        /// fixed OID and an encoded separator (%3A is ':' and %7C is '|'). So for a cf of X the
        /// patient part ends in '|X'.
        /// </summary>
        public static async Task<JObject> RVE_137_AppointmentList(PrescrizioneVisita visita, string cf)
        {
            string url = StaticVariables.RVE137;
            url += "?patient.identifier=urn%3Aoid%3A2.16.840.1.113883.2.9.4.3.2%7C" + cf + "&basedOn.identifier=urn%3Aoid%3A2.16.840.1.113883.2.9.4.3.8%7C" + visita.NRE;

            JObject serialized = await BackendManager.ConvertJsonToJObject(url, "", "", State.AppState.Token);
            if (serialized != null)
                return serialized;
            else
                return null;
        }

        /// <summary>
        /// Reconciles one prescription with the appointment search. It returns false when the
        /// response is missing, when its total is absent, unreadable or negative, or when any
        /// expected field is missing, because each lookup failure is caught and turned into false.
        /// Only DISPONIBILE and IN_CARICO are acted on; with another Stato the method returns true
        /// without changes. salvaPrescrizione controls whether Save is called and is passed on to
        /// RVE_29_AppointmentDelete.
        /// </summary>
        public static async Task< bool> RVE_137_Update(PrescrizioneVisita prescrizione, string cf, bool salvaPrescrizione = true)
        {
            try
            {
                JObject rve137 = await BackendManager.RVE_137_AppointmentList(prescrizione, cf);
                if (rve137 != null && rve137["total"] != null)
                {
                    int entryCount;
                    // total is parsed from its string form, and a non-numeric value becomes -1,
                    // which reaches the final else and returns false. For example "2" gives 2 and
                    // the booked/waitlist branch, while "0" gives the zero-total branch.
                    try { entryCount = Int32.Parse(rve137["total"].ToString()); }
                    catch (Exception) { entryCount = -1; }
                    if (entryCount > 0)
                    {
                        //appuntamento prenotato
                        String newStatus = "";
                        // The status is read from the first entry only, and a missing entry or
                        // resource throws and returns false. A status other than booked or
                        // waitlist leaves the prescription untouched and the method ends with
                        // true.
                        try { newStatus = (string)(rve137["entry"].First())["resource"]["status"]; }
                        catch (Exception) { return false; }
                        // In DISPONIBILE a booked result fills PrenotazioneBooked but leaves Stato
                        // unchanged.
                        if (prescrizione.Stato == "DISPONIBILE")
                        {
                            if (newStatus == "booked")
                            {
                                try
                                {
                                    // Takes the first entry whose status is booked, which is the
                                    // entry just read as booked. Every field read below throws if
                                    // it is absent, and the catch turns that into false.
                                    JToken prenotazioneJToken = rve137["entry"].Where(x => x["resource"]["status"].Value<string>() == "booked").First();
                                    Prenotazione prenotazione = new Prenotazione();
                                    string status = (string)prenotazioneJToken["resource"]["status"];
                                    string codiceAppuntamento = (string)prenotazioneJToken["resource"]["id"];
                                    prenotazione.CodicePrenotazione = codiceAppuntamento;
                                    prenotazione.StatoAppuntamento = status;
                                    // The Slot and Location are resources contained in the
                                    // Appointment, paired by id. The Location id is the slot id
                                    // with every "sl" replaced by "loc", so slot "sl1" matches
                                    // location "loc1". With no such Location, First throws and the
                                    // update fails.
                                    JToken slot = prenotazioneJToken["resource"]["contained"].Where(x => x["resourceType"].ToString() == "Slot").First();
                                    DateTime dataOraSlot = (DateTime)slot["start"];
                                    prenotazione.DataDisponibilita = dataOraSlot;
                                    prenotazione.DataFineAnnullamentoPrenotazione = (DateTime)prenotazioneJToken["resource"]["end"];
                                    string id = slot["id"].ToString();
                                    id = id.Replace("sl", "loc");
                                    prenotazione.Luogo = prenotazioneJToken["resource"]["contained"].Where(x => x["resourceType"].ToString() == "Location" && x["id"].ToString() == id).First()["name"].ToString();
                                    prenotazione.Appointment = prenotazioneJToken["resource"];
                                    prenotazione.Slot = slot;
                                    prenotazione.Location = prenotazioneJToken["resource"]["contained"].Where(x => x["resourceType"].ToString() == "Location" && x["id"].ToString() == id).First();
                                    // The CUP is the value of the first identifier property
                                    // anywhere under supportingInformation whose system equals
                                    // this fixed OID; without one, First throws.
                                    JProperty cupProperty = ((JArray)prenotazioneJToken["resource"]["supportingInformation"]).Descendants().OfType<JProperty>().Where(attr => attr.Name == "identifier").Where(attr => (string)attr.Value["system"] == "urn:oid:2.16.840.1.113883.2.9.4.1.1").First();
                                    prenotazione.CUP = (string)cupProperty.Value["value"];
                                    prescrizione.PrenotazioneBooked = prenotazione;
                                    // Called after PrenotazioneBooked is set, with a null second
                                    // argument, salvaPrescrizione and false. If the call throws,
                                    // the catch returns false and AttesaRicontatto keeps its
                                    // previous value.
                                    await RVE_29_AppointmentDelete(prescrizione, null, salvaPrescrizione, false);
                                    prescrizione.AttesaRicontatto = false;
                                }
                                catch (Exception)
                                {
                                    return false;
                                }
                            }
                            if (newStatus == "waitlist")
                            {
                                try
                                {
                                    // A waitlist result puts the prescription into the
                                    // waiting-for-callback state. The stored 138 request body is
                                    // rebuilt from the CUP and the appointment id, with the email
                                    // contact type and an empty note.
                                    JToken richiestaContatto = rve137["entry"].Where(x => x["resource"]["status"].Value<string>() == "waitlist").First()["resource"];
                                    JProperty cupProperty = ((JArray)richiestaContatto["supportingInformation"]).Descendants().OfType<JProperty>().Where(attr => attr.Name == "identifier").Where(attr => (string)attr.Value["system"] == "urn:oid:2.16.840.1.113883.2.9.4.1.1").First();
                                    String cup = cupProperty.Value["value"].Value<String>();
                                    string codiceAppuntamento = richiestaContatto["id"].Value<String>();
                                    prescrizione.Request138JSON = BackendManager.RVE_138_CreateRequestBody(prescrizione, cup, BackendManager.ContactType.email, "", codiceAppuntamento);
                                    // Finds the first group in AziendeULSS.VENETO whose ListaULSS
                                    // holds an entry with Codice equal to the CUP, then returns
                                    // that entry. A CUP not in the table throws, so the method
                                    // returns false before Save.
                                    prescrizione.CupContatto_RVE138 = AziendeULSS.VENETO.Where(x => x.ListaULSS.Where(y=> y.Codice == cup).Any()).First().ListaULSS.Where(y => y.Codice == cup).First();
                                    // created and end are converted to DateTime by Json.NET. A
                                    // missing field throws here, leaving Request138JSON and
                                    // CupContatto_RVE138 already set but AttesaRicontatto and
                                    // IdAppuntamento unchanged.
                                    prescrizione.DataRichiestaContatto = richiestaContatto["created"].Value<DateTime>();
                                    prescrizione.DataScadenzaContatto = richiestaContatto["end"].Value<DateTime>();
                                    prescrizione.AttesaRicontatto = true;
                                    prescrizione.IdAppuntamento = codiceAppuntamento;
                                    if(salvaPrescrizione)
                                        prescrizione.Save();
                                }
                                catch (Exception)
                                {
                                    return false;
                                }
                            }
                        }
                        else if (prescrizione.Stato == "IN_CARICO")
                        {
                            if (newStatus == "booked")
                            {
                                try
                                {
                                    // Same extraction as in the DISPONIBILE branch: the first
                                    // booked entry, with Slot and Location paired by rewriting
                                    // "sl" to "loc" in the id.
                                    JToken prenotazioneJToken = rve137["entry"].Where(x => x["resource"]["status"].Value<string>() == "booked").First();
                                    Prenotazione prenotazione = new Prenotazione();
                                    string status = (string)prenotazioneJToken["resource"]["status"];
                                    string codiceAppuntamento = (string)prenotazioneJToken["resource"]["id"];
                                    prenotazione.CodicePrenotazione = codiceAppuntamento;
                                    prenotazione.StatoAppuntamento = status;
                                    JToken slot = prenotazioneJToken["resource"]["contained"].Where(x => x["resourceType"].ToString() == "Slot").First();
                                    DateTime dataOraSlot = (DateTime)slot["start"];
                                    prenotazione.DataDisponibilita = dataOraSlot;
                                    prenotazione.DataFineAnnullamentoPrenotazione = (DateTime)prenotazioneJToken["resource"]["end"];
                                    string id = slot["id"].ToString();
                                    id = id.Replace("sl", "loc");
                                    prenotazione.Luogo = prenotazioneJToken["resource"]["contained"].Where(x => x["resourceType"].ToString() == "Location" && x["id"].ToString() == id).First()["name"].ToString();
                                    prenotazione.Appointment = prenotazioneJToken["resource"];
                                    prenotazione.Slot = slot;
                                    prenotazione.Location = prenotazioneJToken["resource"]["contained"].Where(x => x["resourceType"].ToString() == "Location" && x["id"].ToString() == id).First();
                                    // The record and PDF are only rewritten when the booking code
                                    // changes or its PDF is missing, so repeated polls for the same
                                    // appointment do not download and re-encrypt the PDF each time,
                                    // and a failed download is tried again on the next poll.
                                    if (prescrizione.PrenotazioneBooked == null || prescrizione.PrenotazioneBooked.CodicePrenotazione != prenotazione.CodicePrenotazione || !Store.ContainsKey("pdf_" + prenotazione.CodicePrenotazione, cf))
                                    {
                                        prescrizione.PrenotazioneBooked = prenotazione;
                                        prescrizione.PrenotataInApp = true;
                                        prescrizione.AttesaRicontatto = false;

                                        // FirstOrDefault gives null when no matching identifier
                                        // exists. The next line then throws, which is caught and
                                        // reported as false after PrenotazioneBooked has already
                                        // been replaced.
                                        JProperty CUPProperty = ((JArray)prenotazioneJToken["resource"]["supportingInformation"]).Descendants().OfType<JProperty>().Where(attr => attr.Name == "identifier" && attr.Value["system"].ToString() == "urn:oid:2.16.840.1.113883.2.9.4.1.1").FirstOrDefault();
                                        string cup = CUPProperty.Value["value"].ToString();
                                        prescrizione.PrenotazioneBooked.CUP = cup;
                                        // Save runs before the PDF download, so the booking is
                                        // persisted even if the download or storage below throws.
                                        if (salvaPrescrizione)
                                            prescrizione.Save();

                                        // The PDF location is the value of the first property
                                        // named reference anywhere in supportingInformation,
                                        // appended to RVE28_BASE.
                                        JProperty pdfBookedProperty = ((JArray)prenotazioneJToken["resource"]["supportingInformation"]).Descendants().OfType<JProperty>().Where(attr => attr.Name == "reference").FirstOrDefault();
                                        string pdfBookedReference = pdfBookedProperty.Value.ToString();

                                        //Download and store the booked appointment PDF
                                        byte[] pdfStream = await BackendManager.GetFile(StaticVariables.RVE28_BASE + pdfBookedReference);
                                        // The bytes are stored as Base64 text under "pdf_" plus
                                        // the booking code, scoped by cf. This is the same key the
                                        // ContainsKey check above looks for, so a stored PDF stops
                                        // later rewrites of the same booking.
                                        string pdfString = Convert.ToBase64String(pdfStream);
                                        Store.SetEncrypted("pdf_" + prenotazione.CodicePrenotazione, pdfString, cf);
                                    }

                                }
                                catch (Exception)
                                {
                                    return false;
                                }
                            }
                            // A waitlist result while IN_CARICO replaces PrenotazioneBooked with a
                            // Prenotazione built from the waitlist Appointment. That Prenotazione
                            // has no Slot, Location or DataDisponibilita. RVE_29_AppointmentDelete
                            // is then called with the same arguments as in the DISPONIBILE booked
                            // case.
                            if (newStatus == "waitlist")
                            {
                                try
                                {
                                    JToken richiestaContatto = rve137["entry"].Where(x => x["resource"]["status"].Value<string>() == "waitlist").First()["resource"];
                                    Prenotazione p = new Prenotazione();
                                    string status = (string)richiestaContatto["status"];
                                    string codiceAppuntamento = (string)richiestaContatto["id"];
                                    p.CodicePrenotazione = codiceAppuntamento;
                                    p.StatoAppuntamento = status;
                                    p.DataFineAnnullamentoPrenotazione = (DateTime)richiestaContatto["end"];
                                    p.Appointment = richiestaContatto;
                                    JProperty cupProperty = ((JArray)richiestaContatto["supportingInformation"]).Descendants().OfType<JProperty>().Where(attr => attr.Name == "identifier").Where(attr => (string)attr.Value["system"] == "urn:oid:2.16.840.1.113883.2.9.4.1.1").First();
                                    p.CUP = cupProperty.Value["value"].Value<String>();
                                    prescrizione.PrenotazioneBooked = p;
                                    await RVE_29_AppointmentDelete(prescrizione, null, salvaPrescrizione, false);
                                }
                                catch (Exception)
                                {
                                    return false;
                                }
                            }
                        }
                    }
                    else if (entryCount == 0)
                    {
                        //appuntamento cancellato lato ASL dopo richiesta appuntamento o attesa ricontatto
                        if (prescrizione.Stato == "DISPONIBILE")
                        {
                            // When the total is zero in DISPONIBILE, a pending callback request is
                            // reset: each callback field goes back to null, false or
                            // default(DateTime) in memory, and no Save is called here. In any
                            // other state a zero total changes nothing and the method returns
                            // true.
                            try
                            {
                                if (prescrizione.AttesaRicontatto)
                                {
                                    prescrizione.Request138JSON = null;
                                    prescrizione.DataScadenzaContatto = default(DateTime);
                                    prescrizione.DataRichiestaContatto = default(DateTime);
                                    prescrizione.CupContatto_RVE138 = null;
                                    prescrizione.AttesaRicontatto = false;
                                    prescrizione.IdAppuntamento = null;
                                }
                            }
                            catch (Exception)
                            {
                                return false;
                            }
                        }
                    }
                    else
                        return false;
                }
                else
                    return false;
            }
            catch(Exception)
            {
                // Exceptions outside the inner catches, including those from the search call, also
                // give false.
                return false;
            }
            // Reached when the result was applied or needed no change.
            return true;

        }

        /// <summary>
        /// Unlike RVE_137_Update, this returns true only when the state actually changes. Either a
        /// DISPONIBILE prescription becomes IN_CARICO with a booking, or an IN_CARICO one goes back
        /// to DISPONIBILE after a zero total. Every other case gives false, including a null
        /// response, an empty entry list and an unreadable total.
        /// </summary>
        public static async Task<bool> RVE_137_PrenotazioneTimeoutUpdate(PrescrizioneVisita prescrizione, string cf)
        {
            string url = StaticVariables.RVE137;
            // Same query as RVE_137_AppointmentList, built here directly. The fetch is outside any
            // try, so an exception from it is not caught in this method.
            url += "?patient.identifier=urn%3Aoid%3A2.16.840.1.113883.2.9.4.3.2%7C" + cf + "&basedOn.identifier=urn%3Aoid%3A2.16.840.1.113883.2.9.4.3.8%7C" + prescrizione.NRE;

            JObject serialized = await BackendManager.ConvertJsonToJObject(url, "", "", State.AppState.Token);
            if (serialized != null)
            {
                if (prescrizione.Stato == "DISPONIBILE")
                {
                    // A missing or empty entry list means nothing has been booked yet, so the
                    // caller gets false.
                    if (serialized["entry"] == null || !serialized["entry"].Any())
                        return false;

                    String status = "";
                    // A failed read leaves status empty, which reaches the final else and returns
                    // false.
                    try { status = (string)(serialized["entry"].First())["resource"]["status"]; }
                    catch (Exception) { }
                    if (status == "booked")
                    {
                        try
                        {
                            // Builds the Prenotazione exactly as RVE_137_Update does, including
                            // pairing the Location through the "sl" to "loc" rewrite of the slot
                            // id.
                            JToken prenotazioneJToken = serialized["entry"].Where(x => x["resource"]["status"].Value<string>() == "booked").First();
                            Prenotazione prenotazione = new Prenotazione();
                            string status2 = (string)prenotazioneJToken["resource"]["status"];
                            string codiceAppuntamento = (string)prenotazioneJToken["resource"]["id"];
                            prenotazione.CodicePrenotazione = codiceAppuntamento;
                            prenotazione.StatoAppuntamento = status2;
                            JToken slot = prenotazioneJToken["resource"]["contained"].Where(x => x["resourceType"].ToString() == "Slot").First();
                            DateTime dataOraSlot = (DateTime)slot["start"];
                            prenotazione.DataDisponibilita = dataOraSlot;
                            prenotazione.DataFineAnnullamentoPrenotazione = (DateTime)prenotazioneJToken["resource"]["end"];
                            string id = slot["id"].ToString();
                            id = id.Replace("sl", "loc");
                            prenotazione.Luogo = prenotazioneJToken["resource"]["contained"].Where(x => x["resourceType"].ToString() == "Location" && x["id"].ToString() == id).First()["name"].ToString();
                            prenotazione.Appointment = prenotazioneJToken["resource"];
                            prenotazione.Slot = slot;
                            prenotazione.Location = prenotazioneJToken["resource"]["contained"].Where(x => x["resourceType"].ToString() == "Location" && x["id"].ToString() == id).First();
                            prescrizione.PrenotazioneBooked = prenotazione;
                            prescrizione.PrenotataInApp = true;

                            JProperty CUPProperty = ((JArray)prenotazioneJToken["resource"]["supportingInformation"]).Descendants().OfType<JProperty>().Where(attr => attr.Name == "identifier" && attr.Value["system"].ToString() == "urn:oid:2.16.840.1.113883.2.9.4.1.1").FirstOrDefault();
                            string cup = CUPProperty.Value["value"].ToString();
                            prescrizione.PrenotazioneBooked.CUP = cup;
                            // The prescription moves to IN_CARICO and is saved before the PDF
                            // download. A failing download therefore returns false even though the
                            // new booking is already persisted.
                            prescrizione.Stato = "IN_CARICO";
                            prescrizione.Save();

                            // The PDF reference is the first property named reference under
                            // supportingInformation, appended to RVE28_BASE and stored under the
                            // same "pdf_" key used by RVE_137_Update.
                            JProperty pdfBookedProperty = ((JArray)prenotazioneJToken["resource"]["supportingInformation"]).Descendants().OfType<JProperty>().Where(attr => attr.Name == "reference").FirstOrDefault();
                            string pdfBookedReference = pdfBookedProperty.Value.ToString();

                            //Download and store the booked appointment PDF
                            byte[] pdfStream = await BackendManager.GetFile(StaticVariables.RVE28_BASE + pdfBookedReference);
                            string pdfString = Convert.ToBase64String(pdfStream);
                            Store.SetEncrypted("pdf_" + prenotazione.CodicePrenotazione, pdfString, cf);
                            return true;
                        }
                        catch (Exception)
                        {
                            return false;
                        }
                    }
                    //Appuntamento da notificare attraverso app è stato cancellato dall'ASL assieme a codice 138
                    else
                    {
                        return false;
                    }

                }
                else if (prescrizione.Stato == "IN_CARICO")
                {
                    int x = -1;
                    // A missing or unreadable total is not read as zero; only a total of zero is
                    // treated as a cancellation by the health authority and clears the booking.
                    try { x = serialized["total"].Value<int>(); } catch { }
                    //Appuntamento cancellato dall'ASL
                    if (x == 0)
                    {
                        try
                        {
                            // Clears the booking, marks it as not booked in the app, sets Stato
                            // back to DISPONIBILE and saves immediately.
                            prescrizione.PrenotazioneBooked = null;
                            prescrizione.PrenotataInApp = false;
                            prescrizione.Stato = "DISPONIBILE";
                            prescrizione.Save();
                            return true;
                        }
                        catch (Exception)
                        {
                            return false;
                        }
                    }
                    else
                        return false;
                }
                else
                    return false;
            }

            // Reached only when the search returned null.
            return false;
        }

        /// <summary>
        /// Sends a callback request for the prescription and, if the reply is a waitlist
        /// Appointment with an id, records it as awaiting contact. The body is built from the usl
        /// code, contact type and note. It is stored in Request138JSON and saved before posting, so
        /// the request text is kept even when the post fails or returns null.
        /// </summary>
        public static async Task<bool> RVE_138_SendScheduleForm(PrescrizioneVisita ricetta, string usl, ContactType contact, string nota)
        {
            string url = StaticVariables.RVE138;
            string body = BackendManager.RVE_138_CreateRequestBody(ricetta, usl, contact, nota);
            ricetta.Request138JSON = body;
            ricetta.Save();
            JObject serialized = null;
            serialized = await BackendManager.Post(url, body, "application/fhir+json");

            if (serialized != null)
            {
                try
                {
                    // status and id must both be present, because a missing one throws and the
                    // catch returns false. A status other than waitlist also returns false, with
                    // the saved body left in place.
                    if (serialized["status"].ToString() == "waitlist" && !String.IsNullOrEmpty(serialized["id"].ToString()))
                    {
                        ricetta.IdAppuntamento = serialized["id"].ToString();
                        DateTime dataRichiesta = DateTime.Now;
                        // end and created are parsed from their string form with DateTime.Parse,
                        // which uses the current culture. A parse failure is caught and returns
                        // false after IdAppuntamento is assigned but before AttesaRicontatto is
                        // set or saved.
                        ricetta.DataScadenzaContatto = DateTime.Parse(serialized["end"].ToString());
                        ricetta.DataRichiestaContatto = DateTime.Parse(serialized["created"].ToString());
                        ricetta.AttesaRicontatto = true;
                        ricetta.Save();
                        return true;
                    }
                    else
                        return false;
                }
                catch
                {
                    return false;
                }

            }
            // A null reply from Post gives false.
            return false;
        }

    }
}
