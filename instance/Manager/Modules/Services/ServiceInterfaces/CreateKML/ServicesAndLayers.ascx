<%@ Control Language="C#" Inherits="Applications_CreateKML_ServicesAndLayers" %>
<mgr:CallbackButton ID="btnShowLayers" runat="server" Text="Show Layers" OnClick="ShowLayersForService" />
<asp:DropDownList ID="ddlServices" runat="server" />
<mgr:TreeViewPlus ID="trvLayers" runat="server" OnNodeChecked="Layers_NodeChecked" />
