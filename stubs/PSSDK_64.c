/* Stand-in for the camera maker's native SDK (PSSDK_64.dll), which can't be had here: it simulates
 * cameras read from a config file, with their properties, zoom, focus, live view, shots, video and a
 * card of files, and an activation server that always refuses. The contract is ../shared/native-api.md.
 * Built with gcc into each project's output folder by PSSDK_64.targets. */
#define _GNU_SOURCE
#include <pthread.h>
#include <stddef.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <uchar.h>
#include <unistd.h>

enum { PS_OK, PS_FAILED, PS_SESSION_ALREADY_OPENED, PS_CAMERA_NOT_FOUND, PS_RESULT_NOT_READY,
       PS_UNSUPPORTED_PROPERTY = 6, PS_UNSUPPORTED_PROPERTY_VALUE, PS_CAMERA_DISCONNECTED = 9,
       PS_ACTIVATION_SERVER_UNAVAILABLE = 11, PS_INVALID_SERIAL_NUMBER };
enum { E_LIST, E_INIT_ERROR, E_CAMERA_ERROR, E_FRAME, E_ZOOM, E_FOCUS, E_PROP_LIST, E_PROP };

typedef struct { int id; char16_t name[64], systemId[64]; } CameraInfo;
typedef struct { int id, size; char16_t name[64]; } FileInfo;
typedef struct { int *availableValues; void *extendedValueInfo; int availableValuesLength, isReadOnly; } PropDesc;
typedef struct { FileInfo info; unsigned char *data; } File;
typedef struct {
    int id, code, powered, preview, previewRunning, recording, zoom, focus, lastFile, frames, frameSize;
    int val[4];
    char16_t name[64], systemId[64];
    void *session;
    File *files; int fileCount;
    unsigned char *frame;
} Camera;
typedef struct { Camera *cam; } Session;
typedef struct Sub { int kind, serial; void *owner, *cb, *ctx; struct Sub *next; } Sub;
typedef struct { Camera *cam; int kind; FileInfo file; char path[4096]; void *cb, *ctx; } Job;

/* Properties in the order of Camera.val: shooting mode, image size, ISO speed, battery level. */
static const struct { int prop, count, readOnly; const char *name; int vals[3]; const char *names[3]; } props[] = {
    { 0, 2, 0, "Shooting mode", { 0, 1 }, { "Auto", "Manual" } },
    { 1, 3, 0, "Image size", { 0, 1, 2 }, { "Large", "Medium", "Small" } },
    { 7, 3, 0, "ISO speed", { 100, 200, 400 }, { "ISO 100", "ISO 200", "ISO 400" } },
    { 13, 3, 1, "Battery level", { 0, 1, 2 }, { "Low", "Half", "Full" } },
};
static const int imageSizes[3][2] = { { 1600, 1200 }, { 800, 600 }, { 320, 240 } };
enum { MAX_ZOOM = 10, MAX_FOCUS = 100, MAX_CAMERAS = 32 };

static pthread_mutex_t mu = PTHREAD_RECURSIVE_MUTEX_INITIALIZER_NP;
static Camera cams[MAX_CAMERAS];
static int camCount, subCount;
static Sub *subs;
static char16_t appId[256];

static void unlock(int *unused) { (void)unused; pthread_mutex_unlock(&mu); }
/* Holds the one lock until the end of the enclosing block; callbacks run under it, so a handle
 * that is freed is never called afterwards. */
#define LOCK pthread_mutex_lock(&mu); int lockGuard __attribute__((cleanup(unlock))) = 0; (void)lockGuard
#define CAM LOCK; Camera *c = ((Session *)s)->cam; if (!c->powered) return PS_CAMERA_DISCONNECTED

/* Everything handed out carries a header with what PSFree must do besides freeing it. */
typedef union { void (*release)(void *); max_align_t align; } Head;

static void *sdk_alloc(size_t size, void (*release)(void *)) {
    Head *h = calloc(1, sizeof(Head) + size);
    h->release = release;
    return h + 1;
}

void PSFree(void *p) {
    if (!p) return;
    LOCK;
    Head *h = (Head *)p - 1;
    if (h->release) h->release(p);
    free(h);
}

