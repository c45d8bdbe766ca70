/*
 * Stand-in for the iPhone (there is no device here): the CoreFoundation part of libiosstandin.so.
 * Strings, numbers, booleans, data, dates, arrays and dictionaries with real reference counts,
 * the functions the C# interop classes call, and the property-list entry points (codec in plist.c).
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <pthread.h>
#include "standin.h"

#define EXPORT __attribute__((visibility("default")))

static const unsigned char MAGIC[4] = { 0xFF, 0xCF, 'S', 'I' };
static pthread_mutex_t cf_lock = PTHREAD_MUTEX_INITIALIZER;

const CFObject cf_true_object = { .magic = { 0xFF, 0xCF, 'S', 'I' }, .type = CF_BOOLEAN, .refs = -1, .i = 1 };
const CFObject cf_false_object = { .magic = { 0xFF, 0xCF, 'S', 'I' }, .type = CF_BOOLEAN, .refs = -1, .i = 0 };

EXPORT const void *kCFBooleanTrue = &cf_true_object;
EXPORT const void *kCFBooleanFalse = &cf_false_object;
EXPORT const void *kCFAllocatorDefault = NULL;

/* The callback structs are only compared by address: a non-NULL callbacks pointer retains. */
typedef struct { CFIndex version; void *retain, *release, *copyDescription, *equal, *hash; } CallBacks;
EXPORT const CallBacks kCFTypeArrayCallBacks = { 0 };
EXPORT const CallBacks kCFTypeDictionaryKeyCallBacks = { 0 };
EXPORT const CallBacks kCFTypeDictionaryValueCallBacks = { 0 };
EXPORT const CallBacks kCFCopyStringDictionaryKeyCallBacks = { 0 };

int cf_is_object(const void *p)
{
    return (uintptr_t)p >= 4096 && memcmp(p, MAGIC, 4) == 0;
}

static CFObject *obj(CFTypeRef p, int type)
{
    if (!cf_is_object(p))
    {
        return NULL;
    }
    CFObject *o = (CFObject *)p;
    return (type == 0 || o->type == type) ? o : NULL;
}

CFObject *cf_new(int type)
{
    CFObject *o = calloc(1, sizeof(CFObject));
    memcpy(o->magic, MAGIC, 4);
    o->type = type;
    o->refs = 1;
    return o;
}

EXPORT CFTypeRef CFRetain(CFTypeRef p)
{
    CFObject *o = obj(p, 0);
    if (o != NULL && o->refs >= 0)
    {
        pthread_mutex_lock(&cf_lock);
        o->refs++;
        pthread_mutex_unlock(&cf_lock);
    }
    return p;
}

EXPORT void CFRelease(CFTypeRef p)
{
    CFObject *o = obj(p, 0);
    if (o == NULL || o->refs < 0)
    {
        return;
    }
    pthread_mutex_lock(&cf_lock);
    int left = --o->refs;
    pthread_mutex_unlock(&cf_lock);
    if (left > 0)
    {
        return;
    }
    if (o->retains)
    {
        for (size_t i = 0; i < o->len; i++)
        {
            if (o->keys) CFRelease(o->keys[i]);
            if (o->values) CFRelease(o->values[i]);
        }
    }
    free(o->keys);
    free(o->values);
    free(o->str);
    free(o->bytes);
    memset(o->magic, 0, 4);
    free(o);
}

EXPORT CFIndex CFGetRetainCount(CFTypeRef p)
{
    CFObject *o = obj(p, 0);
    return o == NULL ? 0 : (o->refs < 0 ? 0x7fffffff : o->refs);
}

EXPORT CFIndex CFGetTypeID(CFTypeRef p)
{
    CFObject *o = obj(p, 0);
    return o == NULL ? 0 : o->type;
}

EXPORT CFIndex CFStringGetTypeID(void) { return CF_STRING; }
EXPORT CFIndex CFDictionaryGetTypeID(void) { return CF_DICTIONARY; }
EXPORT CFIndex CFArrayGetTypeID(void) { return CF_ARRAY; }
EXPORT CFIndex CFDataGetTypeID(void) { return CF_DATA; }
EXPORT CFIndex CFBooleanGetTypeID(void) { return CF_BOOLEAN; }
EXPORT CFIndex CFNumberGetTypeID(void) { return CF_NUMBER; }
EXPORT CFIndex CFDateGetTypeID(void) { return CF_DATE; }

/* ---------- strings ---------- */

