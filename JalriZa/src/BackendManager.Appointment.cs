/*
 * Builds FHIR message bundles as JSON text from a prescription and posts them to two backend
 * endpoints: one asks for available appointments, the other books a chosen one. A third method
 * downloads a booking document and stores it. Both request builders start from a string template
 * with "##NAME" placeholders and fill it through successive Replace calls, so order matters: text
 * inserted early is still seen by later replacements, and text inserted last is not. The search
 * returns Prenotazione objects whose Appointment, Slot and Location tokens are what the booking
 * call later sends back.
 */
using System;
using Newtonsoft.Json.Linq;
using JalriZa.BusinessObjects;
using JalriZa.State;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Net.Http.Headers;
using System.Net.Http;
using Newtonsoft.Json;
using static JalriZa.StaticVariables;

namespace JalriZa {
    internal partial class BackendManager {
        /// <summary>
        /// Turns any text into the inside of a JSON string literal, with no surrounding quotes, so
        /// it can be dropped between the quotes of a template; null becomes an empty string.
        /// </summary>
        private static string EscapeJsonText(string value) {
            // JsonConvert.ToString escapes quotes, backslashes and control characters and wraps
            // the result in quotes, which the next line strips. For example, a"b# becomes "a\"b#"
            // here.
            var quoted = JsonConvert.ToString(value ?? string.Empty);
            return quoted.Substring(1, quoted.Length - 2).Replace("#", "\\u0023");
        }