static void spawn(void *(*fn)(void *), void *arg) {
    pthread_t t;
    pthread_create(&t, NULL, fn, arg);
    pthread_detach(t);
}

static size_t len16(const char16_t *s) { size_t n = 0; while (s[n]) n++; return n; }

static char16_t *dup16(const char16_t *s) {
    size_t n = (len16(s) + 1) * sizeof(char16_t);
    return memcpy(sdk_alloc(n, NULL), s, n);
}

static void widen(char16_t *dst, const char *src, size_t n) {
    size_t i = 0;
    for (; src[i] && i < n - 1; i++) dst[i] = (unsigned char)src[i];
    dst[i] = 0;
}

static void to_utf8(char *dst, const char16_t *src, size_t n) {
    size_t o = 0;
    for (; *src && o + 4 < n; src++) {
        uint32_t u = *src;
        if (u >= 0xD800 && u < 0xDC00 && src[1] >= 0xDC00 && src[1] < 0xE000)
            u = 0x10000 + ((u - 0xD800) << 10) + (*++src - 0xDC00);
        if (u < 0x80) dst[o++] = u;
        else if (u < 0x800) { dst[o++] = 0xC0 | u >> 6; dst[o++] = 0x80 | (u & 63); }
        else if (u < 0x10000) { dst[o++] = 0xE0 | u >> 12; dst[o++] = 0x80 | (u >> 6 & 63); dst[o++] = 0x80 | (u & 63); }
        else { dst[o++] = 0xF0 | u >> 18; dst[o++] = 0x80 | (u >> 12 & 63); dst[o++] = 0x80 | (u >> 6 & 63); dst[o++] = 0x80 | (u & 63); }
    }
    dst[o] = 0;
}

/* A grey PGM image; *size gets its byte count. */
static unsigned char *pgm(int w, int h, int shade, int *size) {
    char head[32];
    int n = snprintf(head, sizeof head, "P5\n%d %d\n255\n", w, h);
    unsigned char *p = malloc(n + w * h);
    memcpy(p, head, n);
    memset(p + n, shade, w * h);
    *size = n + w * h;
    return p;
}

static CameraInfo *fill_info(Camera *c, CameraInfo *info) {
    info->id = c->id;
    memcpy(info->name, c->name, sizeof c->name);
    memcpy(info->systemId, c->systemId, sizeof c->systemId);
    return info;
}

static void call(Sub *s, int arg) {
    switch (s->kind) {
    case E_LIST: ((void (*)(void *, CameraInfo *, int))s->cb)(s->ctx, fill_info(&cams[arg], sdk_alloc(sizeof(CameraInfo), NULL)), cams[arg].powered); break;
    case E_INIT_ERROR: ((void (*)(void *, int, char16_t *))s->cb)(s->ctx, cams[arg].code, dup16(cams[arg].systemId)); break;
    case E_CAMERA_ERROR: case E_PROP: ((void (*)(void *, int))s->cb)(s->ctx, arg); break;
    default: ((void (*)(void *))s->cb)(s->ctx);
    }
}

/* Calls every subscriber of kind on owner (any owner when owner is NULL). */
static void fire(int kind, void *owner, int arg) {
    for (Sub *s = subs, *next; s; s = next) {
        next = s->next;
        if (s->kind == kind && (!owner || s->owner == owner)) call(s, arg);
    }
}

static void unsubscribe(void *p) {
    for (Sub **s = &subs; *s; s = &(*s)->next)
        if (*s == p) { *s = ((Sub *)p)->next; return; }
}

static void *subscribe(int kind, void *owner, void *cb, void *ctx) {
    LOCK;
    Sub *s = sdk_alloc(sizeof *s, unsubscribe);
    *s = (Sub){ kind, ++subCount, owner, cb, ctx, subs };
    subs = s;
    return s;
}

/* ---- SDK ---- */

