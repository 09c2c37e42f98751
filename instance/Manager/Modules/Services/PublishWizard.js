// The Publish GIS Resource page's client object, as its wizard control's code-behind
// (PublishGISResource.ascx.cs) calls it: the startup script sets its ids and texts, and the results
// of the control's callbacks (btnValidateGISResource, btnFinishWizard) call the members below.
// Step 1 (resource, name, folder) is checked by btnValidateGISResource on Next; step 2 offers the
// capabilities the resource allows; step 3 sums up and Finish publishes through btnFinishWizard.
var PublishWizard = {
    // What the last validation found: the service type, its service JSON and the capabilities it
    // may not enable (comma-separated).
    ServiceType: "",
    ServiceJSON: null,
    DisallowedCapabilities: "",
    AntiAliasing: "",
    TextAntiAliasing: "",

    // The resource browse image: the file browser (gdbBrowser) in its modal panel; a picked
    // resource fills the path.
    ShowFileBrowserComponent: function () {
        FileBrowser.SetHandler(PublishWizard.FileBrowserComponentID, PublishWizard.OnResourcePicked);
        var popup = $find(PublishWizard.FileBrowserModalExtenderID);
        if (popup)
            popup.show();
    },

    OnResourcePicked: function (path) {
        $find(PublishWizard.FileBrowserModalExtenderID).hide();
        document.getElementById("txtPublishResource").value = path;
    },

    ShowStep: function (step) {
        for (var i = 1; i <= 3; i++)
            document.getElementById("publishStep" + i).style.display = i === step ? "" : "none";
    },

    ChangeNewFolder: function () {
        var isNew = document.getElementById("chkPublishNewFolder").checked;
        document.getElementById("txtPublishNewFolder").disabled = !isNew;
        document.getElementById(g_drlFolderClientID).disabled = isNew;
    },

    // The arguments both callbacks read.
    Arguments: function () {
        var isNew = document.getElementById("chkPublishNewFolder").checked;
        return {
            name: document.getElementById("txtPublishName").value.trim(),
            path: document.getElementById("txtPublishResource").value.trim(),
            folder: isNew ? document.getElementById("txtPublishNewFolder").value.trim() : document.getElementById(g_drlFolderClientID).value,
            isNewFolder: isNew,
            isRDS: false,
            isToolbox: false,
            serviceJSON: ""
        };
    },

    // Back at step 1 with the resource checked before: the check hands back its service JSON with
    // the capabilities as step 2 left them.
    Next1: function () {
        document.getElementById("lblPublishError").textContent = "";
        var args = PublishWizard.Arguments();
        if (PublishWizard.ServiceJSON && args.path === PublishWizard.ResourcePath) {
            PublishWizard.ReadCapabilities();
            args.serviceJSON = JSON.stringify(PublishWizard.ServiceJSON);
        }
        CallbackButton.Invoke(g_btnValidateGISResourceClientID, args);
    },

    OnValidationSuccess: function (serviceType, serviceJSON, disallowedCapabilities) {
        PublishWizard.ResourcePath = document.getElementById("txtPublishResource").value.trim();
        PublishWizard.ServiceType = serviceType;
        PublishWizard.ServiceJSON = serviceJSON;
        PublishWizard.DisallowedCapabilities = disallowedCapabilities;
        var disallowed = (disallowedCapabilities || "").split(",");
        var panel = document.getElementById("pnlPublishCapabilities");
        panel.innerHTML = "";
        (serviceJSON.Extensions || []).forEach(function (ext, i) {
            if (ext.TypeName === serviceType)
                return;
            var row = document.createElement("div");
            row.innerHTML = '<input type="checkbox" id="chkPublishCapability' + i + '" /><label for="chkPublishCapability' + i + '"></label>';
            row.firstChild.checked = !!ext.Enabled;
            row.firstChild.disabled = disallowed.indexOf(ext.TypeName) >= 0;
            row.lastChild.textContent = ext.DisplayName;
            panel.appendChild(row);
        });
        PublishWizard.ShowStep(2);
    },

    // The step 2 boxes into the service JSON; answers the names of the capabilities on.
    ReadCapabilities: function () {
        var names = [];
        (PublishWizard.ServiceJSON.Extensions || []).forEach(function (ext, i) {
            var box = document.getElementById("chkPublishCapability" + i);
            if (box)
                ext.Enabled = box.checked;
            if (ext.Enabled && ext.TypeName !== PublishWizard.ServiceType)
                names.push(ext.DisplayName);
        });
        return names;
    },

    Next2: function () {
        var names = PublishWizard.ReadCapabilities();
        var args = PublishWizard.Arguments();
        var lines = ["Name: " + args.name, "Folder: " + args.folder, "Type: " + PublishWizard.ServiceType, "Resource: " + args.path,
            (PublishWizard.PublishSummaryWebServicesText || "Capabilities") + ": " + names.join(", ")];
        var summary = document.getElementById("pnlPublishSummary");
        summary.innerHTML = "";
        lines.forEach(function (line) { var div = document.createElement("div"); div.textContent = line; summary.appendChild(div); });
        PublishWizard.ShowStep(3);
    },

    Finish: function () {
        var args = PublishWizard.Arguments();
        args.serviceJSON = JSON.stringify(PublishWizard.ServiceJSON);
        args.serviceType = PublishWizard.ServiceType;
        CallbackButton.Invoke(g_btnFinishWizardClientID, args);
    },

    _setAntiAliasingValuesForMsd: function (antiAliasing, textAntiAliasing) {
        PublishWizard.AntiAliasing = antiAliasing;
        PublishWizard.TextAntiAliasing = textAntiAliasing;
    },

    DisplayResourceError: function (message) {
        PublishWizard.ShowStep(1);
        document.getElementById("lblPublishError").textContent = message;
    },

    // returnUrl: the Manage Services page of the service's folder.
    OnSuccessfulPublish: function (returnUrl) {
        location.href = returnUrl;
    },

    OnPublishFail: function (message) {
        document.getElementById("lblPublishError").textContent = message;
    }
};
