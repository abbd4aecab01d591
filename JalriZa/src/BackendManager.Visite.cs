/*
 * Syncs the user's saved visit prescriptions with a JSON bundle whose "entry" array holds both
 * prescription documents and workflow resources. UnpackVisite loads the saved list and works out
 * each prescription's current state through RecuperaStatoVisiteDaWorkflow. It then runs the
 * actions a transition table gives for that state change, retries prescriptions left in error,
 * adds newly found ones, and writes the whole list back with SetPrescrizioniVisite.
 * RecuperaStatoVisiteDaWorkflow turns a workflow's event codings into one of four state names, and
 * for taken-in-charge workflows it may also write an organization id onto the prescription passed
 * to it. RecuperaStatoDaWorkflow reads a state code from a workflow of a different type code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;


using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using JalriZa.BusinessObjects;
using JalriZa.ViewModels;

using Xamarin.Forms;


namespace JalriZa
{
    internal partial class BackendManager
    {
        /// <summary>
        /// Returns false if any document retrieval or server call in the three passes reported
        /// failure, and true otherwise. The passes share the prescrizioni list and the isInError
        /// flag: pass one may remove items, pass two sees only what remains, and pass three adds
        /// only numbers not already in the list. A prescription removed in pass one is not added
        /// back, because its new state is ANNULLATA and pass three skips that state.
        /// </summary>
        public static async Task<bool> UnpackVisite(JObject ricette, string user)
        {
            // With no "entry" the saved list is neither loaded nor saved, and the call counts as a
            // success.
            if(ricette["entry"] == null)
            {
                return true;
            }
            bool isInError = false;

            //array contenente le prescrizioni salvate nel dispositivo
            List<PrescrizioneVisita> prescrizioni = GetPrescrizioniVisite(user);
            // Iterates backwards so that RemoveAt(i) further down shifts only items that were
            // already visited.
            for (int i = prescrizioni.Count() -1; i >= 0; i--)
            {
                PrescrizioneVisita prescrizione = prescrizioni[i];
                // Prescriptions flagged InError skip the transition table here and are retried in
                // the second pass.
                if (!prescrizione.InError)
                {
                    //recupero lo stato salvato nella ricetta
                    string oldStato = prescrizione.Stato ?? "";
                    //cerco nelle ricette da workflow lo stato aggiornato
                    string newStato = RecuperaStatoVisiteDaWorkflow(prescrizione.NumeroRicetta, ricette, prescrizione) ?? oldStato;

                    //definisco per il nuovo stato e il vecchio stato un indice numerico con cui accedere alla matrice
                    int newStatoIndex = newStato == "" ? 0 : newStato == "DISPONIBILE" ? 1 : newStato == "IN_CARICO" ? 2 : newStato == "EROGATA" ? 3 : newStato == "ANNULLATA" ? 4 : 0;
                    // Any unrecognized name maps to 0, the same as empty. When the workflow gives
                    // no state, newStato falls back to oldStato, so an unchanged state lands on
                    // the diagonal of the table.
                    int oldStatoIndex = oldStato == "" ? 0 : oldStato == "DISPONIBILE" ? 1 : oldStato == "IN_CARICO" ? 2 : oldStato == "EROGATA" ? 3 : oldStato == "ANNULLATA" ? 4 : 0;

                    //numero = vecchio stato
                    //colonna = nuovo stato
                    string[,] stato = new string[5, 5] { { "", "2", "3", "5", "" }, { "", "2", "3", "5", "8" }, { "", "2", "4", "5+6", "7+8" }, { "", "2+1", "4+1", "", "7+8" }, { "", "", "", "", "" } };
                    // Worked example: old DISPONIBILE (row 1) and new IN_CARICO (column 2) give
                    // "3", which triggers one server update. Old IN_CARICO (row 2) and new
                    // ANNULLATA (column 4) give "7+8": the appointment is deleted, the PDF is
                    // removed and the item is dropped. Row 4 is all empty, so nothing happens once
                    // a prescription is ANNULLATA. Digits are tested with Contains, so "+" only
                    // separates them, and "1" and "5" trigger none of the branches below.
                    string activity = stato[oldStatoIndex, newStatoIndex];

                    //traccio se durante la sincronizzazione sono avvenuti errori in override
                    bool serverStatus = true;

                    // An empty state never overwrites the stored one. The new state is set before
                    // the server calls, so they receive it.
                    if (newStato != "")
                    {
                        prescrizione.Stato = newStato;
                    }

                    // Digits 2, 3 and 4 run the same update call, and no cell holds more than one
                    // of them, so a prescription gets at most one update from them. serverStatus
                    // keeps the result of the last server call that runs for this prescription.
                    if (activity.Contains("2"))
                    {
                        serverStatus = await RVE_137_Update(prescrizione, user, true);
                    }
                    if (activity.Contains("3"))
                    {
                        serverStatus = await RVE_137_Update(prescrizione, user, true);
                    }
                    if (activity.Contains("4"))
                    {
                        serverStatus = await RVE_137_Update(prescrizione, user, true);
                    }
                    if (activity.Contains("6"))
                    {
                        // The stored PDF of a booked appointment is keyed as "pdf_" plus the
                        // booking code.
                        if (prescrizione.PrenotazioneBooked != null)
                            Store.Delete("pdf_" + prescrizione.PrenotazioneBooked.CodicePrenotazione, user);
                    }
                    if (activity.Contains("7"))
                    {
                        if (prescrizione.PrenotazioneBooked != null)
                        {
                            // Runs only when an appointment is booked, and its result replaces
                            // serverStatus.
                            serverStatus = await RVE_29_AppointmentDelete(prescrizione, null, true, false);
                        }
                    }
                    if (activity.Contains("8"))
                    {
                        if (prescrizione.PrenotazioneBooked != null)
                            Store.Delete("pdf_" + prescrizione.PrenotazioneBooked.CodicePrenotazione, user);
                        // Removing at i is allowed by the backward loop. The removed item is left
                        // out of the list that SetPrescrizioniVisite writes at the end.
                        prescrizioni.RemoveAt(i);
                    }
                    if(!serverStatus)
                    {
                        isInError = true;
                    }
                }
            }


            // Second pass: retries the document download for prescriptions still in error, apart
            // from those already canceled.
            for (int i = prescrizioni.Count() - 1; i >= 0; i--)
            {
                PrescrizioneVisita prescrizione = prescrizioni[i];
                //cerco l'allegato per la presrizione in errore e lo salvo
                if (prescrizione.InError && prescrizione.Stato != "ANNULLATA")
                {
                    // Reuses the state and URL stored on the prescription when it was first added
                    // in error.
                    if (await RecuperaDocumentoVisite(prescrizione, prescrizione.Stato, prescrizione.Url, user))
                    {
                        // The flag is cleared as soon as the document is retrieved, before the
                        // server update is tried.
                        prescrizione.InError = false;
                        bool isSent = await RVE_137_Update(prescrizione, user, false);
                        if (isSent)
                        {
                            // The prescription is saved on its own only when the update was sent.
                            // A failed retrieval or update just marks the sync as failed.
                            prescrizione.Save();
                        }
                        else
                            isInError = true;
                    }
                    else
                        isInError = true;
                }
            }


            //cerco nell'array ricette visite da sincronizzare e le salvo
            foreach (JObject ricetta in ricette["entry"])
            {
                // Keeps only prescription-document entries, picked by this system/code pair.
                // Workflow entries use a different coding and are read by
                // RecuperaStatoVisiteDaWorkflow.
                if (ricetta["resource"]["type"]["coding"].Where(x => x.Value<string>("system") == "2.16.840.1.113883.6.1" && x.Value<string>("code") == "57832-8").Any())
                {
                    string url = ricetta["resource"]["content"][0]["attachment"]["url"].Value<string>();
                    string numeroricetta = ricetta["resource"]["masterIdentifier"]["value"].Value<string>();
                    // Keeps the text after the first '^': "abc^123" becomes "123". With no '^',
                    // IndexOf returns -1 and the whole value is kept.
                    numeroricetta = numeroricetta.Substring(numeroricetta.IndexOf('^') + 1);

                    PrescrizioneVisita prescrizione = new PrescrizioneVisita();
                    // Prescriptions already in the list were handled by the earlier passes, so
                    // only unseen numbers are added.
                    if (!prescrizioni.Where(x => x.NumeroRicetta == numeroricetta).Any())
                    {
                        prescrizione.NumeroRicetta = numeroricetta;
                        prescrizione.Url = url;

                        //recupero lo stato dal resource
                        string stato = RecuperaStatoVisiteDaWorkflow(numeroricetta, ricette, prescrizione);
                        // The state may be null when no matching workflow exists. Null is not
                        // "ANNULLATA", so such a prescription is still downloaded and added.
                        prescrizione.Stato = stato;

                        // New prescriptions that are already canceled are never added.
                        if (stato != "ANNULLATA")
                        {
                            if (!await RecuperaDocumentoVisite(prescrizione, stato, url, user))
                            {
                                // Stored with InError so that the second pass of a later sync
                                // retries the download.
                                prescrizione.InError = true;
                                prescrizioni.Add(prescrizione);
                                isInError = true;
                            }
                            else
                            {
                                // Added even when the update fails. Only the overall result
                                // reflects the failure.
                                if (!await RVE_137_Update(prescrizione, user, false))
                                    isInError = true;
                                prescrizioni.Add(prescrizione);
                            }
                        }
                    }
                }
            }
            // Writes the whole list back, with removals from pass one and additions from pass
            // three.
            SetPrescrizioniVisite(prescrizioni, user);
            return !isInError;

        }
        /// <summary>
        /// Finds the first workflow entry linked to numeroricetta and returns its state name, or
        /// null. Direct "regioneveneto eventCodeList v1" codes take precedence. Otherwise a state
        /// is inferred from pairs of XDW event codes and task-status codes. For IN_CARICO it may
        /// also set AULSSErogazionePrestazionePrenotata on the prescrizione it is given.
        /// </summary>
        public static string RecuperaStatoVisiteDaWorkflow(string numeroricetta, JObject ricette, PrescrizioneVisita prescrizione)
        {
            // A workflow entry must carry this system/code pair and have its first related
            // identifier equal to the prescription number. The query is lazy, so Count and First
            // each run it again.
            var allWorkflow = ricette["entry"].Where(y => y["resource"]["type"]["coding"].Where(x => x.Value<string>("system") == "2.16.840.1.113883.2.9.2.50.11.1" && x.Value<string>("code") == "urn:oid:2.16.840.1.113883.2.9.2.50.11.1.1").Any()
                && y["resource"]["context"]["related"][0]["identifier"]["value"].Value<string>() == numeroricetta);
            if (allWorkflow != null && allWorkflow.Count() > 0)
            {
                // Only the first matching workflow is used, even if the bundle holds several.
                var workflow = allWorkflow.First();
                if (workflow["resource"]["context"]["event"]["coding"].Where(x => x.Value<string>("system") == "regioneveneto eventCodeList v1" && (x.Value<string>("code") == "DISPONIBILE" || x.Value<string>("code") == "IN_CARICO" || x.Value<string>("code") == "EROGATA" || x.Value<string>("code") == "ANNULLATA")).Any())
                {
                    string code = workflow["resource"]["context"]["event"]["coding"].Where(x => x.Value<string>("system") == "regioneveneto eventCodeList v1" && (x.Value<string>("code") == "DISPONIBILE" || x.Value<string>("code") == "IN_CARICO" || x.Value<string>("code") == "EROGATA" || x.Value<string>("code") == "ANNULLATA")).First()["code"].Value<string>();
                    if (code == "IN_CARICO")
                    {
                        try
                        {
                            // First throws when there is no Organization or no identifier with
                            // this system. The catch then leaves the field unchanged. Only the
                            // text before the first '.' is kept: "123.4" becomes "123".
                            string id = workflow["resource"]["contained"].Where(x => x.Value<string>("resourceType") == "Organization")?.First()["identifier"]?.Where(y => y.Value<string>("system") == "2.16.840.1.113883.2.9.4.1.1")?.First()["value"]?.Value<string>();
                            if (id != null)
                            {
                                id = id.Split(".")[0];
                                prescrizione.AULSSErogazionePrestazionePrenotata = id;
                                
                            }
                        }
                        catch (Exception e)
                        {
                            
                        }
                    }
                    return code;
                }
                else
                {
                    // With fewer than two event codings no pair can match, and the method ends up
                    // returning null.
                    if (workflow["resource"]["context"]["event"]["coding"].Children().Count() >= 2)
                    {
                        // && binds tighter than ||, so this reads (open and PrescC) or (open and
                        // PrenE). The checks run in order and the first match wins: a coding set
                        // holding open, PrescC and PrenC gives DISPONIBILE, not EROGATA.
                        if (workflow["resource"]["context"]["event"]["coding"].Where(coding => coding.Value<string>("system").Contains("1.3.6.1.4.1.19376.1.2.3") & coding.Value<string>("code") == "urn:ihe:iti:xdw:2011:eventCode:open").Any() &&
                            workflow["resource"]["context"]["event"]["coding"].Where(coding => coding.Value<string>("system").Contains("2.16.840.1.113883.2.9.2.50.6.34.2") & coding.Value<string>("code") == "urn:rve:xdw:2017:eventCodeTaskStatus:PrescC").Any() ||
                            workflow["resource"]["context"]["event"]["coding"].Where(coding => coding.Value<string>("system").Contains("1.3.6.1.4.1.19376.1.2.3") & coding.Value<string>("code") == "urn:ihe:iti:xdw:2011:eventCode:open").Any() &&
                            workflow["resource"]["context"]["event"]["coding"].Where(coding => coding.Value<string>("system").Contains("2.16.840.1.113883.2.9.2.50.6.34.2") & coding.Value<string>("code") == "urn:rve:xdw:2017:eventCodeTaskStatus:PrenE").Any())
                        {
                            return "DISPONIBILE";
                        }
                        if (workflow["resource"]["context"]["event"]["coding"].Where(coding => coding.Value<string>("system").Contains("1.3.6.1.4.1.19376.1.2.3") & coding.Value<string>("code") == "urn:ihe:iti:xdw:2011:eventCode:open").Any() &&
                            workflow["resource"]["context"]["event"]["coding"].Where(coding => coding.Value<string>("system").Contains("2.16.840.1.113883.2.9.2.50.6.34.2") & coding.Value<string>("code") == "urn:rve:xdw:2017:eventCodeTaskStatus:PrenRE").Any() ||
                            workflow["resource"]["context"]["event"]["coding"].Where(coding => coding.Value<string>("system").Contains("1.3.6.1.4.1.19376.1.2.3") & coding.Value<string>("code") == "urn:ihe:iti:xdw:2011:eventCode:open").Any() &&
                            workflow["resource"]["context"]["event"]["coding"].Where(coding => coding.Value<string>("system").Contains("2.16.840.1.113883.2.9.2.50.6.34.2") & coding.Value<string>("code") == "urn:rve:xdw:2017:eventCodeTaskStatus:PrenInP").Any())
                        {
                            try
                            {
                                // Same organization id extraction as the direct IN_CARICO path,
                                // with the same swallowed exception when the id is missing.
                                string id = workflow["resource"]["contained"].Where(x => x.Value<string>("resourceType") == "Organization")?.First()["identifier"]?.Where(y => y.Value<string>("system") == "2.16.840.1.113883.2.9.4.1.1")?.First()["value"]?.Value<string>();
                                if (id != null)
                                {
                                    id = id.Split(".")[0];
                                    prescrizione.AULSSErogazionePrestazionePrenotata = id;
                                }
                            }
                            catch (Exception e)
                            {

                            }

                            return "IN_CARICO";
                        }
                        // EROGATA needs the open event together with the PrenC task status.
                        if (workflow["resource"]["context"]["event"]["coding"].Where(coding => coding.Value<string>("system").Contains("1.3.6.1.4.1.19376.1.2.3") & coding.Value<string>("code") == "urn:ihe:iti:xdw:2011:eventCode:open").Any())
                        {
                            if (workflow["resource"]["context"]["event"]["coding"].Where(coding => coding.Value<string>("system").Contains("2.16.840.1.113883.2.9.2.50.6.34.2") & coding.Value<string>("code") == "urn:rve:xdw:2017:eventCodeTaskStatus:PrenC").Any())
                            {
                                return "EROGATA";
                            }
                        }
                        // ANNULLATA needs the closed event together with PrescF. Any other
                        // combination falls through to null.
                        if (workflow["resource"]["context"]["event"]["coding"].Where(coding => coding.Value<string>("system").Contains("1.3.6.1.4.1.19376.1.2.3") & coding.Value<string>("code") == "urn:ihe:iti:xdw:2011:eventCode:closed").Any())
                        {
                            if (workflow["resource"]["context"]["event"]["coding"].Where(coding => coding.Value<string>("system").Contains("2.16.840.1.113883.2.9.2.50.6.34.2") & coding.Value<string>("code") == "urn:rve:xdw:2017:eventCodeTaskStatus:PrescF").Any())
                            {
                                return "ANNULLATA";
                            }
                        }
                    }
                }
            }
            // Null means no linked workflow or no recognized codes. UnpackVisite then keeps the
            // stored state for saved prescriptions.
            return null;
        }

        /// <summary>
        /// Matches workflows on the code of their first type coding only, with a type code
        /// different from the one used for visits. Returns the first "regioneveneto eventCodeList
        /// v1" code of the first match, or null when no workflow matches.
        /// </summary>
        public static string RecuperaStatoDaWorkflow(string numeroricetta, JObject ricette)
        {
            var allWorkflow = ricette["entry"].Where(x => x["resource"]["type"]["coding"][0]["code"].Value<string>() == "urn:oid:2.16.840.1.113883.2.9.2.50.11.1.2" && x["resource"]["context"]["related"][0]["identifier"]["value"].Value<string>() == numeroricetta);
            if (allWorkflow != null && allWorkflow.Count() > 0)
            {
                // First throws InvalidOperationException when the matching workflow has no coding
                // with this system, and nothing here catches it.
                return allWorkflow.First()["resource"]["context"]["event"]["coding"].Where(x => x["system"].Value<string>() == "regioneveneto eventCodeList v1").First()["code"].Value<string>();
            }
            return null;
        }

    }
}
