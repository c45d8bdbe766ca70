/*
 * Stand-in for the iPhone (there is no device here): the property-list codec of libiosstandin.so.
 * Reads and writes XML and binary (bplist00) property lists for CFPropertyList* and for the device
 * folder's lockdown.plist.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include "standin.h"

#define APPLE_EPOCH 978307200.0 /* 2001-01-01 in Unix time */

/* ---------- growing buffer ---------- */

typedef struct { unsigned char *b; size_t n, cap; } buf;

static void put(buf *o, const void *p, size_t n)
{
    if (o->n + n + 1 > o->cap)
    {
        o->cap = (o->n + n + 1) * 2;
        o->b = realloc(o->b, o->cap);
    }
    memcpy(o->b + o->n, p, n);
    o->n += n;
    o->b[o->n] = 0;
}

static void puts_(buf *o, const char *s)
{
    put(o, s, strlen(s));
}

/* ---------- base64 ---------- */

static const char B64[] = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/";

static void b64_encode(buf *o, const unsigned char *p, size_t n)
{
    for (size_t i = 0; i < n; i += 3)
    {
        unsigned v = p[i] << 16 | (i + 1 < n ? p[i + 1] << 8 : 0) | (i + 2 < n ? p[i + 2] : 0);
        char q[4] = { B64[v >> 18], B64[(v >> 12) & 63], i + 1 < n ? B64[(v >> 6) & 63] : '=', i + 2 < n ? B64[v & 63] : '=' };
        put(o, q, 4);
    }
}

static unsigned char *b64_decode(const char *s, size_t n, size_t *outn)
{
    unsigned char *out = malloc(n * 3 / 4 + 3);
    unsigned v = 0;
    int bits = 0;
    size_t k = 0;
    for (size_t i = 0; i < n; i++)
    {
        const char *c = s[i] ? strchr(B64, s[i]) : NULL;
        if (c == NULL) continue;
        v = v << 6 | (unsigned)(c - B64);
        bits += 6;
        if (bits >= 8)
        {
            bits -= 8;
            out[k++] = (v >> bits) & 255;
        }
    }
    *outn = k;
    return out;
}

/* ---------- XML reading ---------- */

typedef struct { const char *p, *end; int is_mutable; } xml;

static void skip_ws(xml *x)
{
    while (x->p < x->end && (*x->p == ' ' || *x->p == '\t' || *x->p == '\r' || *x->p == '\n')) x->p++;
}

/* Skips <?...?>, <!...> and comments. */
static void skip_misc(xml *x)
{
    for (;;)
    {
        skip_ws(x);
        if (x->end - x->p >= 4 && memcmp(x->p, "<!--", 4) == 0)
        {
            const char *e = strstr(x->p, "-->");
            x->p = e ? e + 3 : x->end;
        }
        else if (x->end - x->p >= 2 && (memcmp(x->p, "<?", 2) == 0 || memcmp(x->p, "<!", 2) == 0))
        {
            const char *e = memchr(x->p, '>', x->end - x->p);
            x->p = e ? e + 1 : x->end;
        }
        else return;
    }
}

/* Reads a tag: name into tag, sets *closing / *empty. Returns 0 on error. */
static int read_tag(xml *x, char *tag, size_t max, int *closing, int *empty)
{
    skip_misc(x);
    if (x->p >= x->end || *x->p != '<') return 0;
    x->p++;
    *closing = *x->p == '/';
    if (*closing) x->p++;
    size_t k = 0;
    while (x->p < x->end && *x->p != '>' && *x->p != '/' && *x->p != ' ' && k + 1 < max) tag[k++] = *x->p++;
    tag[k] = 0;
    const char *e = memchr(x->p, '>', x->end - x->p);
    if (e == NULL) return 0;
    *empty = e > x->p && e[-1] == '/';
    x->p = e + 1;
    return 1;
}

