<%@ Page Language="C#" Inherits="Modules_Services_ServiceInterfaces_KMLFileUpload" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server"><title>Upload KML</title><link rel="stylesheet" href="../../../Manager.css" /></head>
<body>
<form id="form1" runat="server">
<asp:ScriptManager ID="ScriptManager1" runat="server" />
<asp:FileUpload ID="uploadKMZ" runat="server" />
<asp:Button ID="btnUpload" runat="server" Text="Upload" OnClick="btnUpload_Click" />
</form>
</body>
</html>
