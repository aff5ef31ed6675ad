/* Stands in for FN_DEVICE_INTERFACE_LAYER: one simulated FN Expert sensor on the Bluetooth ports that the registry data (MONO_REGISTRY_PATH) lists. */
#include <ctype.h>
#include <math.h>
#include <pthread.h>
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

typedef void (*status_cb)(int isSuccess, const char *str); /* C# bool without MarshalAs: 4-byte BOOL */
void serial_com_port_lost(const char *comPort); /* libFN_SERIAL_COM */

#define RATE 66          /* aim samples a second */
#define MAXPORTS 16
#define SERIAL "SIM-0001"
#define OK "OK"

static const char FACTORY_SETTINGS[] =
	"{\"SerialNumber\":\"" SERIAL "\",\"DeviceID\":\"\",\"Program\":\"SIM 1.0\",\"Date\":\"\",\"Time\":\"\","
	"\"AngleCheck\":true,\"ArrowButtonsEnabled\":true,\"BackgroundReflectionCheck\":true,\"CountRingScore\":true,"
	"\"EvaluateSilhouette\":true,\"GraphicDisplay\":true,\"HitSoundBuzzer\":true,\"LocalSumming\":false,"
	"\"Mounting\":\"Vertical\",\"RangeEvaluation\":false,\"RegisterAllTriggers\":false,\"SleepWakeUp\":true,"
	"\"StoreTracking\":true,\"SupplyPowerMonitoring\":true,\"TargetReceiverHitIndicationBeam\":false,"
	"\"TXPowerReduction\":false,\"UseZeroing\":false,\"LockArrows\":false}";

typedef struct { int shot, tilt, rot, time, fsi, mode, ring, sil, dist, angleError; double aim, x, y; } frame;
typedef struct { char *s; size_t n, cap; } buf;

static pthread_mutex_t mu = PTHREAD_MUTEX_INITIALIZER;
static status_cb status;
static char ports[MAXPORTS][32];
static int nports = -1, added[MAXPORTS];
static int linkPort = -1;                      /* the port the sensor is connected on */
static char *settings, *session, *targets;     /* device settings, uploaded session settings and targets */
static char *download;                         /* memory read by downloadTrainingSession */
static char *devicesOut;                       /* a string the library keeps (never freed by C#) */
static frame *mem;                             /* what the sensor recorded since the last clear */
static size_t nmem, capmem, live;              /* live: first frame not yet read by getLiveFramesOnDevice */
static int streaming, recording, shots, aimStart, nextShot; /* recording: a session set records by itself */
static long produced;
static double t0, x, y, tilt, rot;
static uint64_t rng = 0x5eed2024f00dULL;
static struct { int mode, rejection, ring, sil, dist; } cfg = { 1, 0, -1, -1, 0 }; /* what samples take from the uploads */

/* ---- text ---- */

static void bput(buf *b, const char *fmt, ...)
{
	va_list a;
	va_start(a, fmt);
	int k = vsnprintf(NULL, 0, fmt, a);
	va_end(a);
	if (b->n + k + 1 > b->cap)
		b->s = realloc(b->s, b->cap = (b->n + k + 1) * 2);
	va_start(a, fmt);
	vsnprintf(b->s + b->n, k + 1, fmt, a);
	va_end(a);
	b->n += k;
}

/* a number with three decimals and a point whatever the locale */
static const char *num(char *out, double v)
{
	long m = lround(fabs(v) * 1000);
	sprintf(out, "%s%ld.%03ld", v < 0 && m ? "-" : "", m / 1000, m % 1000);
	return out;
}

static const char *ws(const char *p) { while (isspace((unsigned char)*p)) p++; return p; }

/* the end of the JSON value at p, NULL when it is malformed */
static const char *skip(const char *p)
{
	p = ws(p);
	if (*p == '"') {
		for (p++; *p != '"'; p++)
			if (!*p || (*p == '\\' && !*++p))
				return NULL;
		return p + 1;
	}
	if (*p == '{' || *p == '[') {
		char close = *p == '{' ? '}' : ']';
		if (*(p = ws(p + 1)) == close)
			return p + 1;
		for (;;) {
			if (close == '}' && (*p != '"' || !(p = skip(p)) || *(p = ws(p)) != ':'))
				return NULL;
			if (close == '}')
				p++;
			if (!(p = skip(p)))
				return NULL;
			p = ws(p);
			if (*p == close)
				return p + 1;
			if (*p++ != ',')
				return NULL;
			p = ws(p);
		}
	}
	const char *s = p;
	while (isalnum((unsigned char)*p) || *p == '-' || *p == '+' || *p == '.')
		p++;
	return p > s ? p : NULL;
}

