// The Logs page's client object, as its code-behind (ViewLogFiles.aspx.cs) and the log list's
// templates call it. The records matching the page's filters (ddlMessageOptions, ddlLevel, ddlHost,
// ddlConfiguration) and columns (cblColumns, kept in the cookie logColumnsMask that the code-behind
// reads) come from the page's btnRefreshLog callback (loaded when the page opens).
var LogRecordsUIManager = {
    CurrentLogMask: "11111100000",
    PageNumber: 0,
    // The column the list is sorted on ("" unsorted) and its order (ASC or DESC).
    SortColumn: "",
    SortOrder: "",

    Value: function (id) {
        var element = document.getElementById(id);
        return element ? element.value : "";
    },

    GoToPage: function (pageNum) {
        LogRecordsUIManager.PageNumber = pageNum;
        document.getElementById("LogRecordsListingPanel").textContent = LogRecordsUIManager.RefreshingLogMessage;
        CallbackButton.Invoke("btnRefreshLog", {
            pageNum: pageNum,
            logMask: LogRecordsUIManager.CurrentLogMask,
            sort: LogRecordsUIManager.SortColumn,
            sortorder: LogRecordsUIManager.SortOrder,
            level: LogRecordsUIManager.Value("ddlLevel"),
            host: LogRecordsUIManager.Value("ddlHost"),
            config: LogRecordsUIManager.Value("ddlConfiguration"),
            option: LogRecordsUIManager.Value("ddlMessageOptions")
        });
    },

    // The Refresh button: the columns checked in cblColumns become the mask, then the first page.
    OnBtnRefreshLog: function () {
        var boxes = document.querySelectorAll("#cblColumns input[type=checkbox]");
        if (boxes.length > 0) {
            var mask = "";
            for (var i = 0; i < boxes.length; i++)
                mask += boxes[i].checked ? "1" : "0";
            LogRecordsUIManager.CurrentLogMask = mask;
            document.cookie = "logColumnsMask=" + mask + "; path=/";
        }
        LogRecordsUIManager.GoToPage(0);
    },

    // A column title: sorts on its column, the other way round on a second click.
    SortBy: function (column) {
        LogRecordsUIManager.SortOrder = column === LogRecordsUIManager.SortColumn && LogRecordsUIManager.SortOrder === "ASC" ? "DESC" : "ASC";
        LogRecordsUIManager.SortColumn = column;
        LogRecordsUIManager.GoToPage(0);
    },

    // The log settings' Save: path, size, level and maximum number of files to btnSaveLogSettings.
    SaveLogSettings: function () {
        document.getElementById("lblLogSettingsError").textContent = "";
        CallbackButton.Invoke("btnSaveLogSettings", {
            logpath: LogRecordsUIManager.Value("txtLogFilePath"),
            logsize: LogRecordsUIManager.Value("txtLogFileSize"),
            loglevel: LogRecordsUIManager.Value("ddlLogLevel"),
            logMaxFiles: LogRecordsUIManager.Value("txtLogMaxFiles")
        });
    },

    // A changed filter shows the first page of the records it selects.
    ConstrainOnLevel: function () { LogRecordsUIManager.GoToPage(0); },
    ConstrainOnHost: function () { LogRecordsUIManager.GoToPage(0); },
    ConstrainOnConfiguration: function () { LogRecordsUIManager.GoToPage(0); },
    ConstrainOnOption: function () { LogRecordsUIManager.GoToPage(0); },

    OnLogSettingsSaveSuccess: function () {
        LogRecordsUIManager.GoToPage(0);
    },

    OnLogSettingsSaveError: function (message) {
        document.getElementById("lblLogSettingsError").textContent = message;
    }
};

document.addEventListener("DOMContentLoaded", function () {
    // The server's log settings as the page's script gives them.
    if (LogRecordsUIManager.ServerLogFilePath !== undefined)
        document.getElementById("txtLogFilePath").value = LogRecordsUIManager.ServerLogFilePath;
    if (LogRecordsUIManager.LogMaxFiles !== undefined)
        document.getElementById("txtLogMaxFiles").value = LogRecordsUIManager.LogMaxFiles;
    LogRecordsUIManager.GoToPage(0);
});