enum { ENC_LATIN1 = 0x0201, ENC_WINLATIN1 = 0x0500, ENC_ASCII = 0x0600, ENC_UTF8 = 0x08000100,
       ENC_UTF16 = 0x0100, ENC_UTF16BE = 0x10000100, ENC_UTF16LE = 0x14000100 };

CFTypeRef cf_string_n(const char *utf8, size_t n)
{
    CFObject *o = cf_new(CF_STRING);
    o->str = malloc(n + 1);
    memcpy(o->str, utf8, n);
    o->str[n] = 0;
    o->len = n;
    return o;
}

CFTypeRef cf_string(const char *utf8)
{
    return cf_string_n(utf8, strlen(utf8));
}

/* UTF-8 -> UTF-16 code units; returns the count, writes at most max units when out is set. */
static size_t utf8_to_utf16(const char *s, size_t n, uint16_t *out, size_t max)
{
    size_t k = 0;
    const unsigned char *p = (const unsigned char *)s, *end = p + n;
    while (p < end)
    {
        uint32_t c = *p++;
        if (c >= 0xF0 && p + 2 < end + 0) { c = ((c & 7) << 18) | ((p[0] & 63) << 12) | ((p[1] & 63) << 6) | (p[2] & 63); p += 3; }
        else if (c >= 0xE0 && p + 1 < end) { c = ((c & 15) << 12) | ((p[0] & 63) << 6) | (p[1] & 63); p += 2; }
        else if (c >= 0xC0 && p < end) { c = ((c & 31) << 6) | (p[0] & 63); p += 1; }
        if (c >= 0x10000)
        {
            c -= 0x10000;
            if (out && k < max) out[k] = 0xD800 | (c >> 10);
            k++;
            if (out && k < max) out[k] = 0xDC00 | (c & 0x3FF);
            k++;
        }
        else
        {
            if (out && k < max) out[k] = (uint16_t)c;
            k++;
        }
    }
    return k;
}

/* UTF-16 -> UTF-8 into a new buffer. */
static char *utf16_to_utf8(const uint16_t *u, size_t n, size_t *outlen)
{
    char *s = malloc(n * 3 + 1), *q = s;
    for (size_t i = 0; i < n; i++)
    {
        uint32_t c = u[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < n && u[i + 1] >= 0xDC00 && u[i + 1] < 0xE000)
        {
            c = 0x10000 + ((c - 0xD800) << 10) + (u[i + 1] - 0xDC00);
            i++;
        }
        if (c < 0x80) *q++ = c;
        else if (c < 0x800) { *q++ = 0xC0 | (c >> 6); *q++ = 0x80 | (c & 63); }
        else if (c < 0x10000) { *q++ = 0xE0 | (c >> 12); *q++ = 0x80 | ((c >> 6) & 63); *q++ = 0x80 | (c & 63); }
        else { *q++ = 0xF0 | (c >> 18); *q++ = 0x80 | ((c >> 12) & 63); *q++ = 0x80 | ((c >> 6) & 63); *q++ = 0x80 | (c & 63); }
    }
    *q = 0;
    *outlen = q - s;
    return s;
}

static CFTypeRef string_from_bytes(const unsigned char *b, size_t n, unsigned enc)
{
    if (enc == ENC_LATIN1 || enc == ENC_WINLATIN1)
    {
        uint16_t *u = malloc((n + 1) * 2);
        for (size_t i = 0; i < n; i++) u[i] = b[i];
        size_t len;
        char *s = utf16_to_utf8(u, n, &len);
        CFTypeRef r = cf_string_n(s, len);
        free(u);
        free(s);
        return r;
    }
    if (enc == ENC_UTF16 || enc == ENC_UTF16LE || enc == ENC_UTF16BE)
    {
        size_t m = n / 2;
        uint16_t *u = malloc((m + 1) * 2);
        int big = enc == ENC_UTF16BE;
        const unsigned char *p = b;
        if (enc == ENC_UTF16 && m > 0 && ((p[0] == 0xFE && p[1] == 0xFF) || (p[0] == 0xFF && p[1] == 0xFE)))
        {
            big = p[0] == 0xFE;
            p += 2;
            m--;
        }
        for (size_t i = 0; i < m; i++) u[i] = big ? (p[2 * i] << 8 | p[2 * i + 1]) : (p[2 * i + 1] << 8 | p[2 * i]);
        size_t len;
        char *s = utf16_to_utf8(u, m, &len);
        CFTypeRef r = cf_string_n(s, len);
        free(u);
        free(s);
        return r;
    }
    return cf_string_n((const char *)b, n);
}

