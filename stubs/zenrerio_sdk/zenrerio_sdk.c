/* Stand-in for the GPU image SDK zenrerio_sdk32.dll, which can't be had here: a small C library
 * built by gcc into libzenrerio_sdk32.so. It exports the functions that src/ZenreRioFunctions.cs
 * declares and does their work on the CPU; "device memory" is plain host memory. */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

enum { FAST_OK = 0, FAST_INVALID_HANDLE = 6, FAST_INVALID_VALUE = 7, FAST_UNAPPLICABLE_OPERATION = 8,
       FAST_INVALID_SIZE = 9, FAST_UNSUPPORTED_FORMAT = 18 };
enum { FAST_RGB8 = 5, FAST_BGR8 = 6, FAST_RGB12 = 7, FAST_RGB16 = 8 };
enum { FAST_CONVERT_BGR = 1 };
enum { FAST_FLIP, FAST_FLOP, FAST_ROTATION180, FAST_ROTATION90LEFT, FAST_ROTATION90RIGHT };

struct Handle;
typedef struct Surface {
    int fmt;
    unsigned maxW, maxH, w, h;
    unsigned char *px;
    struct Handle *mux; /* set on a mux's output: it stands for the selected input */
} Surface;

/* One struct serves every component; each uses the fields it needs. */
typedef struct Handle {
    int type; /* affine type or SDI format */
    unsigned maxW, maxH;
    Surface *src, *out, **in;
    unsigned n, sel;
} Handle;

typedef struct { unsigned char *data; uint32_t width, pitch, height; } fastChannelDescription_t;
typedef struct { int convert; } fastExportParameters_t;
typedef struct { unsigned char *p; unsigned pitch, step; } Plane;

static unsigned bpp(int fmt)
{
    static const unsigned bytes[] = { 1, 2, 2, 2, 2, 3, 3, 6, 6, 2, 2 };
    return fmt >= 0 && fmt <= 10 ? bytes[fmt] : 0;
}

static Surface *resolve(Surface *s)
{
    while (s && s->mux)
        s = s->mux->in[s->mux->sel];
    return s;
}

static Handle *handle_new(Surface *src, int type, unsigned maxW, unsigned maxH)
{
    Handle *h = calloc(1, sizeof *h);
    h->src = src;
    h->type = type;
    h->maxW = maxW;
    h->maxH = maxH;
    return h;
}

/* A component with an output buffer of its own in the given format. */
static int create_out(Handle **handle, Surface *src, int type, int fmt, unsigned maxW, unsigned maxH, Surface **dst)
{
    Handle *h = handle_new(src, type, maxW, maxH);
    h->out = calloc(1, sizeof *h->out);
    h->out->fmt = fmt;
    h->out->maxW = maxW;
    h->out->maxH = maxH;
    h->out->px = calloc((size_t)maxW * maxH, bpp(fmt));
    *handle = h;
    *dst = h->out;
    return FAST_OK;
}

static int destroy(Handle *h)
{
    if (!h)
        return FAST_INVALID_HANDLE;
    if (h->out)
        free(h->out->px);
    free(h->out);
    free(h->in);
    free(h);
    return FAST_OK;
}

static int memory_size(Handle *h, unsigned *size)
{
    if (!h)
        return FAST_INVALID_HANDLE;
    *size = h->out ? h->out->maxW * h->out->maxH * bpp(h->out->fmt) : 0;
    return FAST_OK;
}

/* ---- import, export ---- */

static int import_create(Handle **handle, int fmt, unsigned maxW, unsigned maxH, Surface **dst)
{
    return create_out(handle, NULL, 0, fmt, maxW, maxH, dst);
}

static int import_copy(Handle *h, const unsigned char *src, unsigned w, unsigned pitch, unsigned ht)
{
    if (!h)
        return FAST_INVALID_HANDLE;
    Surface *o = h->out;
    unsigned row = w * bpp(o->fmt);
    if (w > o->maxW || ht > o->maxH)
        return FAST_INVALID_SIZE;
    if (pitch < row)
        return FAST_INVALID_VALUE;
    for (unsigned y = 0; y < ht; y++)
        memcpy(o->px + (size_t)y * row, src + (size_t)y * pitch, row);
    o->w = w;
    o->h = ht;
    return FAST_OK;
}

