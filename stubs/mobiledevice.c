/*
 * Stand-in for the iPhone (there is no device here): the MobileDevice part of libiosstandin.so.
 * The device is the folder named by IOS_STANDIN_DEVICE. It arrives after AMDeviceNotificationSubscribe
 * while the folder exists and holds no file ".unplug"; creating <folder>/.unplug unplugs it
 * (Disconnected), deleting the file plugs it in again. Lockdown values live in <folder>/lockdown.plist
 * (global domain at top level, each other domain a sub-dictionary). Pairing is remembered in
 * <folder>/.paired (the host's pair record); a file <folder>/.locked makes pairing fail as on a locked
 * phone. A started service answers over a real socketpair, served by
 * stubs/services/serve.py <name> (one Python file per service, stubs/services/<name>.py);
 * com.apple.afc is served here by afc.c on <folder>/fs/var/mobile/Media (fs/ is the phone's root).
 * USBMuxConnectByPort reaches an app listening on a port of the phone: the process
 * stubs/services/port.<port>.py, when there is one (otherwise nothing listens there).
 */
#define _GNU_SOURCE
#include <errno.h>
#include <fcntl.h>
#include <poll.h>
#include <pthread.h>
#include <signal.h>
#include <spawn.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <sys/stat.h>
#include <sys/wait.h>
#include <unistd.h>
#include "standin.h"

#define EXPORT __attribute__((visibility("default")))

#ifndef STANDIN_SERVICES_DIR
#define STANDIN_SERVICES_DIR "services"
#endif

extern char **environ;

enum
{
    kAMDSuccess = 0,
    kAMDInvalidArgumentError = (int)0xE8000007,
    kAMDNotConnectedError = (int)0xE800000B,
    kAMDPasswordProtectedError = (int)0xE800001A,
    kAMDSessionInactiveError = (int)0xE800001D,
    kAMDInvalidServiceError = (int)0xE8000022,
    kAMDMissingPairRecordError = (int)0xE8000025,
    kAMDNoResourcesError = (int)0xE8000003,
    kAMDMuxConnectError = (int)0xE8000084
};

enum { MSG_CONNECTED = 1, MSG_DISCONNECTED = 2 };

/* The public part must match AppleMobileDevice.AMDDevice / AMDeviceId in the C# code. */
typedef struct am_device_id
{
    unsigned char unk1[9];
    char udid[41];
} am_device_id;

typedef struct am_device
{
    unsigned char unk1[16];
    int32_t product_id;
    am_device_id *device_id;
    int32_t unknown1;
    int32_t unknown2;
    void *lockdown_conn;
    unsigned char unknown3[8];
    /* stand-in state */
    unsigned char magic[4];
    int refs;
    int present;
    int connected;
    int session;
    char *folder;
    am_device_id id;
} am_device;

typedef struct
{
    am_device *dev;
    uint32_t msg;
    void *subscription;
} am_notification_info;

typedef void (*am_notification_cb)(am_notification_info *info);

typedef struct am_notification
{
    am_notification_cb callback;
    pthread_t thread;
    volatile int stop;
    am_device *current;
} am_notification;

struct service_conn
{
    unsigned char magic[4];
    int fd;             /* the caller's end */
    int peer;           /* built-in services: our end; -1 when a process serves it */
    int afc_pipe;       /* read end of the service process's AFC-root channel, or -1 */
    pid_t pid;
    char *name;
    char *afc_root;
    am_device *dev;
    struct service_conn *next;
};

static const unsigned char DEV_MAGIC[4] = { 0xFF, 'A', 'M', 'D' };
static const unsigned char SVC_MAGIC[4] = { 0xFF, 'S', 'V', 'C' };
static pthread_mutex_t md_lock = PTHREAD_MUTEX_INITIALIZER;
static service_conn *services;
#define MAX_DEVICES 8
static am_device *devices[MAX_DEVICES];   /* live device handles, for USBMuxConnectByPort */

/* ---------- helpers ---------- */

static char *path_in(const char *folder, const char *name)
{
    char *p = malloc(strlen(folder) + strlen(name) + 2);
    sprintf(p, "%s/%s", folder, name);
    return p;
}

