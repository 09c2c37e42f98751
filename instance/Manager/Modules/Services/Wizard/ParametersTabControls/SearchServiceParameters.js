// The service wizard's search service parameters' client object, as their control's code-behind
// (SearchServiceParameters.ascx.cs) calls it: its startup script sets the control's ids and texts;
// the result of its btnSearchServiceSettings callback sets the service's data sources (paths),
// indexing options and status and calls PopulateSearchServiceSettings. ServiceParameters loads
// (Load) and reads (Read) them with the Parameters step: ServiceWizard.ServiceInfo carries them as
// DataSources and IndexingOptions (SearchServiceInfo); an edited service's come from the running
// service, and a service that isn't running can't have them changed.
var SearchServiceParameters = {
    RegisteredFoldersAndConnections: [],
    IndexingOptions: null,
    IndexingStatus: null,
    Disabled: false,

    Element: function (name) {
        return document.getElementById(SearchServiceParameters[name]);
    },

    List: function () {
        return SearchServiceParameters.Element("IndexDirectoryId");
    },

    Load: function (info) {
        SearchServiceParameters.RegisteredFoldersAndConnections = info.DataSources || [];
        SearchServiceParameters.IndexingStatus = null;
        SearchServiceParameters.Disabled = ServiceWizard.IsEditMode && !info.DataSources && info.Status !== 0;
        SearchServiceParameters.IndexingOptions = SearchServiceParameters.Disabled ? null : info.IndexingOptions;
        document.getElementById("lblSearchSettingsDisabled").textContent = SearchServiceParameters.Disabled ? SearchServiceParameters.SettingsDisabledMsg : "";
        ["RegisteredFoldersAndConnectionsPanelId", "IndexingOptionsPanelId"].forEach(function (panel) {
            Array.prototype.forEach.call(SearchServiceParameters.Element(panel).querySelectorAll("input, select"), function (input) {
                input.disabled = SearchServiceParameters.Disabled;
            });
        });
        SearchServiceParameters.PopulateSearchServiceSettings();
        if (ServiceWizard.IsEditMode && !info.DataSources && !SearchServiceParameters.Disabled)
            CallbackButton.Invoke(SearchServiceParameters.SearchServiceSettingsId, { servicename: ServiceWizard.ServiceName });
    },

    // The data source list, the indexing options' inputs and the indexing status.
    PopulateSearchServiceSettings: function () {
        var list = SearchServiceParameters.List();
        if (!list)
            return;
        list.options.length = 0;
        for (var i = 0; i < SearchServiceParameters.RegisteredFoldersAndConnections.length; i++) {
            var path = SearchServiceParameters.RegisteredFoldersAndConnections[i];
            list.add(new Option(path, path));
        }
        var options = SearchServiceParameters.IndexingOptions;
        if (options) {
            SearchServiceParameters.Element("RepeatIntervalInDaysId").value = options.IncrementalIndexIntervalInMinutes;
            SearchServiceParameters.Element("FullIndexRepeatIntervalId").value = options.FullIndexRepeatIntervalInDays;
            var time = (options.RepeatIntervalStartTime || "").split(" ");
            SearchServiceParameters.Element("RepeatIntervalStartTimeId").value = time[0];
            if (time[1])
                SearchServiceParameters.Element("AMPMId").value = time[1];
        }
        var status = SearchServiceParameters.IndexingStatus;
        SearchServiceParameters.Element("IndexingStatusPanelId").style.display = status ? "" : "none";
        if (status) {
            SearchServiceParameters.Element("ItemsIndexedId").textContent = status.ItemsIndexed;
            SearchServiceParameters.Element("IndexingStatusId").textContent = status.Status;
            SearchServiceParameters.Element("NextScheduledIndexingId").textContent = status.NextScheduledIndexing;
            SearchServiceParameters.Element("NextScheduledIndexingTypeId").textContent = status.NextIndexingType;
        }
    },

    // ServiceInfo's data sources and options from the inputs (a number that isn't one keeps the
    // old value; Validate tells of it).
    Read: function (info) {
        if (SearchServiceParameters.Disabled)
            return;
        info.DataSources = Array.prototype.map.call(SearchServiceParameters.List().options, function (o) { return o.value; });
        var options = info.IndexingOptions || {};
        var number = function (name, old) { var n = parseInt(SearchServiceParameters.Element(name).value, 10); return isNaN(n) ? old : n; };
        options.IncrementalIndexIntervalInMinutes = number("RepeatIntervalInDaysId", options.IncrementalIndexIntervalInMinutes);
        options.FullIndexRepeatIntervalInDays = number("FullIndexRepeatIntervalId", options.FullIndexRepeatIntervalInDays);
        options.RepeatIntervalStartTime = SearchServiceParameters.Element("RepeatIntervalStartTimeId").value.trim() + " " + SearchServiceParameters.Element("AMPMId").value;
        info.IndexingOptions = options;
    },

    // The first fault of the inputs, shown on the Parameters step; none: true.
    Validate: function () {
        var whole = function (name) { return /^\s*\d+\s*$/.test(SearchServiceParameters.Element(name).value) && parseInt(SearchServiceParameters.Element(name).value, 10) > 0; };
        var time = /^\s*(\d{1,2}):(\d{2})\s*$/.exec(SearchServiceParameters.Element("RepeatIntervalStartTimeId").value);
        var message = "";
        if (SearchServiceParameters.Disabled)
            return true;
        if (!SearchServiceParameters.List().options.length)
            message = SearchServiceParameters.InvalidIndexLocationErrorMsg;
        else if (!whole("RepeatIntervalInDaysId"))
            message = SearchServiceParameters.InvalidIndexErrorMsg;
        else if (!whole("FullIndexRepeatIntervalId"))
            message = SearchServiceParameters.InvalidFullIndexErrorMsg;
        else if (!time || +time[1] < 1 || +time[1] > 12 || +time[2] > 59)
            message = SearchServiceParameters.InvalidTimeErrorMsg;
        SearchServiceParameters.ShowError(message);
        if (message)
            ServiceWizard.GoToStep(1);
        return !message;
    },

    ShowError: function (message) {
        document.getElementById("lblResourceError").textContent = message;
    },

    // Add: the share browser in its dialog; a picked folder or geodatabase is added to the list.
    AddDataSource: function () {
        FileBrowser.SetHandler(SearchServiceParameters.FileBrowserComponentId, SearchServiceParameters.OnDataSourcePicked);
        $find(SearchServiceParameters.BrowserModalPopupExtenderId).show();
    },

    OnDataSourcePicked: function (path) {
        $find(SearchServiceParameters.BrowserModalPopupExtenderId).hide();
        var list = SearchServiceParameters.List();
        if (!Array.prototype.some.call(list.options, function (o) { return o.value === path; }))
            list.add(new Option(path, path));
        SearchServiceParameters.ShowError("");
    },

    // Remove: the selected data sources, as long as one stays.
    RemoveDataSource: function () {
        var list = SearchServiceParameters.List();
        var selected = Array.prototype.filter.call(list.options, function (o) { return o.selected; });
        if (selected.length && selected.length === list.options.length)
            return SearchServiceParameters.ShowError(SearchServiceParameters.RemoveLastDataSourceMsg);
        selected.forEach(function (o) { list.removeChild(o); });
        SearchServiceParameters.ShowError("");
    }
};
