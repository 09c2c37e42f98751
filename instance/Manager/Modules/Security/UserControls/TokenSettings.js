// The token settings' (TokenSettings.ascx) client half, over the element ids its startup script
// names (chkEnableTokensClientID, btnTokenSettingsClientID, ...): the check box requires tokens or
// not (btnEnableTokens), the Token Settings button opens the dialog filled by its loadTokenSettings
// callback, and the dialog's Ok saves the settings (btnSaveTokenSettings).
function enableTokenService() {
    var useTokens = document.getElementById(chkEnableTokensClientID).checked;
    document.getElementById(lblMessageClientID).textContent = "";
    document.getElementById(btnTokenSettingsClientID).disabled = !useTokens;
    CallbackButton.Invoke(btnEnableTokensClientID, { usetokens: useTokens });
}

// Called only when requiring tokens (or not) failed: the check box goes back, the message shows.
function finishEnableTokens(message) {
    var box = document.getElementById(chkEnableTokensClientID);
    box.checked = !box.checked;
    document.getElementById(btnTokenSettingsClientID).disabled = !box.checked;
    document.getElementById(lblMessageClientID).textContent = message;
}

function openTokenSettings() {
    document.getElementById(lblTMessageClientID).textContent = "";
    CallbackButton.Invoke(loadTokenSettingsClientID, {});
    document.getElementById(btnLaunchTokenSettingsModalPopupClientID).click();
}

function saveTokenSettings() {
    CallbackButton.Invoke(btnSaveTokenSettingsClientID, {
        shorttokentime: document.getElementById(ddlShortTokenTimesClientID).value,
        longtokentime: document.getElementById(ddlLongTokenTimesClientID).value,
        tokenkey: document.getElementById(tokenKeyClientID).value
    });
}

// message: empty when the settings were saved (the dialog closes), else why they were not.
function hideTokenSettingsModalDialog(message) {
    if (message) {
        document.getElementById(lblTMessageClientID).textContent = message;
        return;
    }
    for (var id in AjaxControlToolkit.behaviors) {
        if (/LaunchTokenSettingsModalPopupExtender$/.test(id))
            AjaxControlToolkit.behaviors[id].hide();
    }
}