/* Text up to the next '<', entities decoded; the closing tag is consumed. */
static char *read_text(xml *x, size_t *n)
{
    const char *s = x->p;
    const char *e = memchr(s, '<', x->end - s);
    if (e == NULL) return NULL;
    buf o = { 0 };
    put(&o, "", 0);
    for (const char *p = s; p < e; p++)
    {
        if (*p != '&') { put(&o, p, 1); continue; }
        const char *semi = memchr(p, ';', e - p);
        if (semi == NULL) { put(&o, p, 1); continue; }
        size_t len = semi - p - 1;
        unsigned long cp = 0;
        if (len == 2 && memcmp(p + 1, "lt", 2) == 0) cp = '<';
        else if (len == 2 && memcmp(p + 1, "gt", 2) == 0) cp = '>';
        else if (len == 3 && memcmp(p + 1, "amp", 3) == 0) cp = '&';
        else if (len == 4 && memcmp(p + 1, "quot", 4) == 0) cp = '"';
        else if (len == 4 && memcmp(p + 1, "apos", 4) == 0) cp = '\'';
        else if (p[1] == '#') cp = (p[2] == 'x' || p[2] == 'X') ? strtoul(p + 3, NULL, 16) : strtoul(p + 2, NULL, 10);
        char u[4];
        int k = 0;
        if (cp < 0x80) u[k++] = cp;
        else if (cp < 0x800) { u[k++] = 0xC0 | (cp >> 6); u[k++] = 0x80 | (cp & 63); }
        else if (cp < 0x10000) { u[k++] = 0xE0 | (cp >> 12); u[k++] = 0x80 | ((cp >> 6) & 63); u[k++] = 0x80 | (cp & 63); }
        else { u[k++] = 0xF0 | (cp >> 18); u[k++] = 0x80 | ((cp >> 12) & 63); u[k++] = 0x80 | ((cp >> 6) & 63); u[k++] = 0x80 | (cp & 63); }
        put(&o, u, k);
        p = semi;
    }
    x->p = e;
    char tag[32];
    int closing, empty;
    if (!read_tag(x, tag, sizeof tag, &closing, &empty) || !closing)
    {
        free(o.b);
        return NULL;
    }
    *n = o.n;
    return (char *)o.b;
}

static double parse_date(const char *s)
{
    struct tm tm = { 0 };
    if (sscanf(s, "%d-%d-%dT%d:%d:%d", &tm.tm_year, &tm.tm_mon, &tm.tm_mday, &tm.tm_hour, &tm.tm_min, &tm.tm_sec) < 3) return 0;
    tm.tm_year -= 1900;
    tm.tm_mon -= 1;
    return (double)timegm(&tm) - APPLE_EPOCH;
}

static CFTypeRef xml_value(xml *x, const char *tag, int empty);

static CFTypeRef xml_next(xml *x, int *was_close)
{
    char tag[32];
    int closing, empty;
    *was_close = 0;
    if (!read_tag(x, tag, sizeof tag, &closing, &empty)) return NULL;
    if (closing)
    {
        *was_close = 1;
        return NULL;
    }
    return xml_value(x, tag, empty);
}

static CFTypeRef xml_value(xml *x, const char *tag, int empty)
{
    size_t n = 0;
    if (strcmp(tag, "true") == 0 || strcmp(tag, "false") == 0)
    {
        if (!empty)
        {
            int c, e;
            char t[32];
            read_tag(x, t, sizeof t, &c, &e);
        }
        return cf_bool(tag[0] == 't');
    }
    if (strcmp(tag, "array") == 0)
    {
        CFTypeRef a = cf_array(x->is_mutable);
        if (empty) return a;
        for (;;)
        {
            int close;
            CFTypeRef v = xml_next(x, &close);
            if (close) return a;
            if (v == NULL) { CFRelease(a); return NULL; }
            cf_array_append(a, v);
            CFRelease(v);
        }
    }
    if (strcmp(tag, "dict") == 0)
    {
        CFTypeRef d = cf_dict(x->is_mutable);
        if (empty) return d;
        for (;;)
        {
            int close;
            CFTypeRef k = xml_next(x, &close);
            if (close) return d;
            CFTypeRef v = k ? xml_next(x, &close) : NULL;
            if (k == NULL || v == NULL || CFGetTypeID(k) != CF_STRING)
            {
                if (k) CFRelease(k);
                if (v) CFRelease(v);
                CFRelease(d);
                return NULL;
            }
            cf_dict_set(d, k, v);
            CFRelease(k);
            CFRelease(v);
        }
    }
    char *text = empty ? strdup("") : read_text(x, &n);
    if (text == NULL) return NULL;
    CFTypeRef r = NULL;
    if (strcmp(tag, "string") == 0 || strcmp(tag, "key") == 0) r = cf_string_n(text, n);
    else if (strcmp(tag, "integer") == 0) r = cf_int(strtoll(text, NULL, 10));
    else if (strcmp(tag, "real") == 0) r = cf_real(strtod(text, NULL));
    else if (strcmp(tag, "date") == 0) r = cf_date(parse_date(text));
    else if (strcmp(tag, "data") == 0)
    {
        size_t bn;
        unsigned char *b = b64_decode(text, n, &bn);
        r = cf_data(b, bn);
        free(b);
    }
    free(text);
    return r;
}

