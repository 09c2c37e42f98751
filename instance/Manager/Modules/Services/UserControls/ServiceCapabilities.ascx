<%@ Control Language="C#" Inherits="Services_UserControls_ServiceCapabilities" %>
<asp:Label ID="Label38" runat="server" />
<asp:Label ID="lblUrl" runat="server" />
<asp:Label ID="lblOperationsAllowed" runat="server" />
<div class="wizard-step"><input type="checkbox" id="chkWebEnabled" /><label for="chkWebEnabled">Enable web access</label>
<div id="pnlWebCapabilities" style="padding-left:20px"></div>
<table><tr><td style="vertical-align:top"><div id="pnlExtensions"></div></td>
<td style="vertical-align:top;padding-left:20px"><div id="ExtensionCapabilities"></div><div id="ExtensionPropertyPage"></div></td></tr></table></div>
