<%@ Page Language="C#" %>
<!DOCTYPE html>
<html>
<head><title>Not connected</title><link rel="stylesheet" href="Manager.css" /></head>
<body><p class="error"><%: GetGlobalResourceObject("ManagerResources", Request["msgId"] ?? string.Empty) %></p></body>
</html>