static CFTypeRef xml_parse(const unsigned char *src, size_t n, int is_mutable)
{
    /* a NUL-terminated copy, so that no scan runs past the end */
    char *b = malloc(n + 1);
    memcpy(b, src, n);
    b[n] = 0;
    xml x = { b, b + strlen(b), is_mutable };
    char tag[32];
    int closing, empty;
    if (!read_tag(&x, tag, sizeof tag, &closing, &empty) || closing)
    {
        free(b);
        return NULL;
    }
    CFTypeRef r;
    int close;
    r = strcmp(tag, "plist") != 0 ? xml_value(&x, tag, empty) : xml_next(&x, &close);
    free(b);
    return r;
}

/* ---------- binary reading ---------- */

typedef struct { const unsigned char *b; size_t n; int offsize, refsize; uint64_t count, table; int is_mutable, depth;
                 uint64_t made; uint64_t stack[64]; } bpl;

static uint64_t be(const unsigned char *p, int size)
{
    uint64_t v = 0;
    for (int i = 0; i < size; i++) v = v << 8 | p[i];
    return v;
}

static CFTypeRef bpl_object(bpl *r, uint64_t ref)
{
    /* no cycles, no deeper than 64, no more than a million objects made from shared references */
    if (ref >= r->count || r->depth >= 64 || ++r->made > 1000000) return NULL;
    for (int i = 0; i < r->depth; i++)
    {
        if (r->stack[i] == ref) return NULL;
    }
    uint64_t off = be(r->b + r->table + ref * r->offsize, r->offsize);
    if (off >= r->n) return NULL;
    const unsigned char *p = r->b + off, *end = r->b + r->n;
    int hi = p[0] >> 4, lo = p[0] & 15;
    p++;
    if ((hi == 1 || hi == 2) && (lo > 4 || p + (1 << lo) > end)) return NULL;
    if (hi == 3 && p + 8 > end) return NULL;
    uint64_t count = lo;
    if ((hi == 4 || hi == 5 || hi == 6 || hi == 10 || hi == 13) && lo == 15)
    {
        if (p >= end || (p[0] >> 4) != 1 || (p[0] & 15) > 3) return NULL;
        int sz = 1 << (p[0] & 15);
        if (p + 1 + sz > end) return NULL;
        count = be(p + 1, sz);
        p += 1 + sz;
    }
    switch (hi)
    {
        case 0: return lo == 8 ? cf_bool(0) : (lo == 9 ? cf_bool(1) : NULL);
        case 1:
        {
            int sz = 1 << lo;
            if (p + sz > end) return NULL;
            if (sz == 16) return cf_int((int64_t)be(p + 8, 8));
            uint64_t v = be(p, sz);
            return cf_int(sz == 8 ? (int64_t)v : (int64_t)v);
        }
        case 2:
        {
            uint64_t v = be(p, 1 << lo);
            if (lo == 2) { uint32_t w = (uint32_t)v; float f; memcpy(&f, &w, 4); return cf_real(f); }
            double d;
            memcpy(&d, &v, 8);
            return cf_real(d);
        }
        case 3:
        {
            uint64_t v = be(p, 8);
            double d;
            memcpy(&d, &v, 8);
            return cf_date(d);
        }
        case 4: return count <= (uint64_t)(end - p) ? cf_data(p, count) : NULL;
        case 5: return count <= (uint64_t)(end - p) ? cf_string_n((const char *)p, count) : NULL;
        case 6:
        {
            if (count > (uint64_t)(end - p) / 2) return NULL;
            extern CFTypeRef CFStringCreateWithBytes(const void *, const unsigned char *, CFIndex, unsigned, int);
            return CFStringCreateWithBytes(NULL, p, count * 2, 0x10000100, 0);
        }
        case 10:
        case 13:
        {
            if (count > r->n) return NULL;
            CFTypeRef c = hi == 10 ? cf_array(r->is_mutable) : cf_dict(r->is_mutable);
            r->stack[r->depth++] = ref;
            for (uint64_t i = 0; i < count; i++)
            {
                if (p + (i + (hi == 13 ? count : 0) + 1) * r->refsize > end) { CFRelease(c); r->depth--; return NULL; }
                CFTypeRef v = bpl_object(r, be(p + (i + (hi == 13 ? count : 0)) * r->refsize, r->refsize));
                CFTypeRef k = hi == 13 ? bpl_object(r, be(p + i * r->refsize, r->refsize)) : NULL;
                if (v == NULL || (hi == 13 && k == NULL))
                {
                    if (v) CFRelease(v);
                    if (k) CFRelease(k);
                    CFRelease(c);
                    r->depth--;
                    return NULL;
                }
                if (hi == 10) cf_array_append(c, v);
                else { cf_dict_set(c, k, v); CFRelease(k); }
                CFRelease(v);
            }
            r->depth--;
            return c;
        }
    }
    return NULL;
}

