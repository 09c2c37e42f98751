using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlClient;
using System.Web.Script.Serialization;

namespace ESRI.ArcGIS.Manager.Security
{
    /// <summary>
    /// A named SQL database connection string of the security store; travels to the page as JSON
    /// with the keys Name, ConnectionString, Server, Database and UseTrusted.
    /// </summary>
    [Serializable]
    public class ConnectionStringInfo
    {
        private string connectionString = string.Empty;

        public ConnectionStringInfo()
        {
            Name = string.Empty;
        }

        public ConnectionStringInfo(string json)
            : this(new JavaScriptSerializer().DeserializeObject(json) as Dictionary<string, object>)
        {
        }

        /// <summary>
        /// Takes Name and ConnectionString, then Server, Database and UseTrusted where they change it.
        /// </summary>
        public ConnectionStringInfo(Dictionary<string, object> dict)
            : this()
        {
            if (dict == null)
                return;
            object value;
            if (dict.TryGetValue("Name", out value) && value != null)
                Name = value.ToString();
            if (dict.TryGetValue("ConnectionString", out value) && value != null)
                ConnectionString = value.ToString();
            if (dict.TryGetValue("Server", out value) && value != null && value.ToString() != Server)
                Server = value.ToString();
            if (dict.TryGetValue("Database", out value) && value != null && value.ToString() != Database)
                Database = value.ToString();
            if (dict.TryGetValue("UseTrusted", out value) && value != null && Convert.ToBoolean(value) != UseTrusted)
                UseTrusted = Convert.ToBoolean(value);
        }

        public string Name { get; set; }

        public string ConnectionString
        {
            get { return connectionString; }
            set { connectionString = value ?? string.Empty; }
        }

        /// <summary>
        /// The connection string as a configuration entry; setting it takes its name and string.
        /// </summary>
        [ScriptIgnore]
        public ConnectionStringSettings ConnectionStringSettings
        {
            get { return new ConnectionStringSettings(Name, ConnectionString, "System.Data.SqlClient"); }
            set
            {
                Name = value == null ? string.Empty : value.Name;
                ConnectionString = value == null ? string.Empty : value.ConnectionString;
            }
        }

        public string Server
        {
            get { return Builder.DataSource; }
            set { Change(b => b.DataSource = value ?? string.Empty); }
        }

        public string Database
        {
            get { return Builder.InitialCatalog; }
            set { Change(b => b.InitialCatalog = value ?? string.Empty); }
        }

        /// <summary>
        /// Connects with the Windows account (integrated security) rather than a SQL login.
        /// </summary>
        public bool UseTrusted
        {
            get { return Builder.IntegratedSecurity; }
            set { Change(b => b.IntegratedSecurity = value); }
        }

        /// <summary>
        /// The server is this machine: ".", "(local)", "localhost" or the machine's name, with or
        /// without an instance name ("\SQLEXPRESS").
        /// </summary>
        public bool IsLocal
        {
            get
            {
                string host = Server ?? string.Empty;
                int slash = host.IndexOf('\\');
                if (slash >= 0)
                    host = host.Substring(0, slash);
                return host == "." || string.Equals(host, "(local)", StringComparison.OrdinalIgnoreCase)
                    || string.Equals(host, "localhost", StringComparison.OrdinalIgnoreCase)
                    || string.Equals(host, Environment.MachineName, StringComparison.OrdinalIgnoreCase);
            }
        }

        private SqlConnectionStringBuilder Builder
        {
            get { return new SqlConnectionStringBuilder(ConnectionString); }
        }

        private void Change(Action<SqlConnectionStringBuilder> change)
        {
            SqlConnectionStringBuilder builder = Builder;
            change(builder);
            ConnectionString = builder.ConnectionString;
        }
    }
}
