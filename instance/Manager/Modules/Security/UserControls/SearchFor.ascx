<%@ Control Language="C#" Inherits="Modules_Security_UserControls_SearchFor" %>
<table id="tblActionBar" runat="server"><tr><td>
<asp:Label ID="Label1" runat="server" Text="Search for:" AssociatedControlID="tbSearchString" />
<asp:TextBox ID="tbSearchString" runat="server" />
<ajaxToolkit:TextBoxWatermarkExtender ID="TextBoxWatermarkExtender1" runat="server" TargetControlID="tbSearchString" WatermarkText="Search" />
<asp:Button ID="btnFind" runat="server" Text="Find" />
<asp:Label ID="Label2" runat="server" Text="|" />
<asp:Label ID="btnFindAll" runat="server" Text="Find all" CssClass="sortable" />
</td></tr></table>
<asp:Panel ID="SearchPnl" runat="server"></asp:Panel>
