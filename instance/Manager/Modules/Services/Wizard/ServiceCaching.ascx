<%@ Control Language="C#" Inherits="Modules_Services_Wizard_ServiceCaching" %>
<%@ Register TagPrefix="uc" TagName="ArcGISDataSourceDiscovery" Src="~/Modules/Services/UserControls/ArcGISDataSourceDiscovery.ascx" %>
<mgr:CallbackButton style="display:none" ID="btnCheckProjectionForWellKnownTilingScheme" runat="server" Text="Check Projection For Well Known Tiling Scheme" OnClick="CheckProjectionForWellKnownTilingScheme" />
<%-- The server's cache directory, which a service's cache folder lies in (Save writes the scheme there). --%>
<% ESRI.ArcGIS.Manager.ServerManager.IDirectoryInfo[] cacheDirectories = ESRI.ArcGIS.Manager.ServerManager.ServerManagerFactory.GetDirectoryManager().GetDirectories(ESRI.ArcGIS.Manager.ServerManager.DirectoryTypeEnum.CacheDirectory); %>
<input type="hidden" id="hidServerCacheDir" value="<%= cacheDirectories.Length > 0 ? HttpUtility.HtmlAttributeEncode(cacheDirectories[0].Path) : "" %>" />
<div class="wizard-step">
<div><input type="checkbox" id="chkIsCached" /><label for="chkIsCached">Cached</label> <span id="cachingMessage" class="error"></span></div>
<fieldset><legend><asp:Label ID="Label1" runat="server" Text="Tiling scheme" /></legend>
<div><asp:Label ID="lblUsingCacheFrom" runat="server" ClientIDMode="Static" /> <asp:Button ID="btnLoadTilingScheme" runat="server" Text="Load tiling scheme..." UseSubmitBehavior="false" OnClientClick="ServiceCaching.ShowOptions();return false;" /></div>
<table>
<tr><td><asp:Label ID="Label54" runat="server" Text="Tile origin:" /></td><td><span id="cachingOrigin"></span></td></tr>
<tr><td><asp:Label ID="Label55" runat="server" Text="Tile size:" /></td><td><span id="cachingTileSize"></span></td></tr>
<tr><td><asp:Label ID="Label56" runat="server" Text="Image format:" /></td><td><span id="cachingImageFormat"></span></td></tr>
<tr><td><asp:Label ID="Label53" runat="server" Text="Storage:" /></td><td><span id="cachingStorage"></span></td></tr>
<tr><td><asp:Label ID="Label57" runat="server" Text="Scales:" /></td><td><select id="lstScales" multiple="multiple" size="8" style="min-width:200px" onchange="ServiceCaching.EnableDelete()"></select> <span id="cachingNoScale"></span></td></tr>
<tr><td><asp:Label ID="Label2" runat="server" Text="Add scale 1:" /></td><td><input type="text" id="txtNewScale" size="12" /> <asp:Button ID="btnAddScaleValue" runat="server" Text="Add" UseSubmitBehavior="false" OnClientClick="ServiceCaching.AddScale();return false;" /> <asp:Button ID="btnDeleteScaleValue" runat="server" Text="Delete" UseSubmitBehavior="false" OnClientClick="ServiceCaching.DeleteScales();return false;" /> <asp:Button ID="btnSuggestScaleValues" runat="server" Text="Suggest..." UseSubmitBehavior="false" OnClientClick="ServiceCaching.ShowSuggest();return false;" /></td></tr>
</table>
<asp:Button ID="btnAdvancedOptions" runat="server" Text="Advanced options..." UseSubmitBehavior="false" OnClientClick="ServiceCaching.ShowAdvanced();return false;" />
</fieldset>
</div>

