// Stand-in for the SDK's connection to a GIS server.
using System;
using System.Collections.Specialized;
using ESRI.ArcGIS.Server;

namespace ESRI.ArcGIS.ADF.Connection.AGS
{
    [Serializable]
    public class AGSServerConnection : IDisposable
    {
        public AGSServerConnection(string host, Identity identity, bool useServiceConnection)
        {
            throw new NotImplementedException();
        }

        public AGSServerConnection(string host, Identity identity, string userInfo, bool useServiceConnection)
        {
            throw new NotImplementedException();
        }

        public AGSServerConnection(string host, Identity identity, bool useServiceConnection, bool connect)
        {
            throw new NotImplementedException();
        }

        public AGSServerConnection(string host, Identity identity, string userInfo, bool useServiceConnection, bool connect)
        {
            throw new NotImplementedException();
        }

        public IServerObjectManager ServerObjectManager
        {
            get { throw new NotImplementedException(); }
        }

        public IServerObjectAdmin ServerObjectAdmin
        {
            get { throw new NotImplementedException(); }
        }

        public StringCollection GetExtensionsForServerObject(string serverObjectName, string serverObjectType)
        {
            throw new NotImplementedException();
        }

        public void Dispose()
        {
            throw new NotImplementedException();
        }
    }
}
