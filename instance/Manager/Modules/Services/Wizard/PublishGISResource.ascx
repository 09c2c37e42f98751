<%@ Control Language="C#" Inherits="Modules_Services_Wizard_PublishGISResource" %>
<mgr:CallbackButton style="display:none" ID="btnValidateGISResource" runat="server" Text="Validate GISResource" OnClick="ValidateResource" />
<mgr:CallbackButton style="display:none" ID="btnFinishWizard" runat="server" Text="Finish Wizard" OnClick="FinishWizard" />
<asp:Label ID="Label1" runat="server" />
<asp:Label ID="Label2" runat="server" />
<asp:Image ID="imgBrowse" runat="server" />
<asp:Label ID="lblResourceTip" runat="server" />
<asp:Label ID="Label3" runat="server" />
<asp:Label ID="Label4" runat="server" />
<asp:Label ID="Label5" runat="server" />
<asp:DropDownList ID="drlFolders" runat="server" />
<asp:Button ID="btnNext1" runat="server" Text="Next1" />
<asp:Button ID="btnCancel" runat="server" Text="Cancel" />
<asp:Label ID="Label6" runat="server" />
<asp:Label ID="Label7" runat="server" />
<asp:Button ID="btnPrev2" runat="server" Text="Prev2" />
<asp:Button ID="btnNext2" runat="server" Text="Next2" />
<asp:Button ID="btnCancel2" runat="server" Text="Cancel2" />
<asp:Label ID="Label8" runat="server" />
<asp:Button ID="Button1" runat="server" Text="Button1" />
<asp:Button ID="Button2" runat="server" Text="Button2" />
<asp:Button ID="Button3" runat="server" Text="Button3" />
<asp:Panel ID="PublishGISResourcePanel" runat="server"></asp:Panel>
<asp:Button ID="btnBrowser" runat="server" Text="Browser" />
<asp:Panel ID="browserPanel" runat="server"></asp:Panel>
<ajaxToolkit:ModalPopupExtender ID="browserModalDialogExtender" runat="server" TargetControlID="btnBrowser" PopupControlID="browserPanel" />
