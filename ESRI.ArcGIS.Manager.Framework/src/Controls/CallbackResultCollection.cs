using System.Collections.Generic;
using System.Web.Script.Serialization;

namespace ESRI.ArcGIS.Manager.Framework.Controls
{
    /// <summary>
    /// The changes a callback sends back, in the order the page applies them.
    /// </summary>
    public class CallbackResultCollection : List<CallbackResult>
    {
        /// <summary>
        /// Appends the results of another collection (none for null).
        /// </summary>
        public void CopyFrom(CallbackResultCollection results)
        {
            if (results != null)
                AddRange(results);
        }

        /// <summary>
        /// The results as the JSON array the callback runtime reads:
        /// [{"id":..., "type":..., "action":"content"|"innercontent"|"javascript", "params":[...]}].
        /// </summary>
        public override string ToString()
        {
            List<object> json = new List<object>();
            foreach (CallbackResult result in this)
                json.Add(result.ToJsonObject());
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            serializer.MaxJsonLength = int.MaxValue;
            return serializer.Serialize(json);
        }
    }
}
