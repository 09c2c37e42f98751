using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using System.Web.Script.Serialization;

namespace ESRI.ArcGIS.Manager.ServerManager
{
    /// <summary>
    /// An extension of a service; the base of the extension-specific classes. Its web state is kept
    /// in Info under WebEnabled and WebCapabilities, as the server keeps it.
    /// </summary>
    [Serializable]
    public class ExtensionInfo : IExtensionInfo
    {
        private readonly string _typeName;
        private NameValueCollection _properties = new NameValueCollection();
        private NameValueCollection _info = new NameValueCollection();
        private WebCapabilityCollection _webCapabilities = new WebCapabilityCollection();

        public ExtensionInfo(string typeName)
        {
            _typeName = typeName;
            DisplayName = typeName;
            ConfiguratorTypeName = string.Empty;
        }

        public string TypeName
        {
            get { return _typeName; }
        }

        public string DisplayName { get; set; }

        public bool Enabled { get; set; }

        /// <summary>
        /// A missing or unreadable WebEnabled value counts as true where web access is possible.
        /// </summary>
        public bool WebEnabled
        {
            get
            {
                bool b;
                if (_info["WebEnabled"] != null && bool.TryParse(_info["WebEnabled"], out b))
                    return b && CanEnableWebAccess;
                return CanEnableWebAccess;
            }
            set { _info["WebEnabled"] = (value && CanEnableWebAccess).ToString().ToLower(); }
        }

        public virtual bool CanEnableWebAccess
        {
            get { return true; }
        }

        public NameValueCollection Properties
        {
            get { return _properties; }
            set { _properties = value ?? new NameValueCollection(); }
        }

        /// <summary>
        /// Setting Info also turns on the web capabilities that its WebCapabilities value names.
        /// </summary>
        public NameValueCollection Info
        {
            get { return _info; }
            set
            {
                _info = value ?? new NameValueCollection();
                ApplyWebCapabilities(_info["WebCapabilities"]);
            }
        }

        public WebCapabilityCollection WebCapabilities
        {
            get { return _webCapabilities; }
            set { _webCapabilities = value ?? new WebCapabilityCollection(); }
        }

        public string ConfiguratorTypeName { get; set; }

        public string WebCapabilitesToString()
        {
            return string.Join(",", _webCapabilities.Where(c => c.Enabled).Select(c => c.Name).ToArray());
        }

        /// <summary>
        /// Turns on exactly the capabilities named in a comma-separated list; null leaves them.
        /// </summary>
        private void ApplyWebCapabilities(string names)
        {
            if (names == null)
                return;
            string[] enabled = names.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(n => n.Trim()).ToArray();
            foreach (WebCapability capability in _webCapabilities)
                capability.Enabled = enabled.Contains(capability.Name, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// A new extension goes on the web where it can; its capabilities keep their defaults.
        /// </summary>
        public virtual void SetPublishDefault()
        {
            WebEnabled = true;
            _info["WebCapabilities"] = WebCapabilitesToString();
        }

        /// <summary>
        /// Takes the configurator and the web capabilities (with their defaults) from the Manager's
        /// configuration of this extension.
        /// </summary>
        public virtual void ApplyCustomSettings(ExtensionInfoSettings settings)
        {
            if (!string.IsNullOrEmpty(settings.ConfiguratorTypeName))
                ConfiguratorTypeName = settings.ConfiguratorTypeName;
            _webCapabilities = settings.WebCapabilities.Clone();
            ApplyWebCapabilities(_info["WebCapabilities"]);
        }

        /// <summary>
        /// Loads the extension from its JSON form (as GetAsJSONString writes it); members left out
        /// keep their values.
        /// </summary>
        public virtual void GetFromJSONStringDictionary(Dictionary<string, object> dict)
        {
            object value;
            if (dict.TryGetValue("DisplayName", out value))
                DisplayName = Convert.ToString(value);
            if (dict.TryGetValue("Enabled", out value))
                Enabled = Convert.ToBoolean(value);
            if (dict.TryGetValue("ConfiguratorTypeName", out value))
                ConfiguratorTypeName = Convert.ToString(value);
            if (dict.ContainsKey("Properties"))
                Properties = JSONHelper.GetNameCollectionFromDictionaryObject(dict, "Properties");
            if (dict.TryGetValue("WebCapabilities", out value) && value is object[])
            {
                _webCapabilities = new WebCapabilityCollection();
                foreach (Dictionary<string, object> c in ((object[])value).OfType<Dictionary<string, object>>())
                {
                    WebCapability capability = new WebCapability(Convert.ToString(c["Name"]), Convert.ToBoolean(c["Enabled"]), Convert.ToBoolean(c["AllowChange"]));
                    capability.DisplayName = Convert.ToString(c["DisplayName"]);
                    _webCapabilities.Add(capability);
                }
            }
            if (dict.ContainsKey("Info"))
                _info = JSONHelper.GetNameCollectionFromDictionaryObject(dict, "Info");
            if (dict.TryGetValue("WebEnabled", out value))
                WebEnabled = Convert.ToBoolean(value);
            _info["WebCapabilities"] = WebCapabilitesToString();
        }

        public virtual string GetAsJSONString()
        {
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            StringBuilder json = new StringBuilder("{");
            json.AppendFormat("\"TypeName\":{0},", serializer.Serialize(TypeName));
            json.AppendFormat("\"DisplayName\":{0},", serializer.Serialize(DisplayName));
            json.AppendFormat("\"Enabled\":{0},", serializer.Serialize(Enabled));
            json.AppendFormat("\"WebEnabled\":{0},", serializer.Serialize(WebEnabled));
            json.AppendFormat("\"CanEnableWebAccess\":{0},", serializer.Serialize(CanEnableWebAccess));
            json.AppendFormat("\"ConfiguratorTypeName\":{0},", serializer.Serialize(ConfiguratorTypeName));
            json.AppendFormat("\"WebCapabilities\":{0},", serializer.Serialize(_webCapabilities));
            json.AppendFormat("\"Properties\":{0},", JSONHelper.NameValueCollectionToJSONString(Properties));
            json.AppendFormat("\"Info\":{0}", JSONHelper.NameValueCollectionToJSONString(Info));
            json.Append("}");
            return json.ToString();
        }
    }
}
