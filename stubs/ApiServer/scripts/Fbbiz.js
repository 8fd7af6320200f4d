// Fbbiz chat script (stand-in): marks the page and reports it to the program's ChatCallbackFunc host object.
(function () {
    if (window.__chatScript) return;
    window.__chatScript = "Fbbiz";
    var host = window.chrome && chrome.webview && chrome.webview.hostObjects.ChatCallbackFunc;
    if (host) host.setPageId("Fbbiz:" + location.pathname);
    console.log("chat script Fbbiz loaded");
})();
