// The Security Settings page's wizard object, as its code-behind (Settings.aspx.cs) and the
// wizard control's (SecuritySettingsWizard.ascx.cs and its steps) call it: the startup scripts set
// its buttons' ids, the step titles (Page0Header ... Page5Header) and the current settings
// (SecurityInfo). The wizard's steps are fields over a copy of SecurityInfo: 0 the user store,
// 1 its SQL Server database, 2 the role store, 5 its SQL Server database, 3 the authentication,
// 4 the e-mail (SMTP) settings; Finish sends the settings to btnFinishWizard, whose result calls
// OnSuccessfulSave or OnSaveFail.
var SecurityWizard = {
    SecurityInfo: {},
    // The settings being edited, the step shown and the steps that led to it.
    Settings: null,
    Step: 0,
    History: [],
    StepElements: ["SecurityWizardStep0", "SecurityWizardSql", "SecurityWizardStep2", "SecurityWizardStep3", "SecurityWizardStep4", "SecurityWizardSql"],

    Element: function (id) {
        return document.getElementById(id);
    },

    // The settings button without the right to change the settings: clicks the unauthorized
    // dialog's launcher.
    ShowUnAuthorizedDialog: function () {
        document.getElementById(SecurityWizard.btnLaunchUnAuthorizedDialogClientID).click();
    },

    Open: function () {
        var settings = JSON.parse(JSON.stringify(SecurityWizard.SecurityInfo));
        SecurityWizard.Settings = settings;
        SecurityWizard.History = [];
        var e = SecurityWizard.Element;
        e("rbAuthForms").checked = settings.AuthenticationMode !== "Windows";
        e("rbAuthWindows").checked = settings.AuthenticationMode === "Windows";
        e("chkRequireTokens").checked = settings.EnableTokens;
        e("chkBuiltInRoles").checked = settings.RoleSettings.AddBuiltInRoles;
        var smtp = settings.SmtpSettings;
        e("txtSmtpServer").value = smtp.Server || "";
        e("txtSmtpPort").value = smtp.Port || 25;
        e("txtSmtpFrom").value = smtp.FromAddress || "";
        e("txtSmtpUser").value = smtp.UserName || "";
        e("txtSmtpPassword").value = smtp.Password || "";
        SecurityWizard.ShowMessage("", false);
        SecurityWizard.ShowStep(0);
        document.getElementById(SecurityWizard.btnLaunchSecuritySettingsWizardClientID).click();
    },

    // The store settings (MembershipSettings or RoleSettings) that a SQL Server step edits.
    SqlStore: function (step) {
        return step === 1 ? SecurityWizard.Settings.MembershipSettings : SecurityWizard.Settings.RoleSettings;
    },

    // Checks the radio button of a store step that names the store's settings.
    CheckStore: function (stepElement, store, sqlId, windowsId) {
        var radios = SecurityWizard.Element(stepElement).querySelectorAll("input[type=radio]");
        for (var i = 0; i < radios.length; i++)
            radios[i].checked = store.IsSql ? radios[i].id === sqlId : (store.Name ? radios[i].value === store.Name && radios[i].id !== sqlId : radios[i].id === windowsId);
    },

    ShowStep: function (step) {
        SecurityWizard.Step = step;
        for (var i = 0; i < SecurityWizard.StepElements.length; i++)
            SecurityWizard.Element(SecurityWizard.StepElements[i]).style.display = "none";
        SecurityWizard.Element(SecurityWizard.StepElements[step]).style.display = "";
        SecurityWizard.Element("SecurityWizardTitle").textContent = SecurityWizard.PageHeader + ": " + SecurityWizard["Page" + step + "Header"];
        if (step === 0)
            SecurityWizard.CheckStore("SecurityWizardStep0", SecurityWizard.Settings.MembershipSettings, "rbStoreSql", "rbStoreWindows");
        if (step === 2)
            SecurityWizard.CheckStore("SecurityWizardStep2", SecurityWizard.Settings.RoleSettings, "rbRolesSql", "rbRolesWindows");
        if (step === 1 || step === 5) {
            var info = SecurityWizard.SqlStore(step).ConnectionStringInfo || {};
            SecurityWizard.Element("txtSqlServer").value = info.Server || "";
        }
        document.getElementById(SecurityWizard.btnPreviousClientID).disabled = SecurityWizard.History.length === 0;
        document.getElementById(SecurityWizard.btnNextClientID).disabled = step === 4;
    },

    NextStep: function (step) {
        var settings = SecurityWizard.Settings;
        switch (step) {
            case 0: return settings.MembershipSettings.IsSql ? 1 : 2;
            case 1: return 2;
            case 2: return settings.RoleSettings.IsSql ? 5 : 3;
            case 5: return 3;
            default: return 4;
        }
    },

    // The fields into the settings: those of every step but the SQL Server ones, which belong
    // to the store of the step shown.
    Collect: function () {
        var settings = SecurityWizard.Settings;
        var e = SecurityWizard.Element;
        settings.AuthenticationMode = e("rbAuthWindows").checked ? "Windows" : "Forms";
        settings.EnableTokens = e("chkRequireTokens").checked;
        settings.RoleSettings.AddBuiltInRoles = e("chkBuiltInRoles").checked;
        settings.SmtpSettings = SecurityWizard.SmtpInfo();
        if (SecurityWizard.Step === 1 || SecurityWizard.Step === 5) {
            var databases = document.getElementById("lstDatabases");
            SecurityWizard.SqlStore(SecurityWizard.Step).ConnectionStringInfo = {
                Name: "AgsUserStore", Server: e("txtSqlServer").value, Database: databases ? databases.value : "", UseTrusted: true
            };
        }
    },

    SmtpInfo: function () {
        var e = SecurityWizard.Element;
        return {
            Server: e("txtSmtpServer").value, Port: parseInt(e("txtSmtpPort").value, 10) || 25, FromAddress: e("txtSmtpFrom").value,
            UserName: e("txtSmtpUser").value, Password: e("txtSmtpPassword").value
        };
    },

    Next: function () {
        SecurityWizard.Collect();
        SecurityWizard.History.push(SecurityWizard.Step);
        SecurityWizard.ShowStep(SecurityWizard.NextStep(SecurityWizard.Step));
    },

    Previous: function () {
        SecurityWizard.Collect();
        if (SecurityWizard.History.length > 0)
            SecurityWizard.ShowStep(SecurityWizard.History.pop());
    },

    Finish: function () {
        SecurityWizard.Collect();
        SecurityWizard.ShowMessage("", false);
        CallbackButton.Invoke(SecurityWizard.btnFinishWizardClientID, { securityinfo: JSON.stringify(SecurityWizard.Settings) });
    },

    ConnectServer: function () {
        SecurityWizard.ShowMessage("", false);
        CallbackButton.Invoke(SecurityWizard.btnConnectServerClientID, {
            providerinfo: JSON.stringify({ Name: "AgsUserStore", Server: SecurityWizard.Element("txtSqlServer").value, UseTrusted: true })
        });
    },

    TestSmtp: function () {
        SecurityWizard.ShowMessage("", false);
        CallbackButton.Invoke(SecurityWizard.btnTestClientID, { smtpinfo: JSON.stringify(SecurityWizard.SmtpInfo()) });
    },

    ShowMessage: function (message, isError) {
        var element = SecurityWizard.Element("SecurityWizardMessage");
        element.textContent = message;
        element.className = isError ? "error" : "";
    },

    // location: where the settings are kept now; the page shows them anew.
    OnSuccessfulSave: function (location, tokensEnabled, tokensRecommended) {
        SecurityWizard.ShowMessage("The security settings were saved: " + location + ".", false);
        setTimeout(function () { window.location.reload(); }, 1500);
    },

    OnSaveFail: function (message) {
        SecurityWizard.ShowMessage(message, true);
    }
};

// The store steps' radio buttons (those of the custom providers' lists among them).
function SecurityStoreType_OnRadioClicked(radio) {
    var store = SecurityWizard.Settings.MembershipSettings;
    store.IsSql = radio.id === "rbStoreSql";
    store.Name = radio.value;
}

function SecurityRoleType_OnRadioClicked(radio) {
    var store = SecurityWizard.Settings.RoleSettings;
    store.IsSql = radio.id === "rbRolesSql";
    store.Name = radio.value;
    store.IsEnabled = true;
}

// The result of the SQL Server step's connect: the databases are in the list when there is no error.
function SecuritySQLSettings_FinishConnectServer(error, hasDatabases, trusted) {
    SecurityWizard.ShowMessage(error || "", !!error);
}

function SecuritySMTPSettings_OnTestSuccess(message) {
    SecurityWizard.ShowMessage(message, false);
}

function SecuritySMTPSettings_OnTestFail(message) {
    SecurityWizard.ShowMessage(message, true);
}
