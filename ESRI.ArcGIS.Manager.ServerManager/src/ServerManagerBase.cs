using System;
using System.Collections.Specialized;
using System.Runtime.InteropServices;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Server;

namespace ESRI.ArcGIS.Manager.ServerManager
{
    /// <summary>
    /// Base of the managers: the server object admin they work through, and the release of COM
    /// references.
    /// </summary>
    public abstract class ServerManagerBase : IDisposable
    {
        protected IServerObjectAdmin2 _svrAdmin;

        /// <summary>
        /// Releases a COM reference; null and plain objects are left alone.
        /// </summary>
        public static void ReleaseComObject(object o)
        {
            if (o != null && Marshal.IsComObject(o))
                Marshal.ReleaseComObject(o);
        }

        /// <summary>
        /// A property set's values as text; an empty collection for null.
        /// </summary>
        protected static NameValueCollection ToNameValueCollection(IPropertySet properties)
        {
            NameValueCollection nvc = new NameValueCollection();
            if (properties == null)
                return nvc;
            object names, values;
            properties.GetAllProperties(out names, out values);
            for (int i = 0; i < ((string[])names).Length; i++)
                nvc[((string[])names)[i]] = Convert.ToString(((object[])values)[i], System.Globalization.CultureInfo.InvariantCulture);
            return nvc;
        }

        protected static IPropertySet ToPropertySet(NameValueCollection nvc)
        {
            IPropertySet properties = new PropertySetClass();
            if (nvc != null)
            {
                foreach (string name in nvc.AllKeys)
                {
                    if (name != null)
                        properties.SetProperty(name, nvc[name]);
                }
            }
            return properties;
        }

        public virtual void Dispose()
        {
            ReleaseComObject(_svrAdmin);
            _svrAdmin = null;
        }
    }
}
