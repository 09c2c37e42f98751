<%@ Control Language="C#" Inherits="Services_UserControls_ServicePooling" %>
<asp:Label ID="Label6" runat="server" />
<asp:Label ID="Label7" runat="server" />
<asp:Label ID="Label1" runat="server" />
<asp:Label ID="Label2" runat="server" />
<asp:Label ID="Label8" runat="server" />
<asp:Label ID="Label9" runat="server" />
<asp:Label ID="Label10" runat="server" />
<asp:Label ID="Label11" runat="server" />
<asp:Label ID="Label12" runat="server" />
<asp:Label ID="Label13" runat="server" />
<asp:Label ID="Label14" runat="server" />
<asp:Label ID="Label15" runat="server" />
<asp:Label ID="Label16" runat="server" />
<table class="wizard-step">
<tr><td colspan="2"><input type="radio" name="pooling" id="rbPooled" /><label for="rbPooled">Pooled</label> <input type="radio" name="pooling" id="rbNotPooled" /><label for="rbNotPooled">Not pooled</label></td></tr>
<tr><td><label for="txtMinInstances">Minimum instances:</label></td><td><input type="text" id="txtMinInstances" size="6" onkeydown="return ServiceWizard.OnKeyDownValidateDigit(event);" /></td></tr>
<tr><td><label for="txtMaxInstances">Maximum instances:</label></td><td><input type="text" id="txtMaxInstances" size="6" onkeydown="return ServiceWizard.OnKeyDownValidateDigit(event);" /></td></tr>
<tr><td><label for="txtWaitTimeout">Maximum wait for an instance (seconds):</label></td><td><input type="text" id="txtWaitTimeout" size="6" onkeydown="return ServiceWizard.OnKeyDownValidateDigit(event);" /></td></tr>
<tr><td><label for="txtUsageTimeout">Maximum use of an instance (seconds):</label></td><td><input type="text" id="txtUsageTimeout" size="6" onkeydown="return ServiceWizard.OnKeyDownValidateDigit(event);" /></td></tr>
</table>
