<%@ Page Language="C#" Inherits="Applications_CreateKML" %>
<%@ Register TagPrefix="uc" TagName="ServicesAndLayers" Src="~/Modules/Services/ServiceInterfaces/CreateKML/ServicesAndLayers.ascx" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server"><title>Create KML Network Link</title><link rel="stylesheet" href="../../../Manager.css" /></head>
<body>
<form id="form1" runat="server">
<asp:ScriptManager ID="ScriptManager1" runat="server" />
<div id="divNoServices" runat="server"></div>
<div id="wizard" runat="server"></div>
<uc:ServicesAndLayers ID="ServicesAndLayers" runat="server" />
<asp:Button ID="btnPrevious" runat="server" Text="Previous" />
<asp:Button ID="btnNext" runat="server" Text="Next" />
<asp:Button ID="btnFinish" runat="server" Text="Finish" />
<mgr:CallbackButton style="display:none" ID="btnFinishWizard" runat="server" Text="Finish Wizard" OnClick="FinishWizard" />
<asp:Button ID="btnCancel" runat="server" Text="Cancel" OnClick="btnCancel_Click" />
</form>
</body>
</html>