static int exists(const char *folder, const char *name)
{
    char *p = path_in(folder, name);
    struct stat st;
    int r = stat(p, &st) == 0;
    free(p);
    return r;
}

static am_device *device(const void *p)
{
    return ((uintptr_t)p >= 4096 && memcmp(((const am_device *)p)->magic, DEV_MAGIC, 4) == 0) ? (am_device *)p : NULL;
}

/* A string argument: the C# code passes char*, a CFString is taken too. */
static const char *text(const void *p)
{
    if (p == NULL) return NULL;
    if (cf_is_object(p)) return CFGetTypeID(p) == CF_STRING ? ((const CFObject *)p)->str : NULL;
    return (const char *)p;
}

static CFTypeRef lockdown(am_device *d)
{
    char *p = path_in(d->folder, "lockdown.plist");
    CFTypeRef v = plist_read_file(p);
    free(p);
    if (v != NULL && CFGetTypeID(v) != CF_DICTIONARY)
    {
        CFRelease(v);
        v = NULL;
    }
    return v;
}

/* A device arrives only with a folder holding lockdown.plist and no .unplug. */
static int folder_present(const char *folder)
{
    return folder != NULL && exists(folder, "lockdown.plist") && !exists(folder, ".unplug");
}

static am_device *device_new(const char *folder)
{
    am_device *d = calloc(1, sizeof(am_device));
    memcpy(d->magic, DEV_MAGIC, 4);
    d->refs = 1;
    d->present = 1;
    d->folder = strdup(folder);
    d->device_id = &d->id;
    CFTypeRef values = lockdown(d);
    const char *udid = text(cf_dict_get(values, "UniqueDeviceID"));
    if (udid == NULL)
    {
        udid = strrchr(folder, '/') ? strrchr(folder, '/') + 1 : folder;
    }
    snprintf(d->id.udid, sizeof d->id.udid, "%s", udid);
    CFTypeRef pid = cf_dict_get(values, "ProductID");
    if (pid != NULL) d->product_id = (int32_t)((const CFObject *)pid)->i;
    if (values) CFRelease(values);
    pthread_mutex_lock(&md_lock);
    for (int i = 0; i < MAX_DEVICES; i++)
    {
        if (devices[i] == NULL)
        {
            devices[i] = d;
            break;
        }
    }
    pthread_mutex_unlock(&md_lock);
    return d;
}

EXPORT int AMDeviceRetain(void *p)
{
    am_device *d = device(p);
    if (d == NULL) return kAMDInvalidArgumentError;
    pthread_mutex_lock(&md_lock);
    d->refs++;
    pthread_mutex_unlock(&md_lock);
    return 0;
}

EXPORT int AMDeviceRelease(void *p)
{
    am_device *d = device(p);
    if (d == NULL) return kAMDInvalidArgumentError;
    pthread_mutex_lock(&md_lock);
    int left = --d->refs;
    for (int i = 0; left == 0 && i < MAX_DEVICES; i++)
    {
        if (devices[i] == d) devices[i] = NULL;
    }
    pthread_mutex_unlock(&md_lock);
    if (left == 0)
    {
        memset(d->magic, 0, 4);
        free(d->folder);
        free(d);
    }
    return 0;
}

/* ---------- services: shutdown on unplug, reaping ---------- */

static void reap(void)
{
    pthread_mutex_lock(&md_lock);
    for (service_conn *s = services; s; s = s->next)
    {
        if (s->pid > 0 && waitpid(s->pid, NULL, WNOHANG) == s->pid) s->pid = 0;
    }
    pthread_mutex_unlock(&md_lock);
}

static void unplug_services(am_device *d)
{
    pthread_mutex_lock(&md_lock);
    for (service_conn *s = services; s; s = s->next)
    {
        if (s->dev == d)
        {
            shutdown(s->fd, SHUT_RDWR);
            s->dev = NULL;
        }
    }
    pthread_mutex_unlock(&md_lock);
}

/* ---------- notifications ---------- */

