/* Stands in for user32.dll (the Windows window manager) under Mono on Linux with X11.
 * Windows are the X windows of the display named by DISPLAY, the program's own among them: a Mono window
 * handle is its X client window, whose parent (the top-level window) carries the title. A message to a
 * window is posted to it through Mono's own message atom (_SWF_PostMessageAtom), so it reaches the form's
 * WndProc; a message to a window that does not exist answers 0. RegisterWindowMessage hands out ids from
 * 0xC000, one per name. ExitWindowsEx only records the request in user32.log: it never powers off.
 * The music player's window, which is no X window, is answered here too (see player_message). */
#include <X11/Xlib.h>
#include <X11/Xatom.h>
#include <X11/Xutil.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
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

/* The music player (Winamp or foobar2000) that AudioPlayer looks for and Winamp.cs drives. The players named
 * in the program's settings (quatevio.xml <audioplayer>, in the working directory) count as running: each
 * one's window has the class the program gives it (the player's folder name, "Winamp v1.x" for Winamp),
 * matched without case as Windows does, and a handle above the X window ids. It answers the messages
 * Winamp.cs sends with a real list and a clock that runs while playing; at the end of a track it goes on
 * to the next list entry by itself. Track lengths come from the files (MP3 frame header, WAV header,
 * FLAC stream info); a file it cannot read plays without end, like a stream. It plays no sound. */
#define PLAYER_BASE 0x40000000
#define MAX_PLAYERS 8
#define MAX_LIST 1024

struct player {
	char cls[256];
	char *list[MAX_LIST];
	int running, count, pos, status, length, at, volume, band, visual, eq[13];
	char *file;
	double start;
};
static struct player players[MAX_PLAYERS];
static pthread_mutex_t player_lock = PTHREAD_MUTEX_INITIALIZER;

static double now_ms(void)
{
	struct timespec t;
	clock_gettime(CLOCK_MONOTONIC, &t);
	return t.tv_sec * 1000.0 + t.tv_nsec / 1e6;
}

static unsigned le32(const unsigned char *b) { return b[0] | b[1] << 8 | b[2] << 16 | (unsigned)b[3] << 24; }
static unsigned be32(const unsigned char *b) { return (unsigned)b[0] << 24 | b[1] << 16 | b[2] << 8 | b[3]; }

/* Length in ms of an MPEG audio layer III file: frame count of a Xing/Info header, else size / bitrate. */
static int mp3_length(FILE *f, long size)
{
	static const int rates1[] = {0, 32, 40, 48, 56, 64, 80, 96, 112, 128, 160, 192, 224, 256, 320};
	static const int rates2[] = {0, 8, 16, 24, 32, 40, 48, 56, 64, 80, 96, 112, 128, 144, 160};
	static const int freqs[] = {44100, 48000, 32000};
	unsigned char b[4096], tag[3];
	long off = 0;
	int i, n;
	if (fread(b, 1, 10, f) == 10 && memcmp(b, "ID3", 3) == 0)
		off = 10 + ((b[6] & 0x7f) << 21 | (b[7] & 0x7f) << 14 | (b[8] & 0x7f) << 7 | (b[9] & 0x7f));
	fseek(f, off, SEEK_SET);
	n = fread(b, 1, sizeof(b), f);
	for (i = 0; i + 40 < n; i++) {
		int mpeg1 = (b[i + 1] & 0x18) == 0x18, rate = b[i + 2] >> 4, freq = (b[i + 2] >> 2) & 3, spf = mpeg1 ? 1152 : 576;
		int sr, kbps, x = i + 4 + (mpeg1 ? ((b[i + 3] >> 6) == 3 ? 17 : 32) : ((b[i + 3] >> 6) == 3 ? 9 : 17));
		if (b[i] != 0xff || (b[i + 1] & 0xe6) != 0xe2 || (b[i + 1] & 0x18) == 0x08 || rate == 0 || rate == 15 || freq == 3)
			continue;
		sr = freqs[freq] >> ((b[i + 1] & 0x18) == 0x18 ? 0 : (b[i + 1] & 0x18) == 0x10 ? 1 : 2);
		kbps = mpeg1 ? rates1[rate] : rates2[rate];
		if (x + 12 <= n && (memcmp(b + x, "Xing", 4) == 0 || memcmp(b + x, "Info", 4) == 0) && (b[x + 7] & 1))
			return (int)(be32(b + x + 8) * (double)spf * 1000 / sr);
		size -= off + i;
		if (fseek(f, -128, SEEK_END) == 0 && fread(tag, 1, 3, f) == 3 && memcmp(tag, "TAG", 3) == 0)
			size -= 128;
		return (int)(size * 8.0 / kbps);
	}
	return -1;
}