/* Constant strings are interned and never freed, as CoreFoundation's are. */
typedef struct interned { struct interned *next; CFObject *s; } interned;
static interned *constants;

EXPORT CFTypeRef __CFStringMakeConstantString(const char *cstr)
{
    if (cstr == NULL)
    {
        return NULL;
    }
    pthread_mutex_lock(&cf_lock);
    for (interned *i = constants; i; i = i->next)
    {
        if (strcmp(i->s->str, cstr) == 0)
        {
            pthread_mutex_unlock(&cf_lock);
            return i->s;
        }
    }
    pthread_mutex_unlock(&cf_lock);
    CFObject *s = (CFObject *)cf_string(cstr);
    s->refs = -1;
    interned *n = malloc(sizeof(interned));
    n->s = s;
    pthread_mutex_lock(&cf_lock);
    n->next = constants;
    constants = n;
    pthread_mutex_unlock(&cf_lock);
    return s;
}

EXPORT CFTypeRef CFStringCreateWithCString(const void *alloc, const char *cstr, unsigned encoding)
{
    (void)alloc;
    return cstr == NULL ? NULL : string_from_bytes((const unsigned char *)cstr, strlen(cstr), encoding);
}

EXPORT CFTypeRef CFStringCreateWithBytes(const void *alloc, const unsigned char *bytes, CFIndex n, unsigned encoding, int external)
{
    (void)alloc; (void)external;
    return string_from_bytes(bytes, n, encoding);
}

EXPORT CFTypeRef CFStringCreateWithCharacters(const void *alloc, const uint16_t *chars, CFIndex n)
{
    (void)alloc;
    size_t len;
    char *s = utf16_to_utf8(chars, n, &len);
    CFTypeRef r = cf_string_n(s, len);
    free(s);
    return r;
}

EXPORT CFIndex CFStringGetLength(CFTypeRef p)
{
    CFObject *o = obj(p, CF_STRING);
    return o == NULL ? 0 : (CFIndex)utf8_to_utf16(o->str, o->len, NULL, 0);
}

EXPORT void CFStringGetCharacters(CFTypeRef p, CFRange range, uint16_t *buffer)
{
    CFObject *o = obj(p, CF_STRING);
    if (o == NULL || buffer == NULL)
    {
        return;
    }
    size_t n = utf8_to_utf16(o->str, o->len, NULL, 0);
    uint16_t *u = malloc((n + 1) * 2);
    utf8_to_utf16(o->str, o->len, u, n);
    for (CFIndex i = 0; i < range.length && range.location + i < (CFIndex)n; i++)
    {
        buffer[i] = u[range.location + i];
    }
    free(u);
}

EXPORT CFIndex CFStringGetMaximumSizeForEncoding(CFIndex length, unsigned encoding)
{
    if (encoding == ENC_UTF8) return length * 3;
    if (encoding == ENC_UTF16 || encoding == ENC_UTF16BE || encoding == ENC_UTF16LE) return length * 2;
    return length;
}

/* Encodes the whole string; returns a new buffer (no terminator counted in *n) or NULL when a
 * character does not fit the encoding. */
static unsigned char *string_encode(CFObject *o, unsigned enc, size_t *n)
{
    if (enc == ENC_UTF8)
    {
        *n = o->len;
        unsigned char *b = malloc(o->len + 1);
        memcpy(b, o->str, o->len + 1);
        return b;
    }
    size_t m = utf8_to_utf16(o->str, o->len, NULL, 0);
    uint16_t *u = malloc((m + 1) * 2);
    utf8_to_utf16(o->str, o->len, u, m);
    unsigned char *b = malloc(m * 2 + 2);
    if (enc == ENC_UTF16 || enc == ENC_UTF16LE || enc == ENC_UTF16BE)
    {
        for (size_t i = 0; i < m; i++)
        {
            if (enc == ENC_UTF16BE) { b[2 * i] = u[i] >> 8; b[2 * i + 1] = u[i] & 255; }
            else { b[2 * i] = u[i] & 255; b[2 * i + 1] = u[i] >> 8; }
        }
        *n = m * 2;
    }
    else
    {
        unsigned limit = enc == ENC_ASCII ? 0x80 : 0x100;
        for (size_t i = 0; i < m; i++)
        {
            if (u[i] >= limit) { free(u); free(b); return NULL; }
            b[i] = (unsigned char)u[i];
        }
        *n = m;
    }
    free(u);
    return b;
}

