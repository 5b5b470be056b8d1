/* Stand-in for the QuaraRex C SDK (twApi.dll) that TwApiWrapper P/Invokes.
 * It speaks to the QuaraRex platform stand-in (stubs/QuaraRexPlatform) over one TCP link that starts with the 4 bytes "QRX1", then
 * frames  u32 length | u8 type | u32 request id | body   (little-endian; str/blob = i32 length (-1 = none) + bytes)
 * edge -> platform: 'A' auth (appKey, gateway, resource), 'B' bind (name, properties, services), 'U' unbind (name),
 *                   'S' service / 'E' event / 'W' property write (entityType, entity, name, u8 isPrimitive, blob),
 *                   'R' property read (entityType, entity, name), 'F' put file (repo, path, file, blob), 'G' get file (repo, path, file)
 * platform -> edge: 'S', 'R', 'W' as above (answered by the callbacks on a worker thread each)
 * either way the answer is 'r' with the request's id: i32 status, u8 isPrimitive, blob.
 * Status on the wire: 0 = success, else a code (edge callbacks: what the callback returned; -1 = no such thing here). */
#include <stdio.h>
#include <stdlib.h>
#include <stdint.h>
#include <string.h>
#include <stdarg.h>
#include <errno.h>
#include <time.h>
#include <unistd.h>
#include <pthread.h>
#include <sys/socket.h>
#include <sys/stat.h>
#include <sys/time.h>
#include <netinet/in.h>
#include <netinet/tcp.h>
#include <arpa/inet.h>
#include <netdb.h>

#define EXPORT __attribute__((visibility("default")))

enum { TW_OK = 0, TW_WROTE_TO_OFFLINE_MSG_STORE = 308, TW_INVALID_PARAM = 1001, TW_NOT_INITIALIZED, TW_NOT_CONNECTED,
       TW_TIMEOUT, TW_CONNECT_FAILED, TW_NOT_AUTHORIZED, TW_CONNECTION_CLOSED, TW_FILE_ERROR, TW_CONNECT_STOPPED, TW_NO_MEMORY };

typedef struct { uint8_t isPrimitive; int32_t length; char *bytes; } twWDataBlock;
typedef struct { char *name; int32_t type; char *desc; char *pushType; double threshold; } PropReg;
typedef struct { char *name; char *desc; char *inDs; int32_t inLen; int32_t outType; char *outDs; int32_t outLen; } SvcReg;
typedef struct { int32_t length; void *list; } RegList;

typedef int (*EventCb)(void *ws, const char *data, size_t len);
typedef void (*AuthCb)(const char *type, const char *value, void *ud);
typedef void (*BindCb)(const char *name, char isBound, void *ud);
typedef int (*ReadCb)(const char *ent, const char *prop, twWDataBlock **out, void *ud);
typedef int (*WriteCb)(const char *ent, const char *prop, twWDataBlock *in, void *ud);
typedef int (*SvcCb)(const char *ent, const char *svc, twWDataBlock *params, twWDataBlock **out, void *ud);
typedef void (*LogCb)(int level, const char *ts, const char *msg);
typedef void (*FileCb)(uint8_t rcvd, const char *sRepo, const char *sPath, const char *sFile, const char *sSum,
                       const char *tRepo, const char *tPath, const char *tFile, const char *tSum, uint64_t start,
                       uint64_t end, int32_t duration, const char *state, uint8_t complete, double size,
                       const char *tid, const char *user, const char *msg, void *ud);

typedef struct VDir { char *name, *path; struct VDir *next; } VDir;
typedef struct Thing {
    char *name; int bound;
    void *propUd, *svcUd;
    PropReg *props; int nprops;
    SvcReg *svcs; int nsvcs;
    VDir *vdirs;
    struct Thing *next;
} Thing;
typedef struct Pend { uint32_t id; int done, status; uint8_t prim; char *data; int32_t len; struct Pend *next; } Pend;
typedef struct { char *p; size_t n, cap; } Buf;
typedef struct { const char *p; size_t n, off; int bad; } Rd;

static pthread_mutex_t G = PTHREAD_MUTEX_INITIALIZER, W = PTHREAD_MUTEX_INITIALIZER, CM = PTHREAD_MUTEX_INITIALIZER;
static pthread_cond_t C = PTHREAD_COND_INITIALIZER;
static char *gHost, *gResource, *gAppKey, *gGateway;
static uint16_t gPort;
static volatile int gInit, gAutoReconnect, gFd = -1, gConnected, gInProgress, gStop, gUserClosed, gReconnecting, gLogLevel = 2;
static uint32_t gMsgTimeout = 10000, gRetryInterval = 1000, gNextId = 1, gTid;
static pthread_t gReader; static int gReaderOn;
static Thing *gThings; static Pend *gPend;
static EventCb cbConnect, cbClose; static AuthCb cbAuth; static BindCb cbBind;
static ReadCb cbRead; static WriteCb cbWrite; static SvcCb cbSvc; static LogCb cbLog; static FileCb cbFile;

