/*
 * Stand-in for the iPhone (there is no device here): the AFC part of libiosstandin.so. An AFC
 * connection opened on a started com.apple.afc service works on the folder <device folder>/fs/var/mobile/Media
 * (<device folder>/fs is the phone's root). As on the iOS versions the code was written for, "/.."
 * above the Media folder reaches /var/mobile and /var (the code uploads to "/../Library/..."), never
 * beyond fs/; a connection on another root (house_arrest's container) never leaves that root.
 * Error numbers are AFC's own
 * (AppleMobileDevice.AFCErrorCode: 7 invalid argument, 8 not found, 3 too many handles, ...).
 */
#define _GNU_SOURCE
#include <dirent.h>
#include <errno.h>
#include <fcntl.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/file.h>
#include <sys/stat.h>
#include <sys/statvfs.h>
#include <unistd.h>
#include "standin.h"

#define EXPORT __attribute__((visibility("default")))

enum
{
    AFC_OK = 0, AFC_UNKNOWN = 1, AFC_NO_RESOURCES = 3, AFC_READ = 4, AFC_WRITE = 5, AFC_INVALID_ARG = 7,
    AFC_NOT_FOUND = 8, AFC_IS_DIR = 9, AFC_PERM = 10, AFC_NOT_CONNECTED = 11, AFC_EXISTS = 16,
    AFC_NO_SPACE = 18, AFC_IO = 20, AFC_DIR_NOT_EMPTY = 33
};

#define MAX_FILES 64

typedef struct afc_conn
{
    unsigned char magic[4];
    char *root;
    char *floor;              /* ".." stops here: <device>/fs for com.apple.afc, else the root */
    service_conn *service;
    int fds[MAX_FILES + 1];   /* file handle h is fds[h], 1..MAX_FILES */
} afc_conn;

/* Key/value list read with AFCKeyValueRead (file info, device info). */
typedef struct kv
{
    unsigned char magic[4];
    int n, at;
    char *keys[16], *values[16];
} kv;

typedef struct afc_dir
{
    unsigned char magic[4];
    int n, at;
    char **names;
} afc_dir;

static const unsigned char AFC_MAGIC[4] = { 0xFF, 'A', 'F', 'C' };
static const unsigned char KV_MAGIC[4] = { 0xFF, 'K', 'V', 'L' };
static const unsigned char DIR_MAGIC[4] = { 0xFF, 'D', 'I', 'R' };

static afc_conn *conn_of(const void *p)
{
    return ((uintptr_t)p >= 4096 && memcmp(p, AFC_MAGIC, 4) == 0) ? (afc_conn *)p : NULL;
}

static int afc_errno(int e)
{
    switch (e)
    {
        case ENOENT: case ENOTDIR: return AFC_NOT_FOUND;
        case EEXIST: return AFC_EXISTS;
        case EISDIR: return AFC_IS_DIR;
        case EACCES: case EPERM: case EROFS: return AFC_PERM;
        case ENOTEMPTY: return AFC_DIR_NOT_EMPTY;
        case ENOSPC: case EDQUOT: return AFC_NO_SPACE;
        case EINVAL: case ENAMETOOLONG: return AFC_INVALID_ARG;
        case EMFILE: case ENFILE: return AFC_NO_RESOURCES;
        default: return AFC_IO;
    }
}

/* A device path (absolute or relative to the root) as a host path under the floor; ".." stops at
 * the floor. */
static char *host_path(afc_conn *c, const char *path)
{
    size_t rl = strlen(c->floor);
    char *out = malloc(strlen(c->root) + strlen(path) + 2);
    strcpy(out, c->root);
    size_t n = strlen(c->root);
    const char *p = path;
    while (*p)
    {
        while (*p == '/') p++;
        const char *e = strchr(p, '/');
        size_t len = e ? (size_t)(e - p) : strlen(p);
        if (len == 0) break;
        if (len == 2 && p[0] == '.' && p[1] == '.')
        {
            while (n > rl && out[n - 1] != '/') n--;
            if (n > rl) n--;
        }
        else if (!(len == 1 && p[0] == '.'))
        {
            out[n++] = '/';
            memcpy(out + n, p, len);
            n += len;
        }
        p += len;
    }
    out[n] = 0;
    return out;
}

