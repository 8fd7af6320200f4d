// TeleGram_K chat script (stand-in): marks the page and reports it to the program's ChatCallbackFunc host object.
(function () {
    if (window.__chatScript) return;
    window.__chatScript = "TeleGram_K";
    var host = window.chrome && chrome.webview && chrome.webview.hostObjects.ChatCallbackFunc;
    if (host) host.setPageId("TeleGram_K:" + location.pathname);
    console.log("chat script TeleGram_K loaded");
})();
