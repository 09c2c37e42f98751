<%@ Page Language="C#" Inherits="Modules_Services_ServiceInterfaces_OGCServices" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server"><title>OGC Services</title><link rel="stylesheet" href="../../../Manager.css" />
<script type="text/javascript" src="OGCServicesUIManager.js"></script></head>
<body>
<form id="form1" runat="server">
<asp:ScriptManager ID="ScriptManager1" runat="server" />
<h3>OGC Services</h3>
<div id="OGCServicesListingPanel"></div>

</form>
</body>
</html>
