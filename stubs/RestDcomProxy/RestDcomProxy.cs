// Stand-in for the DCOM proxy that forwards REST requests to a server object extension.
using System;

namespace ESRI.ArcGIS.ADF.ArcGISServer
{
    [Serializable]
    public class RestDcomProxy : IDisposable
    {
        public RestDcomProxy(string server, Identity identity, string serviceName, string serviceType, string extensionName)
        {
            throw new NotImplementedException();
        }

        public string Capabilities
        {
            get { throw new NotImplementedException(); }
        }

        public string GetSchema()
        {
            throw new NotImplementedException();
        }

        public byte[] GetResponse(string capabilities, string resourceName, string operationName, string operationInput,
            string outputFormat, string requestProperties, out string responseProperties)
        {
            throw new NotImplementedException();
        }

        public void Dispose()
        {
        }
    }
}
