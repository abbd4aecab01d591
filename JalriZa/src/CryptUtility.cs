using System;
using System.Security.Cryptography;
using System.Text;

namespace JalriZa
{
    /// <summary>
    /// Triple DES for the values Store keeps encrypted, and the one-way hash kept for the offline
    /// password check.
    /// </summary>
    public static class CryptUtility
    {
        /// <summary>
        /// SHA-256 of the UTF-8 text, as Base64.
        /// </summary>
        public static string ComputeHash(string value)
        {
            using (var sha = SHA256.Create())
            {
                return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(value ?? "")));
            }
        }

        /// <summary>
        /// The 16-byte TDES key is the MD5 of the given key; ECB with PKCS7 padding, Base64 out.
        /// </summary>
        public static string TDESEncode(string value, string key)
        {
            using (var tdes = Create(key))
            using (var encryptor = tdes.CreateEncryptor())
            {
                byte[] plain = Encoding.UTF8.GetBytes(value ?? "");
                return Convert.ToBase64String(encryptor.TransformFinalBlock(plain, 0, plain.Length));
            }
        }

        public static string TDESDecode(string value, string key)
        {
            using (var tdes = Create(key))
            using (var decryptor = tdes.CreateDecryptor())
            {
                byte[] cipher = Convert.FromBase64String(value);
                return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(cipher, 0, cipher.Length));
            }
        }

        static TripleDES Create(string key)
        {
            var tdes = TripleDES.Create();
            using (var md5 = MD5.Create())
            {
                tdes.Key = md5.ComputeHash(Encoding.UTF8.GetBytes(key));
            }
            tdes.Mode = CipherMode.ECB;
            tdes.Padding = PaddingMode.PKCS7;
            return tdes;
        }
    }
}
