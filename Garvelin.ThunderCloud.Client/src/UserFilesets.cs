using System;
using System.IO;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace Garvelin.ThunderCloud.Client
{
	/// <summary>
	/// A serialised data structure representation of the user filesets XML API call.
	/// </summary>
	[XmlRoot("root")]
	public class UserFilesets
	{
		/// <summary>
		/// Gets or sets the group identifier.
		/// </summary>
		[XmlAttribute("groupid")]
		public int GroupId { get; set; }

		/// <summary>
		/// Gets or sets the name of the group.
		/// </summary>
		[XmlAttribute("groupname")]
		public string GroupName { get; set; }

		/// <summary>
		/// Gets or sets the filesets.
		/// </summary>
		[XmlArray("filesets")]
		[XmlArrayItem("userfileset")]
		public List<UserFileset> Filesets { get; set; }
	}

	/// <summary>
	/// A serialised data structure representation of the UserFileset XML API fragment.
	/// </summary>
	[XmlRoot("userfileset")]
	public class UserFileset
	{
		/// <summary>
		/// Gets or sets the category.
		/// </summary>
		[XmlAttribute("category")]
		public string Category { get; set; }

		/// <summary>
		/// Gets or sets the destination.
		/// </summary>
		[XmlAttribute("destination")]
		public string RawDestination { get; set; }

		/// <summary>
		/// Gets the destination.
		/// </summary>
		/// <remarks>The RawDestination value, with 'SharedData/ID' prepended if Shared is True.</remarks>
		public string Destination 
		{
			// Group ID and raw destination come from this fileset's own attributes. Path.Combine
			// throws if RawDestination is null.
			get
			{
				// It's a shared file. We prepend the destination with the SharedData folder and the Group ID
				if (Shared) 
				{
					// For example, a shared fileset with group 7 and destination "Charts" resolves
					// to "SharedData/7/Charts", using the OS separator.
					return Path.Combine("SharedData", GroupId.ToString(), RawDestination);
				}

				return RawDestination;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="ThunderCloud.Client.UserFileset"/> is shared.
		/// </summary>
		/// <value><c>true</c> if shared; otherwise, <c>false</c>.</value>
		[XmlAttribute("shared")]
		public bool Shared { get; set; }

		/// <summary>
		/// Gets or sets the files.
		/// </summary>
		[XmlArray("files")]
		[XmlArrayItem("userfile")]
		public List<UserFile> Files { get; set; }

		#region Shared Files

		/// <summary>
		/// Used only by Destination when Shared is true. Left at 0 if the attribute is absent.
		/// </summary>
		[XmlAttribute("groupid")]
		public int GroupId { get; set; }

		[XmlAttribute("groupname")]
		public string GroupName { get; set; }

		#endregion
	}

	/// <summary>
	/// One file entry in a fileset. The path is rewritten with the local directory separator as
	/// soon as it is set.
	/// </summary>
	[XmlRoot("userfile")]
	public class UserFile
	{
		/// <summary>
		/// Holds the path already normalised, so the getter never returns forward slashes on
		/// Windows.
		/// </summary>
		private string _normalisedPath;

		/// <summary>
		/// Gets or sets the file name.
		/// </summary>
		[XmlAttribute("name")]
		public string Name { get; set; }

		/// <summary>
		/// Gets or sets the path to the file. Normalised to reflect the OS in use.
		/// </summary>
		[XmlAttribute("path")]
		public string Path
		{ 
			get 
			{ 
				return _normalisedPath;
			}
			set 
			{
				// Normalising in the setter means every XML load goes through it. A null path from
				// the serialiser would throw here.
				_normalisedPath = NormalisePath(value);
			}
		}

		/// <summary>
		/// Gets or sets the date the file was last updated.
		/// </summary>
		[XmlAttribute("updated")]
		public DateTime Updated { get; set; }

		/// <summary>
		/// Gets or sets the size of the file, in bytes.
		/// </summary>
		[XmlAttribute("size")]
		public long Size { get; set; }

		/// <summary>
		/// Gets or sets the MD5 checksum of the file.
		/// </summary>
		[XmlAttribute("md5")]
		public string Md5 { get; set; }

		/// <summary>
		/// Returns a string that represents the current object.
		/// </summary>
		/// <returns>A string that represents the current object.</returns>
		public override string ToString()
		{
			return string.Format ("[UserFile: Name={0}, Updated={1}, Size={2}, Md5={3}]", Name, Updated, Size, Md5);
		}

		#region Shared Files

		/// <summary>
		/// Gets or sets a value indicating whether this file is marked as shared.
		/// </summary>
		/// <value><c>true</c> if shared; otherwise, <c>false</c>.</value>
		[XmlAttribute("shared")]
		public bool Shared { get; set; }

		/// <summary>
		/// Gets or sets the originator.
		/// </summary>
		/// <value>The originator.</value>
		[XmlAttribute("originator")]
		public int Originator { get; set; }

		/// <summary>
		/// Gets or sets the name of the originator.
		/// </summary>
		/// <value>The name of the originator.</value>
		[XmlAttribute("originatorname")]
		public string OriginatorName { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="ThunderCloud.Client.UserFile"/> is deleted.
		/// </summary>
		/// <value><c>true</c> if deleted; otherwise, <c>false</c>.</value>
		[XmlAttribute("deleted")]
		public bool Deleted { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="ThunderCloud.Client.UserFile"/> exists.
		/// </summary>
		/// <value><c>true</c> if exists; otherwise, <c>false</c>.</value>
		[XmlAttribute("exists")]
		public bool Exists { get; set; }

		/// <summary>
		/// Gets or sets the shared date.
		/// </summary>
		/// <value>The shared date.</value>
		[XmlAttribute("shareddate")]
		public DateTime SharedDate { get; set; }

		#endregion

		private string NormalisePath(string path)
		{
			// Only forward slashes are converted, so "a/b" becomes "a\b" on Windows. Backslashes
			// are left as they are, and on Unix the path is unchanged.
			return path.Replace('/', System.IO.Path.DirectorySeparatorChar);
		}
	}
}
