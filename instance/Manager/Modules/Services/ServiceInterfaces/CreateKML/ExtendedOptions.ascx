<%@ Control Language="C#" Inherits="Applications_CreateKML_ExtendedOptions" %>
<asp:TextBox ID="txtTimeHour" runat="server" />
<asp:TextBox ID="txtTimeMins" runat="server" />
<asp:TextBox ID="txtTimeSecs" runat="server" />
<asp:TextBox ID="txtViewHour" runat="server" />
<asp:TextBox ID="txtViewMins" runat="server" />
<asp:TextBox ID="txtViewSecs" runat="server" />
<asp:TextBox ID="txtViewBoundScale" runat="server" />
<asp:TextBox ID="txtHostMachine" runat="server" />
<asp:CheckBox ID="cbFlyToView" runat="server" />
<asp:CheckBox ID="cbSupressSnippet" runat="server" />
<asp:DropDownList ID="lstRefreshMode" runat="server" />
<asp:DropDownList ID="lstViewRefreshMode" runat="server" />
