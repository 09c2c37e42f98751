// The Publish GIS Resource page's client object, as its wizard control's code-behind
// (PublishGISResource.ascx.cs) calls it: the startup script sets its ids and texts, and the results
// of the control's callbacks (btnValidateGISResource, btnFinishWizard) call the members below.
var PublishWizard = {
    // What the last validation found: the service type, its service JSON and the capabilities it
    // may not enable (comma-separated).
    ServiceType: "",
    ServiceJSON: null,
    DisallowedCapabilities: "",
    AntiAliasing: "",
    TextAntiAliasing: "",

    // The resource browse image: shows the file browser's modal panel.
    ShowFileBrowserComponent: function () {
        var popup = $find(PublishWizard.FileBrowserModalExtenderID);
        if (popup)
            popup.show();
    },

    OnValidationSuccess: function (serviceType, serviceJSON, disallowedCapabilities) {
        PublishWizard.ServiceType = serviceType;
        PublishWizard.ServiceJSON = serviceJSON;
        PublishWizard.DisallowedCapabilities = disallowedCapabilities;
    },

    _setAntiAliasingValuesForMsd: function (antiAliasing, textAntiAliasing) {
        PublishWizard.AntiAliasing = antiAliasing;
        PublishWizard.TextAntiAliasing = textAntiAliasing;
    },

    DisplayResourceError: function (message) {
        alert(message);
    },

    // returnUrl: the Manage Services page of the service's folder.
    OnSuccessfulPublish: function (returnUrl) {
        location.href = returnUrl;
    },

    OnPublishFail: function (message) {
        alert(message);
    }
};
