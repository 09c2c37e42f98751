/*
 * Turns a JSON string into nested HTML by walking it once, forward, with a JSONReader.
 * resourceHtml creates the reader and starts JSONObjectHtml. That method recurses through
 * JSONArrayHtml, and for arrays the schema names as collection child resources it uses
 * childResourceLinkHtml to render each element as a link. Each routine is entered with the reader
 * on its opening token and leaves it just past the matching closing token, so the caller's loop
 * resumes at the next property or element. Names and values are HTML-encoded, and empty values
 * show a localized not-available text.
 */
using System;
using System.Text;
using System.Web;
using ESRI.ArcGIS.esriSystem;

namespace ESRI.ArcGIS.REST.SOE
{
    /// <summary>
    /// Utility to parse raw JSON and generate a formatted HTML string
    /// </summary>
    internal class SOEHtmlUtil
    {
        /// <summary>
        /// Peeks forward in a JSON raw reader. is the next object empty?
        /// </summary>
        private static bool IsEmpty(JSONReader r)
        {
            // A null reader counts as not empty.
            if (r == null)
            {
                return false;
            }

            // When the current token opens an array or object, this consumes it. On true the
            // reader is left on the closing token; on false it is left on the first child, which
            // is where callers continue.
            if (r.CurrentTokenType == JSONTokenType.esriJSONTokenArrayStart)
            {
                r.Read();
                if (r.CurrentTokenType == JSONTokenType.esriJSONTokenArrayEnd)
                {
                    return true;
                }
            }
            else if (r.CurrentTokenType == JSONTokenType.esriJSONTokenObjectStart)
            {
                r.Read();
                if (r.CurrentTokenType == JSONTokenType.esriJSONTokenObjectEnd)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Create an HTML text representation of the contents of a resource. schema and resourceUrl are optional
        /// </summary>
        public static string resourceHtml(string input, ResourceSchema schema, string resourceUrl)
        {
            // Null, empty or the exact text "{}" returns an empty string without parsing; other
            // empty forms such as "{ }" are parsed and produce the not-available text.
            if (String.IsNullOrEmpty(input) || input == "{}")
            {
                return "";
            }

            JSONReader r = new JSONReaderClass();
            r.ReadFromString(input);
            StringBuilder buf = new StringBuilder();
            JSONObjectHtml(r, schema, resourceUrl, buf);
            return buf.ToString();
        }

        private static void JSONObjectHtml(JSONReader r, ResourceSchema schema, string resourceUrl, StringBuilder buf)
        {
            if (IsEmpty(r))
            {
                buf.Append(RestUtils.GetString("Rest_NotAvailable"));
                // Only the top-level call has a schema, so top-level entries get a blank line and
                // nested ones a single break.
                buf.Append(schema == null ? "<br/>" : "<br/><br/>");
                // Moves past the closing brace, which IsEmpty left as the current token.
                r.Read();
                return;
            }

            if (r.CurrentTokenType == JSONTokenType.esriJSONTokenObjectStart)
            {
                r.Read();
            }

            while (r.CurrentTokenType != JSONTokenType.esriJSONTokenObjectEnd)
            {
                // After the name is read, the switch below inspects the current token as that
                // property's value.
                string name = r.ReadPropertyName();
                buf.Append("\n" + HttpUtility.HtmlEncode(name) + ": ");

                switch (r.CurrentTokenType)
                {
                    case JSONTokenType.esriJSONTokenArrayStart:
                        {
                            // An array becomes a list of links only when its property name matches
                            // a collection child resource in the schema, compared without case.
                            bool isChildResource = isCollectionChildResource(name, schema);
                            JSONArrayHtml(r, resourceUrl, isChildResource ? name : null, buf);
                            break;
                        }
                    case JSONTokenType.esriJSONTokenObjectStart:
                        buf.Append("<ul>");
                        // Nested objects get a null schema, so their arrays never become links and
                        // their values use single breaks.
                        JSONObjectHtml(r, null, resourceUrl, buf);
                        buf.Append("</ul>");
                        break;

                    default:
                        // Scalars are read as strings; a null or empty result shows the
                        // not-available text.
                        string val = r.ReadValueAsString();
                        if (string.IsNullOrEmpty(val))
                        {
                            buf.Append(RestUtils.GetString("Rest_NotAvailable"));
                            buf.Append(schema == null ? "<br/>" : "<br/><br/>");
                        }
                        else
                        {
                            buf.Append(HttpUtility.HtmlEncode(val));
                            buf.Append(schema == null ? "<br/>" : "<br/><br/>");
                        }
                        break;
                }
            }

            // Reads past the object's closing brace for the caller.
            r.Read();
        }

        private static void JSONArrayHtml(JSONReader r, string resourceUrl, string childResourceName, StringBuilder buf)
        {
            if (IsEmpty(r))
            {
                // An empty array is shown as an italic "None".
                buf.Append("<i>None</i>");
                r.Read();
                return;
            }

            buf.Append("<ul>");

            while (r.CurrentTokenType != JSONTokenType.esriJSONTokenArrayEnd)
            {
                switch (r.CurrentTokenType)
                {
                    case JSONTokenType.esriJSONTokenObjectStart:
                        // Objects inside an ordinary array render as nested property lists; inside
                        // a child-resource array each one becomes a list-item link.
                        if(string.IsNullOrEmpty(childResourceName))
                        {
                            JSONObjectHtml(r, null, resourceUrl, buf);
                        }
                        else
                        {
                            buf.Append("<li>");
                            childResourceLinkHtml(r, resourceUrl, childResourceName, buf);
                            buf.Append("</li>");
                        }
                        break;
                    case JSONTokenType.esriJSONTokenArrayStart:
                        JSONArrayHtml(r, resourceUrl, null, buf);
                        break;

                    default:
                        string val = r.ReadValueAsString();
                        if (string.IsNullOrEmpty(val))
                        {
                            buf.Append(RestUtils.GetString("Rest_NotAvailable") + "<br/>");
                        }
                        else
                        {
                            buf.Append( HttpUtility.HtmlEncode(val) + "<br/>");
                        }
                        break;
                }
            }

            r.Read(); // read past ArrayEnd
            buf.Append("</ul>");
        }

        private static void childResourceLinkHtml(JSONReader r, string resourceUrl, string childResourceName, StringBuilder buf)
        {
            if (IsEmpty(r))
            {
                // An empty object, when reached, leaves the reader on the closing brace; move past it.
                buf.Append("N/A");
                r.Read();
                return;
            }

            if (r.CurrentTokenType == JSONTokenType.esriJSONTokenObjectStart)
            {
                r.Read();
            }


            // Only the "id" and "name" properties are looked up; FindProperties returns the
            // matched index in this array, and the loop ends when it returns a negative value.
            IStringArray propNames = new StrArrayClass();
            propNames.Add("id");
            propNames.Add("name");

            string id = "";
            string name = "";

            Int32 nameIndex = -1;
            while ((nameIndex = r.FindProperties(propNames)) >= 0)
            {
                switch(nameIndex)
                {
                    case 0 :
                        id = r.ReadValueAsString();
                        break;
                    case 1 :
                        name = r.ReadValueAsString();
                        break;
                }
            }
            // Moves past the closing brace, where FindProperties stops.
            r.Read();

            // Without an id no link can be built, so a placeholder is written instead.
            if (string.IsNullOrEmpty(id))
            {
                buf.Append("<i>Invalid Child Resource</i>");
                return;
            }

            // The link text falls back to the id when no name was found.
            name = string.IsNullOrEmpty(name) ? id : name;
            // For resourceUrl R, childResourceName "layers" and id "3", the link target is
            // R/layers/3; the target is attribute-encoded and the text HTML-encoded.
            string resUrl = resourceUrl + "/" + childResourceName + "/" + id;
            buf.Append("<a href=\"" + HttpUtility.HtmlAttributeEncode(resUrl) + "\">" + HttpUtility.HtmlEncode(name) + "</a>");
        }

        /// <summary>
        /// Does schema contain this collection child resource? Returns false if schema is null.
        /// </summary>
        private static bool isCollectionChildResource(string name, ResourceSchema schema)
        {
            if (schema == null || name == null)
            {
                return false;
            }

            // A match needs both IsCollection and a name equal to the property name, ignoring
            // case.
            foreach (ResourceSchema child in schema.ChildResources)
            {
                if (child.IsCollection && string.Compare(name, child.Name, true) == 0)
                {
                    return true;
                }
            }

            return false;

        }
    }
}
