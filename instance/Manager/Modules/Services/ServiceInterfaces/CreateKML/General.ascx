<%@ Control Language="C#" Inherits="Applications_CreateKML_General" %>
<mgr:CallbackButton ID="btnValidate" runat="server" Text="Validate" OnClick="Validate" />
