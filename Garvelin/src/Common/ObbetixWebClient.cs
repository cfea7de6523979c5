/*
 * Builds HTTP clients and requests that pick up the system proxy, and sends form-encoded downloads
 * and uploads with optional progress and completion callbacks. ObbetixDownloadData and
 * ObbetixUploadData each build a request, either through SetupRequest or directly through
 * CreateRequest. They write any body through WriteToStream in 8 KB chunks, then read the reply
 * into a byte array through ReadFromStream. When a caller passes no paramsOnUrl, the shared static
 * UsePOSTAlways decides whether parameters go in a POST body or on the query string. When a
 * completion callback is given, failures are logged and passed to it instead of being thrown.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Web;
using Garvelin.Common;
using System.Net.Http;

namespace Garvelin.Common
{
	public class ObbetixHttpClient
	{
		/// <summary>
		/// The timeout is in milliseconds, and any value of -1 or below keeps HttpClient's default;
		/// for example, 1500 becomes 1.5 seconds. The proxy is found by asking a WebClient which
		/// proxy it would use for a fixed HTTPS address.
		/// </summary>
		public static HttpClient Create(int timeout = -1)
		{
			var handler = new HttpClientHandler();

			Uri proxyUri = null;
			using (var wc = new WebClient ())
			{
				proxyUri = wc.Proxy.GetProxy (new Uri ("https://google.com"));
			}

			// If the host comes back unchanged, the probe would go direct and no proxy is set.
			// Otherwise "localhost" in the proxy address is rewritten to 127.0.0.1.
			if (proxyUri != null && proxyUri.Host != "google.com")
			{
				handler.Proxy = new WebProxy (proxyUri.AbsoluteUri.Replace ("localhost", "127.0.0.1"), false);
				handler.UseProxy = true;
				handler.UseDefaultCredentials = true;
			}

			var client = new HttpClient (handler);
			if (timeout > -1)
				client.Timeout = new TimeSpan (0, 0, 0, 0, timeout);
			return client;
		}
	}


	/// <summary>
	/// A WebClient that applies the timeout and the localhost proxy rewrite to each request it
	/// creates.
	/// </summary>
	public class ObbetixWebClient : WebClient
	{
		/// <summary>
		/// Milliseconds; zero or less leaves the request's own default timeout in place.
		/// </summary>
		private int _timeout;

		public ObbetixWebClient (int timeout = -1)
		{
			_timeout = timeout;
		}

		protected override WebRequest GetWebRequest (Uri originalUri)
		{
			Uri proxyUri = Proxy.GetProxy (originalUri);

			// GetProxy returns the target URI itself, or null, when the request goes direct.
			if (proxyUri != null && !proxyUri.Equals (originalUri))
			{
				if (proxyUri.Host.ToLower () == "localhost")
				{
					WebProxy proxy = new WebProxy (new Uri (string.Format ("http://127.0.0.1:{0}/", proxyUri.Port)), false)	// If NTLM, the request fails with 404 as it seems to pass through 127.0.0.1 as the host...
					{
						UseDefaultCredentials = true
					};

					Proxy = null;
					Proxy = proxy;
				}
			}


			WebRequest w = base.GetWebRequest (originalUri);


			if (w != null && _timeout > 0)
			{
				w.Timeout = _timeout;
			}


			return w;
		}


		/// <summary>
		/// Applies the same localhost proxy rewrite as GetWebRequest, but to a single
		/// HttpWebRequest. The default timeout of 30000 ms is 30 seconds. The url must be absolute,
		/// because new Uri(url) throws on a relative one.
		/// </summary>
		public static HttpWebRequest CreateRequest (string url, int timeoutMS = 30000)
		{
			Uri originalUri = new Uri (url);

			HttpWebRequest request = (HttpWebRequest)WebRequest.Create (url);

			// Timeout computing data
			request.Timeout = timeoutMS;



			Uri proxyUri = request.Proxy.GetProxy (originalUri);

			if (proxyUri != null && !proxyUri.Equals (originalUri))
			{
				if (proxyUri.Host.ToLower () == "localhost")
				{
					WebProxy proxy = new WebProxy (new Uri (string.Format ("http://127.0.0.1:{0}/", proxyUri.Port)), false)	// If NTLM, the request fails with 404 as it seems to pass through 127.0.0.1 as the host...
					{
						UseDefaultCredentials = true
					};

					request.Proxy = null;
					request.Proxy = proxy;
				}
			}


			return request;
		}

		/// <summary>
		/// Shared by every caller and read on each download and upload; an explicit paramsOnUrl
		/// overrides it.
		/// </summary>
		public static bool UsePOSTAlways = true;

		/// <summary>
		/// Returns the response body, or null once an exception has been handed to
		/// callback_complete. The progress callback receives (userState, bytes so far, total),
		/// where total is -1 if the server sent no Content-Length. SetupRequest runs before the try
		/// block, so an error while sending a POST body is thrown even when callback_complete is
		/// set.
		/// </summary>
		public static byte[] ObbetixDownloadData (string url, NameValueCollection requestParams = null, object userState = null, Action<object, int, int> callback_progress = null, Action<object, Exception, bool, byte[]> callback_complete = null, bool? paramsOnUrl = null)
		{
			byte[] byteResult = null;

			HttpWebRequest request = SetupRequest (url, requestParams, paramsOnUrl);

			try
			{
				using (WebResponse response = request.GetResponse ())
				{
					using (System.IO.Stream responseStream = response.GetResponseStream ())
					{
						// ContentLength is -1 when unknown, and ReadFromStream then reads until
						// the stream ends.
						byteResult = ReadFromStream (responseStream, (int)response.ContentLength, userState, callback_progress);
					}
				}


				// The bool argument passed to callback_complete is false in every call in this
				// class.
				if (callback_complete != null)
					callback_complete (userState, null, false, byteResult);
			} catch (Exception ex)
			{
				Logging.Instance.LogError ("ObbetixDownloadData: exception " + ex.Message + " during download from " + url);

				if (callback_complete != null)
					callback_complete (userState, ex, false, null);
				else throw;
			}

			return byteResult;
		}

		/// <summary>
		/// Uses one of two wire formats. The first is a multipart form holding both the params and
		/// the data. The second sends the raw data as the body, with the params on the query string
		/// and content type application/zip. Progress is reported for the upload only; the response
		/// is read without progress.
		/// </summary>
		public static byte[] ObbetixUploadData (string url, NameValueCollection requestParams, byte[] data, object userState = null, Action<object, int, int> callback_progress = null, Action<object, Exception, bool, byte[]> callback_complete = null, bool? paramsOnUrl = null)
		{
			byte[] byteResult = null;

			HttpWebRequest request;

			// Override the passed paramsOnUrl if necessary (90% of the time)
			byte[] bytePostBuffer;

			// Same choice as in SetupRequest: null falls back to UsePOSTAlways, false forces the
			// form body, and true forces the query string.
			if ((paramsOnUrl == null && UsePOSTAlways) || paramsOnUrl == false)
			{
				request = CreateRequest (url);

				MultiPartFormUpload formUpload = new MultiPartFormUpload ();

				// The returned buffer is the whole body, and its length is used below as
				// ContentLength.
				bytePostBuffer = formUpload.SetupMultipartRequest (request, requestParams, data);

			} else
			{
				// NB Multipart FormUpload does not work on Android so we hack it
				string paramStr = GetParamsStr (requestParams);
				// With no params, GetParamsStr gives an empty string, so the URL ends in a bare
				// "?".
				request = CreateRequest (url + "?" + paramStr);

				request.ContentType = "application/zip";
				bytePostBuffer = data;
			}

			request.Method = "POST";
			// ContentLength has to be set before GetRequestStream opens the request stream.
			request.ContentLength = bytePostBuffer.Length;

			try
			{
				using (Stream requestStream = request.GetRequestStream ())
				{
					WriteToStream (requestStream, bytePostBuffer, userState, callback_progress);
				}

				using (var response = request.GetResponse())
				{
					using (Stream responseStream = response.GetResponseStream())
					{
						byteResult = ReadFromStream (responseStream, (int)response.ContentLength);
					}
				}


				if (callback_complete != null)
					callback_complete (userState, null, false, byteResult);

			}
			catch (Exception ex)
			{
				Logging.Instance.LogError ("ObbetixUploadData: exception " + ex.Message + " during upload to " + url);
				if (callback_complete != null)
					callback_complete (userState, ex, false, null);
				else throw;
			}

			return byteResult;
		}



		/// <summary>
		/// Joins key=value pairs with "&amp;" and URL-encodes only the values. For example, a="x y"
		/// and b="1" give "a=x+y&amp;b=1". A key holding several values yields them comma-joined
		/// before encoding, so 1 and 2 become "1%2c2". A null or empty collection gives an empty
		/// string.
		/// </summary>
		public static string GetParamsStr (NameValueCollection postParams)
		{
			string paramsStr = String.Empty;

			if (postParams != null && postParams.Count > 0)
			{
				StringBuilder strb = new StringBuilder ();
				bool first = true;

				foreach (string key in postParams.AllKeys)
				{
					if (!first)
					{
						strb.Append ("&");
					}

					strb.Append (key);
					strb.Append ("=");
					strb.Append (HttpUtility.UrlEncode (postParams [key]));

					first = false;
				}

				paramsStr = strb.ToString ();
			}

			return paramsStr;
		}


		/// <summary>
		/// In the POST branch the body is written before returning, so the parameters are already
		/// sent. The GET branch sends nothing until GetResponse is called.
		/// </summary>
		private static HttpWebRequest SetupRequest (string url, NameValueCollection requestParams, bool? paramsOnUrl)
		{
			HttpWebRequest request;

			if ((paramsOnUrl == null && UsePOSTAlways) || paramsOnUrl == false)
			{
				request = CreateRequest (url);
				request.Method = "POST";

				String paramStr = GetParamsStr (requestParams);
				byte [] postData = Encoding.UTF8.GetBytes (paramStr);

				request.ContentType = "application/x-www-form-urlencoded";
				request.ContentLength = postData.Length;

				using (Stream dataStream = request.GetRequestStream ())
				{
					WriteToStream (dataStream, postData);
				}
			} else // Just use query string
			{
				String paramStr = GetParamsStr (requestParams);

				request = CreateRequest (url + "?" + paramStr);
				request.Method = "GET";
			}

			return request;
		}

		/// <summary>
		/// Reads in 8 KB chunks into a memory stream. A positive length stops after exactly that
		/// many bytes, so 20000 is read as 8192, 8192 and 3616. A length of 0 reads nothing and
		/// returns an empty array. Progress is reported after each chunk.
		/// </summary>
		private static byte [] ReadFromStream (Stream stream, int length, object userState = null, Action<object, int, int> callback_progress = null)
		{
			const int BUFSIZE = 8192;
			byte [] buf = new byte [BUFSIZE];
			Int32 contentLength = 0;

			using (MemoryStream mem_stream = new MemoryStream (length > 0 ? Math.Min (length, BUFSIZE) : 0))
			{
				// A negative length means the size is not known in advance, so read until the stream ends
				while (length < 0 || contentLength < length)
				{
					int toRead = length < 0 ? buf.Length : Math.Min (buf.Length, length - contentLength);
					Int32 numBytesRead = stream.Read (buf, 0, toRead);
					// If the stream ends early, the bytes read so far are returned, which may be
					// fewer than length.
					if (numBytesRead <= 0)
						break;
					mem_stream.Write (buf, 0, numBytesRead);
					contentLength += numBytesRead;

					if (callback_progress != null)
						callback_progress (userState, contentLength, length);
				}

				return mem_stream.ToArray ();
			}
		}

		/// <summary>
		/// Copies data to the stream in 8 KB chunks and reports the running total after each one;
		/// 20000 bytes report 8192, 16384 and 20000. Empty data writes nothing and reports nothing.
		/// </summary>
		private static void WriteToStream (Stream request_stream, byte [] data, object userState = null, Action<object, int, int> callback_progress = null)
		{
			using (MemoryStream mem_stream = new MemoryStream (data))
			{
				mem_stream.Seek (0, SeekOrigin.Begin);
				const int BUFSIZE = 8192;   // 8K at a time seems to be a nice halfway between responsiveness and efficiency (and unlikely to be exceeded by MTUs)
				byte [] buf = new byte [BUFSIZE];
				Int32 readIn = 0;

				while (readIn < data.Length)
				{
					Int32 numBytesRead = mem_stream.Read (buf, 0, BUFSIZE);
					readIn += numBytesRead;
					request_stream.Write (buf, 0, numBytesRead);

					if (callback_progress != null)
						callback_progress (userState, readIn, data.Length);
				}
			}
		}
	}
}
