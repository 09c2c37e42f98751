<%@ Control Language="C#" Inherits="Modules_Services_Wizard_ServiceCaching" %>
<%@ Register TagPrefix="uc" TagName="ArcGISDataSourceDiscovery" Src="~/Modules/Services/UserControls/ArcGISDataSourceDiscovery.ascx" %>
<mgr:CallbackButton style="display:none" ID="btnCheckProjectionForWellKnownTilingScheme" runat="server" Text="Check Projection For Well Known Tiling Scheme" OnClick="CheckProjectionForWellKnownTilingScheme" />
<div><label><input type="checkbox" id="chkIsCached" /> Cached</label> <span id="cachingMessage"></span></div>
<pre id="cachingScheme"></pre>
<div>Levels <input type="text" id="txtCacheNumLevels" value="4" size="3" /> <input type="button" value="Suggest" onclick="ServiceCaching.Suggest()" /> <input type="button" value="Check the online tiling scheme" onclick="ServiceCaching.CheckWellKnownScheme()" /></div>
<uc:ArcGISDataSourceDiscovery ID="dataSourceDiscovery" runat="server" OnServicePicked="dataSourceDiscovery_ServicePicked" />
<asp:Label ID="Label7" runat="server" />
<asp:Label ID="Label12" runat="server" />
<asp:Button ID="btnOk" runat="server" Text="Ok" />
<asp:Button ID="btnCancel" runat="server" Text="Cancel" />
<asp:Panel ID="SuggestScalesPanel" runat="server"></asp:Panel>
<ajaxToolkit:ModalPopupExtender ID="SuggestScalesPopupExtender" runat="server" TargetControlID="btnCancel" PopupControlID="SuggestScalesPanel" />
<asp:Label ID="Label9" runat="server" />
<asp:Label ID="Label5" runat="server" />
<asp:DropDownList ID="lstTilingSchemeOptions" runat="server" />
<asp:Button ID="btnTilingSchemeOk" runat="server" Text="Tiling Scheme Ok" />
<asp:Button ID="btnTilingSchemeCancel" runat="server" Text="Tiling Scheme Cancel" />
<asp:Panel ID="tilingSchemeOptions" runat="server"></asp:Panel>
<ajaxToolkit:ModalPopupExtender ID="TilingSchemeOptionsPopup" runat="server" TargetControlID="btnTilingSchemeCancel" PopupControlID="tilingSchemeOptions" />
<asp:Label ID="Label6" runat="server" />
<asp:Label ID="Label10" runat="server" />
<asp:Label ID="Label11" runat="server" />
<asp:Label ID="Label13" runat="server" />
<asp:Label ID="Label14" runat="server" />
<asp:Button ID="btnCachingAdvancedOptionsOk" runat="server" Text="Caching Advanced Options Ok" />
<asp:Button ID="btnCachingAdvancedOptionsCancel" runat="server" Text="Caching Advanced Options Cancel" />
<asp:Panel ID="CachingAdvancedOptions" runat="server"></asp:Panel>
<ajaxToolkit:ModalPopupExtender ID="CachingAdvancedOptionsPopup" runat="server" TargetControlID="btnCachingAdvancedOptionsCancel" PopupControlID="CachingAdvancedOptions" />
<asp:Button ID="btnLaunchTilingSchemeXmlDialog" runat="server" Text="Launch Tiling Scheme Xml Dialog" />
<asp:Panel ID="TilingSchemeXmlFileDialog" runat="server"></asp:Panel>
<ajaxToolkit:ModalPopupExtender ID="shareBrowserModalExtender" runat="server" TargetControlID="btnLaunchTilingSchemeXmlDialog" PopupControlID="TilingSchemeXmlFileDialog" />
<asp:Label ID="Label1" runat="server" />
<asp:Label ID="Label51" runat="server" />
<asp:Label ID="lblUsingCacheFrom" runat="server" />
<asp:Label ID="Label15" runat="server" />
<asp:Button ID="btnLoadTilingScheme" runat="server" Text="Load Tiling Scheme" />
<asp:Button ID="btnLaunchTilingSchemeWindow" runat="server" Text="Launch Tiling Scheme Window" />
<asp:Label ID="Label54" runat="server" />
<asp:Label ID="Label55" runat="server" />
<asp:Label ID="Label56" runat="server" />
<asp:Label ID="Label53" runat="server" />
<asp:Button ID="btnAddScaleValue" runat="server" Text="Add Scale Value" />
<asp:Button ID="btnDeleteScaleValue" runat="server" Text="Delete Scale Value" />
<asp:Button ID="btnSuggestScaleValues" runat="server" Text="Suggest Scale Values" />
<asp:Button ID="btnShowSuggestPanel" runat="server" Text="Show Suggest Panel" />
<asp:Label ID="Label57" runat="server" />
<asp:Label ID="Label2" runat="server" />
<asp:Label ID="Label3" runat="server" />
<asp:Label ID="Label58" runat="server" />
<asp:Label ID="Label59" runat="server" />
<asp:Label ID="Label60" runat="server" />
<asp:Label ID="Label61" runat="server" />
<asp:Label ID="Label62" runat="server" />
<asp:Label ID="Label63" runat="server" />
<asp:Label ID="Label64" runat="server" />
<asp:Label ID="Label65" runat="server" />
<asp:Label ID="Label66" runat="server" />
<asp:Button ID="btnAdvancedOptions" runat="server" Text="Advanced Options" />
<asp:Button ID="btnAdvancedOptionsLaunchWindow" runat="server" Text="Advanced Options Launch Window" />
<asp:Label ID="Label67" runat="server" />
<asp:Label ID="Label68" runat="server" />
<asp:Label ID="lblWarningLocalCacheDir" runat="server" />
<asp:Label ID="Lable70" runat="server" />
<asp:Label ID="Label4" runat="server" />
