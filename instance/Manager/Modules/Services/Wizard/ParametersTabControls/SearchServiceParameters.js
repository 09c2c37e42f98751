// The service wizard's search service parameters' client object, as their control's code-behind
// (SearchServiceParameters.ascx.cs) calls it: its startup script sets the control's ids and texts;
// the result of its btnSearchServiceSettings callback sets the service's data sources (paths),
// indexing options and status and calls PopulateSearchServiceSettings.
var SearchServiceParameters = {
    RegisteredFoldersAndConnections: [],
    IndexingOptions: null,
    IndexingStatus: null,

    // Lists the registered data sources in the control's data source list.
    PopulateSearchServiceSettings: function () {
        var list = document.getElementById(SearchServiceParameters.IndexDirectoryId);
        if (!list)
            return;
        list.options.length = 0;
        for (var i = 0; i < SearchServiceParameters.RegisteredFoldersAndConnections.length; i++) {
            var path = SearchServiceParameters.RegisteredFoldersAndConnections[i];
            list.add(new Option(path, path));
        }
    }
};
