using System;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using ESRI.ArcGIS.ADF.Web.DataSources;
using ESRI.ArcGIS.Manager.Framework.Controls;
using ESRI.ArcGIS.Manager.ServerManager;

/// <summary>
/// The user control that finds map services to take settings from: it lists the map services of
/// the GIS server the user has logged on to, and picking one (a callback with action=pick and the
/// service's name) raises ServicePicked with the service as a resource ("host@name") of the server
/// as a data source. Its markup needs no content: &lt;%@ Control Inherits="ArcGISDataSourceDiscovery" %&gt;.
/// </summary>
public class ArcGISDataSourceDiscovery : UserControl
{
    public delegate void ServicePickedEventHandler(CompositeControl sender, ResourceInfo rsInfo, string resourceName, DataSourceInfo dsInfo);

    public event ServicePickedEventHandler ServicePicked;

    private DiscoveryList list;

    protected override void CreateChildControls()
    {
        base.CreateChildControls();
        list = new DiscoveryList(this);
        list.ID = "services";
        Controls.Add(list);
    }

    protected override void OnInit(EventArgs e)
    {
        base.OnInit(e);
        EnsureChildControls();
    }

    private void OnServicePicked(CompositeControl sender, string serviceName)
    {
        string host = ServerManagerFactory.GetSOMServerHost();
        ServicePickedEventHandler handler = ServicePicked;
        if (handler != null)
            handler(sender, new ResourceInfo(serviceName, host + "@" + serviceName), serviceName, new DataSourceInfo(host, null, host));
    }

    /// <summary>
    /// The list of map services, answering the picks.
    /// </summary>
    private class DiscoveryList : CompositeControl
    {
        private readonly ArcGISDataSourceDiscovery owner;

        public DiscoveryList(ArcGISDataSourceDiscovery owner)
        {
            this.owner = owner;
        }

        protected override HtmlTextWriterTag TagKey
        {
            get { return HtmlTextWriterTag.Div; }
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            StringBuilder html = new StringBuilder("<ul class=\"browser-list\">");
            foreach (IServiceInfo service in ServerManagerFactory.GetServicesManager().GetServices(null, "MapServer").OrderBy(s => s.Name, StringComparer.OrdinalIgnoreCase))
            {
                html.AppendFormat("<li><a href=\"#\" onclick=\"{0}\">{1}</a></li>",
                    HttpUtility.HtmlAttributeEncode(string.Format("CallbackButton.Invoke('{0}', {{ action: 'pick', service: '{1}' }}); return false;", ClientID, HttpUtility.JavaScriptStringEncode(service.Name))),
                    HttpUtility.HtmlEncode(service.Name));
            }
            html.Append("</ul>");
            writer.Write(html.ToString());
        }

        protected override void OnCallback()
        {
            if (CallbackArguments["action"] == "pick" && !string.IsNullOrEmpty(CallbackArguments["service"]))
                owner.OnServicePicked(this, CallbackArguments["service"]);
        }
    }
}
