/*
 * Renders an HTML form for generating KML from a map service, only when the service lists the
 * KmlServer extension; otherwise the body is empty. The page head carries a setLayers script. On
 * submit, the script packs the checked layer boxes into the hidden layers field. The checkbox
 * names written by RenderLayers and the script's prefix must therefore stay in step.
 */
using System;
using System.Collections.Generic;
using ESRI.ArcGIS.ADF.ArcGISServer;

namespace ESRI.ArcGIS.REST.MapServer
{
  internal class GenerateKmlHtmlFormatter : HtmlFormatter
  {
    private GenerateKmlRequestHandler handler;

    public GenerateKmlHtmlFormatter(GenerateKmlRequestHandler handler) : base(handler)
    {
      this.handler = handler;
    }

    protected override void WriteHead()
    {
      base.WriteHead();
      WriteLine("<script type=\"text/javascript\">");
      WriteLine("<!--");
      WriteLine("function setLayers(frm) {");
      WriteLine("var lstr = \"\";");
      WriteLine("var prefix = \"l:\";");
      WriteLine("for(var i = 0; i < frm.elements.length; i++) {");
      WriteLine("  var elem = frm.elements[i];");
      // The pattern is "^l:."; an element counts when it is checked and its name is "l:" followed
      // by at least one more character.
      WriteLine("  if(elem.name.search(\"^\" + prefix + \".\") >= 0 && elem.checked) {");
      WriteLine("    lstr += elem.name.substring(prefix.length) + \",\";");
      WriteLine("  }");
      WriteLine("}");
      // Joins the IDs with commas, or sends "-1" when nothing is checked; checking l:0 and l:3
      // gives "0,3".
      WriteLine("lstr = lstr.length > 0 ? lstr.substring(0,lstr.length - 1) : \"-1\";");
      WriteLine("frm.elements[\"layers\"].value = lstr;");
      WriteLine("}");
      WriteLine("//-->");
      WriteLine("</script>");
    }

    protected override void WriteBreadcrumbs()
    {
      BreadcrumbWriter.WriteMapServerBreadcrumbs(handler);
    }

    protected override string Header
    {
      get 
      { 
        return string.Format(GetString("Rest_GenerateKmlMapName"),
          handler.MapServiceName);
      }
    }

    protected override void WriteBody()
    {
      if(!handler.MapServiceInfo.Extensions.Contains("KmlServer"))
      {
        return;
      }

      WriteForm();
    }

    private void WriteForm()
    {
      WriteLine("<form onsubmit=\"setLayers(this);\">");
      WriteLine("<table style=\"border:1px solid #000000;\">");
      WriteLine("<tr>");
      WriteLine(string.Format("<td>{0}</td>", 
        GetString("Rest_DocNameLabel")));
      WriteLine(string.Format("<td><input type=\"text\" name=\"{0}\" value=\"\" /></td>", 
        "docName"));      
      WriteLine("</tr>");

      WriteLine("<tr valign=\"top\">");
      WriteLine(string.Format("<td>{0}</td>", 
        GetString("Rest_LayersLabel")));
      WriteLine("<td>");
      RenderLayers(handler.LayerNodes, true);
      // Left empty here; the script fills it at submit from the checkboxes rendered just above.
      WriteLine(string.Format("<input type=\"hidden\" name=\"{0}\" value=\"\" />", 
        "layers"));
      WriteLine("</td>");
      WriteLine("</tr>");

      WriteLine("<tr valign=\"top\">");
      WriteLine(string.Format("<td>{0}</td>", 
        GetString("Rest_LayerOptionsLabel")));
      WriteLine("<td>");
      // The three radios share the layerOptions name, so one value is sent; "composite" is
      // preselected.
      WriteBreakingLine(string.Format("<input type=\"radio\" name=\"{0}\" value=\"composite\" checked='true'/> {1}", 
        "layerOptions",
        GetString("Rest_SingleCompositeImage")));
      WriteBreakingLine(string.Format("<input type=\"radio\" name=\"{0}\" value=\"separateImage\"/> {1}", 
        "layerOptions", 
        GetString("Rest_SeparateImages")));
      WriteBreakingLine(string.Format("<input type=\"radio\" name=\"{0}\" value=\"nonComposite\"/> {1}",
        "layerOptions", 
        GetString("Rest_VectorsAndRasters")));
      WriteLine("</td>");
      WriteLine("</tr>");

      WriteLine("<tr><td colspan=\"2\" align=\"left\">");
      WriteLine(string.Format("<input type=\"submit\" value=\"{0}\" /></td></tr>", 
        GetString("Rest_GenerateKml")));
      WriteLine("</table>");
      WriteLine("</form>");
    }

    /// <summary>
    /// Recursive, and an empty list writes nothing at all. Only the top-level list drops margin and
    /// padding. Each checkbox is named "l:" plus the layer ID, which the script strips back off.
    /// </summary>
    private void RenderLayers(List<LayerNode> list, bool first)
    {
      if(list.Count > 0)
      {
        if(first)
        {
          WriteLine("<ul style=\"margin:0px;padding:0px;\">");
        } 
        else 
        {
          WriteLine("<ul>");
        }
        foreach(LayerNode ln in list)
        {
          WriteBreakingLine(string.Format("<input type=\"checkbox\" name=\"l:{0}\" /> {1} ({2})", 
            ln.LayerID, ln.MapLayerInfo.Name, ln.LayerID));
          RenderLayers(ln.Children, false);
        }
        WriteLine("</ul>");
      }
    }
  }
}
