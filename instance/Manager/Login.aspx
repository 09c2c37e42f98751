<%@ Page Language="C#" Inherits="Manager_Login" %>
<!DOCTYPE html>
<html>
<head><title>GIS Server Manager - Log In</title><link rel="stylesheet" href="Manager.css" /></head>
<body>
<h1>GIS Server Manager</h1>
<form method="post">
<label>GIS server <input name="server" value="localhost" /></label>
<label>User name <input name="user" /></label>
<label>Password <input name="password" type="password" /></label>
<input type="submit" value="Log In" />
<p class="error"><%: Message %></p>
</form>
</body>
</html>
