// The enable-security dialog's (Permissionsl.ascx) client half: the result of its btnOk callback
// closes the dialog and shows the message.
function hideEnableSecurityModalDialog(message) {
    for (var id in AjaxControlToolkit.behaviors) {
        if (/LaunchEnableSecurityModalPopupExtender$/.test(id))
            AjaxControlToolkit.behaviors[id].hide();
    }
    alert(message);
}
