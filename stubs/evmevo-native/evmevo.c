/*
 * Stand-in for the native Evmevo library (the ad service and renderer), not the library itself.
 * It keeps what the SDK hands it, logs each call that changes its state at Debug level and answers
 * plainly: no campaigns (every new channel is reported empty), no GPU renderer, no decoder
 * but libpng, no texture format but RGBA8888 (as DoesSupportRenderFormat answers). Metrics stay
 * in memory; hashed metrics keep libcrypto's hex digest. Messages leave
 * through the callbacks the SDK registered, as JSON {"type","subtype","data"}, or are queued for
 * GetMessages when only the message-event callback was registered (the SDK's simple run loop).
 * EvmevoStandIn_PostMessage and EvmevoStandIn_OpenUri let tests play the ad service's part.
 */
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <openssl/evp.h>
#include <png.h>

typedef void (*message_fn)(void *user, const char *msg);
typedef void (*message_event_fn)(void *user);
typedef void (*log_fn)(void *user, int level, const char *msg);
typedef void (*id_token_fn)(void *user, int id, int token);
typedef void (*progress_fn)(void *user, int id, int token, float fullness);
typedef void (*audit_fn)(void *user, int id, int token, float time_pos, float norm_x, float norm_y, unsigned rgba);
typedef void (*uri_hook_fn)(void *user, int is_post, const char *uri, const char *body);
typedef void (*custom_texture_fn)(void *user, void *texture, int width, int height, void *data, int size);
typedef void (*open_url_fn)(const char *url);

struct callback { void *fn; void *user; };

enum { LOG_DEBUG, LOG_VERBOSE, LOG_WARNING, LOG_ERROR };
enum { FLAG_DISABLE_DIRECT_GPU = 0xC0DE5B02, FLAG_OPEN_URL_HANDLER = 0xC0DE5B30,
       FLAG_CUSTOM_IMAGE_LOADER = 0xC0DE5B10, FLAG_CLASSES_FOR_CUSTOM_LOADER, FLAG_VIDEO_PROGRESS,
       FLAG_MIME_CLASS, FLAG_FILE_EXT,
       FLAG_DISABLE_IDFA_POPUP = 0xC0DE5B20, FLAG_GENERATED_TEXTURES, FLAG_TEXTURE_UPLOADER, FLAG_PLATFORM };
enum { OP_SET, OP_ADD, OP_SUB, OP_AVG, OP_STR, OP_DATE };

#define MAX_ITEMS 64
#define NAME_SIZE 128

struct channel {
    int id, users, token, width, height, delivered, reports_in_view, impressed, format;
    char name[NAME_SIZE];
    unsigned char *pixels;
    void *texture;
};

struct metric {
    char name[NAME_SIZE];
    int system, operation, count;
    double value;
    char *text;
};

struct hook { char schema[NAME_SIZE]; struct callback callback; };

static struct {
    struct callback message, message_event, log, init, info, placement_progress, playback_progress,
        complete, update, impression, audit, custom_texture;
} callbacks;

static int log_level = LOG_DEBUG;
static int custom_image_loader;
static char file_exts[1024]; /* " png jpg " */
static open_url_fn open_url;
static char *queue;
static struct channel channels[MAX_ITEMS];
static struct metric metrics[256];
static int metric_count;
static struct hook hooks[MAX_ITEMS];
static int hook_count;
static int last_channel_id, last_token;
/* EvmevoTextureFormat's values, in order */
static const char *const format_names[] = { "RGBA8888", "DXT1", "RGB565", "ETC1", "PVRTC1", "ETC2_RGB", "ASTC" };

/* ---- messages and logs ---- */

static char *vformat(const char *fmt, va_list args)
{
    va_list copy;
    va_copy(copy, args);
    int size = vsnprintf(NULL, 0, fmt, copy) + 1;
    va_end(copy);
    char *text = malloc(size);
    vsnprintf(text, size, fmt, args);
    return text;
}