/* ---------- connection ---------- */

EXPORT int AFCConnectionOpen(const void *handle, unsigned timeout, afc_conn **out)
{
    (void)timeout;
    if (out == NULL) return AFC_INVALID_ARG;
    *out = NULL;
    service_conn *s = service_lookup(handle);
    if (s == NULL || service_device_folder(s) == NULL) return AFC_NOT_CONNECTED;
    const char *root = service_afc_root(s);
    struct stat st;
    if (root == NULL || stat(root, &st) != 0 || !S_ISDIR(st.st_mode)) return AFC_NOT_CONNECTED;
    afc_conn *c = calloc(1, sizeof(afc_conn));
    memcpy(c->magic, AFC_MAGIC, 4);
    c->root = strdup(root);
    c->floor = strdup(root);
    const char *folder = service_device_folder(s);
    size_t fl = strlen(folder);
    if (strncmp(root, folder, fl) == 0 && strcmp(root + fl, "/fs/var/mobile/Media") == 0)
    {
        c->floor[fl + 3] = 0;   /* <device>/fs */
    }
    c->service = s;
    *out = c;
    return AFC_OK;
}

/* Valid while the device of its service is plugged in. The C# code also asks it of a device
 * handle (AMDevice.IsValid): that is answered by AMDeviceIsValid. */
EXPORT int AFCConnectionIsValid(const void *p)
{
    extern int AMDeviceIsValid(void *);
    afc_conn *c = conn_of(p);
    if (c == NULL) return p != NULL && AMDeviceIsValid((void *)p);
    return service_device_folder(c->service) != NULL;
}

EXPORT int AFCConnectionClose(void *p)
{
    afc_conn *c = conn_of(p);
    if (c == NULL) return AFC_INVALID_ARG;
    for (int h = 1; h <= MAX_FILES; h++)
    {
        if (c->fds[h] > 0) close(c->fds[h]);
    }
    memset(c->magic, 0, 4);
    free(c->root);
    free(c->floor);
    free(c);
    return AFC_OK;
}

static afc_conn *live(const void *p, int *err)
{
    afc_conn *c = conn_of(p);
    *err = c == NULL ? AFC_INVALID_ARG : (service_device_folder(c->service) == NULL ? AFC_NOT_CONNECTED : AFC_OK);
    return *err == AFC_OK ? c : NULL;
}

/* ---------- key/value lists ---------- */

static void kv_add(kv *k, const char *key, const char *value)
{
    if (k->n < 16)
    {
        k->keys[k->n] = strdup(key);
        k->values[k->n] = strdup(value);
        k->n++;
    }
}

static kv *kv_new(void)
{
    kv *k = calloc(1, sizeof(kv));
    memcpy(k->magic, KV_MAGIC, 4);
    return k;
}

/* The strings are handed over (malloc'ed): the marshaller frees them. NULL/NULL at the end. */
EXPORT int AFCKeyValueRead(void *p, char **key, char **value)
{
    kv *k = (p != NULL && memcmp(p, KV_MAGIC, 4) == 0) ? p : NULL;
    if (k == NULL || key == NULL || value == NULL) return AFC_INVALID_ARG;
    if (k->at >= k->n)
    {
        *key = NULL;
        *value = NULL;
        return AFC_OK;
    }
    *key = strdup(k->keys[k->at]);
    *value = strdup(k->values[k->at]);
    k->at++;
    return AFC_OK;
}

EXPORT int AFCKeyValueClose(void *p)
{
    kv *k = (p != NULL && memcmp(p, KV_MAGIC, 4) == 0) ? p : NULL;
    if (k == NULL) return AFC_INVALID_ARG;
    for (int i = 0; i < k->n; i++)
    {
        free(k->keys[i]);
        free(k->values[i]);
    }
    memset(k->magic, 0, 4);
    free(k);
    return AFC_OK;
}

static void kv_num(kv *k, const char *key, long long v)
{
    char b[32];
    snprintf(b, sizeof b, "%lld", v);
    kv_add(k, key, b);
}

