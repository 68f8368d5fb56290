/*
 * Stand-in for the few Windows kernel32 calls that reach the DAQ device driver: it is not the
 * Windows library. Under Mono on Linux the <dllmap> files beside ULx.dll and
 * RentaZa.DAQami.Hal.UL.dll send "kernel32.dll" here.
 *
 * LoadLibrary/LoadLibraryA map the driver names (cbw32/cbw64, with or without ".dll") to the
 * simulated driver libcbwsim.so that lies beside this file, so that the LoadLibrary path of
 * UlApi and the DllImport path of ULx use one and the same driver state. Other names load
 * lib<name>.so beside this file, then <name> as given. GetProcAddress is dlsym, FreeLibrary is
 * dlclose. QueryPerformanceFrequency/Counter read the monotonic clock in nanoseconds.
 * GetShortPathNameW (for the data-file writer of the app) gives the path back unchanged.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <limits.h>
#include <stdint.h>
#include <stdio.h>
#include <string.h>
#include <strings.h>
#include <time.h>

#define DRIVER_FILE "libcbwsim.so"

/* Copies the folder part of path (with its trailing '/') into dir; 0 when path has no folder. */
static int folder_of(const char *path, char *dir, size_t size)
{
    const char *slash = path ? strrchr(path, '/') : NULL;
    if (slash == NULL || (size_t)(slash - path + 1) >= size)
        return 0;
    memcpy(dir, path, (size_t)(slash - path + 1));
    dir[slash - path + 1] = '\0';
    return 1;
}

/* Directory of this library, with a trailing '/', or "" when it cannot be found. */
static void own_dir(char *dir, size_t size)
{
    Dl_info info;
    dir[0] = '\0';
    if (dladdr((void *)own_dir, &info) && folder_of(info.dli_fname, dir, size))
        return;
    /* Loaded by a bare name: find the mapped file in the process map instead. */
    {
        FILE *maps = fopen("/proc/self/maps", "r");
        char line[PATH_MAX + 128];
        if (maps == NULL)
            return;
        while (fgets(line, sizeof line, maps)) {
            char *path = strchr(line, '/');
            if (path && strstr(path, "/libk32shim.so")) {
                path[strcspn(path, "\n")] = '\0';
                folder_of(path, dir, size);
                break;
            }
        }
        fclose(maps);
    }
}

/* True when name (without any folder) is cbw32 or cbw64, with or without ".dll". */
static int is_driver_name(const char *name)
{
    const char *base = strrchr(name, '/');
    base = base ? base + 1 : name;
    const char *back = strrchr(base, '\\');
    base = back ? back + 1 : base;
    return strcasecmp(base, "cbw32.dll") == 0 || strcasecmp(base, "cbw64.dll") == 0
        || strcasecmp(base, "cbw32") == 0 || strcasecmp(base, "cbw64") == 0;
}

void *LoadLibraryA(const char *name)
{
    char dir[PATH_MAX];
    char path[PATH_MAX + 64];
    void *handle;

    if (name == NULL)
        return NULL;
    own_dir(dir, sizeof dir);

    if (is_driver_name(name)) {
        snprintf(path, sizeof path, "%s%s", dir, DRIVER_FILE);
        return dlopen(path, RTLD_NOW);
    }

    /* Other libraries: lib<name>.so beside the shim, then the name as given. */
    {
        char stem[256];
        size_t len;
        snprintf(stem, sizeof stem, "%s", name);
        len = strlen(stem);
        if (len > 4 && strcasecmp(stem + len - 4, ".dll") == 0)
            stem[len - 4] = '\0';
        snprintf(path, sizeof path, "%slib%s.so", dir, stem);
        handle = dlopen(path, RTLD_NOW);
        if (handle)
            return handle;
    }
    return dlopen(name, RTLD_NOW);
}

void *LoadLibrary(const char *name)
{
    return LoadLibraryA(name);
}

void *GetProcAddress(void *module, const char *procName)
{
    if (module == NULL || procName == NULL)
        return NULL;
    return dlsym(module, procName);
}

int FreeLibrary(void *module)
{
    if (module == NULL)
        return 0;
    return dlclose(module) == 0 ? 1 : 0;
}

int QueryPerformanceFrequency(int64_t *frequency)
{
    if (frequency == NULL)
        return 0;
    *frequency = 1000000000LL;
    return 1;
}

int QueryPerformanceCounter(int64_t *count)
{
    struct timespec now;
    if (count == NULL)
        return 0;
    clock_gettime(CLOCK_MONOTONIC, &now);
    *count = (int64_t)now.tv_sec * 1000000000LL + now.tv_nsec;
    return 1;
}

/*
 * GetShortPathNameW: Linux paths have no short (8.3) form, so the path comes back unchanged. Both
 * strings are UTF-16; the result is the length copied, or the size needed when it does not fit.
 */
int GetShortPathNameW(const uint16_t *longPath, uint16_t *shortPath, int size)
{
    int length = 0;
    if (longPath == NULL)
        return 0;
    while (longPath[length] != 0)
        length++;
    if (shortPath == NULL || length + 1 > size)
        return length + 1;
    memcpy(shortPath, longPath, (size_t)(length + 1) * sizeof(uint16_t));
    return length;
}
