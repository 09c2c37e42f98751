<%@ Page Language="C#" Inherits="Modules_Security_Settings" %>
<%@ Register TagPrefix="uc" TagName="SecuritySettings" Src="~/Modules/Security/UserControls/SecuritySettings.ascx" %>
<%@ Register TagPrefix="uc" TagName="SecuritySettingsWizard" Src="~/Modules/Security/Wizard/SecuritySettingsWizard.ascx" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server"><title>Security Settings</title><link rel="stylesheet" href="../../Manager.css" />
<script type="text/javascript" src="SecurityWizard.js"></script></head>
<body>
<form id="form1" runat="server">
<asp:ScriptManager ID="ScriptManager1" runat="server" />
<fieldset><legend><asp:Label ID="Label1" runat="server" Text="Users and roles" /></legend>
<asp:Label ID="Label2" runat="server" Text="The GIS server's users and roles are kept in:" AssociatedControlID="txtProviderName" />
<asp:TextBox ID="txtProviderName" runat="server" ReadOnly="true" Columns="50" />
<asp:Label ID="Label3" runat="server" Text="The wizard changes where they are kept, how users log in and the e-mail settings." />
<asp:Button ID="btnLaunchSecuritySettingsWizard" runat="server" Text="Change Security Settings..." OnClientClick="SecurityWizard.Open();return false;" />
</fieldset>
<uc:SecuritySettings ID="SecuritySettings2" runat="server" />
<uc:SecuritySettingsWizard ID="SecuritySettings1" runat="server" />
</form>
</body>
</html>
