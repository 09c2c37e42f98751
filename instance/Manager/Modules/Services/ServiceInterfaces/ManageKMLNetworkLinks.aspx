<%@ Page Language="C#" Inherits="Applications_ManageKMLNetworkLinks" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server"><title>KML Network Links</title><link rel="stylesheet" href="../../../Manager.css" />
<script type="text/javascript" src="KMLLinksUIManager.js"></script></head>
<body>
<form id="form1" runat="server">
<asp:ScriptManager ID="ScriptManager1" runat="server" />
<mgr:CallbackButton style="display:none" ID="btnSwitchPageNumber" runat="server" Text="Switch Page Number" OnClick="SwitchPageNumber" />
<mgr:CallbackButton style="display:none" ID="btnDeleteKMLFiles" runat="server" Text="Delete KMLFiles" OnClick="DeleteKMLFiles" />
<asp:LinkButton ID="cmdCreate" runat="server" Text="Create" />
<asp:LinkButton ID="cmdPublish" runat="server" Text="Publish" />
<asp:LinkButton ID="cmdDelete" runat="server" Text="Delete" />
<asp:Panel ID="KMLLinksListingPanel" runat="server"></asp:Panel>
<ajaxToolkit:ModalPopupExtender ID="KMLModalPopup" runat="server" TargetControlID="btnDummyLaunchDialog" PopupControlID="UploadKMLFilePanel" />
<asp:Button ID="btnDummyLaunchDialog" runat="server" Text="Dummy Launch Dialog" style="display:none" />
<asp:Panel ID="UploadKMLFilePanel" runat="server" CssClass="dialog" style="display:none"><div class="dialog-title">Publish a KMZ file</div><iframe id="frmUploadKML" src="KMLFileUpload.aspx" title="Upload" style="width:460px;height:110px;border:0"></iframe><div class="dialog-buttons"><asp:Button ID="btnReturn" runat="server" Text="Return" UseSubmitBehavior="false" /></div></asp:Panel>
<asp:Panel ID="KMLInsufficientPrivilegesPanel" runat="server" CssClass="dialog" style="display:none"><div>You have no permission to publish KML files here.</div><div class="dialog-buttons"><asp:Button ID="btnOK" runat="server" Text="OK" UseSubmitBehavior="false" /></div></asp:Panel>
</form>
</body>
</html>
