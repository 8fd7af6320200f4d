// Messenger chat script (stand-in): marks the page and reports it to the program's ChatCallbackFunc host object.
(function () {
    if (window.__chatScript) return;
    window.__chatScript = "Messenger";
    var host = window.chrome && chrome.webview && chrome.webview.hostObjects.ChatCallbackFunc;
    if (host) host.setPageId("Messenger:" + location.pathname);
    console.log("chat script Messenger loaded");
})();
