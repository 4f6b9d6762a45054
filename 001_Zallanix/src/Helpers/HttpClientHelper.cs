/*
 * Builds HttpClient instances whose every request carries a fixed Authorization header. The Basic
 * form uses base64 of the UTF-8 text "userId:password", so "a" and "b" give "YTpi"; the Bearer
 * form uses the token as given. Each caller owns the returned client and must dispose it.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;

namespace Zallanix.Helpers
{
	public static class HttpClientHelper
	{
		public static HttpClient GetClient(string userId, string password)
		{
			AuthenticationHeaderValue authenticationHeaderValue = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(userId + ":" + password)));
			HttpClient client = new HttpClient()
			{
				DefaultRequestHeaders = { Authorization = authenticationHeaderValue }
			};
			return client;
		}

		public static HttpClient GetClient(string token)
		{
			AuthenticationHeaderValue authenticationHeaderValue = new AuthenticationHeaderValue("Bearer", token);
			HttpClient client = new HttpClient()
			{
				DefaultRequestHeaders = { Authorization = authenticationHeaderValue }
			};
			return client;
		}
	}
}
