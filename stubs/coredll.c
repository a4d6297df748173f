/*
 * Stand-in for coredll.dll, the Windows CE system library that Win32Wrapper and Win32Registry
 * P/Invoke; built into libcoredll.so beside SelectFileStore.exe. It holds only the entry points
 * that the code calls, each doing the real work on this machine:
 *   GetDiskFreeSpaceEx                      statvfs
 *   FindFirstChangeNotification,
 *   WaitForSingleObject, CloseHandle        inotify and poll
 *   FindWindow                              the window titles of the X server that DISPLAY names
 *   RegOpenKeyEx, RegCreateKeyEx,
 *   RegQueryValueEx, RegSetValueEx,
 *   RegCloseKey                             keys and values kept in the file that COREDLL_REGISTRY
 *                                           names (coredll-registry.txt in the working folder
 *                                           when unset), one line a key or a value
 * Mono hands the strings over as UTF-8; registry data is the bytes that Win32Registry encodes.
 */
#include <errno.h>
#include <poll.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <time.h>
#include <unistd.h>
#include <dirent.h>
#include <sys/inotify.h>
#include <sys/statvfs.h>
#include <X11/Xlib.h>

typedef int BOOL;
typedef uint32_t DWORD;

#define ERROR_SUCCESS 0
#define ERROR_FILE_NOT_FOUND 2
#define ERROR_ACCESS_DENIED 5
#define ERROR_INVALID_HANDLE 6
#define ERROR_MORE_DATA 234
#define REG_CREATED_NEW_KEY 1
#define REG_OPENED_EXISTING_KEY 2
#define INVALID_HANDLE 0xFFFFFFFFu
#define INFINITE 0xFFFFFFFFu
#define WAIT_OBJECT_0 0
#define WAIT_TIMEOUT 0x102
#define WAIT_FAILED 0xFFFFFFFFu
#define FILE_NOTIFY_CHANGE_FILE_NAME 0x1
#define FILE_NOTIFY_CHANGE_DIR_NAME 0x2
#define NAME_CHANGES (IN_CREATE | IN_DELETE | IN_MOVED_FROM | IN_MOVED_TO)
#define MAX_HANDLES 1024
#define MAX_KEYS 64

/* ---- disk space ---- */

BOOL GetDiskFreeSpaceEx(const char *folder, int64_t *freeBytesToCaller, int64_t *totalBytes, int64_t *freeBytes) {
	struct statvfs volume;

	if (folder == NULL || statvfs(folder, &volume) != 0)
		return 0;
	*freeBytesToCaller = (int64_t)volume.f_bavail * volume.f_frsize;
	*totalBytes = (int64_t)volume.f_blocks * volume.f_frsize;
	*freeBytes = (int64_t)volume.f_bfree * volume.f_frsize;
	return 1;
}

/* ---- change notification: a handle is an inotify descriptor ---- */

/* The notify filter of each open change handle, by descriptor; 0 when it is not open. */
static DWORD changeFilters[MAX_HANDLES];

static int WatchFolder(int handle, const char *folder, BOOL subtree) {
	char path[4096];
	struct dirent *entry;
	DIR *dir;

	if (inotify_add_watch(handle, folder, NAME_CHANGES | IN_ONLYDIR) < 0)
		return -1;
	if (subtree && (dir = opendir(folder)) != NULL) {
		while ((entry = readdir(dir)) != NULL) {
			if ((entry->d_type == DT_DIR || entry->d_type == DT_UNKNOWN) && strcmp(entry->d_name, ".") != 0 && strcmp(entry->d_name, "..") != 0) {
				snprintf(path, sizeof path, "%s/%s", folder, entry->d_name);
				WatchFolder(handle, path, subtree);
			}
		}
		closedir(dir);
	}
	return 0;
}

/* Only name changes are watched: of files (FILE_NAME) and of folders (DIR_NAME). */
DWORD FindFirstChangeNotification(const char *folder, BOOL watchSubtree, DWORD notifyFilter) {
	int handle;

	notifyFilter &= FILE_NOTIFY_CHANGE_FILE_NAME | FILE_NOTIFY_CHANGE_DIR_NAME;
	if (folder == NULL || notifyFilter == 0 || (handle = inotify_init1(IN_NONBLOCK | IN_CLOEXEC)) < 0)
		return INVALID_HANDLE;
	if (handle >= MAX_HANDLES || WatchFolder(handle, folder, watchSubtree) != 0) {
		close(handle);
		return INVALID_HANDLE;
	}
	changeFilters[handle] = notifyFilter;
	return (DWORD)handle;
}

static int64_t Milliseconds(void) {
	struct timespec now;

	clock_gettime(CLOCK_MONOTONIC, &now);
	return (int64_t)now.tv_sec * 1000 + now.tv_nsec / 1000000;
}

