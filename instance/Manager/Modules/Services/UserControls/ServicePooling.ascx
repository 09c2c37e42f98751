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
