// Client half of the Manager's callback controls (CallbackButton and the other framework
// CompositeControls). Each control registers its client id with its server (unique) id;
// CallbackButton.Invoke posts a control's arguments through ASP.NET's client callback and applies
// each result that comes back, in order:
//   content      - the element with the result's id is replaced by params[0] (outer HTML)
//   innercontent - the element's inner HTML becomes params[0]
//   javascript   - params[0] runs as script in the page's global scope
var CallbackButton = {
    _controls: {},

    Register: function (clientId, uniqueId) {
        CallbackButton._controls[clientId] = uniqueId;
    },

    // args: an object of name/value pairs, e.g. { pageNum: 2, sort: "Name" }.
    Invoke: function (clientId, args) {
        // A page's startup script may call back before the controls' registrations and ASP.NET's
        // WebForm_InitCallback (later startup scripts) have run: such a call waits for the page.
        if (document.readyState === "loading") {
            document.addEventListener("DOMContentLoaded", function () { CallbackButton.Invoke(clientId, args); });
            return;
        }
        var uniqueId = CallbackButton._controls[clientId];
        if (!uniqueId)
            throw new Error("Not a callback control: " + clientId);
        var parts = [];
        if (args) {
            for (var name in args) {
                if (Object.prototype.hasOwnProperty.call(args, name)) {
                    var value = args[name];
                    parts.push(encodeURIComponent(name) + "=" + encodeURIComponent(value === null || value === undefined ? "" : String(value)));
                }
            }
        }
        // ASP.NET's WebForm_InitCallback shares a script element with the page's startup scripts.
        if (!window.__theFormPostData)
            WebForm_InitCallback();
        WebForm_DoCallback(uniqueId, parts.join("&"), CallbackButton.ApplyResults, clientId, CallbackButton.OnError, true);
    },

    // ASP.NET's callback loop clears a pending callback only after this returns, and a callback
    // started meanwhile re-enters that loop: the results are applied once the loop is done, each on
    // its own so that one that throws leaves the others (and later callbacks) working.
    ApplyResults: function (text, context) {
        var results = text ? JSON.parse(text) : [];
        setTimeout(function () {
            for (var i = 0; i < results.length; i++) {
                try {
                    CallbackButton.ApplyResult(results[i]);
                } catch (e) {
                    if (window.console)
                        console.error(e);
                }
            }
        }, 0);
    },

    ApplyResult: function (result) {
        var parameters = result.params || [];
        if (result.action === "javascript") {
            (0, eval)(parameters[0]);
            return;
        }
        var element = result.id ? document.getElementById(result.id) : null;
        if (!element)
            return;
        if (result.action === "content")
            element.outerHTML = parameters[0];
        else if (result.action === "innercontent")
            element.innerHTML = parameters[0];
    },

    OnError: function (message, context) {
        document.body.style.cursor = "";
        alert(message);
    }
};
