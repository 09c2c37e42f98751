// The service wizard's Caching tab on the page, as Services_Wizard.aspx.cs and ServiceCaching.ascx.cs
// answer it: the edited map service's tiling scheme (btnGetTilingSchemeInfo when the page opens),
// suggested levels (btnGetSuggestedScaleLevels), a scheme loaded from an XML file or a map service,
// and a well-known scheme's projection check. ServiceWizard.ReadInputs keeps the shown scheme and
// the "cached" box in ServiceInfo, which Finish sends.
var TilingScheme = null;

var ServiceCaching = {
    ServiceName: function () {
        return ServiceWizard.ServiceInfo.Name || ServiceWizard.ServiceName;
    },

    Load: function () {
        if (ServiceWizard.IsEditMode && ServiceWizard.CurrentServiceType === "MapServer")
            CallbackButton.Invoke("btnGetTilingSchemeInfo", { servicename: ServiceCaching.ServiceName() });
    },

    Suggest: function () {
        CallbackButton.Invoke("btnGetSuggestedScaleLevels", { servicename: ServiceCaching.ServiceName(), numlevels: document.getElementById("txtCacheNumLevels").value });
    },

    CheckWellKnownScheme: function () {
        CallbackButton.Invoke(g_btnCheckProjectionForWellKnownTilingSchemeClientID, { serviceName: ServiceCaching.ServiceName(), schemeType: "AGOL_VE_GM" });
    },

    Show: function (message) {
        document.getElementById("cachingMessage").textContent = message || "";
        var s = TilingScheme;
        var text = "";
        if (s) {
            var storage = s.CacheStorageInfo && s.CacheStorageInfo.StorageFormat === 1 ? r_StorageFormatCompact : r_StorageFormatExploded;
            text = "Origin: " + s.TileCacheInfo.TileOriginX + ", " + s.TileCacheInfo.TileOriginY + "\n" +
                "Tile size: " + s.TileCacheInfo.TileCols + " x " + s.TileCacheInfo.TileRows + " at " + s.TileCacheInfo.Dpi + " dpi\n" +
                "Levels: " + (s.ScaleLevels.length ? s.ScaleLevels.map(function (scale, i) { return i + ": 1:" + scale; }).join(", ") : r_NoScaleSpecified) + "\n" +
                "Image format: " + s.TileImageInfo.ImageFormat + " (quality " + s.TileImageInfo.CompressionQuality + ")\n" +
                "Storage: " + storage + " (packet size " + s.CacheStorageInfo.PacketSize + ")";
        }
        document.getElementById("cachingScheme").textContent = text;
    },

    Keep: function () {
        var info = ServiceWizard.ServiceInfo;
        info.Properties = info.Properties || {};
        info.Properties.IsCached = document.getElementById("chkIsCached").checked ? "true" : "false";
        // The cache directory that holds the service's cache folder (CacheDir).
        if (!info.SOMCacheDir && info.CacheDir)
            info.SOMCacheDir = info.CacheDir.replace(/[\\\/][^\\\/]*$/, "");
        if (TilingScheme)
            info.TilingScheme = TilingScheme;
    }
};

function ServiceCachedCheck(hasCache, isIgnoringCache) {
    document.getElementById("chkIsCached").checked = hasCache;
    ServiceCaching.Show(hasCache ? r_TilesFromExistingCache : "");
}

function OnSuggestedScaleLevelsLoad(levels) {
    TilingScheme = TilingScheme || { ScaleLevels: [], TileCacheInfo: { TileOriginX: 0, TileOriginY: 0, TileCols: 256, TileRows: 256, Dpi: 96 }, TileImageInfo: { ImageFormat: "PNG", CompressionQuality: 0 }, CacheStorageInfo: { StorageFormat: 0, PacketSize: 128 } };
    TilingScheme.ScaleLevels = levels;
    ServiceCaching.Show("");
}

function TilingSchemeFromXmlFileOnLoad(scheme) {
    TilingScheme = scheme;
    ServiceCaching.Show("");
}

function TilingSchemeFromMapServiceOnLoad(scheme, isCached, message) {
    if (isCached)
        TilingScheme = scheme;
    ServiceCaching.Show(message);
}

function WellKnownTilingScheme_OnValidate(isValid, schemeType, message) {
    ServiceCaching.Show(isValid ? "" : message);
}

window.addEventListener("load", function () { setTimeout(ServiceCaching.Load, 0); });
