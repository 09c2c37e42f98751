// The service wizard page's client objects, as its code-behind (Services_Wizard.aspx.cs), its
// user controls and the services list's templates call them. The wizard's steps are the tabs of
// ServiceWizardTabContainer; Next checks the step through the page's callbacks (the service name on
// General, the resource on Parameters), whose results go on to the next step; Finish checks the
// resource and sends the service (ServiceInfo) to btnFinishWizard.

// Texts, ids and file-type tables that the wizard's startup script sets for the wizard's steps.
var Constants = {};
// The capabilities tab's extension panel (btnLoadSaveConfigurator): the open extension, the ids of
// its inputs that the configurator reads back, and what to do once its properties are saved.
var ExtensionConfigurator = {
    Current: "",
    IDsToMonitor: [],
    AfterSave: null,

    // The open panel's inputs by id: a box or option "checked" or "", others their value.
    Request: function () {
        var request = {};
        ExtensionConfigurator.IDsToMonitor.forEach(function (id) {
            var e = document.getElementById(id);
            if (e)
                request[id] = e.type === "checkbox" || e.type === "radio" ? (e.checked ? "checked" : "") : e.value;
        });
        return JSON.stringify(request);
    },

    Enabled: function (typeName) {
        var found = false;
        (ServiceWizard.ServiceInfo.Extensions || []).forEach(function (ext, i) {
            var box = document.getElementById("chkExtension" + i);
            if (ext.TypeName === typeName && box)
                found = box.checked;
        });
        return found;
    },

    // An extension's web capabilities as boxes that set them (those the user may not change shown
    // always on).
    ShowCapabilities: function (ext, container) {
        container.innerHTML = "";
        (ext.WebCapabilities || []).forEach(function (capability) {
            var row = document.createElement("div");
            row.innerHTML = '<label><input type="checkbox" /><span></span></label>';
            var box = row.getElementsByTagName("input")[0];
            box.checked = !!capability.Enabled;
            box.disabled = !capability.AllowChange;
            box.onclick = function () { capability.Enabled = box.checked; };
            row.getElementsByTagName("span")[0].textContent = (capability.DisplayName || capability.Name) + (capability.AllowChange ? "" : " " + (ExtensionConfigurator.LblAlwaysEnabled || ""));
            container.appendChild(row);
        });
    },

    // Saves the open panel (if any) and opens typeName's (none: the open one stays); finish: the
    // wizard's Finish follows the save.
    LoadSave: function (typeName, finish) {
        ServiceWizard.ReadInputs();
        var previous = ExtensionConfigurator.Current;
        ExtensionConfigurator.Current = typeName || previous;
        (ServiceWizard.ServiceInfo.Extensions || []).forEach(function (ext) {
            if (typeName && ext.TypeName === typeName)
                ExtensionConfigurator.ShowCapabilities(ext, document.getElementById("ExtensionCapabilities"));
        });
        CallbackButton.Invoke("btnLoadSaveConfigurator", {
            serviceName: ServiceWizard.ServiceName,
            serviceType: ServiceWizard.CurrentServiceType,
            extensionTypeName: finish ? "" : ExtensionConfigurator.Current,
            enabled: ExtensionConfigurator.Enabled(ExtensionConfigurator.Current),
            prevExt: previous,
            prevExtEnabled: previous ? ExtensionConfigurator.Enabled(previous) : false,
            request: previous ? ExtensionConfigurator.Request() : "{}",
            finish: !!finish
        });
    },

    // Saves the open panel, then goes on (at once without one).
    Save: function (then) {
        if (!ExtensionConfigurator.Current)
            return then();
        ExtensionConfigurator.AfterSave = then;
        ExtensionConfigurator.LoadSave(null, false);
    },

    SavePropertiesForExtension: function (typeName, properties, info) {
        (ServiceWizard.ServiceInfo.Extensions || []).forEach(function (ext) {
            if (ext.TypeName === typeName) {
                ext.Properties = properties;
                ext.Info = info;
            }
        });
        var then = ExtensionConfigurator.AfterSave;
        ExtensionConfigurator.AfterSave = null;
        if (then)
            then();
    }
};
// The file types of each service type's resource (FileExtensionMapping, which the startup script
// sets): a resource of another type is refused with the resource path error (a type without any
// takes every resource).
var FileExtensionValidator = {
    Validate: function (path) {
        var extensions = FileExtensionValidator.FileExtensionMapping[ServiceWizard.CurrentServiceType] || [];
        var extension = (/\.[^.\\\/]*$/.exec(path) || [""])[0].toLowerCase();
        if (!path || !extensions.length || extensions.some(function (e) { return e.toLowerCase() === extension; }))
            return true;
        DisplayResourcePathError();
        return false;
    }
};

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

    // The next shown tab in the direction (+1 or -1); a hidden one (Caching on a new service) is
    // passed over.
    Step: function (direction) {
        var tabs = ServiceWizard.Tabs(), all = tabs.get_tabs(), index = tabs.get_activeTabIndex() + direction;
        while (index > 0 && index < all.length - 1 && !all[index].get_enabled())
            index += direction;
        ServiceWizard.GoToStep(index);
    },

    GoToPreviousStep: function () {
        ServiceWizard.Step(-1);
    },

    // Moves on once the callback that checked the step has returned.
    GoToNextStepWithDelay: function () {
        setTimeout(function () { ServiceWizard.Step(1); }, 0);
    },

    ResourceArguments: function () {
        return { resourceFileName: ServiceParameters.ResourcePath(), currentServiceType: ServiceWizard.CurrentServiceType, isEdit: ServiceWizard.IsEditMode };
    },

    ValidateBeforeNextStep: function () {
        ServiceWizard.ReadInputs();
        var step = ServiceWizard.Tabs().get_activeTabIndex();
        if (step === 0 && !ServiceWizard.IsEditMode)
            CallbackButton.Invoke("btnValidateServiceName", { name: ServiceWizard.ServiceName });
        else if (step === 1 && ServiceParameters.ResourceProperty() && !FileExtensionValidator.Validate(ServiceParameters.ResourcePath()))
            return;
        else if (step === 1 && ServiceParameters.ResourceProperty())
            CallbackButton.Invoke("btnValidateResourceBeforeNext", ServiceWizard.ResourceArguments());
        else if (step === 1 && ServiceWizard.CurrentServiceType === "SearchServer" && !SearchServiceParameters.Validate())
            return;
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
        ServiceParameters.Load(info);
        // The edited service's document: its data frames, the service's own selected.
        if (ServiceWizard.IsEditMode && ServiceParameters.Shown(document.getElementById("ddlDataFrame")))
            ServiceWizard.RetrieveDataFrames();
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
                return ExtensionConfigurator.ShowCapabilities(ext, document.getElementById("pnlWebCapabilities"));
            var row = document.createElement("div");
            row.innerHTML = '<input type="checkbox" id="chkExtension' + i + '" /><label for="chkExtension' + i + '"></label>';
            row.firstChild.checked = !!ext.Enabled;
            row.firstChild.onclick = function () { ExtensionConfigurator.LoadSave(ext.TypeName, false); };
            row.lastChild.onclick = function (e) { e.preventDefault(); ExtensionConfigurator.LoadSave(ext.TypeName, false); };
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
        info.DataFrame = value("ddlDataFrame") || info.DataFrame;
        ServiceParameters.Read(info);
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
        if (ServiceWizard.CurrentServiceType === "SearchServer" && !SearchServiceParameters.Validate())
            return;
        // A type without a resource (geometry, search) has none to check.
        if (!ServiceParameters.ResourceProperty())
            return ServiceWizard.FinishWizardWithDelay();
        if (!FileExtensionValidator.Validate(ServiceParameters.ResourcePath()))
            return;
        CallbackButton.Invoke("btnValidateResourceBeforeFinish", ServiceWizard.ResourceArguments());
    },

    // The open extension panel is saved first; its answer then finishes.
    FinishWizardWithDelay: function () {
        if (ExtensionConfigurator.Current)
            setTimeout(function () { ExtensionConfigurator.LoadSave(null, true); }, 0);
        else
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

    // The Summary tab (the last) shows the service as its inputs stand (btnGetServiceSummary).
    OnActiveTabChanged: function () {
        var tabs = ServiceWizard.Tabs();
        if (tabs.get_activeTabIndex() !== tabs.get_tabs().length - 1)
            return;
        ServiceWizard.ReadInputs();
        ServiceWizard.ServiceInfo.Name = ServiceWizard.ServiceName;
        ExtensionConfigurator.Save(function () {
            CallbackButton.Invoke("btnGetServiceSummary", { service: JSON.stringify(ServiceWizard.ServiceInfo), serviceType: ServiceWizard.CurrentServiceType });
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
        ExtensionConfigurator.Current = "";
        document.getElementById("ExtensionPropertyPage").innerHTML = document.getElementById("ExtensionCapabilities").innerHTML = "";
        ServiceWizard.TypeChanging = true;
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
    // the document's active one, the service's own frame selected (else the active one is read).
    AddMapLayerDataFrames: function (dataFrames) {
        ServiceWizard.DataFrames = dataFrames ? dataFrames.split(",") : [];
        var list = document.getElementById("ddlDataFrame");
        list.options.length = 0;
        list.add(new Option(Constants.ActiveDataFrameString || "(active)", ""));
        ServiceWizard.DataFrames.forEach(function (frame) { list.add(new Option(frame, frame)); });
        var current = ServiceWizard.ServiceInfo.DataFrame;
        if (current && ServiceWizard.DataFrames.indexOf(current) >= 0)
            list.value = current;
        else
            CallbackButton.Invoke("btnRetrieveMapActiveDataFrame", { mappath: document.getElementById("txtResourcePath").value.trim() });
    },

    // The resource path's browse image: the file browser (gdbBrowser) in its modal panel; a
    // picked resource fills the path and reads its data frames.
    ShowFileBrowserComponent: function () {
        FileBrowser.SetHandler(ServiceWizard.FileBrowserComponentID, ServiceWizard.OnResourcePicked);
        $find("browserModalDialogExtender").show();
    },

    OnResourcePicked: function (path) {
        $find("browserModalDialogExtender").hide();
        document.getElementById("txtResourcePath").value = path;
        ServiceParameters.OnResourceChanged();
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

// The type list's answer (btnChangeServiceType) is a new ServiceInfo: the tabs show it, with the
// name and description typed so far.
(function () {
    var info = ServiceWizard.ServiceInfo;
    Object.defineProperty(ServiceWizard, "ServiceInfo", {
        get: function () { return info; },
        set: function (value) {
            var old = info;
            info = value;
            if (ServiceWizard.TypeChanging && value) {
                ServiceWizard.TypeChanging = false;
                value.Description = value.Description || old.Description;
                ServiceWizard.LoadInputs();
            }
        }
    });
})();

document.addEventListener("DOMContentLoaded", function () { ServiceWizard.LoadInputs(); });
