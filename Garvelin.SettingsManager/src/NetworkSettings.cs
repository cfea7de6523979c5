/*
 * Keeps a list of server configurations and one selected configuration, stored as XML in the
 * user's Documents folder. The static constructor builds the shared instance. It loads the file,
 * or starts fresh, and rebuilds the defaults when the saved version is older or the list is empty;
 * otherwise it reselects the saved ConfigName. All selection goes through SetConfiguration, which
 * also writes the file, and the pass-through properties read from whatever it selected.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace Garvelin.SettingsManager
{
	public class NetworkSettings
	{
		/// <summary>
		/// This is a private field, so it is not serialized; after loading it stays null until
		/// SetConfiguration runs, and until then the pass-through getters return an empty string or
		/// zero.
		/// </summary>
		private ServerConfig _currentConfig;

		public static readonly NetworkSettings Current;
		static readonly string SelneVelNetworkSettingsPath;

		/// <summary>
		/// Files whose saved Version is below this value are replaced by the defaults at startup. A
		/// freshly created instance has Version 0, so it takes that path.
		/// </summary>
		float _internalVersion = 0.23f;

		public float Version {get;set;}
		public string ConfigName {get;set;}

		public string LiveServicesServerUrl
		{
			get
			{
				if(_currentConfig == null)
					return "";
				return _currentConfig.LiveServicesServerUrl;
			}
		}
		public string LiveServicesServerIp
		{
			get
			{
				if(_currentConfig == null)
					return "";
				return _currentConfig.LiveServicesServerIp;
			}
		}
		public string VideoServerHostname
		{
			get
			{
				if(_currentConfig == null)
					return "";
				return _currentConfig.VideoServerHostname;
			}
		}

		public int PeerTrackingPort
		{
			get
			{
				if(_currentConfig == null)
					return 0;
				return _currentConfig.PeerTrackingPort;
			}
		}
		public int PeerTrackingUdpPort
		{
			get
			{
				if(_currentConfig == null)
					return 0;
				return _currentConfig.PeerTrackingUdpPort;
			}
		}

		public int MapAnnotationsPort
		{
			get
			{
				if(_currentConfig == null)
					return 0;
				return _currentConfig.MapAnnotationsPort;
			}
		}

		public int AnnotationPort
		{
			get
			{
				if(_currentConfig == null)
					return 0;
				return _currentConfig.AnnotationPort;
			}
		}

		public int AwesPort
		{
			get
			{
				if(_currentConfig == null)
					return 0;
				return _currentConfig.AwesPort;
			}
		}

		public int ConfigurationCount
		{
			get
			{
				return _configurations.Count;
			}
		}

		public bool Ssl
		{
			get
			{
				return _currentConfig.Ssl;
			}
		}

		/// <summary>
		/// Returns the live list rather than a copy, so XmlSerializer fills it through this getter
		/// when loading, and changes made by callers reach SetConfiguration and Save.
		/// </summary>
		public List<ServerConfig> Configurations
		{
			get
			{
				return _configurations;
			}
		}

		public ServerConfig CustomConfig
		{
			get;
			set;
		}

		[XmlIgnore]
		public bool IsInitialCreation {get;private set;}

		/// <summary>
		/// The public parameterless constructor is the one XmlSerializer uses when loading, so a
		/// loaded instance reports false here.
		/// </summary>
		public NetworkSettings ()
		{
			IsInitialCreation = false;
		}

		NetworkSettings (bool isInitialCreation)
		{
			this.IsInitialCreation = isInitialCreation;
		}

		static NetworkSettings ()
		{
			SelneVelNetworkSettingsPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "SelneVelNetworkSettings.xml");

			try
			{
				// Load returns null when the file is missing or unreadable, so a fresh instance is
				// made with IsInitialCreation set.
				Current = Load() ?? new NetworkSettings(true);
				// Example: a file saved with Version 0.2 gives 0.2 < 0.23, so its list and custom
				// entry are replaced.
				if(Current.Version < Current.GetInternalVersion()|| Current.ConfigurationCount == 0)
				{
					Current.CreateDefaultSettings();
				}
				else
				{
					// Loading does not restore _currentConfig, so this rebuilds it from the saved
					// name and rewrites the file.
					Current.SetConfiguration(Current.ConfigName);
				}
			}
			catch(Exception){
				throw;
			}
		}

		public float GetInternalVersion()
		{
			return _internalVersion;
		}

		List<ServerConfig> _configurations = new List<ServerConfig>();

		/// <summary>
		/// There is no duplicate check; SetConfiguration picks the first enabled entry with a
		/// matching name.
		/// </summary>
		public void AddConfiguration(ServerConfig config)
		{
			_configurations.Add(config);
		}

		public void CreateDefaultSettings()
		{
			_configurations.Clear();

			Version = _internalVersion;

			ServerConfig setting = new ServerConfig (){
				ConfigName = "Garvelin Server 2 (SSL)",
				LiveServicesServerUrl = "https://live2.example:8081/",
				VideoServerHostname = "video2.example",
				LiveServicesServerIp = "live2.example",
				PeerTrackingUdpPort = 60002,
				PeerTrackingPort = 60013,
				MapAnnotationsPort = 60014,
				AnnotationPort = 60015,
				AwesPort = 60009,
				Ssl = true,
				Enabled = true,

			};
			_configurations.Add (setting);

			setting = new ServerConfig (){
				ConfigName = "Garvelin Server 3 (SSL)",
				LiveServicesServerUrl = "https://live3.example:443/",
				VideoServerHostname = "video3.example",
				LiveServicesServerIp = "live3.example",
				PeerTrackingUdpPort = 60002,
				PeerTrackingPort = 60013,
				MapAnnotationsPort = 60014,
				AnnotationPort = 60015,
				AwesPort = 60009,
				Ssl = true,
				Enabled = true

			};
			_configurations.Add (setting);

			setting = new ServerConfig (){
				ConfigName = "UK ES Server (SSL)",
				LiveServicesServerUrl = "https://live4.example:443/",
				VideoServerHostname = "video4.example",
				LiveServicesServerIp = "live4.example",
				PeerTrackingUdpPort = 60002,
				PeerTrackingPort = 60013,
				MapAnnotationsPort = 60014,
				AnnotationPort = 60015,
				AwesPort = 60009,
				Enabled = true,
				Ssl = true

			};
			_configurations.Add (setting);

			// The custom entry sits outside the list and is reached only through the name Custom;
			// its Ssl stays false and its UDP port stays 0.
			CustomConfig = new ServerConfig {
				ConfigName = "Custom",
				LiveServicesServerUrl = "http://live1.example/",
				VideoServerHostname = "video5.example",
				LiveServicesServerIp = "203.0.113.10",
				PeerTrackingPort = 60003,
				MapAnnotationsPort = 60004,
				AnnotationPort = 60005,
				AwesPort = 60009,
				Enabled = true
			};

			// setting holds the last entry added, so the third default becomes the selection.
			SetConfiguration(setting.ConfigName);
		}

		public void SetConfiguration(string name)
		{
			if(name == "Custom")
			{
				_currentConfig = CustomConfig;
				ConfigName = name;
			}
			else
			{
				_currentConfig = _configurations.Where(sc => sc.ConfigName == name && sc.Enabled).FirstOrDefault();

				if(_currentConfig != null)
				{
					ConfigName = name;
				}
				else
				{
					// The fallback needs at least one enabled configuration, because its name is
					// read at once.
					_currentConfig = _configurations.Where(sc => sc.Enabled).FirstOrDefault();
					ConfigName = _currentConfig.ConfigName;
				}
			}

			// Every selection writes the whole object, including the list and the custom entry, to
			// disk.
			Save(this);
		}

		public string LiveServicesIpOrDomain
		{
			get
			{
				if(Ssl == false)
				{
					return LiveServicesServerIp;
				}
				else
				{
					int sslIndex = LiveServicesServerUrl.LastIndexOf(":");
					//if theres an issue just nab the end of the url
					if(sslIndex < 6) sslIndex = LiveServicesServerUrl.Length - 1;

					return LiveServicesServerUrl.Substring(8, sslIndex - 8);
				}
			}
		}

		/// <summary>
		/// Exceptions are swallowed here, so an unreadable file and a missing one both give null,
		/// and both count as a first run.
		/// </summary>
		static NetworkSettings Load()
		{
			NetworkSettings networkSettings = null;

			if (File.Exists (SelneVelNetworkSettingsPath)) {
				try{
				XmlSerializer serializer = new XmlSerializer (typeof(NetworkSettings));

				using (XmlReader reader = XmlReader.Create (SelneVelNetworkSettingsPath)) {
						networkSettings = (NetworkSettings)serializer.Deserialize (reader);
					} 

				return networkSettings;
				}
				catch(Exception)
				{
				}
			}

			return networkSettings;


		}

		static void Save(NetworkSettings networksettings)
		{
			try {
				// FileMode.Create truncates any existing file. Write failures are swallowed, so
				// the caller gets no error when a save fails.
				using (FileStream outFile = new FileStream (SelneVelNetworkSettingsPath, FileMode.Create, FileAccess.Write)) {
					XmlSerializer serializer = new XmlSerializer (networksettings.GetType ());

					serializer.Serialize (outFile, networksettings);
				}
			} catch (Exception) {
			}
		}
	}
}