EXPORT int CFStringGetCString(CFTypeRef p, char *buffer, CFIndex size, unsigned encoding)
{
    CFObject *o = obj(p, CF_STRING);
    size_t n;
    unsigned char *b = o == NULL ? NULL : string_encode(o, encoding, &n);
    if (b == NULL || (CFIndex)n + 1 > size)
    {
        free(b);
        return 0;
    }
    memcpy(buffer, b, n);
    buffer[n] = 0;
    free(b);
    return 1;
}

EXPORT const char *CFStringGetCStringPtr(CFTypeRef p, unsigned encoding)
{
    CFObject *o = obj(p, CF_STRING);
    if (o == NULL)
    {
        return NULL;
    }
    if (encoding == ENC_UTF8)
    {
        return o->str;
    }
    for (size_t i = 0; i < o->len; i++)
    {
        if ((unsigned char)o->str[i] >= 0x80) return NULL;
    }
    return (encoding == ENC_ASCII || encoding == ENC_LATIN1 || encoding == ENC_WINLATIN1) ? o->str : NULL;
}

EXPORT CFIndex CFStringGetBytes(CFTypeRef p, CFRange range, unsigned encoding, unsigned char lossByte,
                                int external, unsigned char *buffer, CFIndex maxLen, CFIndex *usedLen)
{
    (void)lossByte; (void)external;
    CFObject *o = obj(p, CF_STRING);
    if (o == NULL)
    {
        return 0;
    }
    /* the range is in UTF-16 units: cut that part out first */
    size_t m = utf8_to_utf16(o->str, o->len, NULL, 0);
    uint16_t *u = malloc((m + 1) * 2);
    utf8_to_utf16(o->str, o->len, u, m);
    if (range.location < 0 || range.location + range.length > (CFIndex)m)
    {
        free(u);
        return 0;
    }
    CFObject *part = (CFObject *)CFStringCreateWithCharacters(NULL, u + range.location, range.length);
    free(u);
    size_t n;
    unsigned char *b = string_encode(part, encoding, &n);
    CFRelease(part);
    if (b == NULL)
    {
        return 0;
    }
    if (buffer != NULL && (CFIndex)n > maxLen)
    {
        n = maxLen;
    }
    if (buffer != NULL)
    {
        memcpy(buffer, b, n);
    }
    if (usedLen)
    {
        *usedLen = n;
    }
    free(b);
    return range.length;
}

EXPORT unsigned CFStringGetSystemEncoding(void)
{
    return ENC_UTF8;
}

/* ---------- numbers, booleans, dates ---------- */

enum { kCFNumberSInt8Type = 1, kCFNumberSInt16Type, kCFNumberSInt32Type, kCFNumberSInt64Type,
       kCFNumberFloat32Type, kCFNumberFloat64Type, kCFNumberCharType, kCFNumberShortType,
       kCFNumberIntType, kCFNumberLongType, kCFNumberLongLongType, kCFNumberFloatType,
       kCFNumberDoubleType, kCFNumberCFIndexType, kCFNumberNSIntegerType, kCFNumberCGFloatType };

CFTypeRef cf_int(int64_t v)
{
    CFObject *o = cf_new(CF_NUMBER);
    o->i = v;
    o->d = (double)v;
    return o;
}

CFTypeRef cf_real(double v)
{
    CFObject *o = cf_new(CF_NUMBER);
    o->d = v;
    o->i = (int64_t)v;
    o->is_float = 1;
    return o;
}

CFTypeRef cf_bool(int v)
{
    return v ? &cf_true_object : &cf_false_object;
}

CFTypeRef cf_date(double absolute)
{
    CFObject *o = cf_new(CF_DATE);
    o->d = absolute;
    return o;
}

EXPORT CFTypeRef CFNumberCreate(const void *alloc, CFIndex type, const void *value)
{
    (void)alloc;
    if (value == NULL)
    {
        return NULL;
    }
    switch (type)
    {
        case kCFNumberSInt8Type: case kCFNumberCharType: return cf_int(*(const int8_t *)value);
        case kCFNumberSInt16Type: case kCFNumberShortType: return cf_int(*(const int16_t *)value);
        case kCFNumberSInt32Type: case kCFNumberIntType: return cf_int(*(const int32_t *)value);
        case kCFNumberFloat32Type: case kCFNumberFloatType: return cf_real(*(const float *)value);
        case kCFNumberFloat64Type: case kCFNumberDoubleType: case kCFNumberCGFloatType: return cf_real(*(const double *)value);
        default: return cf_int(*(const int64_t *)value);
    }
}

