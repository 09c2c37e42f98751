/*
 * Reads and writes an XML config whose root element is Config and which holds a list of GIS server
 * entries. XmlSerializer maps the public properties to XML elements, and loading returns null when
 * the file does not exist. GetCurrentConfig caches one shared instance, and SaveCurrentConfig
 * writes it back only after it has been loaded.
 */
using System.Xml.Serialization;
using System.IO;

namespace WebPostInstall
{
	[XmlRoot ("Config")]
	public class ServicesConfig
	{
		/// <summary>
		/// The shared cache used by GetCurrentConfig and SaveCurrentConfig; once set, later file
		/// names are ignored.
		/// </summary>
		static ServicesConfig _config = null;
		private GISServer[] _gisServers;

		public static ServicesConfig LoadServicesConfig(string fileName)
		{
			ServicesConfig config = null;
			if(File.Exists(fileName))
			{
				XmlSerializer serializer = new XmlSerializer(typeof(ServicesConfig));
				using(StreamReader reader = new StreamReader(fileName))
				{
					config = (ServicesConfig) serializer.Deserialize(reader);
				}
			}
			return config;
		}

		public static void SaveServicesConfig(ServicesConfig config, string fileName)
		{
			XmlSerializer serializer = new XmlSerializer(typeof(ServicesConfig));
			// StreamWriter creates the file or overwrites an existing one.
			using(StreamWriter writer = new StreamWriter(fileName))
			{
				serializer.Serialize(writer, config);
			}

		}
		
		public static ServicesConfig GetCurrentConfig(string fileName)
		{
			// A null load result, such as from a missing file, is not cached, so the next call
			// tries again.
			if(_config == null)
			{
				_config = LoadServicesConfig(fileName);
			}
			return _config;
		}

		public static void SaveCurrentConfig(string fileName)
		{
			if(_config != null)
			{
				SaveServicesConfig(_config, fileName);
			}
		}

		public GISServer[] GISServers
		{
			set 
			{
				_gisServers = value;
			}
			get
			{
				return _gisServers;
			}
		}
		
	}
	public class GISServer
	{
		
		private string[] _serverNames;
		private int _maxRequestLength;
		private string _connectionMode;
		private Identity _identity;

		/// <summary>
		/// Each array element is written as its own ServerName element.
		/// </summary>
		[XmlArrayItem("ServerName")]
		public string[] ServerNames
		{
			get
			{
				return _serverNames;
			}
			set
			{
				_serverNames = value;
			}
		}


		public string ConnectionMode
		{
			get
			{
				return _connectionMode;
			}
			set
			{
				_connectionMode = value;
			}
		}

		public int MaxRequestLength
		{
			get
			{
				return _maxRequestLength;
			}
			set
			{
				_maxRequestLength = value;
			}
		}

		public Identity Identity
		{
			get
			{
				return _identity;
			}
			set
			{
				_identity = value;
			}
		}

	}

	public class Identity
	{
		private string _encodedString;
		public string EncodedString
		{
			get
			{
				return _encodedString;
			}
			set
			{
				_encodedString = value;
			}
		}
	}
}
