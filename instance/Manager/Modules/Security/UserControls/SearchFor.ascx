<%@ Control Language="C#" Inherits="Modules_Security_UserControls_SearchFor" %>
<asp:Label ID="Label1" runat="server" />
<asp:Label ID="btnFindAll" runat="server" />
<asp:Label ID="Label2" runat="server" />
<asp:TextBox ID="tbSearchString" runat="server" />
<ajaxToolkit:TextBoxWatermarkExtender ID="TextBoxWatermarkExtender1" runat="server" TargetControlID="tbSearchString" WatermarkText="Search" />
<asp:Button ID="btnFind" runat="server" Text="Find" />
<table id="tblActionBar" runat="server"><tr><td></td></tr></table>
<asp:Panel ID="SearchPnl" runat="server"></asp:Panel>