static void lg(int level, const char *fmt, ...) {
    if (!cbLog || level < gLogLevel) return;
    char msg[512], ts[32]; va_list a; va_start(a, fmt); vsnprintf(msg, sizeof msg, fmt, a); va_end(a);
    time_t t = time(NULL); struct tm tm; gmtime_r(&t, &tm); strftime(ts, sizeof ts, "%Y-%m-%d %H:%M:%S", &tm);
    cbLog(level, ts, msg);
}
static char *sdup(const char *s) { return s ? strdup(s) : NULL; }
static uint64_t nowms(void) { struct timeval tv; gettimeofday(&tv, NULL); return (uint64_t)tv.tv_sec * 1000 + tv.tv_usec / 1000; }
static void msleep(uint32_t ms) { struct timespec ts = { ms / 1000, (ms % 1000) * 1000000L }; nanosleep(&ts, NULL); }

/* ---- buffers ---- */
static void bput(Buf *b, const void *d, size_t n) {
    if (b->n + n > b->cap) { b->cap = (b->n + n) * 2 + 64; b->p = realloc(b->p, b->cap); }
    if (n) memcpy(b->p + b->n, d, n);
    b->n += n;
}
static void bi32(Buf *b, int32_t v) { bput(b, &v, 4); }
static void bu8(Buf *b, uint8_t v) { bput(b, &v, 1); }
static void bblob(Buf *b, const char *p, int32_t n) { if (!p || n < 0) { bi32(b, -1); return; } bi32(b, n); bput(b, p, n); }
static void bstr(Buf *b, const char *s) { bblob(b, s, s ? (int32_t)strlen(s) : -1); }
static int rget(Rd *r, void *d, size_t n) { if (r->bad || r->off + n > r->n) { r->bad = 1; memset(d, 0, n); return 0; } memcpy(d, r->p + r->off, n); r->off += n; return 1; }
static int32_t ri32(Rd *r) { int32_t v; rget(r, &v, 4); return v; }
static uint8_t ru8(Rd *r) { uint8_t v; rget(r, &v, 1); return v; }
static const char *rblob(Rd *r, int32_t *len) {
    *len = ri32(r);
    if (*len < 0 || r->bad || r->off + (size_t)*len > r->n) { if (*len >= 0) r->bad = 1; *len = -1; return NULL; }
    const char *p = r->p + r->off; r->off += *len; return p;
}
static char *rstr(Rd *r) { int32_t n; const char *p = rblob(r, &n); if (!p) return NULL; char *s = malloc(n + 1); memcpy(s, p, n); s[n] = 0; return s; }

/* ---- link ---- */
static int wall(int fd, const char *p, size_t n) {
    while (n) { ssize_t k = send(fd, p, n, MSG_NOSIGNAL); if (k < 0 && errno == EINTR) continue; if (k <= 0) return -1; p += k; n -= k; }
    return 0;
}
static int rall(int fd, char *p, size_t n) {
    while (n) { ssize_t k = recv(fd, p, n, 0); if (k < 0 && errno == EINTR) continue; if (k <= 0) return -1; p += k; n -= k; }
    return 0;
}
static int sendOn(int fd, char type, uint32_t id, Buf *body) {
    char h[9]; uint32_t len = 5 + (uint32_t)body->n;
    memcpy(h, &len, 4); h[4] = type; memcpy(h + 5, &id, 4);
    pthread_mutex_lock(&W);
    int rc = fd < 0 || wall(fd, h, 9) || wall(fd, body->p, body->n) ? -1 : 0;
    pthread_mutex_unlock(&W);
    return rc;
}
static int sendFrame(char type, uint32_t id, Buf *body) { return sendOn(gFd, type, id, body); }
/* reads one frame: returns malloc'd buffer (type, id, body) */
static char *readFrame(int fd, uint32_t *len) {
    if (rall(fd, (char *)len, 4) || *len < 5 || *len > (1u << 30)) return NULL;
    char *p = malloc(*len);
    if (!p || rall(fd, p, *len)) { free(p); return NULL; }
    return p;
}

static void answer(uint32_t id, int status, uint8_t prim, const char *data, int32_t len) {
    Buf b = {0}; bi32(&b, status); bu8(&b, prim); bblob(&b, data, len);
    sendFrame('r', id, &b); free(b.p);
}

/* sends a request and waits for its answer; the answer's data is handed over in *out (malloc'd twWDataBlock) */
static int request(char type, Buf *body, int32_t timeout, twWDataBlock **out, Pend *keep) {
    if (!gConnected) return TW_NOT_CONNECTED;
    Pend p = {0};
    pthread_mutex_lock(&G);
    p.id = gNextId++; p.next = gPend; gPend = &p;
    pthread_mutex_unlock(&G);
    int rc = sendFrame(type, p.id, body) ? TW_NOT_CONNECTED : 0;
    pthread_mutex_lock(&G);
    if (!rc) {
        uint64_t end = nowms() + (uint64_t)(timeout > 0 ? timeout : (int32_t)gMsgTimeout);
        struct timespec ts = { end / 1000, (end % 1000) * 1000000L };
        while (!p.done && pthread_cond_timedwait(&C, &G, &ts) != ETIMEDOUT) ;
        rc = p.done ? p.status : TW_TIMEOUT;
    }
    for (Pend **q = &gPend; *q; q = &(*q)->next) if (*q == &p) { *q = p.next; break; }
    pthread_mutex_unlock(&G);
    if (keep) { *keep = p; return rc; }
    if (out && p.data && p.len > 0) {
        twWDataBlock *blk = malloc(sizeof *blk);
        blk->isPrimitive = p.prim; blk->length = p.len; blk->bytes = p.data; p.data = NULL;
        *out = blk;
    }
    free(p.data);
    return rc;
}