static int export_create(Handle **handle, int *fmt, Surface *src)
{
    *handle = NULL;
    Surface *s = resolve(src);
    if (!s)
        return FAST_INVALID_HANDLE;
    *fmt = s->fmt;
    *handle = handle_new(src, 0, 0, 0);
    return FAST_OK;
}

static int export_copy(Handle *h, unsigned char *dst, unsigned w, unsigned pitch, unsigned ht, const fastExportParameters_t *p)
{
    if (!h)
        return FAST_INVALID_HANDLE;
    Surface *s = resolve(h->src);
    unsigned b = bpp(s->fmt), row = w * b;
    int bgr = p && p->convert == FAST_CONVERT_BGR;
    if (w != s->w || ht != s->h)
        return FAST_INVALID_SIZE;
    if (pitch < row)
        return FAST_INVALID_VALUE;
    if (bgr && (s->fmt < FAST_RGB8 || s->fmt > FAST_RGB16))
        return FAST_UNAPPLICABLE_OPERATION;
    for (unsigned y = 0; y < ht; y++) {
        unsigned char *d = dst + (size_t)y * pitch;
        memcpy(d, s->px + (size_t)y * row, row);
        for (unsigned x = 0; bgr && x < w; x++) {
            unsigned char *px = d + x * b, tmp[2];
            unsigned c = b / 3;
            memcpy(tmp, px, c);
            memcpy(px, px + 2 * c, c);
            memcpy(px + 2 * c, tmp, c);
        }
    }
    return FAST_OK;
}

/* ---- affine, mux ---- */

static int affine_create(Handle **handle, int type, unsigned maxW, unsigned maxH, Surface *src, Surface **dst)
{
    *handle = NULL;
    *dst = NULL;
    Surface *s = resolve(src);
    if (!s)
        return FAST_INVALID_HANDLE;
    if (type < FAST_FLIP || type > FAST_ROTATION90RIGHT)
        return FAST_INVALID_VALUE;
    return create_out(handle, src, type, s->fmt, maxW, maxH, dst);
}

static int affine_transform(Handle *h, unsigned w, unsigned ht)
{
    if (!h)
        return FAST_INVALID_HANDLE;
    Surface *s = resolve(h->src), *o = h->out;
    int quarter = h->type == FAST_ROTATION90LEFT || h->type == FAST_ROTATION90RIGHT;
    unsigned ow = quarter ? ht : w, oh = quarter ? w : ht, b = bpp(o->fmt);
    if (w != s->w || ht != s->h || ow > o->maxW || oh > o->maxH)
        return FAST_INVALID_SIZE;
    for (unsigned y = 0; y < oh; y++)
        for (unsigned x = 0; x < ow; x++) {
            unsigned sx = x, sy = y;
            switch (h->type) {
            case FAST_FLIP: sy = ht - 1 - y; break;
            case FAST_FLOP: sx = w - 1 - x; break;
            case FAST_ROTATION180: sx = w - 1 - x; sy = ht - 1 - y; break;
            case FAST_ROTATION90LEFT: sx = w - 1 - y; sy = x; break;
            case FAST_ROTATION90RIGHT: sx = y; sy = ht - 1 - x; break;
            }
            memcpy(o->px + ((size_t)y * ow + x) * b, s->px + ((size_t)sy * w + sx) * b, b);
        }
    o->w = ow;
    o->h = oh;
    return FAST_OK;
}

static int mux_create(Handle **handle, Surface **srcs, unsigned n, Surface **dst)
{
    *handle = NULL;
    *dst = NULL;
    if (!srcs || n == 0)
        return FAST_INVALID_VALUE;
    Handle *h = handle_new(NULL, 0, 0, 0);
    h->in = malloc(n * sizeof *srcs);
    memcpy(h->in, srcs, n * sizeof *srcs);
    h->n = n;
    h->out = calloc(1, sizeof *h->out);
    h->out->mux = h;
    *handle = h;
    *dst = h->out;
    return FAST_OK;
}

static int mux_select(Handle *h, unsigned i)
{
    if (!h)
        return FAST_INVALID_HANDLE;
    if (i >= h->n)
        return FAST_INVALID_VALUE;
    h->sel = i;
    return FAST_OK;
}

/* ---- SDI ---- */

static int yv12(int sdi) { return sdi <= 1; }
static int bt709(int sdi) { return sdi == 1 || sdi == 2 || sdi == 4; }

