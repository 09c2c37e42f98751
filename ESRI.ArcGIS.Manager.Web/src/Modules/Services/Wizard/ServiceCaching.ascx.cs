/*
 * Supplies tiling scheme data to the caching step's client script, loaded either from a tiling
 * scheme XML file picked in a share browser or from an existing map service cache.
 * CreateChildControls builds that browser inside the XML file dialog panel. Its ResourcePicked
 * handler, the data source discovery ServicePicked handler and the projection check button can
 * each reply by adding a JavaScript callback result that calls a client function. On the first
 * request, Page_PreRender registers a startup script that passes client IDs, localized texts and a
 * help URL to global variables.
 */
using System;
using System.Collections.Generic;
using System.Web.Script.Serialization;
using System.Web.UI;
using ESRI.ArcGIS.ADF.Web.DataSources;
using ESRI.ArcGIS.Manager.Framework;
using ESRI.ArcGIS.Manager.Framework.Controls;
using ESRI.ArcGIS.Manager.ServerManager;
using ESRI.ArcGIS.Manager.ServerManager.Controls.Browsers;
using Resources;

public partial class Modules_Services_Wizard_ServiceCaching : System.Web.UI.UserControl
{
    /// <summary>
    /// This is built in CreateChildControls and read by Page_PreRender for its ClientID, so child
    /// controls must exist before prerender.
    /// </summary>
    private ShareBrowser shareBrowser = null;

    /// <summary>
    /// Kept in session so that the service type chosen earlier in the wizard survives between
    /// requests.
    /// </summary>
    private string ServiceType
    {
        get { return Session["ServiceWizardServiceType"] as string; }
        set { Session["ServiceWizardServiceType"] = value; }
    }

    protected override void CreateChildControls()
    {
        base.CreateChildControls();
        // Clearing first keeps the panel from holding more than one browser if child controls are
        // created again.
        TilingSchemeXmlFileDialog.Controls.Clear();

        shareBrowser = new ShareBrowser();
        shareBrowser.ID = "shareBrowser";
        shareBrowser.BrowsableFileExtensions = new string[] { ".xml" };
        shareBrowser.ShareHostName = ServerManagerFactory.GetSOMServerHost();
        shareBrowser.ServiceType = ServiceType;
        // Event handlers are not kept across requests, so the subscription is repeated each time
        // the browser is rebuilt.
        shareBrowser.ResourcePicked += new FileBrowser.OnResourcePicked(shareBrowser_ResourcePicked);
        TilingSchemeXmlFileDialog.Controls.Add(shareBrowser);
    }

    private void shareBrowser_ResourcePicked(CompositeControl sender, BrowserItem item)
    {
        string xmlFilePath = item.ItemValue;
        IMapServicesCacheManager cacheManager = ServerManagerFactory.GetMapServicesCacheManager();
        // The picked item's value is used as the file path, and a null result adds no callback
        // result, so the client gets no load call.
        ITilingSchemeInfo tilingScheme = cacheManager.GetTilingSchemeInfoFromXmlFile(xmlFilePath);
        if (tilingScheme != null)
        {
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            string json = serializer.Serialize(tilingScheme);
            // The JSON is inserted unquoted, so the client function receives an object.
            string script = string.Format("TilingSchemeFromXmlFileOnLoad({0});", json);
            sender.CallbackResults.Add(CallbackResult.CreateJavaScript(script));
        }
    }

