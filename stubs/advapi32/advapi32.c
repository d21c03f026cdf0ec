/*
 * Stand-in for advapi32's Credential Manager (generic credentials) on this Linux machine.
 *
 * MySafe stores its secrets with CredWrite/CredRead/CredDelete/CredFree from advapi32.dll
 * (BrariZo.Services.CredentialService imports the W names, CloudStoragePlugin.CredentialManager
 * the plain ones). Built as libadvapi32.dll.so and placed beside the assemblies, .NET loads it
 * for [DllImport("advapi32.dll")].
 *
 * Credentials live in one file, $XDG_DATA_HOME/advapi32-credentials/credentials.bin (else
 * $HOME/.local/share/...), so every process of the user sees the same ones. The file is read on
 * each call and replaced atomically (temp file + rename) under an flock on a lock file beside it.
 * Kept per credential: type, target name, user name, persist type and blob. Target names match
 * case-insensitively (ASCII), as on Windows. Failures return FALSE and set errno to the Win32
 * error code, which .NET reports through Marshal.GetLastWin32Error() for SetLastError=true.
 */
#define _GNU_SOURCE
#include <errno.h>
#include <fcntl.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/file.h>
#include <sys/stat.h>
#include <uchar.h>
#include <unistd.h>

#define EXPORT __attribute__((visibility("default")))

#define ERROR_INVALID_PARAMETER 87
#define ERROR_NOT_FOUND 1168
#define ERROR_NO_SUCH_LOGON_SESSION 1312

typedef struct { uint32_t dwLowDateTime, dwHighDateTime; } FILETIME;

/* CREDENTIALW, x64 layout (80 bytes), as both callers marshal it. */
typedef struct {
    uint32_t Flags;
    uint32_t Type;
    char16_t *TargetName;
    char16_t *Comment;
    FILETIME LastWritten;
    uint32_t CredentialBlobSize;
    uint8_t *CredentialBlob;
    uint32_t Persist;
    uint32_t AttributeCount;
    void *Attributes;
    char16_t *TargetAlias;
    char16_t *UserName;
} CREDENTIALW;

/* One stored credential; lengths are in bytes, NULL_LEN marks a null string. */
#define NULL_LEN 0xFFFFFFFFu
typedef struct {
    uint32_t type, persist;
    uint32_t target_len, user_len, blob_len;
    uint8_t *target, *user, *blob;
} Entry;

typedef struct { Entry *items; size_t count; } Store;

static const char MAGIC[8] = "CREDST01";

static int fail(int code) { errno = code; return 0; }

static size_t u16len(const char16_t *s) { size_t n = 0; while (s[n]) n++; return n; }

static int target_equal(const uint8_t *stored, uint32_t len, const char16_t *target)
{
    size_t n = u16len(target);
    if (len != n * 2) return 0;
    for (size_t i = 0; i < n; i++) {
        char16_t a, b = target[i];
        memcpy(&a, stored + i * 2, 2);
        if (a >= 'A' && a <= 'Z') a += 32;
        if (b >= 'A' && b <= 'Z') b += 32;
        if (a != b) return 0;
    }
    return 1;
}

/* Builds the store folder path into dir (creating it) and the file names. */
static int store_paths(char *dir, char *file, char *lock, size_t size)
{
    const char *xdg = getenv("XDG_DATA_HOME"), *home = getenv("HOME");
    int n;
    if (xdg && xdg[0] == '/')
        n = snprintf(dir, size, "%s/advapi32-credentials", xdg);
    else if (home && home[0])
        n = snprintf(dir, size, "%s/.local/share/advapi32-credentials", home);
    else
        return 0;
    if (n <= 0 || (size_t)n + 32 > size) return 0;
    for (char *p = dir + 1; *p; p++) {
        if (*p == '/') { *p = 0; mkdir(dir, 0700); *p = '/'; }
    }
    if (mkdir(dir, 0700) != 0 && errno != EEXIST) return 0;
    snprintf(file, size, "%s/credentials.bin", dir);
    snprintf(lock, size, "%s/credentials.lock", dir);
    return 1;
}

static void store_free(Store *s)
{
    for (size_t i = 0; i < s->count; i++) {
        free(s->items[i].target); free(s->items[i].user); free(s->items[i].blob);
    }
    free(s->items);
    s->items = NULL; s->count = 0;
}

static int read_u32(FILE *f, uint32_t *v) { return fread(v, 4, 1, f) == 1; }