        /// <summary>
        /// Asks the search endpoint for appointment slots for the prescription. It returns
        /// Disponibilita with one Prenotazione per offered slot, Diretta when the first appointment
        /// is pending, and Form with a null list for every other answer, a null response or any
        /// exception while posting or parsing.
        /// </summary>
        public static async Task<(RispostaPrenotazione rispsota, List<Prenotazione> prenotazioni)> RVE_27_AppointmentSearch(PrescrizioneVisita ricetta, string cup) {
            var startAddress = StaticVariables.RVE27;

            // Request template. The MessageHeader, ServiceRequest and patient resource are the
            // three entries, and the "##PATIENT" placeholder becomes the whole third resource
            // object.
            var r = "{\r\n" +
                "	\"resourceType\": \"Bundle\",\r\n" +
                "	\"type\": \"message\",\r\n" +
                "	\"entry\": [\r\n" +
                "		{\r\n" +
                "			\"resource\": {\r\n" +
                "				\"resourceType\": \"MessageHeader\",\r\n" +
                "				\"id\": \"##ID\",\r\n" +
                "				\"eventUri\": \"urn:uuid:1d0d3679-6e93-45ff-9a3fbdad0c2b3b2b\",\r\n" +
                "				\"destination\": [\r\n" +
                "					{\r\n" +
                "						\"target\": {\r\n" +
                "							\"identifier\": {\r\n" +
                "								\"system\": \"urn:oid:2.16.840.1.113883.2.9.4.1.1\",\r\n" +
                "								\"value\": \"##CUP\"\r\n" +
                "							}\r\n" +
                "						},\r\n" +
                "						\"endpoint\": \"\"\r\n" +
                "					}\r\n" +
                "				],\r\n" +
                "				\"sender\": {\r\n" +
                "					\"identifier\": {\r\n" +
                "						\"system\": \"urn:oid:2.16.840.1.113883.2.9.2.50.4.5\",\r\n" +
                "						\"value\": \"urn:uuid:10dc7b40-7b73-42e2-97cb-071cee640b4a\"\r\n" +
                "					}\r\n" +
                "				},\r\n" +
                "				\"source\": {\r\n" +
                "					\"endpoint\": \"\"\r\n" +
                "				}\r\n" +
                "			}\r\n" +
                "		},\r\n" +
                "		{\r\n" +
                "			\"resource\": {\r\n" +
                "				\"resourceType\": \"ServiceRequest\",\r\n" +
                "				\"id\": \"##RequestID\",\r\n" +
                "				\"requisition\": {\r\n" +
                "					\"system\": \"urn:oid:2.16.840.1.113883.2.9.4.3.8\",\r\n" +
                "					\"value\": \"##NRE\"\r\n" +
                "				},\r\n" +
                "				\"status\": \"active\",\r\n" +
                "				\"intent\": \"plan\",\r\n" +
                "				\"priority\": \"##PRIORITY\",\r\n" +
                "				\"code\": {\r\n" +
                "					\"coding\": [\r\n" +
                "##CODE\r\n" +
                "					]\r\n" +
                "				},\r\n" +
                "				\"orderDetail\": [\r\n" +
                "					{\r\n" +
                "						\"text\": \"ESENZIONI\",\r\n" +
                "						\"coding\": [\r\n" +
                "							{\r\n" +
                "								\"system\": \"urn:oid:2.16.840.1.113883.2.9.2.50.6.22\",\r\n" +
                "								\"code\": \"##ESENZIONE\"\r\n" +
                "							}\r\n" +
                "						]\r\n" +
                "					}\r\n" +
                "				],\r\n" +
                "				\"quantityQuantity\": {\r\n" +
                "					\"value\": \"5\"\r\n" +
                "				},\r\n" +
                "				\"subject\": {\r\n" +
                "					\"identifier\": {\r\n" +
                "						\"system\": \"urn:oid:2.16.840.1.113883.2.9.2.50.4.1.2\",\r\n" +
                "						\"value\": \"##MPI\"\r\n" +
                "					}\r\n" +
                "				},\r\n" +
                "				\"occurrencePeriod\": {\r\n" +
                "					\"start\": \"\",\r\n" +
                "					\"end\": \"\"\r\n" +
                "				},\r\n" +
                "				\"authoredOn\": \"##DATAPRESCRIZIONE\",\r\n" +
                "				\"requester\": {\r\n" +
                "					\"identifier\": {\r\n" +
                "						\"system\": \"urn:oid:2.16.840.1.113883.2.9.4.3.2\",\r\n" +
                "						\"value\": \"##CFMEDICO\"\r\n" +
                "					}\r\n" +
                "				},\r\n" +
                "				\"locationCode\": [],\r\n" +
                "				\"reasonCode\": [\r\n" +
                "					{\r\n" +
                "						\"coding\": [\r\n" +
                "##REASON\r\n" +
                "						]\r\n" +
                "					}\r\n" +
                "				],\r\n" +
                "				\"supportingInfo\": [\r\n" +
                "					{\r\n" +
                "						\"identifier\": {\r\n" +
                "							\"system\": \"urn:oid:2.16.840.1.113883.2.9.4.1.1\",\r\n" +
                "							\"value\": \"##ASLMEDICO\"\r\n" +
                "						}\r\n" +
                "					}\r\n" +
                "				],\r\n" +
                "				\"note\": [\r\n" +
                "##NOTE\r\n" +
                "				]\r\n" +
                "			}\r\n" +
                "		},\r\n" +
                "        {\r\n" +
                "        \"resource\":\r\n##PATIENT\r\n        }\r\n" +
                "	]\r\n" +
                "}\r\n";

            // Patient JSON, e-mail and mobile number are read from the encrypted store for the
            // current AppState.CurrentCF. The contact placeholders inside the stored patient JSON
            // are filled before it is inserted.
            var json = Store.GetEncrypted("patientJSON", AppState.CurrentCF);
            var mailuser = Store.GetEncrypted("mailuser", AppState.CurrentCF);
            var celuser = Store.GetEncrypted("celuser", AppState.CurrentCF);
            json = json.Replace("##PHONENUMBERMOBILE", celuser);
            json = json.Replace("##EMAIL", mailuser);
            // The patient JSON goes in first and is not escaped, so every later Replace also runs
            // over its text.
            r = r.Replace("##PATIENT", json);
            r = r.Replace("##NRE", EscapeJsonText(ricetta.NRE));
            // Maps the prescription priority letter to a FHIR priority code: P routine, D urgent,
            // B asap, U stat. Any other value, including null, leaves an empty string.
            if (ricetta.Priorita == "P") { r = r.Replace("##PRIORITY", "routine"); }
            else if (ricetta.Priorita == "D") { r = r.Replace("##PRIORITY", "urgent"); }
            else if (ricetta.Priorita == "B") { r = r.Replace("##PRIORITY", "asap"); }
            else if (ricetta.Priorita == "U") { r = r.Replace("##PRIORITY", "stat"); }
            else { r = r.Replace("##PRIORITY", ""); }
            r = r.Replace("##ESENZIONE", EscapeJsonText(ricetta.Esenzione));
            var mpi = Store.GetEncrypted("patientMPI", AppState.CurrentCF);
            r = r.Replace("##MPI", mpi);
            // The template has no "##PatientID", so this only reaches text inserted earlier, such
            // as the stored patient JSON.
            r = r.Replace("##PatientID", mpi);
            // The message id and the request id each get their own fresh GetRandomToken(20) value
            // on every call.
            r = r.Replace("##ID", GetRandomToken(20));
            r = r.Replace("##RequestID", GetRandomToken(20));
            // The zzz specifier writes the offset with a colon, for example +01:00, giving an ISO
            // 8601 timestamp.
            r = r.Replace("##DATAPRESCRIZIONE", ricetta.DataPrescrizione.ToString("yyyy-MM-ddTHH:mm:sszzz"));
            r = r.Replace("##CUP", EscapeJsonText(cup));
            r = r.Replace("##ASLMEDICO", EscapeJsonText(ricetta.AziendaULSSDelMedico));
            r = r.Replace("##CFMEDICO", EscapeJsonText(ricetta.MedicoPrescrittoreCF));

            // The three accumulators are built as comma-separated JSON fragments. A comma goes in
            // before every item except the first.
            var codes = "";
            var reasonCodes = "";
            var comment = "";
            // Each visit adds one coding to the ServiceRequest code list and one note, so both
            // arrays keep the visits' order.
            foreach (var visita in ricetta.Visite) {
                if(codes != "") {
                    codes += ",";
                }
                codes += $"\r\n                    {{\r\n" +
                $"                        \"system\": \"urn:oid:2.16.840.1.113883.2.9.2.50.6.11\",\r\n" +
                $"                        \"code\": \"{EscapeJsonText(visita.CodiceCVP)}\",\r\n" +
                $"                        \"display\": \"{EscapeJsonText(visita.Display)}\",\r\n" +
                $"                        \"version\": \"{EscapeJsonText(visita.Versione)}\"\r\n" +
                $"                    }}";

                if (reasonCodes != "") {
                    reasonCodes += ",";
                }
                if (comment != "")
                {
                    comment += ",";
                }
                // Each visit's note becomes a {"text": ...} object. A null note still produces an
                // entry with empty text.
                comment += "{\"text\":\"" + EscapeJsonText(visita.NotaDelMedico) + "\"}";
            }
            // Only the first visit supplies the reason code, so there is always exactly one reason
            // coding. With an empty Visite list this indexer throws before the try block, and the
            // exception reaches the caller.
            reasonCodes += $"\r\n                    {{\r\n" +
                    $"\t\t\t\t\t\t\t\t\"system\": \"urn:oid:2.16.840.1.113883.6.103\",\r\n" +
                    $"\t\t\t\t\t\t\t\t\"code\": \"{EscapeJsonText(ricetta.Visite[0].ReasonCode)}\",\r\n" +
                    $"\t\t\t\t\t\t\t\t\"display\": \"{EscapeJsonText(ricetta.Visite[0].ReasonDisplay)}\"\r\n" +
                    $"\t\t\t\t\t}}";
            // These fragments are inserted last, after their parts were escaped one by one.
            r = r.Replace("##CODE", codes);
            r = r.Replace("##REASON", reasonCodes);
            r = r.Replace("##NOTE", comment);

            // From here on any exception is swallowed and ends in the Form result at the bottom.
            try {
                var message = await Post(startAddress, r, "application/fhir+json");

                if (message != null) {
                    // An answer with no Appointment entry at all means no slots can be offered, so
                    // the caller gets Form.
                    if (message["entry"].Where(x => x["resource"]?["resourceType"]?.ToString() == "Appointment").Any()) {
                        // Status is read without null checks here. An Appointment entry lacking
                        // status throws, and the catch turns that into Form.
                        if (message["entry"].Where(x => x["resource"]?["resourceType"]?.ToString() == "Appointment" && x["resource"]["status"].ToString() == "proposed").Any()) {
                            var proposedAppointments = message["entry"].Where(x => x["resource"]?["resourceType"]?.ToString() == "Appointment" && x["resource"]["status"].ToString() == "proposed");
                            var prenotazioni = new List<Prenotazione>();
                            foreach (var proposed in proposedAppointments) {
                                // Every Slot inside the appointment's contained list becomes its
                                // own Prenotazione, so one proposed appointment with three slots
                                // gives three choices.
                                var slots = proposed["resource"]["contained"].Where(x => x["resourceType"].ToString() == "Slot");
                                foreach (var slot in slots) {
                                    var prenotazione = new Prenotazione();
                                    var data = slot["start"].Value<DateTime>();
                                    prenotazione.DataDisponibilita = data;
                                    var locationId = slot["id"].ToString();
                                    // The matching Location id is derived from the slot id by
                                    // replacing every "sl" with "loc". For example, slot "sl1"
                                    // maps to location "loc1".
                                    locationId = locationId.Replace("sl", "loc");
                                    // The appointment's end time is shared by all slots of that
                                    // appointment.
                                    prenotazione.DataFineAnnullamentoPrenotazione = proposed["resource"]["end"].Value<DateTime>();
                                    // First throws when no Location has the derived id. That
                                    // aborts the whole search, drops slots already collected, and
                                    // the caller gets Form.
                                    prenotazione.Luogo = proposed["resource"]["contained"].Where(x => x["resourceType"].ToString() == "Location" && x["id"].ToString() == locationId).First()["name"].ToString();
                                    // The raw appointment, slot and location tokens are kept so
                                    // RVE_28_AppointmentBook can send them back unchanged.
                                    prenotazione.Appointment = proposed;
                                    prenotazione.Slot = slot;
                                    prenotazione.Location = proposed["resource"]["contained"].Where(x => x["resourceType"].ToString() == "Location" && x["id"].ToString() == locationId).First();
                                    prenotazioni.Add(prenotazione);
                                }
                            }
                            return (RispostaPrenotazione.Disponibilita, prenotazioni);
                        } else {
                            // With no proposed appointment, the status of the first Appointment
                            // entry decides the outcome.
                            var result = message["entry"].Where(x => x["resource"]?["resourceType"]?.ToString() == "Appointment").First()["resource"]["status"].ToString();
                            if(result == "entered-in-error") {
                                return (RispostaPrenotazione.Form, null);
                            } else if(result == "pending") {
                                // Any other status falls out of these branches and reaches the
                                // Form return below.
                                return (RispostaPrenotazione.Diretta, null);
                            }
                        }
                    } else {
                        return (RispostaPrenotazione.Form, null);
                    }
                }
            } catch(Exception) {
            }
            return (RispostaPrenotazione.Form, null);
        }

