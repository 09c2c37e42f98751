/*
 * Holds membership provider settings: the default provider name, an enabled flag, whether it is
 * the SQL provider, whether to reuse an existing catalog, and connection details. An instance is
 * filled from a JSON string, from a dictionary with the same keys, or from the
 * system.web/membership section of a configuration. ToJSON writes back the keys GetFromDictionary
 * reads, so its output can go back through the JSON constructor.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Text;
using System.Web;
using System.Web.Configuration;
using System.Web.Script.Serialization;
using ESRI.ArcGIS.Manager.Framework;

namespace ESRI.ArcGIS.Manager.Security
{
	[Serializable]
	public class MembershipInfo : IConfigInitializable
	{
		private string _name = "";
		/// <summary>
		/// These defaults remain when an instance is created empty or LoadFromConfig returns early:
		/// enabled, not SQL, reuse the existing catalog.
		/// </summary>
		private bool _isenabled = true;
		private bool _issql = false;
		private bool _useExisting = true;
		private ConnectionStringInfo _sqlInfo = null;

		public MembershipInfo()
		{
		}

		public MembershipInfo(string json)
		{
			JavaScriptSerializer s = new JavaScriptSerializer();
			// A JSON object deserializes to a dictionary; any other top-level JSON value makes the
			// cast yield null, and GetFromDictionary then throws on its first key lookup.
			Dictionary<string, object> dict = s.DeserializeObject(json) as Dictionary<string, object>;
			GetFromDictionary(dict);
		}

		public MembershipInfo(Dictionary<string, object> dict)
		{
			GetFromDictionary(dict);
		}

		/// <summary>
		/// Every key except ConnectionStringInfo must be present, or the indexer throws KeyNotFoundException. The connection
		/// name is always forced to "AgsUserStore", whatever the input carried.
		/// </summary>
		private void GetFromDictionary(Dictionary<string, object> dict)
		{
			Name = dict["Name"] as string;
			IsEnabled = Convert.ToBoolean(dict["IsEnabled"]);
			IsSql = Convert.ToBoolean(dict["IsSql"]);
			UseExistingCatalog = Convert.ToBoolean(dict["UseExistingCatalog"]);
			object csi;
			if (!dict.TryGetValue("ConnectionStringInfo", out csi))
			{
				ConnectionStringInfo = null;
				return;
			}
			ConnectionStringInfo = new ConnectionStringInfo(csi as Dictionary<string,object>);
			ConnectionStringInfo.Name = "AgsUserStore";
		}

		public MembershipInfo(System.Configuration.Configuration config)
		{
			LoadFromConfig(config);
		}

		#region IConfigInitializable Members

		public void LoadFromConfig(System.Configuration.Configuration config)
		{
			// A null config or a missing membership section leaves all current values untouched.
			if (config == null)
				return;

			// read the membership section
			ConfigurationSection section = config.GetSection("system.web/membership");
			System.Web.Configuration.MembershipSection memberSection = section as System.Web.Configuration.MembershipSection;
			if (memberSection == null)
				return;

			Name = memberSection.DefaultProvider;
			// Compared case-insensitively, so "aspnetsqlmembershipprovider" also counts as SQL.
			IsSql = (string.Compare(Name, "AspNetSqlMembershipProvider", true) == 0);

			ProviderSettings provider = memberSection.Providers[Name];
			// With no provider entry under the default name, ConnectionStringInfo keeps whatever
			// it held before.
			if( provider == null ) return;

			ConnectionStringInfo = new ConnectionStringInfo();

			string connectionStringName = provider.Parameters["connectionStringName"] != null ? provider.Parameters["connectionStringName"].ToString() : "";
			if( !string.IsNullOrEmpty(connectionStringName) && IsSql )
			{
				// Looked up by name in the configuration's connection strings; the indexer yields
				// null when no entry has that name.
				ConnectionStringInfo.ConnectionStringSettings = config.ConnectionStrings.ConnectionStrings[connectionStringName];
			}
			else
			{
				// Non-SQL providers, or ones without a connectionStringName, get an empty settings
				// object, so the info never carries a null ConnectionStringSettings from this
				// branch.
				ConnectionStringInfo.ConnectionStringSettings = new ConnectionStringSettings();
			}
		}

		public string ToJSON()
		{
			JavaScriptSerializer serializer = new JavaScriptSerializer();
			StringBuilder sb = new StringBuilder();
			
			// Each field is written with a trailing comma; ConnectionStringInfo, when present, is
			// written last without one.
			sb.Append("{");
			
			string val = serializer.Serialize(Name);
			sb.AppendFormat("\"Name\":{0},", val);

			val = serializer.Serialize(IsEnabled);
			sb.AppendFormat("\"IsEnabled\":{0},", val);

			val = serializer.Serialize(IsSql);
			sb.AppendFormat("\"IsSql\":{0},", val);

			val = serializer.Serialize(UseExistingCatalog);
			sb.AppendFormat("\"UseExistingCatalog\":{0},", val);

			if( _sqlInfo != null )
			{
				val = serializer.Serialize(ConnectionStringInfo);
				sb.AppendFormat("\"ConnectionStringInfo\":{0}", val);
			}
			else
			{
				// Without connection info the comma after UseExistingCatalog is dropped, giving
				// for example
				// {"Name":"X","IsEnabled":true,"IsSql":false,"UseExistingCatalog":true}.
				sb.Remove(sb.Length - 1, 1);
			}

			sb.Append("}");

			return sb.ToString();
		}

		#endregion

		public string Name { get { return _name; } set { _name = value; } }
		public bool IsEnabled { get { return _isenabled; } set { _isenabled = value; } }
		public bool IsSql { get { return _issql; } set { _issql = value; } }
		public ConnectionStringInfo ConnectionStringInfo { get { return _sqlInfo;} set { _sqlInfo = value; } }
		public bool UseExistingCatalog { get { return _useExisting; } set { _useExisting = value; } }
	}
}
