// Stand-in for the AjaxControlToolkit library: the client behaviours of its extenders and tabs.
// Each behaviour is registered under its id and found with $find(id) (through the Microsoft Ajax
// client library when the page has it, else through this script's own registry).
var AjaxControlToolkit = AjaxControlToolkit || {};

AjaxControlToolkit.behaviors = AjaxControlToolkit.behaviors || {};

AjaxControlToolkit.element = function (id) {
    return id ? document.getElementById(id) : null;
};

AjaxControlToolkit.run = function (script) {
    if (script) {
        eval(script);
    }
};

AjaxControlToolkit.register = function (id, behavior) {
    behavior.get_id = function () { return id; };
    behavior.initialize = behavior.initialize || function () { };
    behavior.dispose = behavior.dispose || function () { };
    AjaxControlToolkit.behaviors[id] = behavior;
    if (typeof Sys !== 'undefined' && Sys.Application && Sys.Application.addComponent) {
        if (Sys.Application.findComponent(id)) {
            Sys.Application.removeComponent(Sys.Application.findComponent(id));
        }
        Sys.Application.addComponent(behavior);
    }
    else {
        window.$find = function (key) { return AjaxControlToolkit.behaviors[key] || null; };
    }
};

// Creates a behaviour once the page (and the Microsoft Ajax library, when there) is ready.
AjaxControlToolkit.create = function (kind, id, settings) {
    var start = function () { AjaxControlToolkit.register(id, AjaxControlToolkit[kind](settings)); };
    if (typeof Sys !== 'undefined' && Sys.Application && Sys.Application.add_init && !Sys.Application.get_isInitialized()) {
        Sys.Application.add_init(start);
    }
    else if (document.readyState === 'loading') {
        document.addEventListener('DOMContentLoaded', start);
    }
    else {
        start();
    }
};

// A panel shown over a screen-covering background; OK and cancel hide it and run their scripts.
AjaxControlToolkit.ModalPopup = function (settings) {
    var popup = AjaxControlToolkit.element(settings.popup);
    var background = document.createElement('div');
    var behavior = {};
    background.className = settings.backgroundCssClass || '';
    background.style.cssText = 'position:fixed;left:0;top:0;width:100%;height:100%;display:none;z-index:10000;' +
        (settings.backgroundCssClass ? '' : 'background-color:#000;opacity:0.3;');
    document.body.appendChild(background);
    if (popup) {
        popup.style.display = 'none';
        popup.style.position = 'fixed';
        popup.style.zIndex = 10001;
    }
    behavior.show = function () {
        background.style.display = '';
        if (popup) {
            popup.style.display = '';
            popup.style.left = Math.max(0, (window.innerWidth - popup.offsetWidth) / 2) + 'px';
            popup.style.top = Math.max(0, (window.innerHeight - popup.offsetHeight) / 2) + 'px';
        }
    };
    behavior.hide = function () {
        background.style.display = 'none';
        if (popup) {
            popup.style.display = 'none';
        }
    };
    var wire = function (id, handler) {
        var element = AjaxControlToolkit.element(id);
        if (element) {
            element.onclick = function () { handler(); return false; };
        }
    };
    wire(settings.target, behavior.show);
    wire(settings.ok, function () { behavior.hide(); AjaxControlToolkit.run(settings.onOk); });
    wire(settings.cancel, function () { behavior.hide(); AjaxControlToolkit.run(settings.onCancel); });
    return behavior;
};

// A hint shown in an empty text box until it gets the focus.
AjaxControlToolkit.Watermark = function (settings) {
    var box = AjaxControlToolkit.element(settings.target);
    var behavior = {};
    var showing = false;
    var show = function () {
        if (box && box.value === '') {
            box.value = settings.text || '';
            if (settings.cssClass) { box.className += ' ' + settings.cssClass; }
            showing = true;
        }
    };
    var hide = function () {
        if (box && showing) {
            box.value = '';
            if (settings.cssClass) { box.className = box.className.replace(' ' + settings.cssClass, ''); }
            showing = false;
        }
    };
    if (box) {
        box.addEventListener('focus', hide);
        box.addEventListener('blur', show);
        if (box.form) { box.form.addEventListener('submit', hide); }
        show();
    }
    behavior.get_Text = function () { return showing ? '' : box.value; };
    behavior.set_Text = function (value) { hide(); box.value = value; show(); };
    return behavior;
};

// Keeps each typed character to the mask's character at that place.
AjaxControlToolkit.MaskedEdit = function (settings) {
    var box = AjaxControlToolkit.element(settings.target);
    var mask = settings.mask || '';
    var fits = function (c, m) {
        switch (m) {
            case '9': return /[0-9]/.test(c);
            case 'L': return /[A-Za-z]/.test(c);
            case '$': return /[A-Za-z ]/.test(c);
            case 'C': case '?': return true;
            default: return c === m;
        }
    };
    if (box && mask) {
        box.maxLength = mask.length;
        box.addEventListener('keypress', function (e) {
            var c = String.fromCharCode(e.which || e.keyCode);
            var m = mask.charAt(box.selectionStart);
            if (e.ctrlKey || e.which < 32) { return; }
            if (!m) { e.preventDefault(); return; }
            if (!fits(c, m)) {
                if ('9L$C?'.indexOf(m) < 0 && fits(c, mask.charAt(box.selectionStart + 1))) {
                    box.value = box.value.substring(0, box.selectionStart) + m;
                    return;
                }
                e.preventDefault();
            }
        });
    }
    return {};
};

// Tabs: one tab's content shown, its header marked active; the index is kept in a hidden field.
AjaxControlToolkit.Tabs = function (settings) {
    var behavior = {};
    var active = settings.active;
    behavior.get_activeTabIndex = function () { return active; };
    behavior.set_activeTabIndex = function (index) {
        for (var i = 0; i < settings.tabs.length; i++) {
            var body = AjaxControlToolkit.element(settings.tabs[i]);
            var header = AjaxControlToolkit.element(settings.tabs[i] + '_tab');
            if (body) { body.style.display = i === index ? '' : 'none'; }
            if (header) { header.className = i === index ? 'ajax__tab_active' : 'ajax__tab_inactive'; }
        }
        var changed = active !== index;
        active = index;
        var state = AjaxControlToolkit.element(settings.state);
        if (state) { state.value = index; }
        if (changed && settings.onChanged) {
            var handler = window[settings.onChanged];
            if (typeof handler === 'function') { handler(behavior); } else { AjaxControlToolkit.run(settings.onChanged); }
        }
    };
    behavior.get_tabs = function () {
        return settings.tabs.map(function (id, i) {
            return {
                get_id: function () { return id; },
                get_element: function () { return AjaxControlToolkit.element(id); },
                get_enabled: function () { var h = AjaxControlToolkit.element(id + '_tab'); return !h || h.style.display !== 'none'; },
                set_enabled: function (on) { var h = AjaxControlToolkit.element(id + '_tab'); if (h) { h.style.display = on ? '' : 'none'; } },
                get_tabIndex: function () { return i; }
            };
        });
    };
    behavior.get_activeTab = function () { return behavior.get_tabs()[active]; };
    return behavior;
};
