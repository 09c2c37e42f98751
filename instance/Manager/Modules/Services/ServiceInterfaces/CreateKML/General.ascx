<%@ Control Language="C#" Inherits="Applications_CreateKML_General" %>
<mgr:CallbackButton style="display:none" ID="btnValidate" runat="server" Text="Validate" OnClick="Validate" />
<table>
<tr><td><label for="txtKmlName">Name:</label></td><td><input type="text" id="txtKmlName" size="40" /></td></tr>
<tr><td><label for="txtKmlDescription">Description:</label></td><td><textarea id="txtKmlDescription" rows="3" cols="40"></textarea></td></tr>
</table>