static Thing *findThing(const char *name, int create) {
    if (!name) return NULL;
    for (Thing *t = gThings; t; t = t->next) if (!strcmp(t->name, name)) return t;
    if (!create) return NULL;
    Thing *t = calloc(1, sizeof *t); t->name = strdup(name); t->next = gThings; gThings = t;
    return t;
}

static void bindBody(Buf *b, Thing *t) {
    bstr(b, t->name);
    bi32(b, t->nprops);
    for (int i = 0; i < t->nprops; i++) {
        PropReg *p = &t->props[i];
        bstr(b, p->name); bi32(b, p->type); bstr(b, p->desc); bstr(b, p->pushType); bput(b, &p->threshold, 8);
    }
    bi32(b, t->nsvcs);
    for (int i = 0; i < t->nsvcs; i++) {
        SvcReg *s = &t->svcs[i];
        bstr(b, s->name); bstr(b, s->desc); bblob(b, s->inDs, s->inLen); bi32(b, s->outType); bblob(b, s->outDs, s->outLen);
    }
}
static int sendBind(const char *name, int bind) {
    Buf b = {0};
    pthread_mutex_lock(&G);
    Thing *t = findThing(name, 0);
    if (bind && t) bindBody(&b, t); else bstr(&b, name);
    pthread_mutex_unlock(&G);
    int rc = request(bind ? 'B' : 'U', &b, gMsgTimeout, NULL, NULL);
    free(b.p);
    if (!rc) { lg(2, "%s %s", bind ? "Bound" : "Unbound", name); if (cbBind) cbBind(name, bind ? 1 : 0, NULL); }
    else lg(4, "%s of %s failed: %d", bind ? "Bind" : "Unbind", name, rc);
    return rc;
}

/* ---- requests from the platform: one worker thread each ---- */
typedef struct { char type; uint32_t id; char *frame; uint32_t len; } Job;
static twWDataBlock *mkBlock(uint8_t prim, const char *d, int32_t n) {
    if (!d || n <= 0) return NULL;
    twWDataBlock *b = malloc(sizeof *b); b->isPrimitive = prim; b->length = n; b->bytes = malloc(n); memcpy(b->bytes, d, n);
    return b;
}
static void freeBlock(twWDataBlock *b) { if (b) { free(b->bytes); free(b); } }
static void *worker(void *arg) {
    Job *j = arg;
    Rd r = { j->frame + 5, j->len - 5, 0, 0 };
    ri32(&r);
    char *ent = rstr(&r), *name = rstr(&r);
    uint8_t prim = j->type == 'R' ? 0 : ru8(&r);
    int32_t n = -1; const char *d = j->type == 'R' ? NULL : rblob(&r, &n);
    pthread_mutex_lock(&G);
    Thing *t = findThing(ent, 0);
    void *ud = t ? (j->type == 'S' ? (t->svcUd ? t->svcUd : t->propUd) : (t->propUd ? t->propUd : t->svcUd)) : NULL;
    int known = t && ud;
    pthread_mutex_unlock(&G);
    int status = -1; twWDataBlock *in = mkBlock(prim, d, n), *out = NULL;
    if (!known || r.bad || !ent || !name) status = -1;
    else if (j->type == 'S') status = cbSvc ? cbSvc(ent, name, in, &out, ud) : -1;
    else if (j->type == 'R') status = cbRead ? cbRead(ent, name, &out, ud) : -1;
    else status = cbWrite ? cbWrite(ent, name, in, ud) : -1;
    if (out) answer(j->id, status, out->isPrimitive, out->bytes, out->length); else answer(j->id, status, 0, NULL, -1);
    freeBlock(in); freeBlock(out);
    free(ent); free(name); free(j->frame); free(j);
    return NULL;
}

static void startReconnect(void);
static void *reader(void *arg) {
    int fd = (int)(intptr_t)arg;
    uint32_t len; char *f;
    while ((f = readFrame(fd, &len))) {
        char type = f[0]; uint32_t id; memcpy(&id, f + 1, 4);
        if (type == 'r') {
            Rd r = { f + 5, len - 5, 0, 0 };
            int32_t st = ri32(&r); uint8_t prim = ru8(&r); int32_t n; const char *d = rblob(&r, &n);
            pthread_mutex_lock(&G);
            for (Pend *p = gPend; p; p = p->next)
                if (p->id == id) {
                    p->status = st; p->prim = prim; p->len = n; p->done = 1;
                    if (d && n > 0) { p->data = malloc(n); memcpy(p->data, d, n); }
                    break;
                }
            pthread_cond_broadcast(&C);
            pthread_mutex_unlock(&G);
            free(f);
        } else if (type == 'S' || type == 'R' || type == 'W') {
            Job *j = malloc(sizeof *j); j->type = type; j->id = id; j->frame = f; j->len = len;
            pthread_t th;
            if (pthread_create(&th, NULL, worker, j)) { answer(id, -1, 0, NULL, -1); free(f); free(j); }
            else pthread_detach(th);
        } else free(f);
    }
    /* the link is gone */
    pthread_mutex_lock(&W); close(fd); gFd = -1; pthread_mutex_unlock(&W);
    pthread_mutex_lock(&G);
    gConnected = 0;
    for (Pend *p = gPend; p; p = p->next) if (!p->done) { p->done = 1; p->status = TW_CONNECTION_CLOSED; }
    pthread_cond_broadcast(&C);
    int reconnect = gAutoReconnect && !gUserClosed && !gStop;
    pthread_mutex_unlock(&G);
    lg(2, "Connection to %s:%u closed", gHost, gPort);
    if (cbClose) cbClose(NULL, "closed", 6);
    if (reconnect) startReconnect();
    return NULL;
}

