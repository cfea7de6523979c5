/*
 * Builds a multipart/form-data body in memory and, as a side effect, sets the request's content
 * type with the same boundary; the caller sends the returned bytes as the request body.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;

namespace Garvelin.Common
{
	/// <summary>
	/// Builds a multipart/form-data body: one part per request parameter, then the data as a file part.
	/// </summary>
	public class MultiPartFormUpload
	{
		public byte[] SetupMultipartRequest (HttpWebRequest request, NameValueCollection requestParams, byte[] data)
		{
			// Ticks in hex make the boundary differ from call to call; the header and every
			// delimiter below must use this one string.
			string boundary = "----------" + DateTime.Now.Ticks.ToString ("x");
			request.ContentType = "multipart/form-data; boundary=" + boundary;

			using (var body = new MemoryStream ())
			{
				if (requestParams != null)
				{
					foreach (string key in requestParams.AllKeys)
						Write (body, "--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + key + "\"\r\n\r\n" + requestParams [key] + "\r\n");
				}

				// The file part is written even when data is null, giving a part with an empty
				// body.
				Write (body, "--" + boundary + "\r\nContent-Disposition: form-data; name=\"file\"; filename=\"file\"\r\nContent-Type: application/octet-stream\r\n\r\n");
				if (data != null)
					body.Write (data, 0, data.Length);
				// The leading CRLF ends the file's bytes, and the trailing -- marks the last part.
				Write (body, "\r\n--" + boundary + "--\r\n");

				return body.ToArray ();
			}
		}

		static void Write (Stream stream, string text)
		{
			byte[] bytes = Encoding.UTF8.GetBytes (text);
			stream.Write (bytes, 0, bytes.Length);
		}
	}
}