<%-- The dialogs, each opened through its hidden target button. --%>
<asp:Button ID="btnLaunchTilingSchemeWindow" runat="server" Text="Launch Tiling Scheme Window" style="display:none" />
<asp:Panel ID="tilingSchemeOptions" runat="server" CssClass="dialog" style="display:none;max-width:480px">
<div class="dialog-title"><asp:Label ID="Label15" runat="server" Text="Load a tiling scheme" /></div>
<div><asp:Label ID="Label5" runat="server" Text="From:" /> <asp:DropDownList ID="lstTilingSchemeOptions" runat="server" onchange="ServiceCaching.OnSchemeOptionChanged()">
<asp:ListItem Value="MapService" Text="An existing cached map service" />
<asp:ListItem Value="XmlFile" Text="A tiling scheme file" />
<asp:ListItem Value="AGOL_VE_GM" Text="The online web map scheme (Web Mercator)" />
</asp:DropDownList></div>
<div id="schemeFromMapService"><asp:Label ID="Label9" runat="server" Text="Pick a cached map service:" />
<uc:ArcGISDataSourceDiscovery ID="dataSourceDiscovery" runat="server" OnServicePicked="dataSourceDiscovery_ServicePicked" /></div>
<div id="schemeFromXmlFile" style="display:none"><asp:Label ID="Label6" runat="server" Text="A tiling scheme file in the server's input directory:" /> <input type="button" id="btnBrowseTilingSchemeXml" value="Browse..." onclick="ServiceCaching.BrowseXmlFile()" /></div>
<div id="schemeOnline" style="display:none"><asp:Label ID="Label10" runat="server" Text="The origin at the top left of the Web Mercator world, 256 by 256 tiles at 96 dpi, 20 levels; the map must be in a Mercator projection." /></div>
<div id="schemeOptionsMessage" class="error"></div>
<div class="dialog-buttons"><asp:Button ID="btnTilingSchemeOk" runat="server" Text="OK" UseSubmitBehavior="false" OnClientClick="ServiceCaching.OnTilingSchemeOk();return false;" /> <asp:Button ID="btnTilingSchemeCancel" runat="server" Text="Cancel" UseSubmitBehavior="false" /></div>
</asp:Panel>
<ajaxToolkit:ModalPopupExtender ID="TilingSchemeOptionsPopup" runat="server" BehaviorID="TilingSchemeOptionsPopup" TargetControlID="btnLaunchTilingSchemeWindow" PopupControlID="tilingSchemeOptions" CancelControlID="btnTilingSchemeCancel" />

<asp:Button ID="btnLaunchTilingSchemeXmlDialog" runat="server" Text="Launch Tiling Scheme Xml Dialog" style="display:none" />
<asp:Panel ID="pnlTilingSchemeXmlFile" runat="server" CssClass="dialog" style="display:none">
<div class="dialog-title"><asp:Label ID="Label11" runat="server" Text="Choose a tiling scheme file" /></div>
<asp:Panel ID="TilingSchemeXmlFileDialog" runat="server"></asp:Panel>
<div class="dialog-buttons"><asp:Button ID="btnTilingSchemeXmlCancel" runat="server" Text="Cancel" UseSubmitBehavior="false" /></div>
</asp:Panel>
<ajaxToolkit:ModalPopupExtender ID="shareBrowserModalExtender" runat="server" TargetControlID="btnLaunchTilingSchemeXmlDialog" PopupControlID="pnlTilingSchemeXmlFile" CancelControlID="btnTilingSchemeXmlCancel" />

<asp:Button ID="btnShowSuggestPanel" runat="server" Text="Show Suggest Panel" style="display:none" />
<asp:Panel ID="SuggestScalesPanel" runat="server" CssClass="dialog" style="display:none">
<div class="dialog-title"><asp:Label ID="Label12" runat="server" Text="Suggest scales" /></div>
<table><tr><td><asp:Label ID="Label7" runat="server" Text="Number of levels:" /></td><td><input type="text" id="txtCacheNumLevels" value="4" size="3" /></td></tr></table>
<div class="dialog-buttons"><asp:Button ID="btnOk" runat="server" Text="OK" UseSubmitBehavior="false" /> <asp:Button ID="btnCancel" runat="server" Text="Cancel" UseSubmitBehavior="false" /></div>
</asp:Panel>
<ajaxToolkit:ModalPopupExtender ID="SuggestScalesPopupExtender" runat="server" TargetControlID="btnShowSuggestPanel" PopupControlID="SuggestScalesPanel" OkControlID="btnOk" OnOkScript="ServiceCaching.Suggest()" CancelControlID="btnCancel" />