static int tryConnect1(uint32_t timeout);
static int tryConnect(uint32_t timeout) {   /* one attempt at a time */
    pthread_mutex_lock(&CM);
    int rc = gConnected ? TW_OK : tryConnect1(timeout);
    pthread_mutex_unlock(&CM);
    return rc;
}
static int tryConnect1(uint32_t timeout) {
    struct addrinfo hints = {0}, *ai = NULL; char port[8];
    hints.ai_family = AF_INET; hints.ai_socktype = SOCK_STREAM;
    snprintf(port, sizeof port, "%u", gPort);
    if (getaddrinfo(gHost, port, &hints, &ai) || !ai) return TW_CONNECT_FAILED;
    int fd = socket(AF_INET, SOCK_STREAM, 0), one = 1;
    struct timeval tv = { (timeout ? timeout : 10000) / 1000, ((timeout ? timeout : 10000) % 1000) * 1000 }, zero = {0, 0};
    setsockopt(fd, SOL_SOCKET, SO_SNDTIMEO, &tv, sizeof tv);
    setsockopt(fd, SOL_SOCKET, SO_RCVTIMEO, &tv, sizeof tv);
    setsockopt(fd, IPPROTO_TCP, TCP_NODELAY, &one, sizeof one);
    int rc = connect(fd, ai->ai_addr, ai->ai_addrlen);
    freeaddrinfo(ai);
    if (rc) { close(fd); lg(3, "Could not connect to %s:%u: %s", gHost, gPort, strerror(errno)); return TW_CONNECT_FAILED; }
    Buf b = {0}; bstr(&b, gAppKey); bstr(&b, gGateway); bstr(&b, gResource);
    rc = wall(fd, "QRX1", 4) || sendOn(fd, 'A', 0, &b); free(b.p);
    uint32_t len; char *f = rc ? NULL : readFrame(fd, &len);
    int32_t st = TW_CONNECTION_CLOSED;
    if (f && f[0] == 'r') { Rd r = { f + 5, len - 5, 0, 0 }; st = ri32(&r); }
    free(f);
    if (st) { close(fd); lg(4, "The platform at %s:%u refused the connection (%d)", gHost, gPort, st); return st == TW_CONNECTION_CLOSED ? st : TW_NOT_AUTHORIZED; }
    setsockopt(fd, SOL_SOCKET, SO_RCVTIMEO, &zero, sizeof zero);
    setsockopt(fd, SOL_SOCKET, SO_SNDTIMEO, &zero, sizeof zero);
    pthread_mutex_lock(&G);
    if (gReaderOn && !pthread_equal(gReader, pthread_self())) { pthread_mutex_unlock(&G); pthread_join(gReader, NULL); pthread_mutex_lock(&G); }
    gFd = fd; gConnected = 1; gUserClosed = 0;
    pthread_create(&gReader, NULL, reader, (void *)(intptr_t)fd); gReaderOn = 1;
    pthread_mutex_unlock(&G);
    lg(2, "Connected to %s:%u%s", gHost, gPort, gResource ? gResource : "");
    if (cbConnect) cbConnect(NULL, NULL, 0);
    if (cbAuth) cbAuth("appKey", "", NULL);
    /* (re)bind every thing that is to be bound */
    pthread_mutex_lock(&G);
    int n = 0, k = 0;
    for (Thing *t = gThings; t; t = t->next) n++;
    char **names = calloc(n + 1, sizeof(char *));
    for (Thing *t = gThings; t; t = t->next) if (t->bound) names[k++] = strdup(t->name);
    pthread_mutex_unlock(&G);
    for (int i = 0; i < k; i++) { sendBind(names[i], 1); free(names[i]); }
    free(names);
    return TW_OK;
}

static void *reconnectLoop(void *arg) {
    (void)arg;
    while (!gStop && !gUserClosed && !gConnected) {
        msleep(gRetryInterval ? gRetryInterval : 1000);
        if (gStop || gUserClosed) break;
        gInProgress = 1;
        tryConnect(gMsgTimeout);
        gInProgress = 0;
    }
    pthread_mutex_lock(&G); gReconnecting = 0; pthread_mutex_unlock(&G);
    return NULL;
}
static void startReconnect(void) {
    pthread_mutex_lock(&G);
    int go = !gReconnecting; gReconnecting = 1;
    pthread_mutex_unlock(&G);
    pthread_t th;
    if (go && !pthread_create(&th, NULL, reconnectLoop, NULL)) pthread_detach(th);
}

/* ---- connection API ---- */
EXPORT int32_t twApi_Initialize(const char *host, uint16_t port, const char *resource, const char *appKey, const char *gateway,
                                uint32_t chunkSize, uint16_t frameSize, uint8_t autoreconnect) {
    (void)chunkSize; (void)frameSize;
    if (!host || !*host || !appKey) return TW_INVALID_PARAM;
    pthread_mutex_lock(&G);
    free(gHost); free(gResource); free(gAppKey); free(gGateway);
    gHost = strdup(host); gPort = port; gResource = sdup(resource); gAppKey = strdup(appKey); gGateway = sdup(gateway);
    gAutoReconnect = autoreconnect; gInit = 1; gStop = 0; gUserClosed = 0;
    pthread_mutex_unlock(&G);
    return TW_OK;
}