static unsigned char clamp(double v)
{
    return v <= 0 ? 0 : v >= 255 ? 255 : (unsigned char)(v + 0.5);
}

/* Y, Cb and Cr of one packed frame. */
static void packed_planes(int sdi, unsigned char *p, unsigned w, unsigned ht, Plane pl[3])
{
    if (yv12(sdi)) {
        pl[0] = (Plane){ p, w, 1 };
        pl[2] = (Plane){ p + w * ht, w / 2, 1 };
        pl[1] = (Plane){ p + w * ht + (w / 2) * (ht / 2), w / 2, 1 };
    } else {
        int crFirst = sdi >= 4;
        pl[0] = (Plane){ p + 1, 2 * w, 2 };
        pl[1] = (Plane){ p + (crFirst ? 2 : 0), 2 * w, 4 };
        pl[2] = (Plane){ p + (crFirst ? 0 : 2), 2 * w, 4 };
    }
}

static int desc_plane(const fastChannelDescription_t *d, unsigned pw, unsigned ph, Plane *pl)
{
    if (!d || pw > d->width || ph > d->height)
        return FAST_INVALID_SIZE;
    if (d->pitch < pw)
        return FAST_INVALID_VALUE;
    *pl = (Plane){ d->data, d->pitch, 1 };
    return FAST_OK;
}

static int sdi_size(Handle *h, unsigned w, unsigned ht)
{
    if (w > h->maxW || ht > h->maxH || w % 2 || (yv12(h->type) && ht % 2))
        return FAST_INVALID_SIZE;
    return FAST_OK;
}

/* Y, Cb and Cr planes from three descriptions: the frame is Y's size. */
static int desc_planes(Handle *h, const fastChannelDescription_t *d[3], unsigned w, unsigned ht, Plane pl[3])
{
    int st = sdi_size(h, w, ht);
    for (int i = 0; i < 3 && st == FAST_OK; i++)
        st = i ? desc_plane(d[i], w / 2, ht >> yv12(h->type), &pl[i]) : desc_plane(d[i], w, ht, &pl[i]);
    return st;
}

static void sdi_to_rgb(Handle *h, Plane pl[3], unsigned w, unsigned ht)
{
    double kr = bt709(h->type) ? 0.2126 : 0.299, kb = bt709(h->type) ? 0.0722 : 0.114, kg = 1 - kr - kb;
    int ys = yv12(h->type);
    for (unsigned y = 0; y < ht; y++)
        for (unsigned x = 0; x < w; x++) {
            double l = (pl[0].p[y * pl[0].pitch + x * pl[0].step] - 16) * 255.0 / 219;
            double pb = (pl[1].p[(y >> ys) * pl[1].pitch + (x / 2) * pl[1].step] - 128) * 255.0 / 224;
            double pr = (pl[2].p[(y >> ys) * pl[2].pitch + (x / 2) * pl[2].step] - 128) * 255.0 / 224;
            double r = l + 2 * (1 - kr) * pr, b = l + 2 * (1 - kb) * pb;
            unsigned char *px = h->out->px + ((size_t)y * w + x) * 3;
            px[0] = clamp(r);
            px[1] = clamp((l - kr * r - kb * b) / kg);
            px[2] = clamp(b);
        }
    h->out->w = w;
    h->out->h = ht;
}

static void rgb_to_sdi(Handle *h, Surface *s, Plane pl[3])
{
    double kr = bt709(h->type) ? 0.2126 : 0.299, kb = bt709(h->type) ? 0.0722 : 0.114, kg = 1 - kr - kb;
    int ys = yv12(h->type);
    for (unsigned cy = 0; cy < s->h >> ys; cy++)
        for (unsigned cx = 0; cx < s->w / 2; cx++) {
            double pb = 0, pr = 0;
            for (unsigned y = cy << ys; y <= (cy << ys) + ys; y++)
                for (unsigned x = 2 * cx; x < 2 * cx + 2; x++) {
                    const unsigned char *px = s->px + ((size_t)y * s->w + x) * 3;
                    double l = kr * px[0] + kg * px[1] + kb * px[2];
                    pl[0].p[y * pl[0].pitch + x * pl[0].step] = clamp(16 + l * 219 / 255);
                    pb += (px[2] - l) / (2 * (1 - kb));
                    pr += (px[0] - l) / (2 * (1 - kr));
                }
            pl[1].p[cy * pl[1].pitch + cx * pl[1].step] = clamp(128 + pb / (2 << ys) * 224 / 255);
            pl[2].p[cy * pl[2].pitch + cx * pl[2].step] = clamp(128 + pr / (2 << ys) * 224 / 255);
        }
}

