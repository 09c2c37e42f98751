/*
 * Holds one server service's settings and runtime state: pooling, instance limits, timeouts,
 * status, and three name/value collections for general properties, recycle settings and info.
 * Several typed properties are views over those collections: CacheDir and SOMCacheDir use
 * Properties, RecycleInterval and RecycleStartTime use RecycleProperties, and WebEnabled and
 * WebCapabilities use Info. GetFromJSONStringDictionary fills the object from a parsed JSON
 * dictionary and rebuilds the extension list through an extension manager. GetAsJSONString and
 * SerializeAsJSON write the same keys back out. The recycle interval is held in seconds but
 * exchanged in JSON as whole hours.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System;
using System.Globalization;
using System.Text;

namespace ESRI.ArcGIS.Manager.ServerManager
{
	/// <summary>
	/// Subclasses can override Source, HasExtensions, SetPublishDefault, the two JSON methods and
	/// UpdateServiceWhileRunning.
	/// </summary>
	[Serializable]
	public class ServiceInfo : IServiceInfo
	{
		private string _name;
		private string _typeName;
		private string _description;
		private bool _isPooled;
		private ServerIsolationLevelEnum _isolationLevel;
		private int _maxInstances;
		private int _minInstances;
		/// <summary>
		/// Startup stays Manual until SetPublishDefault or a JSON load changes it.
		/// </summary>
		private StartupTypeEnum _startupType = StartupTypeEnum.Manual;
		private int _usageTimeout;
		private int _waitTimeout;
		private int _idleTimeout;
		private ServiceStatusEnum _status;
		private int _instanceCount;
		private int _instanceInUseCount;
		/// <summary>
		/// Stores recycle settings as strings under "Interval" (seconds) and "Start" (a short
		/// time); RecycleInterval and RecycleStartTime parse them again on every read.
		/// </summary>
		protected NameValueCollection _recycleProperties = new NameValueCollection();
		/// <summary>
		/// Starts at 8 until a JSON load or a caller replaces it.
		/// </summary>
		private int _instancesPerContainer = 8; 
		private int _serviceKeepAliveInterval;
		/// <summary>
		/// The same list instance is returned by Extensions, so callers can add to it; JSON loading
		/// clears and refills it rather than replacing it.
		/// </summary>
		private List<IExtensionInfo> _extensions = new List<IExtensionInfo>();
		/// <summary>
		/// Backs CacheDir, SOMCacheDir, Source ("FilePath") and getProperty/setProperty;
		/// reassigning Properties swaps the store for all of them.
		/// </summary>
		protected NameValueCollection _properties = new NameValueCollection();
        /// <summary>
        /// Backs WebEnabled and WebCapabilities.
        /// </summary>
        protected NameValueCollection _info = new NameValueCollection();

		/// <summary>
		/// The type name is fixed here; TypeName has no setter, so it cannot change later.
		/// </summary>
		public ServiceInfo(string typeName)
		{
			_typeName = typeName;			
		}

		#region IServiceInfo implementation
		public string Name
		{
			get
			{
                return _name;
			}
			set
			{
                _name = value;
			}
		}

        public string TypeName
        {
            get
            {
                return _typeName;
            }
        }

		/// <summary>
		/// Joins with a dot, e.g. name "Roads" and type "MapServer" give "Roads.MapServer"; a null
		/// name gives ".MapServer" because concatenation treats null as empty.
		/// </summary>
		public string NameAndType
		{
			get
			{
				return _name + "." + _typeName;	
			}
		}

		public string Description
		{
			get
			{
                // Unset descriptions read as an empty string, never null.
                return _description ?? string.Empty;
			}
			set
			{
                _description = value;
			}
		}

		public bool IsPooled
		{
			get
			{
                return _isPooled;
			}
			set
			{
                _isPooled = value;
			}
		}

		public ServerIsolationLevelEnum IsolationLevel
		{
			get
			{
                return _isolationLevel;
			}
			set
			{
                _isolationLevel = value;
			}
		}

		public int MaxInstances
		{
			get
			{
				return _maxInstances;
			}
			set
			{
                _maxInstances = value;
			}
		}

		public int MinInstances
		{
			get
			{
                return _minInstances;
			}
			set
			{
                _minInstances = value;
			}
		}

		public StartupTypeEnum StartupType
		{
			get
			{
                return _startupType;
            }
			set
			{
                _startupType = value;
            }
        }

		public int UsageTimeout
		{
			get
			{
				return _usageTimeout;
			}
			set
			{
                _usageTimeout = value;
			}
		}

		public int WaitTimeout
		{
			get
			{
				return _waitTimeout;
			}
			set
			{
                _waitTimeout = value;
            }
        }

		public int IdleTimeout
		{
			get
			{
				return _idleTimeout;
			}
			set
			{
                _idleTimeout = value;
			}
		}

		public ServiceStatusEnum Status
		{
			get
			{
                return _status;
			}
			set
			{
                _status = value;
			}
		}

		public int InstanceCount
		{
			get
			{
				return _instanceCount;
			}
			set
			{
                _instanceCount = value;
			}
		}

		public int InstanceInUseCount
		{
			get
			{
                return _instanceInUseCount;
			}
			set
			{
                _instanceInUseCount = value;
			}
		}

		/// <summary>
		/// A missing key reads as an empty string through getProperty.
		/// </summary>
		public string CacheDir
		{
			get
			{
				return getProperty("CacheDir");
			}
			set
			{
				setProperty("CacheDir",value);
			}
		}

		public string SOMCacheDir
		{
			get
			{
				return getProperty("SOMCacheDir");
			}
			set
			{
				setProperty("SOMCacheDir",value);
			}
		}

		public NameValueCollection Properties
		{
			get
			{
                return _properties;
			}
			set
			{
                _properties = value;
			}
		}

		public NameValueCollection RecycleProperties
		{
			get
			{
                return _recycleProperties;
			}
			set
			{
                _recycleProperties = value;
            }
		}

		public NameValueCollection Info
		{
			get
			{
                return _info;
			}
			set
			{
                _info = value;
			}
		}

		public int RecycleInterval
		{
			get
			{
                // A missing "Interval" reads as 0; a non-numeric value makes Int32.Parse throw a
                // FormatException.
                if (_recycleProperties["Interval"] == null) return 0;
                return Int32.Parse(_recycleProperties["Interval"]);
			}
			set
			{
                _recycleProperties["Interval"] = value.ToString();
			}
		}

		public DateTime RecycleStartTime
		{
			get
			{
                // A missing "Start" reads as DateTime.MinValue. The stored text holds only a time,
                // so DateTime.Parse fills in the current date and parses with the current culture.
                if (_recycleProperties["Start"] == null) return DateTime.MinValue;
                return DateTime.Parse(_recycleProperties["Start"]);
			}
			set
			{
                // The invariant "t" pattern keeps only hours and minutes, e.g. 2:30 PM becomes
                // "14:30"; the date is dropped.
                _recycleProperties["Start"] = value.ToString("t", System.Globalization.DateTimeFormatInfo.InvariantInfo);
			}
		}

		public int InstancesPerContainer
		{
			get
			{
                return _instancesPerContainer;
			}
			set
			{
                _instancesPerContainer = value;
			}
		}

		public int ServiceKeepAliveInterval
		{
			get
			{
                return _serviceKeepAliveInterval;
			}
			set
			{
                _serviceKeepAliveInterval = value;
			}
		}

		// could be overwritten by derived class
		public virtual string Source
		{
			get
			{
				// Unlike getProperty, this returns null when "FilePath" is absent.
				return _properties["FilePath"];
			}
		}

        public bool WebEnabled
        {
            get
            {
                // Defaults to true: a missing value or one that bool.TryParse rejects, such as
                // "yes", reads as true. Only "true" or "false" in any letter case are honoured.
                bool b = true;
                if (Info["WebEnabled"] != null && bool.TryParse(Info["WebEnabled"], out b))
                {
                    return b;
                }
                else
                    return true;
            }
            set
            {
                // Stored in lower case, "true" or "false".
                Info["WebEnabled"] = value.ToString().ToLower();
            }
        }
        public string WebCapabilities
        {
            get
            {
                // Missing capabilities read as an empty string.
                return Info["WebCapabilities"] ?? string.Empty;
            }
            set
            {
                Info["WebCapabilities"] = value;
            }
        }

		/// <summary>
		/// Presets a newly published service as a pooled service with 1 to 2 instances, high
		/// isolation and automatic startup. The recycle interval is 1 * 24 * 3600 = 86400 seconds,
		/// which SerializeAsJSON reports as 24. A start time of DateTime.MinValue is stored as
		/// "00:00".
		/// </summary>
		public virtual void SetPublishDefault()
		{	  
                IsPooled = true;
                MinInstances = 1;
                MaxInstances = 2;
                UsageTimeout = 600;
                WaitTimeout = 60;
                IdleTimeout = 1800;
                IsolationLevel = ServerIsolationLevelEnum.High;
                StartupType = StartupTypeEnum.Automatic;
                RecycleInterval = 1 * 24 * 3600;
                RecycleStartTime = DateTime.MinValue;
                // Writes the same lower-case text the WebEnabled setter would produce.
                Info["WebEnabled"] = "true";                		
		}

		public virtual bool HasExtensions
		{
			get
			{
				// The base class reports false whatever the Extensions list holds.
				return false;
			}
		}

		public List<IExtensionInfo> Extensions
		{
			get
			{
				return _extensions;
			}
		}
		#endregion

		public void setProperty(string propName, string value)
		{
            // Overwrites any existing value for the key instead of adding a second one.
            _properties[propName] = value;
		}

		public string getProperty(string propName)
		{
			// Maps a missing key to an empty string.
			return _properties[propName] ?? string.Empty;
		}

        /// <summary>
        /// Compares the given name with each extension's TypeName, ignoring case, and returns the
        /// first match, or null if none matches.
        /// </summary>
        public IExtensionInfo FindExtensionByName(string name)
        {
            IExtensionInfo f = null;
            foreach (IExtensionInfo ext in Extensions)
            {
                if (String.Compare(ext.TypeName, name, true) == 0) return ext;
            }
            return f;
        }


        #region IJsonProvider Members

        /// <summary>
        /// The three collections are replaced first, so the later CacheDir, SOMCacheDir, recycle
        /// and WebEnabled/WebCapabilities writes land in the new collections and override what they
        /// loaded. Keys read with dict[...] must be present, or a KeyNotFoundException is thrown.
        /// </summary>
        public virtual void GetFromJSONStringDictionary(Dictionary<string, object> dict, IExtensionManager exensionManager)
        {
            Properties = JSONHelper.GetNameCollectionFromDictionaryObject(dict, "Properties");
            Info = JSONHelper.GetNameCollectionFromDictionaryObject(dict, "Info");
            RecycleProperties = JSONHelper.GetNameCollectionFromDictionaryObject(dict, "RecycleProperties");
            Name = Convert.ToString(dict["Name"]);
            Description = Convert.ToString(dict["Description"]);
            IsPooled = Convert.ToBoolean(dict["IsPooled"]);
            // Enum.Parse accepts either the member name or its numeric text, so it matches the
            // numbers SerializeAsJSON writes.
            IsolationLevel = (ServerIsolationLevelEnum)Enum.Parse(typeof(ServerIsolationLevelEnum), Convert.ToString(dict["IsolationLevel"]));
            MaxInstances = 2;
            MaxInstances = JSONHelper.GetIntegerValueFromDictionary(dict, "MaxInstances");
            MinInstances = 1;
            MinInstances = JSONHelper.GetIntegerValueFromDictionary(dict, "MinInstances");
            StartupType = (StartupTypeEnum)Enum.Parse(typeof(StartupTypeEnum), Convert.ToString(dict["StartupType"]));
            UsageTimeout = 600;
            UsageTimeout = JSONHelper.GetIntegerValueFromDictionary(dict, "UsageTimeout");
            WaitTimeout = 60;
            WaitTimeout = JSONHelper.GetIntegerValueFromDictionary(dict, "WaitTimeout");
            IdleTimeout = 1800;
            IdleTimeout = JSONHelper.GetIntegerValueFromDictionary(dict, "IdleTimeout");
            Status = (ServiceStatusEnum)Enum.Parse(typeof(ServiceStatusEnum), Convert.ToString(dict["Status"]));
            InstanceCount = 0;
            InstanceCount = JSONHelper.GetIntegerValueFromDictionary(dict, "InstanceCount");
            InstanceInUseCount = 0;
            InstanceInUseCount = JSONHelper.GetIntegerValueFromDictionary(dict, "InstanceInUseCount");
            CacheDir = Convert.ToString(dict["CacheDir"]);
            SOMCacheDir = Convert.ToString(dict["SOMCacheDir"]);
            RecycleInterval = 0;
            RecycleInterval = JSONHelper.GetIntegerValueFromDictionary(dict, "RecycleInterval");
            // JSON carries whole hours; 24 becomes 86400 seconds here.
            RecycleInterval *= 3600;
            string date = Convert.ToString(dict["RecycleStartTime"]);
            // The text is a time only, e.g. "14:30", so it is parsed against the current date in
            // the current culture.
            RecycleStartTime = DateTime.Parse(date);
            InstancesPerContainer = 8;
            InstancesPerContainer = JSONHelper.GetIntegerValueFromDictionary(dict, "InstancesPerContainer");
            ServiceKeepAliveInterval = JSONHelper.GetIntegerValueFromDictionary(dict, "ServiceKeepAliveInterval");
            WebEnabled = Convert.ToBoolean(dict["WebEnabled"]);
            WebCapabilities = Convert.ToString(dict["WebCapabilities"]);
            // Extensions must arrive as an object[] of dictionaries. Anything else leaves the list
            // empty, because it was cleared just before.
            object[] array = dict["Extensions"] as object[];
            _extensions.Clear();
            if (array != null)
            {
                foreach (var item in array)
                {
                    Dictionary<string, object> extDict = item as Dictionary<string, object>;
                    // Each item's "TypeName" lets the extension manager create the matching
                    // IExtensionInfo, which then reads the rest of its own dictionary.
                    string extTypeName = Convert.ToString(extDict["TypeName"]);
                    IExtensionInfo sei = exensionManager.CreateNewExtensionInfo(extTypeName);
                    sei.GetFromJSONStringDictionary(extDict);
                    _extensions.Add(sei);
                }
            }
        }

        /// <summary>
        /// Overridden by child classes to append more JSON objects
        /// </summary>
        /// <returns></returns>
        public virtual string GetAsJSONString()
        {
            // The doubled braces in the format string are literal, so the member list is wrapped
            // in one outer object.
            return (string.Format("{{{0}}}",SerializeAsJSON()));
        }

        /// <summary>
        /// Produces the members without outer braces so subclasses can append more; every member
        /// ends with a comma except the final Extensions array. A subclass appending members must
        /// therefore start with a comma. The key names match those read by
        /// GetFromJSONStringDictionary, plus NameAndType, which is only written.
        /// </summary>
        protected string SerializeAsJSON()
        {
            StringBuilder strBuilder = new System.Text.StringBuilder();
            System.Web.Script.Serialization.JavaScriptSerializer serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
            string value = serializer.Serialize(Name);
            strBuilder.AppendFormat("\"Name\":{0},", value);
            //NameAndType is not deserialized
            value = serializer.Serialize(TypeName);
            strBuilder.AppendFormat("\"TypeName\":{0},", value);
            value = serializer.Serialize(NameAndType);
            strBuilder.AppendFormat("\"NameAndType\":{0},", value);

            value = serializer.Serialize(Description);
            strBuilder.AppendFormat("\"Description\":{0},", value);
            value = serializer.Serialize(IsPooled);
            strBuilder.AppendFormat("\"IsPooled\":{0},", value);
            // JavaScriptSerializer writes enum values as numbers, not names.
            value = serializer.Serialize(IsolationLevel);
            strBuilder.AppendFormat("\"IsolationLevel\":{0},", value);
            value = serializer.Serialize(MaxInstances);
            strBuilder.AppendFormat("\"MaxInstances\":{0},", value);
            value = serializer.Serialize(MinInstances);
            strBuilder.AppendFormat("\"MinInstances\":{0},", value);
            value = serializer.Serialize(StartupType);
            strBuilder.AppendFormat("\"StartupType\":{0},", value);

            value = serializer.Serialize(UsageTimeout);
            strBuilder.AppendFormat("\"UsageTimeout\":{0},", value);
            value = serializer.Serialize(WaitTimeout);
            strBuilder.AppendFormat("\"WaitTimeout\":{0},", value);
            value = serializer.Serialize(IdleTimeout);
            strBuilder.AppendFormat("\"IdleTimeout\":{0},", value);
            value = serializer.Serialize(Status);
            strBuilder.AppendFormat("\"Status\":{0},", value);

            value = serializer.Serialize(InstanceCount);
            strBuilder.AppendFormat("\"InstanceCount\":{0},", value);
            value = serializer.Serialize(InstanceInUseCount);
            strBuilder.AppendFormat("\"InstanceInUseCount\":{0},", value);
            value = serializer.Serialize(CacheDir);
            strBuilder.AppendFormat("\"CacheDir\":{0},", value);
            value = serializer.Serialize(SOMCacheDir);
            strBuilder.AppendFormat("\"SOMCacheDir\":{0},", value);
            value = JSONHelper.NameValueCollectionToJSONString(Properties);
            strBuilder.AppendFormat("\"Properties\":{0},", value);
            value = JSONHelper.NameValueCollectionToJSONString(RecycleProperties);
            strBuilder.AppendFormat("\"RecycleProperties\":{0},", value);
            value = JSONHelper.NameValueCollectionToJSONString(Info);
            strBuilder.AppendFormat("\"Info\":{0},", value);
            // Integer division rounds down to whole hours: 86400 gives "24", but 5400 (1.5 hours)
            // gives "1" and reloads as 3600.
            value = (RecycleInterval / 3600).ToString();
            strBuilder.AppendFormat("\"RecycleInterval\":{0},", value);
            // Uses the current culture's short time pattern, unlike the invariant pattern in the
            // RecycleStartTime setter, and adds the quotes by hand rather than through the
            // serializer.
            value = RecycleStartTime.ToString("t");
            strBuilder.AppendFormat("\"RecycleStartTime\":\"{0}\",", value);

            value = serializer.Serialize(InstancesPerContainer);
            strBuilder.AppendFormat("\"InstancesPerContainer\":{0},", value);
            value = serializer.Serialize(ServiceKeepAliveInterval);
            strBuilder.AppendFormat("\"ServiceKeepAliveInterval\":{0},", value);

            value = serializer.Serialize(WebEnabled);
            strBuilder.AppendFormat("\"WebEnabled\":{0},", value);
            // Serializing changes state: Info["WebCapabilities"] is overwritten with the first
            // extension's capabilities before being written.
            if (Extensions.Count > 0)
                WebCapabilities = Extensions[0].WebCapabilitesToString();
            value = serializer.Serialize(WebCapabilities);
            strBuilder.AppendFormat("\"WebCapabilities\":{0},", value);

            strBuilder.Append("\"Extensions\":[");
            int i = 0;
            int c = Extensions.Count;
            foreach (IExtensionInfo exInfo in Extensions)
            {
                value = exInfo.GetAsJSONString();               
                strBuilder.Append(value);
                // Puts a comma between items and none after the last, so the array stays valid
                // JSON; an empty list gives "[]".
                if (i != c - 1)
                {
                    strBuilder.Append(",");
                }
                i++;
            }
            strBuilder.Append("]");
            return strBuilder.ToString();
        }
        #endregion

        /// <summary>
        /// The base class does nothing; subclasses override it to apply changes while the service
        /// runs.
        /// </summary>
        public virtual void UpdateServiceWhileRunning()
        {
        }
    }
}