EXPORT int AFCFileInfoOpen(void *p, const char *path, kv **out)
{
    int err;
    afc_conn *c = live(p, &err);
    if (c == NULL) return err;
    if (path == NULL || out == NULL) return AFC_INVALID_ARG;
    *out = NULL;
    char *hp = host_path(c, path);
    struct stat st;
    if (lstat(hp, &st) != 0)
    {
        err = afc_errno(errno);
        free(hp);
        return err;
    }
    kv *k = kv_new();
    kv_num(k, "st_size", st.st_size);
    kv_num(k, "st_blocks", st.st_blocks);
    kv_num(k, "st_nlink", st.st_nlink);
    kv_add(k, "st_ifmt", S_ISDIR(st.st_mode) ? "S_IFDIR" : S_ISLNK(st.st_mode) ? "S_IFLNK" : "S_IFREG");
    long long mtime = (long long)st.st_mtim.tv_sec * 1000000000LL + st.st_mtim.tv_nsec;
    long long birth = mtime;
#ifdef STATX_BTIME
    struct statx sx;
    if (statx(AT_FDCWD, hp, AT_SYMLINK_NOFOLLOW, STATX_BTIME, &sx) == 0 && (sx.stx_mask & STATX_BTIME))
    {
        birth = (long long)sx.stx_btime.tv_sec * 1000000000LL + sx.stx_btime.tv_nsec;
    }
#endif
    kv_num(k, "st_mtime", mtime);
    kv_num(k, "st_birthtime", birth);
    if (S_ISLNK(st.st_mode))
    {
        char target[4096];
        ssize_t n = readlink(hp, target, sizeof target - 1);
        if (n >= 0)
        {
            target[n] = 0;
            kv_add(k, "LinkTarget", target);
        }
    }
    free(hp);
    *out = k;
    return AFC_OK;
}

/* Model from the lockdown ProductType, sizes from the com.apple.disk_usage domain, block size from
 * the folder's file system. */
EXPORT int AFCDeviceInfoOpen(void *p, kv **out)
{
    int err;
    afc_conn *c = live(p, &err);
    if (c == NULL) return err;
    if (out == NULL) return AFC_INVALID_ARG;
    const char *folder = service_device_folder(c->service);
    char *lp = malloc(strlen(folder) + 20);
    sprintf(lp, "%s/lockdown.plist", folder);
    CFTypeRef all = plist_read_file(lp);
    free(lp);
    CFTypeRef model = cf_dict_get(all, "ProductType"), usage = cf_dict_get(all, "com.apple.disk_usage");
    CFTypeRef total = cf_dict_get(usage, "TotalDataCapacity"), avail = cf_dict_get(usage, "TotalDataAvailable");
    struct statvfs vfs;
    int have_vfs = statvfs(c->root, &vfs) == 0;
    kv *k = kv_new();
    kv_add(k, "Model", model && CFGetTypeID(model) == CF_STRING ? ((const CFObject *)model)->str : "");
    kv_num(k, "FSTotalBytes", total ? (long long)((const CFObject *)total)->i : (have_vfs ? (long long)(vfs.f_blocks * vfs.f_frsize) : 0LL));
    kv_num(k, "FSFreeBytes", avail ? (long long)((const CFObject *)avail)->i : (have_vfs ? (long long)(vfs.f_bavail * vfs.f_frsize) : 0LL));
    kv_num(k, "FSBlockSize", have_vfs ? (long long)vfs.f_bsize : 4096);
    if (all) CFRelease(all);
    *out = k;
    return AFC_OK;
}

/* ---------- directories and paths ---------- */

EXPORT int AFCDirectoryOpen(void *p, const char *path, afc_dir **out)
{
    int err;
    afc_conn *c = live(p, &err);
    if (c == NULL) return err;
    if (path == NULL || out == NULL) return AFC_INVALID_ARG;
    *out = NULL;
    char *hp = host_path(c, path);
    DIR *d = opendir(hp);
    free(hp);
    if (d == NULL) return afc_errno(errno);
    afc_dir *r = calloc(1, sizeof(afc_dir));
    memcpy(r->magic, DIR_MAGIC, 4);
    int cap = 16;
    r->names = malloc(cap * sizeof(char *));
    struct dirent *e;
    while ((e = readdir(d)) != NULL)
    {
        if (r->n == cap) r->names = realloc(r->names, (cap *= 2) * sizeof(char *));
        r->names[r->n++] = strdup(e->d_name);
    }
    closedir(d);
    *out = r;
    return AFC_OK;
}

