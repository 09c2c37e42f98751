/*
 * Before each render, collects the map, image or geodata services that have an enabled WMS, WFS or
 * WCS extension, adding one entry per matching extension. The list is serialized to JSON and sent
 * to OGCServicesUIManager in a startup script, together with the services root and a localized
 * word.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;
using Resources;
using ESRI.ArcGIS.Manager.ServerManager;
using ESRI.ArcGIS.Manager.Framework;

public partial class Modules_Services_ServiceInterfaces_OGCServices : ManagerWebPage
{
	private void Page_PreRender(object sender, EventArgs e)
	{
		// Get list of MapServices from the site.
		IServicesManager svcManager = ServerManagerFactory.GetServicesManager();
		IServiceInfo[] mapServices = svcManager.GetServices(null);
		List<OGCServiceInfo> lstOGCServices = new List<OGCServiceInfo>();

		foreach (IServiceInfo svcInfo in mapServices)
		{
			// Get only Map/Image/GeoData Services
			IMapServiceInfo mapSvcInfo = svcInfo as IMapServiceInfo;
			// A service is kept if it implements any one of the three service-info interfaces; the
			// casts serve only as type tests.
			bool isSvcPreferred = (mapSvcInfo != null);
			IImageServiceInfo imgSvcInfo = svcInfo as IImageServiceInfo;
			isSvcPreferred = isSvcPreferred || (imgSvcInfo != null);
			IGeoDataServiceInfo geodataSvcInfo = svcInfo as IGeoDataServiceInfo;
			isSvcPreferred = isSvcPreferred || (geodataSvcInfo != null);
			
			if (isSvcPreferred)
			{
				List<IExtensionInfo> extInfos = svcInfo.Extensions;
				// A single service can add up to three entries, one for each enabled OGC
				// extension.
				foreach (IExtensionInfo extInfo in extInfos)
				{
					if (extInfo.Enabled)
					{
						string svcName = svcInfo.Name;
						// The service type is lower-cased, while the extension type name is kept
						// as it is.
						string svcTyp = svcInfo.TypeName.ToLower();
						// String.Compare with no options is case-sensitive, so only exactly
						// matching extension type names are included.
						if (String.Compare(extInfo.TypeName, "WMSServer") == 0 ||
							String.Compare(extInfo.TypeName, "WFSServer") == 0 ||
							String.Compare(extInfo.TypeName, "WCSServer") == 0)
						{
							lstOGCServices.Add(new OGCServiceInfo(svcName, svcTyp, extInfo.TypeName));
						}
					}
				}
			}
		}

		System.Web.Script.Serialization.JavaScriptSerializer ser = new System.Web.Script.Serialization.JavaScriptSerializer();

		string jscript = string.Format(@"OGCServicesUIManager.Services = {0};
											OGCServicesUIManager.ServicesRoot = '{1}';
                                            OGCServicesUIManager.OfTextString = '{2}';
											", ser.Serialize(lstOGCServices), AGSInstanceUtil.GetServicesRoot(), ManagerResources.Of);
		// There is no postback check, so this script is registered on every request that reaches
		// PreRender.
		ScriptManager.RegisterStartupScript(Page, GetType(), "initial", jscript, true);
	}
}