        /// <summary>
        /// Books the slot the user picked from a previous search. The request is built the same way
        /// as the search request, plus the chosen appointment. It returns whatever
        /// ManageAppointmentResponse returns for the reply, or "Error" when preparing the
        /// appointment fails, the response is null or posting throws.
        /// </summary>
        public static async Task<string> RVE_28_AppointmentBook(PrescrizioneVisita ricetta, Prenotazione prenotazione, string cup) {
            var startAddress = StaticVariables.RVE28;

            // Same resources as the search template, but the patient is the second entry and the
            // chosen appointment fills the fourth through "##APPOINTMENT".
            var r =
                "{\r\n"+
                "    \"resourceType\": \"Bundle\",\r\n"+
                "    \"type\": \"message\",\r\n"+
                "    \"entry\": [\r\n"+
                "        {\r\n"+
                "            \"resource\": {\r\n"+
                "                \"destination\": [\r\n"+
                "                    {\r\n"+
                "                        \"endpoint\": \"\",\r\n"+
                "                        \"target\": {\r\n"+
                "                            \"identifier\": {\r\n"+
                "                                \"system\": \"urn:oid:2.16.840.1.113883.2.9.4.1.1\",\r\n"+
                "                                \"value\": \"##CUP\"\r\n"+
                "                            }\r\n"+
                "                        }\r\n"+
                "                    }\r\n"+
                "                ],\r\n"+
                "                \"eventUri\": \"urn:uuid:7f018452-3e5e-4198-89c1-4c7c3a3d8647\",\r\n"+
                "                \"id\": \"##ID\",\r\n"+
                "                \"resourceType\": \"MessageHeader\",\r\n"+
                "                \"sender\": {\r\n"+
                "                    \"identifier\": {\r\n"+
                "                        \"system\": \"urn:oid:2.16.840.1.113883.2.9.2.50.4.5\",\r\n"+
                "                        \"value\": \"urn:uuid:10dc7b40-7b73-42e2-97cb-071cee640b4a\"\r\n"+
                "                    }\r\n"+
                "                },\r\n"+
                "                \"source\": {\"endpoint\": \"\"}\r\n"+
                "            }\r\n"+
                "        },\r\n"+
                "        {\r\n"+
                "            \"resource\": ##PATIENT\r\n"+
                "        },\r\n"+
                "        {\r\n"+
                "            \"resource\": {\r\n"+
                "                \"resourceType\": \"ServiceRequest\",\r\n"+
                "                \"id\": \"##RequestID\",\r\n"+
                "                \"requisition\": {\r\n"+
                "                    \"system\": \"urn:oid:2.16.840.1.113883.2.9.4.3.8\",\r\n"+
                "                    \"value\": \"##NRE\"\r\n"+
                "                },\r\n"+
                "                \"status\": \"active\",\r\n"+
                "                \"intent\": \"plan\",\r\n"+
                "                \"priority\": \"##PRIORITY\",\r\n"+
                "                \"code\": {\r\n"+
                "                    \"coding\": [\r\n" +
                    "##CODE\r\n" +
                "                    ]\r\n"+
                "                },\r\n"+
                "                \"orderDetail\": [\r\n"+
                "                    {\r\n"+
                "                        \"text\": \"ESENZIONI\",\r\n"+
                "                        \"coding\": [\r\n"+
                "                            {\r\n"+
                "                                \"system\": \"urn:oid:2.16.840.1.113883.2.9.2.50.6.22\",\r\n"+
                "                                \"code\": \"##ESENZIONE\"\r\n"+
                "                            }\r\n"+
                "                        ]\r\n"+
                "                    }\r\n"+
                "                ],\r\n"+
                "                \"quantityQuantity\": {\"value\": \"5\"},\r\n"+
                "                \"subject\": {\r\n"+
                "                    \"identifier\": {\r\n"+
                "                        \"system\": \"urn:oid:2.16.840.1.113883.2.9.2.50.4.1.2\",\r\n"+
                "                        \"value\": \"##MPI\"\r\n"+
                "                    }\r\n"+
                "                },\r\n"+
                "                \"occurrencePeriod\": {\r\n" +
                "					\"start\": \"\",\r\n" +
                "					\"end\": \"\"\r\n" +
                "				},\r\n" +
                "               \"authoredOn\": \"##DATAPRESCRIZIONE\",\r\n" +
                "                \"requester\": {\r\n"+
                "                    \"identifier\": {\r\n"+
                "                        \"system\": \"urn:oid:2.16.840.1.113883.2.9.4.3.2\",\r\n"+
                "                        \"value\": \"##CFMEDICO\"\r\n"+
                "                    }\r\n"+
                "                },\r\n"+
                "                \"reasonCode\": [\r\n"+
                "                    {\r\n"+
                "                        \"coding\": [\r\n" +
                "##REASON\r\n" +
                "                        ]\r\n"+
                "                    }\r\n"+
                "                ],\r\n"+
                "                \"supportingInfo\": [\r\n"+
                "                    {\r\n"+
                "                        \"identifier\": {\r\n"+
                "                            \"system\": \"urn:oid:2.16.840.1.113883.2.9.4.1.1\",\r\n"+
                "                            \"value\": \"##ASLMEDICO\"\r\n"+
                "                        }\r\n"+
                "                    }\r\n"+
                "                ],\r\n" +
                "                \"note\": [\r\n" +
                "##NOTE\r\n" +
                "                ]\r\n" +
                "            }\r\n"+
                "        },\r\n" +
                "        {\r\n" +
                "            \"resource\": ##APPOINTMENT\r\n"+
                "        }\r\n" +
                "    ]\r\n"+
                "}\r\n";

            var json = Store.GetEncrypted("patientJSON", AppState.CurrentCF);
            var mailuser = Store.GetEncrypted("mailuser", AppState.CurrentCF);
            var celuser = Store.GetEncrypted("celuser", AppState.CurrentCF);
            json = json.Replace("##PHONENUMBERMOBILE", celuser);
            json = json.Replace("##EMAIL", mailuser);
            // As in the search, the unescaped patient JSON is inserted first, so the replacements
            // after it also apply inside it.
            r = r.Replace("##PATIENT", json);
            r = r.Replace("##NRE", EscapeJsonText(ricetta.NRE));
            if (ricetta.Priorita == "P") { r = r.Replace("##PRIORITY", "routine"); }
            else if (ricetta.Priorita == "D") { r = r.Replace("##PRIORITY", "urgent"); }
            else if (ricetta.Priorita == "B") { r = r.Replace("##PRIORITY", "asap"); }
            else if (ricetta.Priorita == "U") { r = r.Replace("##PRIORITY", "stat"); }
            else { r = r.Replace("##PRIORITY", ""); }
            r = r.Replace("##ESENZIONE", EscapeJsonText(ricetta.Esenzione));
            var mpi = Store.GetEncrypted("patientMPI", AppState.CurrentCF);
            r = r.Replace("##MPI", mpi);
            // This only has an effect if the inserted patient JSON carries "##PatientID", because
            // the template itself does not.
            r = r.Replace("##PatientID", mpi);
            r = r.Replace("##ID", GetRandomToken(20));
            r = r.Replace("##RequestID", GetRandomToken(20));
            r = r.Replace("##DATAPRESCRIZIONE", ricetta.DataPrescrizione.ToString("yyyy-MM-ddTHH:mm:sszzz"));
            r = r.Replace("##ASLMEDICO", EscapeJsonText(ricetta.AziendaULSSDelMedico));
            r = r.Replace("##CFMEDICO", EscapeJsonText(ricetta.MedicoPrescrittoreCF));
            // "##APPOINTMENT" is still open here. It is filled last, so none of these replacements
            // touch the appointment JSON.
            r = r.Replace("##CUP", EscapeJsonText(cup));

            var codes = "";
            var reasonCodes = "";
            var comment = "";
            // Builds the codings and notes exactly as the search does, so both requests describe
            // the same visits in the same order.
            foreach (var visita in ricetta.Visite) {
                if (codes != "") {
                    codes += ",";
                }
                codes += $"\r\n                    {{\r\n" +
                $"                        \"system\": \"urn:oid:2.16.840.1.113883.2.9.2.50.6.11\",\r\n" +
                $"                        \"code\": \"{EscapeJsonText(visita.CodiceCVP)}\",\r\n" +
                $"                        \"display\": \"{EscapeJsonText(visita.Display)}\",\r\n" +
                $"                        \"version\": \"{EscapeJsonText(visita.Versione)}\"\r\n" +
                $"                    }}";

                if (reasonCodes != "") {
                    reasonCodes += ",";
                }
                if (comment != "")
                {
                    comment += ",";
                }
                comment += "{\"text\":\"" + EscapeJsonText(visita.NotaDelMedico) + "\"}";
            }
            // Reason coding from the first visit only. An empty Visite list throws here, outside
            // both try blocks.
            reasonCodes += $"\r\n                    {{\r\n" +
                    $"\t\t\t\t\t\t\t\t\"system\": \"urn:oid:2.16.840.1.113883.6.103\",\r\n" +
                    $"\t\t\t\t\t\t\t\t\"code\": \"{EscapeJsonText(ricetta.Visite[0].ReasonCode)}\",\r\n" +
                    $"\t\t\t\t\t\t\t\t\"display\": \"{EscapeJsonText(ricetta.Visite[0].ReasonDisplay)}\"\r\n" +
                    $"\t\t\t\t\t}}";
            r = r.Replace("##CODE", codes);
            r = r.Replace("##REASON", reasonCodes);
            r = r.Replace("##NOTE", comment);

            try {
                // The appointment is cloned so the edits below leave the stored
                // Prenotazione.Appointment as it was.
                var appointmentVuoto = prenotazione.Appointment.DeepClone();
                // Descendants finds "contained" properties at any depth under the resource, not
                // only the top-level one.
                var children = ((JObject)appointmentVuoto["resource"]).Descendants().OfType<JProperty>().Where(attr => attr.Name == "contained");
                // The matches are copied to a list first, because removing nodes while the lazy
                // query is still enumerating them would break it.
                children.ToList().ForEach(el => el.Remove());

                // The rebuilt contained list holds only the chosen slot and its location, in that
                // order, instead of every slot the search offered.
                var bundelResource = new JArray
                {
                    prenotazione.Slot,
                    prenotazione.Location
                };

                // Last is the resource's final property, so "contained" is appended at the end of
                // the object.
                appointmentVuoto["resource"].Last.AddAfterSelf(new JProperty("contained", bundelResource));

                // The indented JSON of the resource object alone, without the entry wrapper,
                // replaces the placeholder.
                r = r.Replace("##APPOINTMENT", appointmentVuoto["resource"].ToString());
            } catch(Exception) {
                // A missing resource or a token of an unexpected shape lands here and stops before
                // anything is posted.
                return "Error";
            }

            try {
                var message = await Post(startAddress, r, "application/fhir+json");

                if (message != null) {
                    // Reading the reply is left to ManageAppointmentResponse, which also gets the
                    // prescription, the chosen slot and the CUP value.
                    return await ManageAppointmentResponse(message, ricetta, prenotazione, cup);
                }
            } catch (Exception) {
            }
            // A null response and any exception during the post both end here.
            return "Error";
        }

        /// <summary>
        /// Downloads the document at urlPath under the RVE28_BASE address and keeps it as Base64
        /// text in the encrypted store, scoped to cf. Exceptions from the download or the store are
        /// not caught and reach the caller.
        /// </summary>
        public static async Task RVE_28_GetDocumentPdf(string urlPath, string codicePrenotazione, string cf) {
            var stream = await GetFile(RVE28_BASE + urlPath);
            var base64File = Convert.ToBase64String(stream);
            // The key is "pdf_" plus the booking code, so booking code ABC is stored as pdf_ABC. A
            // later download for the same code and cf writes to the same key.
            Store.SetEncrypted("pdf_" + codicePrenotazione, base64File, cf);
        }
    }
}