/* a copy of s when it is one whole JSON value opening with `open` */
static char *valid(const char *s, char open)
{
	const char *e = s ? skip(s) : NULL;
	return e && *ws(s) == open && !*ws(e) ? strdup(s) : NULL;
}

/* steps *p over the next "key":value member (or array element, k NULL) of a checked object/array */
static int next(const char **p, const char **k, int *kn, const char **v, int *vn)
{
	const char *s = ws(*p);
	if (*s == '{' || *s == '[' || *s == ',')
		s = ws(s + 1);
	if (*s == '}' || *s == ']')
		return 0;
	if (k) {
		const char *e = skip(s);
		*k = s + 1, *kn = (int)(e - s - 2);
		s = ws(ws(e) + 1);
	}
	*v = s, *vn = (int)(skip(s) - s), *p = s + *vn;
	return 1;
}

static const char *member(const char *o, const char *key)
{
	const char *k, *v;
	int kn, vn;
	while (o && next(&o, &k, &kn, &v, &vn))
		if (kn == (int)strlen(key) && !strncmp(k, key, kn))
			return v;
	return NULL;
}

static int intOf(const char *o, const char *key, int dflt)
{
	const char *v = member(o, key);
	return v ? atoi(v + (*v == '"')) : dflt;
}

/* the object o with the members keys[i] set to the raw JSON vals[i] */
static void putObject(buf *b, const char *o, int n, const char **keys, const char **vals)
{
	const char *k, *v;
	int kn, vn, first = 1;
	bput(b, "{");
	while (next(&o, &k, &kn, &v, &vn)) {
		int i = 0;
		while (i < n && !(kn == (int)strlen(keys[i]) && !strncmp(k, keys[i], kn)))
			i++;
		if (i == n)
			bput(b, "%s\"%.*s\":%.*s", first ? "" : ",", kn, k, vn, v), first = 0;
	}
	for (int i = 0; i < n; i++)
		bput(b, "%s\"%s\":%s", first ? "" : ",", keys[i], vals[i]), first = 0;
	bput(b, "}");
}

/* the sensor's settings, with its own serial number and its clock */
static void putSettings(buf *b)
{
	char date[16], clock[16];
	time_t t = time(NULL);
	strftime(date, sizeof date, "\"%Y-%m-%d\"", localtime(&t));
	strftime(clock, sizeof clock, "\"%H:%M:%S\"", localtime(&t));
	const char *keys[] = { "SerialNumber", "Date", "Time" }, *vals[] = { "\"" SERIAL "\"", date, clock };
	putObject(b, settings ? settings : FACTORY_SETTINGS, 3, keys, vals);
}

/* a target as the sensor stores it: TargetType "RING" or "SILHOUETTE" from its Type (0 ring, 1 silhouette) */
static void putTarget(buf *b, const char *o, int olen)
{
	char *t = strndup(o, olen);
	const char *v = member(t, "Type");
	const char *type = v && (*v == '1' || !strncmp(v, "\"SILHOUETTE", 11)) ? "\"SILHOUETTE\"" : "\"RING\"";
	const char *keys[] = { "TargetType" };
	putObject(b, t, 1, keys, &type);
	free(t);
}

/* ---- the sensor ---- */

static int portIndex(const char *port)
{
	if (nports < 0) { /* the ports of the registry data whose value name is a Bluetooth modem */
		char path[4096], text[16384], *p = text;
		const char *dir = getenv("MONO_REGISTRY_PATH");
		FILE *f;
		nports = 0;
		snprintf(path, sizeof path, "%s/LocalMachine/hardware/devicemap/serialcomm/values.xml", dir ? dir : "");
		if (!dir || !(f = fopen(path, "r")))
			return -1;
		text[fread(text, 1, sizeof text - 1, f)] = 0;
		fclose(f);
		while (nports < MAXPORTS && (p = strstr(p, "<value name=\""))) {
			char *q = strchr(p += 13, '"'), *s = q ? strchr(q, '>') : NULL, *e = s ? strchr(s, '<') : NULL;
			if (!e)
				break;
			*q = 0;
			if (strstr(p, "\\Device\\BthModem") && e - s - 1 < 32)
				memcpy(ports[nports], s + 1, e - s - 1), ports[nports++][e - s - 1] = 0;
			p = e;
		}
	}
	for (int i = 0; port && i < nports; i++)
		if (!strcmp(ports[i], port))
			return i;
	return -1;
}

static int linked(const char *port) { return linkPort >= 0 && linkPort == portIndex(port); }

