/*
 * Stand-in for the iPhone (there is no device here): shared declarations of libiosstandin.so,
 * which serves the CoreFoundation and MobileDevice functions the C# code P/Invokes.
 * See stubs/README.md.
 */
#ifndef STANDIN_H
#define STANDIN_H

#include <stdint.h>
#include <stddef.h>

typedef long CFIndex;
typedef const void *CFTypeRef;
typedef struct { CFIndex location; CFIndex length; } CFRange;

/* Type ids as the C# code checks them (CFGetTypeID). */
enum
{
    CF_STRING = 7,
    CF_DICTIONARY = 17,
    CF_ARRAY = 18,
    CF_DATA = 19,
    CF_BOOLEAN = 21,
    CF_NUMBER = 22,
    CF_DATE = 42
};

/* Every CF object starts with this header; magic[0] is 0xFF, a byte no UTF-8 C string starts with,
 * so a pointer can be told from a plain char* (the C# code passes some names as char*). */
typedef struct CFObject
{
    unsigned char magic[4];
    int type;
    int refs;          /* < 0: constant, never freed */
    int is_mutable;
    int retains;       /* containers: retain their members */
    /* payload */
    char *str;         /* string: UTF-8 */
    size_t len;        /* string: bytes; data: bytes; array/dict: count */
    unsigned char *bytes;
    int64_t i;         /* number, boolean */
    double d;          /* number (float), date (absolute time) */
    int is_float;
    size_t cap;
    CFTypeRef *keys;   /* dictionary */
    CFTypeRef *values; /* array, dictionary */
} CFObject;

int cf_is_object(const void *p);
CFObject *cf_new(int type);
CFTypeRef CFRetain(CFTypeRef obj);
void CFRelease(CFTypeRef obj);
CFIndex CFGetTypeID(CFTypeRef obj);

CFTypeRef cf_string(const char *utf8);
CFTypeRef cf_string_n(const char *utf8, size_t n);
CFTypeRef cf_int(int64_t v);
CFTypeRef cf_real(double v);
CFTypeRef cf_bool(int v);
CFTypeRef cf_data(const void *bytes, size_t n);
CFTypeRef cf_date(double absolute);
CFTypeRef cf_array(int is_mutable);
CFTypeRef cf_dict(int is_mutable);
void cf_array_append(CFTypeRef array, CFTypeRef value);
void cf_dict_set(CFTypeRef dict, CFTypeRef key, CFTypeRef value);
CFTypeRef cf_dict_get(CFTypeRef dict, const char *key);
CFTypeRef cf_deep_copy(CFTypeRef obj, int is_mutable);
int cf_equal(CFTypeRef a, CFTypeRef b);
extern const CFObject cf_true_object, cf_false_object;

/* Property-list codec (plist.c). Results are new references or NULL. */
CFTypeRef plist_parse(const unsigned char *buf, size_t n, int is_mutable, int *format);
unsigned char *plist_write_xml(CFTypeRef obj, size_t *n);
unsigned char *plist_write_binary(CFTypeRef obj, size_t *n);
CFTypeRef plist_read_file(const char *path);
int plist_write_file(const char *path, CFTypeRef obj);

/* Device side shared with afc.c */
typedef struct service_conn service_conn;
service_conn *service_lookup(const void *handle);
const char *service_afc_root(service_conn *conn);
const char *service_device_folder(service_conn *conn);

#endif