static CFTypeRef bpl_parse(const unsigned char *b, size_t n, int is_mutable)
{
    if (n < 40) return NULL;
    const unsigned char *t = b + n - 32;
    bpl r = { b, n, t[6], t[7], be(t + 8, 8), be(t + 24, 8), is_mutable, 0, 0, { 0 } };
    if (r.offsize < 1 || r.offsize > 8 || r.refsize < 1 || r.refsize > 8 || r.count > n || r.table > n
        || r.table + r.count * r.offsize > n) return NULL;
    return bpl_object(&r, be(t + 16, 8));
}

CFTypeRef plist_parse(const unsigned char *b, size_t n, int is_mutable, int *format)
{
    if (n >= 8 && memcmp(b, "bplist00", 8) == 0)
    {
        if (format) *format = 200;
        return bpl_parse(b, n, is_mutable);
    }
    if (format) *format = 100;
    return xml_parse(b, n, is_mutable);
}

/* ---------- XML writing ---------- */

static void indent(buf *o, int depth)
{
    for (int i = 0; i < depth; i++) put(o, "\t", 1);
}

static void xml_escaped(buf *o, const char *s, size_t n)
{
    for (size_t i = 0; i < n; i++)
    {
        if (s[i] == '<') puts_(o, "&lt;");
        else if (s[i] == '>') puts_(o, "&gt;");
        else if (s[i] == '&') puts_(o, "&amp;");
        else put(o, s + i, 1);
    }
}

static void xml_write(buf *o, CFObject *v, int depth)
{
    char tmp[64];
    indent(o, depth);
    switch (v->type)
    {
        case CF_STRING:
            puts_(o, "<string>");
            xml_escaped(o, v->str, v->len);
            puts_(o, "</string>\n");
            break;
        case CF_BOOLEAN:
            puts_(o, v->i ? "<true/>\n" : "<false/>\n");
            break;
        case CF_NUMBER:
            if (v->is_float) snprintf(tmp, sizeof tmp, "<real>%.17g</real>\n", v->d);
            else snprintf(tmp, sizeof tmp, "<integer>%lld</integer>\n", (long long)v->i);
            puts_(o, tmp);
            break;
        case CF_DATE:
        {
            time_t t = (time_t)(v->d + APPLE_EPOCH);
            struct tm tm;
            gmtime_r(&t, &tm);
            strftime(tmp, sizeof tmp, "<date>%Y-%m-%dT%H:%M:%SZ</date>\n", &tm);
            puts_(o, tmp);
            break;
        }
        case CF_DATA:
            puts_(o, "<data>");
            b64_encode(o, v->bytes, v->len);
            puts_(o, "</data>\n");
            break;
        case CF_ARRAY:
            if (v->len == 0) { puts_(o, "<array/>\n"); break; }
            puts_(o, "<array>\n");
            for (size_t i = 0; i < v->len; i++) xml_write(o, (CFObject *)v->values[i], depth + 1);
            indent(o, depth);
            puts_(o, "</array>\n");
            break;
        case CF_DICTIONARY:
            if (v->len == 0) { puts_(o, "<dict/>\n"); break; }
            puts_(o, "<dict>\n");
            for (size_t i = 0; i < v->len; i++)
            {
                CFObject *k = (CFObject *)v->keys[i];
                indent(o, depth + 1);
                puts_(o, "<key>");
                xml_escaped(o, k->str, k->len);
                puts_(o, "</key>\n");
                xml_write(o, (CFObject *)v->values[i], depth + 1);
            }
            indent(o, depth);
            puts_(o, "</dict>\n");
            break;
    }
}

