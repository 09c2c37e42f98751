<%@ Control Language="C#" Inherits="Services_UserControls_ServiceParameters" %>
<%@ Register TagPrefix="uc" TagName="SearchServiceParameters" Src="~/Modules/Services/Wizard/ParametersTabControls/SearchServiceParameters.ascx" %>
<%-- The Parameters step. A row shows for the service types in its data-types (ServiceParameters.js);
     an input with data-property edits that property of ServiceWizard.ServiceInfo.Properties. --%>
<asp:Label ID="Label1" runat="server" />
<asp:Label ID="Label2" runat="server" />
<asp:Label ID="lblResourceTip" runat="server" />
<asp:Label ID="Label41" runat="server" />
<asp:Label ID="Label42" runat="server" />
<asp:Label ID="Label43" runat="server" />
<asp:Label ID="Label45" runat="server" />
<asp:Label ID="Label46" runat="server" />
<asp:Label ID="Label47" runat="server" />
<asp:Label ID="Label48" runat="server" />
<asp:Label ID="Label44" runat="server" />
<asp:Label ID="Label3" runat="server" />
<asp:Label ID="Label5" runat="server" />
<asp:Label ID="lblDirectories" runat="server" />
<asp:Label ID="lblOpDirectory" runat="server" />
<asp:Label ID="lblOpVirtualDirectory" runat="server" />
<asp:Literal ID="litEmpty" runat="server" />
<div class="wizard-step"><table id="tblServiceParameters">
<tr data-types="MapServer GlobeServer GeoDataServer GPServer GeocodeServer ImageServer"><td><asp:Label ID="Label39" runat="server" Text="Resource (file path):" /></td><td><input type="text" id="txtResourcePath" size="60" onchange="ServiceParameters.OnResourceChanged();" /> <img id="imgBrowseResource" src="../../Framework/images/expand.gif" alt="Browse" title="Browse" class="lock-icon" onclick="ServiceWizard.ShowFileBrowserComponent();" /></td></tr>
<tr data-types="MapServer GeoDataServer GPServer"><td><asp:Label ID="Label40" runat="server" Text="Data frame:" /></td><td><select id="ddlDataFrame"></select> <asp:Button ID="btnChangeDataFrame" runat="server" Text="Read the data frames" OnClientClick="ServiceWizard.RetrieveDataFrames();return false;" UseSubmitBehavior="false" /></td></tr>
<tr data-types="GPServer"><td><label for="ddlJobsDirectory">Jobs directory:</label></td><td><select id="ddlJobsDirectory" data-property="JobsDirectory" data-directory="2" data-virtual="txtJobsVirtualDirectory"></select></td></tr>
<tr data-types="GPServer"><td><label for="txtJobsVirtualDirectory">Virtual jobs directory:</label></td><td><input type="text" id="txtJobsVirtualDirectory" size="40" data-property="JobsVirtualDirectory" /></td></tr>
<tr data-types="GPServer"><td><label for="ddlExecutionType">Execution type:</label></td><td><select id="ddlExecutionType" data-property="ExecutionType"><option value="Asynchronous">Asynchronous</option><option value="Synchronous">Synchronous</option></select></td></tr>
<tr data-types="MapServer GeoDataServer GPServer ImageServer"><td><asp:Label ID="lblOutputDirecotry" runat="server" Text="Output directory:" /></td><td><select id="ddlOutputDirectory" data-property="OutputDir" data-directory="0" data-virtual="txtVirtualOutputDirectory"></select></td></tr>
<tr data-types="MapServer GeoDataServer GPServer ImageServer"><td><asp:Label ID="lblVirtualDirectory" runat="server" Text="Virtual output directory:" /></td><td><input type="text" id="txtVirtualOutputDirectory" size="40" data-property="VirtualOutputDir" /></td></tr>
<tr data-types="MapServer GlobeServer"><td><asp:Label ID="blbCacheDir" runat="server" Text="Cache directory:" /></td><td><select id="ddlCacheDirectory" data-property="SOMCacheDir" data-directory="1"></select></td></tr>
<tr data-types="MapServer"><td><asp:Label ID="lblSupportedImgType" runat="server" Text="Image return types:" /></td><td><select id="ddlImageReturnTypes" data-property="SupportedImageReturnTypes"><option value="MIME"></option><option value="URL"></option></select></td></tr>
<tr data-types="MapServer"><td><label for="txtMaxBufferCount">Maximum buffer count:</label></td><td><input type="text" id="txtMaxBufferCount" size="8" data-property="MaxBufferCount" onkeydown="return ServiceWizard.OnKeyDownValidateDigit(event);" /></td></tr>
<tr data-types="MapServer GeoDataServer ImageServer" data-image="mosaic"><td><asp:Label ID="lblMaxRecordsPerRequest" runat="server" Text="Maximum records returned:" /></td><td><input type="text" id="txtMaxRecordCount" size="8" data-property="MaxRecordCount" onkeydown="return ServiceWizard.OnKeyDownValidateDigit(event);" /></td></tr>
<tr data-types="GPServer"><td><label for="txtMaximumRecords">Maximum records returned:</label></td><td><input type="text" id="txtMaximumRecords" size="8" data-property="MaximumRecords" onkeydown="return ServiceWizard.OnKeyDownValidateDigit(event);" /></td></tr>
<tr data-types="MapServer ImageServer" data-image="raster"><td><asp:Label ID="lblMaxImgSize" runat="server" Text="Maximum image size:" /></td><td><asp:Label ID="lblMaxImgSizeRows" runat="server" Text="Rows" /> <input type="text" id="txtMaxImageHeight" size="6" data-property="MaxImageHeight" onkeydown="return ServiceWizard.OnKeyDownValidateDigit(event);" /> <asp:Label ID="lblMaxImgSizeCols" runat="server" Text="Columns" /> <input type="text" id="txtMaxImageWidth" size="6" data-property="MaxImageWidth" onkeydown="return ServiceWizard.OnKeyDownValidateDigit(event);" /></td></tr>
<tr data-types="ImageServer"><td colspan="2"><asp:Label ID="Label4" runat="server" Text="Image service parameters" Font-Bold="true" /></td></tr>
<tr data-types="ImageServer" data-image="mosaic"><td><asp:Label ID="lblMaxRasters" runat="server" Text="Maximum rasters per mosaic:" /></td><td><input type="text" id="txtMaxMosaicImageCount" size="6" data-property="MaxMosaicImageCount" onkeydown="return ServiceWizard.OnKeyDownValidateDigit(event);" /></td></tr>
<tr data-types="ImageServer" data-image="raster"><td><asp:Label ID="lblAllowedCompression" runat="server" Text="Allowed compressions:" /></td><td><input type="text" id="txtAllowedCompressions" size="30" readonly="readonly" data-property="AllowedCompressions" /> <input type="button" value="Allowed List" onclick="ServiceParameters.ShowAllowedList('AllowedCompressions');" /></td></tr>
<tr data-types="ImageServer" data-image="raster"><td><asp:Label ID="lblDefaultCompressionQuality" runat="server" Text="Default compression quality:" /></td><td><input type="text" id="txtDefaultCompressionQuality" size="4" data-property="DefaultCompressionQuality" onkeydown="return ServiceWizard.OnKeyDownValidateDigit(event);" /></td></tr>
<tr data-types="ImageServer" data-image="mosaic"><td><asp:Label ID="lblAllowedMosaicMethods" runat="server" Text="Allowed mosaic methods:" /></td><td><input type="text" id="txtAllowedMosaicMethods" size="30" readonly="readonly" data-property="AllowedMosaicMethods" /> <input type="button" value="Allowed List" onclick="ServiceParameters.ShowAllowedList('AllowedMosaicMethods');" /></td></tr>
<tr data-types="ImageServer" data-image="mosaic"><td><asp:Label ID="lblDefMethod" runat="server" Text="Default mosaic method:" /></td><td><select id="ddlDefaultMosaicMethod" data-property="DefaultMosaicMethod"></select></td></tr>
<tr data-types="ImageServer" data-image="mosaic"><td><asp:Label ID="lblRasterMetadataLevel" runat="server" Text="Raster metadata level:" /></td><td><select id="ddlItemMetadataLevel" data-property="AllowedItemMetadata"></select></td></tr>
<tr data-types="ImageServer" data-image="mosaic"><td><asp:Label ID="lblAllowedFields" runat="server" Text="Allowed fields:" /></td><td><input type="text" id="txtAllowedFields" size="30" readonly="readonly" data-property="AllowedFields" /> <input type="button" value="Allowed List" onclick="ServiceParameters.ShowAllowedList('AllowedFields');" /></td></tr>
<tr data-types="ImageServer" data-image="mosaic"><td><asp:Label ID="lblMaxItems" runat="server" Text="Maximum items downloaded:" /></td><td><input type="text" id="txtMaxDownloadImageCount" size="6" data-property="MaxDownloadImageCount" onkeydown="return ServiceWizard.OnKeyDownValidateDigit(event);" /></td></tr>
<tr data-types="ImageServer" data-image="raster"><td><label for="ddlResampling">Default resampling:</label></td><td><select id="ddlResampling" data-property="DefaultResamplingMethod"></select></td></tr>
<tr data-types="GeometryServer"><td colspan="2">This type of service has no parameters.</td></tr>
<tr data-types="SearchServer"><td colspan="2"><uc:SearchServiceParameters ID="SearchServiceParameters" runat="server" /></td></tr>
</table>
<span id="lblResourceError" class="error"></span></div>
<asp:Button ID="btnAllowedList" runat="server" Text="Allowed List" style="display:none" />
<asp:Panel ID="allowedListPanel" runat="server" CssClass="dialog" style="display:none">
<div class="dialog-title" id="allowedListTitle"><asp:Label ID="lblALHeader" runat="server" /></div>
<div id="allowedListItems"></div>
<div class="dialog-buttons"><input type="button" id="btnAllowedListOK" value="OK" onclick="ServiceParameters.OnAllowedListOK();" /> <input type="button" id="btnAllowedListCancel" value="Cancel" onclick="ServiceParameters.HideAllowedList();" /></div>
</asp:Panel>
<ajaxToolkit:ModalPopupExtender ID="allowedListModalPopup" runat="server" TargetControlID="btnAllowedList" PopupControlID="allowedListPanel" />