static double now(void)
{
	struct timespec t;
	clock_gettime(CLOCK_MONOTONIC, &t);
	return t.tv_sec + t.tv_nsec / 1e9;
}

static double uniform(void)
{
	rng ^= rng << 13, rng ^= rng >> 7, rng ^= rng << 17;
	return (rng >> 11) * (1.0 / 9007199254740992.0);
}

static double gauss(void) { return sqrt(-2 * log(1 - uniform())) * cos(2 * M_PI * uniform()); }

/* one aim sample: a random walk that sways about 12 mm around the aim point (the target's centre) and
   drifts back to it within about half a second; a shot after 2 to 6 seconds of aiming */
static void sample(void)
{
	const double back = exp(-1.0 / (RATE * 0.5)), kick = sqrt(1 - back * back);
	frame f;
	x = back * x + 12 * kick * gauss();
	y = back * y + 12 * kick * gauss();
	tilt = back * tilt + 3 * kick * gauss();
	rot = back * rot + 3 * kick * gauss();
	f.time = (int)nmem;
	f.aim = (double)(f.time - aimStart) / RATE;
	f.shot = -1;
	if (f.time >= nextShot) {
		f.shot = ++shots;
		aimStart = f.time;
		nextShot = f.time + (int)(RATE * (2 + 4 * uniform()));
	}
	f.x = x, f.y = y, f.tilt = (int)lround(tilt), f.rot = (int)lround(rot);
	f.fsi = 200 + (int)lround(4 * gauss());
	f.angleError = cfg.rejection > 0 && abs(f.tilt) > cfg.rejection;
	f.mode = cfg.mode, f.ring = cfg.ring, f.sil = cfg.sil, f.dist = cfg.dist;
	if (nmem == capmem)
		mem = realloc(mem, (capmem = capmem ? capmem * 2 : 4096) * sizeof(frame));
	mem[nmem++] = f;
}

/* FunctionMode 2 (field) or 1 from the session settings; target numbers and distance from the first target */
static void configure(void)
{
	const char *p = targets, *first = NULL, *field = member(session, "isInFieldMode");
	int n;
	if (p)
		next(&p, NULL, NULL, &first, &n);
	cfg.mode = field && field[*field == '"'] == 't' ? 2 : 1;
	cfg.rejection = intOf(session, "ShotRejectionAngle", 0);
	cfg.ring = intOf(first, "RingTargetNumber", -1);
	cfg.sil = intOf(first, "SilhouetteTargetNumber", -1);
	cfg.dist = intOf(first, "NominalDistance", 0);
}

/* the samples due since training started or a session was set, at RATE a second */
static void catchUp(void)
{
	for (long due = streaming || recording ? (long)((now() - t0) * RATE) : 0; produced < due; produced++)
		sample();
}

/* the clock starts now, the shooter aiming afresh: a shot after 2 to 6 seconds unless one is due */
static void begin(void)
{
	if (nextShot <= (int)nmem)
		nextShot = (int)nmem + (int)(RATE * (2 + 4 * uniform()));
	aimStart = (int)nmem;
	t0 = now(), produced = 0;
}

static void stop(void) { catchUp(), streaming = 0; }

static void clearMemory(void)
{
	nmem = live = 0, shots = aimStart = nextShot = recording = 0;
	t0 = now(), produced = 0;
	free(targets), targets = NULL;
	configure();
}

static void putFrames(buf *b, const char *port, size_t from)
{
	char ax[32], px[32], py[32];
	bput(b, "{\"deviceId\":\"%s\",\"TrainingFrames\":[", port);
	for (size_t i = from; i < nmem; i++) {
		frame *f = &mem[i];
		bput(b, "%s{\"ShotNumber\":%d,\"SilhouetteTargetNumber\":%d,\"RingTargetNumber\":%d,\"aimingTime\":%s,"
			"\"FunctionMode\":%d,\"PositionX\":%s,\"PositionY\":%s,\"Tilt\":%d,\"Rotation\":%d,\"Distance\":%d,"
			"\"RotationInDegrees\":%d,\"TiltInDegrees\":%d,\"Time\":%d,\"FSI\":%d,\"ResultX\":%ld,\"ResultY\":%ld,"
			"\"LowSignal\":0,\"HighSignal\":0,\"MeasureError\":0,\"AngleError\":%d,\"FSIError\":0}",
			i > from ? "," : "", f->shot, f->sil, f->ring, num(ax, f->aim), f->mode, num(px, f->x), num(py, f->y),
			f->tilt, f->rot, f->dist, f->rot, f->tilt, f->time, f->fsi, lround(f->x * 10), lround(f->y * 10), f->angleError);
	}
	bput(b, "]");
}

