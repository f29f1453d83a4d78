/*
 * Stand-in for the few kernel32.dll functions the update service calls through its
 * Win32 NativeMethods (Mono looks up [DllImport("kernel32.dll")] / "kernel32" as libkernel32.so):
 *   HMODULE LoadLibraryW(const wchar_t*) / LoadLibraryA(const char*)  -> dlopen
 *   FARPROC GetProcAddress(HMODULE, const char*)                      -> dlsym
 *   BOOL    FreeLibrary(HMODULE)                                       -> dlclose
 *   BOOL    SetDllDirectoryW/A(path)   remembers a folder that later LoadLibrary calls search first
 *   BOOL    GetDiskFreeSpaceExW/A(path, ulong* freeToCaller, ulong* total, ulong* totalFree) -> statvfs
 * Only the W and A forms are exported, as in Windows' kernel32, so Mono picks the one that matches
 * the declaration's CharSet (Unicode: UTF-16 "W"; Ansi/Auto on Linux: UTF-8 "A").
 * A Windows library name ("niwsrp.dll", "C:\dir\MIFSystemUtility.dll") is mapped to the Linux
 * file "lib<name>.so" and searched: in the given folder (backslashes read as '/'), else in the
 * SetDllDirectory folder, beside this library (the program's output folder), then by dlopen's
 * own search (LD_LIBRARY_PATH). On failure the Win32 error (read by SetLastError=true through
 * errno) is ERROR_MOD_NOT_FOUND (126) or ERROR_PROC_NOT_FOUND (127).
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <limits.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/statvfs.h>

#define ERROR_MOD_NOT_FOUND 126
#define ERROR_PROC_NOT_FOUND 127

static char dll_directory[PATH_MAX];

/* UTF-16 to UTF-8 into a new buffer (NULL for NULL). */
static char *utf16_to_utf8(const uint16_t *s)
{
    if (s == NULL)
        return NULL;
    size_t n = 0;
    while (s[n])
        n++;
    char *out = malloc(n * 3 + 1), *p = out;
    for (size_t i = 0; i < n; i++)
    {
        uint32_t c = s[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < n && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
        if (c < 0x80)
            *p++ = (char)c;
        else if (c < 0x800)
        {
            *p++ = (char)(0xC0 | (c >> 6));
            *p++ = (char)(0x80 | (c & 0x3F));
        }
        else if (c < 0x10000)
        {
            *p++ = (char)(0xE0 | (c >> 12));
            *p++ = (char)(0x80 | ((c >> 6) & 0x3F));
            *p++ = (char)(0x80 | (c & 0x3F));
        }
        else
        {
            *p++ = (char)(0xF0 | (c >> 18));
            *p++ = (char)(0x80 | ((c >> 12) & 0x3F));
            *p++ = (char)(0x80 | ((c >> 6) & 0x3F));
            *p++ = (char)(0x80 | (c & 0x3F));
        }
    }
    *p = 0;
    return out;
}

/* Backslashes to slashes, in place. */
static void to_slashes(char *s)
{
    for (; *s; s++)
        if (*s == '\\')
            *s = '/';
}

static void *try_open(const char *dir, const char *file)
{
    char path[PATH_MAX];
    if (dir == NULL || *dir == 0)
        return NULL;
    size_t len = strlen(dir);
    snprintf(path, sizeof path, "%s%s%s", dir, dir[len - 1] == '/' ? "" : "/", file);
    return dlopen(path, RTLD_NOW);
}

static void *load_library(const char *name)
{
    if (name == NULL || *name == 0)
    {
        errno = ERROR_MOD_NOT_FOUND;
        return NULL;
    }
    char buf[PATH_MAX], dir[PATH_MAX] = "", file[PATH_MAX];
    snprintf(buf, sizeof buf, "%s", name);
    to_slashes(buf);
    char *slash = strrchr(buf, '/');
    const char *base = buf;
    if (slash != NULL)
    {
        *slash = 0;
        snprintf(dir, sizeof dir, "%s", buf[0] ? buf : "/");
        base = slash + 1;
    }
    /* "x.dll" -> "libx.so"; a name already ending in ".so" is kept. */
    size_t blen = strlen(base);
    if (blen > 3 && strcmp(base + blen - 3, ".so") == 0)
        snprintf(file, sizeof file, "%s", base);
    else if (blen > 4 && strcasecmp(base + blen - 4, ".dll") == 0)
        snprintf(file, sizeof file, "lib%.*s.so", (int)(blen - 4), base);
    else
        snprintf(file, sizeof file, "lib%s.so", base);

    void *handle = NULL;
    if (dir[0])
        handle = try_open(dir, file);
    else
    {
        Dl_info self;
        char here[PATH_MAX] = "";
        if (dladdr((void *)load_library, &self) && self.dli_fname != NULL)
        {
            snprintf(here, sizeof here, "%s", self.dli_fname);
            char *s = strrchr(here, '/');
            if (s != NULL)
                *s = 0;
            else
                here[0] = 0;
        }
        handle = try_open(dll_directory, file);
        if (handle == NULL)
            handle = try_open(here, file);
        if (handle == NULL)
            handle = dlopen(file, RTLD_NOW);
    }
    if (handle == NULL)
        errno = ERROR_MOD_NOT_FOUND;
    return handle;
}

void *LoadLibraryA(const char *name)
{
    return load_library(name);
}

void *LoadLibraryW(const uint16_t *name)
{
    char *utf8 = utf16_to_utf8(name);
    void *handle = load_library(utf8);
    int saved = errno;
    free(utf8);
    errno = saved;
    return handle;
}

/* The name is ASCII. It is read as UTF-16 when its second byte is 0, in case a declaration
   marshals it with CharSet.Unicode. */
void *GetProcAddress(void *module, const char *name)
{
    char ascii[256];
    if (module == NULL || name == NULL)
    {
        errno = ERROR_PROC_NOT_FOUND;
        return NULL;
    }
    if (name[0] != 0 && name[1] == 0)
    {
        const uint16_t *wide = (const uint16_t *)name;
        size_t i = 0;
        for (; wide[i] && i < sizeof ascii - 1; i++)
            ascii[i] = (char)wide[i];
        ascii[i] = 0;
        name = ascii;
    }
    void *proc = dlsym(module, name);
    if (proc == NULL)
        errno = ERROR_PROC_NOT_FOUND;
    return proc;
}

int FreeLibrary(void *module)
{
    return module != NULL && dlclose(module) == 0;
}

int SetDllDirectoryA(const char *path)
{
    if (path == NULL)
        dll_directory[0] = 0;
    else
    {
        snprintf(dll_directory, sizeof dll_directory, "%s", path);
        to_slashes(dll_directory);
    }
    return 1;
}

int SetDllDirectoryW(const uint16_t *path)
{
    char *utf8 = utf16_to_utf8(path);
    int result = SetDllDirectoryA(utf8);
    free(utf8);
    return result;
}

int GetDiskFreeSpaceExA(const char *path, uint64_t *freeToCaller, uint64_t *total, uint64_t *totalFree)
{
    char buf[PATH_MAX];
    struct statvfs st;
    snprintf(buf, sizeof buf, "%s", path != NULL && *path ? path : ".");
    to_slashes(buf);
    if (statvfs(buf, &st) != 0)
    {
        errno = errno == ENOENT ? 3 /* ERROR_PATH_NOT_FOUND */ : 5 /* ERROR_ACCESS_DENIED */;
        return 0;
    }
    if (freeToCaller != NULL)
        *freeToCaller = (uint64_t)st.f_bavail * st.f_frsize;
    if (total != NULL)
        *total = (uint64_t)st.f_blocks * st.f_frsize;
    if (totalFree != NULL)
        *totalFree = (uint64_t)st.f_bfree * st.f_frsize;
    return 1;
}

int GetDiskFreeSpaceExW(const uint16_t *path, uint64_t *freeToCaller, uint64_t *total, uint64_t *totalFree)
{
    char *utf8 = utf16_to_utf8(path);
    int result = GetDiskFreeSpaceExA(utf8, freeToCaller, total, totalFree);
    int saved = errno;
    free(utf8);
    errno = saved;
    return result;
}
