/*
 * Produces a compact three-part token signed with HMAC-SHA256 over the SECRET constant, where each
 * part is base64url text and the claims carry the subject and a one-hour lifetime.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;

namespace JalriZa
{
    /// <summary>
    /// Builds the bearer token the AWS-hosted services ask for: an HS256 JWT for the subject.
    /// </summary>
    public static class Authentication
    {
        private const string SECRET = "<JWT_SECRET_PLACEHOLDER>";

        public static string GenerateJWT(string subject)
        {
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            string header = Encode(JsonConvert.SerializeObject(new { alg = "HS256", typ = "JWT" }));
            // iat and exp are Unix seconds, so exp minus iat is always 3600; for example, issued
            // at 1000 means it expires at 4600.
            string payload = Encode(JsonConvert.SerializeObject(new { sub = subject, iat = now, exp = now + 3600 }));
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(SECRET)))
            {
                // The signature covers exactly the encoded header and payload joined by one dot,
                // so those strings must be sent unchanged.
                string signature = Encode(hmac.ComputeHash(Encoding.UTF8.GetBytes(header + "." + payload)));
                return header + "." + payload + "." + signature;
            }
        }

        static string Encode(string text)
        {
            return Encode(Encoding.UTF8.GetBytes(text));
        }

        static string Encode(byte[] bytes)
        {
            // Base64url with no padding: '+' becomes '-', '/' becomes '_', and trailing '=' is
            // dropped.
            return Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }
    }
}