EXPORT CFIndex CFNumberGetType(CFTypeRef p)
{
    CFObject *o = obj(p, CF_NUMBER);
    return o == NULL ? 0 : (o->is_float ? kCFNumberFloat64Type : kCFNumberSInt64Type);
}

EXPORT int CFNumberIsFloatType(CFTypeRef p)
{
    CFObject *o = obj(p, CF_NUMBER);
    return o != NULL && o->is_float;
}

EXPORT CFIndex CFNumberGetByteSize(CFTypeRef p)
{
    return obj(p, CF_NUMBER) == NULL ? 0 : 8;
}

/* Returns false when the value had to be rounded or cut to fit, as CoreFoundation does. */
EXPORT int CFNumberGetValue(CFTypeRef p, CFIndex type, void *out)
{
    CFObject *o = obj(p, CF_NUMBER);
    if (o == NULL || out == NULL)
    {
        return 0;
    }
    int64_t i = o->is_float ? (int64_t)o->d : o->i;
    int exact = !o->is_float || (double)i == o->d;
    switch (type)
    {
        case kCFNumberSInt8Type: case kCFNumberCharType: *(int8_t *)out = (int8_t)i; return exact && i == (int8_t)i;
        case kCFNumberSInt16Type: case kCFNumberShortType: *(int16_t *)out = (int16_t)i; return exact && i == (int16_t)i;
        case kCFNumberSInt32Type: case kCFNumberIntType: *(int32_t *)out = (int32_t)i; return exact && i == (int32_t)i;
        case kCFNumberFloat32Type: case kCFNumberFloatType: *(float *)out = (float)(o->is_float ? o->d : (double)o->i); return 1;
        case kCFNumberFloat64Type: case kCFNumberDoubleType: case kCFNumberCGFloatType: *(double *)out = o->is_float ? o->d : (double)o->i; return 1;
        default: *(int64_t *)out = i; return exact;
    }
}

EXPORT int CFBooleanGetValue(CFTypeRef p)
{
    CFObject *o = obj(p, CF_BOOLEAN);
    return o != NULL && o->i != 0;
}

EXPORT CFTypeRef CFDateCreate(const void *alloc, double at)
{
    (void)alloc;
    return cf_date(at);
}

EXPORT double CFDateGetAbsoluteTime(CFTypeRef p)
{
    CFObject *o = obj(p, CF_DATE);
    return o == NULL ? 0 : o->d;
}

/* ---------- data ---------- */

CFTypeRef cf_data(const void *bytes, size_t n)
{
    CFObject *o = cf_new(CF_DATA);
    o->bytes = malloc(n ? n : 1);
    if (n)
    {
        memcpy(o->bytes, bytes, n);
    }
    o->len = n;
    return o;
}

EXPORT CFTypeRef CFDataCreate(const void *alloc, const unsigned char *bytes, CFIndex n)
{
    (void)alloc;
    return cf_data(bytes, n < 0 ? 0 : n);
}

EXPORT CFIndex CFDataGetLength(CFTypeRef p)
{
    CFObject *o = obj(p, CF_DATA);
    return o == NULL ? 0 : (CFIndex)o->len;
}

EXPORT const unsigned char *CFDataGetBytePtr(CFTypeRef p)
{
    CFObject *o = obj(p, CF_DATA);
    return o == NULL ? NULL : o->bytes;
}

EXPORT void CFDataGetBytes(CFTypeRef p, CFRange range, unsigned char *buffer)
{
    CFObject *o = obj(p, CF_DATA);
    if (o != NULL && buffer != NULL && range.location >= 0 && range.location + range.length <= (CFIndex)o->len)
    {
        memcpy(buffer, o->bytes + range.location, range.length);
    }
}

/* ---------- arrays ---------- */

static void grow(CFObject *o, int with_keys)
{
    if (o->len < o->cap)
    {
        return;
    }
    o->cap = o->cap ? o->cap * 2 : 8;
    o->values = realloc(o->values, o->cap * sizeof(CFTypeRef));
    if (with_keys)
    {
        o->keys = realloc(o->keys, o->cap * sizeof(CFTypeRef));
    }
}

