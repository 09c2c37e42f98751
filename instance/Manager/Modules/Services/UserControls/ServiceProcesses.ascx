<%@ Control Language="C#" Inherits="Services_UserControls_ServiceProcesses" %>
<asp:Label ID="Label17" runat="server" />
<asp:Label ID="Label18" runat="server" />
<asp:Label ID="Label1" runat="server" />
<asp:Label ID="Label19" runat="server" />
<asp:Label ID="Label20" runat="server" />
<asp:Label ID="Label21" runat="server" />
<asp:Label ID="Label22" runat="server" />
<asp:Label ID="Label23" runat="server" />
<asp:Label ID="lblCheck" runat="server" />
<asp:Label ID="Label25" runat="server" />
<asp:Label ID="Label26" runat="server" />
<table class="wizard-step">
<tr><td><label for="ddlIsolation">Isolation:</label></td><td><select id="ddlIsolation"><option value="0">High (one instance per process)</option><option value="1">Low (several instances per process)</option></select></td></tr>
<tr><td><label for="txtInstancesPerContainer">Instances per process:</label></td><td><input type="text" id="txtInstancesPerContainer" size="6" onkeydown="return ServiceWizard.OnKeyDownValidateDigit(event);" /></td></tr>
<tr><td><label for="txtRecycleInterval">Recycle every (hours):</label></td><td><input type="text" id="txtRecycleInterval" size="6" onkeydown="return ServiceWizard.OnKeyDownValidateDigit(event);" /></td></tr>
<tr><td><label for="txtRecycleStartTime">Starting at (hh:mm):</label></td><td><input type="text" id="txtRecycleStartTime" size="6" /></td></tr>
</table>
