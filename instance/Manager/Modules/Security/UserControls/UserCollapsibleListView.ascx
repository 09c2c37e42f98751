<%@ Control Language="C#" Inherits="Security_UserControls_UserCollapsibleListView" %>
<%@ Register TagPrefix="uc" TagName="SearchFor" Src="~/Modules/Security/UserControls/SearchFor.ascx" %>
<asp:HyperLink ID="cmdAddUser" runat="server" Text="Add User" />
<table><tr id="cmdBar" runat="server"><td></td></tr></table>
<table><tr id="domainBar" runat="server"><td></td></tr></table>
<uc:SearchFor ID="SearchPanel" runat="server" />
<asp:RadioButton ID="rbLocal" runat="server" />
<asp:RadioButton ID="rbDomain" runat="server" />
<asp:Repeater ID="dtlUsers" runat="server" />
<asp:Panel ID="UsersPanel" runat="server"></asp:Panel>
<asp:Panel ID="ErrorMessage" runat="server"></asp:Panel>
<asp:Label ID="lblErrMsg" runat="server" />
<mgr:CallbackButton style="display:none" ID="cbtnDelete" runat="server" Text="Delete" OnClick="btnDelete_Click" />
<mgr:CallbackButton style="display:none" ID="cbtnSearch" runat="server" Text="Search" OnClick="btnSearch_Click" />
<mgr:CallbackButton style="display:none" ID="btnSwitchPageNumber" runat="server" Text="Switch Page Number" OnClick="SwitchPageNumber" />
