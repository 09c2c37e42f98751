<%@ Page Language="C#" Inherits="Applications_CreateKML" %>
<%@ Register TagPrefix="uc" TagName="General" Src="~/Modules/Services/ServiceInterfaces/CreateKML/General.ascx" %>
<%@ Register TagPrefix="uc" TagName="ServicesAndLayers" Src="~/Modules/Services/ServiceInterfaces/CreateKML/ServicesAndLayers.ascx" %>
<%@ Register TagPrefix="uc" TagName="ExtendedOptions" Src="~/Modules/Services/ServiceInterfaces/CreateKML/ExtendedOptions.ascx" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server"><title>Create KML Network Link</title><link rel="stylesheet" href="../../../Manager.css" />
<script type="text/javascript" src="KmlWizard.js"></script></head>
<body>
<form id="form1" runat="server">
<asp:ScriptManager ID="ScriptManager1" runat="server" />
<h3>Create KML Network Link</h3>
<div id="divNoServices" runat="server">No map service has KML enabled.</div>
<div id="wizard" runat="server">
<div id="kmlStep1" class="wizard-step"><uc:General ID="General" runat="server" /></div>
<div id="kmlStep2" class="wizard-step" style="display:none"><uc:ServicesAndLayers ID="ServicesAndLayers" runat="server" />
<label for="ddlDrawOption">Draw as:</label> <select id="ddlDrawOption"><option>One composite image</option><option>Separate images (vectors as images)</option><option>Separate images and vectors</option></select></div>
<div id="kmlStep3" class="wizard-step" style="display:none"><uc:ExtendedOptions ID="ExtendedOptions" runat="server" /></div>
<span id="lblKmlMessage" class="error"></span>
<div class="dialog-buttons">
<asp:Button ID="btnPrevious" runat="server" Text="Previous" OnClientClick="KmlWizard.ShowStep(KmlWizard.Step - 1);return false;" UseSubmitBehavior="false" />
<asp:Button ID="btnNext" runat="server" Text="Next" OnClientClick="KmlWizard.ShowStep(KmlWizard.Step + 1);return false;" UseSubmitBehavior="false" />
<asp:Button ID="btnFinish" runat="server" Text="Finish" OnClientClick="KmlWizard.Finish();return false;" UseSubmitBehavior="false" />
<asp:Button ID="btnCancel" runat="server" Text="Cancel" OnClick="btnCancel_Click" />
</div>
</div>
<mgr:CallbackButton style="display:none" ID="btnFinishWizard" runat="server" Text="Finish Wizard" OnClick="FinishWizard" />
</form>
</body>
</html>
