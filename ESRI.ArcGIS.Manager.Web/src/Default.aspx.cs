using System;
using System.Collections.Generic;
using System.Text;
using System.Web;
using System.Web.Script.Serialization;
using System.Xml.Linq;
using ESRI.ArcGIS.Manager.Framework;

/// <summary>
/// The Manager's shell (~/Default.aspx): the menu of ~/App_Data/Menu.xml, whose entries open their
/// pages in the content frame through the page's top.ManagerApplication.
/// </summary>
public class Manager_Default : System.Web.UI.Page
{
    /// <summary>
    /// The menu: a heading for each module and a link for each of its entries.
    /// </summary>
    protected string MenuHtml = string.Empty;

    /// <summary>
    /// The entries' pages by "module/item" for ManagerApplication.LoadPageForMenuItem.
    /// </summary>
    protected string MenuUrls = "{}";

    protected void Page_Load(object sender, EventArgs e)
    {
        StringBuilder html = new StringBuilder();
        Dictionary<string, string> urls = new Dictionary<string, string>();
        string module = null;
        // The modules' titles by id, from the same menu definition.
        Dictionary<string, string> titles = new Dictionary<string, string>();
        foreach (XElement element in XElement.Load(Server.MapPath(ManagerApplication.MenuFile)).Elements("Module"))
            titles[(string)element.Attribute("id")] = (string)element.Attribute("title");
        foreach (IManagerMenuItem item in ManagerApplication.MenuItems)
        {
            if (item.ModuleId != module)
            {
                module = item.ModuleId;
                html.AppendFormat("<h3>{0}</h3>", HttpUtility.HtmlEncode(titles[module]));
            }
            string key = item.ModuleId + "/" + item.Id;
            urls[key] = ResolveUrl(item.Url);
            string onclick = string.Format("ManagerApplication.LoadPageForMenuItem('{0}','{1}');return false;",
                HttpUtility.JavaScriptStringEncode(item.ModuleId), HttpUtility.JavaScriptStringEncode(item.Id));
            html.AppendFormat("<a href=\"{0}\" onclick=\"{1}\">{2}</a>", HttpUtility.HtmlAttributeEncode(urls[key]),
                HttpUtility.HtmlAttributeEncode(onclick), HttpUtility.HtmlEncode(item.Title));
        }
        MenuHtml = html.ToString();
        MenuUrls = new JavaScriptSerializer().Serialize(urls);
    }
}