CFTypeRef cf_array(int is_mutable)
{
    CFObject *o = cf_new(CF_ARRAY);
    o->is_mutable = is_mutable;
    o->retains = 1;
    return o;
}

void cf_array_append(CFTypeRef array, CFTypeRef value)
{
    CFObject *o = (CFObject *)array;
    grow(o, 0);
    o->values[o->len++] = o->retains ? CFRetain(value) : value;
}

EXPORT CFTypeRef CFArrayCreate(const void *alloc, const void **values, CFIndex n, const void *callbacks)
{
    (void)alloc;
    CFObject *o = (CFObject *)cf_array(0);
    o->retains = callbacks != NULL;
    for (CFIndex i = 0; i < n; i++)
    {
        cf_array_append(o, values[i]);
    }
    return o;
}

EXPORT CFTypeRef CFArrayCreateMutable(const void *alloc, CFIndex capacity, const void *callbacks)
{
    (void)alloc; (void)capacity;
    CFObject *o = (CFObject *)cf_array(1);
    o->retains = callbacks != NULL;
    return o;
}

EXPORT CFIndex CFArrayGetCount(CFTypeRef p)
{
    CFObject *o = obj(p, CF_ARRAY);
    return o == NULL ? 0 : (CFIndex)o->len;
}

EXPORT CFTypeRef CFArrayGetValueAtIndex(CFTypeRef p, CFIndex i)
{
    CFObject *o = obj(p, CF_ARRAY);
    return (o == NULL || i < 0 || i >= (CFIndex)o->len) ? NULL : o->values[i];
}

EXPORT void CFArrayGetValues(CFTypeRef p, CFRange range, const void **out)
{
    CFObject *o = obj(p, CF_ARRAY);
    for (CFIndex i = 0; o != NULL && i < range.length && range.location + i < (CFIndex)o->len; i++)
    {
        out[i] = o->values[range.location + i];
    }
}

static int check_mutable(CFObject *o, const char *fn)
{
    if (o == NULL)
    {
        return 0;
    }
    if (!o->is_mutable)
    {
        fprintf(stderr, "iosstandin: %s on an immutable collection ignored\n", fn);
        return 0;
    }
    return 1;
}

EXPORT void CFArrayAppendValue(CFTypeRef p, CFTypeRef value)
{
    CFObject *o = obj(p, CF_ARRAY);
    if (check_mutable(o, "CFArrayAppendValue"))
    {
        cf_array_append(o, value);
    }
}

EXPORT void CFArrayRemoveAllValues(CFTypeRef p)
{
    CFObject *o = obj(p, CF_ARRAY);
    if (check_mutable(o, "CFArrayRemoveAllValues"))
    {
        size_t n = o->len;
        o->len = 0;
        for (size_t i = 0; o->retains && i < n; i++)
        {
            CFRelease(o->values[i]);
        }
    }
}

/* ---------- dictionaries ---------- */

int cf_equal(CFTypeRef a, CFTypeRef b)
{
    if (a == b) return 1;
    CFObject *x = obj(a, 0), *y = obj(b, 0);
    if (x == NULL || y == NULL || x->type != y->type) return 0;
    switch (x->type)
    {
        case CF_STRING: return x->len == y->len && memcmp(x->str, y->str, x->len) == 0;
        case CF_DATA: return x->len == y->len && memcmp(x->bytes, y->bytes, x->len) == 0;
        case CF_NUMBER: return (x->is_float || y->is_float) ? x->d == y->d : x->i == y->i;
        case CF_BOOLEAN: return x->i == y->i;
        case CF_DATE: return x->d == y->d;
        case CF_ARRAY:
        case CF_DICTIONARY:
            if (x->len != y->len) return 0;
            for (size_t i = 0; i < x->len; i++)
            {
                if (x->type == CF_ARRAY && !cf_equal(x->values[i], y->values[i])) return 0;
                if (x->type == CF_DICTIONARY)
                {
                    size_t j;
                    for (j = 0; j < y->len && !cf_equal(x->keys[i], y->keys[j]); j++) ;
                    if (j == y->len || !cf_equal(x->values[i], y->values[j])) return 0;
                }
            }
            return 1;
    }
    return 0;
}

EXPORT int CFEqual(CFTypeRef a, CFTypeRef b)
{
    return cf_equal(a, b);
}

CFTypeRef cf_dict(int is_mutable)
{
    CFObject *o = cf_new(CF_DICTIONARY);
    o->is_mutable = is_mutable;
    o->retains = 1;
    return o;
}

