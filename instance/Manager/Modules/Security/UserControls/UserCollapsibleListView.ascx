<%@ Control Language="C#" Inherits="Security_UserControls_UserCollapsibleListView" %>
<%@ Register TagPrefix="uc" TagName="SearchFor" Src="~/Modules/Security/UserControls/SearchFor.ascx" %>
<script type="text/javascript" src="<%= ResolveUrl("~/Modules/Security/UserControls/SecurityList.js") %>"></script>
<table><tr id="cmdBar" runat="server"><td><asp:HyperLink ID="cmdAddUser" runat="server" Text="Add User" NavigateUrl="~/Modules/Security/User.aspx" /></td><td><uc:SearchFor ID="SearchPanel" runat="server" /></td></tr></table>
<table><tr id="domainBar" runat="server"><td><asp:RadioButton ID="rbLocal" runat="server" GroupName="view" Text="Local" Checked="true" /> <asp:RadioButton ID="rbDomain" runat="server" GroupName="view" Text="Domain" /></td></tr></table>
<div class="error"><asp:Label ID="lblErrMsg" runat="server" /></div>
<asp:Panel ID="ErrorMessage" runat="server"></asp:Panel>
<asp:Panel ID="UsersPanel" runat="server"><table cellpadding="0" cellspacing="0" width="94%"><tbody><asp:Repeater ID="dtlUsers" runat="server" /></tbody></table></asp:Panel>
<mgr:CallbackButton style="display:none" ID="cbtnDelete" runat="server" Text="Delete" OnClick="btnDelete_Click" />
<mgr:CallbackButton style="display:none" ID="cbtnSearch" runat="server" Text="Search" OnClick="btnSearch_Click" />
<mgr:CallbackButton style="display:none" ID="btnSwitchPageNumber" runat="server" Text="Switch Page Number" OnClick="SwitchPageNumber" />