int PSInitializeSDK(const char16_t *configPath) {
    LOCK;
    char path[4096], line[256];
    camCount = 0;
    FILE *f = NULL;
    if (configPath) {
        to_utf8(path, configPath, sizeof path);
        if (!(f = fopen(path, "r"))) return PS_FAILED;
    }
    while (camCount < MAX_CAMERAS) {
        if (f) {
            if (!fgets(line, sizeof line, f)) break;
            line[strcspn(line, "\r\n")] = 0;
            if (!line[0]) continue;
        } else if (camCount) break;
        else strcpy(line, "Simulated camera");
        Camera *c = &cams[camCount];
        char *code = strchr(line, ';');
        if (code) *code++ = 0;
        *c = (Camera){ .id = ++camCount, .code = code ? atoi(code) : 0, .powered = 1, .val = { 0, 0, 100, 2 } };
        widen(c->name, line, 64);
        snprintf(line, sizeof line, "SIMCAM-%04d", c->id);
        widen(c->systemId, line, 64);
    }
    if (f) fclose(f);
    return PS_OK;
}

void PSTerminateSDK(void) {}

int PSGetSDKVersion(const char16_t **outVersion) {
    *outVersion = u"1.0.0 (stand-in)";
    return PS_OK;
}

/* ---- camera manager ---- */

void *PSGetCameraManager(void) { return sdk_alloc(1, NULL); }

/* A camera that initialised and is powered: listed, and one that a session can open. */
static int is_up(const Camera *c) { return !c->code && c->powered; }

/* Reports the cameras to one new subscriber a moment later, as a real SDK finds them. The
 * subscriber is found by its serial, since a freed one's address may be reused. */
static void *report_cameras(void *serial) {
    usleep(200000);
    LOCK;
    for (Sub *s = subs; s; s = s->next)
        if (s->serial == (intptr_t)serial)
            for (int i = 0; i < camCount; i++)
                if ((s->kind == E_LIST && is_up(&cams[i])) || (s->kind == E_INIT_ERROR && cams[i].code))
                    call(s, i);
    return NULL;
}

static void *subscribe_and_report(int kind, void *manager, void *cb, void *ctx) {
    Sub *s = subscribe(kind, manager, cb, ctx);
    spawn(report_cameras, (void *)(intptr_t)s->serial);
    return s;
}

void *PSCameraListChangedSubscribe(void *manager, void *cb, void *ctx) { return subscribe_and_report(E_LIST, manager, cb, ctx); }
void *PSCameraInitializationErrorSubscribe(void *manager, void *cb, void *ctx) { return subscribe_and_report(E_INIT_ERROR, manager, cb, ctx); }

int PSGetCameraList(void *manager, CameraInfo **outInfos, int *outCount) {
    LOCK;
    (void)manager;
    *outInfos = sdk_alloc(camCount * sizeof(CameraInfo) + 1, NULL);
    *outCount = 0;
    for (int i = 0; i < camCount; i++)
        if (is_up(&cams[i])) fill_info(&cams[i], &(*outInfos)[(*outCount)++]);
    return PS_OK;
}

static void close_session(void *p) {
    Camera *c = ((Session *)p)->cam;
    c->session = NULL;
    c->preview = 0;
}

int PSOpenSession(void *manager, int cameraId, void **outSession) {
    LOCK;
    (void)manager;
    for (int i = 0; i < camCount; i++) {
        Camera *c = &cams[i];
        if (c->id != cameraId || !is_up(c)) continue;
        if (c->session) return PS_SESSION_ALREADY_OPENED;
        Session *s = sdk_alloc(sizeof *s, close_session);
        s->cam = c;
        *outSession = c->session = s;
        return PS_OK;
    }
    return PS_CAMERA_NOT_FOUND;
}

/* ---- camera ---- */

int PSGetCameraInfo(void *s, CameraInfo *outInfo) {
    CAM;
    fill_info(c, outInfo);
    return PS_OK;
}

int PSGetCameraConnectionState(void *s, int *outState) {
    LOCK;
    *outState = ((Session *)s)->cam->powered;
    return PS_OK;
}

void *PSCameraErrorSubscribe(void *s, void *cb, void *ctx) { return subscribe(E_CAMERA_ERROR, s, cb, ctx); }

int PSPowerDown(void *s) {
    CAM;
    c->powered = 0;
    c->preview = 0;
    fire(E_LIST, NULL, c - cams);
    fire(E_CAMERA_ERROR, s, PS_CAMERA_DISCONNECTED);
    return PS_OK;
}