static int sdi_import_create(Handle **handle, int sdi, unsigned maxW, unsigned maxH, Surface **dst)
{
    return create_out(handle, NULL, sdi, FAST_RGB8, maxW, maxH, dst);
}

static int sdi_import_copy(Handle *h, unsigned char *src, unsigned w, unsigned ht)
{
    Plane pl[3];
    if (!h)
        return FAST_INVALID_HANDLE;
    int st = sdi_size(h, w, ht);
    if (st != FAST_OK)
        return st;
    packed_planes(h->type, src, w, ht, pl);
    sdi_to_rgb(h, pl, w, ht);
    return FAST_OK;
}

static int sdi_import_copy3(Handle *h, const fastChannelDescription_t *y, const fastChannelDescription_t *u, const fastChannelDescription_t *v)
{
    const fastChannelDescription_t *d[3] = { y, u, v };
    Plane pl[3];
    if (!h)
        return FAST_INVALID_HANDLE;
    int st = y ? desc_planes(h, d, y->width, y->height, pl) : FAST_INVALID_SIZE;
    if (st == FAST_OK)
        sdi_to_rgb(h, pl, y->width, y->height);
    return st;
}

static int sdi_export_create(Handle **handle, int sdi, int *fmt, unsigned maxW, unsigned maxH, Surface *src)
{
    *handle = NULL;
    Surface *s = resolve(src);
    if (!s)
        return FAST_INVALID_HANDLE;
    *fmt = s->fmt;
    if (s->fmt != FAST_RGB8)
        return FAST_UNSUPPORTED_FORMAT;
    *handle = handle_new(src, sdi, maxW, maxH);
    return FAST_OK;
}

static int sdi_export_copy(Handle *h, unsigned char *dst, unsigned *w, unsigned *ht)
{
    Plane pl[3];
    if (!h)
        return FAST_INVALID_HANDLE;
    Surface *s = resolve(h->src);
    int st = sdi_size(h, s->w, s->h);
    if (st != FAST_OK)
        return st;
    packed_planes(h->type, dst, s->w, s->h, pl);
    rgb_to_sdi(h, s, pl);
    *w = s->w;
    *ht = s->h;
    return FAST_OK;
}

static int sdi_export_copy3(Handle *h, const fastChannelDescription_t *y, const fastChannelDescription_t *u, const fastChannelDescription_t *v)
{
    const fastChannelDescription_t *d[3] = { y, u, v };
    Plane pl[3];
    if (!h)
        return FAST_INVALID_HANDLE;
    Surface *s = resolve(h->src);
    int st = desc_planes(h, d, s->w, s->h, pl);
    if (st == FAST_OK)
        rgb_to_sdi(h, s, pl);
    return st;
}

/* ---- the exported functions ---- */

int fastImportFromDeviceCreate(Handle **h, int fmt, unsigned maxW, unsigned maxH, Surface **dst) { return import_create(h, fmt, maxW, maxH, dst); }
int fastImportFromDeviceCopy(Handle *h, const unsigned char *src, unsigned w, unsigned pitch, unsigned ht) { return import_copy(h, src, w, pitch, ht); }
int fastImportFromDeviceGetAllocatedGpuMemorySize(Handle *h, unsigned *size) { return memory_size(h, size); }
int fastImportFromDeviceDestroy(Handle *h) { return destroy(h); }

int fastExportToHostCreate(Handle **h, int *fmt, Surface *src) { return export_create(h, fmt, src); }
int fastExportToHostCopy(Handle *h, unsigned char *dst, unsigned w, unsigned pitch, unsigned ht, fastExportParameters_t *p) { return export_copy(h, dst, w, pitch, ht, p); }
int fastExportToHostGetAllocatedGpuMemorySize(Handle *h, unsigned *size) { return memory_size(h, size); }
int fastExportToHostDestroy(Handle *h) { return destroy(h); }

