/* Stands in for user32.dll (the Windows window manager) under Mono on Linux with X11.
 * Windows are the X windows of the display named by DISPLAY, the program's own among them: a Mono window
 * handle is its X client window, whose parent (the top-level window) carries the title. A message to a
 * window is posted to it through Mono's own message atom (_SWF_PostMessageAtom), so it reaches the form's
 * WndProc; a message to a window that does not exist answers 0. RegisterWindowMessage hands out ids from
 * 0xC000, one per name. ExitWindowsEx only records the request in user32.log: it never powers off. */
#include <X11/Xlib.h>
#include <X11/Xatom.h>
#include <X11/Xutil.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

typedef intptr_t HWND;

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static XErrorHandler previous_handler;

static int ignore_error(Display *d, XErrorEvent *e)
{
	return 0;
}

/* One connection per call; an X error (a window gone meanwhile) is ignored during the call. */
static Display *open_display(void)
{
	Display *d;
	pthread_mutex_lock(&lock);
	d = XOpenDisplay(NULL);
	if (d == NULL)
		pthread_mutex_unlock(&lock);
	else
		previous_handler = XSetErrorHandler(ignore_error);
	return d;
}

static void close_display(Display *d)
{
	XSync(d, False);
	XSetErrorHandler(previous_handler);
	XCloseDisplay(d);
	pthread_mutex_unlock(&lock);
}

static int exists(Display *d, Window w)
{
	XWindowAttributes a;
	return w != 0 && XGetWindowAttributes(d, w, &a);
}

static int viewable(Display *d, Window w)
{
	XWindowAttributes a;
	return w != 0 && XGetWindowAttributes(d, w, &a) && a.map_state == IsViewable;
}

static Window *children_of(Display *d, Window w, Window *parent, unsigned int *n)
{
	Window root, *children = NULL;
	*parent = 0;
	*n = 0;
	if (!XQueryTree(d, w, &root, parent, &children, n))
		return NULL;
	if (*parent == root)
		*parent = 0;
	return children;
}

static Window toplevel(Display *d, Window w)
{
	Window parent;
	unsigned int n;
	for (;;) {
		Window *children = children_of(d, w, &parent, &n);
		if (children)
			XFree(children);
		if (parent == 0)
			return w;
		w = parent;
	}
}

/* The handle of a top-level window: its client window (first child) when it has one, as Mono's are. */
static Window handle_of(Display *d, Window top)
{
	Window parent, w = top;
	unsigned int n;
	Window *children = children_of(d, top, &parent, &n);
	if (children) {
		if (n > 0)
			w = children[0];
		XFree(children);
	}
	return w;
}

static int name_of(Display *d, Window w, char *buf, int max)
{
	char *name = NULL;
	int len = 0;
	if (!XFetchName(d, w, &name) || name == NULL)
		XFetchName(d, toplevel(d, w), &name);
	if (name) {
		len = strlen(name) < (size_t)max - 1 ? (int)strlen(name) : max - 1;
		memcpy(buf, name, len);
		XFree(name);
	}
	buf[len] = 0;
	return len;
}

static int matches(Display *d, Window w, const char *cls, const char *title)
{
	char *name = NULL;
	XClassHint hint = {NULL, NULL};
	int ok = 1;
	if (title) {
		ok = XFetchName(d, w, &name) && name && strcmp(name, title) == 0;
		if (name)
			XFree(name);
	}
	if (ok && cls) {
		ok = XGetClassHint(d, w, &hint) && ((hint.res_name && strcmp(hint.res_name, cls) == 0) || (hint.res_class && strcmp(hint.res_class, cls) == 0));
		if (hint.res_name)
			XFree(hint.res_name);
		if (hint.res_class)
			XFree(hint.res_class);
	}
	return ok;
}

static Window find(Display *d, Window w, const char *cls, const char *title)
{
	Window parent, found = 0;
	unsigned int i, n;
	Window *children = children_of(d, w, &parent, &n);
	for (i = 0; children && i < n && found == 0; i++) {
		if (matches(d, children[i], cls, title))
			found = children[i];
		else
			found = find(d, children[i], cls, title);
	}
	if (children)
		XFree(children);
	return found;
}

static int post(HWND hwnd, int msg, intptr_t wparam, intptr_t lparam)
{
	int posted = 0;
	Display *d = open_display();
	if (d == NULL)
		return 0;
	if (exists(d, hwnd)) {
		XEvent e;
		memset(&e, 0, sizeof(e));
		e.xclient.type = ClientMessage;
		e.xclient.window = hwnd;
		e.xclient.message_type = XInternAtom(d, "_SWF_PostMessageAtom", False);
		e.xclient.format = 32;
		e.xclient.data.l[0] = hwnd;
		e.xclient.data.l[1] = msg;
		e.xclient.data.l[2] = wparam;
		e.xclient.data.l[3] = lparam;
		posted = XSendEvent(d, hwnd, False, NoEventMask, &e) != 0;
	}
	close_display(d);
	return posted;
}

HWND FindWindow(const char *lpClassName, const char *lpWindowName)
{
	Window w = 0;
	Display *d = open_display();
	if (d == NULL)
		return 0;
	w = find(d, DefaultRootWindow(d), lpClassName, lpWindowName);
	if (w)
		w = handle_of(d, w);
	close_display(d);
	return w;
}

/* Posted, so the window procedure's answer is not known here: 0. */
int SendMessage(HWND hwnd, int msg, int wparam, intptr_t lparam)
{
	post(hwnd, msg, wparam, lparam);
	return 0;
}

int SendMessageA(HWND hwnd, int msg, int wparam, int lparam)
{
	post(hwnd, msg, wparam, lparam);
	return 0;
}