/* Entries include "." and "..", as on the phone; *name is NULL after the last one. */
EXPORT int AFCDirectoryRead(void *p, afc_dir *dir, char **name)
{
    if (conn_of(p) == NULL || dir == NULL || memcmp(dir->magic, DIR_MAGIC, 4) != 0 || name == NULL) return AFC_INVALID_ARG;
    *name = dir->at < dir->n ? strdup(dir->names[dir->at++]) : NULL;
    return AFC_OK;
}

EXPORT int AFCDirectoryClose(void *p, afc_dir *dir)
{
    if (conn_of(p) == NULL || dir == NULL || memcmp(dir->magic, DIR_MAGIC, 4) != 0) return AFC_INVALID_ARG;
    for (int i = 0; i < dir->n; i++) free(dir->names[i]);
    free(dir->names);
    memset(dir->magic, 0, 4);
    free(dir);
    return AFC_OK;
}

/* Creates the missing parents too; an existing directory is no error. */
EXPORT int AFCDirectoryCreate(void *p, const char *path)
{
    int err;
    afc_conn *c = live(p, &err);
    if (c == NULL) return err;
    if (path == NULL) return AFC_INVALID_ARG;
    char *hp = host_path(c, path);
    err = AFC_OK;
    for (char *s = hp + strlen(c->floor) + 1; err == AFC_OK; s++)
    {
        char keep = *s;
        if (keep != '/' && keep != 0) continue;
        *s = 0;
        if (mkdir(hp, 0755) != 0 && errno != EEXIST) err = afc_errno(errno);
        *s = keep;
        if (keep == 0) break;
    }
    struct stat st;
    if (err == AFC_OK && (stat(hp, &st) != 0 || !S_ISDIR(st.st_mode))) err = AFC_EXISTS;
    free(hp);
    return err;
}

/* A file or an empty directory; the root stays. */
EXPORT int AFCRemovePath(void *p, const char *path)
{
    int err;
    afc_conn *c = live(p, &err);
    if (c == NULL) return err;
    if (path == NULL) return AFC_INVALID_ARG;
    char *hp = host_path(c, path);
    struct stat st;
    if (strcmp(hp, c->root) == 0 || strcmp(hp, c->floor) == 0) err = AFC_PERM;
    else if (lstat(hp, &st) != 0) err = afc_errno(errno);
    else if (S_ISDIR(st.st_mode) ? rmdir(hp) != 0 : unlink(hp) != 0) err = afc_errno(errno);
    free(hp);
    return err;
}

EXPORT int AFCRenamePath(void *p, const char *from, const char *to)
{
    int err;
    afc_conn *c = live(p, &err);
    if (c == NULL) return err;
    if (from == NULL || to == NULL) return AFC_INVALID_ARG;
    char *a = host_path(c, from), *b = host_path(c, to);
    err = rename(a, b) == 0 ? AFC_OK : afc_errno(errno);
    free(a);
    free(b);
    return err;
}

/* ---------- files ---------- */

