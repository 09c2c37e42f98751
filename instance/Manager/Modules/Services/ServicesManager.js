// The Manage Services page's client object, as far as its code-behind calls it when the page
// loads and when a folder is chosen: ShowServicesInFolder posts the folder to the page's
// btnShowServicesInFolder callback, whose results fill the services panel and call
// updateFolderLockIcon. The page's other commands (new and deleted folders, permissions, paging,
// sorting, commands on services) are not here yet.
var ServicesManager = {
    Folders: [],
    RootFolderNodeText: "",
    CurrentFolderName: "",

    // folderName: a folder's name, or "" or RootFolderNodeText for the root; resetPage starts
    // again at the first page.
    ShowServicesInFolder: function (folderName, resetPage) {
        var folder = folderName === ServicesManager.RootFolderNodeText ? "" : folderName;
        ServicesManager.CurrentFolderName = folder;
        if (resetPage)
            ServicesManager.PageNumber = 0;
        document.getElementById(txtBoxCurrentFolderClientID).textContent = folder || ServicesManager.RootFolderNodeText;
        CallbackButton.Invoke("btnShowServicesInFolder", {
            foldername: folder,
            pagenumber: ServicesManager.PageNumber || 0,
            sortexpression: ServicesManager.SortExpression || ""
        });
    },

    // The page's popups (folder list, permissions menu) are plain panels in its markup so far.
    AddPopupEventHandlers: function () {
    }
};

// Shows the current folder's lock (type: "locked", "unlocked" or "problem").
function updateFolderLockIcon(type) {
    document.getElementById(imgFolderPermissionsClientID).src = "../Security/images/service-" + type + "_16x16.gif";
}

// The folder list's drop-down image: shows or hides the folder list panel.
function toggleDropdown(image, panelId) {
    var panel = document.getElementById(panelId);
    panel.style.display = panel.style.display === "none" ? "" : "none";
    return false;
}
