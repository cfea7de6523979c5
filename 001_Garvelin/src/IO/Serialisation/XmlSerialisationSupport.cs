using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Xml.Serialization;

namespace Garvelin.IO.Serialisation
{
	/// <summary>
	/// XmlSerializer to and from strings and files. Empty or malformed text throws, so callers
	/// can tell a failed download from an empty answer.
	/// </summary>
	public static class XmlSerialisationSupport
	{
		/// <summary>
		/// With compress set, the text is Base64 of the gzipped XML.
		/// </summary>
		public static T DeserialiseFromString<T> (string xml, bool compress)
		{
			if (string.IsNullOrEmpty (xml))
				throw new ArgumentException ("No XML to deserialise into " + typeof(T).Name);

			if (compress)
			{
				using (var zipped = new GZipStream (new MemoryStream (Convert.FromBase64String (xml)), CompressionMode.Decompress))
				using (var reader = new StreamReader (zipped, Encoding.UTF8))
				{
					xml = reader.ReadToEnd ();
				}
			}

			using (var reader = new StringReader (xml))
			{
				return (T)new XmlSerializer (typeof(T)).Deserialize (reader);
			}
		}

		public static void SerialiseToFile<T> (T obj, string path)
		{
			using (var stream = new FileStream (path, FileMode.Create, FileAccess.Write))
			{
				new XmlSerializer (typeof(T)).Serialize (stream, obj);
			}
		}

		public static T DeserialiseFromFile<T> (string path)
		{
			using (var stream = File.OpenRead (path))
			{
				return (T)new XmlSerializer (typeof(T)).Deserialize (stream);
			}
		}
	}
}
