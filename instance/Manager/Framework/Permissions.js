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
