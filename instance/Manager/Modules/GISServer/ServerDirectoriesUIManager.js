// The Server Directories page's client object, as its code-behind (Directories.aspx.cs) and the
// directory list's templates call it. The list of the type chosen in ddlServerDirectoryTypes comes
// from the page's callbacks (loaded when the page opens); the edit panel's fields (txtPath,
// lstDirectoryTypes, txtUrl, txtDescription, lstCleaningModeTypes, txtMaxFileAge) and its Ok button
// send a directory to btnEditDirectoryDetails.
var ServerDirectoriesUIManager = {
    Directories: [],
    PageNumber: 0,
    // The row of the directory being edited, -1 when adding one.
    EditedIndex: -1,

    DirectoryType: function () {
        return document.getElementById("ddlServerDirectoryTypes").value;
    },

    GoToPage: function (pageNum) {
        ServerDirectoriesUIManager.PageNumber = pageNum;
        CallbackButton.Invoke("btnSwitchPageNumber", { dirtype: ServerDirectoriesUIManager.DirectoryType(), pageNum: pageNum });
    },

    ChangeDirectoryType: function (list) {
        ServerDirectoriesUIManager.PageNumber = 0;
        CallbackButton.Invoke("btnChangeDirectoryType", { dirtype: list.value, pageNum: 0 });
    },

    // The edit panel shows the fields of an input directory (path only) or of a server directory.
    ChangeInputType: function (list) {
        var server = list.value !== "4";
        var ids = ["txtUrl", "txtDescription", "lstCleaningModeTypes", "txtMaxFileAge"];
        for (var i = 0; i < ids.length; i++)
            document.getElementById(ids[i]).disabled = !server;
    },

    DeleteSelectedDirectories: function () {
        var names = [];
        for (var i = 0; i < ServerDirectoriesUIManager.Directories.length; i++) {
            var cell = document.getElementsByName("CheckBox_Directory_" + i)[0];
            var box = cell ? cell.getElementsByTagName("input")[0] : null;
            if (box && box.checked)
                names.push(ServerDirectoriesUIManager.Directories[i].Path);
        }
        if (names.length === 0 || !confirm(ServerDirectoriesUIManager.ConfirmDeleteMessage))
            return;
        CallbackButton.Invoke("btnDeleteServerDirectories", { dirtype: ServerDirectoriesUIManager.DirectoryType(), pageNum: ServerDirectoriesUIManager.PageNumber, names: names.join(",") });
    },

    // index: the directory's row on the current page; fills the edit panel with it.
    EditServerDirectoryDetails: function (index) {
        var dir = ServerDirectoriesUIManager.Directories[index];
        ServerDirectoriesUIManager.EditedIndex = index;
        ServerDirectoriesUIManager.ShowDialog(ServerDirectoriesUIManager.EditExistingDirectoryMessage, dir);
    },

    // Opens the edit panel over a directory (its path fixed) or, with none, empty for a new one.
    ShowDialog: function (title, dir) {
        ServerDirectoriesUIManager.ClearOperationError();
        document.getElementById("lblInformation").textContent = title;
        var path = document.getElementById("txtPath");
        path.value = dir.Path || "";
        path.readOnly = ServerDirectoriesUIManager.EditedIndex >= 0;
        var types = document.getElementById("lstDirectoryTypes");
        types.value = ServerDirectoriesUIManager.EditedIndex >= 0 ? String(dir.Type) : ServerDirectoriesUIManager.DirectoryType();
        document.getElementById("txtUrl").value = dir.Url || "";
        document.getElementById("txtDescription").value = dir.Description || "";
        document.getElementById("lstCleaningModeTypes").value = String(dir.CleaningMode || 0);
        document.getElementById("txtMaxFileAge").value = dir.MaxFileAge || 0;
        ServerDirectoriesUIManager.ChangeInputType(types);
        var popup = $find("ServerDirectoryPopupExtender");
        if (popup)
            popup.show();
    },

    // The edit panel's Ok: the edited directory with the panel's values, or a new one.
    OnOkClick: function () {
        var index = ServerDirectoriesUIManager.EditedIndex;
        var dir = index >= 0 ? ServerDirectoriesUIManager.Directories[index] : {};
        dir.Path = document.getElementById("txtPath").value;
        dir.Type = parseInt(document.getElementById("lstDirectoryTypes").value, 10);
        if (dir.Type !== 4) {
            dir.Url = document.getElementById("txtUrl").value;
            dir.Description = document.getElementById("txtDescription").value;
            dir.CleaningMode = parseInt(document.getElementById("lstCleaningModeTypes").value, 10);
            dir.MaxFileAge = parseInt(document.getElementById("txtMaxFileAge").value, 10) || 0;
        }
        CallbackButton.Invoke("btnEditDirectoryDetails", { dirtype: dir.Type, pageNum: ServerDirectoriesUIManager.PageNumber, isEdit: index >= 0, dir: JSON.stringify(dir) });
    },

    OnServerDirectoryOperationSuccess: function () {
        ServerDirectoriesUIManager.EditedIndex = -1;
        ServerDirectoriesUIManager.ClearOperationError();
        var popup = $find("ServerDirectoryPopupExtender");
        if (popup)
            popup.hide();
    },

    OnServerDirectoryOperationFailure: function (message) {
        document.getElementById("lblErrDirectoryOperation").textContent = message;
    },

    ShowOperationError: function (message) {
        document.getElementById("lblErrorMessage").textContent = message;
    },

    ClearOperationError: function () {
        document.getElementById("lblErrorMessage").textContent = "";
        document.getElementById("lblErrDirectoryOperation").textContent = "";
    }
};

// isInput: "true" for input directories, whose number is limited (limitMessage).
function EnableDisableAddDeleteDirectoryLinks(isInput, limitMessage) {
    document.getElementById("cmdEditDirectory").title = isInput === "true" ? limitMessage : "";
}

document.addEventListener("DOMContentLoaded", function () {
    document.getElementById("btnOk").onclick = function () { ServerDirectoriesUIManager.OnOkClick(); return false; };
    document.getElementById("cmdEditDirectory").onclick = function () {
        ServerDirectoriesUIManager.EditedIndex = -1;
        ServerDirectoriesUIManager.ShowDialog(ServerDirectoriesUIManager.AddNewDirectoryMessage, {});
        return false;
    };
    ServerDirectoriesUIManager.ChangeDirectoryType(document.getElementById("ddlServerDirectoryTypes"));
});
