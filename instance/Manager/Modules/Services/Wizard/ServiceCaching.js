// The service wizard's Caching tab on the page, as Services_Wizard.aspx.cs and ServiceCaching.ascx.cs
// answer it: the edited map service's tiling scheme (btnGetTilingSchemeInfo when the page opens),
// its scales (added, deleted, suggested by btnGetSuggestedScaleLevels), a scheme loaded from a
// cached map service (the discovery list's pick), from an XML file (the share browser's pick) or
// the online web map scheme (after its projection check), and the advanced options (tile origin,
// size and dpi, image format and quality, storage). ServiceWizard.ReadInputs keeps the shown scheme
// and the "cached" box in ServiceInfo, which Save and Restart (Finish) sends.
var TilingScheme = null;

var ServiceCaching = {
    // Where the shown scheme's tiles come from: r_TilesFromExistingCache or r_TilesFromCacheBeingDefined.
    Source: "",

    ServiceName: function () {
        return ServiceWizard.ServiceInfo.Name || ServiceWizard.ServiceName;
    },

    Load: function () {
        if (typeof g_btnDeleteScaleClientID === "undefined")
            return;
        var formats = document.getElementById("ddlStorageFormat").options;
        formats[0].text = r_StorageFormatExploded;
        formats[1].text = r_StorageFormatCompact;
        document.getElementById("ddlImageFormat").options[5].text = r_TimeImageFormatMixed;
        ServiceCaching.Show("");
        if (ServiceWizard.IsEditMode && ServiceWizard.CurrentServiceType === "MapServer")
            CallbackButton.Invoke("btnGetTilingSchemeInfo", { servicename: ServiceCaching.ServiceName() });
    },

    // The scheme being edited; a new one as TilingSchemeInfo starts (no levels, 256 x 256 tiles at
    // 96 dpi, PNG24 at quality 75, exploded storage in packets of 128).
    Scheme: function () {
        if (!TilingScheme)
            TilingScheme = { ScaleLevels: [], TileCacheInfo: { TileOriginX: 0, TileOriginY: 0, TileCols: 256, TileRows: 256, Dpi: 96 },
                TileImageInfo: { ImageFormat: "PNG24", CompressionQuality: 75, IsAntiAliased: false }, CacheStorageInfo: { StorageFormat: 0, PacketSize: 128 } };
        return TilingScheme;
    },

    // The scheme was changed on the page: its tiles are those of the cache being defined.
    Changed: function (message) {
        ServiceCaching.Source = r_TilesFromCacheBeingDefined;
        ServiceCaching.Show(message);
    },

    Show: function (message) {
        var text = function (id, value) { document.getElementById(id).textContent = value; };
        text("cachingMessage", message || "");
        text("lblUsingCacheFrom", ServiceCaching.Source);
        var s = ServiceCaching.Scheme();
        text("cachingOrigin", s.TileCacheInfo.TileOriginX + ", " + s.TileCacheInfo.TileOriginY);
        text("cachingTileSize", s.TileCacheInfo.TileCols + " x " + s.TileCacheInfo.TileRows + " pixels at " + s.TileCacheInfo.Dpi + " dpi");
        text("cachingImageFormat", (s.TileImageInfo.ImageFormat === "MIXED" ? r_TimeImageFormatMixed : s.TileImageInfo.ImageFormat) +
            " (quality " + s.TileImageInfo.CompressionQuality + (s.TileImageInfo.IsAntiAliased ? ", antialiased" : "") + ")");
        var compact = s.CacheStorageInfo.StorageFormat === 1;
        text("cachingStorage", compact ? r_StorageFormatCompact + " (packet size " + s.CacheStorageInfo.PacketSize + ")" : r_StorageFormatExploded);
        var list = document.getElementById("lstScales");
        list.options.length = 0;
        s.ScaleLevels.forEach(function (scale, level) { list.add(new Option(level + ": 1:" + scale, level)); });
        text("cachingNoScale", s.ScaleLevels.length ? "" : r_NoScaleSpecified);
        ServiceCaching.EnableDelete();
    },

    // Delete works on the selected scales.
    EnableDelete: function () {
        document.getElementById(g_btnDeleteScaleClientID).disabled = document.getElementById("lstScales").selectedIndex < 0;
    },

    AddScale: function () {
        var box = document.getElementById("txtNewScale");
        var scale = parseFloat(box.value);
        if (!(scale > 0))
            return ServiceCaching.Show(r_NoScaleSpecified);
        var levels = ServiceCaching.Scheme().ScaleLevels;
        if (levels.indexOf(scale) < 0)
            levels.push(scale);
        // Level 0 is the smallest scale (the largest scale number).
        levels.sort(function (a, b) { return b - a; });
        box.value = "";
        ServiceCaching.Changed("");
    },

    DeleteScales: function () {
        var options = document.getElementById("lstScales").options, levels = ServiceCaching.Scheme().ScaleLevels;
        for (var i = options.length - 1; i >= 0; i--)
            if (options[i].selected)
                levels.splice(i, 1);
        ServiceCaching.Changed("");
    },

    ShowSuggest: function () {
        document.getElementById(g_btnSuggestClientID).click();
    },

    // The suggest panel's OK: the number of levels typed.
    Suggest: function () {
        CallbackButton.Invoke("btnGetSuggestedScaleLevels", { servicename: ServiceCaching.ServiceName(), numlevels: document.getElementById("txtCacheNumLevels").value });
    },

    ShowOptions: function () {
        document.getElementById("schemeOptionsMessage").textContent = "";
        ServiceCaching.OnSchemeOptionChanged();
        document.getElementById(g_btnLaunchTilingSchemeWindowClientID).click();
    },

    // The options dialog shows the part for the chosen source.
    OnSchemeOptionChanged: function () {
        var option = document.getElementById(g_lstTilingSchemeOptionsClientID).value;
        document.getElementById("schemeFromMapService").style.display = option === "MapService" ? "" : "none";
        document.getElementById("schemeFromXmlFile").style.display = option === "XmlFile" ? "" : "none";
        document.getElementById("schemeOnline").style.display = option === "AGOL_VE_GM" ? "" : "none";
    },

    // OK of the options dialog: the online scheme is checked against the map's projection; a map
    // service or a file loads as it is picked.
    OnTilingSchemeOk: function () {
        var option = document.getElementById(g_lstTilingSchemeOptionsClientID).value;
        if (option === "AGOL_VE_GM")
            CallbackButton.Invoke(g_btnCheckProjectionForWellKnownTilingSchemeClientID, { serviceName: ServiceCaching.ServiceName(), schemeType: option });
        else
            $find("TilingSchemeOptionsPopup").hide();
    },

    // An answer to the options dialog's pick: a refusal's message is shown in the dialog, else
    // the dialog closes; true when taken.
    OptionAnswered: function (taken, message) {
        if (!taken)
            document.getElementById("schemeOptionsMessage").textContent = message;
        else
            $find("TilingSchemeOptionsPopup").hide();
        return taken;
    },

    BrowseXmlFile: function () {
        $find("TilingSchemeOptionsPopup").hide();
        FileBrowser.SetHandler(shareBrowserComponentID, function () { $find(shareBrowserModalExtenderID).hide(); });
        $find(shareBrowserModalExtenderID).show();
    },

    ShowAdvanced: function () {
        var s = ServiceCaching.Scheme();
        var set = function (id, value) { document.getElementById(id).value = value; };
        set("txtTileOriginX", s.TileCacheInfo.TileOriginX);
        set("txtTileOriginY", s.TileCacheInfo.TileOriginY);
        set("txtTileCols", s.TileCacheInfo.TileCols);
        set("txtTileRows", s.TileCacheInfo.TileRows);
        set("txtDpi", s.TileCacheInfo.Dpi);
        set("ddlImageFormat", s.TileImageInfo.ImageFormat);
        set("txtCompressionQuality", s.TileImageInfo.CompressionQuality);
        document.getElementById("chkAntialiasing").checked = !!s.TileImageInfo.IsAntiAliased;
        set("ddlStorageFormat", s.CacheStorageInfo.StorageFormat === 1 ? "1" : "0");
        set("txtPacketSize", s.CacheStorageInfo.PacketSize);
        document.getElementById(g_btnAdvancedOptionsLaunchWindowClientID).click();
    },

    // The advanced options' OK: a field that is not a number keeps its value.
    AdvancedOk: function () {
        var s = ServiceCaching.Scheme();
        var value = function (id) { return document.getElementById(id).value; };
        var number = function (id, old, parse) { var n = parse(value(id)); return isNaN(n) ? old : n; };
        s.TileCacheInfo.TileOriginX = number("txtTileOriginX", s.TileCacheInfo.TileOriginX, parseFloat);
        s.TileCacheInfo.TileOriginY = number("txtTileOriginY", s.TileCacheInfo.TileOriginY, parseFloat);
        s.TileCacheInfo.TileCols = number("txtTileCols", s.TileCacheInfo.TileCols, parseInt);
        s.TileCacheInfo.TileRows = number("txtTileRows", s.TileCacheInfo.TileRows, parseInt);
        s.TileCacheInfo.Dpi = number("txtDpi", s.TileCacheInfo.Dpi, parseInt);
        s.TileImageInfo.ImageFormat = value("ddlImageFormat");
        s.TileImageInfo.CompressionQuality = number("txtCompressionQuality", s.TileImageInfo.CompressionQuality, parseInt);
        s.TileImageInfo.IsAntiAliased = document.getElementById("chkAntialiasing").checked;
        s.CacheStorageInfo.StorageFormat = parseInt(value("ddlStorageFormat"), 10);
        s.CacheStorageInfo.PacketSize = number("txtPacketSize", s.CacheStorageInfo.PacketSize, parseInt);
        ServiceCaching.Changed("");
    },

    Keep: function () {
        var info = ServiceWizard.ServiceInfo;
        info.Properties = info.Properties || {};
        var cached = document.getElementById("chkIsCached").checked;
        info.Properties.IsCached = cached ? "true" : "false";
        // The scheme is written into the service's cache folder (CacheDir) in the server's cache
        // directory; a service cached anew gets <cache directory>/<folder>_<name>.
        var cacheDirectory = document.getElementById("hidServerCacheDir").value;
        if (cached && !info.CacheDir && cacheDirectory)
            info.CacheDir = info.Properties.CacheDir = cacheDirectory + "/" + ServiceCaching.ServiceName().replace(/\//g, "_");
        if (!info.SOMCacheDir)
            info.SOMCacheDir = cacheDirectory;
        if (TilingScheme)
            info.TilingScheme = TilingScheme;
    }
};

function ServiceCachedCheck(hasCache, isIgnoringCache) {
    document.getElementById("chkIsCached").checked = hasCache;
    ServiceCaching.Source = hasCache ? r_TilesFromExistingCache : "";
    ServiceCaching.Show("");
}

function OnSuggestedScaleLevelsLoad(levels) {
    ServiceCaching.Scheme().ScaleLevels = levels;
    ServiceCaching.Changed("");
}

function TilingSchemeFromXmlFileOnLoad(scheme) {
    TilingScheme = scheme;
    ServiceCaching.Changed("");
}

function TilingSchemeFromMapServiceOnLoad(scheme, isCached, message) {
    if (!ServiceCaching.OptionAnswered(isCached, message))
        return;
    TilingScheme = scheme;
    ServiceCaching.Changed("");
}

// The online web map scheme: the top left of the Web Mercator world as origin, 256 x 256 tiles at
// 96 dpi, 20 levels from 1:591657527.591555 down, each half the one before; the image format and
// storage stay as they are.
function WellKnownTilingScheme_OnValidate(isValid, schemeType, message) {
    if (!ServiceCaching.OptionAnswered(isValid, message))
        return;
    var s = ServiceCaching.Scheme();
    s.TileCacheInfo = { TileOriginX: -20037508.342787, TileOriginY: 20037508.342787, TileCols: 256, TileRows: 256, Dpi: 96 };
    s.ScaleLevels = [];
    for (var level = 0; level < 20; level++)
        s.ScaleLevels.push(Math.round(591657527.591555 / Math.pow(2, level) * 1e6) / 1e6);
    ServiceCaching.Changed("");
}

window.addEventListener("load", function () { setTimeout(ServiceCaching.Load, 0); });
