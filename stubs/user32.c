/*
 * Stand-in for user32 (Windows only): the three functions MainForm's client monitor calls, over
 * Xlib, built as libuser32.so and found by Mono through LD_LIBRARY_PATH. Top-level windows are the
 * children of the root window, or under a window manager's frame the window inside it that has
 * WM_STATE; their X name is the window text.
 */
#include <string.h>
#include <X11/Xlib.h>

typedef int (*EnumerateWindowsCallback)(Window hWnd, int lParam);

static Display *dpy;

static int IgnoreError(Display *d, XErrorEvent *e)
{
	/* A window may go away between the enumeration and the question about it. */
	return 0;
}

static Display *Connection(void)
{
	if (!dpy) {
		XSetErrorHandler(IgnoreError);
		dpy = XOpenDisplay(NULL);
	}
	return dpy;
}

/* The window in w's tree that a window manager keeps WM_STATE on, or 0. */
static Window ClientWindow(Window w)
{
	Atom type = None;
	int format;
	unsigned long count, after;
	unsigned char *data = NULL;
	Window root, parent, *children, found = 0;
	unsigned int n, i;
	XGetWindowProperty(dpy, w, XInternAtom(dpy, "WM_STATE", False), 0, 0, False, AnyPropertyType, &type, &format, &count, &after, &data);
	if (data)
		XFree(data);
	if (type != None)
		return w;
	if (!XQueryTree(dpy, w, &root, &parent, &children, &n))
		return 0;
	for (i = 0; i < n && !found; i++)
		found = ClientWindow(children[i]);
	if (children)
		XFree(children);
	return found;
}

int EnumWindows(EnumerateWindowsCallback callback, int lParam)
{
	Window root, parent, *children;
	unsigned int count, i;
	if (!Connection() || !XQueryTree(dpy, DefaultRootWindow(dpy), &root, &parent, &children, &count))
		return 0;
	for (i = 0; i < count; i++) {
		Window client = ClientWindow(children[i]);
		if (!callback(client ? client : children[i], lParam))
			break;
	}
	if (children)
		XFree(children);
	return 1;
}

int GetWindowText(Window hWnd, char *text, int maxCount)
{
	char *name = NULL;
	text[0] = '\0';
	if (!Connection() || !XFetchName(dpy, hWnd, &name) || !name)
		return 0;
	strncpy(text, name, maxCount - 1);
	text[maxCount - 1] = '\0';
	XFree(name);
	return (int)strlen(text);
}

int IsWindowVisible(Window hWnd)
{
	XWindowAttributes attributes;
	return Connection() && XGetWindowAttributes(dpy, hWnd, &attributes) && attributes.map_state == IsViewable;
}