EXPORT int32_t twApi_Connect(uint32_t timeout, int32_t retries) {
    if (!gInit) return TW_NOT_INITIALIZED;
    if (gConnected) return TW_OK;
    gStop = 0; gUserClosed = 0; gInProgress = 1;
    int rc = TW_CONNECT_FAILED;
    for (int32_t n = 0;; n++) {
        rc = tryConnect(timeout);
        if (rc == TW_OK || rc == TW_NOT_AUTHORIZED) break;
        if (retries >= 0 && n + 1 >= (retries > 0 ? retries : 1)) break;
        for (uint32_t w = 0; w < (gRetryInterval ? gRetryInterval : 1000) && !gStop; w += 50) msleep(50);
        if (gStop) { rc = TW_CONNECT_STOPPED; break; }
    }
    gInProgress = 0;
    if (rc && gAutoReconnect && rc != TW_NOT_AUTHORIZED && rc != TW_CONNECT_STOPPED) startReconnect();
    return rc;
}

EXPORT int32_t twApi_Disconnect(const char *reason) {
    lg(2, "Disconnect: %s", reason ? reason : "");
    pthread_mutex_lock(&G);
    gUserClosed = 1;
    int join = gReaderOn && !pthread_equal(gReader, pthread_self());
    gReaderOn = gReaderOn && !join;
    pthread_mutex_unlock(&G);
    pthread_mutex_lock(&W); if (gFd >= 0) shutdown(gFd, SHUT_RDWR); pthread_mutex_unlock(&W);
    if (join) pthread_join(gReader, NULL);
    return TW_OK;
}

EXPORT void twApi_DisableEncryption(void) {}
EXPORT int32_t twApi_ClearProxyInfo(void) { return TW_OK; }
EXPORT int32_t twApi_SetProxyInfo(const char *host, uint16_t port, const char *user, const char *pass) { (void)host; (void)port; (void)user; (void)pass; return TW_OK; }
EXPORT uint8_t twApi_isConnected(void) { return gConnected ? 1 : 0; }
EXPORT uint8_t twApi_ConnectionInProgress(void) { return gInProgress ? 1 : 0; }
EXPORT int32_t twApi_StopConnectionAttempt(void) { gStop = 1; return TW_OK; }

EXPORT int32_t twApi_BindThing(const char *name) {
    if (!name || !*name) return TW_INVALID_PARAM;
    pthread_mutex_lock(&G); findThing(name, 1)->bound = 1; pthread_mutex_unlock(&G);
    return gConnected ? sendBind(name, 1) : TW_OK;
}
EXPORT int32_t twApi_BindThingWithoutDefaultServices(const char *name) { return twApi_BindThing(name); }
EXPORT int32_t twWApi_BindThingsWithoutDefaultServices(char **names, int32_t size) {
    int rc = TW_OK;
    for (int i = 0; names && i < size; i++) { int r = twApi_BindThing(names[i]); if (r && !rc) rc = r; }
    return rc;
}
EXPORT int32_t twApi_UnbindThing(const char *name) {
    if (!name) return TW_INVALID_PARAM;
    pthread_mutex_lock(&G);
    Thing *t = findThing(name, 0); int was = t && t->bound; if (t) t->bound = 0;
    pthread_mutex_unlock(&G);
    return was && gConnected ? sendBind(name, 0) : TW_OK;
}

/* ---- tunnels: accepted, nothing opens one ---- */
EXPORT int32_t twWTunnelManager_Create(const char *host, int16_t port, const char *appkey, uint8_t a, uint8_t b,
    const char *s1, const char *s2, const char *s3, const char *s4, const char *s5, const char *s6, const char *scert, int32_t st,
    const char *ccert, const char *ckey, const char *pass, int32_t kt, void *cb) {
    (void)host; (void)port; (void)appkey; (void)a; (void)b; (void)s1; (void)s2; (void)s3; (void)s4; (void)s5; (void)s6;
    (void)scert; (void)st; (void)ccert; (void)ckey; (void)pass; (void)kt; (void)cb;
    return TW_OK;
}
EXPORT int32_t twTunnelManager_SetProxyInfo(const char *host, uint16_t port, const char *user, const char *pass) { (void)host; (void)port; (void)user; (void)pass; return TW_OK; }
EXPORT void twWTunnelManager_Delete(void) {}
EXPORT int32_t twTunnelManager_StopTunnel(const char *id, const char *msg) { (void)id; (void)msg; return TW_OK; }
EXPORT int32_t twTunnelManager_StopAllTunnels(void) { return TW_OK; }
EXPORT int32_t twTunnelManager_UpdateTunnelServerInfo(const char *host, uint16_t port, const char *appkey) { (void)host; (void)port; (void)appkey; return TW_OK; }