static int read_bytes(FILE *f, uint32_t len, uint8_t **out)
{
    *out = NULL;
    if (len == NULL_LEN) return 1;
    *out = malloc(len ? len : 1);
    return *out && (len == 0 || fread(*out, 1, len, f) == len);
}

/* Loads the store; a missing file is an empty store. */
static int store_load(const char *path, Store *s)
{
    s->items = NULL; s->count = 0;
    FILE *f = fopen(path, "rb");
    if (!f) return errno == ENOENT;
    char magic[8];
    uint32_t count;
    int ok = fread(magic, 1, 8, f) == 8 && memcmp(magic, MAGIC, 8) == 0 && read_u32(f, &count);
    if (ok) {
        s->items = calloc(count ? count : 1, sizeof(Entry));
        ok = s->items != NULL;
    }
    for (uint32_t i = 0; ok && i < count; i++) {
        Entry *e = &s->items[i];
        s->count++;
        ok = read_u32(f, &e->type) && read_u32(f, &e->persist)
            && read_u32(f, &e->target_len) && read_bytes(f, e->target_len, &e->target)
            && read_u32(f, &e->user_len) && read_bytes(f, e->user_len, &e->user)
            && read_u32(f, &e->blob_len) && read_bytes(f, e->blob_len, &e->blob);
    }
    fclose(f);
    if (!ok) store_free(s);
    return ok;
}

static int write_bytes(FILE *f, uint32_t len, const uint8_t *p)
{
    return fwrite(&len, 4, 1, f) == 1 && (len == NULL_LEN || len == 0 || fwrite(p, 1, len, f) == len);
}

/* Writes the store to a temp file beside it and renames it over the old one. */
static int store_save(const char *path, const Store *s)
{
    char tmp[4200];
    snprintf(tmp, sizeof tmp, "%s.%d.tmp", path, (int)getpid());
    int fd = open(tmp, O_WRONLY | O_CREAT | O_TRUNC, 0600);
    if (fd < 0) return 0;
    FILE *f = fdopen(fd, "wb");
    if (!f) { close(fd); unlink(tmp); return 0; }
    uint32_t count = (uint32_t)s->count;
    int ok = fwrite(MAGIC, 1, 8, f) == 8 && fwrite(&count, 4, 1, f) == 1;
    for (size_t i = 0; ok && i < s->count; i++) {
        const Entry *e = &s->items[i];
        ok = fwrite(&e->type, 4, 1, f) == 1 && fwrite(&e->persist, 4, 1, f) == 1
            && write_bytes(f, e->target_len, e->target)
            && write_bytes(f, e->user_len, e->user)
            && write_bytes(f, e->blob_len, e->blob);
    }
    ok = fflush(f) == 0 && fsync(fileno(f)) == 0 && ok;
    ok = fclose(f) == 0 && ok;
    if (ok) ok = rename(tmp, path) == 0;
    if (!ok) unlink(tmp);
    return ok;
}

static long find(const Store *s, const char16_t *target, uint32_t type)
{
    for (size_t i = 0; i < s->count; i++)
        if (s->items[i].type == type && target_equal(s->items[i].target, s->items[i].target_len, target))
            return (long)i;
    return -1;
}

static int lock_open(const char *lock)
{
    int fd = open(lock, O_RDWR | O_CREAT, 0600);
    if (fd >= 0 && flock(fd, LOCK_EX) != 0) { close(fd); fd = -1; }
    return fd;
}

static uint8_t *dup_str(const char16_t *s, uint32_t *len)
{
    if (!s) { *len = NULL_LEN; return NULL; }
    *len = (uint32_t)(u16len(s) * 2);
    uint8_t *p = malloc(*len ? *len : 1);
    if (p) memcpy(p, s, *len);
    return p;
}

