/*
 * Holds the app's Italian screen titles, menu labels and help or alert texts in paired tables, one
 * worded for the main user and one for a linked profile, and turns help entries into pop-ups.
 * ShowAlert picks a table through GetHelpDict at call time, resolves a plain key or builds one
 * text from a '£'-joined key, wraps it with GetContentViewFromKey and passes it to the App's
 * menuView.PopUpSingle. Two alert keys also write a flag in Store, per fiscal code, so they appear
 * only once. The view builders read the "fontM" resource and FONT_FAMILY, so Application.Current
 * must be ready first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using JalriZa.PCL;
using JalriZa.State;
using Xamarin.Forms;

namespace JalriZa.Masterdetail {
    /// <summary>
    /// Static Italian text tables and UI helpers shared across screens. The main user's profile
    /// reads from the second-person tables (HEADER, MENULABELS, HELP) and a linked profile reads
    /// from the third-person "TUT" tables (HEADERTUT, MENULABELSTUT, HELPTUT).
    /// </summary>
    class HelpManager {
        /// <summary>
        /// Texts shown outside the help dictionary; "username" is replaced by the profile's name.
        /// </summary>
        public static class TestiApp
        {
            /// <summary>
            /// The "username" placeholder occurs twice in this text. A replacement that swaps only
            /// the first occurrence leaves the second one literal, while string.Replace swaps both.
            /// The field is static but not readonly, so any code can reassign it, and the new text
            /// is then seen by every later reader.
            /// </summary>
            public static string ProfiloConsultato = "Stai consultando il profilo di username: le informazioni in questa schermata riguardano username.";
        }

        /// <summary>
        /// Runs a command that needs the user's answer. ACTION_SHEET offers the choices and gives
        /// an ActionSheetChoice, or false when the sheet is dismissed.
        /// </summary>
        public static async Task<object> RunCommand(ActionSheetAction action, IEnumerable<string> choices)
        {
            // The choices sequence is materialised once with ToArray, so a lazy enumerable is
            // walked exactly once. The title and the cancel label are fixed Italian strings, and
            // no destructive button is passed. DisplayActionSheet returns the text of the tapped
            // button, which is the cancel label when the user cancels.
            // Application.Current.MainPage must already exist, or this line throws before any
            // sheet is shown.
            string choice = await Application.Current.MainPage.DisplayActionSheet("Scegli il numero", "Annulla", null, choices.ToArray());
            // Both a null result and the cancel label count as no choice. The test compares text,
            // so a choice whose text is exactly "Annulla" is also reported as a cancellation and
            // never reaches the ActionSheetChoice path.
            if (choice == null || choice == "Annulla")
            {
                // The result is a boxed bool, so callers tell the two outcomes apart by type. An
                // `is ActionSheetChoice` test is true only for a real selection, and any other
                // object means the sheet gave no choice.
                return false;
            }
            // Choice holds the tapped button text exactly as it appeared in choices, so a caller
            // maps it back to its own data by string equality. For example, choices {"1","2"} and
            // a tap on "2" give Choice == "2".
            return new ActionSheetChoice { Choice = choice };
        }
        /// <summary>
        /// Keyed by Device.RuntimePlatform. On any platform other than "Android" or "iOS", the
        /// FONT_FAMILY lookups in the view builders below throw KeyNotFoundException.
        /// </summary>
        public static Dictionary<string, string> FONT_FAMILY = new Dictionary<string, string>{
            {
                "Android",
                "HelveticaNeue.ttf#Helvetica Neue"
            },
            {
                "iOS",
                "Helvetica Neue"
            }
        };

        /// <summary>
        /// Uses the same platform keys as FONT_FAMILY. On Android the value takes the "file#family"
        /// form, and on iOS it is the bare family name.
        /// </summary>
        public static Dictionary<string, string> FONT_ICON = new Dictionary<string, string>{
            {
                "Android",
                "sk0.ttf#sk0"
            },
            {
                "iOS",
                "sk0"
            }
        };

        /// <summary>
        /// Screen titles for the main user. HEADERTUT must hold the same keys, because
        /// GetHeaderDict swaps one table for the other and a key present in only one of them fails
        /// when looked up for the other kind of profile.
        /// </summary>
        public static Dictionary<string, string> HEADER =
            new Dictionary<string, string> {
                { "Home", "LE MIE RICETTE" },
                { "Medico", "IL MIO MEDICO" },
                { "Certificati", "I MIEI CERTIFICATI" },
                { "Aggiungi contatto", "AGGIUNGI CONTATTO" },
                { "Modifica contatto", "MODIFICA CONTATTO" },
                { "Profilo", "IL MIO PROFILO" },
                { "Consensi", "GESTIONE CONSENSI" },
                { "Impostazioni", "IMPOSTAZIONI" },
                { "Privacy", "INFORMATIVA SULLA PRIVACY" },
                { "ProfiliCollegati", "PROFILI COLLEGATI" },
                { "Termini", "TERMINI DEL SERVIZIO" },
                { "Crediti", "CREDITS" },
                { "Farmaci", "RICETTE FARMACEUTICHE" },
                { "DettaglioRicetta", "DETTAGLI RICETTA" },
                { "DettagliFarmacista", "DETTAGLI PER IL FARMACISTA" },
                { "IMieiFarmaci", "I MIEI FARMACI" },
                { "CodiceRicetta", "CODICI RICETTA" },
                { "ContattaIlCup", "CONTATTA IL CUP" },
                { "RiepilogoContattoCUP", "RIEPILOGO\nCONTATTO CUP" },
                { "RichiestaPrenotazione", "RICHIESTA\nPRENOTAZIONE" },
                { "VisiteEdEsami", "VISITE ED ESAMI" },
                { "ImpostazioneCup", "IMPOSTAZIONE CUP" },
                { "RichiestaContattoCUP", "RICHIESTA\nDI CONTATTO" },
                { "ChiamaCup", "CHIAMA CUP" },
                { "ContattaAltroCUP", "CONTATTO CUP" },
                { "ArchivioVisiteEdEsami", "ARCHIVIO" },
                { "DettaglioPrenotazione", "DETTAGLI PRENOTAZIONE" },
                { "ArchivioDettaglioRicetta", "DETTAGLI RICETTA" }
            };

        /// <summary>
        /// Third-person ("SUE", "SUO") variants of HEADER for a linked profile. Keep the key set
        /// identical to HEADER.
        /// </summary>
        public static Dictionary<string, string> HEADERTUT =
            new Dictionary<string, string> {
                { "Home", "LE SUE RICETTE" },
                { "Medico", "IL SUO MEDICO" },
                { "Certificati", "I SUOI CERTIFICATI" },
                { "Aggiungi contatto", "AGGIUNGI CONTATTO" },
                { "Modifica contatto", "MODIFICA CONTATTO" },
                { "Profilo", "IL SUO PROFILO" },
                { "Consensi", "GESTIONE CONSENSI" },
                { "Impostazioni", "IMPOSTAZIONI" },
                { "Privacy", "INFORMATIVA SULLA PRIVACY" },
                { "ProfiliCollegati", "PROFILI COLLEGATI" },
                { "Termini", "TERMINI DEL SERVIZIO" },
                { "Crediti", "CREDITS" },
                { "Farmaci", "RICETTE FARMACEUTICHE" },
                { "DettaglioRicetta", "DETTAGLI RICETTA" },
                { "DettagliFarmacista", "DETTAGLI PER IL FARMACISTA" },
                { "IMieiFarmaci", "I SUOI FARMACI" },
                { "CodiceRicetta", "CODICI RICETTA" },
                { "ContattaIlCup", "CONTATTA IL CUP" },
                { "RiepilogoContattoCUP", "RIEPILOGO\nCONTATTO CUP" },
                { "RichiestaPrenotazione", "RICHIESTA\nPRENOTAZIONE" },
                { "ImpostazioneCup", "IMPOSTAZIONE CUP" },
                { "VisiteEdEsami", "VISITE ED ESAMI" },
                { "RichiestaContattoCUP", "RICHIESTA\nDI CONTATTO" },
                { "ChiamaCup", "CHIAMA CUP" },
                { "ContattaAltroCUP", "CONTATTO CUP" },
                { "ArchivioVisiteEdEsami", "ARCHIVIO" },
                { "DettaglioPrenotazione", "DETTAGLI PRENOTAZIONE" },
                { "ArchivioDettaglioRicetta", "DETTAGLI RICETTA" }
            };

        /// <summary>
        /// Side-menu labels for the main user. They mirror MENULABELSTUT key for key.
        /// </summary>
        public static Dictionary<string, string> MENULABELS = new Dictionary<string, string> {
            { "Ricette", "LE MIE RICETTE" },
            { "Certificati", "I MIEI CERTIFICATI" },
            { "Medico", "IL MIO MEDICO" },
            { "IMieiFarmaci", "I MIEI FARMACI" }
        };

        /// <summary>
        /// Linked-profile variant of MENULABELS, with the same four keys.
        /// </summary>
        public static Dictionary<string, string> MENULABELSTUT = new Dictionary<string, string> {
            { "Ricette", "LE SUE RICETTE" },
            { "Certificati", "I SUOI CERTIFICATI" },
            { "Medico", "IL SUO MEDICO" },
            { "IMieiFarmaci", "I SUOI FARMACI" }
        };

        /// <summary>
        /// Picks the title table for whoever is currently shown. A true AppState.IsUtentePrincipale
        /// gives HEADER, and anything else gives HEADERTUT.
        /// </summary>
        public static Dictionary<string, string> GetHeaderDict() {
            // The static dictionary itself is returned, not a copy, so a caller that adds or
            // changes entries alters the shared table for every screen. The flag is read on each
            // call. A caller that keeps the returned reference keeps the old wording after the
            // active profile changes, so it should call this again after a switch.
            return AppState.IsUtentePrincipale ? HEADER : HEADERTUT;
        }

        /// <summary>
        /// Help and alert texts for the main user. ShowAlert relies on some conventions in these
        /// values. A "{0}" placeholder is left for the caller to format. A "£…£" pair marks a span
        /// that GetContentViewFromKey draws in bold, as in "DettaglioPrenotazioneBase". Keys ending
        /// in "Base" pair with suffix keys, such as "DettaglioPrenotazioneChiamaCUP", that
        /// ShowAlert appends when given a "£"-joined key.
        /// </summary>
        public static Dictionary<string, string> HELP = new Dictionary<string, string> {
            {"AlertAggiuntaContatto", "Per utilizzare questa modalità di invio è necessario inserire {0} nel profilo del tuo medico."},
            {"CodiciRicetta", $"Qui trovi i codici a barre necessari al farmacista per erogare i tuoi farmaci."},
            {"CodiciRicetta SPEC", $"Qui trovi i codici a barre necessari all’operatore per gestire la tua ricetta."},
            {"ConsensiGestione", "In questa schermata puoi modificare in ogni momento le tue scelte relative ai consensi al Fascicolo Sanitario Elettronico."},
            {"ConsensiStep1", $"Attenzione! È in corso l'adeguamento alla normativa nazionale più recente, per cui questo consenso non è più gestibile. In ottemperanza alla normativa (Art. 11, Decreto Legge 19 maggio 2020, n. 34, convertito con modificazioni dalla L. 17 luglio 2020, n. 77), infatti, il FSE è alimentato automaticamente senza più necessità di raccogliere un consenso a riguardo." },
            {"ConsensiStep2", $"Clicca su \"Rilascia il consenso\" per permettere ai soggetti autorizzati di avere accesso ai tuoi dati e documenti per finalità di cura e per il solo tempo necessario ad attuare il percorso sanitario. Cliccando su \"Nega il consenso\" nessun operatore sanitario può accedere e visualizzare i tuoi documenti."},
            {"ConsensiStep3", $"Attenzione! È in corso l'adeguamento alla normativa nazionale più recente, per cui questo consenso non è più gestibile. In ottemperanza alla normativa (Art. 11, Decreto Legge 19 maggio 2020, n. 34, convertito con modificazioni dalla L. 17 luglio 2020, n. 77), infatti, non è più prevista la necessità di raccogliere un consenso all'alimentazione del FSE con dati pregressi." },
            {"DettaglioRicetta", $"Qui trovi i dettagli della tua ricetta e dei singoli farmaci prescritti. Cliccando su \"esporta ricetta\" in basso puoi ottenere una versione in formato PDF della ricetta. Inoltre, cliccando sul codice a barre puoi visualizzare i codici necessari al tuo farmacista per erogare i farmaci." },
            {"DettaglioPrescrizioneVisitaBase", "In questa schermata sono riassunti i dettagli della ricetta specialistica: tipologia della prestazione, priorità, eventuali esenzioni, data di prescrizione, quesito diagnostico, etc. Nella schermata inoltre trovi:" },
            {"DettaglioPrescrizioneVisitaContattaCUP", $"“Contatta il CUP”, per richiedere la disponibilità per visite ed esami specialistici" },
            {"DettaglioPrescrizioneVisitaChiamaCUP", $"“Chiama CUP”, per contattare telefonicamente il CUP" },
            {"DettaglioPrescrizioneVisitaRichiestaContatto", $"“Richiesta contatto”, per vedere i dettagli di una richiesta inviata al CUP" },
            {"DettaglioPrescrizioneVisitaDettaglioPrenotazione", $"“Dettagli prenotazione”, per visualizzare i dati di riepilogo della prenotazione" },
            {"DettaglioPrescrizioneVisitaEsportaRicetta", $"“Esporta ricetta”, per scaricare il pdf della ricetta" },
            {"DettaglioPrescrizioneVisitaArchivia", "“Archivia”, per spostare una ricetta nell’archivio dell’app" },
            {"Home", "In questa schermata puoi:\n- accedere alla lista delle tue ricette;\n- richiedere ricette per i farmaci che hai già acquistato;\nCliccando sull'icona \"menu\" in alto a sinistra puoi accedere alle altre sezioni di questa app."},
            {"HomeV", "In questa schermata puoi:\n- accedere alla lista delle tue ricette farmaceutiche e richiedere il rinnovo per i farmaci che hai già acquistato;\n- accedere alla lista delle tue ricette specialistiche;\nCliccando sull'icona \"Menu\" in alto a sinistra puoi accedere alle altre sezioni di questa app."},
            {"Certificati", "In questa schermata puoi:\n- Scaricare e visualizzare il tuo certificato vaccinale: documento che raccoglie lo storico delle vaccinazioni effettuate.\n- Scaricare e visualizzare il tuo Green Pass: certificato digitale dell'UE attestante la vaccinazione contro il COVID-19, o un risultato negativo al test, oppure la guarigione dalla patologia."},
            {"ListaRicette", "Qui puoi vedere la lista delle ricette che devi ancora spendere in farmacia. Clicca su \"anteprima\" per vedere i farmaci contenuti. Clicca su \"vedi dettagli\" per accedere alla schermata di dettaglio della ricetta. Se invece desideri richiedere una nuova ricetta per farmaci che hai già acquistato clicca su \"richiedi ricetta per...\". Attenzione: se in una ricetta leggi la dicitura \"già presa in carico dalla farmacia\" significa che non hai ancora ritirato tutti i farmaci di quella ricetta. Ricordati che per completare l'operazione dovrai tornare nella stessa farmacia."},
            {"MedicoView", "Qui puoi inserire o modificare l'indirizzo email e/o numero di cellulare del tuo medico. Ti serviranno per inviare richieste di rinnovo ricette per i tuoi farmaci secondo le modalità con lui concordate." },
            {"RichiestaFarmaci", "Qui puoi vedere la lista dei farmaci che hai già acquistato tramite ricetta. Seleziona i farmaci di cui hai bisogno e clicca in basso su \"continua\" per avviare la richiesta di una nuova ricetta. In seguito seleziona la modalità di invio della richiesta concordata col tuo medico."},
            {"ConfermaConsenso", "Attenzione! una volta rilasciato questo consenso, potrai modificare la tua scelta unicamente negando il consenso all'alimentazione (primo consenso), disattivando quindi completamente il tuo Fascicolo."},
            {"RevocoConsenso", "Attenzione: negando questo consenso, non potrai accedere al servizio. Ciò significa che il tuo Fascicolo non verrà alimentato con i tuoi dati e documenti sanitari e che non sarà consultabile né da te né dagli operatori sanitari che ti prenderanno in cura."},
            {"RevocoConsensoTutelato", $"Attenzione: negando questo consenso, non potrai più gestire questo profilo. Ciò significa che il suo Fascicolo non verrà alimentato con i suoi dati e documenti sanitari e che non sarà consultabile né da te né dagli operatori sanitari. Il profilo sarà eliminato dall'app: se vorrai rilasciare nuovamente i consensi al suo Fascicolo, dovrai rivolgerti al suo medico."},
            {"ConfermaRevocoConsenso", $"Sei sicuro di voler procedere? Ti ricordiamo che, negando questo consenso, non potrai più visualizzare e gestire questo profilo, e che se vorrai rilasciare nuovamente i consensi al suo Fascicolo potrai farlo solo rivolgendoti al suo medico."},
            {"Impostazioni", "In questa schermata puoi:\n- Attivare o disattivare, per te o i tuoi profili collegati, le notifiche relative alla ricezione di nuove ricette specialistiche e farmaceutiche, erogazione del farmaco."},
            {"ContattaIlCupMulti","In questa schermata puoi richiedere al CUP la disponibilità per quanto prescritto in ricetta. Puoi lasciare eventuali messaggi per l'operatore e selezionare il canale attraverso cui vuoi essere ricontattato. Puoi, inoltre, selezionare un CUP diverso da quello prescelto."},
            {"ContattaIlCupUnico","In questa schermata puoi richiedere al CUP la disponibilità per quanto prescritto in ricetta. Puoi lasciare eventuali messaggi per l'operatore e selezionare il canale attraverso cui vuoi essere ricontattato."},
            {"RiepilogoContattoCUP", $"In questa schermata puoi vedere il riepilogo della richiesta di contatto che stai per inviare al CUP prescelto. Clicca su \"Conferma\" per inviare la richiesta o su \"Modifica\" per cambiare i dati inseriti."},
            {"ContattaCUPAccettazioneDirettaMulti","Alcune prestazioni vengono erogate in accettazione diretta e non possono essere prenotate. In questa schermata puoi:\n- cercare disponibilità in un altro CUP;\n- contattare telefonicamente il CUP."},
            {"ContattaCUPPrenotabileMulti", $"In questa schermata puoi selezionare la disponibilità che preferisci tra quelle mostrate e prenotare l’appuntamento. Se le opzioni mostrate non ti soddisfano puoi:\n- cercare disponibilità in un altro CUP;\n- inviare una richiesta di contatto;\n- contattare telefonicamente il CUP."},
            {"ContattaCUPAccettazioneDirettaUnico","Alcune prestazioni vengono erogate in accettazione diretta e non possono essere prenotate. In questa schermata puoi contattare telefonicamente il CUP."},
            {"ContattaCUPPrenotabileUnico", $"In questa schermata puoi selezionare la disponibilità che preferisci tra quelle mostrate e prenotare l’appuntamento. Se le opzioni mostrate non ti soddisfano puoi:\n- inviare una richiesta di contatto;\n- contattare telefonicamente il CUP."},
            {"RichiestaPrenotazione", $"In questa schermata puoi vedere il riepilogo della richiesta di prenotazione che stai per inviare al CUP prescelto. Clicca su \"Conferma\" per inviare la richiesta o su \"Cambia\" per tornare alla schermata precedente."},
            {"ImpostazioneCup", "Gentile utente, con l’app Sanità km zero Ricette puoi prenotare visite ed esami in tutte le Aziende sanitarie e ospedaliere della Regione, non solo quella di assistenza. Seleziona ora il tuo CUP preferito scegliendo dalla lista completa."},
            {"VisiteEsami SPEC", $"In questa schermata puoi vedere la lista delle ricette specialistiche.\nPer ogni ricetta presente puoi:\n- cliccare su \"Anteprima\" per vedere le sue principali informazioni;\n- cliccare su \"Vedi dettagli\" per accedere alla schermata di dettaglio.\nA seconda della tipologia di ricetta puoi, inoltre:\n- cliccare su \"Contatta il CUP\" per richiedere la disponibilità per visite ed esami;\n- cliccare su \"Richiesta di contatto\" per vedere i dettagli di una richiesta inviata al CUP;\n- cliccare su \"Vedi prenotazione\" per visualizzare i dati di riepilogo della prenotazione effettuata attraverso l’app."},
            {"RichiestaContattoCUP", $"In questa schermata vedi il riepilogo della richiesta di contatto inviata. In qualsiasi momento puoi decidere di chiamare il CUP o annullare la richiesta di contatto."},
            {"ChiamaCUP", $"Per contattare telefonicamente il CUP seleziona la tua preferenza e clicca sul pulsante \"Chiama\"."},
            {"ContattaAltroCUP", $"In questa schermata puoi cambiare temporaneamente la preferenza del CUP a cui inoltrare la richiesta di contatto.\nSeleziona una delle opzioni e clicca su \"Continua\" per confermare. "},
            {"ContattaAltroCUPUnicoPrenotazione", $"In questa schermata puoi cambiare temporaneamente la preferenza del CUP a cui inoltrare la richiesta di disponibilità. Seleziona una delle opzioni e clicca su “Continua” per confermare."},
            {"ContattaAltroCUPMultiPrenotazione", $"In questa schermata puoi cambiare temporaneamente la preferenza del CUP a cui inoltrare la richiesta di disponibilità. Seleziona una delle opzioni e clicca su “Continua” per confermare."},
            {"Archivio SPEC" ,$"In questa schermata trovi le ricette archiviate automaticamente una volta erogata la prestazione.\nPuoi decidere autonomamente di spostare qui una prescrizione.\nLe ricette relative a prestazioni non ancora erogate possono essere ripristinate nella schermata \"Visite ed esami\" cliccando su \"Ripristina\" all’interno di \"Vedi dettagli\"."},
            {"DettaglioRicetta SPEC archiviate", $"In questa schermata sono riassunti i dettagli della ricetta specialistica. Le ricette relative a prestazioni non ancora erogate possono essere ripristinate cliccando su \"Ripristina\"."},
            {"DettaglioPrenotazioneBase", "In questa schermata vedi i dettagli della prenotazione: dati della prescrizione, tipo di visita o esame, data, luogo ed ora dell’appuntamento.\n£Attenzione: i dati che stai visualizzando potrebbero non essere aggiornati nel caso ti fossi rivolto direttamente al CUP per modificare la tua scelta successivamente alla prenotazione con questa app.£ Nella schermata inoltre trovi:" },
            {"DettaglioPrenotazioneEsportaPrenotazione", $" - “Esporta promemoria” per scaricare il promemoria dell’appuntamento" },
            {"DettaglioPrenotazioneChiamaCUP", $" - “Chiama CUP” per contattare telefonicamente il CUP" },
            {"DettaglioPrenotazioneCancellaPrenotazione", $" - “Cancella prenotazione” per cancellare la tua prenotazione fino a 48 ore lavorative precedenti l’appuntamento" },
            {"CIENonCompatibile", $" - Il sistema operativo del tuo dispositivo non è compatibile con l'app CieID, necessaria per autenticarsi con la CIE." },
            {"AlertInvioRichiesta", $"Attenzione! La richiesta di rinnovo attraverso il canale di comunicazione selezionato comporta l’utilizzo di strumenti esterni alla app. Vuoi procedere ugualmente? "},
            {"CambioDati", $"Qui puoi modificare l’indirizzo email e il numero di cellulare associati al tuo profilo Sanità km zero."},
            {"CambioPassword", $"Qui puoi modificare la password associata al tuo profilo Sanità km zero."},
            {"ConsensiErroreSalvataggio", $"Non è stato possibile registrare le modifiche effettuate a causa di un problema tecnico, riprova più tardi. Ci scusiamo per il disagio."},
            {"ConsensiInformativa", $"Per proseguire è necessario prendere visione dell'intera informativa sul trattamento dei dati personali effettuato con il Fascicolo e successivamente cliccare sul pulsante di presa visione."},
            {"ConsensiGestioneMancanti", $"Qui puoi avviare il processo di rilascio dei consensi per attivare il tuo Fascicolo Sanitario Elettronico e i servizi Sanità km zero."},
            {"ConsensiRiepilogo", $"Clicca su \"Conferma\" per registrare le tue scelte. Se desìderi modificare o interrompere la procedura clicca su \"Annulla\". "},
            {"Esporta", $"Stai esportando un documento all'esterno dell'app: una volta scaricato, il documento è sotto la tua responsabilità. Custodiscilo con cura."},
            {"Farmaci", "Qui puoi vedere la lista dei farmaci che hai già acquistato tramite ricetta.\nSeleziona uno o più farmaci e clicca in basso su \"continua\" per avviare la richiesta di una nuova ricetta. In seguito seleziona la modalità di invio della richiesta concordata col tuo medico."},
            {"Profilo", $"Qui puoi caricare o modificare l’immagine di profilo."},
            {"CosaSonoIConsensi", $"I consensi sono una forma di autorizzazione da parte dell'assistito, prevista per legge, necessaria affinché il Fascicolo Sanitario Elettronico sia attivato (consenso all'alimentazione) e consultabile dai soggetti autorizzati (consenso alla consultazione). Per usufruire dei servizi Sanità km zero è indispensabile rilasciare i consensi."},
            {"Crediti", $"Crediti dell'app."},
            {"FirstLogInfoSCC","Benvenuto, quest'app ti permette di visualizzare le tue ricette, spenderle in farmacia e chiedere il rinnovo al tuo medico dei farmaci che hai già acquistato. Per sfruttare appieno l'app ti consigliamo come prima cosa di inserire i riferimenti del tuo medico. Se desideri farlo ora clicca su \"Procedi\"."},
            {"FirstLogInfoSCCV","Se il medico ti ha fornito i propri contatti, inseriscili di seguito per inoltrargli le richieste di rinnovo di farmaci che hai già acquistato."},
            {"FirstLogInfoSNC","Benvenuto, quest'app ti permette, previo rilascio dei consensi al Fascicolo Sanitario Elettronico regionale, di visualizzare le tue ricette, spenderle in farmacia e chiedere il rinnovo al tuo medico dei farmaci che hai già acquistato."},
            {"FirstLogInfoSNCV","Questa app ti permette di gestire le tue ricette farmaceutiche e specialistiche. Per iniziare a gestire la tua salute in pochi clic, è necessario prima rilasciare i consensi al Fascicolo Sanitario Elettronico regionale."},
            {"FirstLogInfoMCC","Benvenuto, quest'app ti permette di visualizzare le tue ricette, spenderle in farmacia e chiedere il rinnovo al tuo medico dei farmaci che hai già acquistato. Per sfruttare appieno l'app ti consigliamo come prima cosa di inserire il riferimento del tuo medico. Se desideri farlo clicca su \"Procedi\". Tutte queste funzionalità sono disponibili anche per i profili a te collegati, ai quali puoi accedere cliccando su \"Profili collegati\" nel menu principale."},
            {"FirstLogInfoMCCV","Se il medico ti ha fornito i propri contatti, inseriscili di seguito per inoltrargli le richieste di rinnovo di farmaci che hai già acquistato."},
            {"FirstLogInfoMNC","Benvenuto, quest'app ti permette, previo rilascio dei consensi al Fascicolo Sanitario Elettronico regionale, di visualizzare le tue ricette, spenderle in farmacia e chiedere il rinnovo al tuo medico dei farmaci che hai già acquistato. Tutte queste funzionalità sono disponibili anche per i profili a te collegati, ai quali puoi accedere cliccando su \"Profili collegati\" nel menu principale."},
            {"FirstLogInfoMNCV","Questa app ti permette di gestire le tue ricette farmaceutiche e specialistiche. Per iniziare a gestire la tua salute in pochi clic, è necessario prima rilasciare i consensi al Fascicolo Sanitario Elettronico regionale."},
            {"FirstLogInfoMNA","Il servizio è disponibile solo per gli assistiti di Regione del Selrivo; nel tuo caso, puoi comunque utilizzarlo per gestire i profili a te collegati."},
            {"FirstLogInfoMNAV","Il servizio è disponibile solo per gli assistiti di Regione del Selrivo; nel tuo caso, puoi comunque utilizzarlo per gestire i profili a te collegati."},
            {"ImpostazioniView","Da qui puoi cambiare le tue impostazioni."},
            {"LeggiTutto","Devi leggere l’informativa per intero prima di proseguire."},
            {"Medico","Qui trovi i dati del tuo medico, se desideri puoi aggiungere ulteriori dati di contatto con lui concordati. Questo ti agevolerà nella richiesta di rinnovo del farmaco."},
            {"NoNetwork","Ops! Sembra esserci qualche problema. I dati che visualizzi potrebbero non essere aggiornati. Controlla la tua connessione internet."},
            {"OldVersion","Per essere in grado di utilizzare tutte le funzionalità dell'applicazione aggiornala."},
            {"Privacy","Privacy dell'app."},
            {"ProfiliCollegati","Qui puoi vedere i profili a te collegati (ad es. figli minorenni o persone poste sotto la tua tutela legale). Cliccando su un profilo collegato, accederai alla sezione dedicata e potrai gestirne le ricette, le richieste di rinnovo, i consensi al Fascicolo e la pagina relativa al suo medico."},
            {"ProfiliCollegatiV","Qui puoi vedere i profili a te collegati (ad es. figli minorenni o persone sotto la tua tutela legale). Cliccando su un profilo collegato, accederai alla sezione dedicata e potrai gestirne le ricette farmaceutiche e specialistiche, le richieste di rinnovo, \u200Bil contatto al CUP della ULSS, i consensi al Fascicolo e le informazioni relative al suo medico."},
            {"ScopriCredenziali","Le credenziali di accesso si ottengono comunicando al tuo medico di medicina generale il consenso all’attivazione del tuo Fascicolo Sanitario Elettronico regionale. Rivolgiti al tuo medico per ulteriori informazioni."},
            {"SelezionaContatti",$"Negli appositi campi, puoi inserire il numero di cellulare e l'indirizzo e-mail concordati con il tuo medico da utilizzare per inviare richiesta di farmaci presenti nel tuo archivio. Per modificare dati esistenti è sufficiente toccare il numero o l'indirizzo e-mail, effettuare la modifica e salvare."},
            {"StoreRating", "Grazie per aver valutato positivamente l'app.\nCi farebbe piacere vedere il tuo voto anche nello store."},
            {"Termini","Termini dell'app."},
            {"UknownError", "Ops! Sembra esserci qualche problema. I dati che visualizzi potrebbero non essere aggiornati. Riprova più tardi."},
            {"GenericError","Ops! Sembra esserci qualche problema. Riprova più tardi."},
            {"ErroreDownloadDGCTutelato", $"Al momento non è possibile effettuare l'operazione. Per scaricare il \"Green pass\" per questo profilo, visita il portale Sanità km zero Fascicolo."},
            {"No medico",$"Attenzione: i dati relativi a questa schermata non sono disponibili. Potresti non aver un medico assegnato oppure potrebbe essersi verificato un problema tecnico."},
            {"CFError","Attenzione: controlla il codice fiscale che hai inserito.\nTi ricordiamo che deve avere 16 caratteri."},
            {"Commento", "Grazie per la tua valutazione.\nSe desideri puoi scrivere quì sotto un commento che ci sarà molto utile."},
            {"ConsensiMancanti","Non puoi accedere a questa sezione dell'app perché non hai rilasciato i consensi al Fascicolo Sanitario Elettronico regionale. Puoi gestire i tuoi consensi cliccando sulla voce del menu \"Il mio profilo\" e quindi su \"Gestione consensi\"."},
            {"DescrizioneContatti", $"Per richiedere il rinnovo di farmaci via SMS, Whatsapp o email, aggiungi il numero di cellulare concordato col tuo medico."},
            {"DialerError","Impossibilie iniziare la chiamata. Controlla che nel telefono sia inserita una SIM valida."},
            {"ErroreAutenticazione","Attenzione: credenziali errate. Verifica la correttezza del codice fiscale e che la password associata sia inserita rispettando maiuscole e minuscole."},
            {"ErroreAutenticazioneSpid","Attenzione: l'autenticazione con SPID è fallita."},
            {"ErroreAutenticazioneCie","Attenzione: l'autenticazione con CIE è fallita."},
            {"ErroreCompletamentoAutenticazioneCie","Non è stato possibile completare l'autenticazione con CIE."},
            {"ErroreNoCartaCie","Per autenticarti devi prima aver registrato la carta di identità elettronica nell'app CieID."},
            {"FirstLogon","Benvenuto in Sanità km zero Ricette! Accedi per gestire ricette farmaceutiche e specialistiche senza promemoria cartaceo. All'interno dell'app potrai gestire il tuo profilo e gli eventuali profili \"collegati\" al tuo (figli minorenni e/o persone su cui eserciti rappresentanza legale)."},
            {"InserimentoEmail","Inserimento indirizzo e-mail"},
            {"Inserimentotelefono","Inserimento numero di telefono"},
            {"logon1","Caricamento dei dati in corso.."},
            {"logon2","Questo è il tuo primo accesso:\nstiamo caricando i tuoi dati."},
            {"logon3","L'operazione potrebbe richiedere\npiù o meno tempo in funzione della\nquantità di informazioni da recuperare."},
            {"MailError","Impossibilie inviare la mail. Devi prima configurare un account di posta."},
            {"MailSbagliata","L'indirizzo email inserito non è corretto."},
            {"PopUpConsensi","Per procedere alla gestione dei consensi è necessario prendere visione dell'informativa sul trattamento dei dati personali effettuato attraverso il Fascicolo Sanitario Elettronico regionale (FSEr). Clicca su \"Continua\" per prendere visione dell’informativa." },
            {"ProvatoTroppePassword","Hai provato troppe volte a inserire una password incorretta. Attendi 15 minuti e ritenta l'accesso. Se non ricordi la password, puoi reimpostarla cliccando su \"Hai dimenticato la password?\"."},
            {"PWDError","Attenzione: non hai inserito la password."},
            {"TelefonoSbagliato","Il numero di telefono non è corretto."},
            {"Uscire","Attenzione: desideri uscire dall'app? Procedendo dovrai reinserire le credenziali per accedere nuovamente." },
            {"WhatsappError","Impossibilie aprire l'applicazione. Assicurati che sia installata correttamente."},
            {"FirstLogNoC1NoAssist", $"Benvenuto, quest'app ti permette, previo rilascio dei consensi al Fascicolo Sanitario Elettronico regionale, di visualizzare le tue ricette, spenderle in farmacia e chiedere il rinnovo al tuo medico dei farmaci che hai già acquistato."},
            {"FirstLogC1NoAssist", $"Benvenuto, quest'app ti permette di visualizzare le tue ricette, spenderle in farmacia e chiedere il rinnovo al tuo medico dei farmaci che hai già acquistato. Per sfruttare appieno l'app ti consigliamo come prima cosa di inserire il riferimento del tuo medico. Se desideri farlo clicca su \"Procedi\". Tutte queste funzionalità sono disponibili anche per i profili a te collegati, ai quali puoi accedere cliccando su \"Profili collegati\" nel menu principale."},
            {"FirstLogNoC1Assist", $"Benvenuto, quest'app ti permette, previo rilascio dei consensi al Fascicolo Sanitario Elettronico regionale, di visualizzare le tue ricette, spenderle in farmacia e chiedere il rinnovo al tuo medico dei farmaci che hai già acquistato. Tutte queste funzionalità sono disponibili anche per i profili a te collegati, ai quali puoi accedere cliccando su \"Profili collegati\" nel menu principale."},
            {"FirstLogNoServitoAssist", $"Il servizio è disponibile solo per gli assistiti di Regione del Selrivo; nel tuo caso, puoi comunque utilizzarlo per gestire i profili a te collegati."},
            {"SelezionarePreferenzaCUP", "E’ necessario selezionare una preferenza"},
            {"SalvaPreferenzaCUP","Clicca su \"Salva\" per registrare la tua preferenza"},
            {"ImpostaCUP", "Gentile utente, con l’app Sanità km zero Ricette puoi prenotare visite ed esami in tutte le Aziende sanitarie e ospedaliere della Regione, non solo quella di assistenza. Seleziona ora il tuo CUP preferito scegliendo dalla lista completa."},
            {"NuovaFunzionalitaCup","È disponibile una nuova funzionalità Sanità km zero: ora puoi gestire anche le tue ricette specialistiche nell'app. Per iniziare, imposta il CUP di interesse all’interno del territorio della tua ULSS di assistenza. Potrai comunque modificarlo in futuro!"},
            {"OperazioneAvvenutaConSuccesso", "Operazione avvenuta con successo!"},
            {"selezionaCup","seleziona il tuo CUP preferito\ne clicca su \"salva\""},
            {"selezionaCupDaChiamare","seleziona quale CUP\ndesideri chiamare"},
            {"selezionaCupDaContattare","seleziona quale CUP\ndesideri contattare"},
            {"SelezionareCUP","Non hai selezionato un’altro CUP."},
            {"CUPNonSalvato","Tornando indietro la tua scelta non verrà salvata."},
            {"CieNoDatiContattoError", "Ti informiamo che per usufruire della funzionalità di contatto del CUP è necessario accedere con credenziali SPID. Non preoccuparti: stiamo lavorando ad un aggiornamento del servizio che a breve ti permetterà di registrare i dati di contatto e accedere quindi alla funzionalità."},
            {"SessioneScadutaBody", $"La tua sessione è scaduta a causa dell'inattività, rieffettua l'accesso per continuare ad utilizzare il servizio."},
            {"SessioneScadutaTitle", $"Sessione Scaduta"},
            {"Unknown","Informazioni della vista in fase di definizione."}
        };

        /// <summary>
        /// Linked-profile counterpart of HELP. Its key set is close to HELP but not identical: for
        /// example, "RevocoConsensoTutelato" appears only in HELP. A key missing here is not shown
        /// by ShowAlert while a linked profile is active.
        /// </summary>
        public static Dictionary<string, string> HELPTUT = new Dictionary<string, string> {
            {"AlertAggiuntaContatto", "Per utilizzare questa modalità di invio è necessario inserire {0} nel profilo del suo medico."},
            {"CodiciRicetta", $"Qui trovi i codici a barre necessari al farmacista per erogare i farmaci."},
            {"CodiciRicetta SPEC", $"Qui trovi i codici a barre necessari all’operatore per gestire la ricetta."},
            {"ConsensiGestione", "In questa schermata puoi modificare in ogni momento le scelte relative ai consensi al Fascicolo Sanitario Elettronico."},
            {"ConsensiStep1", $"Attenzione! È in corso l'adeguamento alla normativa nazionale più recente, per cui questo consenso non è più gestibile. In ottemperanza alla normativa (Art. 11, Decreto Legge 19 maggio 2020, n. 34, convertito con modificazioni dalla L. 17 luglio 2020, n. 77), infatti, il FSE è alimentato automaticamente senza più necessità di raccogliere un consenso a riguardo." },
            {"ConsensiStep2", $"Clicca su \"Rilascia il consenso\" per permettere ai soggetti autorizzati di avere accesso ai suoi dati e documenti per finalità di cura e per il solo tempo necessario ad attuare il suo percorso sanitario. Cliccando su \"Nega il consenso\" nessun operatore sanitario può accedere e visualizzare i suoi documenti."},
            {"ConsensiStep3", $"Attenzione! È in corso l'adeguamento alla normativa nazionale più recente, per cui questo consenso non è più gestibile. In ottemperanza alla normativa (Art. 11, Decreto Legge 19 maggio 2020, n. 34, convertito con modificazioni dalla L. 17 luglio 2020, n. 77), infatti, non è più prevista la necessità di raccogliere un consenso all'alimentazione del FSE con dati pregressi." },
            {"DettaglioRicetta", $"Qui trovi i dettagli della sua ricetta e dei singoli farmaci prescritti. Cliccando su \"esporta ricetta\" in basso puoi ottenere una versione in formato PDF della ricetta. Inoltre, cliccando sul codice a barre puoi visualizzare i codici necessari al farmacista per erogare i farmaci." },
            {"DettaglioPrescrizioneVisitaBase", "In questa schermata sono riassunti i dettagli della ricetta specialistica: tipologia della prestazione, priorità, eventuali esenzioni, data di prescrizione, quesito diagnostico, etc. Nella schermata inoltre trovi:" },
            {"DettaglioPrescrizioneVisitaContattaCUP", $"“Contatta il CUP”, per richiedere la disponibilità per visite ed esami specialistici" },
            {"DettaglioPrescrizioneVisitaChiamaCUP", $"“Chiama CUP”, per contattare telefonicamente il CUP" },
            {"DettaglioPrescrizioneVisitaRichiestaContatto", $"“Richiesta contatto”, per vedere i dettagli di una richiesta inviata al CUP" },
            {"DettaglioPrescrizioneVisitaDettaglioPrenotazione", $"“Dettagli prenotazione”, per visualizzare i dati di riepilogo della prenotazione" },
            {"DettaglioPrescrizioneVisitaEsportaRicetta", $"“Esporta ricetta”, per scaricare il pdf della ricetta" },
            {"DettaglioPrescrizioneVisitaArchivia", "“Archivia”, per spostare una ricetta nell’archivio dell’app" },
            {"Home", "In questa schermata puoi:\n- accedere alla lista delle sue ricette;\n- richiedere ricette per i farmaci che hai già acquistato per questo profilo;\nCliccando sull'icona \"menu\" in alto a sinistra puoi accedere alle altre sezioni di questa app."},
            {"HomeV", "In questa schermata puoi:\n- accedere alla lista delle ricette farmaceutiche e richiedere il rinnovo per i farmaci già acquistati per questo profilo;\n- accedere alla lista delle ricette specialistiche;\nCliccando sull'icona \"Menu\" in alto a sinistra puoi accedere alle altre sezioni di questa app."},
            {"Certificati", "In questa schermata puoi:\n- Scaricare e visualizzare il tuo certificato vaccinale: documento che raccoglie lo storico delle vaccinazioni effettuate.\n- Scaricare e visualizzare il tuo Green Pass: certificato digitale dell'UE attestante la vaccinazione contro il COVID-19, o un risultato negativo al test, oppure la guarigione dalla patologia."},
            {"ListaRicette","Qui puoi vedere la lista delle ricette per questo profilo che devi ancora spendere in farmacia. Clicca su \"anteprima\" per vedere i farmaci contenuti. Clicca su \"vedi dettagli\" per accedere alla schermata di dettaglio della ricetta. Se invece desideri richiedere una nuova ricetta per farmaci che hai già acquistato per questo profilo clicca su \"richiedi ricetta per...\". Attenzione: se in una ricetta leggi la dicitura \"già presa in carico dalla farmacia\" significa che non hai ancora ritirato tutti i farmaci di quella ricetta. Ricordati che per completare l'operazione dovrai tornare nella stessa farmacia."},
            {"MedicoView", "Qui puoi inserire o modificare l'indirizzo email e/o numero di cellulare del suo medico. Ti serviranno per inviare richieste di rinnovo ricette per i suoi farmaci secondo le modalità concordate con il medico." },
            {"RichiestaFarmaci", "Qui puoi vedere la lista dei farmaci che hai già acquistato tramite ricetta per questo profilo. Seleziona i farmaci di cui ha bisogno e clicca in basso su \"continua\" per avviare la richiesta di una nuova ricetta. In seguito seleziona la modalità di invio della richiesta concordata col suo medico."},
            {"ConfermaConsenso", "Attenzione! una volta rilasciato questo consenso, potrai modificare la tua scelta unicamente negando il consenso all'alimentazione (primo consenso), disattivando quindi completamente il Fascicolo di questo profilo."},
            {"RevocoConsenso", $"Attenzione: negando questo consenso, non potrai più gestire questo profilo. Ciò significa che il suo Fascicolo non verrà alimentato con i suoi dati e documenti sanitari e che non sarà consultabile né da te né dagli operatori sanitari. Il profilo sarà eliminato dall'app: se vorrai rilasciare nuovamente i consensi al suo Fascicolo, dovrai rivolgerti al suo medico."},
            {"ConfermaRevocoConsenso", $"Sei sicuro di voler procedere? Ti ricordiamo che, negando questo consenso, non potrai più visualizzare e gestire questo profilo, e che se vorrai rilasciare nuovamente i consensi al suo Fascicolo potrai farlo solo rivolgendoti al suo medico."},
            {"Impostazioni", "In questa schermata puoi:\n- Attivare o disattivare, per te o i tuoi profili collegati, le notifiche relative alla ricezione di nuove ricette specialistiche e farmaceutiche, erogazione del farmaco."},
            {"ContattaIlCupMulti","In questa schermata puoi richiedere al CUP la disponibilità per quanto prescritto in ricetta. Puoi lasciare eventuali messaggi per l'operatore e selezionare il canale attraverso cui vuoi essere ricontattato. Puoi, inoltre, selezionare un CUP diverso da quello prescelto."},
            {"ContattaIlCupUnico","In questa schermata puoi richiedere al CUP la disponibilità per quanto prescritto in ricetta. Puoi lasciare eventuali messaggi per l'operatore e selezionare il canale attraverso cui vuoi essere ricontattato."},
            {"RiepilogoContattoCUP", $"In questa schermata puoi vedere il riepilogo della richiesta di contatto che stai per inviare al CUP prescelto. Clicca su \"Conferma\" per inviare la richiesta o su \"Modifica\" per cambiare i dati inseriti."},
            {"ContattaCUPAccettazioneDirettaMulti","Alcune prestazioni vengono erogate in accettazione diretta e non possono essere prenotate. In questa schermata puoi:\n- cercare disponibilità in un altro CUP;\n- contattare telefonicamente il CUP."},
            {"ContattaCUPPrenotabileMulti", $"In questa schermata puoi selezionare la disponibilità che preferisci tra quelle mostrate e prenotare l’appuntamento. Se le opzioni mostrate non ti soddisfano puoi:\n- cercare disponibilità in un altro CUP;\n- inviare una richiesta di contatto;\n- contattare telefonicamente il CUP."},
            {"ContattaCUPAccettazioneDirettaUnico","Alcune prestazioni vengono erogate in accettazione diretta e non possono essere prenotate. In questa schermata puoi contattare telefonicamente il CUP."},
            {"ContattaCUPPrenotabileUnico", $"In questa schermata puoi selezionare la disponibilità che preferisci tra quelle mostrate e prenotare l’appuntamento. Se le opzioni mostrate non ti soddisfano puoi:\n- inviare una richiesta di contatto;\n- contattare telefonicamente il CUP."},
            {"RichiestaPrenotazione", $"In questa schermata puoi vedere il riepilogo della richiesta di prenotazione che stai per inviare al CUP prescelto. Clicca su \"Conferma\" per inviare la richiesta o su \"Cambia\" per tornare alla schermata precedente."},
            {"ImpostazioneCup", "Gentile utente, con l’app Sanità km zero Ricette puoi prenotare visite ed esami in tutte le Aziende sanitarie e ospedaliere della Regione, non solo quella di assistenza. Seleziona ora il tuo CUP preferito scegliendo dalla lista completa."},
            {"RichiestaContattoCUP", $"In questa schermata vedi il riepilogo della richiesta di contatto inviata. In qualsiasi momento puoi decidere di chiamare il CUP o annullare la richiesta di contatto."},
            {"ChiamaCUP", $"Per contattare telefonicamente il CUP seleziona la tua preferenza e clicca sul pulsante \"Chiama\"."},
            {"ContattaAltroCUP", $"In questa schermata puoi cambiare temporaneamente la preferenza del CUP a cui inoltrare la richiesta di contatto.\nSeleziona una delle opzioni e clicca su \"Continua\" per confermare. "},
            {"ContattaAltroCUPUnicoPrenotazione", $"In questa schermata puoi cambiare temporaneamente la preferenza del CUP a cui inoltrare la richiesta di disponibilità. Seleziona una delle opzioni e clicca su “Continua” per confermare."},
            {"ContattaAltroCUPMultiPrenotazione", $"In questa schermata puoi cambiare temporaneamente la preferenza del CUP a cui inoltrare la richiesta di disponibilità. Seleziona una delle opzioni e clicca su “Continua” per confermare."},
            {"DettaglioRicetta SPEC archiviate", $"In questa schermata sono riassunti i dettagli della ricetta specialistica. Le ricette relative a prestazioni non ancora erogate possono essere ripristinate cliccando su \"Ripristina\"."},
            {"DettaglioPrenotazioneBase", "In questa schermata vedi i dettagli della prenotazione: dati della prescrizione, tipo di visita o esame, data, luogo ed ora dell’appuntamento.\n£Attenzione: i dati che stai visualizzando potrebbero non essere aggiornati nel caso ti fossi rivolto direttamente al CUP per modificare la tua scelta successivamente alla prenotazione con questa app.£ Nella schermata inoltre trovi:" },
            {"DettaglioPrenotazioneEsportaPrenotazione", $" - “Esporta promemoria” per scaricare il promemoria dell’appuntamento" },
            {"DettaglioPrenotazioneChiamaCUP", $" - “Chiama CUP” per contattare telefonicamente il CUP" },
            {"DettaglioPrenotazioneCancellaPrenotazione", $" - “Cancella prenotazione” per cancellare la tua prenotazione fino a 48 ore lavorative precedenti l’appuntamento" },
            {"CIENonCompatibile", $" - Il sistema operativo del tuo dispositivo non è compatibile con l'app CieID, necessaria per autenticarsi con la CIE." },
            {"AlertInvioRichiesta", $"Attenzione! La richiesta di rinnovo attraverso il canale di comunicazione selezionato comporta l’utilizzo di strumenti esterni alla app. Vuoi procedere ugualmente? "},
            {"CambioDati", $"Qui puoi modificare l’indirizzo email e il numero di cellulare associati al tuo profilo Sanità km zero."},
            {"CambioPassword", $"Qui puoi modificare la password associata al tuo profilo Sanità km zero."},
            {"ConsensiErroreSalvataggio", $"Non è stato possibile registrare le modifiche effettuate a causa di un problema tecnico, riprova più tardi. Ci scusiamo per il disagio."},
            {"ConsensiInformativa", $"Per proseguire è necessario prendere visione dell'intera informativa sul trattamento dei dati personali effettuato con il Fascicolo e successivamente cliccare sul pulsante di presa visione."},
            {"ConsensiGestioneMancanti", $"Qui puoi avviare il processo di rilascio dei consensi per attivare il tuo Fascicolo Sanitario Elettronico e i servizi Sanità km zero."},
            {"ConsensiRiepilogo", $"Clicca su \"Conferma\" per registrare le tue scelte. Se desìderi modificare o interrompere la procedura clicca su \"Annulla\". "},
            {"Esporta", $"Stai esportando un documento all'esterno dell'app: una volta scaricato, il documento è sotto la tua responsabilità. Custodiscilo con cura."},
            {"Farmaci", "Qui puoi vedere la lista dei farmaci che hai già acquistato tramite ricetta.\nSeleziona uno o più farmaci e clicca in basso su \"continua\" per avviare la richiesta di una nuova ricetta. In seguito seleziona la modalità di invio della richiesta concordata col tuo medico."},
            {"Profilo", $"Qui puoi caricare o modificare l’immagine di profilo."},
            {"CosaSonoIConsensi", $"I consensi sono una forma di autorizzazione da parte dell'assistito, prevista per legge, necessaria affinché il Fascicolo Sanitario Elettronico sia attivato (consenso all'alimentazione) e consultabile dai soggetti autorizzati (consenso alla consultazione). Per usufruire dei servizi Sanità km zero è indispensabile rilasciare i consensi."},
            {"Crediti", $"Crediti dell'app."},
            {"FirstLogInfoSCC","Benvenuto, quest'app ti permette di visualizzare le tue ricette, spenderle in farmacia e chiedere il rinnovo al tuo medico dei farmaci che hai già acquistato. Per sfruttare appieno l'app ti consigliamo come prima cosa di inserire i riferimenti del tuo medico. Se desideri farlo ora clicca su \"Procedi\"."},
            {"FirstLogInfoSCCV","Se il medico ti ha fornito i propri contatti, inseriscili di seguito per inoltrargli le richieste di rinnovo di farmaci che hai già acquistato."},
            {"FirstLogInfoSNC","Benvenuto, quest'app ti permette, previo rilascio dei consensi al Fascicolo Sanitario Elettronico regionale, di visualizzare le tue ricette, spenderle in farmacia e chiedere il rinnovo al tuo medico dei farmaci che hai già acquistato."},
            {"FirstLogInfoSNCV","Questa app ti permette di gestire le tue ricette farmaceutiche e specialistiche. Per iniziare a gestire la tua salute in pochi clic, è necessario prima rilasciare i consensi al Fascicolo Sanitario Elettronico regionale."},
            {"FirstLogInfoMCC","Benvenuto, quest'app ti permette di visualizzare le tue ricette, spenderle in farmacia e chiedere il rinnovo al tuo medico dei farmaci che hai già acquistato. Per sfruttare appieno l'app ti consigliamo come prima cosa di inserire il riferimento del tuo medico. Se desideri farlo clicca su \"Procedi\". Tutte queste funzionalità sono disponibili anche per i profili a te collegati, ai quali puoi accedere cliccando su \"Profili collegati\" nel menu principale."},
            {"FirstLogInfoMCCV","Se il medico ti ha fornito i propri contatti, inseriscili di seguito per inoltrargli le richieste di rinnovo di farmaci che hai già acquistato."},
            {"FirstLogInfoMNC","Benvenuto, quest'app ti permette, previo rilascio dei consensi al Fascicolo Sanitario Elettronico regionale, di visualizzare le tue ricette, spenderle in farmacia e chiedere il rinnovo al tuo medico dei farmaci che hai già acquistato. Tutte queste funzionalità sono disponibili anche per i profili a te collegati, ai quali puoi accedere cliccando su \"Profili collegati\" nel menu principale."},
            {"FirstLogInfoMNCV","Questa app ti permette di gestire le tue ricette farmaceutiche e specialistiche. Per iniziare a gestire la tua salute in pochi clic, è necessario prima rilasciare i consensi al Fascicolo Sanitario Elettronico regionale."},
            {"FirstLogInfoMNA","Il servizio è disponibile solo per gli assistiti di Regione del Selrivo; nel tuo caso, puoi comunque utilizzarlo per gestire i profili a te collegati."},
            {"FirstLogInfoMNAV","Il servizio è disponibile solo per gli assistiti di Regione del Selrivo; nel tuo caso, puoi comunque utilizzarlo per gestire i profili a te collegati."},
            {"ImpostazioniView","Da qui puoi cambiare le tue impostazioni."},
            {"LeggiTutto","Devi leggere l’informativa per intero prima di proseguire."},
            {"Medico","Qui trovi i dati del suo medico, se desideri puoi aggiungere ulteriori dati di contatto con lui concordati. Questo ti agevolerà nella richiesta di rinnovo del farmaco."},
            {"NoNetwork","Ops! Sembra esserci qualche problema. I dati che visualizzi potrebbero non essere aggiornati. Controlla la tua connessione internet."},
            {"OldVersion","Per essere in grado di utilizzare tutte le funzionalità dell'applicazione aggiornala."},
            {"Privacy","Privacy dell'app."},
            {"ProfiliCollegati","Qui puoi vedere i profili a te collegati (ad es. figli minorenni o persone poste sotto la tua tutela legale). Cliccando su un profilo collegato, accederai alla sezione dedicata e potrai gestirne le ricette, le richieste di rinnovo, i consensi al Fascicolo e la pagina relativa al suo medico."},
            {"ProfiliCollegatiV","Qui puoi vedere i profili a te collegati (ad es. figli minorenni o persone sotto la tua tutela legale). Cliccando su un profilo collegato, accederai alla sezione dedicata e potrai gestirne le ricette farmaceutiche e specialistiche, le richieste di rinnovo, \u200Bil contatto al CUP della ULSS, i consensi al Fascicolo e le informazioni relative al suo medico."},
            {"ScopriCredenziali","Le credenziali di accesso si ottengono comunicando al tuo medico di medicina generale il consenso all’attivazione del tuo Fascicolo Sanitario Elettronico regionale. Rivolgiti al tuo medico per ulteriori informazioni."},
            {"SelezionaContatti",$"Negli appositi campi, puoi inserire il numero di cellulare e l'indirizzo e-mail concordati con il tuo medico da utilizzare per inviare richiesta di farmaci presenti nel tuo archivio. Per modificare dati esistenti è sufficiente toccare il numero o l'indirizzo e-mail, effettuare la modifica e salvare."},
            {"StoreRating", "Grazie per aver valutato positivamente l'app.\nCi farebbe piacere vedere il tuo voto anche nello store."},
            {"Termini","Termini dell'app."},
            {"UknownError", "Ops! Sembra esserci qualche problema. I dati che visualizzi potrebbero non essere aggiornati. Riprova più tardi."},
            {"GenericError","Ops! Sembra esserci qualche problema. Riprova più tardi."},
            {"ErroreDownloadDGCTutelato", $"Al momento non è possibile effettuare l'operazione. Per scaricare il \"Green pass\" per questo profilo, visita il portale Sanità km zero Fascicolo."},
            {"No medico",$"Attenzione: i dati relativi a questa schermata non sono disponibili. Questo profilo potrebbe non aver un medico assegnato oppure potrebbe essersi verificato un problema tecnico."},
            {"CFError","Attenzione: controlla il codice fiscale che hai inserito.\nTi ricordiamo che deve avere 16 caratteri."},
            {"Commento", "Grazie per la tua valutazione.\nSe desideri puoi scrivere quì sotto un commento che ci sarà molto utile."},
            {"ConsensiMancanti","Al momento, non è possibile accedere al profilo collegato che hai selezionato. Riprova più tardi."},
            {"DescrizioneContatti", $"Per richiedere il rinnovo di farmaci via SMS, Whatsapp o email, aggiungi il numero di cellulare concordato col tuo medico."},
            {"DialerError","Impossibilie iniziare la chiamata. Controlla che nel telefono sia inserita una SIM valida."},
            {"ErroreAutenticazione","Attenzione: credenziali errate. Verifica la correttezza del codice fiscale e che la password associata sia inserita rispettando maiuscole e minuscole."},
            {"ErroreAutenticazioneSpid","Attenzione: l'autenticazione con SPID è fallita."},
            {"ErroreAutenticazioneCie","Attenzione: l'autenticazione con CIE è fallita."},
            {"ErroreCompletamentoAutenticazioneCie","Attenzione: Non è stato possibile completare l'autenticazione con CIE."},
            {"ErroreNoCartaCie","Per autenticarti devi prima aver registrato la carta di identità elettronica nell'app CieID."},
            {"FirstLogon","Benvenuto in Sanità km zero Ricette! Accedi per gestire ricette farmaceutiche e specialistiche senza promemoria cartaceo. All'interno dell'app potrai gestire il tuo profilo e gli eventuali profili \"collegati\" al tuo (figli minorenni e/o persone su cui eserciti rappresentanza legale)."},
            {"InserimentoEmail","Inserimento indirizzo e-mail"},
            {"Inserimentotelefono","Inserimento numero di telefono"},
            {"logon1","Caricamento dei dati in corso.."},
            {"logon2","Questo è il tuo primo accesso:\nstiamo caricando i tuoi dati."},
            {"logon3","L'operazione potrebbe richiedere\npiù o meno tempo in funzione della\nquantità di informazioni da recuperare."},
            {"MailError","Impossibilie inviare la mail. Devi prima configurare un account di posta."},
            {"MailSbagliata","L'indirizzo email inserito non è corretto."},
            {"PopUpConsensi","Per procedere alla gestione dei consensi è necessario prendere visione dell'informativa sul trattamento dei dati personali effettuato attraverso il Fascicolo Sanitario Elettronico regionale (FSEr). Clicca su \"Continua\" per prendere visione dell’informativa." },
            {"ProvatoTroppePassword","Hai provato troppe volte a inserire una password incorretta. Attendi 15 minuti e ritenta l'accesso. Se non ricordi la password, puoi reimpostarla cliccando su \"Hai dimenticato la password?\"."},
            {"PWDError","Attenzione: non hai inserito la password."},
            {"TelefonoSbagliato","Il numero di telefono non è corretto."},
            {"Uscire","Attenzione: desideri uscire dall'app? Procedendo dovrai reinserire le credenziali per accedere nuovamente." },
            {"WhatsappError","Impossibilie aprire l'applicazione. Assicurati che sia installata correttamente."},
            {"FirstLogNoC1NoAssist", $"Benvenuto, quest'app ti permette, previo rilascio dei consensi al Fascicolo Sanitario Elettronico regionale, di visualizzare le tue ricette, spenderle in farmacia e chiedere il rinnovo al tuo medico dei farmaci che hai già acquistato."},
            {"FirstLogC1NoAssist", $"Benvenuto, quest'app ti permette di visualizzare le tue ricette, spenderle in farmacia e chiedere il rinnovo al tuo medico dei farmaci che hai già acquistato. Per sfruttare appieno l'app ti consigliamo come prima cosa di inserire il riferimento del tuo medico. Se desideri farlo clicca su \"Procedi\". Tutte queste funzionalità sono disponibili anche per i profili a te collegati, ai quali puoi accedere cliccando su \"Profili collegati\" nel menu principale."},
            {"FirstLogNoC1Assist", $"Benvenuto, quest'app ti permette, previo rilascio dei consensi al Fascicolo Sanitario Elettronico regionale, di visualizzare le tue ricette, spenderle in farmacia e chiedere il rinnovo al tuo medico dei farmaci che hai già acquistato. Tutte queste funzionalità sono disponibili anche per i profili a te collegati, ai quali puoi accedere cliccando su \"Profili collegati\" nel menu principale."},
            {"FirstLogNoServitoAssist", $"Il servizio è disponibile solo per gli assistiti di Regione del Selrivo; nel tuo caso, puoi comunque utilizzarlo per gestire i profili a te collegati."},
            {"SelezionarePreferenzaCUP", "E’ necessario selezionare una preferenza"},
            {"SalvaPreferenzaCUP","Clicca su \"Salva\" per registrare la tua preferenza"},
            {"ImpostaCUP", "Gentile utente, con l’app Sanità km zero Ricette puoi prenotare visite ed esami in tutte le Aziende sanitarie e ospedaliere della Regione, non solo quella di assistenza. Seleziona ora il tuo CUP preferito scegliendo dalla lista completa."},
            {"NuovaFunzionalitaCup","È disponibile una nuova funzionalità Sanità km zero: ora puoi gestire anche le tue ricette specialistiche nell'app. Per iniziare, imposta il CUP di interesse all’interno del territorio della tua ULSS di assistenza. Potrai comunque modificarlo in futuro!"},
            {"OperazioneAvvenutaConSuccesso", "Operazione avvenuta con successo!"},
            {"selezionaCup","seleziona il tuo CUP preferito\ne clicca su \"salva\""},
            {"selezionaCupDaChiamare","seleziona quale CUP\ndesideri chiamare"},
            {"VisiteEsami SPEC", $"In questa schermata puoi vedere la lista delle ricette specialistiche per questo profilo.\nPer ogni ricetta presente puoi:\n- cliccare su \"Anteprima\" per vedere le sue principali informazioni;\n- cliccare su \"Vedi dettagli\" per accedere alla schermata di dettaglio.\nA seconda della tipologia di ricetta puoi, inoltre:\n- cliccare su \"Contatta il CUP\" per richiedere la disponibilità per visite ed esami;\n- cliccare su \"Richiesta dicontatto\" per vedere i dettagli di una richiesta inviata al CUP;\n- cliccare su \"Vedi prenotazione\" per visualizzare i dati di riepilogo della prenotazione effettuata attraverso l’app."},
            {"selezionaCupDaContattare","seleziona quale CUP\ndesideri contattare"},
            {"SelezionareCUP","Non hai selezionato un’altro CUP."},
            {"CUPNonSalvato","Tornando indietro la tua scelta non verrà salvata."},
            {"Archivio SPEC" ,$"In questa schermata trovi le ricette archiviate automaticamente una volta erogata la prestazione.\nPuoi decidere autonomamente di spostare qui una prescrizione.\nLe ricette relative a prestazioni non ancora erogate possono essere ripristinate nella schermata \"Visite ed esami\" cliccando su \"Ripristina\" all’interno di \"Vedi dettagli\"."},
            {"CieNoDatiContattoError", "Ti informiamo che per usufruire della funzionalità di contatto del CUP è necessario accedere con credenziali SPID. Non preoccuparti: stiamo lavorando ad un aggiornamento del servizio che a breve ti permetterà di registrare i dati di contatto e accedere quindi alla funzionalità."},
            {"SessioneScadutaBody", $"La tua sessione è scaduta a causa dell'inattività, rieffettua l'accesso per continuare ad utilizzare il servizio."},
            {"SessioneScadutaTitle", $"Sessione Scaduta"},
            {"Unknown","Informazioni della vista in fase di definizione."}
        };

        /// <summary>
        /// Same main-user or linked-profile switch as GetHeaderDict, applied to the help texts.
        /// </summary>
        public static Dictionary<string, string> GetHelpDict() {
            // Callers index the returned table directly, and the indexer throws
            // KeyNotFoundException for a key the active table lacks. A key must therefore be added
            // to both HELP and HELPTUT if it can be looked up while either kind of profile is
            // active.
            return AppState.IsUtentePrincipale ? HELP : HELPTUT;
        }

        /// <summary>
        /// Shows the help text for a key in a single-button pop-up. It returns false only when
        /// there is no running App or menuView. In every other path it returns true, including when
        /// the key is unknown and nothing is shown.
        /// </summary>
        public static async Task<bool> ShowAlert(string key, string title = "Info") {
            // These two alerts are shown once per fiscal code. Once the "_OK" flag is stored for
            // AppState.CurrentCF, they are skipped and reported as accepted.
            if (key == "AlertInvioRichiesta"
                && Store.ContainsKey("AlertInvioRichiesta_OK", AppState.CurrentCF)) {
                // The caller gets the same true it would get after a real pop-up, so code that
                // waits for the user's acknowledgement carries on as if the alert had just been
                // accepted. The check uses ContainsKey, so it depends only on the key being stored
                // and not on its value.
                return true;
            }

            // Same one-time rule as the previous check, with its own flag. Accepting one of the
            // two alerts does not silence the other, because each one has its own "_OK" key.
            if (key == "AlertAggiuntaContatto"
                && Store.ContainsKey("AlertAggiuntaContatto_OK", AppState.CurrentCF)) {
                return true;
            }
            // The table is chosen at call time, so the same key gives the main user's or the
            // linked profile's wording depending on AppState.
            var helpDict = GetHelpDict();
            // cv stays null when the lookup or the view building below throws, because the catch
            // only logs. PopUpSingle is then still called, with null content.
            ContentView cv = null;
            bool result = true;
            // Plain key branch: the key itself is present in the table.
            if (helpDict.ContainsKey(key)) {
                // The pop-up is hosted by the App's menuView, so without it there is nowhere to
                // show the content.
                if (Xamarin.Forms.Application.Current == null || ((App)Xamarin.Forms.Application.Current).menuView == null)
                    return false;
                // The try covers only the choice and building of the content view. The menuView
                // lookup and the PopUpSingle call sit outside it, so an exception from either one
                // reaches the caller as a faulted task.
                try {
                    // This compares the looked-up text, not the key, against "ListaRicette", so
                    // the GetContentSpanFromKey path is taken only when a value equals that
                    // literal.
                    if ("ListaRicette".Equals(helpDict[key])) {
                        cv = GetContentSpanFromKey(helpDict[key]);
                    } else
                        cv = GetContentViewFromKey(helpDict[key]);
                } catch (Exception e) { Console.WriteLine(e.Message); }
                ((App)Xamarin.Forms.Application.Current).menuView.PopUpSingle(cv, null, null, title, "Ok", false, true);   
                
                // The "_OK" flag is written right after PopUpSingle is called, per user. Any later
                // call for the same CF then hits the early return above.
                if (key == "AlertInvioRichiesta") {
                    // This flag is written after PopUpSingle returns and outside the try, so it is
                    // stored even when building the view failed and cv was null. The value "OK" is
                    // not read back. Only the presence of the key is tested at the top of the
                    // method.
                    Store.Set<string>("AlertInvioRichiesta_OK", "OK", AppState.CurrentCF);
                }

                if (key == "AlertAggiuntaContatto") {
                    // The third argument scopes the flag to AppState.CurrentCF. It has to be the
                    // same value that ContainsKey uses in the early return, or the alert is shown
                    // again on every call, or is never shown for the intended fiscal code.
                    Store.Set<string>("AlertAggiuntaContatto_OK", "OK", AppState.CurrentCF);
                }
            } else if (key.Contains("£")) {
                // Same menuView guard as the plain branch. It runs before any '£' parsing, so when
                // no menuView exists the key is not split or looked up at all, and the method
                // returns false.
                if (Xamarin.Forms.Application.Current == null || ((App)Xamarin.Forms.Application.Current).menuView == null)
                    return false;
                // A missing base key or a missing suffix key throws KeyNotFoundException inside
                // this try. The message is written to the console, cv stays null, and the pop-up
                // call after the try still runs.
                try {
                    // Worked example: "DettaglioPrenotazioneBase£ChiamaCUP£CancellaPrenotazione"
                    // splits into three parts. The content becomes the base text, then "\n" + the
                    // "DettaglioPrenotazioneChiamaCUP" text + ";", then "\n" + the
                    // "DettaglioPrenotazioneCancellaPrenotazione" text + ".". RemoveEmptyEntries
                    // drops empty pieces, so "a££b" gives two parts.
                    var split = key.Split("£", StringSplitOptions.RemoveEmptyEntries);
                    // split[0] must be a key present in the active table, normally one ending in
                    // "Base". When the key has only one non-empty part, as in
                    // "DettaglioPrenotazioneBase£", the loop does not run and only the base text
                    // is shown. A leading marker, as in "£X", is dropped, so "X" becomes the base
                    // key.
                    var content = helpDict[split[0]];
                    // Each suffix replaces "Base" in the first part to form its key. Every suffix
                    // line ends in ";" except the last, which ends in ".".
                    for (int i = 1; i < split.Length; i++) {
                        // For each suffix, every "Base" inside split[0] is replaced, so
                        // "DettaglioPrenotazioneBase" with "ChiamaCUP" becomes
                        // "DettaglioPrenotazioneChiamaCUP". Suffix texts are appended word for
                        // word, so any list marker must be stored in the table value itself, as
                        // the " - " at the start of the DettaglioPrenotazione suffix entries
                        // shows. With exactly two parts, the single suffix line gets the ".".
                        if (i == split.Length - 1)
                            content += "\n" + helpDict[split[0].Replace("Base", split[i])] + ".";
                        else
                            content += "\n" + helpDict[split[0].Replace("Base", split[i])] + ";";
                    }
                    // The assembled text can carry the base text's own "£…£" markers, which
                    // GetContentViewFromKey then renders as a bold span.
                    cv = GetContentViewFromKey(content);
                } catch (Exception e) { Console.WriteLine(e.Message); }
                    ((App)Xamarin.Forms.Application.Current).menuView.PopUpSingle(cv, null, null, title, "Ok", false, true);
            }

            // result starts as true and is not reassigned in this method. The two false returns
            // inside the branches are the only way to get false. A key that is neither in the
            // table nor contains '£' skips both branches, shows nothing, and arrives here with
            // true.
            return result;
        }

        /// <summary>
        /// Returns a one-letter icon code for a profile. Male gives "C" under 18 and "E" otherwise.
        /// Female gives "D" under 18 and "G" otherwise. The result stays "F" when no gender is
        /// stored or the stored value matches neither set of spellings.
        /// </summary>
        public static string getUserIcon(string cf) {
            // "F" is also one of the stored gender spellings, but the two have nothing in common.
            // Here it is only the code returned when no gender rule below matches.
            string userType = "F";
            // The lookups use the cf argument, not AppState.CurrentCF, so the icon can be worked
            // out for any profile whose data is stored, such as each entry in a list of linked
            // profiles.
            if (Store.ContainsKey("gender", cf)) {
                // The stored value is compared exactly as returned, with no trimming and no change
                // of case. That is why surrounding spaces or a different capitalisation make it
                // match neither set below.
                string gender = Store.GetEncrypted("gender", cf);
                // Age defaults to 18, so a profile with a gender but no stored age gets the adult
                // icon.
                int age = 18;
                // The age is read only when an "age" entry exists. Otherwise the default of 18 set
                // above stays, and that puts the profile on the adult side of the < 18 tests.
                if (Store.ContainsKey("age", cf)) {
                    // int.TryParse sets age to 0 when the stored text does not parse, so an
                    // unreadable age gives the under-18 icon.
                    int.TryParse(Store.GetEncrypted("age", cf), out age);
                }
                // Only these exact spellings count. Something like "Male" or "MALE" leaves the
                // code at "F".
                if (gender.Equals("male") || gender.Equals("M") || gender.Equals("m")) {
                    // The boundary is strict: age 17 gives "C" and age 18 gives "E". For example,
                    // gender "m" with a stored age of "10" traces to age 10 and then to "C".
                    userType = age < 18 ? "C" : "E";
                }
                // This is a separate if and not an else. The two sets of spellings do not overlap,
                // so at most one of the two assignments runs. For example, "f" with age 30 gives
                // "G", and "F" with no age entry gives "G" because the age defaults to 18.
                if (gender.Equals("female") || gender.Equals("F") || gender.Equals("f")) {
                    userType = age < 18 ? "D" : "G";
                }
            }
            // The result is one of five letters: C, D, E, G, or the default F. The caller decides
            // how the letter is drawn, for example through the icon font in FONT_ICON.
            return userType;
        }

        /// <summary>
        /// Wraps text in a scrollable single-label view for pop-ups. When the text contains '£', it
        /// must contain at least two, because parts 0, 1 and 2 are read. The middle part is bold.
        /// Anything after a third '£' is dropped, so "a£b£c£d" shows only "a", a bold "b" and "c".
        /// </summary>
        public static ContentView GetContentViewFromKey(string txt, TextAlignment textAlignment = TextAlignment.Start) {

            // Declared as View so both branches can assign their Label, and the shared ScrollView
            // wrapper below then hosts either one unchanged.
            View customView;
            // Text with no '£' becomes a plain Label, and the alignment argument applies in both
            // branches.
            if (txt.Contains('£')) {
                // The split keeps empty entries, so the positions of the parts stay fixed. "£b£c"
                // gives "", bold "b", "c", and text that starts with a marker therefore opens in
                // bold. Called from ShowAlert, an IndexOutOfRangeException from too few markers is
                // caught there. A direct caller is not protected.
                var split = txt.Split('£');
                var textStart = split[0];
                var textCentral = split[1];
                var textEnd = split[2];

                // Each span repeats the "fontM" size. The Label's own FontSize does not set span
                // sizes that are already set explicitly, so changing one without the others makes
                // the parts mismatch.
                var fmString = new FormattedString();
                // The cast requires the "fontM" resource to exist and to be a double. A missing
                // key makes the ResourceDictionary indexer throw KeyNotFoundException, and a value
                // of another type throws InvalidCastException. Both happen before any view is
                // returned.
                fmString.Spans.Add(new Span {
                    Text = textStart,
                    ForegroundColor = StaticVariables.BLACK,
                    FontSize = (double)Xamarin.Forms.Application.Current.Resources["fontM"]
                });
                // Only this span sets FontAttributes.Bold. The first and third spans keep the
                // default attributes, so the bold look covers the text between the first two
                // markers and nothing else.
                fmString.Spans.Add(new Span {
                    Text = textCentral,
                    ForegroundColor = StaticVariables.BLACK, FontAttributes = FontAttributes.Bold,
                    FontSize = (double)Xamarin.Forms.Application.Current.Resources["fontM"]
                });
                // textEnd holds everything between the second and third marker. When ShowAlert
                // assembles a "Base" text with suffix lines, those lines land here, after the bold
                // warning in the "DettaglioPrenotazioneBase" entry.
                fmString.Spans.Add(new Span {
                    Text = textEnd,
                    ForegroundColor = StaticVariables.BLACK,
                    FontSize = (double)Xamarin.Forms.Application.Current.Resources["fontM"]
                });

                // Margin (left, top, right, bottom) = 10, 10, 10, 20, matching the other builders
                // here.
                customView = new Label {
                    FormattedText = fmString,
                    TextColor = StaticVariables.BLACK,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalTextAlignment = textAlignment,
                    Margin = new Thickness(10, 10, 10, 20),
                    FontFamily = FONT_FAMILY[Device.RuntimePlatform],
                    FontSize = (double)Xamarin.Forms.Application.Current.Resources["fontM"]
                };
            } else {
                // With no marker, the text goes into Text rather than FormattedText, so the
                // Label's own TextColor and FontSize style it directly. The result looks the same
                // as the regular spans of the other branch.
                customView = new Label {
                    Text = txt,
                    TextColor = StaticVariables.BLACK,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalTextAlignment = textAlignment,
                    Margin = new Thickness(10, 10, 10, 20),
                    FontFamily = FONT_FAMILY[Device.RuntimePlatform],
                    FontSize = (double)Xamarin.Forms.Application.Current.Resources["fontM"]
                };
            }

            // The ScrollView keeps long help texts readable inside a fixed-size pop-up.
            return new ContentView {
                Content = new ScrollView {
                    Content = new StackLayout {
                        Orientation = StackOrientation.Vertical,

                        Children =
                        {
                            customView
                        }
                    }
                }
            };
        }

        /// <summary>
        /// Like the '£' branch of GetContentViewFromKey, but the middle part is coloured with
        /// StaticVariables.INFO rather than bold, and the label is centred. It needs at least two
        /// '£' in the text, because split[1] and split[2] are read unconditionally.
        /// </summary>
        public static ContentView GetContentSpanFromKey(string txt) {

            // Like GetContentViewFromKey, this keeps empty entries and ignores any parts after a
            // third marker. There is no branch for text without markers, so every caller must
            // supply at least two '£'.
            var split = txt.Split('£');
            var textStart = split[0];
            var textCentral = split[1];
            var textEnd = split[2];

            var fmString = new FormattedString();
            // These spans set only a colour. The size and font family come from the Label below
            // and are not repeated on each span, as they are in GetContentViewFromKey.
            fmString.Spans.Add(new Span { Text = textStart, ForegroundColor = StaticVariables.BLACK });
            // The middle span is set apart by the StaticVariables.INFO colour rather than by
            // weight. It is the only span here that does not use BLACK.
            fmString.Spans.Add(new Span { Text = textCentral, ForegroundColor = StaticVariables.INFO });
            fmString.Spans.Add(new Span { Text = textEnd, ForegroundColor = StaticVariables.BLACK });

            // Unlike GetContentViewFromKey, this builder takes no alignment parameter. The Label
            // is centred inside the StackLayout by HorizontalOptions.Center, while
            // HorizontalTextAlignment keeps its default, so wrapped lines are not centred within
            // the label itself.
            return new ContentView {
                Content = new ScrollView {
                    Content = new StackLayout {
                        Orientation = StackOrientation.Vertical,

                        Children =
                        {
                            new Label {
                                // The Label's TextColor is BLACK as well, so BLACK applies to any
                                // span whose own colour is not set, and the explicit span colours
                                // take priority.
                                FormattedText = fmString,
                                HorizontalOptions = LayoutOptions.Center,
                                VerticalOptions = LayoutOptions.Start,
                                Margin = new Thickness(10, 10, 10, 20),
                                FontFamily = FONT_FAMILY[Device.RuntimePlatform],
                                TextColor = StaticVariables.BLACK,
                                FontSize = (double)Xamarin.Forms.Application.Current.Resources["fontM"]
                            }
                        }
                    }
                }
            };
        }

        /// <summary>
        /// Turns every '£'-delimited segment at an odd index bold. For example, "a£b£c£d£e" gives
        /// "a", bold "b", "c", bold "d", "e". Unlike the other two builders, it accepts any number
        /// of markers, and text with none becomes a single regular span.
        /// </summary>
        public static ContentView TransformBoldSpanText(string txt) {

            // No RemoveEmptyEntries here either. Dropping empty parts would shift the indexes and
            // turn text meant to be regular into bold. "££x" gives "", bold "", then a regular
            // "x".
            var split = txt.Split('£');

            var fmString = new FormattedString();

            // Each segment gets its own span, so n markers give n + 1 spans. With an odd number of
            // markers, the last segment is at an odd index and is bold. "a£b" shows "a" and then a
            // bold "b".
            for (int i = 0; i < split.Length; i++) {
                var text = split[i];
                // Even-index segments are regular. Empty segments from adjacent markers still
                // count toward this alternation.
                var isRegular = i % 2 == 0;
                // Every span sets the "fontM" size and the BLACK colour explicitly, and only
                // FontAttributes varies between them. The same resource rules as in the other
                // builders apply: "fontM" must exist and be a double.
                fmString.Spans.Add(new Span {Text = text,
                    FontAttributes = isRegular ? FontAttributes.None : FontAttributes.Bold,
                    FontSize = (double)Xamarin.Forms.Application.Current.Resources["fontM"],
                    TextColor =  StaticVariables.BLACK});
            }

            // The container matches GetContentSpanFromKey: a Label centred in the StackLayout by
            // HorizontalOptions.Center, inside a ScrollView, inside a ContentView, so the three
            // builders' results can be passed to the same pop-up host.
            return new ContentView {
                Content = new ScrollView {
                    Content = new StackLayout {
                        Orientation = StackOrientation.Vertical,

                        Children =
                        {
                            new Label {
                                // Apart from the FormattedText, this Label is set up the same way
                                // as the one in GetContentSpanFromKey, with the same margin, font
                                // family and colour.
                                FormattedText = fmString,
                                HorizontalOptions = LayoutOptions.Center,
                                VerticalOptions = LayoutOptions.Start,
                                Margin = new Thickness(10, 10, 10, 20),
                                FontFamily = FONT_FAMILY[Device.RuntimePlatform],
                                TextColor = StaticVariables.BLACK,
                                FontSize = (double)Xamarin.Forms.Application.Current.Resources["fontM"]
                            }
                        }
                    }
                }
            };
        }

        /// <summary>
        /// Plays the system click sound and returns true if it was played. With sistemPlay set, it
        /// plays only when the device's "sound effects" setting is off and returns false otherwise.
        /// Any exception from the settings lookup or the audio service gives false.
        /// </summary>
        public static async Task<bool> playEffect(bool sistemPlay = false) {
            // The try covers both the settings read and the playback. Settings.System.GetInt
            // without a default value throws Settings.SettingNotFoundException when the setting is
            // absent, and that is turned into false here like any other exception.
            try {
                // Reads Settings.System.SoundEffectsEnabled. A value above 0 means the user has
                // system sound effects on.
                int query = Android.Provider.Settings.System.GetInt(Android.App.Application.Context.ContentResolver, Android.Provider.Settings.System.SoundEffectsEnabled);

                // Example traces: with sistemPlay true and query 1, the method returns false and
                // plays nothing. With sistemPlay true and query 0, the click plays and the method
                // returns true. With sistemPlay false, the setting is read but ignored, so the
                // click plays whatever its value.
                if (sistemPlay && query > 0)
                    return false;
                
                ((Android.Media.AudioManager)Android.App.Application.Context.GetSystemService(Android.Content.Context.AudioService)).PlaySoundEffect(Android.Media.SoundEffect.Click, -1f);
            } catch (Exception) { return false; }
            // The method has no await, so it completes synchronously. Callers that discard the
            // task lose nothing but the bool.
            return true;
        }

        /// <summary>
        /// Taps feedback: a click sound plus a scale pulse to 1.5 and back. CustomButton and
        /// ListView pass sistemPlay = true, so for them the click is skipped while system sound
        /// effects are enabled.
        /// </summary>
        public static async Task<bool> animateView(View v) {
            // `as` gives null rather than throwing for other view types. A view counts as a
            // CustomButton or a ListView only when it is one of those types or derives from one.
            CustomButton csb = v as CustomButton;
            ListView lv = v as ListView;

            // The task from playEffect is discarded with `_ =`. playEffect finishes synchronously,
            // so the click is triggered before the scale animation starts, and its bool result is
            // never looked at here.
            if (csb == null && lv == null)
                _ = playEffect();
            else
                _ = playEffect(true);

            // Skips the pulse while a previous "ScaleTo" is still running, so repeated taps do not
            // stack animations. It returns false in that case.
            if (!v.AnimationIsRunning("ScaleTo")) {
                // Grows and then shrinks, 100 ms each, for about 200 ms in total before returning
                // true.
                await v.ScaleTo(1.5, 100, Easing.SpringIn);
                // Scale changes only how the view is drawn, not its layout, so neighbouring views
                // do not move during the pulse. The view grows around its anchor point, which is
                // the centre unless AnchorX or AnchorY has been changed.
                await v.ScaleTo(1, 100, Easing.SpringOut);
                // true here means the full pulse ran to completion. A caller can await this to act
                // only after the animation has finished.
                return true;
            }

            // false means a "ScaleTo" was already running, so no new animation started. The click
            // in the step above was still attempted in this case.
            return false;
        }

        /// <summary>
        /// Upper-cases the first character and lower-cases the rest. For example, "hELLO" becomes
        /// "Hello" and "a" becomes "A". Null or empty input gives "". Any casing of "ok" gives "OK"
        /// rather than "Ok". On an exception, the input is returned unchanged.
        /// </summary>
        public static string CapitalizeFirst(string s) {
            // ToUpper and ToLower without arguments use the current culture, so the result can
            // depend on the device locale for letters such as 'i' and 'I'.
            try {
                // Both null and "" give "", so callers always get a non-null string back from this
                // path.
                if (string.IsNullOrEmpty(s))
                    return "";
                // A one-character input goes straight to its upper-case form. For example, "x"
                // gives "X".
                if (s.Length == 1)
                    return s[0].ToString().ToUpper();
                // OrdinalIgnoreCase makes "ok", "Ok", "oK" and "OK" all return "OK". The check has
                // to come before the general rule below, which would otherwise turn them into
                // "Ok".
                if (string.Equals("ok", s, StringComparison.OrdinalIgnoreCase))
                    return "OK";

                // Only the first character of the whole string is upper-cased, and every later
                // word is lower-cased. For example, "bUON GIORNO" becomes "Buon giorno".
                return s[0].ToString().ToUpper() + s.Substring(1).ToLower();
            } catch (Exception) {
                // The original reference is returned unchanged, so a failure shows up as the
                // input's own casing rather than as an empty string.
                return s;
            }
        }
    }

    /// <summary>
    /// An enum with one member, used as the type of RunCommand's first parameter.
    /// </summary>
    public enum ActionSheetAction
    {
        /// <summary>
        /// As the first and only member it has the value 0, which is also the enum's
        /// default(ActionSheetAction).
        /// </summary>
        ACTION_SHEET
    }

    /// <summary>
    /// Wraps the text of the button tapped in RunCommand's action sheet. Callers tell it apart from
    /// the boxed false by its type.
    /// </summary>
    public class ActionSheetChoice
    {
        /// <summary>
        /// A settable property, so a holder of the returned object can change the stored choice
        /// after RunCommand has returned it.
        /// </summary>
        public string Choice { get; set; }
    }
}
