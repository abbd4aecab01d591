/*
 * Hashes a string with SHA-256 and returns the hash as hex text.
 */
using System.Text;
using Xamarin.Forms;

namespace JalriZa.Utility
{
    public class NotificationUtility
    {

        //Metodo fondamentale per computare i tag
        //delle notifiche
        public static string ComputeSha256(string input)
        {
            var hashBuilder = new StringBuilder();
            using (var shaAlgo = System.Security.Cryptography.SHA256.Create())
            {
                // The input is encoded as UTF-8 before hashing, and a null input throws.
                var hashBytes = shaAlgo.ComputeHash(Encoding.UTF8.GetBytes(input));
                for (int i = 0; i < hashBytes.Length; i++)
                {
                    // "x2" writes each byte as two lowercase hex digits (byte 10 becomes "0a"), so
                    // the result is always 64 characters long.
                    hashBuilder.Append(hashBytes[i].ToString("x2"));
                }
            }

            return hashBuilder.ToString();
        }
    }
}