EXPORT int CredWriteW(const CREDENTIALW *cred, uint32_t flags)
{
    (void)flags;
    if (!cred || !cred->TargetName || (cred->CredentialBlobSize && !cred->CredentialBlob))
        return fail(ERROR_INVALID_PARAMETER);
    char dir[4096], file[4096], lock[4096];
    if (!store_paths(dir, file, lock, sizeof dir)) return fail(ERROR_NO_SUCH_LOGON_SESSION);
    int lfd = lock_open(lock);
    if (lfd < 0) return fail(ERROR_NO_SUCH_LOGON_SESSION);
    Store s;
    int ok = store_load(file, &s);
    if (ok) {
        Entry e = { .type = cred->Type, .persist = cred->Persist, .blob_len = cred->CredentialBlobSize };
        e.target = dup_str(cred->TargetName, &e.target_len);
        e.user = dup_str(cred->UserName, &e.user_len);
        e.blob = malloc(e.blob_len ? e.blob_len : 1);
        if (e.blob && e.blob_len) memcpy(e.blob, cred->CredentialBlob, e.blob_len);
        ok = e.target && e.blob && (e.user || !cred->UserName);
        long i = find(&s, cred->TargetName, cred->Type);
        Entry *items = ok && i < 0 ? realloc(s.items, (s.count + 1) * sizeof(Entry)) : s.items;
        if (ok && items) {
            s.items = items;
            if (i < 0) i = (long)s.count++;
            else { free(s.items[i].target); free(s.items[i].user); free(s.items[i].blob); }
            s.items[i] = e;
            ok = store_save(file, &s);
        } else {
            free(e.target); free(e.user); free(e.blob);
            ok = 0;
        }
        store_free(&s);
    }
    close(lfd);
    return ok ? 1 : fail(ERROR_NO_SUCH_LOGON_SESSION);
}

/* Returns one malloc'd block: the struct, then target, user name and blob. */
EXPORT int CredReadW(const char16_t *target, uint32_t type, uint32_t flags, CREDENTIALW **out)
{
    (void)flags;
    if (!target || !out) return fail(ERROR_INVALID_PARAMETER);
    *out = NULL;
    char dir[4096], file[4096], lock[4096];
    if (!store_paths(dir, file, lock, sizeof dir)) return fail(ERROR_NOT_FOUND);
    Store s;
    if (!store_load(file, &s)) return fail(ERROR_NOT_FOUND);
    long i = find(&s, target, type);
    if (i < 0) { store_free(&s); return fail(ERROR_NOT_FOUND); }
    const Entry *e = &s.items[i];
    uint32_t user_len = e->user_len == NULL_LEN ? 0 : e->user_len + 2;
    size_t size = sizeof(CREDENTIALW) + e->target_len + 2 + user_len + e->blob_len;
    CREDENTIALW *c = calloc(1, size);
    if (!c) { store_free(&s); return fail(ERROR_NOT_FOUND); }
    uint8_t *p = (uint8_t *)(c + 1);
    c->Type = e->type;
    c->Persist = e->persist;
    c->TargetName = (char16_t *)p;
    memcpy(p, e->target, e->target_len); p += e->target_len + 2;
    if (e->user_len != NULL_LEN) {
        c->UserName = (char16_t *)p;
        memcpy(p, e->user, e->user_len); p += e->user_len + 2;
    }
    c->CredentialBlobSize = e->blob_len;
    c->CredentialBlob = e->blob_len ? p : NULL;
    if (e->blob_len) memcpy(p, e->blob, e->blob_len);
    store_free(&s);
    *out = c;
    return 1;
}

EXPORT int CredDeleteW(const char16_t *target, uint32_t type, uint32_t flags)
{
    (void)flags;
    if (!target) return fail(ERROR_INVALID_PARAMETER);
    char dir[4096], file[4096], lock[4096];
    if (!store_paths(dir, file, lock, sizeof dir)) return fail(ERROR_NOT_FOUND);
    int lfd = lock_open(lock);
    if (lfd < 0) return fail(ERROR_NO_SUCH_LOGON_SESSION);
    Store s;
    int code = 0;
    if (!store_load(file, &s)) code = ERROR_NO_SUCH_LOGON_SESSION;
    else {
        long i = find(&s, target, type);
        if (i < 0) code = ERROR_NOT_FOUND;
        else {
            free(s.items[i].target); free(s.items[i].user); free(s.items[i].blob);
            s.items[i] = s.items[--s.count];
            if (!store_save(file, &s)) code = ERROR_NO_SUCH_LOGON_SESSION;
        }
        store_free(&s);
    }
    close(lfd);
    return code ? fail(code) : 1;
}

EXPORT void CredFree(void *buffer) { free(buffer); }

/* CredentialManager (001) declares these without ExactSpelling; export the plain names too. */
EXPORT int CredWrite(const CREDENTIALW *cred, uint32_t flags) { return CredWriteW(cred, flags); }
EXPORT int CredRead(const char16_t *target, uint32_t type, uint32_t flags, CREDENTIALW **out)
{
    return CredReadW(target, type, flags, out);
}
EXPORT int CredDelete(const char16_t *target, uint32_t type, uint32_t flags)
{
    return CredDeleteW(target, type, flags);
}