static long dict_index(CFObject *o, CFTypeRef key)
{
    for (size_t i = 0; i < o->len; i++)
    {
        if (cf_equal(o->keys[i], key)) return (long)i;
    }
    return -1;
}

/* replace: 1 set, 0 add only when absent */
static void dict_put(CFObject *o, CFTypeRef key, CFTypeRef value, int replace)
{
    long i = dict_index(o, key);
    if (i >= 0)
    {
        if (replace)
        {
            CFTypeRef old = o->values[i];
            o->values[i] = o->retains ? CFRetain(value) : value;
            if (o->retains) CFRelease(old);
        }
        return;
    }
    grow(o, 1);
    o->keys[o->len] = o->retains ? CFRetain(key) : key;
    o->values[o->len] = o->retains ? CFRetain(value) : value;
    o->len++;
}

void cf_dict_set(CFTypeRef dict, CFTypeRef key, CFTypeRef value)
{
    dict_put((CFObject *)dict, key, value, 1);
}

CFTypeRef cf_dict_get(CFTypeRef dict, const char *key)
{
    CFObject *o = obj(dict, CF_DICTIONARY);
    for (size_t i = 0; o != NULL && i < o->len; i++)
    {
        CFObject *k = obj(o->keys[i], CF_STRING);
        if (k != NULL && strcmp(k->str, key) == 0) return o->values[i];
    }
    return NULL;
}

EXPORT CFTypeRef CFDictionaryCreate(const void *alloc, const void **keys, const void **values, CFIndex n,
                                    const void *keyCallbacks, const void *valueCallbacks)
{
    (void)alloc; (void)valueCallbacks;
    CFObject *o = (CFObject *)cf_dict(0);
    o->retains = keyCallbacks != NULL;
    for (CFIndex i = 0; i < n; i++)
    {
        dict_put(o, keys[i], values[i], 1);
    }
    return o;
}

EXPORT CFTypeRef CFDictionaryCreateMutable(const void *alloc, CFIndex capacity, const void *keyCallbacks, const void *valueCallbacks)
{
    (void)alloc; (void)capacity; (void)valueCallbacks;
    CFObject *o = (CFObject *)cf_dict(1);
    o->retains = keyCallbacks != NULL;
    return o;
}

EXPORT CFIndex CFDictionaryGetCount(CFTypeRef p)
{
    CFObject *o = obj(p, CF_DICTIONARY);
    return o == NULL ? 0 : (CFIndex)o->len;
}

EXPORT CFTypeRef CFDictionaryGetValue(CFTypeRef p, CFTypeRef key)
{
    CFObject *o = obj(p, CF_DICTIONARY);
    long i = o == NULL ? -1 : dict_index(o, key);
    return i < 0 ? NULL : o->values[i];
}

EXPORT int CFDictionaryGetValueIfPresent(CFTypeRef p, CFTypeRef key, const void **value)
{
    CFObject *o = obj(p, CF_DICTIONARY);
    long i = o == NULL ? -1 : dict_index(o, key);
    if (i >= 0 && value)
    {
        *value = o->values[i];
    }
    return i >= 0;
}

EXPORT int CFDictionaryContainsKey(CFTypeRef p, CFTypeRef key)
{
    CFObject *o = obj(p, CF_DICTIONARY);
    return o != NULL && dict_index(o, key) >= 0;
}

EXPORT void CFDictionaryGetKeysAndValues(CFTypeRef p, const void **keys, const void **values)
{
    CFObject *o = obj(p, CF_DICTIONARY);
    for (size_t i = 0; o != NULL && i < o->len; i++)
    {
        if (keys) keys[i] = o->keys[i];
        if (values) values[i] = o->values[i];
    }
}

EXPORT void CFDictionarySetValue(CFTypeRef p, CFTypeRef key, CFTypeRef value)
{
    CFObject *o = obj(p, CF_DICTIONARY);
    if (check_mutable(o, "CFDictionarySetValue") && key != NULL)
    {
        dict_put(o, key, value, 1);
    }
}

EXPORT void CFDictionaryAddValue(CFTypeRef p, CFTypeRef key, CFTypeRef value)
{
    CFObject *o = obj(p, CF_DICTIONARY);
    if (check_mutable(o, "CFDictionaryAddValue") && key != NULL)
    {
        dict_put(o, key, value, 0);
    }
}