/* ---- live view ---- */

static void *preview_loop(void *arg) {
    Camera *c = arg;
    for (;;) {
        {
            LOCK;
            if (!c->preview) {
                free(c->frame);
                c->frame = NULL;
                c->previewRunning = 0;
                return NULL;
            }
            free(c->frame);
            c->frame = pgm(160, 120, c->frames++ * 8 & 255, &c->frameSize);
            fire(E_FRAME, c->session, 0);
        }
        usleep(100000);
    }
}

int PSSetPreviewState(void *s, int state) {
    CAM;
    c->preview = state;
    if (state && !c->previewRunning) {
        c->previewRunning = 1;
        spawn(preview_loop, c);
    }
    return PS_OK;
}

int PSGetPreviewState(void *s, int *outState) {
    CAM;
    *outState = c->preview;
    return PS_OK;
}

void *PSNewPreviewFrameSubscribe(void *s, void *cb, void *ctx) { return subscribe(E_FRAME, s, cb, ctx); }

int PSGetPreviewFrame(void *s, unsigned char **outData, int *outSize) {
    CAM;
    if (!c->preview || !c->frame) return PS_RESULT_NOT_READY;
    *outData = memcpy(sdk_alloc(c->frameSize, NULL), c->frame, c->frameSize);
    *outSize = c->frameSize;
    return PS_OK;
}

/* ---- shooting, video and files; the Async forms run these on a thread ---- */

static int add_file(Camera *c, const char *prefix, int w, int h, FileInfo *out) {
    char name[64];
    File *files = realloc(c->files, (c->fileCount + 1) * sizeof(File));
    if (!files) return PS_FAILED;
    c->files = files;
    File *f = &files[c->fileCount++];
    f->data = pgm(w, h, 128, &f->info.size);
    f->info.id = ++c->lastFile;
    snprintf(name, sizeof name, "%s_%04d", prefix, f->info.id);
    widen(f->info.name, name, 64);
    *out = f->info;
    return PS_OK;
}

static int shoot(Camera *c, FileInfo *out) {
    const int *size = imageSizes[c->val[1]];
    return add_file(c, "IMG", size[0], size[1], out);
}

static int stop_video(Camera *c, FileInfo *out) {
    if (!c->recording) return PS_FAILED;
    c->recording = 0;
    return add_file(c, "MVI", 320, 240, out);
}

static File *find_file(Camera *c, const FileInfo *info) {
    for (int i = 0; i < c->fileCount; i++)
        if (c->files[i].info.id == info->id) return &c->files[i];
    return NULL;
}

static int download(Camera *c, FileInfo *info, const char *path) {
    File *f = find_file(c, info);
    FILE *out;
    if (!f || !(out = fopen(path, "wb"))) return PS_FAILED;
    int written = fwrite(f->data, 1, f->info.size, out) == (size_t)f->info.size;
    *info = f->info;
    return fclose(out) == 0 && written ? PS_OK : PS_FAILED;
}

static void *run_job(void *arg) {
    Job *j = arg;
    int r;
    FileInfo *out = NULL;
    {
        LOCK;
        r = !j->cam->powered ? PS_CAMERA_DISCONNECTED
            : j->kind == 0 ? shoot(j->cam, &j->file)
            : j->kind == 1 ? stop_video(j->cam, &j->file)
            : download(j->cam, &j->file, j->path);
        if (r == PS_OK) *(out = sdk_alloc(sizeof *out, NULL)) = j->file;
    }
    ((void (*)(void *, int, FileInfo *))j->cb)(j->ctx, r, out);
    free(j);
    return NULL;
}

static int start_job(Camera *c, int kind, const FileInfo *file, const char16_t *path, void *cb, void *ctx) {
    Job *j = calloc(1, sizeof *j);
    *j = (Job){ .cam = c, .kind = kind, .cb = cb, .ctx = ctx };
    if (file) j->file = *file;
    if (path) to_utf8(j->path, path, sizeof j->path);
    spawn(run_job, j);
    return PS_OK;
}

int PSShoot(void *s, FileInfo *outFileInfo) { CAM; return shoot(c, outFileInfo); }
int PSShootAsync(void *s, void *cb, void *ctx) { CAM; return start_job(c, 0, NULL, NULL, cb, ctx); }

