/*
 * Describes a service of type "GeometryServer". Reading from a JSON dictionary is left entirely to
 * the base class, and the JSON output is the base class's serialized members wrapped in braces.
 */
using System;
using System.Text;
using ESRI.ArcGIS.Manager.Framework;
using System.Collections.Generic;
using System.Web.Script.Serialization;

namespace ESRI.ArcGIS.Manager.ServerManager
{
    [Serializable]
    public class GeometryServiceInfo : ServiceInfo
    {
        /// <summary>
        /// constructor - sets the typename for serialization support
        /// </summary>
        public GeometryServiceInfo()
            : base("GeometryServer")
        {

        }

        public override void GetFromJSONStringDictionary(Dictionary<string, Object> dict, IExtensionManager extManager)
        {
            base.GetFromJSONStringDictionary(dict, extManager);            
        }

        public override string GetAsJSONString()
        {
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            StringBuilder sb = new StringBuilder();
            sb.Append("{");
            // The base fragment is wrapped in braces here so that the returned string is one
            // complete JSON object.
            sb.Append(SerializeAsJSON());
            sb.Append("}");

            return sb.ToString();
        }
    }
}
