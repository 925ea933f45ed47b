/* Windows API shim (libwinapi.so): the kernel32, user32, shell32 and advapi32 entry points that
 * the parts' DllImports name, each doing the nearest real thing on Linux, or nothing where
 * nothing real exists. Mono's <dllmap> in each program's .config points those DLLs here.
 * A/W names follow Win32, so Mono picks the one matching the import's CharSet. */
#include <dlfcn.h>
#include <stdint.h>
#include <string.h>
#include <unistd.h>

typedef int BOOL;

/* kernel32 */
void *LoadLibraryA(const char *path) { return dlopen(path, RTLD_NOW); }
void *GetProcAddress(void *module, const char *name) { return dlsym(module, name); }
BOOL FreeLibrary(void *module) { return dlclose(module) == 0; }
BOOL CloseHandle(void *handle) { (void)handle; return 1; }

static uint32_t error_mode, execution_state = 0x80000000u; /* ES_CONTINUOUS */

uint32_t SetErrorMode(uint32_t mode) {
    uint32_t old = error_mode;
    error_mode = mode;
    return old;
}

uint32_t SetThreadExecutionState(uint32_t flags) {
    uint32_t old = execution_state;
    execution_state = flags;
    return old;
}

/* Linux has no 8.3 names: the short name is the path itself. Like Win32, returns the length
 * copied, or the buffer size needed when it doesn't fit. */
uint32_t GetShortPathNameA(const char *path, char *out, uint32_t size) {
    uint32_t n = path ? strlen(path) : 0;
    if (!path || n >= size) return path ? n + 1 : 0;
    memcpy(out, path, n + 1);
    return n;
}

uint32_t GetShortPathNameW(const uint16_t *path, uint16_t *out, uint32_t size) {
    uint32_t n = 0;
    while (path && path[n]) n++;
    if (!path || n >= size) return path ? n + 1 : 0;
    memcpy(out, path, (n + 1) * sizeof *path);
    return n;
}

/* user32: Mono's windows get no Win32 messages or z-order calls from outside. */
intptr_t SendMessageA(void *wnd, int msg, intptr_t wparam, intptr_t lparam) {
    (void)wnd; (void)msg; (void)wparam; (void)lparam;
    return 0;
}
intptr_t SendMessageW(void *wnd, int msg, intptr_t wparam, intptr_t lparam) { return SendMessageA(wnd, msg, wparam, lparam); }
BOOL SetWindowPos(void *wnd, void *after, int x, int y, int cx, int cy, uint32_t flags) {
    (void)wnd; (void)after; (void)x; (void)y; (void)cx; (void)cy; (void)flags;
    return 1;
}
BOOL ShowWindow(void *wnd, int cmd) { (void)wnd; (void)cmd; return 1; }

/* The pointer position on the X display (DISPLAY), through libX11 when it is there. */
BOOL GetCursorPos(int32_t *point) {
    static void *x11;
    if (!x11 && !(x11 = dlopen("libX11.so.6", RTLD_NOW))) return 0;
    void *(*open)(const char *) = (void *(*)(const char *))dlsym(x11, "XOpenDisplay");
    unsigned long (*root)(void *) = (unsigned long (*)(void *))dlsym(x11, "XDefaultRootWindow");
    int (*query)(void *, unsigned long, unsigned long *, unsigned long *, int *, int *, int *, int *, unsigned *) =
        (int (*)(void *, unsigned long, unsigned long *, unsigned long *, int *, int *, int *, int *, unsigned *))dlsym(x11, "XQueryPointer");
    int (*close)(void *) = (int (*)(void *))dlsym(x11, "XCloseDisplay");
    void *display = open && root && query && close ? open(NULL) : NULL;
    if (!display) return 0;
    unsigned long r, c;
    int x, y, wx, wy;
    unsigned mask;
    BOOL ok = query(display, root(display), &r, &c, &x, &y, &wx, &wy, &mask) != 0;
    close(display);
    if (ok) { point[0] = x; point[1] = y; }
    return ok;
}

/* shell32: no desktop shell to tell about changed file associations. */
int SHChangeNotify(int event, int flags, void *item1, void *item2) {
    (void)event; (void)flags; (void)item1; (void)item2;
    return 0;
}

/* advapi32: a token is the process's effective user id, the form Mono's WindowsIdentity takes on
 * Linux. Linux has no split admin tokens, so the elevation type is always the default one. */
BOOL OpenProcessToken(void *process, uint32_t access, intptr_t *token) {
    (void)process; (void)access;
    *token = (intptr_t)geteuid();
    return 1;
}

BOOL GetTokenInformation(intptr_t token, int cls, void *info, uint32_t size, uint32_t *needed) {
    (void)token;
    *needed = sizeof(int32_t);
    if (cls != 18 || size < sizeof(int32_t)) return 0; /* TokenElevationType */
    *(int32_t *)info = 1;                               /* TokenElevationTypeDefault */
    return 1;
}

BOOL DuplicateToken(intptr_t token, int level, intptr_t *copy) {
    (void)level;
    *copy = token;
    return 1;
}
