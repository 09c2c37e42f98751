<%@ Control Language="C#" Inherits="Services_UserControls_ServiceGeneral" %>
<asp:Label ID="ServiceGeneralLabel" runat="server" />
<asp:Label ID="Label2" runat="server" />
<asp:Label ID="Label3" runat="server" />
<asp:DropDownList ID="ddlServiceType" runat="server" />
<asp:Label ID="Label4" runat="server" />
<table class="wizard-step">
<tr><td><label for="txtServiceName">Name:</label></td><td><input type="text" id="txtServiceName" size="40" /></td></tr>
<tr><td><label for="txtServiceDescription">Description:</label></td><td><textarea id="txtServiceDescription" rows="3" cols="40"></textarea></td></tr>
</table>
<span id="lblServiceNameError" class="error"></span>
