// The KML Network Links page's client object, as its code-behind (ManageKMLNetworkLinks.aspx.cs)
// and the link list's templates call it. The list comes from the page's btnSwitchPageNumber
// callback (loaded when the page opens); Links holds every link's name.
var KMLLinksUIManager = {
    Links: [],
    PageNumber: 0,

    GoToPage: function (pageNum) {
        KMLLinksUIManager.PageNumber = pageNum;
        CallbackButton.Invoke("btnSwitchPageNumber", { pagenum: pageNum });
    },

    DeleteSelectedLinks: function () {
        var names = [];
        for (var i = 0; ; i++) {
            var cell = document.getElementsByName("CheckBox_Link_" + i)[0];
            if (!cell)
                break;
            var box = cell.getElementsByTagName("input")[0];
            var name = document.getElementsByName("Name_Link_" + i)[0];
            if (box && box.checked && name)
                names.push(name.textContent.trim());
        }
        if (names.length === 0 || !confirm(KMLLinksUIManager.ConfirmDeleteMessage))
            return;
        CallbackButton.Invoke("btnDeleteKMLFiles", { pagenum: KMLLinksUIManager.PageNumber, names: names.join(",") });
    },

    // Shows the page's modal popup (the upload panel, or the insufficient-privileges panel).
    LaunchModalPopup: function () {
        var popup = $find("KMLModalPopup");
        if (popup)
            popup.show();
    },

    RedirectToCreateKMLLink: function () {
        location.href = "CreateKML.aspx";
    },

    DisplayOperationError: function (message) {
        alert(message);
    },

    ClearOperationError: function () {
    }
};

document.addEventListener("DOMContentLoaded", function () { KMLLinksUIManager.GoToPage(0); });