int PostMessageA(HWND hwnd, int msg, int wparam, int lparam)
{
	return post(hwnd, msg, wparam, lparam);
}

int GetWindowText(HWND hwnd, char *buf, int max)
{
	int len = 0;
	Display *d;
	if (buf == NULL || max <= 0)
		return 0;
	buf[0] = 0;
	d = open_display();
	if (d == NULL)
		return 0;
	if (exists(d, hwnd))
		len = name_of(d, hwnd, buf, max);
	close_display(d);
	return len;
}

/* Returns whether the window was visible before. */
int ShowWindow(HWND hwnd, int cmd)
{
	int was = 0;
	Display *d = open_display();
	if (d == NULL)
		return 0;
	if (exists(d, hwnd)) {
		Window top = toplevel(d, hwnd);
		was = viewable(d, top);
		switch (cmd & 0xffff) {
		case 0:		/* SW_HIDE */
			XUnmapWindow(d, top);
			break;
		case 2: case 6: case 7: case 11:	/* SW_SHOWMINIMIZED, SW_MINIMIZE, SW_SHOWMINNOACTIVE, SW_FORCEMINIMIZE */
			XIconifyWindow(d, top, DefaultScreen(d));
			break;
		default:
			XMapRaised(d, top);
		}
	}
	close_display(d);
	return was;
}

static Window focus_of(Display *d)
{
	Window w;
	int revert;
	XGetInputFocus(d, &w, &revert);
	return w == None || w == PointerRoot ? 0 : w;
}

HWND GetForegroundWindow(void)
{
	Window w;
	Display *d = open_display();
	if (d == NULL)
		return 0;
	w = focus_of(d);
	if (w)
		w = handle_of(d, toplevel(d, w));
	close_display(d);
	return w;
}

/* Raises the window's top-level window and gives it the input focus. */
int SetForegroundWindow(HWND hwnd)
{
	int done = 0;
	Display *d = open_display();
	if (d == NULL)
		return 0;
	if (exists(d, hwnd)) {
		Window top = toplevel(d, hwnd);
		if (viewable(d, top)) {
			XRaiseWindow(d, top);
			XSetInputFocus(d, top, RevertToParent, CurrentTime);
			done = 1;
		}
	}
	close_display(d);
	return done;
}

/* Returns the window that was active before. */
HWND SetActiveWindow(HWND hwnd)
{
	HWND before = GetForegroundWindow();
	return SetForegroundWindow(hwnd) ? before : 0;
}

/* Returns the window that had the focus before. */
HWND SetFocus(HWND hwnd)
{
	Window before = 0;
	Display *d = open_display();
	if (d == NULL)
		return 0;
	if (viewable(d, hwnd)) {
		before = focus_of(d);
		XSetInputFocus(d, hwnd, RevertToParent, CurrentTime);
	}
	close_display(d);
	return before;
}

/* X has no threads: a window's owner is the X client that made it, the high bits of its id (the
 * server's resource-id base, 21 low bits per client). The process id comes from _NET_WM_PID if set. */
intptr_t GetWindowThreadProcessId(HWND hwnd, uint32_t *pid)
{
	intptr_t owner = 0;
	Display *d = open_display();
	if (pid)
		*pid = 0;
	if (d == NULL)
		return 0;
	if (exists(d, hwnd)) {
		Atom type;
		int format;
		unsigned long n, after;
		unsigned char *data = NULL;
		Window top = toplevel(d, hwnd);
		owner = top & ~(intptr_t)0x1FFFFF;
		if (pid && XGetWindowProperty(d, top, XInternAtom(d, "_NET_WM_PID", False), 0, 1, False, XA_CARDINAL, &type, &format, &n, &after, &data) == Success && data) {
			if (n == 1)
				*pid = (uint32_t)*(unsigned long *)data;
			XFree(data);
		}
	}
	close_display(d);
	return owner;
}

/* The X display has one input focus for all its clients, so input is always shared: this succeeds for
 * two different owners, as on Windows. */
int AttachThreadInput(intptr_t idAttach, intptr_t idAttachTo, int fAttach)
{
	return idAttach != 0 && idAttachTo != 0 && idAttach != idAttachTo;
}

int DestroyIcon(intptr_t hIcon)
{
	return 0;	/* the icon calls here never hand out an icon */
}

int RegisterWindowMessage(const char *name)
{
	static char *names[0x4000];
	static int count = 0;
	static pthread_mutex_t names_lock = PTHREAD_MUTEX_INITIALIZER;
	int i, id = 0;
	if (name == NULL || *name == 0)
		return 0;
	pthread_mutex_lock(&names_lock);
	for (i = 0; i < count && strcmp(names[i], name) != 0; i++)
		;
	if (i == count && count < 0x4000)
		names[count++] = strdup(name);
	if (i < count)
		id = 0xC000 + i;
	pthread_mutex_unlock(&names_lock);
	return id;
}

/* Records the request (EWX_LOGOFF 0, EWX_SHUTDOWN 1, EWX_REBOOT 2, EWX_FORCE 4, EWX_POWEROFF 8). */
int ExitWindowsEx(int flags, int reason)
{
	const char *what = flags & 2 ? "reboot" : flags & 9 ? "shutdown" : "logoff";
	time_t now = time(NULL);
	char stamp[32];
	FILE *f = fopen("user32.log", "a");
	if (f == NULL)
		return 0;
	strftime(stamp, sizeof(stamp), "%Y-%m-%dT%H:%M:%S", localtime(&now));
	fprintf(f, "%s ExitWindowsEx %s flags=0x%x reason=0x%x\n", stamp, what, flags, reason);
	fclose(f);
	return 1;
}
