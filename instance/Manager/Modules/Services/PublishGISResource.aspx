<%@ Page Language="C#" Inherits="Services_PublishGISResource" %>
<%@ Register TagPrefix="uc" TagName="PublishGISResource" Src="~/Modules/Services/Wizard/PublishGISResource.ascx" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server"><title>Publish GIS Resource</title><link rel="stylesheet" href="../../Manager.css" />
<script type="text/javascript" src="PublishWizard.js"></script></head>
<body>
<form id="form1" runat="server">
<asp:ScriptManager ID="ScriptManager" runat="server" />
<uc:PublishGISResource ID="PublishWizard" runat="server" />
</form>
</body>
</html>