static int track_length(const char *file)
{
	unsigned char b[42];
	long size;
	int ms = -1;
	FILE *f = fopen(file, "rb");
	if (f == NULL)
		return -1;
	fseek(f, 0, SEEK_END);
	size = ftell(f);
	rewind(f);
	if (fread(b, 1, 12, f) == 12 && memcmp(b, "RIFF", 4) == 0 && memcmp(b + 8, "WAVE", 4) == 0) {
		unsigned rate = 0;
		while (fread(b, 1, 8, f) == 8) {
			unsigned len = le32(b + 4);
			if (memcmp(b, "data", 4) == 0) {
				ms = rate ? (int)(len * 1000.0 / rate) : -1;
				break;
			}
			if (memcmp(b, "fmt ", 4) == 0 && len >= 12 && fread(b, 1, 12, f) == 12) {
				rate = le32(b + 8);
				len -= 12;
			}
			fseek(f, len + (len & 1), SEEK_CUR);
		}
	} else if (memcmp(b, "fLaC", 4) == 0 && (b[4] & 0x7f) == 0 && fread(b + 12, 1, 30, f) == 30) {
		unsigned sr = b[18] << 12 | b[19] << 4 | b[20] >> 4;
		unsigned long long samples = (unsigned long long)(b[21] & 0x0f) << 32 | be32(b + 22);
		ms = sr && samples ? (int)(samples * 1000 / sr) : -1;
	} else {
		rewind(f);
		ms = mp3_length(f, size);
	}
	fclose(f);
	return ms;
}

/* Whether the settings name a player whose window has this class: the player's folder name, or
 * "Winamp v1.x" for the folder Winamp. */
static int player_configured(const char *cls)
{
	char text[65536], *p, *s, *end, *name, *stop;
	size_t n, len;
	int found = 0;
	FILE *f = fopen("quatevio.xml", "r");
	if (f == NULL)
		return 0;
	n = fread(text, 1, sizeof(text) - 1, f);
	fclose(f);
	text[n] = 0;
	for (p = strstr(text, "<audioplayer"); p && !found; p = strstr(p, "<audioplayer")) {
		p += 12;
		if ((*p != '>' && *p != ' ') || (s = strchr(p, '>')) == NULL || (end = strchr(s, '<')) == NULL)
			continue;
		for (stop = end; stop > s && stop[-1] != '/' && stop[-1] != '\\'; stop--)
			;
		for (name = --stop; name > s + 1 && name[-1] != '/' && name[-1] != '\\'; name--)
			;
		len = stop > name ? (size_t)(stop - name) : 0;
		found = (len == strlen(cls) && strncasecmp(name, cls, len) == 0) || (len == 6 && strncasecmp(name, "Winamp", 6) == 0 && strcasecmp(cls, "Winamp v1.x") == 0);
		p = end;
	}
	return found;
}

static struct player *player_of(HWND hwnd)
{
	intptr_t i = hwnd - PLAYER_BASE;
	return i >= 0 && i < MAX_PLAYERS && players[i].running ? &players[i] : NULL;
}

