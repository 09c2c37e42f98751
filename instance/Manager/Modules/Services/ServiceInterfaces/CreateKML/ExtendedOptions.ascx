<%@ Control Language="C#" Inherits="Applications_CreateKML_ExtendedOptions" %>
<asp:DropDownList ID="lstRefreshMode" runat="server" />
<asp:DropDownList ID="lstViewRefreshMode" runat="server" />