static char *format(const char *fmt, ...)
{
    va_list args;
    va_start(args, fmt);
    char *text = vformat(fmt, args);
    va_end(args);
    return text;
}

/* The text as a JSON string literal. */
static char *json_string(const char *text)
{
    char *out = malloc(strlen(text) * 6 + 3), *p = out;
    *p++ = '"';
    for (; *text; text++) {
        unsigned char c = (unsigned char)*text;
        if (c == '"' || c == '\\') { *p++ = '\\'; *p++ = c; }
        else if (c < 0x20) p += sprintf(p, "\\u%04x", c);
        else *p++ = c;
    }
    strcpy(p, "\"");
    return out;
}

/* The number after "key": in a flat JSON object, or 0. */
static double json_number(const char *json, const char *key)
{
    char *quoted = format("\"%s\"", key);
    const char *at = strstr(json, quoted);
    free(quoted);
    at = at ? strchr(at, ':') : NULL;
    return at ? strtod(at + 1, NULL) : 0;
}

static void post(const char *type, const char *subtype, const char *data)
{
    char *quoted = json_string(data);
    char *message = format("{\"type\":\"%s\",\"subtype\":\"%s\",\"data\":%s}", type, subtype, quoted);
    free(quoted);
    if (callbacks.message.fn) {
        ((message_fn)callbacks.message.fn)(callbacks.message.user, message);
    } else if (callbacks.message_event.fn) {
        char *longer = queue ? format("%s,%s", queue, message) : format("%s", message);
        free(queue);
        queue = longer;
        ((message_event_fn)callbacks.message_event.fn)(callbacks.message_event.user);
    }
    free(message);
}

static void log_message(int level, const char *fmt, ...)
{
    static const char *names[] = { "debug", "verbose", "warning", "error" };
    if (level < log_level) return;
    va_list args;
    va_start(args, fmt);
    char *text = vformat(fmt, args);
    va_end(args);
    if (callbacks.log.fn) ((log_fn)callbacks.log.fn)(callbacks.log.user, level, text);
    else post("log", names[level], text);
    free(text);
}

static const char *text_or_null(const char *text) { return text ? text : "(null)"; }

static void post_id_token(struct callback *callback, const char *type, const char *subtype, int id, int token)
{
    if (callback && callback->fn) {
        ((id_token_fn)callback->fn)(callback->user, id, token);
    } else {
        char *data = format("{\"id\":%d,\"token\":%d}", id, token);
        post(type, subtype, data);
        free(data);
    }
}

static void post_info(const char *info)
{
    if (callbacks.info.fn) ((message_fn)callbacks.info.fn)(callbacks.info.user, info);
    else post("texture", "info", info);
}

static void post_impression(int id, int token)
{
    if (callbacks.impression.fn) {
        ((id_token_fn)callbacks.impression.fn)(callbacks.impression.user, id, token);
    } else {
        char *data = format("%d", id);
        post("placement", "impression", data);
        free(data);
    }
}

char *GetMessages(void)
{
    char *messages = format("{\"messages\":[%s]}", queue ? queue : "");
    free(queue);
    queue = NULL;
    return messages;
}

#define REGISTER(function, slot) \
    void function(void *fn, void *user) { callbacks.slot.fn = fn; callbacks.slot.user = user; }
REGISTER(RegisterMessageCallback, message)
REGISTER(RegisterMessageEventCallback, message_event)
REGISTER(RegisterLogCallback, log)
REGISTER(RegisterTextureInitCallback, init)
REGISTER(RegisterTexturePlaybackInfoCallback, info)
REGISTER(RegisterTexturePlacementProgressCallback, placement_progress)
REGISTER(RegisterTexturePlaybackProgressCallback, playback_progress)
REGISTER(RegisterTexturePlaybackCompleteCallback, complete)
REGISTER(RegisterTextureUpdateCallback, update)
REGISTER(RegisterTextureImpressionCallback, impression)
REGISTER(RegisterTextureAuditColorCallback, audit)

/* ---- lifecycle ---- */

void SetLogLevel(int level)
{
    log_level = level;
    log_message(LOG_DEBUG, "SetLogLevel level=%d", level);
}

