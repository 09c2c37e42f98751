/*
 * Renders the HTML page for a server object extension's REST resources and operations. WriteHead
 * emits two script functions: one adds name/value rows to a table, and one submits those rows as a
 * form to the current URL. WriteBody branches on the handler's output format. For html it writes
 * the handler's raw result bytes. For json it writes an operation form, the rendered result and,
 * at a resource endpoint, links to operations, interfaces and child resources. The page header is
 * built from the requested resource and operation, cached, and reused as the title.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text;
using System.Web;
using ESRI.ArcGIS.ADF.ArcGISServer;
using System.Linq;

namespace ESRI.ArcGIS.REST.SOE
{
  internal class SOEHtmlFormatter : HtmlFormatter
  {
    private SOERESTRequestHandler handler;
    public SOEHtmlFormatter(SOERESTRequestHandler handler)
      : base(handler)
    {
      this.handler = handler;
    }

    protected override void WriteHead()
    {
      base.WriteHead();

    WriteLine(@"<script>");

    //*** WRITE AddParameter() FUNCTION ****
    string editableTable = @"
                    function addParameter() {
                      var table = document.getElementById(""parameterTable"");
                      var numRows = table.rows.length;
                      
	                    var row = table.insertRow((numRows - 1));
	                    row.vAlign = ""top"";
                      var cell1 = row.insertCell(0);
                      cell1.innerHTML = ""<input name='__paramName__' type='text' size='20' value='' />"";
                      var cell2 = row.insertCell(1);
                      cell2.innerHTML = ""<textarea name='__paramValue__' rows='3' cols='50'></textarea>"";
                    }
";

    //*** WRITE SubmitForm() FUNCTION ####
    string submitForm = string.Format(@"
                    function submitForm(method) {{
                      var nameNodes = document.getElementsByName(""__paramName__"");
                      var valueNodes = document.getElementsByName(""__paramValue__"");
                      
	                    var form = document.createElement(""form"");
                      form.method = method;");

    // The request URL is escaped with EncodeJsString because it is placed inside a double-quoted
    // string in a script element.
    string actionForm = string.Format(@"form.action = ""{0}""", EncodeJsString(Context.Request.Url.ToString()));

    // In the browser, spaces are removed from each name, rows with a blank name are skipped, and
    // each remaining pair becomes a hidden input of the new form.
    string submitForm2 = @"
                for (var i = 0; i < nameNodes.length; i++) {
                  var name = nameNodes[i].value;
                  var value = valueNodes[i].value;
            	  
                    name = name.replace(/\ /g, """");
            		
                    if(name) {
                    var field = document.createElement(""input"");
                    field.type = ""hidden"";
                    field.name = name;
                    field.value = value;
                    form.appendChild(field);
                  }
                }
              
                document.body.appendChild(form);
                form.submit();
            }";

    // submitForm went through string.Format, so its doubled braces became single ones. The
    // function body it opens is closed at the end of submitForm2.
    string script = editableTable + submitForm + actionForm + submitForm2;
    WriteLine(script);
    WriteLine(@"</script>");
    }

    protected override void WriteBody()
    {
    //**** OUTPUTTING HTML ****
    string format = handler.OutputFormat;

    // For html, the buffered response is cleared and the handler's result bytes are written as the
    // whole output, but only when the handler can execute.
    switch (format.ToLower())
    {
      case "html":
        if (handler.CanExecute())
        {
          handler.Context.Response.Clear();
          handler.Context.Response.OutputStream.Write(handler.Result, 0, handler.Result.Length);
        }
        break;

      case "json":

        //**** Write Form if Operation was specified ****
        System.Text.UTF8Encoding encode = new System.Text.UTF8Encoding();
        String htmlString = "";
        byte[] htmlByte = null;

        ESRI.ArcGIS.esriSystem.JSONReader reader = new ESRI.ArcGIS.esriSystem.JSONReader();

        try
        {
          if (!string.IsNullOrEmpty(handler.SOEOperation))
          {
            Operation op = handler.CurrentSchema.FindOperation(handler.SOEOperation);

            // Operations with declared parameters get a fixed form. Operations without them get
            // the editable name/value table.
            if (op.Parameters.Count > 0)
              WriteForm(op);
            else
              WriteFormWithoutParams(op);

          }

          //**** Write Results if execution succeeded ****
          if (handler.CanExecute())
          {
            // The result is decoded as UTF-8 and rendered by SOEHtmlUtil.resourceHtml. Nothing is
            // written when that yields an empty string.
            if (handler.Result != null)
              htmlString = SOEHtmlUtil.resourceHtml(encode.GetString(handler.Result), handler.SchemaObject, Handler.RawUrl);

            //*** Output htmlString to browser ***
            if (!string.IsNullOrEmpty(htmlString))
            {
              htmlByte = encode.GetBytes(htmlString);
              handler.Context.Response.OutputStream.Write(htmlByte, 0, htmlByte.Length);
            }
          }
          
          //**** If REST EndPoint - Write Supported Operations available ****
          if (string.IsNullOrEmpty(handler.SOEOperation))
          {
            WriteSupportedOperations();
            var supportedInterfaces = new List<string>() { "Rest", "Schema" };
            WriteSupportedInterfaces(supportedInterfaces);
            WriteNonCollectionChildResources();
          }

        }
        catch (RestException re)
        {
          // A RestException is passed on. Any other exception is handled by showing the raw
          // result, HTML-encoded, under a note.
          throw re;
        }
        catch
        {
          WriteLine(@" <table class=""formTable""><tr><td><pre>");
          WriteLine(@"<i>Note: The server did not generate valid JSON. Here's the response generated:</i><br/>");
          WriteLine(HttpUtility.HtmlEncode(Encoding.UTF8.GetString(handler.Result)));
          WriteLine(@"</pre></td></tr></table>");
        }
        break;

      default:
        break;
    }
  }

    protected override void WriteBreadcrumbs()
    {
      BreadcrumbWriter.WriteSOEBreadcrumb(handler);
    }

    private static string EncodeJsString(string value)
    {
      StringBuilder sb = new StringBuilder(value.Length);
      foreach (char c in value)
      {
        switch (c)
        {
          case '\\': sb.Append("\\\\"); break;
          case '"': sb.Append("\\\""); break;
          case '\'': sb.Append("\\'"); break;
          default:
            if (c < ' ' || c == '<' || c == '>' || c == '&' || c == '\u2028' || c == '\u2029')
              sb.AppendFormat("\\u{0:x4}", (int)c);
            else
              sb.Append(c);
            break;
        }
      }
      return sb.ToString();
    }

    //**********************************************************************************************

    private void WriteSupportedOperations()
    {
      WriteLine(string.Format("<b>{0} </b>", GetString("Rest_SupportedOperationsLabel")));
      // The link pattern is filled in two steps. First the services path and encoded URI are set
      // here, and the doubled braces survive as {0} and {1}. Then each operation name fills both.
      // For example, path "/rest/services", URI "x/SOE" and operation "find" give href
      // "/rest/services/x/SOE/find".
      string format = string.Format(@"&nbsp;&nbsp;<a href=""{0}/{1}/{{0}}"">{{1}}</a>", Handler.ServicesPath, Handler.RawRestUriEncoded);

      foreach (string name in handler.CurrentSchema.OperationNames)
      {
        if (!string.IsNullOrEmpty(name))
          WriteLine(string.Format(format, name, name));
      }

      WriteLine("<br/>");
    }

  
    private void WriteSupportedInterfaces(List<string> interfaces)
    {
      WriteLine(string.Format("<b>{0} </b>", GetString("Rest_SupportedInterfacesLabel")));
      string format = string.Format(@"&nbsp;&nbsp;<a href=""{0}/{1}?f={{0}}"">{{1}}</a>", Handler.ServicesPath, Handler.RawRestUriEncoded);

      string linkFormat = null;
      foreach (var interfaceStr in interfaces)
      {
        // "Rest" links with f=pjson and "Schema" with f=schema.
        switch (interfaceStr)
        {
          case "Rest":
            linkFormat = "pjson";
            break;
          case "Schema":
            linkFormat = "schema";
            break;
        }

        if (!string.IsNullOrEmpty(linkFormat))
          WriteLine(string.Format(format, linkFormat, interfaceStr));
      }

      WriteLine("<br/>");
    }

    private void WriteNonCollectionChildResources()
    {
      // Looks up the SOE's own resource when no resource was requested, otherwise the last
      // requested resource. Only children that are not collections are linked.
      ResourceSchema rSchema = handler.SchemaObject.FindResource(string.IsNullOrEmpty(handler.ResourceName) ? handler.SOEName : handler.RequestedResourceInfo.Keys.Last());
      if (!rSchema.HasChildResource)
        return;

      WriteLine(string.Format("<b>{0} </b>", GetString("Rest_ChildResourcesLabel")));
      string format = string.Format(@"&nbsp;&nbsp;<a href=""{0}/{1}/{{0}}"">{{1}}</a>", Handler.ServicesPath, Handler.RawRestUriEncoded);

      foreach (var resource in rSchema.ChildResources)
      {
        if (!resource.IsCollection)
          WriteLine(string.Format(format, resource.Name, resource.Name));
      }
      
    }

    private void WriteFormWithoutParams(Operation op)
    {
      WriteLine(@"<input type=""button"" value=""Add Parameter"" onclick=""addParameter();"" />");
      WriteLine(@"<table id=""parameterTable"" class=""formTable"">");
      WriteLine("<tr>");
      WriteLine("<td><b>Parameter Name</b></td>");
      WriteLine("<td><b>Parameter Value</b></td>");
      WriteLine("</tr>");

      // GET requests use the query string and POST requests use the form fields. Any other method
      // keeps the empty collection, which leads to three blank rows.
      NameValueCollection query = new NameValueCollection();
      if (Context.Request.HttpMethod.ToLower() == "get")
        query = Context.Request.QueryString;
      else if (Context.Request.HttpMethod.ToLower() == "post")
        query = Context.Request.Form;


      //**** write empty form ****
      if (query == null || query.Count == 0)
      {
        for (int i = 0; i < 3; i++)
        {
          WriteLine("<tr valign=\"top\">");
          WriteLine(@"<td><input name=""__paramName__"" type=""text"" size=""20"" value="""" /></td>");
          WriteLine(@"<td><textarea name=""__paramValue__"" rows=""3"" cols=""50""></textarea></td>");
          WriteLine("</tr>");
        }
      }
      else
      {
        // Each incoming parameter is shown again as a pre-filled row, HTML-encoded, so the user
        // can edit it and resubmit.
        for (int i = 0; i < query.Count; i++)
        {
          string key = query.GetKey(i);
          string val = query.Get(i);
          WriteLine("<tr valign=\"top\">");
          WriteLine(string.Format("<td><input name=\"__paramName__\" type=\"text\" size=\"20\" value=\"{0}\" /></td>", RestUtils.EncodeHtml(key)));
          WriteLine(string.Format("<td><textarea name=\"__paramValue__\" rows=\"3\" cols=\"50\">{0}</textarea></td>", RestUtils.EncodeHtml(val)));
          WriteLine("</tr>");
        }
      }

      WriteLine("<tr>");
      WriteLine("<td colspan=\"2\">");

      //*** If its not POST only - Write GET button ***
      if (!handler.IsPostOnly())
        WriteLine(string.Format(@"<input type=""button"" value=""{0} (GET)"" onclick=""submitForm('get');"" />", HttpUtility.HtmlEncode(handler.SOEOperation)));

      //*** Write POST button ***
      WriteLine(string.Format(@"<input type=""button"" value=""{0} (POST)"" onclick=""submitForm('post');"" />", HttpUtility.HtmlEncode(handler.SOEOperation)));
      WriteLine("</td>");
      WriteLine("</tr>");

      WriteLine("</table>");
    }

    private void WriteForm(Operation op)
    {
      if (op == null)
        Errors.Add(@"Invalid Operation");

      // A post-only operation gets a form that posts; otherwise the form uses the browser's
      // default method.
      if (op.IsPostOnly)
        WriteLine("<form method='post'>");
      else
        WriteLine("<form>");

      WriteLine(@"<table style=""border:1px solid #000000;"">");

      foreach (string param in op.Parameters)
      {
        // "f" is skipped here because the format is chosen from the select list built below.
        if (string.Compare(param, "f", true) != 0)
        {
          WriteLine("<tr valign=\"top\">");
          WriteLine(string.Format("<td>{0}: </td>", param));
          Write(string.Format("<td><textarea name=\"{0}\" rows=\"10\" cols=\"50\">", param));
          // Textareas are pre-filled only from the query string, so values from a POST body are
          // not shown again.
          Write(HttpUtility.HtmlEncode(handler.Context.Request.QueryString[param]));
          WriteLine("</textarea></td>");
          WriteLine("</tr>");
        }
      }

      WriteLine("<tr>");
      WriteLine(string.Format("<td>{0}</td>", GetString("Rest_FormatLabel")));
      WriteLine("<td>");
      WriteLine(@"<select name=""f"">");

      bool selected;
      foreach (string format in op.Formats)
      {
        selected = (handler.OutputFormat == format);
        // "json" is offered with the value pjson, and an option is marked selected when it equals
        // the handler's output format. For example, format json with output json gives <option
        // value="pjson" selected='true'>json</option>.
        WriteLine(string.Format(@"<option value=""{0}""{1}>{2}</option>", format == "json" ? "pjson" : format, selected ? " selected='true'" : "", format));
      }

      WriteLine("</select></td>");
      WriteLine("</tr>");
      WriteLine(string.Format(@"<tr><td colspan=""2""><input type=""submit"" value=""{0}"" /></td></tr>", op.OperationName));

      WriteLine("</table>");

      WriteLine("</form>");
    }

    /// <summary>
    /// Built on first read and kept in header. With requested resources, it uses the last resource
    /// and its id, as in "find (layers: 2)", or just the resource name when the id is empty.
    /// Without resources, it is the SOE name, or "find (SOEName)" when an operation was requested.
    /// </summary>
    protected override string Header
    {
      get
      {
        if (string.IsNullOrEmpty(this.header))
        {
          Dictionary<string, string> resources = handler.RequestedResourceInfo;
          string resourceName = "";
          string resourceID = "";

          if (resources != null && resources.Count > 0)
          {
            resourceName = resources.Keys.Last();
            resourceID = resources.Values.Last();
            string opName;
            if (string.IsNullOrEmpty(handler.SOEOperation))
              opName = handler.SOEName;
            else
              opName = handler.SOEOperation;

            if (string.IsNullOrEmpty(resourceID))
              header = string.Format("{0} ({1})", opName, resourceName);
            else
              header = string.Format("{0} ({1}: {2})", opName, resourceName, resourceID);
          }
          else if (string.IsNullOrEmpty(handler.SOEOperation))
            header = handler.SOEName;
          else
            header = string.Format("{0} ({1})", handler.SOEOperation, handler.SOEName);
        }
        return header;
      }
    }

    protected override string Title
    {
      get { return Header; }
    }

    private string header;
  }
}
