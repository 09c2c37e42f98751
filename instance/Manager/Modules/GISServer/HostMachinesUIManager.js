// The Host Machines page's client object, as its code-behind (ViewHostMachines.aspx.cs) and the
// machine list's templates call it. The list comes from the page's btnSwitchPageNumber callback
// (loaded when the page opens); the callbacks' results call back into the members below.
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

    // index: the row of the machine on the current page.
    EditHostMachineDetails: function (index) {
        HostMachinesUIManager.EditedMachine = HostMachinesUIManager.Machines[index];
        HostMachinesUIManager.OnOkClick();
    },

    // Sends the edited (or, with none, a new) machine's details to btnUpdateHostDetails.
    OnOkClick: function () {
        var machine = HostMachinesUIManager.EditedMachine;
        var isAdd = machine === null;
        var title = isAdd ? HostMachinesUIManager.AddNewHostMessage : HostMachinesUIManager.EditHostMessage;
        var name = isAdd ? prompt(title, "") : machine.Name;
        if (name === null)
            return;
        var capacity = prompt(title + " - capacity (0: " + HostMachinesUIManager.UnlimitedCapacityString + ")", isAdd ? "0" : String(machine.Capacity));
        if (capacity === null)
            return;
        var description = prompt(title + " - description", isAdd ? "" : machine.Description || "");
        if (description === null)
            return;
        CallbackButton.Invoke("btnUpdateHostDetails", { name: name, capacity: capacity, description: description, pageNum: HostMachinesUIManager.PageNumber, isAdd: isAdd });
    },

    OnHostMachineOperationSuccess: function () {
        HostMachinesUIManager.EditedMachine = null;
        HostMachinesUIManager.ClearOperationError();
    },

    OnHostMachineOperationFailure: function (message) {
        HostMachinesUIManager.EditedMachine = null;
        HostMachinesUIManager.ShowOperationError(message);
    },

    ShowOperationError: function (message) {
        alert(message);
    },

    ClearOperationError: function () {
    },

    OnImageServerRegistrationSuccess: function () { location.reload(); },
    OnImageServerUnRegistrationSuccess: function () { location.reload(); },
    OnJPIPServerRegistrationSuccess: function () { location.reload(); },
    OnJPIPServerUnRegistrationSuccess: function () { location.reload(); },
    OnImageServerRegistrationFailure: function (message) { alert(message); },
    OnImageServerUnRegistrationFailure: function (message) { alert(message); },
    OnJPIPServerRegistrationFailure: function (message) { alert(message); },
    OnJPIPServerUnRegistrationFailure: function (message) { alert(message); }
};

// The page's list is filled by its paging callback.
document.addEventListener("DOMContentLoaded", function () { HostMachinesUIManager.GoToPage(0); });