static void notify(am_notification *n, am_device *d, uint32_t msg)
{
    am_notification_info info = { d, msg, n };
    n->callback(&info);
}

static void *watch(void *arg)
{
    am_notification *n = arg;
    while (!n->stop)
    {
        const char *folder = getenv("IOS_STANDIN_DEVICE");
        int present = folder_present(folder);
        if (n->stop)
        {
            break;
        }
        if (present && n->current == NULL)
        {
            n->current = device_new(folder);
            notify(n, n->current, MSG_CONNECTED);
        }
        else if (!present && n->current != NULL)
        {
            am_device *d = n->current;
            n->current = NULL;
            d->present = 0;
            d->connected = 0;
            d->session = 0;
            unplug_services(d);
            notify(n, d, MSG_DISCONNECTED);
            AMDeviceRelease(d);
        }
        reap();
        usleep(100 * 1000);
    }
    if (n->current) AMDeviceRelease(n->current);
    free(n);
    return NULL;
}

EXPORT int AMDeviceNotificationSubscribe(am_notification_cb callback, unsigned u1, unsigned u2, unsigned u3, am_notification **out)
{
    (void)u1; (void)u2; (void)u3;
    if (callback == NULL || out == NULL) return kAMDInvalidArgumentError;
    am_notification *n = calloc(1, sizeof(am_notification));
    n->callback = callback;
    if (pthread_create(&n->thread, NULL, watch, n) != 0)
    {
        free(n);
        return kAMDNoResourcesError;
    }
    *out = n;
    return 0;
}

EXPORT int AMDeviceNotificationUnsubscribe(am_notification *n)
{
    if (n == NULL) return kAMDInvalidArgumentError;
    /* Not joined: the caller may hold a lock the callback is waiting for. The watching thread sees
     * the flag within 100 ms, calls back no more and frees the subscription. */
    n->stop = 1;
    pthread_detach(n->thread);
    return 0;
}

/* ---------- connection, pairing, session ---------- */

EXPORT void *AMDeviceCopyDeviceIdentifier(void *p)
{
    am_device *d = device(p);
    return d == NULL ? NULL : (void *)cf_string(d->id.udid);
}

EXPORT int AMDeviceConnect(void *p)
{
    am_device *d = device(p);
    if (d == NULL) return kAMDInvalidArgumentError;
    if (!d->present || !folder_present(d->folder)) return kAMDNotConnectedError;
    d->connected = 1;
    return 0;
}

EXPORT int AMDeviceDisconnect(void *p)
{
    am_device *d = device(p);
    if (d == NULL) return kAMDInvalidArgumentError;
    d->connected = 0;
    d->session = 0;
    return 0;
}

EXPORT int AMDeviceIsValid(void *p)
{
    am_device *d = device(p);
    return d != NULL && d->present;
}

EXPORT int AMDeviceGetConnectionID(void *p)
{
    am_device *d = device(p);
    return d == NULL ? 0 : (int)(((uintptr_t)d >> 4) & 0xffff);
}

EXPORT int AMDeviceIsPaired(void *p)
{
    am_device *d = device(p);
    return d != NULL && exists(d->folder, ".paired");
}

EXPORT int AMDeviceValidatePairing(void *p)
{
    am_device *d = device(p);
    if (d == NULL) return kAMDInvalidArgumentError;
    if (!d->connected) return kAMDNotConnectedError;
    return exists(d->folder, ".paired") ? 0 : kAMDMissingPairRecordError;
}

EXPORT int AMDevicePair(void *p)
{
    am_device *d = device(p);
    if (d == NULL) return kAMDInvalidArgumentError;
    if (!d->connected) return kAMDNotConnectedError;
    if (exists(d->folder, ".locked")) return kAMDPasswordProtectedError;
    char *rec = path_in(d->folder, ".paired");
    FILE *fp = fopen(rec, "w");
    free(rec);
    if (fp == NULL) return kAMDNoResourcesError;
    fprintf(fp, "%s\n", d->id.udid);
    fclose(fp);
    return 0;
}