int fastExportToDeviceCreate(Handle **h, int *fmt, Surface *src) { return export_create(h, fmt, src); }
int fastExportToDeviceCopy(Handle *h, unsigned char *dst, unsigned w, unsigned pitch, unsigned ht, fastExportParameters_t *p) { return export_copy(h, dst, w, pitch, ht, p); }
int fastExportToDeviceGetAllocatedGpuMemorySize(Handle *h, unsigned *size) { return memory_size(h, size); }
int fastExportToDeviceDestroy(Handle *h) { return destroy(h); }

int fastAffineCreate(Handle **h, int type, unsigned maxW, unsigned maxH, Surface *src, Surface **dst) { return affine_create(h, type, maxW, maxH, src, dst); }
int fastAffineGetAllocatedGpuMemorySize(Handle *h, unsigned *size) { return memory_size(h, size); }
int fastAffineTransform(Handle *h, unsigned w, unsigned ht) { return affine_transform(h, w, ht); }
int fastAffineDestroy(Handle *h) { return destroy(h); }

int fastMuxCreate(Handle **h, Surface **srcs, unsigned n, Surface **dst) { return mux_create(h, srcs, n, dst); }
int fastMuxSelect(Handle *h, unsigned i) { return mux_select(h, i); }
int fastMuxDestroy(Handle *h) { return destroy(h); }

int fastSDIImportFromHostCreate(Handle **h, int sdi, unsigned maxW, unsigned maxH, Surface **dst) { return sdi_import_create(h, sdi, maxW, maxH, dst); }
int fastSDIImportFromHostGetAllocatedGpuMemorySize(Handle *h, unsigned *size) { return memory_size(h, size); }
int fastSDIImportFromHostCopy(Handle *h, unsigned char *src, unsigned w, unsigned ht) { return sdi_import_copy(h, src, w, ht); }
int fastSDIImportFromHostCopy3(Handle *h, const fastChannelDescription_t *y, const fastChannelDescription_t *u, const fastChannelDescription_t *v) { return sdi_import_copy3(h, y, u, v); }
int fastSDIImportFromHostDestroy(Handle *h) { return destroy(h); }

int fastSDIImportFromDeviceCreate(Handle **h, int sdi, unsigned maxW, unsigned maxH, Surface **dst) { return sdi_import_create(h, sdi, maxW, maxH, dst); }
int fastSDIImportFromDeviceGetAllocatedGpuMemorySize(Handle *h, unsigned *size) { return memory_size(h, size); }
int fastSDIImportFromDeviceCopy(Handle *h, unsigned char *src, unsigned w, unsigned ht) { return sdi_import_copy(h, src, w, ht); }
int fastSDIImportFromDeviceCopy3(Handle *h, const fastChannelDescription_t *y, const fastChannelDescription_t *u, const fastChannelDescription_t *v) { return sdi_import_copy3(h, y, u, v); }
int fastSDIImportFromDeviceDestroy(Handle *h) { return destroy(h); }

int fastSDIExportToHostCreate(Handle **h, int sdi, int *fmt, unsigned maxW, unsigned maxH, Surface *src) { return sdi_export_create(h, sdi, fmt, maxW, maxH, src); }
int fastSDIExportToHostGetAllocatedGpuMemorySize(Handle *h, unsigned *size) { return memory_size(h, size); }
int fastSDIExportToHostCopy(Handle *h, unsigned char *dst, unsigned *w, unsigned *ht) { return sdi_export_copy(h, dst, w, ht); }
int fastSDIExportToHostCopy3(Handle *h, const fastChannelDescription_t *y, const fastChannelDescription_t *u, const fastChannelDescription_t *v) { return sdi_export_copy3(h, y, u, v); }
int fastSDIExportToHostDestroy(Handle *h) { return destroy(h); }

int fastSDIExportToDeviceCreate(Handle **h, int sdi, int *fmt, unsigned maxW, unsigned maxH, Surface *src) { return sdi_export_create(h, sdi, fmt, maxW, maxH, src); }
int fastSDIExportToDeviceGetAllocatedGpuMemorySize(Handle *h, unsigned *size) { return memory_size(h, size); }
int fastSDIExportToDeviceCopy(Handle *h, unsigned char *dst, unsigned *w, unsigned *ht) { return sdi_export_copy(h, dst, w, ht); }
int fastSDIExportToDeviceDestroy(Handle *h) { return destroy(h); }