/* ---- file manager ---- */
EXPORT int32_t twWFileManager_Create(uint32_t blockSize, uint64_t maxFileSize, uint16_t md5BlockSize, uint32_t timeout, const char *stagingDir, FileCb cb) {
    (void)blockSize; (void)maxFileSize; (void)md5BlockSize; (void)timeout; (void)stagingDir;
    cbFile = cb; return TW_OK;
}
EXPORT void twWFileManager_Delete(void) {
    pthread_mutex_lock(&G);
    for (Thing *t = gThings; t; t = t->next)
        while (t->vdirs) { VDir *v = t->vdirs; t->vdirs = v->next; free(v->name); free(v->path); free(v); }
    cbFile = NULL;
    pthread_mutex_unlock(&G);
}
EXPORT int32_t twFileManager_AddVirtualDir(const char *thing, const char *dirName, const char *path) {
    if (!thing || !dirName || !path || !*dirName || !*path) return TW_INVALID_PARAM;
    pthread_mutex_lock(&G);
    Thing *t = findThing(thing, 1); VDir *v = t->vdirs;
    while (v && strcmp(v->name, dirName)) v = v->next;
    if (!v) { v = calloc(1, sizeof *v); v->name = strdup(dirName); v->path = strdup(path); v->next = t->vdirs; t->vdirs = v; }
    pthread_mutex_unlock(&G);
    return TW_OK;
}
EXPORT int32_t twFileManager_RemoveVirtualDir(const char *thing, const char *dirName) {
    pthread_mutex_lock(&G);
    Thing *t = findThing(thing, 0);
    for (VDir **q = t && dirName ? &t->vdirs : NULL; q && *q; q = &(*q)->next)
        if (!strcmp((*q)->name, dirName)) { VDir *v = *q; *q = v->next; free(v->name); free(v->path); free(v); break; }
    pthread_mutex_unlock(&G);
    return TW_OK;
}
/* local path of repo (a thing) + path ("/vdir/sub" or "vdir/sub") + file; NULL when the virtual dir is unknown or the path climbs out */
static char *localPath(const char *thing, const char *path, const char *file) {
    char *p = strdup(path ? path : ""), *s = p, *res = NULL;
    while (*s == '/') s++;
    char *rest = strchr(s, '/'); if (rest) *rest++ = 0;
    pthread_mutex_lock(&G);
    Thing *t = findThing(thing, 0); VDir *v = t ? t->vdirs : NULL;
    while (v && strcmp(v->name, s)) v = v->next;
    if (v) {
        size_t n = strlen(v->path) + (rest ? strlen(rest) : 0) + (file ? strlen(file) : 0) + 3;
        res = malloc(n);
        snprintf(res, n, "%s/%s%s%s", v->path, rest ? rest : "", rest && *rest ? "/" : "", file ? file : "");
    }
    pthread_mutex_unlock(&G);
    free(p);
    for (char *q = res; q && (q = strstr(q, "/..")); q += 3) if (q[3] == '/' || !q[3]) { free(res); res = NULL; break; }
    return res;
}
typedef struct { int get; char *a[6]; uint32_t timeout; char *tid; } Xfer;
static int32_t doXfer(Xfer *x) {
    uint64_t start = nowms(); int rc; double size = 0;
    const char *thing = x->get ? x->a[3] : x->a[0];
    char *local = x->get ? localPath(thing, x->a[4], x->a[5]) : localPath(thing, x->a[1], x->a[2]);
    uint32_t to = x->timeout < 1000 ? x->timeout * 1000 : x->timeout;
    if (!local) rc = TW_FILE_ERROR;
    else if (!x->get) {
        FILE *f = fopen(local, "rb"); Buf b = {0}, d = {0}; char tmp[65536]; size_t k;
        if (!f) rc = TW_FILE_ERROR;
        else {
            while ((k = fread(tmp, 1, sizeof tmp, f)) > 0) bput(&d, tmp, k);
            fclose(f);
            size = (double)d.n;
            bstr(&b, x->a[3]); bstr(&b, x->a[4]); bstr(&b, x->a[5]); bblob(&b, d.p ? d.p : "", (int32_t)d.n);
            rc = request('F', &b, (int32_t)to, NULL, NULL);
        }
        free(b.p); free(d.p);
    } else {
        Buf b = {0}; Pend p;
        bstr(&b, x->a[0]); bstr(&b, x->a[1]); bstr(&b, x->a[2]);
        rc = request('G', &b, (int32_t)to, NULL, &p);
        free(b.p);
        if (!rc) {
            for (char *s = strchr(local + 1, '/'); s; s = strchr(s + 1, '/')) { *s = 0; mkdir(local, 0755); *s = '/'; }
            FILE *f = fopen(local, "wb");
            if (!f || (p.len > 0 && fwrite(p.data, 1, p.len, f) != (size_t)p.len)) rc = TW_FILE_ERROR;
            if (f) fclose(f);
            size = p.len > 0 ? p.len : 0;
        }
        free(p.data);
    }
    lg(rc ? 4 : 2, "File transfer %s %s/%s/%s -> %s/%s/%s: %d", x->tid, x->a[0], x->a[1] ? x->a[1] : "", x->a[2], x->a[3], x->a[4] ? x->a[4] : "", x->a[5], rc);
    if (cbFile) cbFile(x->get, x->a[0], x->a[1], x->a[2], "", x->a[3], x->a[4], x->a[5], "", start, nowms(), (int32_t)(nowms() - start),
                       rc ? "ERROR" : "VALIDATED", 1, size, x->tid, "", rc ? "failed" : "", NULL);
    free(local);
    return rc;
}
static void freeXfer(Xfer *x) { for (int i = 0; i < 6; i++) free(x->a[i]); free(x->tid); free(x); }
static void *xferThread(void *arg) { doXfer(arg); freeXfer(arg); return NULL; }
static int32_t xfer(int get, const char **a, uint32_t timeout, uint8_t async, char **tid) {
    if (!a[0] || !a[2] || !a[3] || !a[5]) return TW_INVALID_PARAM;
    if (!gConnected) return TW_NOT_CONNECTED;
    Xfer *x = calloc(1, sizeof *x); char id[32];
    x->get = get; x->timeout = timeout;
    for (int i = 0; i < 6; i++) x->a[i] = sdup(a[i] ? a[i] : "");
    pthread_mutex_lock(&G); snprintf(id, sizeof id, "tid-%u-%u", (unsigned)getpid(), ++gTid); pthread_mutex_unlock(&G);
    x->tid = strdup(id);
    if (tid) { free(*tid); *tid = strdup(id); }
    pthread_t th;
    if (async && !pthread_create(&th, NULL, xferThread, x)) { pthread_detach(th); return TW_OK; }
    int32_t rc = doXfer(x); freeXfer(x);
    return rc;
}
EXPORT int32_t twWFileManager_SendFile(const char *sRepo, const char *sPath, const char *sFile, const char *tRepo, const char *tPath,
                                       const char *tFile, uint32_t timeout, uint8_t async, char **tid) {
    const char *a[6] = { sRepo, sPath, sFile, tRepo, tPath, tFile };
    return xfer(0, a, timeout, async, tid);
}
EXPORT int32_t twWFileManager_GetFile(const char *sRepo, const char *sPath, const char *sFile, const char *tRepo, const char *tPath,
                                      const char *tFile, uint32_t timeout, uint8_t async, char **tid) {
    const char *a[6] = { sRepo, sPath, sFile, tRepo, tPath, tFile };
    return xfer(1, a, timeout, async, tid);
}
EXPORT int32_t twFileManager_CheckStalledTransfers(void) { return TW_OK; }

