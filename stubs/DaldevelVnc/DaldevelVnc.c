/*
 * Stands in for the maker's native VNC client library (libDaldevelVnc.so): it exports the calls
 * that NativeVnc declares and hands the RFB work to Debian's libvncclient. The frame buffer is
 * kept 4 bytes per pixel in B, G, R, X order (Cairo's RGB24 on little-endian machines) and is
 * copied into the display buffer that the caller binds. In Apple Remote Desktop mode the server's
 * screen is described to the display-info callback as one display at the frame buffer's size.
 * Settings of that protocol that libvncclient has no message for (session selection, visibility)
 * and the certificate callback, for which libvncclient has no hook, are stored.
 */
#include <rfb/rfbclient.h>
#include <errno.h>
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>

typedef void (*RegionUpdatedCallback)(void *context, int x, int y, int width, int height);
typedef void (*ServerClipboardCallback)(void *context, const char *text, int length);
typedef void (*DisplayChangeCallback)(void *context, const int *updateRect);
typedef unsigned int (*DisplayInfo2Callback)(void *context, const int *updateRect, const void *displayInfo2);
typedef int (*VerifyCertificateCallbackEx)(void *context, const void *data, int size, const char *hostname, unsigned short port, unsigned int flags);

#define CONNECTION_MODE_ARD 0x02

#pragma pack(push, 1)
typedef struct
{
	uint32_t displayId;
	uint16_t width;
	uint16_t height;
} Display2;

typedef struct
{
	uint16_t version;
	uint16_t globalDisplayWidth;
	uint16_t globalDisplayHeight;
	uint16_t globalBackingWidth;
	uint16_t globalBackingHeight;
	int32_t displayId;
	uint32_t displayFlags;
	uint16_t numberOfDisplays;
	Display2 displays[25];
} DisplayInfo2;
#pragma pack(pop)

typedef struct
{
	rfbClient *client;
	char *username;
	char *password;
	char encodings[96];
	/* Serialises writes to the server and the teardown; recursive so a callback may send. */
	pthread_mutex_t lock;
	MallocFrameBufferProc allocate;
	unsigned char *display;
	unsigned char *staleDisplay;
	int connected;
	int pending;
	volatile int cancelled;
	RegionUpdatedCallback onRegionUpdated;
	ServerClipboardCallback onServerCutText;
	DisplayChangeCallback onDisplayChange;
	DisplayInfo2Callback onDisplayInfo;
	VerifyCertificateCallbackEx onVerifyCertificate;
	unsigned char connectionMode;
	int resolutionQuality;
	unsigned int sessionSelectRequestType;
	int visible;
	char *visibilityMessage;
} Context;

static int contextTag;

static Context *ContextOf(rfbClient *client)
{
	return rfbClientGetClientData(client, &contextTag);
}

static char *GetPassword(rfbClient *client)
{
	return strdup(ContextOf(client)->password ? ContextOf(client)->password : "");
}

static rfbCredential *GetCredential(rfbClient *client, int credentialType)
{
	Context *ctx = ContextOf(client);
	if (credentialType != rfbCredentialTypeUser)
		return NULL;

	rfbCredential *credential = calloc(1, sizeof(rfbCredential));
	credential->userCredential.username = strdup(ctx->username ? ctx->username : "");
	credential->userCredential.password = strdup(ctx->password ? ctx->password : "");
	return credential;
}

static void CopyToDisplay(Context *ctx, int x, int y, int width, int height)
{
	rfbClient *client = ctx->client;
	for (int row = y; row < y + height; row++)
	{
		size_t offset = ((size_t)row * client->width + x) * 4;
		memcpy(ctx->display + offset, client->frameBuffer + offset, (size_t)width * 4);
	}
}

static void GotFrameBufferUpdate(rfbClient *client, int x, int y, int width, int height)
{
	Context *ctx = ContextOf(client);
	if (ctx->display)
		CopyToDisplay(ctx, x, y, width, height);
	if (ctx->onRegionUpdated)
		ctx->onRegionUpdated(ctx, x, y, width, height);
}