DWORD WaitForSingleObject(DWORD handle, DWORD milliseconds) {
	char events[4096] __attribute__((aligned(__alignof__(struct inotify_event))));
	struct inotify_event *event;
	struct pollfd watched;
	int64_t deadline = Milliseconds() + milliseconds, now;
	ssize_t length;
	char *next;
	int ready, left;

	if (handle >= MAX_HANDLES || changeFilters[handle] == 0)
		return WAIT_FAILED;
	for (;;) {
		now = Milliseconds();
		left = milliseconds == INFINITE ? -1 : (int)(deadline > now ? deadline - now : 0);
		watched.fd = (int)handle;
		watched.events = POLLIN;
		ready = poll(&watched, 1, left);
		if (ready < 0 && errno != EINTR)
			return WAIT_FAILED;
		if (ready == 0)
			return WAIT_TIMEOUT;
		ready = 0;
		while ((length = read((int)handle, events, sizeof events)) > 0) {
			for (next = events; next < events + length; next += sizeof(struct inotify_event) + event->len) {
				event = (struct inotify_event *)next;
				if (changeFilters[handle] & ((event->mask & IN_ISDIR) ? FILE_NOTIFY_CHANGE_DIR_NAME : FILE_NOTIFY_CHANGE_FILE_NAME))
					ready = 1;
			}
		}
		if (ready)
			return WAIT_OBJECT_0;
	}
}

BOOL CloseHandle(DWORD handle) {
	if (handle >= MAX_HANDLES || changeFilters[handle] == 0)
		return 0;
	changeFilters[handle] = 0;
	return close((int)handle) == 0;
}

/* ---- windows: found by title on the X server ---- */

static int IgnoreXError(Display *display, XErrorEvent *error) {
	return 0;
}

/* Looks at the top-level windows: the root's children and, under a window manager, the windows
   it has put in its frames; the controls below them carry titles too. */
static Window FindTitle(Display *display, Window window, const char *title, int depth) {
	Window root, parent, *children = NULL, found = 0;
	unsigned int count = 0, i;
	char *name = NULL;

	if (XFetchName(display, window, &name) && name != NULL) {
		if (strcmp(name, title) == 0)
			found = window;
		XFree(name);
	}
	if (!found && depth < 2 && XQueryTree(display, window, &root, &parent, &children, &count)) {
		for (i = 0; i < count && !found; i++)
			found = FindTitle(display, children[i], title, depth + 1);
	}
	if (children != NULL)
		XFree(children);
	return found;
}

/* The class name is not matched: the code passes none, and X windows carry no Windows class. */
intptr_t FindWindow(const char *className, const char *windowName) {
	int (*oldHandler)(Display *, XErrorEvent *);
	Display *display;
	Window found = 0;

	if (windowName == NULL || (display = XOpenDisplay(NULL)) == NULL)
		return 0;
	/* a window may go away while the tree is walked */
	oldHandler = XSetErrorHandler(IgnoreXError);
	found = FindTitle(display, DefaultRootWindow(display), windowName, 0);
	XSync(display, False);
	XSetErrorHandler(oldHandler);
	XCloseDisplay(display);
	return (intptr_t)found;
}

/* ---- registry: lines "key" and "key<TAB>name<TAB>type<TAB>hex data" ---- */

/* The full path of each open key; its handle is its index + 1. */
static char *openKeys[MAX_KEYS];

static const char *RegistryFile(void) {
	const char *file = getenv("COREDLL_REGISTRY");

	return file != NULL && *file ? file : "coredll-registry.txt";
}

static char *ReadRegistry(void) {
	FILE *file = fopen(RegistryFile(), "rb");
	char *text;
	long size = 0;

	if (file != NULL && fseek(file, 0, SEEK_END) == 0)
		size = ftell(file);
	text = calloc(1, size + 1);
	if (file != NULL) {
		rewind(file);
		size = (long)fread(text, 1, size, file);
		text[size] = 0;
		fclose(file);
	}
	return text;
}

/* Writes the registry text back without the line at skip (when given), and with line added. */
static int WriteRegistry(const char *text, const char *skip, const char *line) {
	FILE *file = fopen(RegistryFile(), "wb");
	const char *end;

	if (file == NULL)
		return -1;
	if (skip != NULL) {
		end = strchr(skip, '\n');
		fwrite(text, 1, skip - text, file);
		text = end != NULL ? end + 1 : skip + strlen(skip);
	}
	fputs(text, file);
	fputs(line, file);
	return fclose(file);
}