EXPORT int AMDeviceUnpair(void *p)
{
    am_device *d = device(p);
    if (d == NULL) return kAMDInvalidArgumentError;
    if (!d->connected) return kAMDNotConnectedError;
    char *rec = path_in(d->folder, ".paired");
    unlink(rec);
    free(rec);
    d->session = 0;
    return 0;
}

EXPORT int AMDeviceStartSession(void *p)
{
    am_device *d = device(p);
    if (d == NULL) return kAMDInvalidArgumentError;
    if (!d->connected || !d->present) return kAMDNotConnectedError;
    if (!exists(d->folder, ".paired")) return kAMDMissingPairRecordError;
    d->session = 1;
    return 0;
}

EXPORT int AMDeviceStopSession(void *p)
{
    am_device *d = device(p);
    if (d == NULL) return kAMDInvalidArgumentError;
    if (!d->session) return kAMDSessionInactiveError;
    d->session = 0;
    return 0;
}

/* ---------- lockdown values ---------- */

EXPORT void *AMDeviceCopyValue(void *p, const void *domainArg, const void *keyArg)
{
    am_device *d = device(p);
    if (d == NULL || !d->connected || !d->present) return NULL;
    const char *domain = text(domainArg), *key = text(keyArg);
    CFTypeRef all = lockdown(d);
    CFTypeRef scope = all;
    if (domain != NULL && *domain)
    {
        scope = cf_dict_get(all, domain);
        if (scope != NULL && CFGetTypeID(scope) != CF_DICTIONARY) scope = NULL;
    }
    CFTypeRef result = NULL;
    if (scope != NULL && (key == NULL || !*key))
    {
        /* a whole domain: the global one without the sub-dictionaries of the other domains */
        result = cf_dict(0);
        const CFObject *o = scope;
        for (size_t i = 0; i < o->len; i++)
        {
            const char *k = ((const CFObject *)o->keys[i])->str;
            if (scope == all && strchr(k, '.') != NULL && CFGetTypeID(o->values[i]) == CF_DICTIONARY) continue;
            CFTypeRef v = cf_deep_copy(o->values[i], 0);
            cf_dict_set((CFTypeRef)result, o->keys[i], v);
            CFRelease(v);
        }
    }
    else if (scope != NULL)
    {
        CFTypeRef v = cf_dict_get(scope, key);
        result = v == NULL ? NULL : cf_deep_copy(v, 0);
    }
    if (all) CFRelease(all);
    return (void *)result;
}

EXPORT int AMDeviceSetValue(void *p, const void *domainArg, const void *keyArg, CFTypeRef value)
{
    am_device *d = device(p);
    if (d == NULL) return kAMDInvalidArgumentError;
    if (!d->connected || !d->present) return kAMDNotConnectedError;
    if (!d->session) return kAMDSessionInactiveError;
    const char *domain = text(domainArg), *key = text(keyArg);
    if (key == NULL || !*key || !cf_is_object(value)) return kAMDInvalidArgumentError;
    CFTypeRef all = lockdown(d);
    if (all == NULL) all = cf_dict(1);
    CFTypeRef scope = all;
    if (domain != NULL && *domain)
    {
        scope = cf_dict_get(all, domain);
        if (scope == NULL || CFGetTypeID(scope) != CF_DICTIONARY)
        {
            CFTypeRef fresh = cf_dict(1), k = cf_string(domain);
            cf_dict_set(all, k, fresh);
            CFRelease(k);
            CFRelease(fresh);
            scope = fresh;
        }
    }
    CFTypeRef k = cf_string(key), v = cf_deep_copy(value, 1);
    cf_dict_set(scope, k, v);
    CFRelease(k);
    CFRelease(v);
    char *path = path_in(d->folder, "lockdown.plist");
    int ok = plist_write_file(path, all);
    free(path);
    CFRelease(all);
    return ok ? 0 : kAMDNoResourcesError;
}

/* ---------- services ---------- */

service_conn *service_lookup(const void *handle)
{
    service_conn *found = NULL;
    pthread_mutex_lock(&md_lock);
    for (service_conn *s = services; s && !found; s = s->next)
    {
        if ((const void *)s == handle || (intptr_t)s->fd == (intptr_t)handle) found = s;
    }
    pthread_mutex_unlock(&md_lock);
    return found;
}