    protected void Page_PreRender(object sender, EventArgs e)
    {
        // The client variables are sent only on the first request.
        if (IsPostBack)
            return;

        Dictionary<string, string> helpTopics = HelpTopicMappings.Instance;
        string localCacheDirHelpUrl = string.Empty;
        if (helpTopics.ContainsKey("Help_local_cache_directories"))
        {
            localCacheDirHelpUrl = helpTopics["Help_local_cache_directories"];
            // With ApplicationPath /Manager and a mapped topic x.htm, the URL becomes
            // /Manager/Help/index.html#x.htm, and without the mapping it stays empty.
            localCacheDirHelpUrl = Request.ApplicationPath + "/Help/index.html#" + localCacheDirHelpUrl;
        }

        string scriptFormat =
            "\r\n" +
            "g_btnSuggestScaleValuesClientID = '{0}';\r\n" +
            "g_btnSuggestClientID = '{1}';\r\n" +
            "g_btnLaunchTilingSchemeWindowClientID = '{2}';\r\n" +
            "g_btnAdvancedOptionsLaunchWindowClientID = '{3}';\r\n" +
            "g_btnDeleteScaleClientID = '{4}';\r\n" +
            "g_lstTilingSchemeOptionsClientID = '{5}';\r\n" +
            "g_btnCheckProjectionForWellKnownTilingSchemeClientID = '{6}';\r\n" +
            "shareBrowserComponentID = '{7}';\r\n" +
            "shareBrowserModalExtenderID = '{8}';\r\n" +
            "r_TilesFromExistingCache = '{9}';\r\n" +
            "r_TilesFromCacheBeingDefined = '{10}';\r\n" +
            "r_NoScaleSpecified = '{11}';\r\n" +
            "r_StorageFormatExploded = '{12}';\r\n" +
            "r_StorageFormatCompact = '{13}';\r\n" +
            "r_TimeImageFormatMixed = '{14}';\r\n" +
            "g_UseLocalCacheDirHelpUrl = '{15}';\r\n";

        // Sixteen values appear in placeholder order, from {0} to {15}.
        object[] values = new object[]
        {
            btnSuggestScaleValues.ClientID,
            btnShowSuggestPanel.ClientID,
            btnLaunchTilingSchemeWindow.ClientID,
            btnAdvancedOptionsLaunchWindow.ClientID,
            btnDeleteScaleValue.ClientID,
            lstTilingSchemeOptions.ClientID,
            btnCheckProjectionForWellKnownTilingScheme.ClientID,
            shareBrowser.ClientID,
            shareBrowserModalExtender.ClientID,
            ManagerResources.UsingTilesFromExistingCache,
            ManagerResources.UsingTilesFromCacheBeingDefined,
            ManagerResources.NoScaleSpecified,
            ManagerResources.StorageFormatExploded,
            ManagerResources.StorageFormatCompact,
            ManagerResources.MIXED,
            localCacheDirHelpUrl
        };

        string script = string.Format(scriptFormat, values);
        ScriptManager.RegisterStartupScript(this, GetType(), "startup", script, true);
    }