/* Tells the caller the server's size: as one display of a DisplayInfo2 in Apple Remote Desktop mode. */
static void NotifyDisplay(Context *ctx)
{
	rfbClient *client = ctx->client;
	int rect[4] = { 0, 0, client->width, client->height };
	if (ctx->connectionMode == CONNECTION_MODE_ARD && ctx->onDisplayInfo)
	{
		DisplayInfo2 info = { 2, client->width, client->height, client->width, client->height, 1, 0, 1, { { 1, client->width, client->height } } };
		ctx->onDisplayInfo(ctx, rect, &info);
	}
	else if (ctx->onDisplayChange)
		ctx->onDisplayChange(ctx, rect);
}

/* A new server size unbinds the display buffer: it was made for the old size. */
static rfbBool AllocateFrameBuffer(rfbClient *client)
{
	Context *ctx = ContextOf(client);
	if (!ctx->allocate(client))
		return FALSE;

	if (ctx->display)
		ctx->staleDisplay = ctx->display;
	ctx->display = NULL;
	if (ctx->connected)
		NotifyDisplay(ctx);
	return TRUE;
}

/* RFB cut text is Latin-1; the caller reads UTF-8. */
static void GotCutText(rfbClient *client, const char *text, int length)
{
	Context *ctx = ContextOf(client);
	if (!ctx->onServerCutText)
		return;

	char *utf8 = malloc((size_t)length * 2 + 1);
	int n = 0;
	for (int i = 0; i < length; i++)
	{
		unsigned char c = text[i];
		if (c < 0x80)
			utf8[n++] = c;
		else
		{
			utf8[n++] = 0xC0 | c >> 6;
			utf8[n++] = 0x80 | (c & 0x3F);
		}
	}
	utf8[n] = 0;
	ctx->onServerCutText(ctx, utf8, length);
	free(utf8);
}

static char *Duplicate(const char *text)
{
	return text ? strdup(text) : NULL;
}

void *CreateContext(const char *host, int port, const char *username, const char *password)
{
	Context *ctx = calloc(1, sizeof(Context));
	pthread_mutexattr_t attributes;
	pthread_mutexattr_init(&attributes);
	pthread_mutexattr_settype(&attributes, PTHREAD_MUTEX_RECURSIVE);
	pthread_mutex_init(&ctx->lock, &attributes);
	ctx->username = Duplicate(username);
	ctx->password = Duplicate(password);
	ctx->visible = 1;

	rfbClient *client = rfbGetClient(8, 3, 4);
	rfbClientSetClientData(client, &contextTag, ctx);
	client->format.redShift = 16;
	client->format.greenShift = 8;
	client->format.blueShift = 0;
	free(client->serverHost);
	client->serverHost = strdup(host ? host : "");
	client->serverPort = port;
	client->canHandleNewFBSize = TRUE;
	client->GetPassword = GetPassword;
	client->GetCredential = GetCredential;
	client->GotFrameBufferUpdate = GotFrameBufferUpdate;
	client->GotXCutText = GotCutText;
	ctx->allocate = client->MallocFrameBuffer;
	client->MallocFrameBuffer = AllocateFrameBuffer;
	ctx->client = client;
	return ctx;
}

/* Returns 0 when connected, -1 when the connection or the handshake fails or was cancelled. */
int Connect(Context *ctx)
{
	if (ctx->cancelled || !ctx->client)
		return -1;

	if (!rfbInitClient(ctx->client, NULL, NULL))
	{
		/* libvncclient frees the client when its initialisation fails. */
		ctx->client = NULL;
		return -1;
	}
	ctx->connected = 1;
	if (ctx->connectionMode == CONNECTION_MODE_ARD)
		NotifyDisplay(ctx);
	return ctx->cancelled ? -1 : 0;
}

unsigned int GetServerWidth(Context *ctx)
{
	return ctx->client ? ctx->client->width : 0;
}

unsigned int GetServerHeight(Context *ctx)
{
	return ctx->client ? ctx->client->height : 0;
}

/* Binds the caller's buffer of width * height * 4 bytes; a newly bound buffer gets the whole frame. */
void SetDisplayBuffer(Context *ctx, unsigned char *buffer)
{
	if (!ctx->client || buffer == ctx->display || buffer == ctx->staleDisplay)
		return;

	ctx->display = buffer;
	if (buffer && ctx->client->frameBuffer)
		CopyToDisplay(ctx, 0, 0, ctx->client->width, ctx->client->height);
}

