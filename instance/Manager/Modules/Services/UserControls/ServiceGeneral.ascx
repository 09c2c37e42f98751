<%@ Control Language="C#" Inherits="Services_UserControls_ServiceGeneral" %>
<asp:Label ID="ServiceGeneralLabel" runat="server" />
<asp:Label ID="Label2" runat="server" />
<asp:Label ID="Label3" runat="server" />
<asp:DropDownList ID="ddlServiceType" runat="server" />
<asp:Label ID="Label4" runat="server" />
