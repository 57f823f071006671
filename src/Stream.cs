/*
 * Posts one StreamConfiguration to a customer's stream endpoint through an HttpClient supplied by
 * the caller and reports the outcome as a bool. Failures are written to the console and never
 * thrown. The request carries the client id in its path and this machine's host name as its
 * source.
 */
using System.Net.Http.Json;
using System.Net;

namespace PelroLio
    {
	internal class Stream
		{
		string Client;
		HttpClient HttpClient;

		public Stream(string client, HttpClient httpClient)
			{
			Client = client; HttpClient = httpClient;
			}
		/// <summary>
		/// Returns false when the post fails. Failures are written to the console.
		/// </summary>
		public async Task<bool> Send(StreamConfiguration c)
			{
			// The URI is relative, so the HttpClient needs a BaseAddress. X-Date uses the
			// invariant sortable form yyyy-MM-ddTHH:mm:ss, and data is sent as the UTF-8 body.
			HttpRequestMessage message = new()
				{
				RequestUri = new Uri($"api/v1/customers/{Client}/streams?type={c.type}&source={Dns.GetHostName()}&options={c.options}", UriKind.Relative),
				Method = HttpMethod.Post,
				Headers =
				{
					{ "X-Date", c.date.ToString("s",System.Globalization.CultureInfo.InvariantCulture) },
					{ HttpRequestHeader.ContentType.ToString(), c.contentType }, //"application/octet-stream" <-- important to set content type. 
                },
				Content = new StringContent(c.data,System.Text.Encoding.UTF8, c.contentType)
				};
			try
				{
				var response = await HttpClient.SendAsync(message);
				// A non-success status throws HttpRequestException with StatusCode set, which the
				// first catch logs.
				response.EnsureSuccessStatusCode();
				return true;
				}
			catch (HttpRequestException e)
				{
				Console.WriteLine("Cloud not stream data. HTTP Status Code: {0}. Message: {1}", e.StatusCode, e.Message);
				return false;
				}
			catch
				{

				// Any other exception ends here, such as a relative URI with no BaseAddress or a
				// canceled request.
				Console.WriteLine("Cloud not stream data. HTTP Status Code. Other stream exception");

				return false;
				}

			}
	}
	}
