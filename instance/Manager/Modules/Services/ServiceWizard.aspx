<%@ Page Language="C#" Inherits="Modules_Services_ServiceWizard" %>
<%@ Register TagPrefix="uc" TagName="ServiceCaching" Src="~/Modules/Services/Wizard/ServiceCaching.ascx" %>
<%@ Register TagPrefix="uc" TagName="ServiceCapabilities" Src="~/Modules/Services/UserControls/ServiceCapabilities.ascx" %>
<%@ Register TagPrefix="uc" TagName="ServiceGeneral" Src="~/Modules/Services/UserControls/ServiceGeneral.ascx" %>
<%@ Register TagPrefix="uc" TagName="ServiceParameters" Src="~/Modules/Services/UserControls/ServiceParameters.ascx" %>
<%@ Register TagPrefix="uc" TagName="ServicePooling" Src="~/Modules/Services/UserControls/ServicePooling.ascx" %>
<%@ Register TagPrefix="uc" TagName="ServiceProcesses" Src="~/Modules/Services/UserControls/ServiceProcesses.ascx" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server"><title>Service</title><link rel="stylesheet" href="../../Manager.css" />
<script type="text/javascript" src="../../Framework/ClientSideMessageDisplay.js"></script>
<script type="text/javascript" src="ServiceWizard.js"></script>
<script type="text/javascript" src="ServiceParameters.js"></script>
<script type="text/javascript" src="Wizard/ServiceCaching.js"></script>
<script type="text/javascript" src="Wizard/ParametersTabControls/SearchServiceParameters.js"></script></head>
<body>
<form id="form1" runat="server">
<asp:ScriptManager ID="ScriptManager1" runat="server" />
<mgr:CallbackButton style="display:none" ID="btnChangeServiceType" runat="server" Text="Change Service Type" OnClick="ChangeServiceType" />
<mgr:CallbackButton style="display:none" ID="btnChangeServiceOption" runat="server" Text="Change Service Option" OnClick="TrackRadioOptionChange" />
<mgr:CallbackButton style="display:none" ID="btnRetrieveMapDataFrames" runat="server" Text="Retrieve Map Data Frames" OnClick="RetrieveDataFramesForMapDocument" />
<mgr:CallbackButton style="display:none" ID="btnRetrieveMapActiveDataFrame" runat="server" Text="Retrieve Map Active Data Frame" OnClick="RetrieveActiveDataFrameForMapDocument" />
<mgr:CallbackButton style="display:none" ID="btnLoadSaveConfigurator" runat="server" Text="Load Save Configurator" OnClick="LoadSavePropertyConfigurator" />
<mgr:CallbackButton style="display:none" ID="btnValidateServiceName" runat="server" Text="Validate Service Name" OnClick="ValidateServiceName" />
<mgr:CallbackButton style="display:none" ID="btnValidateResourceBeforeNext" runat="server" Text="Validate Resource Before Next" OnClick="ValidateResource" />
<mgr:CallbackButton style="display:none" ID="btnValidateResourceBeforeFinish" runat="server" Text="Validate Resource Before Finish" OnClick="ValidateResource" />
<mgr:CallbackButton style="display:none" ID="btnValidateResourceOnEditBeforeChangeTab" runat="server" Text="Validate Resource On Edit Before Change Tab" OnClick="ValidateResource" />
<mgr:CallbackButton style="display:none" ID="btnFinishWizard" runat="server" Text="Finish Wizard" OnClick="FinishWizard" />
<mgr:CallbackButton style="display:none" ID="btnGetServiceSummary" runat="server" Text="Get Service Summary" OnClick="GetServiceSummary" />
<mgr:CallbackButton style="display:none" ID="btnGetTilingSchemeInfo" runat="server" Text="Get Tiling Scheme Info" OnClick="GetTilingSchemeInfo" />
<mgr:CallbackButton style="display:none" ID="btnGetSuggestedScaleLevels" runat="server" Text="Get Suggested Scale Levels" OnClick="GetSuggestedScaleLevels" />
<mgr:CallbackButton style="display:none" ID="btnImageServiceParams" runat="server" Text="Image Service Params" OnClick="EnableDisableImageServiceParams" />
<ajaxToolkit:TabContainer ID="ServiceWizardTabContainer" runat="server" OnClientActiveTabChanged="ServiceWizard.OnActiveTabChanged();">
<ajaxToolkit:TabPanel ID="General" runat="server" HeaderText="General">
<uc:ServiceGeneral ID="ServiceGeneralUC" runat="server" />
</ajaxToolkit:TabPanel>
<ajaxToolkit:TabPanel ID="Parameters" runat="server" HeaderText="Parameters">
<uc:ServiceParameters ID="ServiceParametersUC" runat="server" />
</ajaxToolkit:TabPanel>
<ajaxToolkit:TabPanel ID="Capabilities" runat="server" HeaderText="Capabilities">
<uc:ServiceCapabilities ID="ServiceCapabilitesUC" runat="server" />
</ajaxToolkit:TabPanel>
<ajaxToolkit:TabPanel ID="Pooling" runat="server" HeaderText="Pooling">
<uc:ServicePooling ID="ServicePoolingUC" runat="server" />
</ajaxToolkit:TabPanel>
<ajaxToolkit:TabPanel ID="Processes" runat="server" HeaderText="Processes">
<uc:ServiceProcesses ID="ServiceProcessesUC" runat="server" />
</ajaxToolkit:TabPanel>
<ajaxToolkit:TabPanel ID="Caching" runat="server" HeaderText="Caching">
<asp:Label ID="Label50" runat="server" />
<uc:ServiceCaching ID="ServiceCachingUC" runat="server" />
</ajaxToolkit:TabPanel>
<ajaxToolkit:TabPanel ID="Summary" runat="server" HeaderText="Summary">
<div class="wizard-step">
<asp:Label ID="Label1" runat="server" />
<asp:Label ID="Label24" runat="server" />
<asp:Label ID="Label25" runat="server" Text="General" Font-Bold="true" />
<table>
<tr><td><asp:Label ID="Label26" runat="server" Text="Name:" /></td><td><asp:Label ID="lblName" runat="server" /></td></tr>
<tr><td><asp:Label ID="Label27" runat="server" Text="Type:" /></td><td><asp:Label ID="lblType" runat="server" /></td></tr>
<tr><td><asp:Label ID="Label28" runat="server" Text="Description:" /></td><td><asp:Label ID="lblDescription" runat="server" /></td></tr>
<tr><td><asp:Label ID="Label29" runat="server" Text="Startup type:" /></td><td><asp:Label ID="lblStartUpType" runat="server" /></td></tr>
</table>
<asp:Label ID="Label31" runat="server" Text="Parameters" Font-Bold="true" />
<asp:Panel ID="literalParameters" runat="server"></asp:Panel>
<asp:Label ID="Label30" runat="server" Text="Capabilities" Font-Bold="true" />
<table>
<tr><td><asp:Label ID="Label9" runat="server" Text="Web access:" /></td><td><asp:Label ID="lblWebEnabled" runat="server" /></td></tr>
<tr><td><asp:Label ID="Label10" runat="server" Text="Web capabilities:" /></td><td><asp:Label ID="lblWebCapabilities" runat="server" /></td></tr>
</table>
<asp:Panel ID="literalCapabilities" runat="server"></asp:Panel>
<asp:Label ID="Label32" runat="server" Text="Pooling" Font-Bold="true" />
<table>
<tr><td><asp:Label ID="Label4" runat="server" Text="Pooled:" /></td><td><asp:Label ID="lblIsPooled" runat="server" /></td></tr>
<tr><td><asp:Label ID="Label5" runat="server" Text="Maximum instances:" /></td><td><asp:Label ID="lblMaxInstances" runat="server" /></td></tr>
<tr><td><asp:Label ID="Label6" runat="server" Text="Minimum instances:" /></td><td><asp:Label ID="lblMinInstances" runat="server" /></td></tr>
<tr><td><asp:Label ID="Label7" runat="server" Text="Maximum usage time:" /></td><td><asp:Label ID="lblMaxUsageTime" runat="server" /></td></tr>
<tr><td><asp:Label ID="Label8" runat="server" Text="Maximum wait time:" /></td><td><asp:Label ID="lblMaxWaitTime" runat="server" /></td></tr>
</table>
<asp:Label ID="Label33" runat="server" Text="Processes" Font-Bold="true" />
<table>
<tr><td><asp:Label ID="Label34" runat="server" Text="Isolation:" /></td><td><asp:Label ID="lblIsolationLevel" runat="server" /></td></tr>
<tr><td><asp:Label ID="Label35" runat="server" Text="Recycle interval:" /></td><td><asp:Label ID="lblRecycleInterval" runat="server" /></td></tr>
<tr><td><asp:Label ID="Label36" runat="server" Text="Recycle start time:" /></td><td><asp:Label ID="lblRecycleStartTime" runat="server" /></td></tr>
</table>
<asp:Panel ID="pnlServiceSummaryPanel" runat="server"></asp:Panel>
<asp:Label ID="Label37" runat="server" />
<asp:Label ID="Label2" runat="server" />
<asp:Label ID="Label3" runat="server" />
<asp:Panel ID="StartOptionsPanel" runat="server"></asp:Panel>
</div>
</ajaxToolkit:TabPanel>
</ajaxToolkit:TabContainer>
<asp:Button ID="btnPrevious" runat="server" Text="Previous" />
<asp:Button ID="btnNext" runat="server" Text="Next" />
<asp:Button ID="btnFinish" runat="server" Text="Finish" />
<asp:Button ID="btnCancel" runat="server" Text="Cancel" />
<asp:Button ID="btnBrowser" runat="server" Text="Browser" style="display:none" />
<asp:Panel ID="browserDialog" runat="server" CssClass="dialog" style="display:none">
<div class="dialog-title">Choose the resource</div>
<asp:Panel ID="browserPanel" runat="server"></asp:Panel>
<div class="dialog-buttons"><asp:Button ID="btnBrowserCancel" runat="server" Text="Cancel" UseSubmitBehavior="false" /></div>
</asp:Panel>
<ajaxToolkit:ModalPopupExtender ID="browserModalDialogExtender" runat="server" TargetControlID="btnBrowser" PopupControlID="browserDialog" CancelControlID="btnBrowserCancel" />
<asp:Button ID="sldBrowserBtn" runat="server" Text="sld Browser Btn" style="display:none" />
<asp:Panel ID="sldBrowserPanel" runat="server"></asp:Panel>
<ajaxToolkit:ModalPopupExtender ID="sldBrowserModalDialogExtender" runat="server" TargetControlID="sldBrowserBtn" PopupControlID="sldBrowserPanel" />
</form>
</body>
</html>