void Initialize(const char *app_identifier, const char *app_key)
{
    log_message(LOG_DEBUG, "Initialize appIdentifier=%s appKey=%s", text_or_null(app_identifier), text_or_null(app_key));
    post("status", "initialize", "ok");
    post("status", "config", "load");
    post("status", "config", "init");
    post("status", "config", "ready");
}

/* Forgets the session: callbacks, hooks, channels and queued messages; metrics stay. */
void Uninitialize(void)
{
    log_message(LOG_DEBUG, "Uninitialize");
    memset(&callbacks, 0, sizeof callbacks);
    for (int i = 0; i < MAX_ITEMS; i++) free(channels[i].pixels);
    memset(channels, 0, sizeof channels);
    hook_count = 0;
    open_url = NULL;
    custom_image_loader = 0;
    file_exts[0] = 0;
    free(queue);
    queue = NULL;
}

void ApplicationActive(int active) { log_message(LOG_DEBUG, "ApplicationActive active=%d", active); }
void ApplicationQuit(void) { log_message(LOG_DEBUG, "ApplicationQuit"); }
void Sync(void) { log_message(LOG_DEBUG, "Sync"); }

void SetGDPRConsent(int has_consent, const char *tcf2)
{
    log_message(LOG_DEBUG, "SetGDPRConsent hasConsent=%d TCF2ConsentString=%s", has_consent, text_or_null(tcf2));
}

struct video_progress { int channel_id; float total_duration; float current_position; };

void InternalDebugging(void *flag, void *value)
{
    unsigned long selector = (unsigned long)flag;
    switch (selector) {
    case FLAG_OPEN_URL_HANDLER:
        open_url = (open_url_fn)value;
        log_message(LOG_DEBUG, "InternalDebugging OpenUrlHandler set");
        break;
    case FLAG_VIDEO_PROGRESS: {
        struct video_progress *progress = value;
        log_message(LOG_DEBUG, "InternalDebugging SetVideoPlayProgress channel=%d position=%g duration=%g",
                    progress->channel_id, progress->current_position, progress->total_duration);
        break;
    }
    case FLAG_MIME_CLASS:
    case FLAG_FILE_EXT:
    case FLAG_PLATFORM:
        if (selector == FLAG_FILE_EXT && strlen(file_exts) + strlen(value) + 3 < sizeof file_exts) {
            strcat(strcat(strcat(file_exts, file_exts[0] ? "" : " "), (const char *)value), " ");
        }
        log_message(LOG_DEBUG, "InternalDebugging %s=%s", selector == FLAG_MIME_CLASS ? "AddSupportedMimeClass"
                    : selector == FLAG_FILE_EXT ? "AddSupportedFileExt" : "SetRuntimePlatform", (const char *)value);
        break;
    default:
        if (selector == FLAG_CUSTOM_IMAGE_LOADER) custom_image_loader = value != NULL;
        log_message(LOG_DEBUG, "InternalDebugging %s=%ld",
                    selector == FLAG_DISABLE_DIRECT_GPU ? "DisableDirectGpuTextureUpdates"
                    : selector == FLAG_CUSTOM_IMAGE_LOADER ? "UseCustomImageLoader"
                    : selector == FLAG_CLASSES_FOR_CUSTOM_LOADER ? "EnableClassesForCustomLoader"
                    : selector == FLAG_DISABLE_IDFA_POPUP ? "DisableIDFAPopup"
                    : selector == FLAG_GENERATED_TEXTURES ? "UseEvmevoGeneratedTextures"
                    : selector == FLAG_TEXTURE_UPLOADER ? "UseUnityTextureUploader" : "unknown", (long)value);
    }
}

/* ---- URI hooks and ad clicks ---- */

void RegisterUriSchemaHook(const char *schema, void *fn, void *user)
{
    if (hook_count < MAX_ITEMS) {
        snprintf(hooks[hook_count].schema, NAME_SIZE, "%s", schema);
        hooks[hook_count++].callback = (struct callback){ fn, user };
    }
    log_message(LOG_DEBUG, "RegisterUriSchemaHook schema=%s", schema);
}

