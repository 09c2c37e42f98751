<%@ Control Language="C#" Inherits="Applications_CreateKML_ServicesAndLayers" %>
<mgr:CallbackButton style="display:none" ID="btnShowLayersForService" runat="server" Text="Show Layers For Service" OnClick="ShowLayersForService" />
<div><asp:Label ID="lblServices" runat="server" AssociatedControlID="ddlServices" Text="Map service:" /> <asp:DropDownList ID="ddlServices" runat="server" /></div>
<div>Layers:</div>
<mgr:TreeViewPlus ID="trvLayers" runat="server" OnNodeChecked="Layers_NodeChecked" />
