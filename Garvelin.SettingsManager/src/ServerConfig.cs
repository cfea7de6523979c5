/*
 * A plain record for one server's endpoints and ports; its public read/write properties are what
 * XmlSerializer writes into the NetworkSettings file.
 */
namespace Garvelin.SettingsManager
{
	public class ServerConfig
	{
		public string ConfigName {get;set;}

		public string LiveServicesServerUrl {get;set;}

		public string LiveServicesServerIp {get;set;}

		public int PeerTrackingPort {get;set;}
		public int PeerTrackingUdpPort {get;set;}

		public int MapAnnotationsPort {get;set;}

		public int AnnotationPort{ get;set;}

		public int AwesPort{ get;set;}

		public bool Enabled {get;set;}

		public bool Ssl {get;set;}

		public string VideoServerHostname {get;set;}

		/// <summary>
		/// String formatting shows an entry by its name.
		/// </summary>
		public override string ToString ()
		{
			return this.ConfigName;
		}
	}
}
