/*
 * Keeps a user's profile details encrypted in Store under that user's key and reads them back as a
 * dictionary. Get adds only the keys actually stored for the user. It also adds a Tutelato flag,
 * the user's anonymous id and, for a non-main user, the anonymous id stored under
 * AppState.LoginCF.
 */
using JalriZa.State;
using System;
using System.Collections.Generic;

namespace JalriZa.Utiliy
{
    class AppInfoUtil
    {
        /// <summary>
        /// Writes age, gender, city and mmg as four separate encrypted entries, each keyed by user.
        /// </summary>
        public static void Set(string age, string gender, string user,string city,string mmg){
            Store.SetEncrypted("age",age, user);
            Store.SetEncrypted("gender", gender,user);
            Store.SetEncrypted("city", city, user);
            Store.SetEncrypted("mmg",mmg,user);
        }
        public static Dictionary<string,string> Get(string user)
        {
            var dict = new Dictionary<string, string>();
            // A null or empty user yields an empty dictionary, which then lacks even the Tutelato
            // entry.
            if (String.IsNullOrEmpty(user))
                return dict;
            if (Store.ContainsKey("age", user))
                dict.Add("age", Store.GetEncrypted("age",user));
            if (Store.ContainsKey("gender", user))
                dict.Add("gender", Store.GetEncrypted("gender", user));
            if (Store.ContainsKey("city", user))
                dict.Add("city", Store.GetEncrypted("city", user));
            // Stored as the text of bool.ToString: "False" for the main user and "True" otherwise.
            dict.Add("Tutelato", AppState.IsUtentePrincipale ? false.ToString() : true.ToString());

            if (Store.ContainsKey("anonimousId", user))
            {
                var anonimousId = Store.GetEncrypted("anonimousId", user);
                dict.Add("PIC", anonimousId);
            }
            if (!AppState.IsUtentePrincipale  //Se tutelato
                     && Store.ContainsKey("anonimousId", AppState.LoginCF)) //se il cf del tutore ha già effettuato accesso e quindi ha un anonimousId
            {
                // This id is read under AppState.LoginCF, not under user, so it comes from the
                // logged-in account's entry.
                var anonimousId = Store.GetEncrypted("anonimousId", AppState.LoginCF);
                dict.Add("PIC_TUTORE", anonimousId);
            }
            return dict;
        }
    }
}
