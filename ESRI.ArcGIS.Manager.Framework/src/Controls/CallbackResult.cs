using System.Collections.Generic;
using System.Web.UI;

namespace ESRI.ArcGIS.Manager.Framework.Controls
{
    /// <summary>
    /// One change a callback sends back to the page, applied there by the callback runtime:
    /// "content" replaces the element (its outer HTML) with Parameters[0], "innercontent" replaces
    /// what is inside it, and "javascript" runs Parameters[0] as script.
    /// </summary>
    public class CallbackResult
    {
        /// <summary>
        /// A change to the element of a control on the page.
        /// </summary>
        public CallbackResult(Control control, string eventArg, params object[] parameters)
            : this(null, control == null ? null : control.ClientID, eventArg, parameters)
        {
        }

        /// <summary>
        /// A change to the element with this id (controlType names its tag, e.g. "div"); a
        /// "javascript" result names none.
        /// </summary>
        public CallbackResult(string controlType, string controlID, string eventArg, params object[] parameters)
        {
            ControlType = controlType;
            ControlID = controlID;
            EventArg = eventArg;
            Parameters = parameters ?? new object[0];
        }

        public static CallbackResult CreateJavaScript(string script)
        {
            return new CallbackResult(null, null, "javascript", script);
        }

        public string ControlType { get; private set; }

        public string ControlID { get; private set; }

        public string EventArg { get; private set; }

        public object[] Parameters { get; private set; }

        internal Dictionary<string, object> ToJsonObject()
        {
            Dictionary<string, object> json = new Dictionary<string, object>();
            json["id"] = ControlID;
            json["type"] = ControlType;
            json["action"] = EventArg;
            List<string> parameters = new List<string>();
            foreach (object parameter in Parameters)
                parameters.Add(parameter == null ? null : parameter.ToString());
            json["params"] = parameters;
            return json;
        }
    }
}