/*
 * Waits up to 100 ms for a server message; CheckEventHandles then handles it. A wait cut short by
 * a signal (the runtime stops threads with signals for its garbage collector) found no message yet.
 */
int WaitForSingleObject(Context *ctx)
{
	if (ctx->cancelled || !ctx->client)
		return ctx->pending = -1;
	if (ctx->client->buffered > 0)
		return ctx->pending = 1;
	int pending = WaitForMessage(ctx->client, 100000);
	return ctx->pending = pending < 0 && errno == EINTR ? 0 : pending;
}

/* Returns -1 when the connection failed, 0 otherwise. */
int CheckEventHandles(Context *ctx)
{
	int pending = ctx->pending;
	ctx->pending = 0;
	if (pending < 0 || !ctx->client)
		return -1;
	if (pending == 0)
		return 0;

	pthread_mutex_lock(&ctx->lock);
	int handled = HandleRFBServerMessage(ctx->client);
	pthread_mutex_unlock(&ctx->lock);
	return handled ? 0 : -1;
}

void RequestFramebufferUpdate(Context *ctx, int incremental)
{
	pthread_mutex_lock(&ctx->lock);
	if (ctx->connected && ctx->client)
		SendFramebufferUpdateRequest(ctx->client, 0, 0, ctx->client->width, ctx->client->height, incremental);
	pthread_mutex_unlock(&ctx->lock);
}

void SendKeyboardInput(Context *ctx, unsigned int keycode, unsigned int keysym, int down)
{
	pthread_mutex_lock(&ctx->lock);
	if (ctx->connected && ctx->client)
	{
		if (keycode)
			SendExtendedKeyEvent(ctx->client, keysym, keycode, down);
		else
			SendKeyEvent(ctx->client, keysym, down);
	}
	pthread_mutex_unlock(&ctx->lock);
}

void SendMouseInput(Context *ctx, unsigned char mask, unsigned short x, unsigned short y)
{
	pthread_mutex_lock(&ctx->lock);
	if (ctx->connected && ctx->client)
		SendPointerEvent(ctx->client, x, y, mask);
	pthread_mutex_unlock(&ctx->lock);
}

/* RFB has no scroll deltas: one click of wheel button 4/5 (vertical) or 6/7 (horizontal). */
void SendArdScrollWheelEvent(Context *ctx, int deltaX, int deltaY, int deltaZ, unsigned int fixedDeltaX, unsigned int fixedDeltaY, unsigned int fixedDeltaZ, unsigned int pointDeltaX, unsigned int pointDeltaY, unsigned int pointDeltaZ, unsigned int scrollPhase, unsigned int momentumPhase, unsigned int scrollCount, unsigned int flags, unsigned short x, unsigned short y)
{
	int button = deltaY > 0 ? rfbButton4Mask : deltaY < 0 ? rfbButton5Mask : deltaX > 0 ? 1 << 5 : deltaX < 0 ? 1 << 6 : 0;
	if (!button)
		return;

	SendMouseInput(ctx, button, x, y);
	SendMouseInput(ctx, 0, x, y);
}

/* The text arrives as UTF-8 (at most length characters) and goes out as Latin-1. */
void SendClipboard(Context *ctx, const char *text, int length)
{
	char *latin1 = malloc(strlen(text) + 1);
	int n = 0;
	for (const unsigned char *p = (const unsigned char *)text; *p && n < length; n++)
	{
		unsigned int c = *p++;
		if (c >= 0xC0)
		{
			int extra = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : 1;
			c &= 0x3F >> extra;
			while (extra-- && (*p & 0xC0) == 0x80)
				c = c << 6 | (*p++ & 0x3F);
		}
		latin1[n] = c <= 0xFF ? (char)c : '?';
	}

	pthread_mutex_lock(&ctx->lock);
	if (ctx->connected && ctx->client)
		SendClientCutText(ctx->client, latin1, n);
	pthread_mutex_unlock(&ctx->lock);
	free(latin1);
}

