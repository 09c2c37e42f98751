<%@ Page Language="C#" Inherits="Manager_Default" %>
<!DOCTYPE html>
<html>
<head><title>GIS Server Manager</title><link rel="stylesheet" href="Manager.css" />
<script type="text/javascript">
// What the Manager's pages call as top.ManagerApplication.
var ManagerApplication = {
    Pages: <%= MenuUrls %>,
    SetPageTitle: function (title) {
        document.getElementById('pageTitle').textContent = title;
        document.title = 'GIS Server Manager - ' + title;
    },
    LoadPageForMenuItem: function (moduleId, menuItemId) {
        var url = ManagerApplication.Pages[moduleId + '/' + menuItemId];
        if (url)
            document.getElementById('content').src = url;
    }
};
</script>
</head>
<body>
<div id="menu"><%= MenuHtml %></div>
<div id="page"><h2 id="pageTitle"></h2><iframe id="content" name="content" title="page"></iframe></div>
</body>
</html>