/* "ThreadID<n>{+|-|+}" followed by the payload, freed by C# with cleanFrameData */
static char *reply(const char *threadID, const char *payload)
{
	buf b = { 0 };
	bput(&b, "%s%s", threadID ? threadID : "", payload);
	return b.s;
}

static void report(int ok, const char *str)
{
	status_cb cb = status;
	if (cb)
		cb(ok, str);
}

static void *lostThread(void *arg)
{
	char *port = arg;
	serial_com_port_lost(port);
	free(port);
	return NULL;
}

/* ---- DeviceManager (cdecl) ---- */

void SetDeviceStatusUpdateMethod(status_cb fp) { status = fp; }

void cleanFrameData(void *allocatedMemory) { free(allocatedMemory); }

/* opens the port: the sensor is reachable on the ports the registry lists; answers through the status callback */
int8_t addDevice(const char *comPort, const char *pairedComPort)
{
	(void)pairedComPort;
	pthread_mutex_lock(&mu);
	int i = portIndex(comPort);
	if (i >= 0)
		added[i] = 1;
	pthread_mutex_unlock(&mu);
	report(i >= 0, i >= 0 ? OK : "ERROR: NO DEVICE ON PORT");
	return i >= 0;
}

int8_t removeDevice(const char *comPort)
{
	pthread_mutex_lock(&mu);
	int i = portIndex(comPort), was = i >= 0 && added[i];
	if (linked(comPort))
		stop(), linkPort = -1;
	if (i >= 0)
		added[i] = 0;
	pthread_mutex_unlock(&mu);
	return was;
}

/* connects the sensor on an opened port; the payload is {"<port>":<DeviceSettings>} */
char *connectDevice(const char *comPort, const char *threadID, int8_t isBluetooth)
{
	(void)isBluetooth;
	buf b = { 0 };
	pthread_mutex_lock(&mu);
	int i = portIndex(comPort);
	if (i < 0)
		bput(&b, "ERROR: NO DEVICE ON PORT");
	else if (!added[i])
		bput(&b, "ERROR: PORT NOT OPEN");
	else if (linkPort >= 0 && linkPort != i)
		bput(&b, "ERROR: DEVICE CONNECTED ON %s", ports[linkPort]);
	else {
		linkPort = i;
		bput(&b, "{\"%s\":", comPort);
		putSettings(&b);
		bput(&b, "}");
	}
	pthread_mutex_unlock(&mu);
	char *r = reply(threadID, b.s);
	free(b.s);
	return r;
}

/* connects on the first opened port; the library keeps the string */
char *connectDevices(void)
{
	buf b = { 0 };
	pthread_mutex_lock(&mu);
	for (int i = 0; linkPort < 0 && i < nports; i++)
		if (added[i])
			linkPort = i;
	bput(&b, "{");
	if (linkPort >= 0)
		bput(&b, "\"%s\":", ports[linkPort]), putSettings(&b);
	bput(&b, "}");
	free(devicesOut), devicesOut = b.s;
	int ok = linkPort >= 0;
	pthread_mutex_unlock(&mu);
	report(ok, ok ? OK : "ERROR: NO DEVICE");
	return b.s;
}

void disconnectDevices(void)
{
	pthread_mutex_lock(&mu);
	if (linkPort >= 0)
		stop(), linkPort = -1;
	memset(added, 0, sizeof added);
	pthread_mutex_unlock(&mu);
	report(1, OK);
}

/* the four upload stages: answer "ThreadID<n>{+|-|+}OK" or "...ERROR: ..." */
char *clearPreviousTrainingSession(const char *comPort, const char *threadID)
{
	pthread_mutex_lock(&mu);
	int ok = linked(comPort);
	if (ok)
		catchUp(), clearMemory();
	pthread_mutex_unlock(&mu);
	return reply(threadID, ok ? OK : "ERROR: NOT CONNECTED");
}

char *uploadTargetsOnDevice(const char *comPort, const char *targetsJson, const char *threadID)
{
	char *t = valid(targetsJson, '[');
	const char *p = t, *v;
	int vn, ok = 1, n = 0;
	buf b = { 0 };
	bput(&b, "[");
	while (t && next(&p, NULL, NULL, &v, &vn) && (ok = *v == '{'))
		bput(&b, "%s", n++ ? "," : ""), putTarget(&b, v, vn);
	bput(&b, "]");
	free(t);
	pthread_mutex_lock(&mu);
	const char *err = !linked(comPort) ? "ERROR: NOT CONNECTED" : !t || !ok ? "ERROR: BAD TARGETS" : NULL;
	if (!err)
		free(targets), targets = b.s, b.s = NULL, configure();
	pthread_mutex_unlock(&mu);
	free(b.s);
	return reply(threadID, err ? err : OK);
}

