// GoogleVoice chat script (stand-in): marks the page and reports it to the program's ChatCallbackFunc host object.
(function () {
    if (window.__chatScript) return;
    window.__chatScript = "GoogleVoice";
    var host = window.chrome && chrome.webview && chrome.webview.hostObjects.ChatCallbackFunc;
    if (host) host.setPageId("GoogleVoice:" + location.pathname);
    console.log("chat script GoogleVoice loaded");
})();
