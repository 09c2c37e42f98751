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
