using System;
using System.IO;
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
		/// Compressed replies are unzipped by the callers before they get here, so compress must be
		/// false.
		/// </summary>
		public static T DeserialiseFromString<T> (string xml, bool compress)
		{
			if (compress)
				throw new NotSupportedException ("Unzip the text before deserialising it");
			if (string.IsNullOrEmpty (xml))
				throw new ArgumentException ("No XML to deserialise into " + typeof(T).Name);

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
