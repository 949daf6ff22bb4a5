/*
 * Stand-in for the game client (the real client can't be had here): a plain X program, built as
 * Ragnarok.exe and RagnarokUrdr.exe. It prints its working folder and its arguments and shows a
 * window titled "Ragnarok" until that window is closed.
 */
#include <stdio.h>
#include <unistd.h>
#include <X11/Xlib.h>

int main(int argc, char **argv)
{
	char cwd[4096];
	int i;
	printf("%s: working folder %s\n", argv[0], getcwd(cwd, sizeof(cwd)) ? cwd : "?");
	for (i = 1; i < argc; i++)
		printf("%s: argument %d: %s\n", argv[0], i, argv[i]);
	fflush(stdout);

	Display *dpy = XOpenDisplay(NULL);
	if (!dpy)
		return 1;
	Window win = XCreateSimpleWindow(dpy, DefaultRootWindow(dpy), 40, 40, 320, 240, 0, 0, 0x202040);
	Atom wmDelete = XInternAtom(dpy, "WM_DELETE_WINDOW", False);
	XSetWMProtocols(dpy, win, &wmDelete, 1);
	XStoreName(dpy, win, "Ragnarok");
	XSelectInput(dpy, win, StructureNotifyMask);
	XMapWindow(dpy, win);
	for (;;) {
		XEvent ev;
		XNextEvent(dpy, &ev);
		if (ev.type == DestroyNotify || (ev.type == ClientMessage && (Atom)ev.xclient.data.l[0] == wmDelete))
			break;
	}
	XCloseDisplay(dpy);
	return 0;
}
