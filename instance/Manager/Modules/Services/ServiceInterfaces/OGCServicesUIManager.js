// The OGC Services page's client object: its code-behind (OGCServices.aspx.cs) sets the map,
// image and geodata services with an enabled OGC extension (Services: name, type, extension), the
// services' root URL and the word "of" for paging text.
// The list shows them a page at a time, each with its OGC URL under ServicesRoot.
var OGCServicesUIManager = {
    Services: [],
    ServicesRoot: "",
    OfTextString: "",
    PageSize: 10,
    PageNumber: 0,
    // The code-behind sends the service type in lower case; the URL takes it as the server names it.
    TypeNames: { mapserver: "MapServer", imageserver: "ImageServer", geodataserver: "GeoDataServer" },
    OGCNames: { WMSServer: "WMS", WFSServer: "WFS", WCSServer: "WCS" },

    Url: function (service) {
        return OGCServicesUIManager.ServicesRoot.replace(/\/$/, "") + "/" + service.ServiceName + "/" +
            (OGCServicesUIManager.TypeNames[service.ServiceType] || service.ServiceType) + "/" + service.OGCType;
    },

    GoToPage: function (pageNumber) {
        var services = OGCServicesUIManager.Services;
        var size = OGCServicesUIManager.PageSize;
        var pages = Math.max(1, Math.ceil(services.length / size));
        OGCServicesUIManager.PageNumber = Math.min(Math.max(0, pageNumber), pages - 1);
        var first = OGCServicesUIManager.PageNumber * size;
        var shown = services.slice(first, first + size);
        var panel = document.getElementById("OGCServicesListingPanel");
        panel.innerHTML = "";
        if (services.length === 0) {
            panel.textContent = "No service has an OGC capability enabled.";
            return;
        }
        var pager = document.createElement("div");
        pager.className = "pager";
        var link = function (text, page, enabled) {
            var a = document.createElement("a");
            a.textContent = text;
            if (enabled) {
                a.href = "#";
                a.onclick = function () { OGCServicesUIManager.GoToPage(page); return false; };
            }
            return a;
        };
        pager.appendChild(link("<<", OGCServicesUIManager.PageNumber - 1, OGCServicesUIManager.PageNumber > 0));
        pager.appendChild(document.createTextNode(" " + (first + 1) + " - " + (first + shown.length) + " " + OGCServicesUIManager.OfTextString + " " + services.length + " "));
        pager.appendChild(link(">>", OGCServicesUIManager.PageNumber + 1, OGCServicesUIManager.PageNumber < pages - 1));
        panel.appendChild(pager);
        var table = document.createElement("table");
        table.id = "tblOGCServices";
        var header = table.insertRow();
        ["Service", "Type", "OGC", "URL"].forEach(function (title) { var th = document.createElement("th"); th.className = "list-header"; th.textContent = title; header.appendChild(th); });
        shown.forEach(function (service) {
            var row = table.insertRow();
            row.insertCell().textContent = service.ServiceName;
            row.insertCell().textContent = OGCServicesUIManager.TypeNames[service.ServiceType] || service.ServiceType;
            row.insertCell().textContent = OGCServicesUIManager.OGCNames[service.OGCType] || service.OGCType;
            var a = document.createElement("a");
            a.href = a.textContent = OGCServicesUIManager.Url(service);
            row.insertCell().appendChild(a);
        });
        panel.appendChild(table);
    }
};

document.addEventListener("DOMContentLoaded", function () { OGCServicesUIManager.GoToPage(0); });