/* Modes: 1 r, 2 r+, 3 w, 4 w+, 5 a, 6 a+ (w creates and truncates, a creates and appends). */
EXPORT int AFCFileRefOpen(void *p, const char *path, int mode, int unknown, int64_t *handle)
{
    (void)unknown;
    int err;
    afc_conn *c = live(p, &err);
    if (c == NULL) return err;
    if (path == NULL || handle == NULL) return AFC_INVALID_ARG;
    *handle = 0;
    static const int flags[] = { 0, O_RDONLY, O_RDWR, O_WRONLY | O_CREAT | O_TRUNC, O_RDWR | O_CREAT | O_TRUNC,
                                 O_WRONLY | O_CREAT | O_APPEND, O_RDWR | O_CREAT | O_APPEND };
    if (mode < 1 || mode > 6) return AFC_INVALID_ARG;
    int h;
    for (h = 1; h <= MAX_FILES && c->fds[h] > 0; h++) ;
    if (h > MAX_FILES) return AFC_NO_RESOURCES;
    char *hp = host_path(c, path);
    struct stat st;
    if (stat(hp, &st) == 0 && S_ISDIR(st.st_mode))
    {
        free(hp);
        return AFC_IS_DIR;
    }
    int fd = open(hp, flags[mode] | O_CLOEXEC, 0644);
    free(hp);
    if (fd < 0) return afc_errno(errno);
    c->fds[h] = fd;
    *handle = h;
    return AFC_OK;
}

static int file_fd(const void *p, int64_t h, int *err)
{
    afc_conn *c = live(p, err);
    if (c == NULL) return -1;
    if (h < 1 || h > MAX_FILES || c->fds[h] <= 0)
    {
        *err = AFC_INVALID_ARG;
        return -1;
    }
    return c->fds[h];
}

EXPORT int AFCFileRefClose(void *p, int64_t h)
{
    afc_conn *c = conn_of(p);
    if (c == NULL || h < 1 || h > MAX_FILES || c->fds[h] <= 0) return AFC_INVALID_ARG;
    close(c->fds[h]);
    c->fds[h] = 0;
    return AFC_OK;
}

/* *len: the buffer's size in, the bytes read out (0 at the end of the file). */
EXPORT int AFCFileRefRead(void *p, int64_t h, void *buffer, uint32_t *len)
{
    int err, fd = file_fd(p, h, &err);
    if (fd < 0) return err;
    if (buffer == NULL || len == NULL) return AFC_INVALID_ARG;
    size_t want = *len, got = 0;
    while (got < want)
    {
        ssize_t k = read(fd, (char *)buffer + got, want - got);
        if (k < 0 && errno == EINTR) continue;
        if (k < 0)
        {
            *len = got;
            return errno == EBADF ? AFC_PERM : AFC_READ;
        }
        if (k == 0) break;
        got += k;
    }
    *len = got;
    return AFC_OK;
}

EXPORT int AFCFileRefWrite(void *p, int64_t h, const void *buffer, uint32_t len)
{
    int err, fd = file_fd(p, h, &err);
    if (fd < 0) return err;
    if (buffer == NULL && len > 0) return AFC_INVALID_ARG;
    size_t done = 0;
    while (done < len)
    {
        ssize_t k = write(fd, (const char *)buffer + done, len - done);
        if (k < 0 && errno == EINTR) continue;
        if (k < 0) return errno == ENOSPC ? AFC_NO_SPACE : (errno == EBADF ? AFC_PERM : AFC_WRITE);
        done += k;
    }
    return AFC_OK;
}

/* whence: 0 begin, 1 current, 2 end (SeekOrigin's numbers). */
EXPORT int AFCFileRefSeek(void *p, int64_t h, int64_t offset, int whence, int unused)
{
    (void)unused;
    int err, fd = file_fd(p, h, &err);
    if (fd < 0) return err;
    if (whence < 0 || whence > 2) return AFC_INVALID_ARG;
    return lseek(fd, offset, whence == 0 ? SEEK_SET : whence == 1 ? SEEK_CUR : SEEK_END) < 0 ? AFC_INVALID_ARG : AFC_OK;
}

EXPORT int AFCFileRefTell(void *p, int64_t h, int64_t *position)
{
    int err, fd = file_fd(p, h, &err);
    if (fd < 0) return err;
    if (position == NULL) return AFC_INVALID_ARG;
    *position = lseek(fd, 0, SEEK_CUR);
    return AFC_OK;
}

EXPORT int AFCFileRefSetFileSize(void *p, int64_t h, int64_t size)
{
    int err, fd = file_fd(p, h, &err);
    if (fd < 0) return err;
    return ftruncate(fd, size) == 0 ? AFC_OK : afc_errno(errno);
}