unsigned char *plist_write_xml(CFTypeRef obj, size_t *n)
{
    buf o = { 0 };
    puts_(&o, "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n"
              "<!DOCTYPE plist PUBLIC \"-//Apple//DTD PLIST 1.0//EN\" \"http://www.apple.com/DTDs/PropertyList-1.0.dtd\">\n"
              "<plist version=\"1.0\">\n");
    xml_write(&o, (CFObject *)obj, 0);
    puts_(&o, "</plist>\n");
    *n = o.n;
    return o.b;
}

/* ---------- binary writing ---------- */

typedef struct { CFObject **objs; size_t n, cap; } flat;

static size_t flatten(flat *f, CFObject *v)
{
    if (f->n == f->cap)
    {
        f->cap = f->cap ? f->cap * 2 : 64;
        f->objs = realloc(f->objs, f->cap * sizeof(CFObject *));
    }
    size_t me = f->n++;
    f->objs[me] = v;
    if (v->type == CF_DICTIONARY)
    {
        for (size_t i = 0; i < v->len; i++) flatten(f, (CFObject *)v->keys[i]);
    }
    if (v->type == CF_DICTIONARY || v->type == CF_ARRAY)
    {
        for (size_t i = 0; i < v->len; i++) flatten(f, (CFObject *)v->values[i]);
    }
    return me;
}

static void put_be(buf *o, uint64_t v, int size)
{
    unsigned char b[8];
    for (int i = 0; i < size; i++) b[i] = (v >> (8 * (size - 1 - i))) & 255;
    put(o, b, size);
}

static void put_marker(buf *o, int hi, uint64_t count)
{
    unsigned char m = hi << 4 | (count < 15 ? count : 15);
    put(o, &m, 1);
    if (count >= 15)
    {
        int lo = count < 256 ? 0 : count < 65536 ? 1 : count < 4294967296ULL ? 2 : 3;
        m = 0x10 | lo;
        put(o, &m, 1);
        put_be(o, count, 1 << lo);
    }
}

/* Number of objects in the subtree rooted at index i of the flattened list. */
static size_t subtree(flat *f, size_t i)
{
    CFObject *v = f->objs[i];
    size_t n = 1, j = i + 1;
    size_t kids = v->type == CF_DICTIONARY ? v->len * 2 : v->type == CF_ARRAY ? v->len : 0;
    for (size_t k = 0; k < kids; k++)
    {
        size_t s = subtree(f, j);
        n += s;
        j += s;
    }
    return n;
}

