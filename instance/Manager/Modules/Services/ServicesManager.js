// The Manage Services page's client object, as its code-behind (OrganizeServices.aspx.cs), the
// folder and service list templates and the permissions dialog call it. The services of the current
// folder come from the btnShowServicesInFolder callback (and btnChangePage when the page or the sort
// changes); the commands on the ticked services (check boxes named "<name>_<type>") go to
// btnExecuteCommand; folders are created in the pnlNewFolder dialog, deleted through btnDeleteFolder
// and their properties saved through btnSaveFolderProperties.
var ServicesManager = {
    Folders: [],
    RootFolderNodeText: "",
    CurrentFolderName: "",
    PageNumber: 0,
    SortExpression: "",
    // The folder asked for in the new-folder dialog, shown once the folder list comes back.
    NewFolderName: null,
    ServicesPanelClientID: "ServicesPanel",

    // folderName: a folder's name, or "" or RootFolderNodeText for the root; resetPage starts
    // again at the first page.
    ShowServicesInFolder: function (folderName, resetPage) {
        var folder = folderName === ServicesManager.RootFolderNodeText ? "" : folderName;
        ServicesManager.CurrentFolderName = folder;
        if (resetPage)
            ServicesManager.PageNumber = 0;
        document.getElementById(txtBoxCurrentFolderClientID).textContent = folder || ServicesManager.RootFolderNodeText;
        document.getElementById(pnlDropdownClientID).style.display = "none";
        CallbackButton.Invoke("btnShowServicesInFolder", {
            foldername: folder,
            pagenumber: ServicesManager.PageNumber,
            sortexpression: ServicesManager.SortExpression
        });
    },

    ShowServicesInRoot: function (currentFolderLabelId) {
        ServicesManager.CurrentFolderName = "";
        document.getElementById(currentFolderLabelId).textContent = ServicesManager.RootFolderNodeText;
        ServicesManager.ShowServicesInFolder("", true);
    },

    GoToPage: function (pageNumber) {
        ServicesManager.PageNumber = pageNumber;
        ServicesManager.ChangePage();
    },

    // A column title: sorts on its column, the second click on the same column descending.
    SortBy: function (column) {
        ServicesManager.SortExpression = ServicesManager.SortExpression === column ? column + ",DESC" : column;
        ServicesManager.ChangePage();
    },

    ChangePage: function () {
        CallbackButton.Invoke("btnChangePage", {
            foldername: ServicesManager.CurrentFolderName,
            pagenumber: ServicesManager.PageNumber,
            sortexpression: ServicesManager.SortExpression
        });
    },

    // The "<name>_<type>" of the ticked services on the current page.
    SelectedServices: function () {
        var names = [];
        var panel = document.getElementById("tblServicesPanel");
        var boxes = panel ? panel.getElementsByTagName("input") : [];
        for (var i = 0; i < boxes.length; i++) {
            if (boxes[i].type === "checkbox" && boxes[i].checked && boxes[i].name)
                names.push(boxes[i].name);
        }
        return names;
    },

    // operation: start, stop, pause, restart or delete.
    ExecuteCommand: function (operation) {
        var names = ServicesManager.SelectedServices();
        if (names.length === 0)
            return;
        document.getElementById("lblServicesMessage").textContent = ServicesManager.RefreshingServicesMessage || "";
        CallbackButton.Invoke("btnExecuteCommand", {
            foldername: ServicesManager.CurrentFolderName,
            operation: operation,
            names: names.join(","),
            pagenumber: ServicesManager.PageNumber,
            sortexpression: ServicesManager.SortExpression
        });
    },

    DeleteSelectedServices: function () {
        ServicesManager.ExecuteCommand("delete");
    },

    // The root can't be deleted.
    DeleteCurrentSelectedFolder: function (link, confirmation) {
        if (!ServicesManager.CurrentFolderName || !confirm(confirmation))
            return;
        CallbackButton.Invoke("btnDeleteFolder", { foldername: ServicesManager.CurrentFolderName });
    },

    OpenNewFolderDialog: function () {
        document.getElementById("txtNewFolder").value = "";
        document.getElementById("lblErrFolderName").textContent = "";
        $find("NewFolderPopupExtender").show();
    },

    // The new-folder dialog's OK (the popup's OnOkScript): a name that the folder list has, or that
    // holds a character the server's check names (btnNewFolderOk_Click), is refused here, others go
    // to the server, which checks them again.
    AddNewFolder: function (textBoxId, errorLabelId, callbackId, alreadyExists, invalidName, nameRequired) {
        var name = document.getElementById(textBoxId).value.trim();
        if (/[\/:*?'"<>|\s]/.test(name)) {
            ServicesManager.DisplayFolderCreationError(invalidName, errorLabelId);
            return;
        }
        for (var i = 0; i < ServicesManager.Folders.length; i++) {
            if (ServicesManager.Folders[i].FolderName.toLowerCase() === name.toLowerCase()) {
                ServicesManager.DisplayFolderCreationError(alreadyExists, errorLabelId);
                return;
            }
        }
        ServicesManager.NewFolderName = name;
        CallbackButton.Invoke(callbackId, { newfolder: name });
    },

    DisplayFolderCreationError: function (message, errorLabelId) {
        ServicesManager.NewFolderName = null;
        document.getElementById(errorLabelId).textContent = message;
        $find("NewFolderPopupExtender").show();
    },

    // The folder list after a folder was created or deleted (its panel is filled by the callback).
    SyncFolders: function (folders) {
        ServicesManager.Folders = folders;
        if (ServicesManager.NewFolderName) {
            var name = ServicesManager.NewFolderName;
            ServicesManager.NewFolderName = null;
            ServicesManager.ShowServicesInFolder(name, true);
        }
    },

    // The current folder's permissions (securityEnabled: 1 or 0) in the permissions dialog.
    ShowFolderPermissions: function (securityEnabled) {
        var folder = ServicesManager.CurrentFolderName;
        ServicesManager.ShowPermissions(folder, folder);
    },

    // A service row's lock icon.
    ShowServicePermissions: function (name, type) {
        ServicesManager.ShowPermissions(name, type);
    },

    // The dialog's site: "<name>.<type>" for a service, the folder's name for a folder.
    ShowPermissions: function (siteName, siteId) {
        PermissionsDialog.SiteName = siteName;
        PermissionsDialog.SiteID = siteId;
        PermissionsDialog.IsService = true;
        showPermissionsDialog();
    },

    CurrentFolderInfo: function () {
        var name = ServicesManager.CurrentFolderName || ServicesManager.RootFolderNodeText;
        for (var i = 0; i < ServicesManager.Folders.length; i++) {
            if (ServicesManager.Folders[i].FolderName === name)
                return ServicesManager.Folders[i];
        }
        return { FolderName: name, WebEncrypted: false, WebProtocol: 0 };
    },

    // The protocol is the root's alone.
    OpenFolderProperties: function () {
        var info = ServicesManager.CurrentFolderInfo();
        var protocols = document.getElementById(WebProtocolDropDownClientID);
        if (typeof info.WebProtocol === "number")
            protocols.selectedIndex = info.WebProtocol;
        else
            protocols.value = info.WebProtocol;
        document.getElementById("rowWebProtocol").style.display = ServicesManager.CurrentFolderName ? "none" : "";
        document.getElementById("chkWebEncrypted").checked = !!info.WebEncrypted;
        document.getElementById("pnlFolderProperties").style.display = "";
    },

    SaveFolderProperties: function () {
        var info = ServicesManager.CurrentFolderInfo();
        info.WebEncrypted = document.getElementById("chkWebEncrypted").checked;
        info.WebProtocol = document.getElementById(WebProtocolDropDownClientID).value;
        CallbackButton.Invoke("btnSaveFolderProperties", {
            foldername: ServicesManager.CurrentFolderName || ServicesManager.RootFolderNodeText,
            folderprops: JSON.stringify({ WebEncrypted: info.WebEncrypted, WebProtocol: info.WebProtocol })
        });
        document.getElementById("pnlFolderProperties").style.display = "none";
    },

    // The folder list's drop-down closes when the page is clicked elsewhere; the refreshing
    // message goes when the list comes back.
    AddPopupEventHandlers: function () {
        new MutationObserver(function () {
            document.getElementById("lblServicesMessage").textContent = "";
        }).observe(document.getElementById(ServicesManager.ServicesPanelClientID), { childList: true });
        document.addEventListener("click", function (e) {
            var panel = document.getElementById(pnlDropdownClientID);
            if (e.target.id !== imgDropdownClientID && !panel.contains(e.target))
                panel.style.display = "none";
        });
    }
};

// Shows the current folder's lock (type: "locked", "unlocked" or "problem").
function updateFolderLockIcon(type) {
    document.getElementById(imgFolderPermissionsClientID).src = "../Security/images/service-" + type + "_16x16.gif";
}

// A service row's lock icon (the permissions dialog's results).
function updateLockIcon(type, id) {
    var icon = document.getElementById(id);
    if (icon)
        icon.src = "../Security/images/service-" + type + "_16x16.gif";
}

// After a folder's permissions were saved: its services' locks may have changed.
function refreshServices() {
    ServicesManager.ChangePage();
}

// The folder list's drop-down image: shows or hides the folder list panel.
function toggleDropdown(image, panelId) {
    var panel = document.getElementById(panelId);
    panel.style.display = panel.style.display === "none" ? "" : "none";
    return false;
}
