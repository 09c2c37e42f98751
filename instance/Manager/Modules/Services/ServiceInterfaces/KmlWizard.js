// The Create KML page's client object, as its code-behind (CreateKML.aspx.cs) and its steps'
// controls call it: the startup script sets the button ids and KmlLinkInfo (the link's settings,
// whose centre the service choice fills in). The steps are General (name, description), the
// service and its layers (btnShowLayersForService loads the tree and the centre) and the extended
// options (refresh, view, host); Finish sends the link to btnFinishWizard.
var KmlWizard = {
    Step: 1,
    KmlLinkInfo: {},

    ShowStep: function (step) {
        step = Math.max(1, Math.min(3, step));
        KmlWizard.Step = step;
        for (var i = 1; i <= 3; i++)
            document.getElementById("kmlStep" + i).style.display = i === step ? "" : "none";
        document.getElementById(KmlWizard.btnPrevClientID).disabled = step === 1;
        document.getElementById(KmlWizard.btnNextClientID).disabled = step === 3;
    },

    Services: function () {
        return document.getElementById("ServicesAndLayers_ddlServices");
    },

    Value: function (id) {
        var element = document.getElementById(id);
        return element ? element.value : "";
    },

    Seconds: function (hours, minutes, seconds) {
        return String((parseInt(KmlWizard.Value(hours), 10) || 0) * 3600 + (parseInt(KmlWizard.Value(minutes), 10) || 0) * 60 + (parseInt(KmlWizard.Value(seconds), 10) || 0));
    },

    Finish: function () {
        var info = KmlWizard.KmlLinkInfo;
        info.Name = document.getElementById("txtKmlName").value.trim();
        info.Description = document.getElementById("txtKmlDescription").value;
        info.ExternalHostName = KmlWizard.Value(txtHostNameID) || info.ExternalHostName;
        info.RefreshMode = KmlWizard.Value(lstTimeRefreshModeID) || info.RefreshMode;
        info.RefreshInterval = KmlWizard.Seconds(txtTimeHourID, txtTimeMinsID, txtTimeSecsID);
        info.ViewRefreshMode = KmlWizard.Value(lstViewRefreshModeID) || info.ViewRefreshMode;
        info.ViewRefreshTime = KmlWizard.Seconds(txtViewHourID, txtViewMinsID, txtViewSecsID);
        document.getElementById("lblKmlMessage").textContent = "";
        // A link written answers with a redirect to the links page, which the callback's request
        // follows (and ASP.NET's callback script ignores); a refused one answers OnFail.
        var send = XMLHttpRequest.prototype.send;
        XMLHttpRequest.prototype.send = function () {
            XMLHttpRequest.prototype.send = send;
            this.addEventListener("load", function () {
                if (/ManageKMLNetworkLinks\.aspx/.test(this.responseURL))
                    location.href = "ManageKMLNetworkLinks.aspx";
            });
            return send.apply(this, arguments);
        };
        CallbackButton.Invoke(KmlWizard.btnFinishWizardClientID, {
            kmllink: JSON.stringify(info),
            drawoption: document.getElementById("ddlDrawOption").selectedIndex,
            servicename: KmlWizard.Services().selectedIndex
        });
    },

    OnFail: function (message) {
        document.getElementById("lblKmlMessage").textContent = message;
    },

    SetResultMsg: function (message) {
        document.getElementById("lblKmlMessage").textContent = message;
    }
};

// The services list: the chosen service's layers and centre.
function ServicesAndLayersTab_ServiceChanged(list) {
    CallbackButton.Invoke("ServicesAndLayers_btnShowLayersForService", { servicename: list.selectedIndex });
}

function ServiceChanged(list) {
    ServicesAndLayersTab_ServiceChanged(list);
}

// The refresh lists: the times apply to the modes that use them.
function TimeRefreshModeChanged(list) {
    [txtTimeHourID, txtTimeMinsID, txtTimeSecsID].forEach(function (id) { document.getElementById(id).disabled = list.value !== "onInterval"; });
}

function ViewRefreshModeChanged(list) {
    [txtViewHourID, txtViewMinsID, txtViewSecsID].forEach(function (id) { document.getElementById(id).disabled = list.value !== "onStop"; });
}

document.addEventListener("DOMContentLoaded", function () {
    if (!document.getElementById("kmlStep1"))
        return;
    KmlWizard.ShowStep(1);
    TimeRefreshModeChanged(document.getElementById(lstTimeRefreshModeID));
    ViewRefreshModeChanged(document.getElementById(lstViewRefreshModeID));
    if (KmlWizard.Services().options.length > 0)
        ServicesAndLayersTab_ServiceChanged(KmlWizard.Services());
});
