/*
 * Reads HL7 CDA clinical documents in the urn:hl7-org:v3 namespace and maps them onto prescription
 * objects: visit prescriptions, drug prescriptions and dispensing records. Each reader loads its
 * document through ConvertToXML with the session token, queries it with XPath under the prefix
 * "a", and fills the objects passed in. The drug paths call AggiornaDaRVE10 to add product
 * descriptions. Dispensing moves drugs into the shared farmaciErogati list through
 * AddToFarmaciErogati, which keeps one entry per AIC and equivalence-group pair, and then removes
 * the matching prescription. The lists are stored per user as JSON through Store's encrypted get
 * and set calls, and the set calls write only while AppState.Token is non-null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using JalriZa.BusinessObjects;
using JalriZa.State;

namespace JalriZa
{
    partial class BackendManager
    {
        /// <summary>
        /// Fills a visit prescription from the document at url and returns whatever
        /// RVE_140_GetPrescriptionDetails returns for the collected visit codes. It returns false,
        /// leaving the prescription untouched, when ConvertToXML returns null.
        /// </summary>
        public static async Task<bool> RecuperaDocumentoVisite(PrescrizioneVisita prescrizione, String stato, String url, string user)
        {
            // A null or empty token stops the call with a plain Exception before any request is
            // made.
            if (String.IsNullOrEmpty(AppState.Token))
            {
                throw new Exception("Token non presente");
            }

            XmlDocument xml = await ConvertToXML(url, "", "", AppState.Token);

            if (xml != null)
            {
                // Every XPath below uses the prefix "a" for the HL7 namespace. The document's
                // elements live in that namespace, so unprefixed names would match nothing.
                var nsmgr = new XmlNamespaceManager(xml.NameTable);
                nsmgr.AddNamespace("a", "urn:hl7-org:v3");

                var rootNode = xml.DocumentElement;

                //NRE
                var nreNode = rootNode.SelectSingleNode("/a:ClinicalDocument/a:id/@extension", nsmgr);
                // Header fields are read with ?. so a missing node leaves the property null
                // instead of throwing.
                prescrizione.NRE = nreNode?.Value;

                //Priorita
                var prioritaNode = rootNode.SelectSingleNode("/a:ClinicalDocument/a:component/a:structuredBody/a:component[a:section/a:code/@code='57828-6']/a:section/a:entry[1]/a:observation/a:priorityCode/a:translation[@codeSystem='2.16.840.1.113883.2.9.5.2.3']/@code", nsmgr);
                // Only entry[1] is read here, because XPath positions start at 1, so this is the
                // first entry of the section coded 57828-6. Each visit's own priority is read
                // again inside the loop.
                prescrizione.Priorita = prioritaNode?.Value;

                //Data
                var dataNode = rootNode.SelectSingleNode("/a:ClinicalDocument/a:effectiveTime/@value", nsmgr);
                var data = dataNode?.Value;
                // "20180610153144+0200"
                data = data.Split('+')[0];
                // Only the text before '+' is parsed, so the offset is dropped and the clock time
                // is kept as written. That text must be exactly 14 digits in yyyyMMddHHmmss or
                // ParseExact throws a FormatException.
                var dataPrescrizione = DateTime.ParseExact(data, "yyyyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture);
                prescrizione.DataPrescrizione = dataPrescrizione;

                //Medico prescrittore CF
                var medicoCFNode = rootNode.SelectSingleNode("/a:ClinicalDocument/a:author/a:assignedAuthor/a:id[@root='2.16.840.1.113883.2.9.4.3.2']/@extension", nsmgr);
                prescrizione.MedicoPrescrittoreCF = medicoCFNode?.Value;

                //Medico prescrittore Nome e Cognome
                var medicoCognomeNode = rootNode.SelectSingleNode("/a:ClinicalDocument/a:author/a:assignedAuthor/a:assignedPerson/a:name/a:family", nsmgr);
                // Name parts are element text, so InnerText is used. The attribute lookups above
                // use Value instead.
                prescrizione.MedicoPrescrittoreCognome = medicoCognomeNode?.InnerText;
                var medicoNomeNode = rootNode.SelectSingleNode("/a:ClinicalDocument/a:author/a:assignedAuthor/a:assignedPerson/a:name/a:given", nsmgr);
                prescrizione.MedicoPrescrittoreNome = medicoNomeNode?.InnerText;

                //Regione di appartenenza del medico
                var medicoAziendaULSSNode = rootNode.SelectSingleNode("/a:ClinicalDocument/a:custodian/a:assignedCustodian/a:representedCustodianOrganization/a:id[@root='2.16.840.1.113883.2.9.4.1.1']/@extension", nsmgr);
                prescrizione.AziendaULSSDelMedico = medicoAziendaULSSNode?.Value;

                //Esenzione
                var esenzioneNode = rootNode.SelectSingleNode("/a:ClinicalDocument/a:component/a:structuredBody/a:component[a:section/a:code/@code='57827-8']/a:section/a:entry/a:act/a:code[@codeSystem='2.16.840.1.113883.2.9.5.2.2' or @codeSystem='2.16.840.1.113883.2.9.2.50.6.22' or @codeSystem='2.16.840.1.113883.2.9.6.1.22']/@code", nsmgr);
                // SelectSingleNode returns the first match in document order, so when codes from
                // more than one of the three listed code systems are present, the earliest one
                // wins. The displayName query below uses the same filter, so code and description
                // come from the same element.
                prescrizione.Esenzione = esenzioneNode?.Value;

                //Esenzione descrizione
                var esenzioneDescNode = rootNode.SelectSingleNode("/a:ClinicalDocument/a:component/a:structuredBody/a:component[a:section/a:code/@code='57827-8']/a:section/a:entry/a:act/a:code[@codeSystem='2.16.840.1.113883.2.9.5.2.2' or @codeSystem='2.16.840.1.113883.2.9.2.50.6.22' or @codeSystem='2.16.840.1.113883.2.9.6.1.22']/@displayName", nsmgr);
                prescrizione.EsenzioneDescrizione = esenzioneDescNode?.Value;

                // Code System esenzione
                var esenzioneCodeSystemNode = rootNode.SelectSingleNode("/a:ClinicalDocument/a:component/a:structuredBody/a:component[a:section/a:code/@code='57827-8']/a:section/a:entry/a:act/a:code/@codeSystem", nsmgr);
                prescrizione.CodeSystem = esenzioneCodeSystemNode?.Value;

                // Collects visit codes as a comma-separated list. For example, visits with codes
                // A, B and C give "A,B,C", and the emptiness check keeps out a leading comma. The
                // Clear call just below makes each read replace, not extend, the visits from an
                // earlier call on the same object.
                string totalVisite = "";
                // visite
                prescrizione.Visite.Clear();
                // One Visita is built per entry of the section coded 57828-6. All queries inside
                // the loop are relative to that entry node.
                var entryNodes = rootNode.SelectNodes("/a:ClinicalDocument/a:component/a:structuredBody/a:component[a:section/a:code/@code='57828-6']/a:section/a:entry", nsmgr);
                foreach (XmlNode entryNode in entryNodes)
                {
                    var visitaCodice = entryNode.SelectSingleNode("a:observation/a:code/a:translation[@codeSystem='2.16.840.1.113883.2.9.2.50.6.11']/@code", nsmgr)?.Value;
                    var visitaDisplay = entryNode.SelectSingleNode("a:observation/a:code/a:translation[@codeSystem='2.16.840.1.113883.2.9.2.50.6.11']/@displayName", nsmgr)?.Value;
                    // The grouping value comes from any translation that has a qualifier, not only
                    // from the one whose code system supplies code, display and version.
                    var visitaAccorpamento = entryNode.SelectSingleNode("a:observation/a:code/a:translation[a:qualifier]/a:qualifier/a:value/@code", nsmgr)?.Value;
                    var visitaVersione = entryNode.SelectSingleNode("a:observation/a:code/a:translation[@codeSystem='2.16.840.1.113883.2.9.2.50.6.11']/@codeSystemVersion", nsmgr)?.Value;
                    var visitaPriorita = entryNode.SelectSingleNode("a:observation/a:priorityCode/a:translation[@codeSystem='2.16.840.1.113883.2.9.5.2.3']/@code", nsmgr)?.Value;
                    //<act classCode = "ACT" moodCode="RQO">
                    //  <code code = "48767-8" displayName="Annotazione narrativa" codeSystem="2.16.840.1.113883.6.1" codeSystemName="LOINC"/>
                    var visitaNotaMedico = entryNode.SelectSingleNode("a:observation/a:entryRelationship[a:act/a:code/@code='48767-8']/a:act/a:text", nsmgr)?.InnerText;
                    //    <value xsi:type="CD" code="SNOMEDCT_424361007" codeSystem="2.16.840.1.113883.6.5" codeSystemName="SNOMED CT" displayName="dolore"/>
                    var visitaQuesitoDiagnostico = entryNode.SelectSingleNode("a:observation/a:entryRelationship[a:observation/a:code/@codeSystem='2.16.840.1.113883.6.103']/a:observation/a:code/@displayName", nsmgr)?.Value;

                    Int32 visitaQuantita = 1;
                    // TryParse sets the out value to 0 when it fails, so the reset inside the
                    // branch is what makes a missing or non-numeric repeatNumber count as 1. For
                    // example, "3" gives 3, while "" or an absent attribute gives 1.
                    if (!Int32.TryParse(entryNode.SelectSingleNode("a:observation/a:repeatNumber/@value", nsmgr)?.Value, out visitaQuantita))
                    {
                        visitaQuantita = 1;
                    }
                    //<entryRelationship typeCode = "RSON" >
                    //    <observation classCode="OBS" moodCode="EVN">
                    //      <code code = "SNOMEDCT_86933000" codeSystem="2.16.840.1.113883.6.103" displayName="ferita lacero-contusa"/>
                    var visitaReasonCode = entryNode.SelectSingleNode("a:observation/a:entryRelationship/a:observation/a:code[@codeSystem='2.16.840.1.113883.6.103']/@code", nsmgr)?.Value;
                    var visitaReasonDisplay = entryNode.SelectSingleNode("a:observation/a:entryRelationship/a:observation/a:code[@codeSystem='2.16.840.1.113883.6.103']/@displayName", nsmgr)?.Value;

                    var visita = new Visita();
                    visita.CodiceCVP = visitaCodice;
                    visita.Display = visitaDisplay;
                    visita.Accorpamento = visitaAccorpamento;
                    visita.Versione = visitaVersione;
                    visita.Priorita = visitaPriorita;
                    visita.QuantitaPrescritta = visitaQuantita;
                    visita.NotaDelMedico = visitaNotaMedico;
                    visita.QuesitoDiagnostico = visitaQuesitoDiagnostico;
                    visita.ReasonCode = visitaReasonCode;
                    visita.ReasonDisplay = visitaReasonDisplay;

                    if (totalVisite != "")
                    {
                        totalVisite += ",";
                    }
                    // The Codice value of each visit is appended, after a comma when the list is
                    // not empty.
                    totalVisite += visita.Codice;

                    prescrizione.Visite.Add(visita);
                }

                // The comma-joined codes and the filled prescription go to
                // RVE_140_GetPrescriptionDetails, and its boolean becomes this method's result.
                return await RVE_140_GetPrescriptionDetails(totalVisite, prescrizione);
            }
            return false;
        }

        /// <summary>
        /// Fills a drug prescription from the document at url. It sets the exemption, date and NRE,
        /// then appends one Farmaco per entry of the section coded 57828-6 to prescrizione.Farmaci.
        /// It returns true after the loop and false when no document is returned.
        /// </summary>
        public static async Task<bool> RecuperaDocumento(Prescrizione prescrizione, List<Farmaco> farmaciErogati, String stato, String url, string user)
        {
            // As in the visit reader, a missing token throws before the document is requested.
            if (String.IsNullOrEmpty(AppState.Token))
            {
                throw new Exception("Token non presente");
            }

            XmlDocument xml = await ConvertToXML(url, "", "", AppState.Token);

            if (xml != null)
            {
                var nsmgr = new XmlNamespaceManager(xml.NameTable);
                nsmgr.AddNamespace("a", "urn:hl7-org:v3");

                var rootNode = xml.DocumentElement;

                //Codice esenzione (se presente)
                XmlNode codiceEsenzioneNode = rootNode.SelectSingleNode("/a:ClinicalDocument/a:component/a:structuredBody/a:component/a:section[a:code/@code='57827-8']/a:entry/a:act/a:code/@code", nsmgr);
                // The exemption is optional, so a missing node leaves CodiceEsenzione null.
                var codiceEsenzione = codiceEsenzioneNode?.Value;
                prescrizione.CodiceEsenzione = codiceEsenzione;
                // "20180416171032+0200"
                XmlNode dataPrescrizioneNode = rootNode.SelectSingleNode("/a:ClinicalDocument/a:author/a:time/@value", nsmgr);
                // The author time and the id extension must be present in this document, because
                // their nodes are dereferenced without a null check. The offset after '+' is
                // dropped just as in the visit reader.
                var data = dataPrescrizioneNode.Value;
                data = data.Split('+')[0];
                var dataPrescrizione = DateTime.ParseExact(data, "yyyyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture);

                prescrizione.DataPrescrizione = dataPrescrizione;

                //NRE
                XmlNode nreNode = rootNode.SelectSingleNode("/a:ClinicalDocument/a:id/@extension", nsmgr);
                var nre = nreNode.Value;
                prescrizione.NRE = nre;

                //Farmaci
                XmlNodeList entryNodes = rootNode.SelectNodes("/a:ClinicalDocument/a:component/a:structuredBody/a:component/a:section[a:code/@code='57828-6']/a:entry", nsmgr);
                // Farmaci is appended to without being cleared first, so each call adds to
                // whatever the list already holds.
                foreach (XmlNode entryNode in entryNodes)
                {
                    var farmaco = new Farmaco();

                    // All drug queries start with ./ so they stay inside the current entry rather
                    // than searching the whole document.
                    XmlNode farmacoAICNode = entryNode.SelectSingleNode("./a:substanceAdministration/a:consumable/a:manufacturedProduct/a:manufacturedLabeledDrug/a:code/@code", nsmgr);
                    XmlNode farmacoDescrizioneAICNode = entryNode.SelectSingleNode("./a:substanceAdministration/a:consumable/a:manufacturedProduct/a:manufacturedLabeledDrug/a:name", nsmgr);
                    XmlNode farmacoCodiceEquivalenteNode = entryNode.SelectSingleNode("./a:substanceAdministration/a:consumable/a:manufacturedProduct/a:manufacturedLabeledDrug/a:code/a:translation/@code", nsmgr);
                    XmlNode farmacoDescrizioneEquivalenteNode = entryNode.SelectSingleNode("./a:substanceAdministration/a:consumable/a:manufacturedProduct/a:manufacturedLabeledDrug/a:code/a:translation/@displayName", nsmgr);

                    //<observation classCode="OBS" moodCode="EVN">
                    //    <code code="SNCF" displayName="SNCF Codici di stato" codeSystem="2.16.840.1.113883.2.9.6.1.52" codeSystemName="SNCF Codici di stato" />
                    XmlNode noteAIFA = entryNode.SelectSingleNode("./a:substanceAdministration/a:entryRelationship[@typeCode='RSON']/a:observation[@classCode='OBS' and @moodCode='EVN']/a:code[@codeSystem='2.16.840.1.113883.2.9.6.1.52']/@code", nsmgr);

                    // The quantity is the supply quantity inside the COMP relationship of this
                    // entry.
                    XmlNode quantitaNode = entryNode.SelectSingleNode("./a:substanceAdministration/a:entryRelationship[@typeCode='COMP']/a:supply/a:quantity/@value", nsmgr);


                    //Quesito diagnostico
                    XmlNode quesitoDiagnostico = null;
                    XmlNode noteDelMEdico = null;
                    // If either query throws, the exception is dropped and the node stays null.
                    // That null becomes an empty string further down.
                    try
                    {
                        //<entryRelationship typeCode="RSON">
                        //    <observation classCode = "OBS" moodCode="EVN">
                        //    <code nullFlavor = "OTH" codeSystem="2.16.840.1.113883.6.103"><originalText>febbre </originalText></code><!-- Se il quesito diagnostico non è gia presente nel phr -->
                        //<entryRelationship inversionInd="false" typeCode="SUBJ">
                        //  <act classCode="ACT" moodCode="EVN">
                        //    <code code="48767-8" codeSystem="2.16.840.1.113883.6.1"></code>
                        //    <text>provo per 15 gg</text>
                        //  </act>

                        quesitoDiagnostico = entryNode.SelectSingleNode("./a:substanceAdministration/a:entryRelationship[@typeCode='RSON']/a:observation[@classCode='OBS' and @moodCode='EVN']/a:code[@codeSystem='2.16.840.1.113883.6.103']/@displayName", nsmgr);



                    }
                    catch (Exception ex)
                    {

                    }

                    try
                    {
                        //<entryRelationship inversionInd = "true" typeCode="SUBJ">
                        //  < act classCode="ACT" moodCode="EVN">
                        //     <code code = "48767-8" codeSystem="2.16.840.1.113883.6.1"></code>
                        noteDelMEdico = entryNode.SelectSingleNode("./a:substanceAdministration/a:entryRelationship[@inversionInd='true' and @typeCode='SUBJ']/a:act[@classCode='ACT' and @moodCode='EVN' and ./a:code/@code='48767-8' and ./a:code/@codeSystem='2.16.840.1.113883.6.1']", nsmgr);
                    }
                    catch (Exception ex)
                    {

                    }

                    var aic = farmacoAICNode?.Value;
                    var descrizioneaic = farmacoDescrizioneAICNode?.InnerText;
                    var equivalenteCodice = farmacoCodiceEquivalenteNode?.InnerText;
                    var equivalenteDescrizione = farmacoDescrizioneEquivalenteNode?.InnerText;
                    var noteAifa = noteAIFA?.InnerText;
                    // A missing or empty quantity becomes "0". Any other text goes to int.Parse
                    // below, which throws on text that is not a whole number, such as "2.0".
                    var quantita = quantitaNode?.InnerText ?? "0";
                    if (quantita == "")
                    {
                        quantita = "0";
                    }
                    var quesitoDiagnosticoVal = quesitoDiagnostico?.Value ?? "";
                    // InnerText of the selected act joins the text of all its descendants, so the
                    // note is the act's text content.
                    var noteDelMedicoVal = noteDelMEdico?.InnerText ?? "";

                    var sostituibilitaNode = entryNode.SelectSingleNode("./a:substanceAdministration/a:entryRelationship[@typeCode='REFR']/a:act[@classCode='ACT' and @moodCode='EVN']/a:code[@codeSystem='2.16.840.1.113883.2.9.6.1.24']/@code", nsmgr);
                    // NotaAIFA is built up across entries: each entry with a substitutability code
                    // appends it after ", ". For example, a starting "" and then codes X and Y
                    // give "X, Y". Because it starts from the stored value, reading into the same
                    // object again repeats the codes.
                    string nota = prescrizione.NotaAIFA ?? "";
                    if (sostituibilitaNode != null)
                    {
                        if (nota != "")
                        {
                            nota += ", ";
                        }
                        nota += sostituibilitaNode.Value;
                    }
                    prescrizione.NotaAIFA = nota;

                    // The first entry that gives a non-empty diagnosis sets it. A later entry
                    // fills it only while it is still empty.
                    if (String.IsNullOrEmpty(prescrizione.QuesitoDiagnostico))
                    {
                        prescrizione.QuesitoDiagnostico = quesitoDiagnosticoVal;
                    }
                    farmaco.AIC = aic;
                    farmaco.DescrizioneAIC = descrizioneaic;
                    farmaco.CodiceGruppoDiEquivalenza = equivalenteCodice;
                    farmaco.DescrizioneGruppoDiEquivalenza = equivalenteDescrizione;
                    farmaco.CodiceNonSostituibilita = noteAifa;

                    farmaco.Quantita = int.Parse(quantita, new System.Globalization.CultureInfo("en-US"));
                    // The literal "prescritto" fills the purchase-date field for a prescribed
                    // drug. Erogazione writes a formatted date into the same field.
                    farmaco.DataUltimoAcquisto = "prescritto";
                    farmaco.NoteDelMedico = noteDelMedicoVal;

                    // The product lookup runs only when the AIC description or the equivalence
                    // description is missing. It may overwrite DescrizioneAIC and set
                    // PrincipioAttivo.
                    if (String.IsNullOrEmpty(descrizioneaic) || String.IsNullOrEmpty(equivalenteDescrizione))
                    {
                        //Recupero dati da sintassi RVE
                        await AggiornaDaRVE10(farmaco, aic, user);
                    }

                    prescrizione.Farmaci.Add(farmaco);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Records a dispensing for one prescription number. When the document at url has
        /// author/time, drugs come from its dispensed entries. Otherwise, or when no document comes
        /// back, the cached prescription drugs are used through ErogazioneDaPrescrizione. Unlike
        /// the readers, this method does not check the token first.
        /// </summary>
        public static async Task<bool> Erogazione(string numeroricetta, string url, string user, List<Prescrizione> prescrizioni, List<Farmaco> farmaciErogati, string data)
        {
            XmlDocument xml = await ConvertToXML(url, "", "", AppState.Token);

            if (xml != null)
            {
                var nsmgr = new XmlNamespaceManager(xml.NameTable);
                nsmgr.AddNamespace("a", "urn:hl7-org:v3");

                var rootNode = xml.DocumentElement;

                // The presence of author/time decides which path runs.
                if (rootNode.SelectSingleNode("/a:ClinicalDocument/a:author/a:time/@value", nsmgr) != null)
                {
                    // "20180416171032+0200"
                    var dataDocumentoNode = rootNode.SelectSingleNode("/a:ClinicalDocument/a:author/a:time/@value", nsmgr);
                    var data1 = dataDocumentoNode.Value;
                    data1 = data1.Split('+')[0];

                    // The date string is cut at '+' and parsed the same way as in the readers. The
                    // result becomes each dispensed drug's purchase date.
                    var dataPrescrizione = DateTime.ParseExact(data1, "yyyyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture);

                    //Farmaci
                    XmlNodeList entryNodes = rootNode.SelectNodes("//a:section[a:code/@code='29304-3']/a:entry[starts-with(a:supply/a:id/@extension,'EROGATO')]", nsmgr);
                    foreach (XmlNode entryNode in entryNodes)
                    {

                        var farmaco = new Farmaco();

                        XmlNode farmacoAICNode = entryNode.SelectSingleNode("./a:supply/a:product/a:manufacturedProduct/a:manufacturedLabeledDrug/a:code/@code", nsmgr);
                        XmlNode farmacoDescrizioneAICNode = entryNode.SelectSingleNode("./a:supply/a:product/a:manufacturedProduct/a:manufacturedLabeledDrug/a:name", nsmgr);
                        XmlNode farmacoCodiceEquivalenteNode = entryNode.SelectSingleNode("./a:supply/a:product/a:manufacturedProduct/a:manufacturedLabeledDrug/a:code/a:translation/@code", nsmgr);
                        XmlNode farmacoDescrizioneEquivalenteNode = entryNode.SelectSingleNode("./a:supply/a:product/a:manufacturedProduct/a:manufacturedLabeledDrug/a:code/a:translation/@displayName", nsmgr);
                        XmlNode farmacoQuantitaNode = entryNode.SelectSingleNode("./a:supply/a:quantity/@value", nsmgr);

                        var aic = farmacoAICNode?.Value;
                        var descrizioneaic = farmacoDescrizioneAICNode?.InnerText;
                        var equivalenteCodice = farmacoCodiceEquivalenteNode?.InnerText;
                        var equivalenteDescrizione = farmacoDescrizioneEquivalenteNode?.InnerText;
                        // A missing or empty quantity is treated as "0", as in RecuperaDocumento.
                        var quantita = farmacoQuantitaNode?.InnerText ?? "0";
                        if (quantita == "")
                        {
                            quantita = "0";
                        }
                        farmaco.AIC = aic;
                        farmaco.DescrizioneAIC = descrizioneaic;
                        farmaco.CodiceGruppoDiEquivalenza = equivalenteCodice;
                        farmaco.DescrizioneGruppoDiEquivalenza = equivalenteDescrizione;
                        farmaco.Quantita = int.Parse(quantita, new System.Globalization.CultureInfo("en-US"));
                        // The price is set to zero for every dispensed drug here.
                        farmaco.Prezzo = decimal.Parse("0", new System.Globalization.CultureInfo("en-US"));
                        // The format "dd MM yyyy" separates a two-digit day, a two-digit month and
                        // a four-digit year with spaces. It is not the caller's data string used
                        // on the fallback path.
                        farmaco.DataUltimoAcquisto = dataPrescrizione.ToString("dd MM yyyy");


                        // Unlike RecuperaDocumento, the product lookup runs for every dispensed
                        // drug, whether or not its descriptions are present.
                        await AggiornaDaRVE10(farmaco, aic, user);
                        AddToFarmaciErogati(farmaciErogati, farmaco);
                    }
                    // Only the first prescription with this number is removed. If none matches,
                    // the list is left as is and the method still returns true.
                    if (prescrizioni.Any(x => x.NumeroRicetta == numeroricetta))
                    {
                        prescrizioni.Remove(prescrizioni.Where(x => x.NumeroRicetta == numeroricetta).First());
                    }
                    return true;
                }
                else {
                    return ErogazioneDaPrescrizione(numeroricetta, url, user, prescrizioni, farmaciErogati, data);
                }
            }
            else
            {
                return ErogazioneDaPrescrizione(numeroricetta, url, user, prescrizioni, farmaciErogati, data);
            }
        }

        /// <summary>
        /// Fallback dispensing: every drug of the first prescription numbered numeroricetta is
        /// stamped with the caller's data string and merged into farmaciErogati, and then that
        /// prescription is removed. It returns false and changes nothing when no prescription has
        /// that number.
        /// </summary>
        public static bool ErogazioneDaPrescrizione(string numeroricetta, string url, string user, List<Prescrizione> prescrizioni, List<Farmaco> farmaciErogati, string data)
        {
            if (prescrizioni.Any(x => x.NumeroRicetta == numeroricetta))
            {
                var farmaci = prescrizioni.Where(x => x.NumeroRicetta == numeroricetta).First().Farmaci;

                foreach (var farmaco in farmaci)
                {
                    // The caller's data string is stored as given, with no parsing or
                    // reformatting.
                    farmaco.DataUltimoAcquisto = data;
                    AddToFarmaciErogati(farmaciErogati, farmaco);
                }

                prescrizioni.Remove(prescrizioni.Where(x => x.NumeroRicetta == numeroricetta).First());
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Fills DescrizioneAIC and PrincipioAttivo from the first element of the "content" array
        /// returned by RVE10_ProductDetailSearch. A null response, a missing or empty array, or an
        /// absent field leaves the Farmaco as it was.
        /// </summary>
        public static async Task AggiornaDaRVE10(Farmaco farmaco, String productCode, string user)
        {
            var json = await RVE10_ProductDetailSearch(productCode, user);
            //Trova corrispondenza, setta AIC direttamente dentro Farmaco

            if (json != null)
            {
                // Only element 0 is read, so when the search returns several products the first
                // one wins.
                if (json["content"] != null && json["content"].Any())
                {
                    if (json["content"][0]["DESCRIZIONE_PRODOTTO"] != null)
                    {
                        farmaco.DescrizioneAIC = json["content"][0]["DESCRIZIONE_PRODOTTO"].Value<String>();
                    }
                }
                if (json["content"] != null && json["content"].Any())
                {
                    if (json["content"][0]["PRINCIPIO_ATTIVO"] != null)
                    {
                        farmaco.PrincipioAttivo = json["content"][0]["PRINCIPIO_ATTIVO"].Value<String>();
                    }
                }

            }
        }

        /// <summary>
        /// Does the same work as ErogazioneDaPrescrizione with no result: it stamps the drugs of
        /// the first matching prescription with data, merges them into farmaciErogati and removes
        /// that prescription. It does nothing when no prescription has that number.
        /// </summary>
        public static void ErogaDaWorkflowDocument(List<Prescrizione> prescrizioni, List<Farmaco> farmaciErogati, string numeroricetta, string data)
        {
            if (prescrizioni.Any(x => x.NumeroRicetta == numeroricetta))
            {
                var farmaci = prescrizioni.Where(x => x.NumeroRicetta == numeroricetta).First().Farmaci;

                foreach (var farmaco in farmaci)
                {
                    farmaco.DataUltimoAcquisto = data;
                    AddToFarmaciErogati(farmaciErogati, farmaco);
                }
                prescrizioni.Remove(prescrizioni.Where(x => x.NumeroRicetta == numeroricetta).First());
            }
        }

        /// <summary>
        /// Keeps farmaciErogati keyed by the pair of AIC and equivalence-group code. If any entry
        /// has both equal, every such entry is replaced by the new drug; otherwise the drug is
        /// appended. For example, with [(A,G1),(B,G2)], adding (A,G1) replaces the first entry,
        /// while adding (A,G2) appends a third one. String == treats two nulls as equal, so drugs
        /// with null codes share one key.
        /// </summary>
        private static void AddToFarmaciErogati(List<Farmaco> farmaciErogati, Farmaco farmaco)
        {
            if (farmaciErogati.Where(x => x.AIC == farmaco.AIC && x.CodiceGruppoDiEquivalenza == farmaco.CodiceGruppoDiEquivalenza).Count() > 0)
            {
                for (var i = 0; i < farmaciErogati.Count(); i++)
                {
                    Farmaco f = farmaciErogati[i];
                    if (f.AIC == farmaco.AIC && f.CodiceGruppoDiEquivalenza == farmaco.CodiceGruppoDiEquivalenza)
                    {
                        farmaciErogati[i] = farmaco;
                    }
                }
            }
            else
            {
                farmaciErogati.Add(farmaco);
            }
        }


        /// <summary>
        /// Returns the user's stored drug prescriptions. It returns a new empty list when the
        /// "prescrizioni" key is absent or the stored text is too short to hold data.
        /// </summary>
        public static List<Prescrizione> GetPrescrizioni(String user)
        {
            if (!Store.ContainsKey("prescrizioni", user))
            {
                return new List<Prescrizione>();
            }
            else
            {
                string prescrizioniStr = Store.GetEncrypted("prescrizioni", user);
                // Stored text under 200 characters, such as an empty array "[]", is treated as no
                // data and is not deserialized.
                if (prescrizioniStr.Length < 200)
                {
                    return new List<Prescrizione>();
                }
                // The empty list passed here only fixes the type the JSON is read into.
                var prescrizioni = JsonConvert.DeserializeAnonymousType(prescrizioniStr, new List<Prescrizione>());
                return prescrizioni;
            }
        }

        /// <summary>
        /// Works like GetPrescrizioni, using the "prescrizioniVisite" key and the same
        /// 200-character threshold.
        /// </summary>
        public static List<PrescrizioneVisita> GetPrescrizioniVisite(String user)
        {
            if (!Store.ContainsKey("prescrizioniVisite", user))
            {
                return new List<PrescrizioneVisita>();
            }
            else
            {
                string prescrizioniStr = Store.GetEncrypted("prescrizioniVisite", user);
                if (prescrizioniStr.Length < 200)
                {
                    return new List<PrescrizioneVisita>();
                }
                var prescrizioni = JsonConvert.DeserializeAnonymousType(prescrizioniStr, new List<PrescrizioneVisita>());
                return prescrizioni;
            }
        }
        /// <summary>
        /// Writes only while AppState.Token is non-null. Otherwise the call does nothing and the
        /// list is not saved.
        /// </summary>
        public static void SetPrescrizioni(List<Prescrizione> prescrizioni, String user)
        {
            if (AppState.Token != null)
            {
                Store.SetEncrypted("prescrizioni", JsonConvert.SerializeObject(prescrizioni), user);
            }
        }
        /// <summary>
        /// Follows the same token rule as SetPrescrizioni, writing under the "prescrizioniVisite"
        /// key.
        /// </summary>
        public static void SetPrescrizioniVisite(List<PrescrizioneVisita> prescrizioni, String user)
        {
            if (AppState.Token != null)
            {
                Store.SetEncrypted("prescrizioniVisite", JsonConvert.SerializeObject(prescrizioni), user);
            }
        }

        /// <summary>
        /// Reads the "farmacierogati" key. It returns an empty list when the key is absent or the
        /// stored text is shorter than 160 characters.
        /// </summary>
        public static List<Farmaco> GetFarmaciErogati(String user)
        {
            if (!Store.ContainsKey("farmacierogati", user))
            {
                return new List<Farmaco>();
            }
            else
            {
                string farmaciErogatiStr = Store.GetEncrypted("farmacierogati", user);
                if (farmaciErogatiStr.Length < 160)
                {
                    return new List<Farmaco>();
                }
                var farmaci = JsonConvert.DeserializeAnonymousType<List<Farmaco>>(farmaciErogatiStr, new List<Farmaco>());
                return farmaci;
            }
        }

        /// <summary>
        /// Follows the same token rule as the other setters, so dispensed drugs are saved only
        /// while a token is present.
        /// </summary>
        public static void SetFarmaciErogati(List<Farmaco> farmaci, String user)
        {
            if (AppState.Token != null)
            {
                Store.SetEncrypted("farmacierogati", JsonConvert.SerializeObject(farmaci), user);
            }
        }



        /// <summary>
        /// XmlSerializer is built for the runtime type of o, so a derived object is written with
        /// its own members. Because StringWriter reports UTF-16, the XML declaration names utf-16.
        /// </summary>
        public static string SerializeObj(object o)
        {
            StringBuilder sb = new StringBuilder();
            StringWriter sw = new StringWriter(sb);
            XmlSerializer serializer = new XmlSerializer(o.GetType());
            serializer.Serialize(sw, o);
            return sb.ToString();
        }

        public static object DeserializeObj(Type t, string xml)
        {
            XmlSerializer serializer = new XmlSerializer(t);
            TextReader tr = new StringReader(xml);
            // Prohibiting DTD processing makes input with a DOCTYPE throw an XmlException. A null
            // resolver means no external resource is fetched while reading.
            return serializer.Deserialize(XmlReader.Create(tr, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }));

        }

        /// <summary>
        /// Decodes the Base64 text and writes it to sanitakmzero_&lt;nre&gt;.pdf in the user's
        /// Personal folder, overwriting any file of that name. Any exception, such as invalid
        /// Base64, a null token or an I/O failure, makes it return false instead of propagating.
        /// </summary>
        public static bool SavePdf(JToken base64Pdf, string nre)
        {
            try
            {
                var fileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "sanitakmzero_" + nre + ".pdf");

                byte[] bytes = Convert.FromBase64String(base64Pdf.ToString());
                File.WriteAllBytes(fileName, bytes);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

    }
}
