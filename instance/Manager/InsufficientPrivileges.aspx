<%@ Page Language="C#" %>
<!DOCTYPE html>
<html>
<head><title>Insufficient privileges</title><link rel="stylesheet" href="Manager.css" /></head>
<body><p class="error"><%: GetGlobalResourceObject(Request["resource"] ?? "ManagerResources", Request["msgid"] ?? string.Empty) %></p></body>
</html>
