/*
 * Stand-in for the clipboard viewer chain of Windows' User32.dll, for running drariZa under
 * Mono on X11. It exports only the three functions that ClipboardMonitor imports.
 *
 * Watches the X11 CLIPBOARD selection with XFixes and delivers WM_DRAWCLIPBOARD to the first
 * viewer. A message reaches a Mono WinForms window as a ClientMessage of type
 * _SWF_PostMessageAtom, which Mono's X11 message loop turns into that message for that window.
 */
#include <X11/Xlib.h>
#include <X11/extensions/Xfixes.h>
#include <pthread.h>

#define WM_DRAWCLIPBOARD 0x0308
#define WM_CHANGECBCHAIN 0x030D

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static long first_viewer;
static int watching;
static Display *send_display;

static void post(Display *display, long hwnd, int msg, long wparam, long lparam)
{
    XEvent event = { 0 };

    if (hwnd == 0)
        return;
    event.xclient.type = ClientMessage;
    event.xclient.window = hwnd;
    event.xclient.message_type = XInternAtom(display, "_SWF_PostMessageAtom", False);
    event.xclient.format = 32;
    event.xclient.data.l[0] = hwnd;
    event.xclient.data.l[1] = msg;
    event.xclient.data.l[2] = wparam;
    event.xclient.data.l[3] = lparam;
    XSendEvent(display, hwnd, False, 0, &event);
    XFlush(display);
}

/* Called with lock held. */
static void post_from_caller(long hwnd, int msg, long wparam, long lparam)
{
    if (send_display == NULL)
        send_display = XOpenDisplay(NULL);
    if (send_display != NULL)
        post(send_display, hwnd, msg, wparam, lparam);
}

static void *watch_clipboard(void *unused)
{
    Display *display = XOpenDisplay(NULL);
    int event_base, error_base;
    XEvent event;

    if (display == NULL || !XFixesQueryExtension(display, &event_base, &error_base))
        return NULL;
    XFixesSelectSelectionInput(display, DefaultRootWindow(display),
                               XInternAtom(display, "CLIPBOARD", False),
                               XFixesSetSelectionOwnerNotifyMask);
    for (;;) {
        XNextEvent(display, &event);
        if (event.type == event_base + XFixesSelectionNotify) {
            pthread_mutex_lock(&lock);
            post(display, first_viewer, WM_DRAWCLIPBOARD, 0, 0);
            pthread_mutex_unlock(&lock);
        }
    }
    return NULL;
}

int SetClipboardViewer(int hWndNewViewer)
{
    pthread_t thread;
    long previous;

    pthread_mutex_lock(&lock);
    previous = first_viewer;
    first_viewer = hWndNewViewer;
    if (!watching) {
        XInitThreads();
        watching = pthread_create(&thread, NULL, watch_clipboard, NULL) == 0;
    }
    pthread_mutex_unlock(&lock);
    return (int)previous;
}

int ChangeClipboardChain(void *hWndRemove, void *hWndNewNext)
{
    pthread_mutex_lock(&lock);
    if ((long)hWndRemove == first_viewer)
        first_viewer = (long)hWndNewNext;
    else
        post_from_caller(first_viewer, WM_CHANGECBCHAIN, (long)hWndRemove, (long)hWndNewNext);
    pthread_mutex_unlock(&lock);
    return 1;
}

int SendMessage(void *hwnd, int wMsg, void *wParam, void *lParam)
{
    pthread_mutex_lock(&lock);
    post_from_caller((long)hwnd, wMsg, (long)wParam, (long)lParam);
    pthread_mutex_unlock(&lock);
    return 0;
}
