// The Host Machines page's client object, as its code-behind (ViewHostMachines.aspx.cs) and the
// machine list's templates call it. The list comes from the page's btnSwitchPageNumber callback
// (loaded when the page opens); the callbacks' results call back into the members below. A machine
// is added or edited in the dialog HostMachineEditPanel, whose Ok is btnOk; the image and JPIP
// servers are registered from their fields.
var HostMachinesUIManager = {
    Machines: [],
    PageNumber: 0,
    // The machine being edited (an entry of Machines), null when adding one.
    EditedMachine: null,

    GoToPage: function (pageNum) {
        HostMachinesUIManager.PageNumber = pageNum;
        CallbackButton.Invoke("btnSwitchPageNumber", { pageNum: pageNum });
    },

    // The names of the machines whose rows are checked.
    SelectedNames: function () {
        var names = [];
        for (var i = 0; i < HostMachinesUIManager.Machines.length; i++) {
            var cell = document.getElementsByName("CheckBox_Machine_" + i)[0];
            var box = cell ? cell.getElementsByTagName("input")[0] : null;
            if (box && box.checked)
                names.push(HostMachinesUIManager.Machines[i].Name);
        }
        return names;
    },

    DeleteSelectedMachines: function () {
        var names = HostMachinesUIManager.SelectedNames();
        if (names.length === 0 || !confirm(HostMachinesUIManager.ConfirmDeleteMessage))
            return;
        CallbackButton.Invoke("btnDeleteHostMachines", { names: names.join(","), pageNum: HostMachinesUIManager.PageNumber });
    },

    // index: the row of the machine on the current page; opens the dialog on it, its name fixed.
    EditHostMachineDetails: function (index) {
        HostMachinesUIManager.EditedMachine = HostMachinesUIManager.Machines[index];
        HostMachinesUIManager.ShowDialog(HostMachinesUIManager.EditHostMessage, HostMachinesUIManager.EditedMachine);
    },

    AddHostMachine: function () {
        HostMachinesUIManager.EditedMachine = null;
        HostMachinesUIManager.ShowDialog(HostMachinesUIManager.AddNewHostMessage, { Name: "", Capacity: 0, Description: "" });
    },

    ShowDialog: function (title, machine) {
        document.getElementById("lblHostDialogTitle").textContent = title;
        document.getElementById("lblHostDialogError").textContent = "";
        document.getElementById("lblUnlimited").textContent = HostMachinesUIManager.UnlimitedCapacityString;
        var name = document.getElementById("txtHostName");
        name.value = machine.Name || "";
        name.readOnly = HostMachinesUIManager.EditedMachine !== null;
        document.getElementById("chkUnlimitedCapacity").checked = !(machine.Capacity > 0);
        document.getElementById("txtHostCapacity").value = machine.Capacity > 0 ? String(machine.Capacity) : "";
        HostMachinesUIManager.ChangeUnlimited();
        document.getElementById("txtHostDescription").value = machine.Description || "";
        $find("HostMachinePopupExtender").show();
    },

    ChangeUnlimited: function () {
        document.getElementById("txtHostCapacity").disabled = document.getElementById("chkUnlimitedCapacity").checked;
    },

    // The dialog's Ok: sends the edited (or, with none, a new) machine's details to btnUpdateHostDetails.
    OnOkClick: function () {
        var unlimited = document.getElementById("chkUnlimitedCapacity").checked;
        CallbackButton.Invoke("btnUpdateHostDetails", {
            name: document.getElementById("txtHostName").value,
            capacity: unlimited ? "0" : document.getElementById("txtHostCapacity").value,
            description: document.getElementById("txtHostDescription").value,
            pageNum: HostMachinesUIManager.PageNumber,
            isAdd: HostMachinesUIManager.EditedMachine === null
        });
    },

    OnHostMachineOperationSuccess: function () {
        HostMachinesUIManager.EditedMachine = null;
        HostMachinesUIManager.ClearOperationError();
        $find("HostMachinePopupExtender").hide();
    },

    OnHostMachineOperationFailure: function (message) {
        document.getElementById("lblHostDialogError").textContent = message;
    },

    ShowOperationError: function (message) {
        document.getElementById("lblHostMachinesError").textContent = message;
    },

    ClearOperationError: function () {
        document.getElementById("lblHostMachinesError").textContent = "";
    },

    Value: function (id) {
        return document.getElementById(id).value;
    },

    // operation: "Register" or "UnRegister" (after a confirmation) of the host in the fields.
    ImageServerOperation: function (operation) {
        if (operation !== "Register" && !confirm(HostMachinesUIManager.ConfirmUnRegisterMsg))
            return;
        document.getElementById("lblImageServerError").textContent = "";
        CallbackButton.Invoke("btnImageServerOperation", { operation: operation, host: HostMachinesUIManager.Value("txtImageServerHost"), port: HostMachinesUIManager.Value("txtImageServerPort") });
    },

    JPIPServerOperation: function (operation) {
        if (operation !== "Register" && !confirm(HostMachinesUIManager.ConfirmUnRegisterJPIPServerMsg))
            return;
        document.getElementById("lblJPIPServerError").textContent = "";
        CallbackButton.Invoke("btnJPIPServerOperation", {
            operation: operation, host: HostMachinesUIManager.Value("txtJPIPServerHost"), port: HostMachinesUIManager.Value("txtJPIPServerPort"),
            userName: HostMachinesUIManager.Value("txtJPIPServerUser"), password: HostMachinesUIManager.Value("txtJPIPServerPassword")
        });
    },

    // The registered servers (ImageServer, JPIPServer: { Host, Port }, absent when none) and the
    // buttons' texts, as the page's script gives them.
    ShowRegisteredServers: function () {
        var show = function (server, label, host, port) {
            document.getElementById(label).textContent = server ? server.Host + ":" + server.Port : "-";
            if (server) {
                document.getElementById(host).value = server.Host;
                document.getElementById(port).value = server.Port;
            }
        };
        show(HostMachinesUIManager.ImageServer, "lblRegisteredImageServer", "txtImageServerHost", "txtImageServerPort");
        show(HostMachinesUIManager.JPIPServer, "lblRegisteredJPIPServer", "txtJPIPServerHost", "txtJPIPServerPort");
        document.getElementById("btnRegisterImageServer").value = HostMachinesUIManager.RegisterImageServerMsg;
        document.getElementById("btnUnRegisterImageServer").value = HostMachinesUIManager.UnRegisterImageServerMsg;
        document.getElementById("btnRegisterJPIPServer").value = HostMachinesUIManager.RegisterJPIPServerMsg;
        document.getElementById("btnUnRegisterJPIPServer").value = HostMachinesUIManager.UnRegisterJPIPServerMsg;
    },

    OnImageServerRegistrationSuccess: function () { location.reload(); },
    OnImageServerUnRegistrationSuccess: function () { location.reload(); },
    OnJPIPServerRegistrationSuccess: function () { location.reload(); },
    OnJPIPServerUnRegistrationSuccess: function () { location.reload(); },
    OnImageServerRegistrationFailure: function (message) { document.getElementById("lblImageServerError").textContent = message; },
    OnImageServerUnRegistrationFailure: function (message) { document.getElementById("lblImageServerError").textContent = message; },
    OnJPIPServerRegistrationFailure: function (message) { document.getElementById("lblJPIPServerError").textContent = message; },
    OnJPIPServerUnRegistrationFailure: function (message) { document.getElementById("lblJPIPServerError").textContent = message; }
};

// The page's list is filled by its paging callback.
document.addEventListener("DOMContentLoaded", function () {
    HostMachinesUIManager.ShowRegisteredServers();
    HostMachinesUIManager.GoToPage(0);
});
