<%@ Control Language="C#" Inherits="Services_UserControls_ServiceCapabilities" %>
<asp:Label ID="Label38" runat="server" />
<asp:Label ID="lblUrl" runat="server" />
<asp:Label ID="lblOperationsAllowed" runat="server" />
<div class="wizard-step"><input type="checkbox" id="chkWebEnabled" /><label for="chkWebEnabled">Enable web access</label>
<div id="pnlExtensions"></div></div>
