// Facebook_Messenger chat script (stand-in): marks the page and reports it to the program's ChatCallbackFunc host object.
(function () {
    if (window.__chatScript) return;
    window.__chatScript = "Facebook_Messenger";
    var host = window.chrome && chrome.webview && chrome.webview.hostObjects.ChatCallbackFunc;
    if (host) host.setPageId("Facebook_Messenger:" + location.pathname);
    console.log("chat script Facebook_Messenger loaded");
})();
