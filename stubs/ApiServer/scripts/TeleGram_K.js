// TeleGram_K chat script (stand-in): marks the page and reports it to the program's callback object.
(function () {
    if (window.__chatScript) return;
    window.__chatScript = "TeleGram_K";
    var objs = window.chrome && chrome.webview && chrome.webview.hostObjects;
    for (var name in (objs || {})) {
        if (objs[name] && objs[name].setPageId) objs[name].setPageId("TeleGram_K:" + location.pathname);
    }
    console.log("chat script TeleGram_K loaded");
})();