/* ---- settings and callbacks ---- */
EXPORT void twW_DescriptionForErrorCode(int code, const char **desc) {
    static const char *d[] = { "invalid parameter", "the API is not initialized", "not connected to the platform",
        "timed out waiting for the platform's answer", "could not connect to the platform", "the platform refused the app key",
        "the connection closed before the platform answered", "file error (unknown virtual directory, unreadable or unwritable file)",
        "connection attempt stopped", "out of memory" };
    const char *s = "unknown error";
    if (code == TW_OK) s = "success";
    else if (code == TW_WROTE_TO_OFFLINE_MSG_STORE) s = "wrote to the offline message store";
    else if (code >= TW_INVALID_PARAM && code <= TW_NO_MEMORY) s = d[code - TW_INVALID_PARAM];
    else if (code == -1) s = "no such thing on the edge";
    else if (code == 0x80 || code == 400) s = "bad request";
    else if (code == 0x81 || code == 401) s = "unauthorized";
    else if (code == 0x83 || code == 403) s = "forbidden";
    else if (code == 0x84 || code == 404) s = "not found";
    else if (code == 0x86 || code == 406) s = "not acceptable";
    else if (code == 0xA0 || code == 500) s = "internal server error";
    else if (code == 0xA3 || code == 503) s = "service unavailable";
    else if (code == 0xA4 || code == 504) s = "gateway timeout";
    if (desc) *desc = s;
}
EXPORT int32_t twW_SetApiProperties(uint8_t a, uint8_t b, const char *s1, const char *s2, const char *s3, const char *s4, const char *s5,
    const char *s6, const char *scert, int32_t st, const char *ccert, const char *ckey, const char *pass, int32_t kt, uint32_t ping,
    uint8_t duty, uint32_t period, uint32_t handlers, uint32_t taskers) {
    (void)a; (void)b; (void)s1; (void)s2; (void)s3; (void)s4; (void)s5; (void)s6; (void)scert; (void)st; (void)ccert; (void)ckey;
    (void)pass; (void)kt; (void)ping; (void)duty; (void)period; (void)handlers; (void)taskers;
    return TW_OK;
}
EXPORT void twW_SetStaticApiProperties(uint32_t maxMsgSize, uint32_t msgTimeout, uint32_t pongTimeout, uint32_t staleRate, uint16_t blockSize,
    uint32_t offlineSize, const char *offlineDir, uint32_t maxConnectDelay, uint32_t retryInterval, uint32_t maxMessages,
    uint32_t socketReadTimeout, const char *stagingDir) {
    (void)maxMsgSize; (void)pongTimeout; (void)staleRate; (void)blockSize; (void)offlineSize; (void)offlineDir; (void)maxConnectDelay;
    (void)maxMessages; (void)socketReadTimeout; (void)stagingDir;
    if (msgTimeout) gMsgTimeout = msgTimeout;
    if (retryInterval) gRetryInterval = retryInterval;
}
EXPORT int32_t twW_SetOnBindCallbackFunction(const char *name, BindCb cb) { (void)name; cbBind = cb; return TW_OK; }
EXPORT int32_t twW_SetApiCallbackFunctions(EventCb onConnect, EventCb onClose, AuthCb onAuth, ReadCb onRead, WriteCb onWrite, SvcCb onSvc) {
    cbConnect = onConnect; cbClose = onClose; cbAuth = onAuth; cbRead = onRead; cbWrite = onWrite; cbSvc = onSvc;
    return TW_OK;
}
EXPORT int32_t twW_SetLoggerProperties(int level, uint8_t verbose, LogCb cb) { (void)verbose; gLogLevel = level; cbLog = cb; return TW_OK; }

