// The service wizard's Parameters step's client object: the wizard's and the Parameters control's
// code-behind (Services_Wizard.aspx.cs, ServiceParameters.ascx.cs) set the image service's
// parameters and the step's texts and ids on it. The step's rows (ServiceParameters.ascx) show for
// the service types in their data-types; an input with data-property edits that property of
// ServiceWizard.ServiceInfo. An image service's resource answers, through btnImageServiceParams, what
// it allows (compressions, mosaic methods, fields, metadata levels, counts) and its image type.
var ServiceParameters = {
    // The property that names each type's resource, and the prompt (in Constants) that labels it.
    Resources: {
        MapServer: ["FilePath", "MapServicePrompt"],
        GlobeServer: ["FilePath", "GlobeServicePrompt"],
        GeoDataServer: ["FilePath", "GeoDataServicePrompt"],
        GPServer: ["ToolBox", "GPServicePrompt"],
        GeocodeServer: ["Locator", "GeocodeServicePrompt"],
        ImageServer: ["Path", "ImageServicePrompt"]
    },

    // The image inputs that the resource's own values fill (the value in ServiceParameters).
    Defaults: {
        AllowedCompressions: "CompressionMethods",
        AllowedMosaicMethods: "MosaicMethods",
        AllowedFields: "VisibleFields",
        MaxMosaicImageCount: "MaxMosaicImageCount",
        MaxDownloadImageCount: "MaxDownloadImageCount",
        MaxRecordCount: "MaxRecordCount",
        DefaultCompressionQuality: "DefaultCompressionQuality"
    },

    // The allowed lists: the values the resource offers and the list's header.
    Lists: {
        AllowedCompressions: ["CompressionMethods", "LblCompressionListHeader"],
        AllowedMosaicMethods: ["MosaicMethods", "LblMosaicListHeader"],
        AllowedFields: ["VisibleFields", "LblFieldsListHeader"]
    },

    Type: function () {
        return ServiceWizard.CurrentServiceType;
    },

    Rows: function () {
        return Array.prototype.slice.call(document.getElementById("tblServiceParameters").rows);
    },

    Inputs: function () {
        return Array.prototype.slice.call(document.querySelectorAll("#tblServiceParameters [data-property]"));
    },

    Shown: function (element) {
        while (element && element.tagName !== "TR")
            element = element.parentNode;
        return !!element && element.style.display !== "none";
    },

    ResourceProperty: function () {
        return (ServiceParameters.Resources[ServiceParameters.Type()] || [])[0];
    },

    // The resource path as ServiceInfo holds it (what the resource checks send).
    ResourcePath: function () {
        var property = ServiceParameters.ResourceProperty();
        return property ? (ServiceWizard.ServiceInfo.Properties || {})[property] || "" : "";
    },

    // The rows of the wizard's service type, the resource labelled by the type's prompt.
    Show: function () {
        var type = ServiceParameters.Type();
        ServiceParameters.Rows().forEach(function (row) {
            var types = " " + (row.getAttribute("data-types") || "") + " ";
            row.style.display = types.indexOf(" " + type + " ") >= 0 ? "" : "none";
        });
        var prompt = (ServiceParameters.Resources[type] || [])[1];
        var label = document.getElementById("txtResourcePath").parentNode.previousSibling;
        if (prompt && Constants[prompt])
            label.textContent = Constants[prompt];
    },

    // A list of server directories of a type (0 output, 1 cache, 2 jobs), with "none", the first
    // of them ("::use_first", a new service's default) and the value itself when it isn't one of them.
    FillDirectories: function (list, value) {
        var type = parseInt(list.getAttribute("data-directory"), 10);
        var directories = (ServiceWizard.ServerDirectories || []).filter(function (directory) { return directory.Type === type; });
        list.options.length = 0;
        list.add(new Option(Constants.ServerDirectoryNone || "None", ""));
        if (value === "::use_first" && directories.length)
            list.add(new Option(directories[0].Path + " (the first)", value));
        directories.forEach(function (directory) {
            list.add(new Option(directory.Path, directory.Path));
        });
        ServiceParameters.Select(list, value);
    },

    Select: function (list, value) {
        value = value || "";
        if (!Array.prototype.some.call(list.options, function (o) { return o.value === value; }))
            list.add(new Option(value, value));
        list.value = value;
    },

    // A directory list's choice puts its url into its virtual directory box.
    OnDirectoryChanged: function (list) {
        var box = document.getElementById(list.getAttribute("data-virtual"));
        (ServiceWizard.ServerDirectories || []).forEach(function (directory) {
            if (directory.Path === list.value && box)
                box.value = directory.Url || "";
        });
    },

    // The step's inputs from ServiceInfo.
    Load: function (info) {
        var properties = info.Properties || {};
        ServiceParameters.Show();
        var resource = ServiceParameters.ResourceProperty();
        document.getElementById("txtResourcePath").value = resource ? properties[resource] || info[resource] || "" : "";
        document.getElementById("ddlImageReturnTypes").options[0].text = Constants.ImageReturnTypeMIMEOnly || "MIME";
        document.getElementById("ddlImageReturnTypes").options[1].text = Constants.ImageReturnTypeMIMEPlusURL || "MIME and URL";
        var isImage = ServiceParameters.Type() === "ImageServer";
        if (isImage) {
            PopulateResamplingDropdown();
            PopulateItemMetadataLevels();
            ServiceParameters.FillMosaicMethods((properties.AllowedMosaicMethods || ServiceParameters.MosaicMethods || "").split(","));
        }
        ServiceParameters.Inputs().forEach(function (input) {
            var name = input.getAttribute("data-property");
            var value = properties[name];
            if (name === "SOMCacheDir")
                value = info.SOMCacheDir || (info.CacheDir || "").replace(/[\\\/][^\\\/]*$/, "");
            if (isImage && !value && ServiceParameters.Defaults[name])
                value = ServiceParameters[ServiceParameters.Defaults[name]];
            if (input.getAttribute("data-directory")) {
                ServiceParameters.FillDirectories(input, value);
                input.onchange = function () { ServiceParameters.OnDirectoryChanged(input); };
            }
            else if (input.tagName === "SELECT") {
                if (value)
                    ServiceParameters.Select(input, value);
            }
            else
                input.value = value === null || value === undefined ? "" : value;
        });
        if (isImage)
            ServiceParameters.EnableRows(ServiceParameters.ImageType);
        if (ServiceParameters.Type() === "SearchServer")
            SearchServiceParameters.Load(info);
    },

    // ServiceInfo from the shown inputs (a property that ServiceInfo also carries at its top
    // level is set there too).
    Read: function (info) {
        info.Properties = info.Properties || {};
        // An empty input adds no property the service didn't have.
        var set = function (name, value) {
            if (value === "" && !(name in info.Properties) && !(name in info))
                return;
            info.Properties[name] = value;
            if (Object.prototype.hasOwnProperty.call(info, name))
                info[name] = value;
        };
        var resource = ServiceParameters.ResourceProperty();
        if (resource)
            set(resource, document.getElementById("txtResourcePath").value.trim());
        if (ServiceParameters.Shown(document.getElementById("ddlDataFrame")))
            set("DataFrame", info.DataFrame || "");
        ServiceParameters.Inputs().forEach(function (input) {
            if (ServiceParameters.Shown(input))
                set(input.getAttribute("data-property"), input.value.trim());
        });
        if (ServiceParameters.Type() === "SearchServer")
            SearchServiceParameters.Read(info);
    },

    // A typed or picked resource: one of another file type is refused, an image's parameters
    // (btnImageServiceParams), a map document's data frames.
    OnResourceChanged: function () {
        var path = document.getElementById("txtResourcePath").value.trim();
        if (!FileExtensionValidator.Validate(path))
            return;
        if (ServiceParameters.Type() === "ImageServer") {
            if (path)
                CallbackButton.Invoke("btnImageServiceParams", { resourceFileName: path, serviceType: "ImageServer" });
        }
        else if (ServiceParameters.Shown(document.getElementById("ddlDataFrame")))
            ServiceWizard.RetrieveDataFrames();
    },

    // The image rows that apply to the image type: none of a cache definition's (".iscdef"),
    // a single raster's ("RasterDataset") but not the mosaic ones, all of a mosaic's.
    EnableRows: function (imageType) {
        ServiceParameters.Rows().forEach(function (row) {
            var kind = row.getAttribute("data-image");
            if (!kind || (" " + row.getAttribute("data-types") + " ").indexOf(" ImageServer ") < 0)
                return;
            var enabled = imageType === ".iscdef" ? false : imageType === "RasterDataset" ? kind !== "mosaic" : true;
            row.style.opacity = enabled ? "" : "0.5";
            Array.prototype.forEach.call(row.querySelectorAll("input, select"), function (input) { input.disabled = !enabled; });
        });
    },

    FillMosaicMethods: function (methods) {
        var list = document.getElementById("ddlDefaultMosaicMethod"), value = list.value;
        list.options.length = 0;
        methods.forEach(function (method) {
            if (method)
                list.add(new Option(method, method));
        });
        if (value)
            list.value = value;
    },

    // The allowed list of an input (AllowedCompressions, ...): a box for each value the resource
    // offers, ticked for those the input allows.
    ShowAllowedList: function (name) {
        var list = ServiceParameters.Lists[name];
        var offered = (ServiceParameters[list[0]] || "").split(",").filter(function (v) { return v; });
        var allowed = document.querySelector("[data-property='" + name + "']").value.split(",");
        var items = document.getElementById("allowedListItems");
        items.innerHTML = "";
        offered.forEach(function (value, i) {
            var row = document.createElement("div");
            row.innerHTML = '<input type="checkbox" id="chkAllowed' + i + '" /><label for="chkAllowed' + i + '"></label>';
            row.firstChild.checked = allowed.indexOf(value) >= 0;
            row.firstChild.value = value;
            row.lastChild.textContent = value;
            items.appendChild(row);
        });
        if (!offered.length)
            items.textContent = "Choose the image data source first: its values are listed here.";
        document.getElementById("allowedListTitle").textContent = ServiceParameters[list[1]] || name;
        ServiceParameters.AllowedListName = name;
        $find(ServiceParameters.AllowedListModalPopupId).show();
    },

    OnAllowedListOK: function () {
        var ticked = Array.prototype.filter.call(document.querySelectorAll("#allowedListItems input"), function (box) { return box.checked; })
            .map(function (box) { return box.value; });
        document.querySelector("[data-property='" + ServiceParameters.AllowedListName + "']").value = ticked.join(",");
        if (ServiceParameters.AllowedListName === "AllowedMosaicMethods")
            ServiceParameters.FillMosaicMethods(ticked);
        ServiceParameters.HideAllowedList();
    },

    HideAllowedList: function () {
        $find(ServiceParameters.AllowedListModalPopupId).hide();
    }
};

