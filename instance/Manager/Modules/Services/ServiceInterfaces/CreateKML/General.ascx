<%@ Control Language="C#" Inherits="Applications_CreateKML_General" %>
<mgr:CallbackButton style="display:none" ID="btnValidate" runat="server" Text="Validate" OnClick="Validate" />