static char *store(char **slot, const char *comPort, const char *json, const char *threadID)
{
	char *s = valid(json, '{');
	pthread_mutex_lock(&mu);
	const char *err = !linked(comPort) ? "ERROR: NOT CONNECTED" : !s ? "ERROR: BAD SETTINGS" : NULL;
	if (!err)
		free(*slot), *slot = s, s = NULL, configure();
	pthread_mutex_unlock(&mu);
	free(s);
	return reply(threadID, err ? err : OK);
}

/* a session set is recorded by itself (a stand-alone session) until it is cleared, another is set or it is streamed */
char *setSessionSettings(const char *comPort, const char *json, const char *threadID)
{
	char *r = store(&session, comPort, json, threadID);
	pthread_mutex_lock(&mu);
	if (!strstr(r, "ERROR") && !streaming)
		catchUp(), begin(), recording = 1;
	pthread_mutex_unlock(&mu);
	return r;
}

char *setDeviceSettings(const char *comPort, const char *json, const char *threadID)
{
	return store(&settings, comPort, json, threadID);
}

/* reads the sensor's memory (frames, targets, settings) into the library; answers through the status callback */
void downloadTrainingSession(const char *comPort)
{
	buf b = { 0 };
	pthread_mutex_lock(&mu);
	int ok = linked(comPort);
	if (ok) {
		catchUp();
		putFrames(&b, comPort, 0);
		bput(&b, ",\"Targets\":%s,\"DeviceSettings\":", targets ? targets : "[]");
		putSettings(&b);
		bput(&b, ",\"SessionSettings\":%s}", session ? session : "{}");
		free(download), download = b.s;
	}
	pthread_mutex_unlock(&mu);
	report(ok, ok ? OK : "ERROR: NOT CONNECTED");
}

/* what downloadTrainingSession read; answers through the status callback too; freed by C# */
char *getTrainingFramesOnDevice(const char *comPort)
{
	buf b = { 0 };
	pthread_mutex_lock(&mu);
	int ok = linked(comPort) && download;
	if (ok)
		bput(&b, "%s", download);
	else
		bput(&b, "{\"deviceId\":\"%s\",\"ERROR\":\"%s\"}", comPort, linked(comPort) ? "NOTHING DOWNLOADED" : "NOT CONNECTED");
	pthread_mutex_unlock(&mu);
	report(ok, ok ? OK : "ERROR");
	return b.s;
}

/* ---- DeviceInterop (default convention: cdecl here) ---- */

int disconnectDevice(const char *comPort)
{
	pthread_mutex_lock(&mu);
	int ok = linked(comPort);
	if (ok)
		stop(), linkPort = -1;
	pthread_mutex_unlock(&mu);
	return ok;
}

/* aim samples and shots at RATE a second from now until stopTraining */
void startTraining(const char *comPort)
{
	pthread_mutex_lock(&mu);
	if (linked(comPort) && !streaming) {
		if (recording) /* a session set and then streamed is recorded from the stream's start */
			live = nmem;
		begin();
		streaming = 1, recording = 0;
	}
	pthread_mutex_unlock(&mu);
}

void stopTraining(const char *comPort)
{
	pthread_mutex_lock(&mu);
	if (linked(comPort))
		stop();
	pthread_mutex_unlock(&mu);
}

/* the frames recorded since the last call: {"deviceId":"<port>","TrainingFrames":[...]}; freed by C# */
char *getLiveFramesOnDevice(const char *comPort)
{
	buf b = { 0 };
	pthread_mutex_lock(&mu);
	if (linked(comPort))
		catchUp();
	putFrames(&b, comPort, linked(comPort) ? live : nmem);
	bput(&b, "}");
	live = nmem;
	pthread_mutex_unlock(&mu);
	return b.s;
}

/* ---- for tests only ---- */

/* the linkPort on comPort is lost: training stops and the serial layer's failure callback fires on a thread of the library */
int SIM_DropPort(const char *comPort)
{
	pthread_t t;
	pthread_mutex_lock(&mu);
	int ok = linked(comPort);
	if (ok)
		stop(), linkPort = -1;
	pthread_mutex_unlock(&mu);
	if (ok && !pthread_create(&t, NULL, lostThread, strdup(comPort)))
		pthread_detach(t);
	return ok;
}
