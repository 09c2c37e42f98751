<%@ Control Language="C#" Inherits="Modules_Security_Wizard_SecuritySettingsAuthentication" %>