const char *service_device_folder(service_conn *s)
{
    return s->dev ? s->dev->folder : NULL;
}

/* The AFC root of a service: <device>/fs for com.apple.afc; a service process may name another one
 * (a line on its fd 4, e.g. an app container for house_arrest); the last line counts. */
const char *service_afc_root(service_conn *s)
{
    if (s->afc_pipe >= 0)
    {
        char chunk[4096];
        ssize_t k;
        static __thread char line[4096];
        size_t used = 0;
        while ((k = read(s->afc_pipe, chunk, sizeof chunk)) > 0)
        {
            for (ssize_t i = 0; i < k; i++)
            {
                if (chunk[i] == '\n')
                {
                    line[used] = 0;
                    free(s->afc_root);
                    s->afc_root = strdup(line);
                    used = 0;
                }
                else if (used + 1 < sizeof line) line[used++] = chunk[i];
            }
        }
    }
    return s->afc_root;
}

static const char *services_dir(void)
{
    const char *env = getenv("IOS_STANDIN_SERVICES");
    return (env != NULL && *env) ? env : STANDIN_SERVICES_DIR;
}

/* A lockdown service (needs a connection and a session) or, with is_port, a port of the phone
 * reached through usbmux (needs the device plugged in only). */
static int start_process(am_device *d, const char *name, CFTypeRef options, int is_port, service_conn **out)
{
    if (name == NULL || !*name || strchr(name, '/') != NULL) return kAMDInvalidArgumentError;
    if (is_port ? !d->present : (!d->connected || !d->present)) return kAMDNotConnectedError;
    if (!is_port && !d->session) return kAMDSessionInactiveError;
    int builtin = strcmp(name, "com.apple.afc") == 0;
    char *script = NULL;
    if (!builtin)
    {
        char file[1024];
        snprintf(file, sizeof file, "%s.py", name);
        script = path_in(services_dir(), file);
        if (access(script, R_OK) != 0)
        {
            free(script);
            return kAMDInvalidServiceError;
        }
    }
    int sv[2], ap[2] = { -1, -1 };
    if (socketpair(AF_UNIX, SOCK_STREAM | SOCK_CLOEXEC, 0, sv) != 0)
    {
        free(script);
        return kAMDNoResourcesError;
    }
    service_conn *s = calloc(1, sizeof(service_conn));
    memcpy(s->magic, SVC_MAGIC, 4);
    s->fd = sv[0];
    s->peer = -1;
    s->afc_pipe = -1;
    s->name = strdup(name);
    s->dev = d;
    s->afc_root = path_in(d->folder, "fs/var/mobile/Media");
    if (builtin)
    {
        s->peer = sv[1];
    }
    else
    {
        if (pipe2(ap, O_CLOEXEC | O_NONBLOCK) == 0)
        {
            fcntl(ap[1], F_SETFL, 0);
        }
        char *serve = path_in(services_dir(), "serve.py");
        char *opts = NULL;
        if (cf_is_object(options))
        {
            size_t n;
            opts = (char *)plist_write_xml(options, &n);
        }
        char *argv[] = { "python3", serve, (char *)name, d->folder, opts ? opts : "", NULL };
        posix_spawn_file_actions_t fa;
        posix_spawn_file_actions_init(&fa);
        posix_spawn_file_actions_adddup2(&fa, sv[1], 3);
        if (ap[1] >= 0) posix_spawn_file_actions_adddup2(&fa, ap[1], 4);
        posix_spawnattr_t attr;
        posix_spawnattr_init(&attr);
        sigset_t none;
        sigemptyset(&none);
        posix_spawnattr_setsigmask(&attr, &none);
        posix_spawnattr_setflags(&attr, POSIX_SPAWN_SETSIGMASK);
        int rc = posix_spawnp(&s->pid, "python3", &fa, &attr, argv, environ);
        posix_spawn_file_actions_destroy(&fa);
        posix_spawnattr_destroy(&attr);
        free(serve);
        free(opts);
        close(sv[1]);
        if (ap[1] >= 0) close(ap[1]);
        s->afc_pipe = ap[0];
        if (rc != 0)
        {
            fprintf(stderr, "iosstandin: cannot start python3 for %s: %s\n", name, strerror(rc));
            close(sv[0]);
            if (ap[0] >= 0) close(ap[0]);
            free(s->name);
            free(s->afc_root);
            free(s);
            free(script);
            return kAMDNoResourcesError;
        }
    }
    free(script);
    pthread_mutex_lock(&md_lock);
    s->next = services;
    services = s;
    pthread_mutex_unlock(&md_lock);
    *out = s;
    return 0;
}

