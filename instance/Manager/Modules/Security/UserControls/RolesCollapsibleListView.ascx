<%@ Control Language="C#" Inherits="Security_UserControls_RolesCollapsibleListView" %>
<%@ Register TagPrefix="uc" TagName="SearchFor" Src="~/Modules/Security/UserControls/SearchFor.ascx" %>
<asp:Image ID="Image2" runat="server" />
<asp:HyperLink ID="cmdAddRole" runat="server" Text="Add Role" />
<table><tr id="cmdBar" runat="server"><td></td></tr></table>
<uc:SearchFor ID="SearchPanel" runat="server" />
<asp:Label ID="Label1" runat="server" />
<asp:RadioButton ID="rbLocal" runat="server" />
<asp:RadioButton ID="rbDomain" runat="server" />
<table><tr id="domainBar" runat="server"><td></td></tr></table>
<asp:Repeater ID="dtlRoles" runat="server" />
<asp:Panel ID="RolesPanel" runat="server"></asp:Panel>
<asp:Label ID="lblProviderErrorMsg" runat="server" />
<div id="divProviderError" runat="server"></div>
<asp:Label ID="lblErrMsg" runat="server" />
<asp:Panel ID="ErrorMessage" runat="server"></asp:Panel>
<mgr:CallbackButton style="display:none" ID="cbtnDelete" runat="server" Text="Delete" OnClick="btnDelete_Click" />
<mgr:CallbackButton style="display:none" ID="cbtnSearch" runat="server" Text="Search" OnClick="btnSearch_Click" />
<mgr:CallbackButton style="display:none" ID="btnSwitchPageNumber" runat="server" Text="Switch Page Number" OnClick="SwitchPageNumber" />