// The image parameters' answer (btnImageServiceParams): the rows for the image type, the inputs
// filled with what the resource allows.
function EnableDisableImageProperties(imageType) {
    ServiceParameters.ImageType = imageType;
    ServiceParameters.EnableRows(imageType);
    for (var name in ServiceParameters.Defaults) {
        var input = document.querySelector("[data-property='" + name + "']");
        if (input)
            input.value = ServiceParameters[ServiceParameters.Defaults[name]] || "";
    }
    ServiceParameters.FillMosaicMethods((ServiceParameters.MosaicMethods || "").split(","));
}

// The resampling methods (ServiceParameters.ResamplingValues), by their index.
function PopulateResamplingDropdown() {
    var list = document.getElementById("ddlResampling"), value = list.value;
    list.options.length = 0;
    (ServiceParameters.ResamplingValues || "").split(",").forEach(function (method, i) {
        list.add(new Option(method, String(i)));
    });
    if (value)
        list.value = value;
}

// The raster metadata levels the resource offers (ServiceParameters.ItemMetadataLevels).
function PopulateItemMetadataLevels() {
    var list = document.getElementById("ddlItemMetadataLevel"), value = list.value;
    list.options.length = 0;
    (ServiceParameters.ItemMetadataLevels || "").split(",").forEach(function (level) {
        if (level)
            list.add(new Option(level, level));
    });
    if (value && Array.prototype.some.call(list.options, function (o) { return o.value === value; }))
        list.value = value;
}
