// TeleGram_A chat script (stand-in): marks the page and reports it to the program's ChatCallbackFunc host object.
(function () {
    if (window.__chatScript) return;
    window.__chatScript = "TeleGram_A";
    var host = window.chrome && chrome.webview && chrome.webview.hostObjects.ChatCallbackFunc;
    if (host) host.setPageId("TeleGram_A:" + location.pathname);
    console.log("chat script TeleGram_A loaded");
})();