/* Stops a connect or an update loop in progress: the socket is shut and later waits fail. */
void Cancel(Context *ctx)
{
	ctx->cancelled = 1;
	pthread_mutex_lock(&ctx->lock);
	if (ctx->client && ctx->client->sock != RFB_INVALID_SOCKET)
		shutdown(ctx->client->sock, SHUT_RDWR);
	pthread_mutex_unlock(&ctx->lock);
}

/* Closes the connection and frees the client; the context stays valid so later calls do nothing. */
void Disconnect(Context *ctx)
{
	pthread_mutex_lock(&ctx->lock);
	if (ctx->client)
	{
		free(ctx->client->frameBuffer);
		ctx->client->frameBuffer = NULL;
		rfbClientCleanup(ctx->client);
		ctx->client = NULL;
	}
	free(ctx->username);
	free(ctx->password);
	ctx->username = ctx->password = NULL;
	ctx->display = NULL;
	pthread_mutex_unlock(&ctx->lock);
}

/* An RFB security type number (1 None, 2 VNC, 19 VeNCrypt, 30 Apple Remote Desktop); 0 lets the server choose. */
void SetAuthenticationType(Context *ctx, unsigned int type)
{
	uint32_t schemes[] = { type };
	if (type && ctx->client)
		SetClientAuthSchemes(ctx->client, schemes, 1);
}

/* Puts the preferred RFB encoding first in the list offered to the server. */
void SetPreferredEncoding(Context *ctx, int encoding)
{
	const char *name = encoding == 5 ? "hextile" : encoding == 6 ? "zlib" : encoding == 7 ? "tight" : encoding == 16 ? "zrle" : "raw";
	snprintf(ctx->encodings, sizeof ctx->encodings, "%s copyrect tight zrle hextile zlib raw", name);
	if (ctx->client)
		ctx->client->appData.encodingsString = ctx->encodings;
}

/* Connects through a repeater given as host[:port]; the session's host and port become its destination. */
void SetProxyHostname(Context *ctx, const char *proxy)
{
	if (!ctx->client || !proxy || !*proxy)
		return;

	rfbClient *client = ctx->client;
	char *host = strdup(proxy);
	char *colon = strrchr(host, ':');
	free(client->destHost);
	client->destHost = client->serverHost;
	client->destPort = client->serverPort;
	client->serverPort = 5900;
	if (colon)
	{
		*colon = 0;
		client->serverPort = atoi(colon + 1);
	}
	client->serverHost = host;
}

void SetConnectionMode(Context *ctx, unsigned char mode)
{
	ctx->connectionMode = mode;
}

/* ARD quality 1 (low) to 4 (full) as a JPEG quality level; full is lossless. */
void SetQualityMode(Context *ctx, int quality)
{
	if (!ctx->client)
		return;

	ctx->client->appData.qualityLevel = quality * 2 + 1 > 9 ? 9 : quality * 2 + 1;
	ctx->client->appData.enableJPEG = quality < 4;
}

void SetResolutionQualityMode(Context *ctx, int quality)
{
	ctx->resolutionQuality = quality;
}

void SetOnRegionUpdated(Context *ctx, RegionUpdatedCallback callback)
{
	ctx->onRegionUpdated = callback;
}

void SetOnVncDisplayChange(Context *ctx, DisplayChangeCallback callback)
{
	ctx->onDisplayChange = callback;
}

void SetOnServerCutText(Context *ctx, ServerClipboardCallback callback)
{
	ctx->onServerCutText = callback;
}

/* Apple Remote Desktop's clipboard reaches libvncclient as server cut text too. */
void SetOnServerClipboard(Context *ctx, ServerClipboardCallback callback)
{
	ctx->onServerCutText = callback;
}

void SetOnDisplayInfo(Context *ctx, DisplayInfo2Callback callback)
{
	ctx->onDisplayInfo = callback;
}

void SetOnVerifyCertificateEx(Context *ctx, VerifyCertificateCallbackEx callback)
{
	ctx->onVerifyCertificate = callback;
}

void SetSessionSelectRequestType(Context *ctx, unsigned int type)
{
	ctx->sessionSelectRequestType = type;
}

void SetSessionVisibility(Context *ctx, int visible, const char *message)
{
	ctx->visible = visible;
	free(ctx->visibilityMessage);
	ctx->visibilityMessage = Duplicate(message);
}
