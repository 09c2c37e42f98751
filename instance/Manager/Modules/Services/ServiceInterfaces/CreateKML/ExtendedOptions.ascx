<%@ Control Language="C#" Inherits="Applications_CreateKML_ExtendedOptions" %>
<table>
<tr><td><asp:Label ID="lblRefresh" runat="server" AssociatedControlID="lstRefreshMode" Text="Refresh:" /></td><td><asp:DropDownList ID="lstRefreshMode" runat="server" /> every <asp:TextBox ID="txtTimeHour" runat="server" Columns="2" Text="0" />h <asp:TextBox ID="txtTimeMins" runat="server" Columns="2" Text="0" />m <asp:TextBox ID="txtTimeSecs" runat="server" Columns="2" Text="4" />s</td></tr>
<tr><td><asp:Label ID="lblViewRefresh" runat="server" AssociatedControlID="lstViewRefreshMode" Text="View refresh:" /></td><td><asp:DropDownList ID="lstViewRefreshMode" runat="server" /> after <asp:TextBox ID="txtViewHour" runat="server" Columns="2" Text="0" />h <asp:TextBox ID="txtViewMins" runat="server" Columns="2" Text="0" />m <asp:TextBox ID="txtViewSecs" runat="server" Columns="2" Text="4" />s</td></tr>
<tr><td><asp:Label ID="lblViewBoundScale" runat="server" AssociatedControlID="txtViewBoundScale" Text="View bound scale:" /></td><td><asp:TextBox ID="txtViewBoundScale" runat="server" Columns="4" Text="1" /></td></tr>
<tr><td><asp:Label ID="lblHost" runat="server" AssociatedControlID="txtHostMachine" Text="Host name in the link:" /></td><td><asp:TextBox ID="txtHostMachine" runat="server" /></td></tr>
<tr><td colspan="2"><asp:CheckBox ID="cbFlyToView" runat="server" Text="Fly to view on refresh" /> <asp:CheckBox ID="cbSupressSnippet" runat="server" Text="No snippet" /></td></tr>
</table>