    /// <summary>
    /// Returns nothing when there is no resource info or service name. Otherwise it sends the
    /// client the service's tiling scheme, whether the service is cached, and a message.
    /// </summary>
    protected void dataSourceDiscovery_ServicePicked(CompositeControl sender, ResourceInfo rsInfo, string resourceName, DataSourceInfo dsInfo)
    {
        if (rsInfo == null)
            return;

        string serviceName = GetServiceNameFromResourceDefinition(rsInfo.ResourceDefinition);
        if (string.IsNullOrEmpty(serviceName))
            return;

        // This starts as a default scheme and is serialized unchanged when the service proves to
        // be uncached.
        ITilingSchemeInfo tilingScheme = new TilingSchemeInfo();
        bool isCached;
        using (ESRI.ArcGIS.ADF.ArcGISServer.MapServerProxy mapServer = ESRI.ArcGIS.ADF.ArcGISServer.MapServerProxy.Create(dsInfo.DataSourceDefinition, serviceName, dsInfo.Identity))
        {
            ESRI.ArcGIS.ADF.ArcGISServer.TileCacheInfo tileCacheInfo = null;
            ESRI.ArcGIS.ADF.ArcGISServer.TileImageInfo tileImageInfo = null;
            ESRI.ArcGIS.ADF.ArcGISServer.CacheStorageInfo cacheStorageInfo = null;
            string mapName = mapServer.GetDefaultMapName();
            // Any exception from the tile cache or tile image request marks the service as
            // uncached. A failure reading only the storage info is swallowed, which leaves
            // cacheStorageInfo null.
            isCached = true;
            try
            {
                tileCacheInfo = mapServer.GetTileCacheInfo(mapName);
                tileImageInfo = mapServer.GetTileImageInfo(mapName);
                try
                {
                    cacheStorageInfo = mapServer.GetCacheStorageInfo(mapName);
                }
                catch
                {
                }
            }
            catch (Exception)
            {
                isCached = false;
            }

            if (isCached)
            {
                tilingScheme.HasSingleFusedMapCache = true;
                tilingScheme.ScaleLevels = new List<double>();
                // Scale levels keep the order of the service's levels of detail.
                foreach (ESRI.ArcGIS.ADF.ArcGISServer.LODInfo lodInfo in tileCacheInfo.LODInfos)
                {
                    tilingScheme.ScaleLevels.Add(lodInfo.Scale);
                }

                ESRI.ArcGIS.ADF.ArcGISServer.PointN tileOrigin = tileCacheInfo.TileOrigin as ESRI.ArcGIS.ADF.ArcGISServer.PointN;
                tilingScheme.TileCacheInfo.Dpi = tileCacheInfo.DPI;
                tilingScheme.TileCacheInfo.TileCols = tileCacheInfo.TileCols;
                tilingScheme.TileCacheInfo.TileOriginX = tileOrigin.X;
                tilingScheme.TileCacheInfo.TileOriginY = tileOrigin.Y;
                tilingScheme.TileCacheInfo.TileRows = tileCacheInfo.TileRows;
                tilingScheme.TileImageInfo.CompressionQuality = tileImageInfo.CompressionQuality;
                tilingScheme.TileImageInfo.ImageFormat = tileImageInfo.CacheTileFormat;
                // The comparison ignores case, so True or TRUE gives true and any other text gives
                // false.
                tilingScheme.TileImageInfo.IsAntiAliased = string.Compare(tileImageInfo.Antialiasing, "true", true) == 0;
                // Without storage info, the scheme keeps its default storage format and packet
                // size.
                if (cacheStorageInfo != null)
                {
                    tilingScheme.CacheStorageInfo.StorageFormat = (int)cacheStorageInfo.StorageFormat;
                    tilingScheme.CacheStorageInfo.PacketSize = cacheStorageInfo.PacketSize;
                }
            }
        }

        JavaScriptSerializer serializer = new JavaScriptSerializer();
        string json = serializer.Serialize(tilingScheme);
        string isCachedText = isCached ? "true" : "false";
        // The message is empty for a cached service and otherwise holds the localized not-cached
        // text, passed in single quotes as the third argument.
        string message = isCached ? string.Empty : ManagerResources.ServiceNotBeenCached;
        string script = string.Format("TilingSchemeFromMapServiceOnLoad({0},{1},'{2}');", json, isCachedText, message);
        sender.CallbackResults.Add(CallbackResult.CreateJavaScript(script));
    }

    /// <summary>
    /// Returns the text after the first @. For example, Layers@Roads gives Roads, a@b@c gives b,
    /// and text with no @ or ending in @ gives an empty string.
    /// </summary>
    private string GetServiceNameFromResourceDefinition(string resourceDef)
    {
        string serviceName = string.Empty;
        if (!string.IsNullOrEmpty(resourceDef))
        {
            string[] parts = resourceDef.Split(new char[] { '@' });
            if (parts.Length > 1)
            {
                serviceName = parts[1];
            }
        }
        return serviceName;
    }

    protected void CheckProjectionForWellKnownTilingScheme(object sender, EventArgs e)
    {
        CallbackButton button = sender as CallbackButton;
        string serviceName = button.CallbackArguments["serviceName"];
        string schemeType = button.CallbackArguments["schemeType"];
        // The boolean becomes the bare literal true or false in the script.
        string isValid = HasValidProjection(serviceName, schemeType) ? "true" : "false";
        JavaScriptSerializer serializer = new JavaScriptSerializer();
        // Serializing turns schemeType into a quoted JavaScript string literal for the second
        // argument.
        string schemeTypeLiteral = serializer.Serialize(schemeType);
        string script = string.Format("WellKnownTilingScheme_OnValidate({0},{1},'{2}');", isValid, schemeTypeLiteral, ManagerResources.WrongProjection);
        button.CallbackResults.Add(CallbackResult.CreateJavaScript(script));
    }

    private bool HasValidProjection(string serviceName, string schemeType)
    {
        // An empty service name returns false without asking the cache manager.
        if (string.IsNullOrEmpty(serviceName))
            return false;

        IMapServicesCacheManager cacheManager = ServerManagerFactory.GetMapServicesCacheManager();
        return cacheManager.HasValidProjection(serviceName, schemeType);
    }
}
