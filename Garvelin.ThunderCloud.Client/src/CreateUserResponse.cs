/*
 * Parses the server's reply to a create-user request: a root element with a userid attribute and
 * an optional error element.
 */
using Garvelin.IO.Serialisation;
using System.Xml.Serialization;

namespace Garvelin.ThunderCloud.Client
{
    [XmlRoot("root")]
    public class CreateUserResponse
    {
        public static CreateUserResponse FromXml(string xml)
        {
            return XmlSerialisationSupport.DeserialiseFromString<CreateUserResponse>(xml, false);
        }

        /// <summary>
        /// Stays 0 when the attribute is absent, for example when only an error is returned.
        /// </summary>
        [XmlAttribute("userid")]
        public int UserId { get; set; }

        [XmlElement("error")]
        public string Error { get; set; }

		public override string ToString()
		{
			return string.Format("[CreateUserResponse: UserId={0}, Error={1}]", UserId, Error);
		}
	}
}
