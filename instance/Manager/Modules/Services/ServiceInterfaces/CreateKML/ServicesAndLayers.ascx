<%@ Control Language="C#" Inherits="Applications_CreateKML_ServicesAndLayers" %>
<mgr:CallbackButton style="display:none" ID="btnShowLayersForService" runat="server" Text="Show Layers For Service" OnClick="ShowLayersForService" />
<asp:DropDownList ID="ddlServices" runat="server" />
<mgr:TreeViewPlus ID="trvLayers" runat="server" OnNodeChecked="Layers_NodeChecked" />
