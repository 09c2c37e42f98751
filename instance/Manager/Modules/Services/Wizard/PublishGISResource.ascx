<%@ Control Language="C#" Inherits="Modules_Services_Wizard_PublishGISResource" %>
<mgr:CallbackButton style="display:none" ID="btnValidateGISResource" runat="server" Text="Validate GISResource" OnClick="ValidateResource" />
<mgr:CallbackButton style="display:none" ID="btnFinishWizard" runat="server" Text="Finish Wizard" OnClick="FinishWizard" />
<h3><asp:Label ID="Label1" runat="server" Text="Publish GIS Resource" /></h3>
<asp:Panel ID="PublishGISResourcePanel" runat="server">
<div id="publishStep1" class="wizard-step">
<asp:Label ID="Label2" runat="server" Text="Choose the resource to publish and name its service." />
<table>
<tr><td><label for="txtPublishResource">Resource:</label></td><td><input type="text" id="txtPublishResource" size="60" /> <asp:Image ID="imgBrowse" runat="server" ImageUrl="~/Framework/images/expand.gif" AlternateText="Browse" ToolTip="Browse" CssClass="lock-icon" /></td></tr>
<tr><td></td><td><asp:Label ID="lblResourceTip" runat="server" Text="A map document (.mxd) or another publishable file on the server." /></td></tr>
<tr><td><label for="txtPublishName"><asp:Label ID="Label3" runat="server" Text="Name:" /></label></td><td><input type="text" id="txtPublishName" size="40" /></td></tr>
<tr><td><asp:Label ID="Label4" runat="server" Text="Folder:" AssociatedControlID="drlFolders" /></td><td><asp:DropDownList ID="drlFolders" runat="server" /></td></tr>
<tr><td></td><td><input type="checkbox" id="chkPublishNewFolder" onclick="PublishWizard.ChangeNewFolder();" /><label for="chkPublishNewFolder"><asp:Label ID="Label5" runat="server" Text="New folder:" /></label> <input type="text" id="txtPublishNewFolder" size="30" disabled="disabled" /></td></tr>
</table>
<div class="dialog-buttons"><asp:Button ID="btnNext1" runat="server" Text="Next" OnClientClick="PublishWizard.Next1();return false;" UseSubmitBehavior="false" /> <asp:Button ID="btnCancel" runat="server" Text="Cancel" OnClientClick="location.href='OrganizeServices.aspx';return false;" UseSubmitBehavior="false" /></div>
</div>
<div id="publishStep2" class="wizard-step" style="display:none">
<asp:Label ID="Label6" runat="server" Text="Choose the capabilities to enable." />
<asp:Label ID="Label7" runat="server" />
<div id="pnlPublishCapabilities"></div>
<div class="dialog-buttons"><asp:Button ID="btnPrev2" runat="server" Text="Previous" OnClientClick="PublishWizard.ShowStep(1);return false;" UseSubmitBehavior="false" /> <asp:Button ID="btnNext2" runat="server" Text="Next" OnClientClick="PublishWizard.Next2();return false;" UseSubmitBehavior="false" /> <asp:Button ID="btnCancel2" runat="server" Text="Cancel" OnClientClick="location.href='OrganizeServices.aspx';return false;" UseSubmitBehavior="false" /></div>
</div>
<div id="publishStep3" class="wizard-step" style="display:none">
<asp:Label ID="Label8" runat="server" Text="Summary:" />
<div id="pnlPublishSummary"></div>
<div class="dialog-buttons"><asp:Button ID="Button1" runat="server" Text="Previous" OnClientClick="PublishWizard.ShowStep(2);return false;" UseSubmitBehavior="false" /> <asp:Button ID="Button2" runat="server" Text="Finish" OnClientClick="PublishWizard.Finish();return false;" UseSubmitBehavior="false" /> <asp:Button ID="Button3" runat="server" Text="Cancel" OnClientClick="location.href='OrganizeServices.aspx';return false;" UseSubmitBehavior="false" /></div>
</div>
<span id="lblPublishError" class="error"></span>
</asp:Panel>
<asp:Button ID="btnBrowser" runat="server" Text="Browser" style="display:none" />
<asp:Panel ID="browserDialog" runat="server" CssClass="dialog" style="display:none">
<div class="dialog-title">Choose the resource</div>
<asp:Panel ID="browserPanel" runat="server"></asp:Panel>
<div class="dialog-buttons"><asp:Button ID="btnBrowserCancel" runat="server" Text="Cancel" UseSubmitBehavior="false" /></div>
</asp:Panel>
<ajaxToolkit:ModalPopupExtender ID="browserModalDialogExtender" runat="server" TargetControlID="btnBrowser" PopupControlID="browserDialog" CancelControlID="btnBrowserCancel" />
