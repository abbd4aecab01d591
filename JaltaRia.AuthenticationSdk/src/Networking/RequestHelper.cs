/*
 * Sends the two HTTP calls of the token flow with HttpWebRequest and deserializes the JSON body
 * into the requested type with Newtonsoft.Json. The GET carries a bearer token. The POST sends
 * form-encoded parameters with HTTP Basic client credentials. Both read the whole body only when
 * the status is 200, and throw an Exception with the status description for any other status
 * returned as a response.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace JaltaRia.AuthenticationSdk.Networking
{
	public class RequestHelper
	{
        /// <summary>
        /// The token is appended after "Bearer " unchanged, so a null token produces the header
        /// value "Bearer ".
        /// </summary>
        public static async Task<T> PerformGetRequest<T>(Uri uri, string bearerAuthorization)
        {
            HttpWebRequest request = WebRequest.Create(uri) as HttpWebRequest;
            request.Headers.Add(HttpRequestHeader.Authorization, "Bearer " + bearerAuthorization);
            using (HttpWebResponse response = await request.GetResponseAsync() as HttpWebResponse)
            {
                if (HttpStatusCode.OK.Equals(response.StatusCode))
                {
                    using (Stream stream = response.GetResponseStream())
                    {
                        using (StreamReader reader = new StreamReader(stream))
                        {
                            return JsonConvert.DeserializeObject<T>(reader.ReadToEnd());
                        }
                    }
                }
                else
                {
                    throw new Exception("Invalid status code (" + response.StatusDescription + ")");
                }
            }
        }

        public static async Task<T> PerformUrlFormEncodedPostRequest<T>(Uri uri, Dictionary<string, string> parameters, string clientKey, string clientSecret)
		{
			var authorization = ComputeAuthorization(clientKey, clientSecret);
			var request = WebRequest.Create(uri) as HttpWebRequest;
			request.Method = "POST";
			request.ContentType = "application/x-www-form-urlencoded";
			request.Headers.Add(HttpRequestHeader.Authorization, "Basic " + authorization);
            var queryParameters = new List<KeyValuePair<string, string>>();
            // Copies the dictionary into a key/value list for FormUrlEncodedContent, so an entry
            // grant_type → authorization_code becomes grant_type=authorization_code in the body.
            parameters.Keys.ForEach(key => queryParameters.Add(new KeyValuePair<string, string>(key, parameters[key])));
            using (var content = new FormUrlEncodedContent(queryParameters))
            {
			    // The body is encoded and written to the request stream before the response is
			    // requested, because GetResponseAsync is what sends the request.
			    var requestData = await content.ReadAsByteArrayAsync();
			    var writeStream = await request.GetRequestStreamAsync();
			    await writeStream.WriteAsync(requestData, 0, requestData.Length);
			    await writeStream.FlushAsync();
            }

			using (HttpWebResponse response = await request.GetResponseAsync() as HttpWebResponse)
			{
				if (HttpStatusCode.OK.Equals(response.StatusCode))
				{
					using (Stream stream = response.GetResponseStream())
					{
						using (StreamReader reader = new StreamReader(stream))
						{
                            var deserializedResult = JsonConvert.DeserializeObject<T>(reader.ReadToEnd());

                            return deserializedResult;
						}
					}
				}
				else
				{
					throw new Exception("Invalid status code (" + response.StatusDescription + ")");
				}
			}
		}

		/// <summary>
		/// Builds Basic credentials from the UTF-8 bytes of key:secret in Base64. For example, key
		/// "a" and secret "b" give "YTpi".
		/// </summary>
		private static string ComputeAuthorization(string clientKey, string clientSecret)
		{
			return Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(clientKey + ":" + clientSecret));
		}
	}
}