unsigned char *plist_write_binary(CFTypeRef obj, size_t *n)
{
    flat f = { 0 };
    flatten(&f, (CFObject *)obj);
    int refsize = f.n < 256 ? 1 : f.n < 65536 ? 2 : 4;
    uint64_t *offsets = malloc(f.n * sizeof(uint64_t));
    buf o = { 0 };
    put(&o, "bplist00", 8);
    for (size_t i = 0; i < f.n; i++)
    {
        CFObject *v = f.objs[i];
        offsets[i] = o.n;
        switch (v->type)
        {
            case CF_BOOLEAN:
            {
                unsigned char m = v->i ? 0x09 : 0x08;
                put(&o, &m, 1);
                break;
            }
            case CF_NUMBER:
                if (v->is_float)
                {
                    uint64_t w;
                    memcpy(&w, &v->d, 8);
                    put_marker(&o, 2, 3);
                    put_be(&o, w, 8);
                }
                else if (v->i >= 0 && v->i < 256) { put_marker(&o, 1, 0); put_be(&o, v->i, 1); }
                else if (v->i >= 0 && v->i < 65536) { put_marker(&o, 1, 1); put_be(&o, v->i, 2); }
                else if (v->i >= 0 && v->i < 4294967296LL) { put_marker(&o, 1, 2); put_be(&o, v->i, 4); }
                else { put_marker(&o, 1, 3); put_be(&o, (uint64_t)v->i, 8); }
                break;
            case CF_DATE:
            {
                uint64_t w;
                memcpy(&w, &v->d, 8);
                unsigned char m = 0x33;
                put(&o, &m, 1);
                put_be(&o, w, 8);
                break;
            }
            case CF_DATA:
                put_marker(&o, 4, v->len);
                put(&o, v->bytes, v->len);
                break;
            case CF_STRING:
            {
                int ascii = 1;
                for (size_t k = 0; k < v->len; k++) if ((unsigned char)v->str[k] >= 0x80) ascii = 0;
                if (ascii)
                {
                    put_marker(&o, 5, v->len);
                    put(&o, v->str, v->len);
                }
                else
                {
                    extern CFIndex CFStringGetLength(CFTypeRef);
                    extern void CFStringGetCharacters(CFTypeRef, CFRange, uint16_t *);
                    CFIndex m = CFStringGetLength(v);
                    uint16_t *u = malloc((m + 1) * 2);
                    CFStringGetCharacters(v, (CFRange){ 0, m }, u);
                    put_marker(&o, 6, m);
                    for (CFIndex k = 0; k < m; k++) put_be(&o, u[k], 2);
                    free(u);
                }
                break;
            }
            case CF_ARRAY:
            case CF_DICTIONARY:
            {
                /* children follow in flattened order: keys first (dict), then values */
                size_t kids = v->type == CF_DICTIONARY ? v->len * 2 : v->len;
                put_marker(&o, v->type == CF_ARRAY ? 10 : 13, v->len);
                size_t j = i + 1;
                for (size_t k = 0; k < kids; k++)
                {
                    put_be(&o, j, refsize);
                    j += subtree(&f, j);
                }
                break;
            }
        }
    }
    uint64_t table = o.n;
    int offsize = table < 256 ? 1 : table < 65536 ? 2 : table < 4294967296ULL ? 4 : 8;
    for (size_t i = 0; i < f.n; i++) put_be(&o, offsets[i], offsize);
    unsigned char trailer[32] = { 0 };
    trailer[6] = offsize;
    trailer[7] = refsize;
    put(&o, trailer, 8);
    put_be(&o, f.n, 8);
    put_be(&o, 0, 8);
    put_be(&o, table, 8);
    free(offsets);
    free(f.objs);
    *n = o.n;
    return o.b;
}

/* ---------- files ---------- */

CFTypeRef plist_read_file(const char *path)
{
    FILE *fp = fopen(path, "rb");
    if (fp == NULL) return NULL;
    buf o = { 0 };
    char chunk[8192];
    size_t k;
    while ((k = fread(chunk, 1, sizeof chunk, fp)) > 0) put(&o, chunk, k);
    fclose(fp);
    CFTypeRef r = o.n ? plist_parse(o.b, o.n, 1, NULL) : NULL;
    free(o.b);
    return r;
}

int plist_write_file(const char *path, CFTypeRef obj)
{
    size_t n;
    unsigned char *b = plist_write_xml(obj, &n);
    char tmp[4096];
    snprintf(tmp, sizeof tmp, "%s.tmp", path);
    FILE *fp = fopen(tmp, "wb");
    int ok = fp != NULL && fwrite(b, 1, n, fp) == n;
    if (fp) ok = fclose(fp) == 0 && ok;
    free(b);
    return ok && rename(tmp, path) == 0;
}
