/*
 * Persists per-user values in the SimpleStorage group GROUP, keying each entry as name + "_" + a
 * user suffix, with string values optionally passed through CryptUtility TDES encoding under KEY.
 * Every accessor first rewrites the user suffix: when the CF is in AppState.Tutelati, the suffix
 * becomes that CF followed by AppState.LoginCF, so the same name is stored separately per login.
 * CopyCF and Copy move entries left in the GROUPOLD group into the encrypted group and then delete
 * the old ones. DeleteSavedData removes a fixed set of names for one user. Get and GetEncrypted
 * throw on a missing key, so callers test with ContainsKey first.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using PerpetualEngine.Storage;
using JalriZa.BusinessObjects;
using JalriZa.State;
using Xamarin.Forms;

namespace JalriZa
{
    public class Store
    {
        /// <summary>
        /// Key string handed to TDESEncode and TDESDecode; values written with SetEncrypted can
        /// only be read back by GetEncrypted with the same key.
        /// </summary>
        private const string KEY = "<TDES_KEY_PLACEHOLDER>";
        private const string GROUP = "JalriZaEnc";
        /// <summary>
        /// Legacy group, read only by CopyCF and Copy, which delete each entry after moving it.
        /// </summary>
        private const string GROUPOLD = "SanitaKm0";

        /// <summary>
        /// Each name is checked with ContainsKey before Delete. Delete itself has no catch, so a
        /// storage failure there propagates to the caller. The raw username is passed on because
        /// both helpers apply the Tutelati suffix themselves.
        /// </summary>
        public static void DeleteSavedData(string username)
        {

            if (ContainsKey("farmacierogati", username))
            {
                Delete("farmacierogati", username);
            }

            if (ContainsKey("prescrizioni", username))
            {
                Delete("prescrizioni", username);
            }

            if (ContainsKey("prescrizioniVisite", username))
            {
                Delete("prescrizioniVisite", username);
            }

            if (ContainsKey("ITI67_Date", username))
            {
                Delete("ITI67_Date", username);
            }

            if (ContainsKey("FirstDownload", username))
            {
                Delete("FirstDownload", username);
            }

            if (ContainsKey("History_Date", username))
            {
                Delete("History_Date", username);
            }

            if (ContainsKey("History_Date_Visite", username))
            {
                Delete("History_Date_Visite", username);
            }
        }
        /// <summary>
        /// Moves previousCF_allusers from GROUPOLD into the encrypted group under user "allusers",
        /// but only when the encrypted copy is not already there, so repeated calls change nothing
        /// once it has moved. Any exception is caught and the method returns normally.
        /// </summary>
        public static void CopyCF()
        {
            try
            {
                SimpleStorage oldCF = SimpleStorage.EditGroup(GROUPOLD);
                if (oldCF.HasKey("previousCF_allusers") && !ContainsKey("previousCF", "allusers"))
                {
                    var previousCF = oldCF.Get<string>("previousCF_allusers");
                    SetEncrypted("previousCF", previousCF, "allusers");
                    oldCF.Delete("previousCF_allusers");
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Runs in two stages whose order matters. First the legacy medicoContatti_{CF} entry is
        /// merged into the encrypted medicoContatti for this CF. Then the second block moves that
        /// entry to a suffix made of the CF followed by the stored medicoCRM value.
        /// </summary>
        public static void Copy(string userCF)
        {
            try
            {
                SimpleStorage old = SimpleStorage.EditGroup(GROUPOLD);
                // alcuni utenti hanno due keys: medicoContatti_CF e medicoContatti quindi Concateno
                if (old.HasKey("medicoContatti_" + userCF))
                {
                    if (ContainsKey("medicoContatti", userCF))
                    {
                        Persona current = JsonConvert.DeserializeObject<Persona>(GetEncrypted("medicoContatti", userCF));
                        Persona datiInAltraKey = JsonConvert.DeserializeObject<Persona>(old.Get<string>("medicoContatti_" + userCF));

                        // The encrypted record wins: only a blank Cellulare or Email is filled
                        // from the legacy record, so a non-blank current value is never
                        // overwritten.
                        if (string.IsNullOrWhiteSpace(current.Cellulare))
                        {
                            current.Cellulare = datiInAltraKey.Cellulare;
                        }

                        if (string.IsNullOrWhiteSpace(current.Email))
                        {
                            current.Email = datiInAltraKey.Email;
                        }

                        SetEncrypted("medicoContatti", JsonConvert.SerializeObject(current), userCF);
                    }
                    else
                    {
                        // basta copiare
                        string datiMedici = old.Get<string>("medicoContatti_" + userCF);
                        SetEncrypted("medicoContatti", datiMedici, userCF);
                    }

                    // Deleted only after the new value has been written; if deserialization throws
                    // first, the legacy entry stays and the next call tries again.
                    old.Delete("medicoContatti_" + userCF);
                }
            }
            catch (Exception) { }

            try
            {
                // copiare l'endpoint
                if (ContainsKey("medicoContatti", userCF))
                {
                    string encrypted = GetEncrypted("medicoContatti", userCF);
                    // The decrypted value is re-encrypted under the combined suffix. If medicoCRM
                    // is not stored, GetEncrypted throws, the catch swallows it and medicoContatti
                    // stays under the plain CF; the old key is deleted only after the write.
                    SetEncrypted("medicoContatti", encrypted, userCF + GetEncrypted("medicoCRM", userCF));
                    Delete("medicoContatti", userCF);
                }
            }
            catch (Exception) { }
        }

        public static void Set<type>(string name, object obj, string userCF)
        {
            // Example: with name "prescrizioni", userCF "A" listed in Tutelati and LoginCF "B",
            // the stored key is "prescrizioni_AB"; if "A" is not listed, it is "prescrizioni_A".
            if (AppState.Tutelati.Contains(userCF))
            {
                userCF = userCF + AppState.LoginCF;
            }
            try
            {
                // The cast to type throws when obj is not of that type. That and any storage error
                // are caught and discarded, so the caller cannot tell whether the write happened.
                SimpleStorage.EditGroup(GROUP).Put<type>(name + "_" + userCF, (type)obj);
            }
            catch (Exception ex)
            {
            }
        }




        public static type Get<type>(string name, string userCF)
        {
            if (AppState.Tutelati.Contains(userCF))
            {
                userCF = userCF + AppState.LoginCF;
            }
            try
            {
                SimpleStorage simple = SimpleStorage.EditGroup(GROUP);
                if (simple.HasKey(name + "_" + userCF))
                    return simple.Get<type>(name + "_" + userCF);
                else
                {
                    // A missing key and any read or conversion failure both reach the caller as
                    // this same exception, because the catch below replaces whatever was thrown.
                    throw new Exception("SanitaKm0: Object " + name + " not found in store.");
                }
            }
            catch (Exception ex)
            {
                throw new Exception("SanitaKm0: Object " + name + " not found in store.");
            }
        }


        public static void SetEncrypted(string name, string value, string userCF)
        {
            if (AppState.Tutelati.Contains(userCF))
            {
                userCF = userCF + AppState.LoginCF;
            }
            try
            {
                SimpleStorage simple = SimpleStorage.EditGroup(GROUP);
                // Only the value is encoded; the key name is stored as built.
                string encryptedString = CryptUtility.TDESEncode(value, KEY);
                simple.Put<string>(name + "_" + userCF, encryptedString);
            }
            catch (Exception ex)
            {
            }
        }




        public static string GetEncrypted(string name, string userCF)
        {
            if (AppState.Tutelati.Contains(userCF))
            {
                userCF = userCF + AppState.LoginCF;
            }
            try
            {
                SimpleStorage simple = SimpleStorage.EditGroup(GROUP);
                // A value in the group that was not written through SetEncrypted can fail to
                // decode, and that surfaces as the same not-found exception.
                if (simple.HasKey(name + "_" + userCF))
                    return CryptUtility.TDESDecode(simple.Get<string>(name + "_" + userCF), KEY);
                else
                {
                    throw new Exception("SanitaKm0: Object " + name + " not found in store.");
                }
            }
            catch (Exception ex)
            {
                throw new Exception("SanitaKm0: Object " + name + " not found in store.");
            }
        }

        public static bool ContainsKey(string name, string userCF)
        {
            if (AppState.Tutelati.Contains(userCF))
            {
                userCF = userCF + AppState.LoginCF;
            }
            try
            {
                SimpleStorage simple = SimpleStorage.EditGroup(GROUP);
                if (simple.HasKey(name + "_" + userCF))
                    return true;
                else
                    return false;
            }
            catch (Exception ex)
            {
                // A storage failure reads as absence, so callers that branch on ContainsKey treat
                // it like a missing key.
                return false;
            }
        }


        public static void Delete(string name, string userCF)
        {
            if (AppState.Tutelati.Contains(userCF))
            {
                userCF = userCF + AppState.LoginCF;
            }
            SimpleStorage.EditGroup(GROUP).Delete(name + "_" + userCF);
        }
    }
}