/* ---- registration: kept per thing, sent to the platform with the bind ---- */
EXPORT int32_t twWApi_RegisterProperties(int32_t type, const char *name, RegList *list, void *ud) {
    (void)type;
    if (!name || !list) return TW_INVALID_PARAM;
    pthread_mutex_lock(&G);
    Thing *t = findThing(name, 1);
    for (int i = 0; i < t->nprops; i++) { free(t->props[i].name); free(t->props[i].desc); free(t->props[i].pushType); }
    free(t->props);
    t->nprops = list->length > 0 ? list->length : 0;
    t->props = calloc(t->nprops + 1, sizeof(PropReg));
    for (int i = 0; i < t->nprops; i++) {
        PropReg *s = (PropReg *)list->list + i, *d = &t->props[i];
        *d = *s; d->name = sdup(s->name); d->desc = sdup(s->desc); d->pushType = sdup(s->pushType);
    }
    t->propUd = ud;
    pthread_mutex_unlock(&G);
    return TW_OK;
}
static char *mdup(const char *p, int32_t n) { if (!p || n <= 0) return NULL; char *d = malloc(n); memcpy(d, p, n); return d; }
EXPORT int32_t twWApi_RegisterServices(int32_t type, const char *name, RegList *list, void *ud, uint8_t autoStd) {
    (void)type; (void)autoStd;
    if (!name || !list) return TW_INVALID_PARAM;
    pthread_mutex_lock(&G);
    Thing *t = findThing(name, 1);
    for (int i = 0; i < t->nsvcs; i++) { free(t->svcs[i].name); free(t->svcs[i].desc); free(t->svcs[i].inDs); free(t->svcs[i].outDs); }
    free(t->svcs);
    t->nsvcs = list->length > 0 ? list->length : 0;
    t->svcs = calloc(t->nsvcs + 1, sizeof(SvcReg));
    for (int i = 0; i < t->nsvcs; i++) {
        SvcReg *s = (SvcReg *)list->list + i, *d = &t->svcs[i];
        *d = *s; d->name = sdup(s->name); d->desc = sdup(s->desc);
        d->inDs = mdup(s->inDs, s->inLen); d->inLen = d->inDs ? s->inLen : -1;
        d->outDs = mdup(s->outDs, s->outLen); d->outLen = d->outDs ? s->outLen : -1;
    }
    t->svcUd = ud;
    pthread_mutex_unlock(&G);
    return TW_OK;
}

/* ---- requests to the platform ---- */
static int32_t call(char type, int32_t et, const char *ent, const char *name, twWDataBlock *in, twWDataBlock **out, int32_t timeout) {
    if (!ent || !name) return TW_INVALID_PARAM;
    Buf b = {0};
    bi32(&b, et); bstr(&b, ent); bstr(&b, name);
    if (type != 'R') { bu8(&b, in ? in->isPrimitive : 0); bblob(&b, in && in->length > 0 ? in->bytes : NULL, in ? in->length : -1); }
    int32_t rc = request(type, &b, timeout, out, NULL);
    free(b.p);
    return rc;
}
EXPORT int32_t twWApi_ReadProperty(int32_t et, const char *ent, const char *prop, twWDataBlock **out, int32_t timeout, uint8_t force) {
    (void)force; return call('R', et, ent, prop, NULL, out, timeout);
}
EXPORT int32_t twWApi_WriteProperty(int32_t et, const char *ent, const char *prop, twWDataBlock *in, int32_t timeout, uint8_t force) {
    (void)force; return call('W', et, ent, prop, in, NULL, timeout);
}
EXPORT int32_t twWApi_InvokeService(int32_t et, const char *ent, const char *svc, twWDataBlock *in, twWDataBlock **out, int32_t timeout, uint8_t force) {
    (void)force; return call('S', et, ent, svc, in, out, timeout);
}
EXPORT int32_t twWApi_FireEvent(int32_t et, const char *ent, const char *evt, twWDataBlock *in, int32_t timeout, uint8_t force) {
    (void)force; return call('E', et, ent, evt, in, NULL, timeout);
}

EXPORT void twWApi_Delete(void) {
    gStop = 1;
    if (gConnected) twApi_Disconnect("API deleted");
    pthread_mutex_lock(&G);
    while (gThings) {
        Thing *t = gThings; gThings = t->next;
        for (int i = 0; i < t->nprops; i++) { free(t->props[i].name); free(t->props[i].desc); free(t->props[i].pushType); }
        for (int i = 0; i < t->nsvcs; i++) { free(t->svcs[i].name); free(t->svcs[i].desc); free(t->svcs[i].inDs); free(t->svcs[i].outDs); }
        while (t->vdirs) { VDir *v = t->vdirs; t->vdirs = v->next; free(v->name); free(v->path); free(v); }
        free(t->props); free(t->svcs); free(t->name); free(t);
    }
    gInit = 0;
    pthread_mutex_unlock(&G);
}
