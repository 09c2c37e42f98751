// The Security Settings page's wizard object, as its code-behind (Settings.aspx.cs) and the
// wizard control's (SecuritySettingsWizard.ascx.cs and its steps) call it: the startup scripts set
// its buttons' ids, texts and the current settings (SecurityInfo); the result of the wizard's
// btnFinishWizard callback calls OnSuccessfulSave or OnSaveFail.
var SecurityWizard = {
    SecurityInfo: {},

    // The settings button without the right to change the settings: clicks the unauthorized
    // dialog's launcher.
    ShowUnAuthorizedDialog: function () {
        document.getElementById(SecurityWizard.btnLaunchUnAuthorizedDialogClientID).click();
    },

    // location: where the settings are kept now; the page shows them anew.
    OnSuccessfulSave: function (location, tokensEnabled, tokensRecommended) {
        window.location.reload();
    },

    OnSaveFail: function (message) {
        alert(message);
    }
};