/* An ad click: the hook of its schema (schemas ignore case) takes the URI, else the open-URL handler. */
void EvmevoStandIn_OpenUri(const char *uri)
{
    size_t schema_length = strcspn(uri, ":");
    for (int i = 0; i < hook_count; i++) {
        if (strlen(hooks[i].schema) == schema_length && strncasecmp(hooks[i].schema, uri, schema_length) == 0) {
            ((uri_hook_fn)hooks[i].callback.fn)(hooks[i].callback.user, 0, uri, "");
            return;
        }
    }
    if (open_url) open_url(uri);
}

/* ---- metrics ---- */

static struct metric *find_metric(const char *name, int system, int create)
{
    for (int i = 0; i < metric_count; i++) {
        if (metrics[i].system == system && strcmp(metrics[i].name, name) == 0) return &metrics[i];
    }
    if (!create || metric_count == 256) return NULL;
    struct metric *metric = &metrics[metric_count++];
    snprintf(metric->name, NAME_SIZE, "%s", name);
    metric->system = system;
    return metric;
}

static float apply_metric(const char *name, int system, double value, int operation)
{
    struct metric *metric = find_metric(name, system, 1);
    if (!metric) return 0;
    switch (operation) {
    case OP_ADD: metric->value += value; break;
    case OP_SUB: metric->value -= value; break;
    case OP_AVG: metric->value = (metric->value * metric->count + value) / (metric->count + 1); break;
    default: metric->value = value;
    }
    metric->count++;
    metric->operation = operation;
    log_message(LOG_DEBUG, "Metric %s=%g", name, metric->value);
    return (float)metric->value;
}

static void set_metric_text(const char *name, int system, const char *text, int operation)
{
    if (operation != OP_STR && operation != OP_DATE) {
        apply_metric(name, system, atof(text), operation);
        return;
    }
    struct metric *metric = find_metric(name, system, 1);
    if (!metric) return;
    free(metric->text);
    metric->text = strdup(text);
    metric->operation = operation;
    log_message(LOG_DEBUG, "Metric %s=%s", name, text);
}

static char *metric_text(const char *name, int system)
{
    struct metric *metric = find_metric(name, system, 0);
    return metric && metric->text ? strdup(metric->text) : NULL;
}

static float metric_value(const char *name, int system)
{
    struct metric *metric = find_metric(name, system, 0);
    return metric ? (float)metric->value : 0;
}

int MetricKeyExists(const char *name) { return find_metric(name, 0, 0) != NULL; }
float MetricSet(const char *name, float value, int operation) { return apply_metric(name, 0, value, operation); }
float SystemMetricSet(const char *name, float value, int operation) { return apply_metric(name, 1, value, operation); }
void MetricSetS(const char *name, const char *value, int operation) { set_metric_text(name, 0, value, operation); }
void SystemMetricSetS(const char *name, const char *value, int operation) { set_metric_text(name, 1, value, operation); }
float MetricGet(const char *name) { return metric_value(name, 0); }
float SystemMetricGet(const char *name) { return metric_value(name, 1); }
char *MetricGetS(const char *name) { return metric_text(name, 0); }
char *SystemMetricGetS(const char *name) { return metric_text(name, 1); }

/* Applies the metric's last operation again with the new value. */
float MetricUpdate(const char *name, float value)
{
    struct metric *metric = find_metric(name, 0, 0);
    return apply_metric(name, 0, value, metric ? metric->operation : OP_SET);
}

/* Keeps the hex digest: algorithm 0 is SHA1, 1 is SHA256. */
void HashedMetricSetS(const char *name, const char *value, int algorithm)
{
    unsigned char digest[EVP_MAX_MD_SIZE];
    unsigned int length = 0;
    char hex[EVP_MAX_MD_SIZE * 2 + 1] = "";
    EVP_Digest(value, strlen(value), digest, &length, algorithm == 0 ? EVP_sha1() : EVP_sha256(), NULL);
    for (unsigned int i = 0; i < length; i++) sprintf(hex + i * 2, "%02x", digest[i]);
    set_metric_text(name, 0, hex, OP_STR);
}