EXPORT void CFDictionaryRemoveValue(CFTypeRef p, CFTypeRef key)
{
    CFObject *o = obj(p, CF_DICTIONARY);
    long i = check_mutable(o, "CFDictionaryRemoveValue") ? dict_index(o, key) : -1;
    if (i >= 0)
    {
        CFTypeRef k = o->keys[i], v = o->values[i];
        memmove(o->keys + i, o->keys + i + 1, (o->len - i - 1) * sizeof(CFTypeRef));
        memmove(o->values + i, o->values + i + 1, (o->len - i - 1) * sizeof(CFTypeRef));
        o->len--;
        if (o->retains) { CFRelease(k); CFRelease(v); }
    }
}

EXPORT void CFDictionaryRemoveAllValues(CFTypeRef p)
{
    CFObject *o = obj(p, CF_DICTIONARY);
    if (check_mutable(o, "CFDictionaryRemoveAllValues"))
    {
        size_t n = o->len;
        o->len = 0;
        for (size_t i = 0; o->retains && i < n; i++)
        {
            CFRelease(o->keys[i]);
            CFRelease(o->values[i]);
        }
    }
}

/* ---------- copies and property lists ---------- */

CFTypeRef cf_deep_copy(CFTypeRef p, int is_mutable)
{
    CFObject *o = obj(p, 0);
    if (o == NULL) return NULL;
    switch (o->type)
    {
        case CF_STRING: return cf_string_n(o->str, o->len);
        case CF_DATA: return cf_data(o->bytes, o->len);
        case CF_NUMBER: return o->is_float ? cf_real(o->d) : cf_int(o->i);
        case CF_BOOLEAN: return cf_bool(o->i != 0);
        case CF_DATE: return cf_date(o->d);
        case CF_ARRAY:
        {
            CFTypeRef a = cf_array(is_mutable);
            for (size_t i = 0; i < o->len; i++)
            {
                CFTypeRef v = cf_deep_copy(o->values[i], is_mutable);
                cf_array_append(a, v);
                CFRelease(v);
            }
            return a;
        }
        case CF_DICTIONARY:
        {
            CFTypeRef d = cf_dict(is_mutable);
            for (size_t i = 0; i < o->len; i++)
            {
                CFTypeRef k = cf_deep_copy(o->keys[i], 0), v = cf_deep_copy(o->values[i], is_mutable);
                cf_dict_set(d, k, v);
                CFRelease(k);
                CFRelease(v);
            }
            return d;
        }
    }
    return NULL;
}

EXPORT CFTypeRef CFPropertyListCreateDeepCopy(const void *alloc, CFTypeRef plist, unsigned options)
{
    (void)alloc;
    return cf_deep_copy(plist, options != 0);
}

EXPORT CFTypeRef CFPropertyListCreateWithData(const void *alloc, CFTypeRef data, unsigned options, CFIndex *format, void **error)
{
    (void)alloc;
    CFObject *d = obj(data, CF_DATA);
    int fmt = 0;
    CFTypeRef r = d == NULL ? NULL : plist_parse(d->bytes, d->len, options != 0, &fmt);
    if (format) *format = fmt;
    if (error) *error = NULL;
    if (r == NULL && error) *error = (void *)cf_string("Cannot parse the property list");
    return r;
}

EXPORT CFTypeRef CFPropertyListCreateFromXMLData(const void *alloc, CFTypeRef data, unsigned options, void **errorString)
{
    return CFPropertyListCreateWithData(alloc, data, options, NULL, errorString);
}

EXPORT CFTypeRef CFPropertyListCreateData(const void *alloc, CFTypeRef plist, CFIndex format, unsigned options, void **error)
{
    (void)alloc; (void)options;
    size_t n = 0;
    unsigned char *b = NULL;
    if (cf_is_object(plist))
    {
        b = format == 200 ? plist_write_binary(plist, &n) : (format == 100 ? plist_write_xml(plist, &n) : NULL);
    }
    if (error) *error = b == NULL ? (void *)cf_string("Cannot write the property list in this format") : NULL;
    if (b == NULL) return NULL;
    CFTypeRef r = cf_data(b, n);
    free(b);
    return r;
}

EXPORT CFTypeRef CFPropertyListCreateXMLData(const void *alloc, CFTypeRef plist)
{
    return CFPropertyListCreateData(alloc, plist, 100, 0, NULL);
}

EXPORT int CFPropertyListIsValid(CFTypeRef plist, CFIndex format)
{
    (void)format;
    return cf_is_object(plist);
}