EXPORT int AFCFileRefLock(void *p, int64_t h)
{
    int err, fd = file_fd(p, h, &err);
    if (fd < 0) return err;
    return flock(fd, LOCK_EX) == 0 ? AFC_OK : afc_errno(errno);
}

EXPORT int AFCFileRefUnlock(void *p, int64_t h)
{
    int err, fd = file_fd(p, h, &err);
    if (fd < 0) return err;
    return flock(fd, LOCK_UN) == 0 ? AFC_OK : afc_errno(errno);
}

/* ---------- links and operations ---------- */

/* linkType 1: hard link to target; 2: symbolic link holding target as given (a device path). */
EXPORT int AFCLinkPath(void *p, int64_t type, const char *target, const char *name)
{
    int err;
    afc_conn *c = live(p, &err);
    if (c == NULL) return err;
    if (target == NULL || name == NULL || (type != 1 && type != 2)) return AFC_INVALID_ARG;
    char *hn = host_path(c, name);
    if (type == 2)
    {
        err = symlink(target, hn) == 0 ? AFC_OK : afc_errno(errno);
    }
    else
    {
        char *ht = host_path(c, target);
        err = link(ht, hn) == 0 ? AFC_OK : afc_errno(errno);
        free(ht);
    }
    free(hn);
    return err;
}

/* An AFC operation is a CF dictionary (released with CFRelease): "Operation", "Path", "ModTime"
 * (nanoseconds since 1970) and, once processed, "Status" (an AFC error number). */
EXPORT CFTypeRef AFCOperationCreateSetModTime(const void *allocator, CFTypeRef path, uint64_t modtime, void *context)
{
    (void)allocator; (void)context;
    if (!cf_is_object(path) || CFGetTypeID(path) != CF_STRING) return NULL;
    CFTypeRef op = cf_dict(1), k, v;
    k = cf_string("Operation"); v = cf_string("SetModTime"); cf_dict_set(op, k, v); CFRelease(k); CFRelease(v);
    k = cf_string("Path"); cf_dict_set(op, k, path); CFRelease(k);
    k = cf_string("ModTime"); v = cf_int((int64_t)modtime); cf_dict_set(op, k, v); CFRelease(k); CFRelease(v);
    return op;
}

static int operation_status(CFTypeRef op)
{
    CFTypeRef st = cf_dict_get(op, "Status");
    return st == NULL ? AFC_UNKNOWN : (int)((const CFObject *)st)->i;
}

/* Runs the operation; its own outcome is read with AFCOperationGetResultStatus. */
EXPORT int AFCConnectionProcessOperation(void *p, CFTypeRef op, double timeout)
{
    (void)timeout;
    int err;
    afc_conn *c = live(p, &err);
    if (c == NULL) return err;
    if (!cf_is_object(op) || CFGetTypeID(op) != CF_DICTIONARY) return AFC_INVALID_ARG;
    CFTypeRef kind = cf_dict_get(op, "Operation"), path = cf_dict_get(op, "Path"), time = cf_dict_get(op, "ModTime");
    if (kind == NULL || path == NULL || time == NULL || strcmp(((const CFObject *)kind)->str, "SetModTime") != 0) return AFC_INVALID_ARG;
    char *hp = host_path(c, ((const CFObject *)path)->str);
    uint64_t ns = (uint64_t)((const CFObject *)time)->i;
    struct timespec ts[2];
    ts[0].tv_sec = 0;
    ts[0].tv_nsec = UTIME_OMIT;
    ts[1].tv_sec = (time_t)(ns / 1000000000ULL);
    ts[1].tv_nsec = (long)(ns % 1000000000ULL);
    int status = utimensat(AT_FDCWD, hp, ts, AT_SYMLINK_NOFOLLOW) == 0 ? AFC_OK : afc_errno(errno);
    free(hp);
    CFTypeRef k = cf_string("Status"), v = cf_int(status);
    cf_dict_set(op, k, v);
    CFRelease(k);
    CFRelease(v);
    return AFC_OK;
}

EXPORT int AFCOperationGetResultStatus(CFTypeRef op)
{
    if (!cf_is_object(op) || CFGetTypeID(op) != CF_DICTIONARY) return AFC_INVALID_ARG;
    return operation_status(op);
}