static HWND player_find(const char *cls)
{
	int i, slot = -1;
	HWND found = 0;
	if (cls == NULL || *cls == 0)
		return 0;
	pthread_mutex_lock(&player_lock);
	for (i = 0; i < MAX_PLAYERS && found == 0; i++) {
		if (players[i].running && strcasecmp(players[i].cls, cls) == 0)
			found = PLAYER_BASE + i;
		else if (!players[i].running && slot == -1)
			slot = i;
	}
	if (found == 0 && slot != -1 && strlen(cls) < sizeof(players[slot].cls) && player_configured(cls)) {
		struct player *p = &players[slot];
		memset(p, 0, sizeof(*p));
		strcpy(p->cls, cls);
		p->running = 1;
		p->volume = 255;
		p->length = -1;
		for (i = 0; i < 11; i++)
			p->eq[i] = 31;
		found = PLAYER_BASE + slot;
	}
	pthread_mutex_unlock(&player_lock);
	return found;
}

static void player_load(struct player *p, int pos)
{
	free(p->file);
	p->file = strdup(p->list[pos]);
	p->length = track_length(p->file);
	p->pos = pos;
	p->at = 0;
	p->start = now_ms();
}

/* Brings the clock up to now: a track that has ended gives way to the next list entry, or playing stops. */
static void player_update(struct player *p)
{
	while (p->status == 1 && p->length >= 0 && now_ms() - p->start >= p->length) {
		double end = p->start + p->length;
		if (p->pos + 1 >= p->count) {
			p->status = 0;
			p->at = 0;
			break;
		}
		player_load(p, p->pos + 1);
		p->start = end;
	}
	if (p->status == 1)
		p->at = (int)(now_ms() - p->start);
}

static void player_clear(struct player *p)
{
	while (p->count > 0)
		free(p->list[--p->count]);
	p->pos = 0;
}

/* WM_COPYDATA text: ANSI from Winamp's COPYDATASTRUCT, UTF-16 from foobar2000's. */
static char *copydata_text(const unsigned char *s, int size)
{
	char *out;
	int i, n = 0;
	if (s == NULL)
		return NULL;
	if (!(size > 2 && s[0] != 0 && s[1] == 0))
		return strdup((const char *)s);
	out = malloc(size * 2 + 1);
	for (i = 0; s[i] || s[i + 1]; i += 2) {
		unsigned c = s[i] | s[i + 1] << 8;
		if (c < 0x80)
			out[n++] = c;
		else if (c < 0x800) {
			out[n++] = 0xc0 | c >> 6;
			out[n++] = 0x80 | (c & 0x3f);
		} else {
			out[n++] = 0xe0 | c >> 12;
			out[n++] = 0x80 | ((c >> 6) & 0x3f);
			out[n++] = 0x80 | (c & 0x3f);
		}
	}
	out[n] = 0;
	return out;
}