<asp:Button ID="btnAdvancedOptionsLaunchWindow" runat="server" Text="Advanced Options Launch Window" style="display:none" />
<asp:Panel ID="CachingAdvancedOptions" runat="server" CssClass="dialog" style="display:none">
<div class="dialog-title"><asp:Label ID="Label13" runat="server" Text="Advanced caching options" /></div>
<table>
<tr><td><asp:Label ID="Label58" runat="server" Text="Tile origin X:" /></td><td><input type="text" id="txtTileOriginX" size="20" /></td></tr>
<tr><td><asp:Label ID="Label59" runat="server" Text="Tile origin Y:" /></td><td><input type="text" id="txtTileOriginY" size="20" /></td></tr>
<tr><td><asp:Label ID="Label60" runat="server" Text="Tile width (pixels):" /></td><td><input type="text" id="txtTileCols" size="5" /></td></tr>
<tr><td><asp:Label ID="Label61" runat="server" Text="Tile height (pixels):" /></td><td><input type="text" id="txtTileRows" size="5" /></td></tr>
<tr><td><asp:Label ID="Label62" runat="server" Text="DPI:" /></td><td><input type="text" id="txtDpi" size="5" /></td></tr>
<tr><td><asp:Label ID="Label63" runat="server" Text="Image format:" /></td><td><select id="ddlImageFormat"><option value="PNG">PNG</option><option value="PNG8">PNG8</option><option value="PNG24">PNG24</option><option value="PNG32">PNG32</option><option value="JPEG">JPEG</option><option value="MIXED">MIXED</option></select></td></tr>
<tr><td><asp:Label ID="Label64" runat="server" Text="Compression quality (JPEG, 0-100):" /></td><td><input type="text" id="txtCompressionQuality" size="5" /></td></tr>
<tr><td><asp:Label ID="Label67" runat="server" Text="Antialiasing:" /></td><td><input type="checkbox" id="chkAntialiasing" /></td></tr>
<tr><td><asp:Label ID="Label65" runat="server" Text="Storage format:" /></td><td><select id="ddlStorageFormat"><option value="0"></option><option value="1"></option></select></td></tr>
<tr><td><asp:Label ID="Label66" runat="server" Text="Packet size (compact, tiles per side):" /></td><td><input type="text" id="txtPacketSize" size="5" /></td></tr>
</table>
<div class="dialog-buttons"><asp:Button ID="btnCachingAdvancedOptionsOk" runat="server" Text="OK" UseSubmitBehavior="false" /> <asp:Button ID="btnCachingAdvancedOptionsCancel" runat="server" Text="Cancel" UseSubmitBehavior="false" /></div>
</asp:Panel>
<ajaxToolkit:ModalPopupExtender ID="CachingAdvancedOptionsPopup" runat="server" TargetControlID="btnAdvancedOptionsLaunchWindow" PopupControlID="CachingAdvancedOptions" OkControlID="btnCachingAdvancedOptionsOk" OnOkScript="ServiceCaching.AdvancedOk()" CancelControlID="btnCachingAdvancedOptionsCancel" />

<%-- Controls the code-behind declares that the tab has no use for. --%>
<div style="display:none">
<asp:Label ID="Label3" runat="server" /><asp:Label ID="Label4" runat="server" /><asp:Label ID="Label14" runat="server" /><asp:Label ID="Label51" runat="server" />
<asp:Label ID="Label68" runat="server" /><asp:Label ID="lblWarningLocalCacheDir" runat="server" /><asp:Label ID="Lable70" runat="server" />
</div>
