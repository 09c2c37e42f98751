// The permissions dialog's (Permissions.ascx) client half, as its code-behind (Permissions.ascx.cs)
// wires its controls; the element ids come from the control's startup script (allowedRolesClientID,
// ...). copySelected also serves the user and role pages' role and user lists.

// The site the dialog shows; whoever opens the dialog through its loadPermissions callback sets it.
var PermissionsDialog = { SiteName: "", SiteID: "", IsService: true };

// Moves the options selected in one list box to the other.
function copySelected(from, to) {
    for (var i = from.options.length - 1; i >= 0; i--) {
        if (from.options[i].selected) {
            var option = from.options[i];
            from.remove(i);
            option.selected = false;
            to.add(option);
        }
    }
}

// The names in a list box, comma-separated.
function listNames(list) {
    var names = [];
    for (var i = 0; i < list.options.length; i++)
        names.push(list.options[i].value);
    return names.join(",");
}

// The security check box: the role lists and their buttons work only with security on.
function enableApplicationSecurity() {
    var on = document.getElementById(chkEnableApplicationSecurityClientID).checked;
    var ids = [allowedRolesClientID, availableRolesClientID, btnAddClientID, btnRemoveClientID];
    for (var i = 0; i < ids.length; i++)
        document.getElementById(ids[i]).disabled = !on;
}

// The local and domain options: the available roles of that kind (btnUpdateView's results).
function switchview(domain) {
    document.getElementById(lblPErrorMessageClientID).textContent = refreshingLocalizedString;
    CallbackButton.Invoke(btnUpdateViewClientID, {
        sitename: PermissionsDialog.SiteName,
        siteid: PermissionsDialog.SiteID,
        isservice: PermissionsDialog.IsService,
        domain: domain,
        listBox2: listNames(document.getElementById(allowedRolesClientID))
    });
}

// Before the user and role pages post: the names in their available and assigned lists go into the
// hidden fields listBox1Values and listBox2Values, which their code-behind reads.
function writeListValues(available, assigned) {
    document.getElementById("listBox1Values").value = listNames(available);
    document.getElementById("listBox2Values").value = listNames(assigned);
}

// Opens the dialog on PermissionsDialog's site: its lists and title come from loadPermissions.
function showPermissionsDialog() {
    document.getElementById(lblPErrorMessageClientID).textContent = "";
    document.getElementById(allowedRolesClientID).options.length = 0;
    document.getElementById(availableRolesClientID).options.length = 0;
    CallbackButton.Invoke(loadPermissionsClientID, {
        sitename: PermissionsDialog.SiteName,
        siteid: PermissionsDialog.SiteID,
        isservice: PermissionsDialog.IsService,
        domain: false
    });
    document.getElementById(btnLaunchPermissionsModalPopupClientID).click();
}

// The dialog's OK (updateDescendants: the warning's Yes, which applies the roles to the
// services and folders inside too).
function savePermissions(updateDescendants) {
    var security = document.getElementById(chkEnableApplicationSecurityClientID);
    CallbackButton.Invoke(btnSavePermissionsClientID, {
        listBox2: listNames(document.getElementById(allowedRolesClientID)),
        updateDescendants: updateDescendants,
        sitename: PermissionsDialog.SiteName,
        siteid: PermissionsDialog.SiteID,
        isservice: PermissionsDialog.IsService,
        enableappsecurity: security ? security.checked : false
    });
}

// The save's answer: an empty message closes the dialog, another is shown in it.
function Permissions_Saved(message) {
    if (message) {
        document.getElementById(lblPErrorMessageClientID).textContent = message;
        document.getElementById(btnLaunchPermissionsModalPopupClientID).click();
    } else {
        $find("PermissionsPopupExtender").hide();
    }
}

// Services or folders inside have other permissions: the warning asks whether to apply the roles to them.
function showWarningModalDialog() {
    $find("PermissionsPopupExtender").hide();
    document.getElementById(btnLaunchWarningModalPopupClientID).click();
}

// A web application's security check box (1 or 0).
function SetSecurityEnabled(enabled) {
    document.getElementById(enableApplicationSecurityClientID).style.display = "";
    document.getElementById(chkEnableApplicationSecurityClientID).checked = enabled === "1" || enabled === 1;
    enableApplicationSecurity();
}
