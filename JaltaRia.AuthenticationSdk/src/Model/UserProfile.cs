/*
 * Profile JSON returned by the /oidc/me request, mapped by Newtonsoft.Json property names.
 * Standard claims use short keys and the other claims use namespaced claim URIs. Any claim missing
 * from the JSON leaves its property at the default value.
 */
using Newtonsoft.Json;

namespace JaltaRia.AuthenticationSdk.Model
{
	public sealed class UserProfile
	{
		[JsonProperty("sub")]
		public string Subject { get; set; }

		[JsonProperty("nickname")]
		public string Nickname { get; set; }

		[JsonProperty("email")]
		public string Email { get; set; }

		[JsonProperty("family_name")]
		public string LastName { get; set; }

		/// <summary>
		/// Maps the "name" claim, not a given-name claim.
		/// </summary>
		[JsonProperty("name")]
		public string FirstName { get; set; }

		[JsonProperty("http://jaltaria.com/fullname")]
		public string FullName { get; set; }

		[JsonProperty("http://jaltaria.com/middle_name")]
		public string MiddleName { get; set; }

		[JsonProperty("http://jaltaria.com/phone")]
		public string Phone { get; set; }

		[JsonProperty("http://jaltaria.com/mobile")]
		public string Mobile { get; set; }

		[JsonProperty("http://jaltaria.com/gender")]
		public string Gender { get; set; }

		[JsonProperty("http://jaltaria.com/date_of_birth")]
		public string DateOfBirth { get; set; }

		[JsonProperty("http://jaltaria.com/place_of_birth")]
		public string PlaceOfBirth { get; set; }

		[JsonProperty("http://jaltaria.com/access_token")]
		public string AccessToken { get; set; }

		[JsonProperty("http://jaltaria.com/refresh_token")]
		public string RefreshToken { get; set; }

		/// <summary>
		/// Nullable, so a missing claim stays null rather than becoming 0 and can be told apart
		/// from a real zero.
		/// </summary>
		[JsonProperty("http://jaltaria.com/expires_in")]
		public long? ExpiresIn { get; set; }

		[JsonProperty("http://jaltaria.com/access_provider_key")]
		public string AccessProvider { get; set; }
	}
}
