/*
 * Reads and writes the image server and JPIP server registrations as flat server settings, each
 * named by a prefix plus Host, Port or User. The public methods only choose the prefix and hand
 * off to shared helpers: GetHost reads, Register checks its input and then writes, and UnRegister
 * blanks all three settings, but only for the host that is already stored.
 */
using System;
using System.Globalization;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Server;

namespace ESRI.ArcGIS.Manager.ServerManager
{
    /// <summary>
    /// The image server host and the JPIP server host registered with the server, kept in the
    /// server's settings (ImageServerHost/ImageServerPort, JPIPServerHost/JPIPServerPort/
    /// JPIPServerUser); an empty host is none registered.
    /// </summary>
    internal class ImageServerManager : ServerManagerBase, IImageServerManager
    {
        public ImageServerManager(IServerObjectAdmin2 svrAdmin)
        {
            _svrAdmin = svrAdmin;
        }

        /// <summary>
        /// Returns one server setting as invariant-culture text, never null, so callers can test
        /// Length without checking for null first.
        /// </summary>
        private string Setting(string name)
        {
            return Convert.ToString(_svrAdmin.Properties.GetProperty(name), CultureInfo.InvariantCulture) ?? string.Empty;
        }

        /// <summary>
        /// Builds a host of type T from the prefixed Host and Port settings and returns null when
        /// no host is stored. A missing or non-numeric port yields Port 0, because TryParse sets it
        /// to 0 on failure. Example: ImageServerHost "srv1" with ImageServerPort "abc" gives Host
        /// "srv1" and Port 0.
        /// </summary>
        private T GetHost<T>(string prefix) where T : ImageServerHost, new()
        {
            string host = Setting(prefix + "Host");
            if (host.Length == 0)
                return null;
            int port;
            int.TryParse(Setting(prefix + "Port"), out port);
            return new T { Host = host, Port = port };
        }

        /// <summary>
        /// The test is only whether the ImageServerHost setting is non-empty; the port is not
        /// checked.
        /// </summary>
        public bool IsImageServerHostRegistered()
        {
            return Setting("ImageServerHost").Length > 0;
        }

        public IImageServerHost GetRegisteredImageServerHostDetails()
        {
            return GetHost<ImageServerHost>("ImageServer");
        }

        public IJPIPServerHost GetRegisteredJPIPServerHostDetails()
        {
            return GetHost<JPIPServerHost>("JPIPServer");
        }

        /// <summary>
        /// Passes a null user name, so no ImageServerUser setting is written.
        /// </summary>
        public bool RegisterImageServerHost(string host, int port, out string status)
        {
            return Register("ImageServer", host, port, null, out status);
        }

        /// <summary>
        /// The account is kept by name only.
        /// </summary>
        public bool RegisterJPIPServerHost(string host, int port, string userName, string password, out string status)
        {
            return Register("JPIPServer", host, port, userName, out status);
        }

        /// <summary>
        /// Rejects a null or empty host, or a port of zero or less, with the InvalidHostOrPort
        /// message and writes nothing. Otherwise it writes Host, Port as invariant text, and User
        /// only when a user name is given. Example: prefix "JPIPServer", host "h", port 8080 and
        /// user "u" set JPIPServerHost=h, JPIPServerPort=8080 and JPIPServerUser=u.
        /// </summary>
        private bool Register(string prefix, string host, int port, string userName, out string status)
        {
            if (string.IsNullOrEmpty(host) || port <= 0)
            {
                status = Resources.ManagerResources.InvalidHostOrPort;
                return false;
            }
            IPropertySet settings = new PropertySetClass();
            settings.SetProperty(prefix + "Host", host);
            settings.SetProperty(prefix + "Port", port.ToString(CultureInfo.InvariantCulture));
            if (userName != null)
                settings.SetProperty(prefix + "User", userName);
            // All the settings go in one property set and reach the server admin in a single
            // UpdateProperties call.
            _svrAdmin.UpdateProperties(settings);
            status = string.Format(Resources.ManagerResources.HostRegistered, host);
            return true;
        }

        public bool UnRegisterImageServerHost(string host, out string status)
        {
            return UnRegister("ImageServer", host, out status);
        }

        public bool UnRegisterJPIPServerHost(string host, out string status)
        {
            return UnRegister("JPIPServer", host, out status);
        }

        /// <summary>
        /// Only the registered host can be unregistered.
        /// </summary>
        private bool UnRegister(string prefix, string host, out string status)
        {
            // The comparison ignores case, so "SRV1" unregisters a stored "srv1". An empty host is
            // refused even when nothing is stored, because an empty string compared with the empty
            // stored setting would otherwise count as a match.
            if (string.Compare(Setting(prefix + "Host"), host, true) != 0 || string.IsNullOrEmpty(host))
            {
                status = string.Format(Resources.ManagerResources.HostNotRegistered, host);
                return false;
            }
            // Clears Host, Port and User together, so GetHost afterwards returns null for this
            // prefix.
            IPropertySet settings = new PropertySetClass();
            settings.SetProperty(prefix + "Host", string.Empty);
            settings.SetProperty(prefix + "Port", string.Empty);
            settings.SetProperty(prefix + "User", string.Empty);
            _svrAdmin.UpdateProperties(settings);
            status = string.Format(Resources.ManagerResources.HostUnregistered, host);
            return true;
        }
    }
}
