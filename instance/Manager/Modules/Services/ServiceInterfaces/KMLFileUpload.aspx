<%@ Page Language="C#" Inherits="Modules_Services_ServiceInterfaces_KMLFileUpload" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server"><title>Upload KML</title><link rel="stylesheet" href="../../../Manager.css" />
<script type="text/javascript">
// The upload's answer (the code-behind's startup script): the message, and after a success the
// links list of the page that holds this frame is loaded again.
function UploadSuccess(message) {
    document.getElementById("lblUploadMessage").className = "";
    document.getElementById("lblUploadMessage").textContent = message;
    if (window.parent && window.parent.KMLLinksUIManager)
        window.parent.KMLLinksUIManager.GoToPage(window.parent.KMLLinksUIManager.PageNumber);
}
function UploadFailure(message) {
    document.getElementById("lblUploadMessage").className = "error";
    document.getElementById("lblUploadMessage").textContent = message;
}
</script></head>
<body>
<form id="form1" runat="server">
<asp:ScriptManager ID="ScriptManager1" runat="server" />
<label for="uploadKMZ">KMZ file:</label>
<asp:FileUpload ID="uploadKMZ" runat="server" />
<asp:Button ID="btnUpload" runat="server" Text="Upload" OnClick="btnUpload_Click" />
<span id="lblUploadMessage"></span>
</form>
</body>
</html>