/* ---- channels ---- */

static struct channel *find_channel(int id)
{
    for (int i = 0; i < MAX_ITEMS; i++) {
        if (channels[i].id && channels[i].id == id) return &channels[i];
    }
    return NULL;
}

/* One id per channel name, counted; a new channel is reported empty (there are no campaigns).
 * A channel in a format other than RGBA8888 gets no pixels and no render id. */
int TextureCreateInstance(const char *name, const char *tags, float aspect_ratio, int allows_images, int allows_videos,
                          int allows_interactive, int static_content, int forced_width, int forced_height, int texture_format)
{
    struct channel *free_slot = NULL;
    log_message(LOG_DEBUG, "TextureCreateInstance name=%s tags=%s aspectRatio=%g images=%d videos=%d interactive=%d static=%d forced=%dx%d format=%d",
                name, text_or_null(tags), aspect_ratio, allows_images, allows_videos, allows_interactive, static_content,
                forced_width, forced_height, texture_format);
    for (int i = 0; i < MAX_ITEMS; i++) {
        if (channels[i].id && strcmp(channels[i].name, name) == 0) {
            channels[i].users++;
            return channels[i].id;
        }
        if (!channels[i].id && !free_slot) free_slot = &channels[i];
    }
    if (!free_slot) return 0;
    free_slot->id = ++last_channel_id;
    free_slot->users = 1;
    free_slot->format = texture_format;
    if (texture_format != 0) {
        log_message(LOG_ERROR, "Channel %s: texture format %s is not served, only RGBA8888", name,
                    texture_format > 0 && texture_format < (int)(sizeof format_names / sizeof *format_names) ? format_names[texture_format] : "unknown");
    }
    snprintf(free_slot->name, NAME_SIZE, "%s", name);
    char *data = format("%d", free_slot->id);
    post("placement", "empty", data);
    free(data);
    return free_slot->id;
}

/* True when the last user of the channel lets go. */
int TextureRemoveInstance(int id)
{
    struct channel *channel = find_channel(id);
    log_message(LOG_DEBUG, "TextureRemoveInstance id=%d", id);
    if (!channel || --channel->users > 0) return 0;
    free(channel->pixels);
    memset(channel, 0, sizeof *channel);
    return 1;
}

/* Decodes a PNG into RGBA8888 rows, bottom row first. */
static unsigned char *decode_png(const char *path, int *width, int *height)
{
    png_image image;
    memset(&image, 0, sizeof image);
    image.version = PNG_IMAGE_VERSION;
    if (!png_image_begin_read_from_file(&image, path)) return NULL;
    image.format = PNG_FORMAT_RGBA;
    unsigned char *pixels = malloc(PNG_IMAGE_SIZE(image));
    /* a negative stride puts the bottom row first */
    if (!png_image_finish_read(&image, NULL, pixels, -(png_int_32)PNG_IMAGE_ROW_STRIDE(image), NULL)) {
        free(pixels);
        return NULL;
    }
    *width = image.width;
    *height = image.height;
    return pixels;
}

static int has_extension(const char *path, const char *ext)
{
    const char *dot = strrchr(path, '.');
    return dot && strcasecmp(dot + 1, ext) == 0;
}

