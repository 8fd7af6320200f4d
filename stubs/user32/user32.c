/* Stands in for Windows' user32.dll on Linux/X11: the window calls WebviewWin32 and Webview2Host
   declare with DllImport("user32.dll") (loaded here as user32.dll.so beside the program).
   A "window" is a plain X11 child window of the parent handle it is given (Avalonia's X11
   native control host gives an X window id as the parent). */
#include <X11/Xlib.h>
#include <stdint.h>
#include <stdio.h>

static Display *dpy;

static Display *display(void)
{
    if (!dpy) dpy = XOpenDisplay(0);
    return dpy;
}

void *CreateWindowExW(uint32_t exStyle, const void *className, const void *windowName, uint32_t style,
                      int x, int y, int width, int height, void *parent, void *menu, void *instance, void *param)
{
    Display *d = display();
    if (!d || !parent) return 0;
    if (width < 1) width = 1;
    if (height < 1) height = 1;
    int screen = DefaultScreen(d);
    Window w = XCreateSimpleWindow(d, (Window)(uintptr_t)parent, x, y, (unsigned)width, (unsigned)height, 0,
                                   BlackPixel(d, screen), WhitePixel(d, screen));
    if (style & 0x10000000) /* WS_VISIBLE */
        XMapWindow(d, w);
    XFlush(d);
    return (void *)(uintptr_t)w;
}

void *CreateWindowEx(uint32_t exStyle, const void *className, const void *windowName, uint32_t style,
                     int x, int y, int width, int height, void *parent, void *menu, void *instance, void *param)
{
    return CreateWindowExW(exStyle, className, windowName, style, x, y, width, height, parent, menu, instance, param);
}

int DestroyWindow(void *hwnd)
{
    Display *d = display();
    if (!d || !hwnd) return 0;
    XDestroyWindow(d, (Window)(uintptr_t)hwnd);
    XFlush(d);
    return 1;
}

uint32_t GetDpiForWindow(void *hwnd)
{
    return 96;
}