static int player_message(struct player *p, int msg, int wparam, intptr_t lparam)
{
	int result = 0, i;
	pthread_mutex_lock(&player_lock);
	player_update(p);
	if (msg == 0x0111) {	/* WM_COMMAND */
		if (wparam == 40045 && p->status == 3) {	/* play: unpauses, restarts or starts the list entry */
			p->status = 1;
			p->start = now_ms() - p->at;
		} else if (wparam == 40045 && p->count > 0) {
			player_load(p, p->pos < p->count ? p->pos : 0);
			p->status = 1;
		} else if (wparam == 40046 && p->status != 0) {	/* pause toggles */
			p->status = p->status == 1 ? 3 : 1;
			p->start = now_ms() - p->at;
		} else if (wparam == 40047) {
			p->status = 0;
			p->at = 0;
		} else if (wparam == 40192)
			p->visual = !p->visual;
		else if (wparam == 40001) {	/* close: the player exits */
			player_clear(p);
			free(p->file);
			p->file = NULL;
			p->running = 0;
		}
	} else if (msg == 74 && lparam) {	/* WM_COPYDATA, dwData 100: append a file */
		struct { intptr_t dwData; int cbData; const unsigned char *lpData; } *cds = (void *)lparam;
		if (cds->dwData == 100 && p->count < MAX_LIST && (p->list[p->count] = copydata_text(cds->lpData, cds->cbData)) != NULL)
			p->count++;
		result = 1;
	} else if (msg == 0x0400) {	/* WM_USER: Winamp IPC, the call in lparam */
		switch (lparam) {
		case 101: player_clear(p); break;
		case 104: result = p->status; break;
		case 105: result = p->status == 0 ? -1 : wparam == 0 ? p->at : wparam == 1 ? (p->length < 0 ? -1 : p->length / 1000) : p->length; break;
		case 106:	/* seek: 1 when past the end, which ends the track */
			if (p->status != 0) {
				p->at = wparam < 0 ? 0 : p->length >= 0 && wparam > p->length ? p->length : wparam;
				p->start = now_ms() - p->at;
			}
			result = p->status == 0 ? -1 : p->length >= 0 && wparam >= p->length;
			break;
		case 110:
			if (p->count > 0) {
				free(p->list[0]);
				memmove(p->list, p->list + 1, --p->count * sizeof(char *));
			}
			break;
		case 121: if (wparam >= 0 && wparam < p->count) p->pos = wparam; break;
		case 122:
			if (wparam == -666)
				result = p->volume;
			else
				p->volume = wparam < 0 ? 0 : wparam > 255 ? 255 : wparam;
			break;
		case 125: result = p->pos; break;
		case 127: if (wparam >= 0 && wparam < 13) result = p->eq[p->band = wparam]; break;
		case 128: p->eq[p->band] = p->band == 11 || p->band == 12 ? wparam != 0 : wparam < 0 ? 0 : wparam > 63 ? 63 : wparam; break;
		case 166:
			for (i = 0; i < p->count; i++) {
				int ms = track_length(p->list[i]);
				result += ms > 0 ? ms / 1000 : 0;
			}
			break;
		}
	}
	pthread_mutex_unlock(&player_lock);
	return result;
}

/* Winamp's title: "<list position>. <track> - Winamp", with [Paused] or [Stopped] after it. */
static int player_title(struct player *p, char *buf, int max)
{
	const char *name, *dot;
	int len;
	pthread_mutex_lock(&player_lock);
	player_update(p);
	if (p->file == NULL)
		len = snprintf(buf, max, "Winamp");
	else {
		int url = strstr(p->file, "://") != NULL;
		name = strrchr(p->file, '/') && !url ? strrchr(p->file, '/') + 1 : p->file;
		dot = strrchr(name, '.');
		len = snprintf(buf, max, "%d. %.*s - Winamp%s", p->pos + 1, dot && !url ? (int)(dot - name) : (int)strlen(name), name,
			p->status == 3 ? " [Paused]" : p->status == 0 ? " [Stopped]" : "");
	}
	pthread_mutex_unlock(&player_lock);
	return len < max ? len : max - 1;
}

HWND FindWindow(const char *lpClassName, const char *lpWindowName)
{
	Window w = player_find(lpClassName);
	Display *d;
	char title[512];
	if (w && (lpWindowName == NULL || (player_title(player_of(w), title, sizeof(title)) >= 0 && strcmp(title, lpWindowName) == 0)))
		return w;
	d = open_display();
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
	if (player_of(hwnd))
		return player_message(player_of(hwnd), msg, wparam, lparam);
	post(hwnd, msg, wparam, lparam);
	return 0;
}

int SendMessageA(HWND hwnd, int msg, int wparam, int lparam)
{
	if (player_of(hwnd))
		return player_message(player_of(hwnd), msg, wparam, lparam);
	post(hwnd, msg, wparam, lparam);
	return 0;
}

int PostMessageA(HWND hwnd, int msg, int wparam, int lparam)
{
	if (player_of(hwnd))
		return player_message(player_of(hwnd), msg, wparam, lparam), 1;
	return post(hwnd, msg, wparam, lparam);
}

int GetWindowText(HWND hwnd, char *buf, int max)
{
	int len = 0;
	Display *d;
	if (buf == NULL || max <= 0)
		return 0;
	buf[0] = 0;
	if (player_of(hwnd))
		return player_title(player_of(hwnd), buf, max);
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
