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
        ServiceWizard.ReadInputs();
        var step = ServiceWizard.Tabs().get_activeTabIndex();
        if (step === 0 && !ServiceWizard.IsEditMode)
            CallbackButton.Invoke("btnValidateServiceName", { name: ServiceWizard.ServiceName });
        else if (step === 1)
            CallbackButton.Invoke("btnValidateResourceBeforeNext", ServiceWizard.ResourceArguments());
        else
            ServiceWizard.GoToNextStepWithDelay();
    },

    // The tabs' inputs from ServiceInfo (when the page opens) and back (before a step is checked).
    LoadInputs: function () {
        var info = ServiceWizard.ServiceInfo;
        var set = function (id, value) { var e = document.getElementById(id); if (e) e.value = value === null || value === undefined ? "" : value; };
        set("txtServiceName", (ServiceWizard.ServiceName || info.Name || "").replace(/^.*\//, ""));
        document.getElementById("txtServiceName").readOnly = ServiceWizard.IsEditMode;
        set("txtServiceDescription", info.Description);
        set("txtResourcePath", info.FilePath || (info.Properties || {}).FilePath);
        if (info.DataFrame)
            ServiceWizard.AddMapLayerDataFrames(info.DataFrame);
        document.getElementById("chkWebEnabled").checked = !!info.WebEnabled;
        document.getElementById(info.IsPooled ? "rbPooled" : "rbNotPooled").checked = true;
        set("txtMinInstances", info.MinInstances);
        set("txtMaxInstances", info.MaxInstances);
        set("txtWaitTimeout", info.WaitTimeout);
        set("txtUsageTimeout", info.UsageTimeout);
        set("ddlIsolation", info.IsolationLevel);
        set("txtInstancesPerContainer", info.InstancesPerContainer);
        set("txtRecycleInterval", info.RecycleInterval);
        set("txtRecycleStartTime", info.RecycleStartTime);
        var panel = document.getElementById("pnlExtensions");
        panel.innerHTML = "";
        (info.Extensions || []).forEach(function (ext, i) {
            if (ext.TypeName === ServiceWizard.CurrentServiceType)
                return;
            var row = document.createElement("div");
            row.innerHTML = '<input type="checkbox" id="chkExtension' + i + '" /><label for="chkExtension' + i + '"></label>';
            row.firstChild.checked = !!ext.Enabled;
            row.lastChild.textContent = ext.DisplayName;
            panel.appendChild(row);
        });
    },

    ReadInputs: function () {
        var info = ServiceWizard.ServiceInfo;
        var value = function (id) { return document.getElementById(id).value; };
        var number = function (id, old) { var n = parseInt(value(id), 10); return isNaN(n) ? old : n; };
        if (!ServiceWizard.IsEditMode)
            ServiceWizard.ServiceName = value("txtServiceName").trim();
        info.Description = value("txtServiceDescription");
        info.FilePath = value("txtResourcePath").trim();
        info.Properties = info.Properties || {};
        info.Properties.FilePath = info.FilePath;
        info.DataFrame = value("ddlDataFrame") || info.DataFrame;
        info.WebEnabled = document.getElementById("chkWebEnabled").checked;
        info.IsPooled = document.getElementById("rbPooled").checked;
        info.MinInstances = number("txtMinInstances", info.MinInstances);
        info.MaxInstances = number("txtMaxInstances", info.MaxInstances);
        info.WaitTimeout = number("txtWaitTimeout", info.WaitTimeout);
        info.UsageTimeout = number("txtUsageTimeout", info.UsageTimeout);
        info.IsolationLevel = number("ddlIsolation", info.IsolationLevel);
        info.InstancesPerContainer = number("txtInstancesPerContainer", info.InstancesPerContainer);
        info.RecycleInterval = number("txtRecycleInterval", info.RecycleInterval);
        info.RecycleStartTime = value("txtRecycleStartTime") || info.RecycleStartTime;
        (info.Extensions || []).forEach(function (ext, i) {
            var box = document.getElementById("chkExtension" + i);
            if (box)
                ext.Enabled = box.checked;
        });
        if (document.getElementById("chkIsCached"))
            ServiceCaching.Keep();
    },

    ValidateBeforeFinish: function () {
        ServiceWizard.ReadInputs();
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
        ClientSideMessageDisplay.DisplayErrorMessageInModalDialog("server", message, null);
    },

    // The service type list: a new service of the chosen type (its ServiceInfo comes back).
    OnChangeServiceType: function (list) {
        ServiceWizard.ReadInputs();
        ServiceWizard.CurrentServiceType = list.value;
        CallbackButton.Invoke("btnChangeServiceType", { serviceType: list.value });
    },

    DisplayServiceNameError: function (message) {
        ServiceWizard.GoToStep(0);
        document.getElementById("lblServiceNameError").textContent = message;
    },

    ClearServiceNameError: function () {
        document.getElementById("lblServiceNameError").textContent = "";
    },

    // display: the function that shows the error (DisplayResourceNameError, DisplayResourcePathError).
    ValidationError: function (display) {
        display();
    },

    // mapServiceName: the map service that goes with a GP service (none without one).
    ShowMapServiceForGPService: function (mapServiceName) {
        ServiceWizard.MapServiceForGPService = mapServiceName || "";
    },

    // The data frames of the map document in the resource path (btnRetrieveMapDataFrames), then
    // its active one (btnRetrieveMapActiveDataFrame).
    RetrieveDataFrames: function () {
        var path = document.getElementById("txtResourcePath").value.trim();
        if (path)
            CallbackButton.Invoke("btnRetrieveMapDataFrames", { mappath: path });
    },

    // dataFrames: the map document's data frames, comma-separated; the list offers them after
    // the document's active one.
    AddMapLayerDataFrames: function (dataFrames) {
        ServiceWizard.DataFrames = dataFrames ? dataFrames.split(",") : [];
        var list = document.getElementById("ddlDataFrame");
        list.options.length = 0;
        list.add(new Option(Constants.ActiveDataFrameString || "(active)", ""));
        ServiceWizard.DataFrames.forEach(function (frame) { list.add(new Option(frame, frame)); });
        CallbackButton.Invoke("btnRetrieveMapActiveDataFrame", { mappath: document.getElementById("txtResourcePath").value.trim() });
    },

    // A text box for a whole number: lets digits and editing keys through.
    OnKeyDownValidateDigit: function (e) {
        return e.key.length !== 1 || (e.key >= "0" && e.key <= "9");
    }
};

function DisplayResourceNameError() {
    ServiceWizard.GoToStep(1);
    document.getElementById("lblResourceError").textContent = Constants.ResourceNameRequired;
}

function DisplayResourcePathError() {
    ServiceWizard.GoToStep(1);
    document.getElementById("lblResourceError").textContent = Constants.ResourcePathInvalid;
}

function ClearAllErrors() {
    document.getElementById("lblResourceError").textContent = "";
    ServiceWizard.ClearServiceNameError();
}

document.addEventListener("DOMContentLoaded", function () { ServiceWizard.LoadInputs(); });
