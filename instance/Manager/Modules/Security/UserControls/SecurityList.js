// The client functions of the Users and Roles lists (UserCollapsibleListView.ascx,
// RolesCollapsibleListView.ascx and their SearchFor panel), as their code-behind and the list
// templates call them. The list control's startup script names its callback buttons
// (btnDeleteClientID, btnSearchClientID, btnSwitchPageNumberClientID).
var currentSearchString = "*";

// The local/domain switch: true when the domain's accounts are listed.
function isDomainView() {
    var domain = document.querySelector("input[type=radio][id$=rbDomain]");
    return domain ? domain.checked : false;
}

// The expander of a list row shows or hides the row's details (the table with that id).
function toggleDetail(image, detailId) {
    var detail = document.getElementById(detailId);
    if (detail)
        detail.style.display = detail.style.display === "none" ? "" : "none";
}

function deleteUser(name) {
    document.body.style.cursor = "wait";
    CallbackButton.Invoke(btnDeleteClientID, { arg1: name });
}

function deleteRole(name) {
    document.body.style.cursor = "wait";
    CallbackButton.Invoke(btnDeleteClientID, { arg1: name });
}

// textBoxId: the search box, null for all ("*"); its watermark (the SearchFor panel's
// TextBoxWatermarkExtender1 beside it) counts as empty.
function search(textBoxId) {
    var text = "";
    if (textBoxId) {
        var watermark = $find(textBoxId.replace(/tbSearchString$/, "TextBoxWatermarkExtender1"));
        text = watermark ? watermark.get_Text() : document.getElementById(textBoxId).value;
    }
    currentSearchString = text ? text : "*";
    document.body.style.cursor = "wait";
    CallbackButton.Invoke(btnSearchClientID, { arg1: currentSearchString, arg2: isDomainView() });
}

function onEnter(event, textBoxId) {
    if (event.keyCode === 13 || event.key === "Enter") {
        search(textBoxId);
        return false;
    }
    return true;
}

// pageNumber: zero-based, of the last search's results.
function switchPageNumber(pageNumber) {
    document.body.style.cursor = "wait";
    CallbackButton.Invoke(btnSwitchPageNumberClientID, { pagenumber: pageNumber, searchString: currentSearchString, arg2: isDomainView() });
}

function switchview(domain) {
    search(null);
}

function setResultMessage(labelId, message) {
    var label = document.getElementById(labelId);
    if (label)
        label.textContent = message;
    document.body.style.cursor = "";
}
