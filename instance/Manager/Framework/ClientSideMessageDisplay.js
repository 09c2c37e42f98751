// The Manager's message dialog, as code-behinds call it in their callback results
// (ClientSideMessageDisplay.DisplayErrorMessageInModalDialog(kind, message, onClose)).
var ClientSideMessageDisplay = {
    // kind: where the message comes from ("client" or "server"); onClose: a function or null.
    DisplayErrorMessageInModalDialog: function (kind, message, onClose) {
        var back = document.createElement("div");
        back.className = "modal-background";
        var dialog = document.createElement("div");
        dialog.className = "dialog message-dialog";
        dialog.setAttribute("role", "alertdialog");
        var text = document.createElement("div");
        text.className = "error";
        text.textContent = message;
        var buttons = document.createElement("div");
        buttons.className = "dialog-buttons";
        var ok = document.createElement("input");
        ok.type = "button";
        ok.value = "OK";
        ok.onclick = function () {
            document.body.removeChild(back);
            document.body.removeChild(dialog);
            if (typeof onClose === "function")
                onClose();
        };
        buttons.appendChild(ok);
        dialog.appendChild(text);
        dialog.appendChild(buttons);
        document.body.appendChild(back);
        document.body.appendChild(dialog);
    }
};