void TexturePlayFile(int id, const char *path_with_tags, int loop, int is_fallback)
{
    struct channel *channel = find_channel(id);
    char *path = format("%.*s", (int)strcspn(path_with_tags, "?"), path_with_tags);
    log_message(LOG_DEBUG, "TexturePlayFile id=%d path=%s loop=%d fallback=%d", id, path_with_tags, loop, is_fallback);
    if (channel) {
        int is_image = has_extension(path, "png") || has_extension(path, "jpg") || has_extension(path, "jpeg");
        /* with the custom image loader the engine decodes the PNGs it added */
        int decode = has_extension(path, "png") && !(custom_image_loader && strstr(file_exts, " png "));
        FILE *file = fopen(path, "rb");
        channel->token = ++last_token;
        channel->impressed = channel->reports_in_view = channel->delivered = 0;
        channel->width = channel->height = 0;
        free(channel->pixels);
        channel->pixels = NULL;
        if (file) fclose(file);
        if (file && decode) channel->pixels = decode_png(path, &channel->width, &channel->height);
        if (!file || (decode && !channel->pixels)) {
            log_message(LOG_ERROR, "Cannot play %s", path);
            post_id_token(NULL, "texture", "error", id, channel->token);
        } else {
            char *filename = json_string(path);
            char *info = format("{\"id\":%d,\"token\":%d,\"width\":%d,\"height\":%d,\"aspectRatio\":%g,\"filename\":%s,\"class\":%d,\"hasBuffer\":false}",
                                id, channel->token, channel->width, channel->height,
                                channel->height ? (double)channel->width / channel->height : 1.0, filename, is_image ? 0 : 1);
            post_id_token(&callbacks.init, "texture", "init", id, channel->token);
            post_info(info);
            free(info);
            free(filename);
        }
    }
    free(path);
}

/* Copies the decoded pixels once per playback; false when there is nothing new. */
int TextureUpdateData(int id, void *buffer, int width, int height)
{
    struct channel *channel = find_channel(id);
    if (!channel || !channel->pixels || channel->format || channel->delivered || channel->width != width || channel->height != height) return 0;
    memcpy(buffer, channel->pixels, (size_t)width * height * 4);
    channel->delivered = 1;
    return 1;
}

/* Placement progress at each report; after five reports in a row in view, one impression for the playback. */
void TextureSetVisibilityScore(int id, float visibility, float viewability, float angle)
{
    struct channel *channel = find_channel(id);
    log_message(LOG_DEBUG, "TextureSetVisibilityScore id=%d visibility=%g viewability=%g angle=%g", id, visibility, viewability, angle);
    if (!channel) return;
    channel->reports_in_view = visibility > 0 && viewability > 0 ? channel->reports_in_view + 1 : 0;
    if (callbacks.placement_progress.fn) {
        float fullness = channel->reports_in_view >= 5 ? 1.0f : channel->reports_in_view / 5.0f;
        ((progress_fn)callbacks.placement_progress.fn)(callbacks.placement_progress.user, id, channel->token, fullness);
    }
    if (channel->token && !channel->impressed && channel->reports_in_view >= 5) {
        channel->impressed = 1;
        post_impression(id, channel->token);
    }
    if (channel->pixels && !channel->delivered && callbacks.update.fn) {
        ((id_token_fn)callbacks.update.fn)(callbacks.update.user, id, channel->token);
    }
}

void TextureFillAudioBuffers(int id, float *buffer, int samples, int sample_rate, int channel_count)
{
    log_message(LOG_DEBUG, "TextureFillAudioBuffers id=%d samples=%d sampleRate=%d channels=%d", id, samples, sample_rate, channel_count);
    memset(buffer, 0, sizeof(float) * samples * channel_count);
}

void TextureAuditColorResult(int token, int x, int y, unsigned rgba)
{
    log_message(LOG_DEBUG, "TextureAuditColorResult token=%d x=%d y=%d rgba=%08x", token, x, y, rgba);
}

void TextureResumePlayback(int id) { log_message(LOG_DEBUG, "TextureResumePlayback id=%d", id); }
void TextureResetTags(int id, const char *tags) { log_message(LOG_DEBUG, "TextureResetTags id=%d tags=%s", id, text_or_null(tags)); }
void TextureResync(int id) { log_message(LOG_DEBUG, "TextureResync id=%d", id); }
void TextureSetMaximized(int id) { log_message(LOG_DEBUG, "TextureSetMaximized id=%d", id); }
void Interact(int id, const char *name, int button) { log_message(LOG_DEBUG, "Interact id=%d name=%s button=%d", id, name, button); }