int PSGetFileList(void *s, FileInfo **outFiles, int *outCount) {
    CAM;
    *outFiles = sdk_alloc(c->fileCount * sizeof(FileInfo) + 1, NULL);
    for (int i = 0; i < c->fileCount; i++) (*outFiles)[i] = c->files[i].info;
    *outCount = c->fileCount;
    return PS_OK;
}

int PSDownloadFileTo(void *s, FileInfo *fileInfo, const char16_t *path) {
    CAM;
    char p[4096];
    to_utf8(p, path, sizeof p);
    return download(c, fileInfo, p);
}

int PSDownloadFileToAsync(void *s, FileInfo *fileInfo, const char16_t *path, void *cb, void *ctx) {
    CAM;
    return start_job(c, 2, fileInfo, path, cb, ctx);
}

int PSDeleteFile(void *s, FileInfo *fileInfo) {
    CAM;
    File *f = find_file(c, fileInfo);
    if (!f) return PS_FAILED;
    free(f->data);
    memmove(f, f + 1, (c->files + --c->fileCount - f) * sizeof(File));
    return PS_OK;
}

int PSIsVideoSupported(void *s) { CAM; return 1; }

int PSStartVideo(void *s) {
    CAM;
    if (c->recording) return PS_FAILED;
    c->recording = 1;
    return PS_OK;
}

int PSStopVideo(void *s, FileInfo *outFileInfo) { CAM; return stop_video(c, outFileInfo); }
int PSStopVideoAsync(void *s, void *cb, void *ctx) { CAM; return start_job(c, 1, NULL, NULL, cb, ctx); }

int PSUpdateAEAF(void *s) {
    CAM;
    fire(E_FOCUS, s, 0);
    return PS_OK;
}

/* ---- zoom and focus ---- */

int PSGetMaximumZoom(void *s, int *outZoom) { CAM; *outZoom = MAX_ZOOM; return PS_OK; }
int PSGetZoom(void *s, int *outZoom) { CAM; *outZoom = c->zoom; return PS_OK; }

int PSSetZoom(void *s, int zoom) {
    CAM;
    if (zoom < 0 || zoom > MAX_ZOOM) return PS_FAILED;
    c->zoom = zoom;
    fire(E_ZOOM, s, 0);
    return PS_OK;
}

void *PSZoomChangedSubscribe(void *s, void *cb, void *ctx) { return subscribe(E_ZOOM, s, cb, ctx); }
void *PSFocusChangedSubscribe(void *s, void *cb, void *ctx) { return subscribe(E_FOCUS, s, cb, ctx); }
int PSGetFocus(void *s, int *outFocus) { CAM; *outFocus = c->focus; return PS_OK; }

int PSSetFocus(void *s, int focus) {
    CAM;
    if (focus < 0 || focus > MAX_FOCUS) return PS_FAILED;
    c->focus = focus;
    fire(E_FOCUS, s, 0);
    return PS_OK;
}

int PSFocusShift(void *s, int shift) {
    CAM;
    return PSSetFocus(s, c->focus + shift);
}

/* ---- properties ---- */

/* Index of prop in props, or -1 when the camera doesn't list it (ISO speed only in Manual mode). */
static int find_prop(Camera *c, int prop) {
    for (int i = 0; i < 4; i++)
        if (props[i].prop == prop && (prop != 7 || c->val[0] == 1)) return i;
    return -1;
}

int PSGetPropertyName(int prop, const char **outName) {
    for (int i = 0; i < 4; i++)
        if (props[i].prop == prop) { *outName = props[i].name; return PS_OK; }
    return PS_UNSUPPORTED_PROPERTY;
}

int PSGetPropertyValName(int prop, int val, const char **outName) {
    for (int i = 0; i < 4; i++)
        for (int v = 0; props[i].prop == prop && v < props[i].count; v++)
            if (props[i].vals[v] == val) { *outName = props[i].names[v]; return PS_OK; }
    return PS_UNSUPPORTED_PROPERTY_VALUE;
}