/* The line of key (name NULL) or of its value name, or NULL. Keys and names ignore case. */
static char *FindRecord(char *text, const char *key, const char *name) {
	size_t keyLength = strlen(key), nameLength = name != NULL ? strlen(name) : 0;
	char *line, *rest;

	for (line = text; line != NULL && *line; line = strchr(line, '\n'), line = line != NULL ? line + 1 : NULL) {
		if (strncasecmp(line, key, keyLength) != 0)
			continue;
		rest = line + keyLength;
		if (name == NULL ? (*rest == '\n' || *rest == 0)
				: (*rest == '\t' && strncasecmp(rest + 1, name, nameLength) == 0 && rest[nameLength + 1] == '\t'))
			return line;
	}
	return NULL;
}

static void KeyPath(char *path, size_t size, DWORD rootKey, const char *subKey) {
	snprintf(path, size, "%08X\\%s", rootKey, subKey != NULL ? subKey : "");
}

static int OpenKey(const char *path, DWORD *key) {
	int i;

	for (i = 0; i < MAX_KEYS; i++) {
		if (openKeys[i] == NULL) {
			openKeys[i] = strdup(path);
			*key = (DWORD)i + 1;
			return ERROR_SUCCESS;
		}
	}
	return ERROR_INVALID_HANDLE;
}

static const char *KeyOf(DWORD key) {
	return key >= 1 && key <= MAX_KEYS ? openKeys[key - 1] : NULL;
}

int RegOpenKeyEx(DWORD rootKey, const char *subKey, DWORD options, DWORD samDesired, DWORD *result) {
	char path[1024], *text = ReadRegistry();
	int found;

	KeyPath(path, sizeof path, rootKey, subKey);
	found = FindRecord(text, path, NULL) != NULL;
	free(text);
	return found ? OpenKey(path, result) : ERROR_FILE_NOT_FOUND;
}

int RegCreateKeyEx(DWORD rootKey, const char *subKey, DWORD reserved, const char *className, DWORD options,
		DWORD samDesired, void *securityAttributes, DWORD *result, DWORD *disposition) {
	char path[1024], line[1040], *text = ReadRegistry();
	int error = ERROR_SUCCESS;

	KeyPath(path, sizeof path, rootKey, subKey);
	*disposition = REG_OPENED_EXISTING_KEY;
	if (FindRecord(text, path, NULL) == NULL) {
		*disposition = REG_CREATED_NEW_KEY;
		snprintf(line, sizeof line, "%s\n", path);
		error = WriteRegistry(text, NULL, line) == 0 ? ERROR_SUCCESS : ERROR_ACCESS_DENIED;
	}
	free(text);
	return error == ERROR_SUCCESS ? OpenKey(path, result) : error;
}

int RegQueryValueEx(DWORD key, const char *valueName, DWORD reserved, DWORD *type, uint8_t *data, DWORD *dataSize) {
	const char *path = KeyOf(key), *hex;
	char *text, *line, *end;
	DWORD size, i;
	int error = ERROR_SUCCESS;
	unsigned int byte;

	if (path == NULL)
		return ERROR_INVALID_HANDLE;
	if (valueName == NULL)
		valueName = "";
	text = ReadRegistry();
	line = FindRecord(text, path, valueName);
	if (line == NULL) {
		free(text);
		return ERROR_FILE_NOT_FOUND;
	}
	*type = (DWORD)strtoul(line + strlen(path) + strlen(valueName) + 2, &end, 10);
	hex = end + 1;
	size = (DWORD)(strcspn(hex, "\n") / 2);
	if (data != NULL && *dataSize < size) {
		error = ERROR_MORE_DATA;
	} else if (data != NULL) {
		for (i = 0; i < size && sscanf(hex + 2 * i, "%2x", &byte) == 1; i++)
			data[i] = (uint8_t)byte;
	}
	*dataSize = size;
	free(text);
	return error;
}

int RegSetValueEx(DWORD key, const char *valueName, DWORD reserved, DWORD type, const uint8_t *data, DWORD dataSize) {
	const char *path = KeyOf(key);
	char *text, *line;
	size_t length;
	DWORD i;
	int error;

	if (path == NULL)
		return ERROR_INVALID_HANDLE;
	if (valueName == NULL)
		valueName = "";
	line = malloc(strlen(path) + strlen(valueName) + 2 * dataSize + 32);
	length = (size_t)sprintf(line, "%s\t%s\t%u\t", path, valueName, type);
	for (i = 0; i < dataSize; i++)
		length += (size_t)sprintf(line + length, "%02x", data[i]);
	strcpy(line + length, "\n");
	text = ReadRegistry();
	error = WriteRegistry(text, FindRecord(text, path, valueName), line) == 0 ? ERROR_SUCCESS : ERROR_ACCESS_DENIED;
	free(text);
	free(line);
	return error;
}

int RegCloseKey(DWORD key) {
	if (KeyOf(key) == NULL)
		return ERROR_INVALID_HANDLE;
	free(openKeys[key - 1]);
	openKeys[key - 1] = NULL;
	return ERROR_SUCCESS;
}