struct vector2 { float x, y; };
void InteractAt(int id, const char *name, struct vector2 position, int button)
{
    log_message(LOG_DEBUG, "Interact id=%d name=%s position=%g,%g button=%d", id, name, position.x, position.y, button);
}

int DoesSupportRenderFormat(const char *format) { return strcmp(format, "RGBA8888") == 0; }
void NativeMemcpy(void *destination, const void *source, int size) { memcpy(destination, source, size); }

/* ---- renderer: none on the GPU; the engine's texture uploader gets the pixels ---- */

void AssignCustomTextureHandler(void *fn, void *user)
{
    callbacks.custom_texture = (struct callback){ fn, user };
    log_message(LOG_DEBUG, "AssignCustomTextureHandler");
}

/* Hands the channel's pixels to the engine's texture uploader; the render id is the channel id. */
static void update_texture(int render_id)
{
    struct channel *channel = find_channel(render_id);
    if (channel && channel->pixels && callbacks.custom_texture.fn) {
        ((custom_texture_fn)callbacks.custom_texture.fn)(callbacks.custom_texture.user, channel->texture,
            channel->width, channel->height, channel->pixels, channel->width * channel->height * 4);
        channel->delivered = 1;
    }
}

void *Evmevo___Texture_NativeRenderer_GetUpdaterCallback(void) { return callbacks.custom_texture.fn ? (void *)update_texture : NULL; }
void *Evmevo___Texture_NativeRenderer_GetCreatorCallback(void) { return NULL; }
void *Evmevo___Texture_NativeRenderer_GetDestroyerCallback(void) { return NULL; }
int Evmevo___Texture_NativeRenderer_CanGenerateNativeTexture(const char *format, void *user) { return 0; }
int Evmevo___Texture_NativeRenderer_CreateNative_PrepareTextureCreationParams(int id, int width, int height) { return 0; }
void *Evmevo___Texture_NativeRenderer_CreateNative_GetNativeResource(int index) { return NULL; }
int Evmevo___Texture_NativeRenderer_CreateNative_PrepareTextureDeletionParams(void *texture) { return 0; }
int EvmevoTestUnityIosMetalTextureSizeBug(void *texture, int width, int height) { return 1; }

/* A render id when the uploader can take this texture's pixels, else 0. */
int TextureNativeRendererGetRenderID(int id, void *texture, int width, int height, void *tiling, int tiling_size)
{
    struct channel *channel = find_channel(id);
    if (!callbacks.custom_texture.fn || !channel || !channel->pixels || channel->format || channel->width != width || channel->height != height) return 0;
    channel->texture = texture;
    return id;
}

/* ---- the ad service's part, for tests ---- */

/* Posts a message as the ad service would, through the callback registered for it. */
void EvmevoStandIn_PostMessage(const char *type, const char *subtype, const char *data)
{
    int id = (int)json_number(data, "id"), token = (int)json_number(data, "token");
    if (strcmp(type, "texture") == 0 && strcmp(subtype, "init") == 0) {
        post_id_token(&callbacks.init, type, subtype, id, token);
    } else if (strcmp(type, "texture") == 0 && strcmp(subtype, "info") == 0) {
        post_info(data);
    } else if (strcmp(type, "texture") == 0 && strcmp(subtype, "complete") == 0) {
        post_id_token(&callbacks.complete, type, subtype, id, token);
    } else if (strcmp(type, "texture") == 0 && strcmp(subtype, "audit") == 0) {
        if (callbacks.audit.fn) {
            ((audit_fn)callbacks.audit.fn)(callbacks.audit.user, id, token, (float)json_number(data, "timePos"),
                (float)json_number(data, "normX"), (float)json_number(data, "normY"), (unsigned)json_number(data, "rgba"));
        }
    } else if (strcmp(type, "placement") == 0 && strcmp(subtype, "impression") == 0) {
        struct channel *channel = find_channel(atoi(data));
        post_impression(atoi(data), channel ? channel->token : 0);
    } else {
        post(type, subtype, data);
    }
}
