// The enable-security dialog's (Permissionsl.ascx) client half: the Enable Security button opens
// it through its launcher; the result of its btnOk callback closes it and shows security enabled
// on the page (SecuritySettings.ascx: lblIsSecurityEnabledClientID, the enable button's panel
// pnlEnableSecurityClientID and the tokens panel btnSaveSettingsClientID).
function openEnableSecurityDialog() {
    document.getElementById(btnLaunchEnableSecurityModalPopupClientID).click();
}

function hideEnableSecurityModalDialog(message) {
    for (var id in AjaxControlToolkit.behaviors) {
        if (/LaunchEnableSecurityModalPopupExtender$/.test(id))
            AjaxControlToolkit.behaviors[id].hide();
    }
    var label = document.getElementById(lblIsSecurityEnabledClientID);
    label.textContent = message;
    label.style.color = "green";
    document.getElementById(pnlEnableSecurityClientID).style.display = "none";
    document.getElementById(btnSaveSettingsClientID).style.display = "";
}