int PSGetPropertyList(void *s, int **outProps, int *outCount) {
    CAM;
    *outProps = sdk_alloc(4 * sizeof(int), NULL);
    *outCount = 0;
    for (int i = 0; i < 4; i++)
        if (find_prop(c, props[i].prop) >= 0) (*outProps)[(*outCount)++] = props[i].prop;
    return PS_OK;
}

/* One block: the descriptor, then its values, then (image size only) their width and height. */
int PSGetPropertyDesc(void *s, int prop, PropDesc **outDesc) {
    CAM;
    int i = find_prop(c, prop);
    if (i < 0) return PS_UNSUPPORTED_PROPERTY;
    int n = props[i].count;
    PropDesc *d = sdk_alloc(sizeof *d + 3 * n * sizeof(int), NULL);
    d->availableValues = memcpy(d + 1, props[i].vals, n * sizeof(int));
    d->availableValuesLength = n;
    d->isReadOnly = props[i].readOnly;
    if (prop == 1) d->extendedValueInfo = memcpy(d->availableValues + n, imageSizes, sizeof imageSizes);
    *outDesc = d;
    return PS_OK;
}

int PSGetPropertyData(void *s, int prop, int *outVal) {
    CAM;
    int i = find_prop(c, prop);
    if (i < 0) return PS_UNSUPPORTED_PROPERTY;
    *outVal = c->val[i];
    return PS_OK;
}

int PSSetPropertyData(void *s, int prop, int val) {
    CAM;
    int i = find_prop(c, prop), v = 0;
    if (i < 0) return PS_UNSUPPORTED_PROPERTY;
    if (props[i].readOnly) return PS_FAILED;
    while (v < props[i].count && props[i].vals[v] != val) v++;
    if (v == props[i].count) return PS_UNSUPPORTED_PROPERTY_VALUE;
    c->val[i] = val;
    fire(E_PROP, s, prop);
    if (prop == 0) fire(E_PROP_LIST, s, 0);
    return PS_OK;
}

void *PSPropertyListChangedSubscribe(void *s, void *cb, void *ctx) { return subscribe(E_PROP_LIST, s, cb, ctx); }
void *PSPropertyChangedSubscribe(void *s, void *cb, void *ctx) { return subscribe(E_PROP, s, cb, ctx); }

/* ---- activation: the server here always refuses ---- */

void PSSetApplicationID(const char16_t *id) {
    LOCK;
    size_t n = len16(id);
    if (n >= 256) n = 255;
    memcpy(appId, id, n * sizeof(char16_t));
    appId[n] = 0;
}

int PSGetApplicationID(char16_t **outAppId) {
    LOCK;
    *outAppId = dup16(appId);
    return PS_OK;
}

int PSIsActivationServerAvailable(void) { return 0; }
int PSPerformOnlineActivation(const char16_t *serial) { (void)serial; return PS_ACTIVATION_SERVER_UNAVAILABLE; }

/* A request key derived from the application id and the serial number (FNV-1a). */
int PSGetActivationKey(const char16_t *serial, char16_t **outKey) {
    LOCK;
    if (!serial || !serial[0]) return PS_INVALID_SERIAL_NUMBER;
    uint64_t h = 14695981039346656037ull;
    for (const char16_t *p = appId; *p; p++) h = (h ^ *p) * 1099511628211ull;
    h = (h ^ '/') * 1099511628211ull;
    for (const char16_t *p = serial; *p; p++) h = (h ^ *p) * 1099511628211ull;
    char key[32];
    snprintf(key, sizeof key, "%08X-%08X", (unsigned)(h >> 32), (unsigned)h);
    *outKey = sdk_alloc(sizeof(char16_t) * 32, NULL);
    widen(*outKey, key, 32);
    return PS_OK;
}

int PSGetOfflineActivationServerURL(const char16_t **outUrl) {
    *outUrl = u"http://localhost/activation";
    return PS_OK;
}

int PSPerformOfflineActivation(const char16_t *serial, const char16_t *authKey) {
    (void)serial; (void)authKey;
    return PS_INVALID_SERIAL_NUMBER;
}

int PSIsSDKActivated(void) { return 0; }

int PSGetSerialNumber(const char16_t **outSerial) {
    *outSerial = u"";
    return PS_OK;
}

void PSResetActivation(void) {}
