// The service wizard page's client objects, as its code-behind (Services_Wizard.aspx.cs), its
// user controls and the services list's templates call them. The wizard's steps are the tabs of
// ServiceWizardTabContainer; Next checks the step through the page's callbacks (the service name on
// General, the resource on Parameters), whose results go on to the next step; Finish checks the
// resource and sends the service (ServiceInfo) to btnFinishWizard.

// Texts, ids and file-type tables that the wizard's startup script sets for the wizard's steps.
var Constants = {};
var ExtensionConfigurator = {};
var FileExtensionValidator = {};

var ServiceWizard = {
    ServiceInfo: {},
    CurrentServiceType: "",
    IsEditMode: false,
    ServiceName: "",
    CurrentFolder: "",
    // What the map document callbacks found: its data frames, and the map service of a GP service.
    DataFrames: [],
    MapServiceForGPService: "",

    Tabs: function () {
        return $find("ServiceWizardTabContainer");
    },

    GoToStep: function (index) {
        var tabs = ServiceWizard.Tabs();
        if (tabs && index >= 0 && index < tabs.get_tabs().length)
            tabs.set_activeTabIndex(index);
    },

    GoToPreviousStep: function () {
        ServiceWizard.GoToStep(ServiceWizard.Tabs().get_activeTabIndex() - 1);
    },

    // Moves on once the callback that checked the step has returned.
    GoToNextStepWithDelay: function () {
        setTimeout(function () { ServiceWizard.GoToStep(ServiceWizard.Tabs().get_activeTabIndex() + 1); }, 0);
    },

    ResourceArguments: function () {
        var properties = ServiceWizard.ServiceInfo.Properties || {};
        return { resourceFileName: properties.FilePath || "", currentServiceType: ServiceWizard.CurrentServiceType, isEdit: ServiceWizard.IsEditMode };
    },

    ValidateBeforeNextStep: function () {
        var step = ServiceWizard.Tabs().get_activeTabIndex();
        if (step === 0 && !ServiceWizard.IsEditMode)
            CallbackButton.Invoke("btnValidateServiceName", { name: ServiceWizard.ServiceName });
        else if (step === 1)
            CallbackButton.Invoke("btnValidateResourceBeforeNext", ServiceWizard.ResourceArguments());
        else
            ServiceWizard.GoToNextStepWithDelay();
    },

    ValidateBeforeFinish: function () {
        CallbackButton.Invoke("btnValidateResourceBeforeFinish", ServiceWizard.ResourceArguments());
    },

    FinishWizardWithDelay: function () {
        setTimeout(ServiceWizard.InitiateWizardFinish, 0);
    },

    InitiateWizardFinish: function () {
        ServiceWizard.ServiceInfo.Name = ServiceWizard.ServiceName;
        CallbackButton.Invoke("btnFinishWizard", {
            service: JSON.stringify(ServiceWizard.ServiceInfo),
            serviceType: ServiceWizard.CurrentServiceType,
            isEdit: ServiceWizard.IsEditMode,
            start: true,
            currentFolder: ServiceWizard.CurrentFolder
        });
    },

    OnSuccessfulPublish: function () {
        location.href = "OrganizeServices.aspx";
    },

    OnPublishFail: function (message) {
        alert(message);
    },

    // The service type list: a new service of the chosen type (its ServiceInfo comes back).
    OnChangeServiceType: function (list) {
        ServiceWizard.CurrentServiceType = list.value;
        CallbackButton.Invoke("btnChangeServiceType", { serviceType: list.value });
    },

    DisplayServiceNameError: function (message) {
        alert(message);
    },

    ClearServiceNameError: function () {
    },

    // display: the function that shows the error (DisplayResourceNameError, DisplayResourcePathError).
    ValidationError: function (display) {
        display();
    },

    // mapServiceName: the map service that goes with a GP service (none without one).
    ShowMapServiceForGPService: function (mapServiceName) {
        ServiceWizard.MapServiceForGPService = mapServiceName || "";
    },

    // dataFrames: the map document's data frames, comma-separated.
    AddMapLayerDataFrames: function (dataFrames) {
        ServiceWizard.DataFrames = dataFrames ? dataFrames.split(",") : [];
    },

    // A text box for a whole number: lets digits and editing keys through.
    OnKeyDownValidateDigit: function (e) {
        return e.key.length !== 1 || (e.key >= "0" && e.key <= "9");
    }
};

function DisplayResourceNameError() {
    alert(Constants.ResourceNameRequired);
}

function DisplayResourcePathError() {
    alert(Constants.ResourcePathInvalid);
}

function ClearAllErrors() {
}