static int start_service(am_device *d, const char *name, CFTypeRef options, service_conn **out)
{
    return start_process(d, name, options, 0, out);
}

EXPORT int AMDeviceSecureStartService(void *p, const void *name, CFTypeRef options, service_conn **out)
{
    am_device *d = device(p);
    if (d == NULL || out == NULL) return kAMDInvalidArgumentError;
    *out = NULL;
    return start_service(d, text(name), options, out);
}

/* The older start: the out handle is the connected socket itself (Session.StartService reads it
 * as one); AMDServiceConnectionGetSocket and AFCConnectionOpen take that descriptor too. */
EXPORT int AMDeviceStartService(void *p, const void *name, intptr_t *out, void *unknown)
{
    (void)unknown;
    am_device *d = device(p);
    if (d == NULL || out == NULL) return kAMDInvalidArgumentError;
    *out = 0;
    service_conn *s = NULL;
    int rc = start_service(d, text(name), NULL, &s);
    if (rc == 0) *out = s->fd;
    return rc;
}

EXPORT intptr_t AMDServiceConnectionGetSocket(const void *handle)
{
    service_conn *s = service_lookup(handle);
    return s == NULL ? -1 : s->fd;
}

/* Connects to a port of the phone (in network byte order, as usbmux takes it) on the device with
 * that connection id; *out is the connected socket's descriptor. The app behind a port is the
 * service file port.<port>.py; with none, nothing listens there (kAMDMuxConnectError). */
EXPORT int USBMuxConnectByPort(int connection_id, int port_network_order, intptr_t *out)
{
    if (out == NULL) return kAMDInvalidArgumentError;
    *out = -1;
    uint16_t be = (uint16_t)port_network_order;
    unsigned port = (unsigned)(((be & 0xff) << 8) | (be >> 8));
    am_device *d = NULL;
    pthread_mutex_lock(&md_lock);
    for (int i = 0; i < MAX_DEVICES && d == NULL; i++)
    {
        if (devices[i] != NULL && devices[i]->present && AMDeviceGetConnectionID(devices[i]) == connection_id) d = devices[i];
    }
    pthread_mutex_unlock(&md_lock);
    if (d == NULL) return kAMDNotConnectedError;
    char name[32];
    snprintf(name, sizeof name, "port.%u", port);
    service_conn *s = NULL;
    int rc = start_process(d, name, NULL, 1, &s);
    if (rc == kAMDInvalidServiceError) return kAMDMuxConnectError;
    if (rc != 0) return rc;
    /* The caller owns and closes the descriptor: the entry no longer names it. */
    pthread_mutex_lock(&md_lock);
    *out = s->fd;
    s->fd = -1;
    pthread_mutex_unlock(&md_lock);
    return 0;
}

/* The vendor library's GetSystemMetrics (Windows' call, ContactName asks it for SM_DBCSENABLED = 42 to
 * put the family name first): the stand-in reports a double-byte system when the locale (LC_ALL,
 * else LANG) is Chinese, Japanese or Korean; every other metric is 0. */
EXPORT int GetSystemMetrics(int which)
{
    if (which != 42) return 0;
    const char *locale = getenv("LC_ALL");
    if (locale == NULL || *locale == '\0') locale = getenv("LANG");
    if (locale == NULL) return 0;
    return strncmp(locale, "zh", 2) == 0 || strncmp(locale, "ja", 2) == 0 || strncmp(locale, "ko", 2) == 0;
}
