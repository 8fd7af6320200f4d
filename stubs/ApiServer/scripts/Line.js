// Line chat script (stand-in): marks the page and reports it to the program's ChatCallbackFunc host object.
(function () {
    if (window.__chatScript) return;
    window.__chatScript = "Line";
    var host = window.chrome && chrome.webview && chrome.webview.hostObjects.ChatCallbackFunc;
    if (host) host.setPageId("Line:" + location.pathname);
    console.log("chat script Line loaded");
})();
