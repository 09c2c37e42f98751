<%@ Control Language="C#" Inherits="Services_UserControls_ServiceCapabilities" %>
<asp:Label ID="Label38" runat="server" />
<asp:Label ID="lblUrl" runat="server" />
<asp:Label ID="lblOperationsAllowed" runat="server" />
