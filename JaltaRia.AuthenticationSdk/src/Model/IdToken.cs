/*
 * JSON response from the token endpoint, mapped by Newtonsoft.Json property names. SessionManager
 * reads AccessToken from it as the bearer token for the profile request.
 */
using Newtonsoft.Json;

namespace JaltaRia.AuthenticationSdk.Model
{
    public sealed class IdToken
	{
		[JsonProperty("id_token")]
		public string Token { get; set; }

		[JsonProperty("scope")]
		public string Scope { get; set; }

		[JsonProperty("access_token")]
		public string AccessToken { get; set; }

		[JsonProperty("token_type")]
		public string TokenType { get; set; }

		[JsonProperty("expires_in")]
		public long ExpiresIn { get; set; }
    }
}
