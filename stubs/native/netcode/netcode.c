/* Stand-in for the native netcode library ("netcode-io") that NetLib/src/NetCode/IO/Native.cs
 * declares, written from its C# callers. It keeps client and server connection states
 * (request -> challenge -> response -> keep-alive -> connected), time-outs, keep-alives and
 * disconnect packets, loopback clients, and per-client packet queues. Connect tokens are made by
 * netcode_generate_connect_token and carry a keyed MAC (SipHash-2-4 under both halves of the
 * 32-byte private key): the server refuses a token made with another key, for another protocol
 * id or server address, or past its expiry (wall clock). Packets are not encrypted. Datagrams go
 * out and in only through the config's send/receive overrides (NetLib moves them with the relay
 * stand-in "next"); with overrides off nothing is sent. Allocator and callback fields of the
 * configs other than the loopback and override ones are ignored. */
#include <stdarg.h>
#include <pthread.h>
#include <time.h>
#include "address.h"

#define EXPORT __attribute__((visibility("default")))
#define NETCODE_OK 1
#define NETCODE_ERROR 0
#define KEY_BYTES 32
#define TOKEN_BYTES 2048
#define USER_DATA_BYTES 256
#define MAX_ADDRESSES 32
#define MAC_BYTES 16
#define SEND_INTERVAL 0.1
#define NUM_DISCONNECT_PACKETS 10
#define QUEUE_SIZE 1024
#define MAX_PACKET_BYTES 65536
#define PAYLOAD_HEADER 9

/* Token: public part, then the private part the client hands to the server in its request. */
#define TOKEN_MAGIC "KQTOKEN1"
enum { T_PROTOCOL = 8, T_CREATE = 16, T_EXPIRE = 24, T_TIMEOUT = 32, T_NUM = 36, T_ADDRESSES = 40,
       T_PRIVATE = T_ADDRESSES + MAX_ADDRESSES * ADDRESS_BYTES };
enum { P_CLIENT_ID = 0, P_TIMEOUT = 8, P_NUM = 12, P_ADDRESSES = 16,
       P_USER_DATA = P_ADDRESSES + MAX_ADDRESSES * ADDRESS_BYTES, P_MAC = P_USER_DATA + USER_DATA_BYTES,
       PRIVATE_BYTES = P_MAC + MAC_BYTES };
/* Request: type, protocol id, expire timestamp, private part. */
#define REQUEST_BYTES (1 + 16 + PRIVATE_BYTES)
/* Challenge/response: type, challenge sequence, client id, timeout, user data, MAC. */
#define CHALLENGE_BYTES (8 + 8 + 4 + USER_DATA_BYTES)
#define CHALLENGE_PACKET_BYTES (1 + CHALLENGE_BYTES + MAC_BYTES)
#define KEEP_ALIVE_BYTES 9

enum { STATE_TOKEN_EXPIRED = -6, STATE_INVALID_TOKEN = -5, STATE_CONNECTION_TIMED_OUT = -4,
       STATE_RESPONSE_TIMED_OUT = -3, STATE_REQUEST_TIMED_OUT = -2, STATE_DENIED = -1,
       STATE_DISCONNECTED = 0, STATE_SENDING_REQUEST = 1, STATE_SENDING_RESPONSE = 2, STATE_CONNECTED = 3 };
enum { PACKET_REQUEST, PACKET_DENIED, PACKET_CHALLENGE, PACKET_RESPONSE, PACKET_KEEP_ALIVE,
       PACKET_PAYLOAD, PACKET_DISCONNECT };

typedef void (*send_loopback_fn)(void *ctx, int client_index, uint8_t *data, int bytes, uint64_t seq);
typedef void (*send_override_fn)(void *ctx, void *address, uint8_t *data, int bytes);
typedef int (*receive_override_fn)(void *ctx, void *address, uint8_t *data, int bytes);

struct netcode_server_config {
    uint64_t protocol_id;
    uint8_t private_key[KEY_BYTES];
    void *allocator_context, *allocate_function, *free_function, *network_simulator;
    void *callback_context;
    void *connect_disconnect_callback;
    send_loopback_fn send_loopback_packet_callback;
    int override_send_and_receive;
    send_override_fn send_packet_override;
    receive_override_fn receive_packet_override;
};

struct netcode_client_config {
    void *allocator_context, *allocate_function, *free_function, *network_simulator;
    void *callback_context;
    void *state_change_callback;
    send_loopback_fn send_loopback_packet_callback;
    int override_send_and_receive;
    send_override_fn send_packet_override;
    receive_override_fn receive_packet_override;
};

typedef struct { uint8_t *data; int bytes; uint64_t seq; } queued_t;
typedef struct { queued_t entries[QUEUE_SIZE]; int head, count; } queue_t;

typedef struct {
    int connected, loopback, timeout;
    uint64_t client_id, send_seq;
    address_t address;
    double last_recv, last_send;
    uint8_t user_data[USER_DATA_BYTES];
    queue_t queue;
} slot_t;

typedef struct netcode_server_t {
    struct netcode_server_config config;
    address_t address;
    double time;
    int running, max_clients;
    uint64_t challenge_seq;
    slot_t *slots;
    pthread_mutex_t mutex;
} netcode_server_t;

typedef struct netcode_client_t {
    struct netcode_client_config config;
    int state, loopback, client_index, max_clients, timeout;
    double time, connect_start, expire_seconds, last_recv, last_send;
    uint64_t send_seq;
    address_t server_address;
    uint8_t request[REQUEST_BYTES];
    uint8_t response[CHALLENGE_PACKET_BYTES];
    queue_t queue;
    pthread_mutex_t mutex;
} netcode_client_t;

/* ---- logging ---- */

static int log_level = 0;
static void (*printf_function)(const char *) = NULL;

static void log_msg(int level, const char *fmt, ...)
{
    char buf[512];
    va_list args;
    if (level > log_level) return;
    va_start(args, fmt);
    vsnprintf(buf, sizeof(buf), fmt, args);
    va_end(args);
    if (printf_function) printf_function(buf); else fputs(buf, stdout);
}

EXPORT int netcode_init(void) { return NETCODE_OK; }
EXPORT void netcode_term(void) {}
EXPORT void netcode_log_level(int level) { log_level = level; }
EXPORT void netcode_set_printf_function(void (*fn)(const char *)) { printf_function = fn; }

/* ---- bytes, MAC ---- */

static void wr32(uint8_t *p, uint32_t v) { for (int i = 0; i < 4; i++) p[i] = (uint8_t)(v >> (8 * i)); }
static void wr64(uint8_t *p, uint64_t v) { for (int i = 0; i < 8; i++) p[i] = (uint8_t)(v >> (8 * i)); }
static uint32_t rd32(const uint8_t *p) { uint32_t v = 0; for (int i = 0; i < 4; i++) v |= (uint32_t)p[i] << (8 * i); return v; }
static uint64_t rd64(const uint8_t *p) { uint64_t v = 0; for (int i = 0; i < 8; i++) v |= (uint64_t)p[i] << (8 * i); return v; }

#define ROTL(x, b) (((x) << (b)) | ((x) >> (64 - (b))))
#define SIPROUND do { v0 += v1; v1 = ROTL(v1, 13); v1 ^= v0; v0 = ROTL(v0, 32); \
    v2 += v3; v3 = ROTL(v3, 16); v3 ^= v2; v0 += v3; v3 = ROTL(v3, 21); v3 ^= v0; \
    v2 += v1; v1 = ROTL(v1, 17); v1 ^= v2; v2 = ROTL(v2, 32); } while (0)

static uint64_t siphash24(const uint8_t key[16], const uint8_t *m, size_t n)
{
    uint64_t k0 = rd64(key), k1 = rd64(key + 8);
    uint64_t v0 = 0x736f6d6570736575ULL ^ k0, v1 = 0x646f72616e646f6dULL ^ k1;
    uint64_t v2 = 0x6c7967656e657261ULL ^ k0, v3 = 0x7465646279746573ULL ^ k1;
    uint64_t b = (uint64_t)n << 56;
    size_t i = 0;
    for (; i + 8 <= n; i += 8) { uint64_t w = rd64(m + i); v3 ^= w; SIPROUND; SIPROUND; v0 ^= w; }
    for (size_t j = 0; i + j < n; j++) b |= (uint64_t)m[i + j] << (8 * j);
    v3 ^= b; SIPROUND; SIPROUND; v0 ^= b;
    v2 ^= 0xff; SIPROUND; SIPROUND; SIPROUND; SIPROUND;
    return v0 ^ v1 ^ v2 ^ v3;
}

static void mac(const uint8_t key[KEY_BYTES], const uint8_t *m, size_t n, uint8_t out[MAC_BYTES])
{
    wr64(out, siphash24(key, m, n));
    wr64(out + 8, siphash24(key + 16, m, n));
}

/* MAC of a token: protocol id, expire timestamp and the private part up to its MAC. */
static void token_mac(const uint8_t *key, uint64_t protocol_id, uint64_t expire, const uint8_t *priv, uint8_t *out)
{
    uint8_t buf[16 + P_MAC];
    wr64(buf, protocol_id);
    wr64(buf + 8, expire);
    memcpy(buf + 16, priv, P_MAC);
    mac(key, buf, sizeof(buf), out);
}

/* MAC of a challenge, bound to the address it was sent to. */
static void challenge_mac(const uint8_t *key, const uint8_t *challenge, const address_t *to, uint8_t *out)
{
    uint8_t buf[CHALLENGE_BYTES + ADDRESS_BYTES];
    memcpy(buf, challenge, CHALLENGE_BYTES);
    address_write(buf + CHALLENGE_BYTES, to);
    mac(key, buf, sizeof(buf), out);
}

EXPORT int netcode_generate_connect_token(int num_addresses, const char **public_addresses,
    const char **internal_addresses, int expire_seconds, int timeout_seconds, uint64_t client_id,
    uint64_t protocol_id, const uint8_t *private_key, const uint8_t *user_data, uint8_t *token)
{
    address_t a;
    uint8_t *priv = token + T_PRIVATE;
    uint64_t now = (uint64_t)time(NULL), expire = now + (int64_t)expire_seconds;
    if (num_addresses < 1 || num_addresses > MAX_ADDRESSES || !public_addresses || !internal_addresses
        || !private_key || !token) return NETCODE_ERROR;
    memset(token, 0, TOKEN_BYTES);
    memcpy(token, TOKEN_MAGIC, 8);
    wr64(token + T_PROTOCOL, protocol_id);
    wr64(token + T_CREATE, now);
    wr64(token + T_EXPIRE, expire);
    wr32(token + T_TIMEOUT, (uint32_t)timeout_seconds);
    wr32(token + T_NUM, (uint32_t)num_addresses);
    wr64(priv + P_CLIENT_ID, client_id);
    wr32(priv + P_TIMEOUT, (uint32_t)timeout_seconds);
    wr32(priv + P_NUM, (uint32_t)num_addresses);
    for (int i = 0; i < num_addresses; i++) {
        if (!address_parse(&a, public_addresses[i])) return NETCODE_ERROR;
        address_write(token + T_ADDRESSES + i * ADDRESS_BYTES, &a);
        if (!address_parse(&a, internal_addresses[i])) return NETCODE_ERROR;
        address_write(priv + P_ADDRESSES + i * ADDRESS_BYTES, &a);
    }
    if (user_data) memcpy(priv + P_USER_DATA, user_data, USER_DATA_BYTES);
    token_mac(private_key, protocol_id, expire, priv, priv + P_MAC);
    return NETCODE_OK;
}

/* ---- packet queues (guarded by the owner's mutex) ---- */

static void queue_push(queue_t *q, const uint8_t *data, int bytes, uint64_t seq)
{
    uint8_t *copy;
    if (q->count == QUEUE_SIZE || bytes <= 0 || !(copy = malloc(bytes))) return;
    memcpy(copy, data, bytes);
    queued_t *e = &q->entries[(q->head + q->count++) % QUEUE_SIZE];
    e->data = copy; e->bytes = bytes; e->seq = seq;
}

static uint8_t *queue_pop(queue_t *q, int *bytes, uint64_t *seq)
{
    if (q->count == 0) return NULL;
    queued_t *e = &q->entries[q->head];
    q->head = (q->head + 1) % QUEUE_SIZE;
    q->count--;
    if (bytes) *bytes = e->bytes;
    if (seq) *seq = e->seq;
    return e->data;
}

static void queue_clear(queue_t *q)
{
    uint8_t *p;
    while ((p = queue_pop(q, NULL, NULL))) free(p);
}

/* ---- server ---- */

EXPORT void netcode_default_server_config(struct netcode_server_config *config)
{
    if (config) memset(config, 0, sizeof(*config));
}

EXPORT netcode_server_t *netcode_server_create(const char *address, const struct netcode_server_config *config, double time)
{
    netcode_server_t *s;
    if (!config) return NULL;
    if (!(s = calloc(1, sizeof(*s)))) return NULL;
    if (!address_parse(&s->address, address)) {
        log_msg(1, "error: failed to parse server address '%s'\n", address ? address : "");
        free(s);
        return NULL;
    }
    s->config = *config;
    s->time = time;
    pthread_mutex_init(&s->mutex, NULL);
    return s;
}

static void server_send(netcode_server_t *s, address_t *to, uint8_t *data, int bytes)
{
    if (s->config.override_send_and_receive && s->config.send_packet_override)
        s->config.send_packet_override(s->config.callback_context, to, data, bytes);
}

static void server_send_keep_alive(netcode_server_t *s, int index)
{
    uint8_t p[KEEP_ALIVE_BYTES] = { PACKET_KEEP_ALIVE };
    wr32(p + 1, (uint32_t)index);
    wr32(p + 5, (uint32_t)s->max_clients);
    server_send(s, &s->slots[index].address, p, sizeof(p));
    s->slots[index].last_send = s->time;
}

static void server_disconnect_slot(netcode_server_t *s, int index, int send_packets)
{
    slot_t *slot = &s->slots[index];
    uint8_t p[1] = { PACKET_DISCONNECT };
    if (send_packets && !slot->loopback)
        for (int i = 0; i < NUM_DISCONNECT_PACKETS; i++) server_send(s, &slot->address, p, 1);
    log_msg(2, "server: client %d disconnected\n", index);
    pthread_mutex_lock(&s->mutex);
    queue_clear(&slot->queue);
    slot->connected = slot->loopback = 0;
    memset(&slot->address, 0, sizeof(slot->address));
    pthread_mutex_unlock(&s->mutex);
}

static int server_find_address(netcode_server_t *s, const address_t *a)
{
    for (int i = 0; i < s->max_clients; i++)
        if (s->slots[i].connected && !s->slots[i].loopback && address_equal(&s->slots[i].address, a)) return i;
    return -1;
}

static int server_find_free(netcode_server_t *s)
{
    for (int i = 0; i < s->max_clients; i++)
        if (!s->slots[i].connected) return i;
    return -1;
}

static void server_deny(netcode_server_t *s, address_t *to)
{
    uint8_t p[1] = { PACKET_DENIED };
    server_send(s, to, p, 1);
}

/* body: protocol id, expire timestamp, private token part. */
static void server_process_request(netcode_server_t *s, address_t *from, const uint8_t *body)
{
    const uint8_t *priv = body + 16;
    uint8_t check[MAC_BYTES], p[CHALLENGE_PACKET_BYTES];
    address_t a;
    int num = (int)rd32(priv + P_NUM), listed = 0;
    uint64_t expire = rd64(body + 8);
    if (rd64(body) != s->config.protocol_id) { log_msg(2, "server: request with wrong protocol id ignored\n"); return; }
    token_mac(s->config.private_key, rd64(body), expire, priv, check);
    if (memcmp(check, priv + P_MAC, MAC_BYTES) != 0) { log_msg(2, "server: connect token refused (not made with this key)\n"); return; }
    if (expire <= (uint64_t)time(NULL)) { log_msg(2, "server: connect token refused (expired)\n"); return; }
    for (int i = 0; i < num && i < MAX_ADDRESSES; i++) {
        address_read(&a, priv + P_ADDRESSES + i * ADDRESS_BYTES);
        listed |= address_equal(&a, &s->address);
    }
    if (!listed) { log_msg(2, "server: connect token refused (server address not listed)\n"); return; }
    if (server_find_free(s) < 0) { server_deny(s, from); return; }
    p[0] = PACKET_CHALLENGE;
    wr64(p + 1, s->challenge_seq++);
    memcpy(p + 9, priv + P_CLIENT_ID, 8);
    memcpy(p + 17, priv + P_TIMEOUT, 4);
    memcpy(p + 21, priv + P_USER_DATA, USER_DATA_BYTES);
    challenge_mac(s->config.private_key, p + 1, from, p + 1 + CHALLENGE_BYTES);
    server_send(s, from, p, sizeof(p));
}

static void server_process_response(netcode_server_t *s, address_t *from, const uint8_t *body, int index)
{
    uint8_t check[MAC_BYTES];
    challenge_mac(s->config.private_key, body, from, check);
    if (memcmp(check, body + CHALLENGE_BYTES, MAC_BYTES) != 0) return;
    if (index < 0 && (index = server_find_free(s)) < 0) { server_deny(s, from); return; }
    slot_t *slot = &s->slots[index];
    if (!slot->connected) {
        slot->client_id = rd64(body + 8);
        slot->timeout = (int)rd32(body + 16);
        memcpy(slot->user_data, body + 20, USER_DATA_BYTES);
        slot->address = *from;
        slot->send_seq = 0;
        slot->last_recv = s->time;
        pthread_mutex_lock(&s->mutex);
        slot->connected = 1;
        pthread_mutex_unlock(&s->mutex);
        log_msg(2, "server: client %d connected\n", index);
    }
    server_send_keep_alive(s, index);
}

EXPORT void netcode_server_process_packet(netcode_server_t *s, void *from_, uint8_t *p, int bytes)
{
    address_t from;
    int index;
    if (!s || !s->running || !from_ || !p || bytes < 1) return;
    from = *(address_t *)from_;
    index = server_find_address(s, &from);
    if (index >= 0 && p[0] != PACKET_REQUEST) s->slots[index].last_recv = s->time;
    switch (p[0]) {
    case PACKET_REQUEST:
        if (index < 0 && bytes == REQUEST_BYTES) server_process_request(s, &from, p + 1);
        break;
    case PACKET_RESPONSE:
        if (bytes == CHALLENGE_PACKET_BYTES) server_process_response(s, &from, p + 1, index);
        break;
    case PACKET_PAYLOAD:
        if (index >= 0 && bytes > PAYLOAD_HEADER) {
            pthread_mutex_lock(&s->mutex);
            queue_push(&s->slots[index].queue, p + PAYLOAD_HEADER, bytes - PAYLOAD_HEADER, rd64(p + 1));
            pthread_mutex_unlock(&s->mutex);
        }
        break;
    case PACKET_DISCONNECT:
        if (index >= 0) server_disconnect_slot(s, index, 0);
        break;
    }
}

EXPORT void netcode_server_stop(netcode_server_t *s)
{
    if (!s || !s->running) return;
    for (int i = 0; i < s->max_clients; i++)
        if (s->slots[i].connected) server_disconnect_slot(s, i, 1);
    pthread_mutex_lock(&s->mutex);
    free(s->slots);
    s->slots = NULL;
    s->max_clients = 0;
    s->running = 0;
    pthread_mutex_unlock(&s->mutex);
}

EXPORT void netcode_server_start(netcode_server_t *s, int max_clients)
{
    if (!s || max_clients < 1) return;
    netcode_server_stop(s);
    if (!(s->slots = calloc(max_clients, sizeof(slot_t)))) return;
    s->max_clients = max_clients;
    s->running = 1;
}

EXPORT void netcode_server_destroy(netcode_server_t *s)
{
    if (!s) return;
    netcode_server_stop(s);
    pthread_mutex_destroy(&s->mutex);
    free(s);
}

EXPORT void netcode_server_update(netcode_server_t *s, double time)
{
    uint8_t buf[MAX_PACKET_BYTES];
    address_t from;
    int bytes;
    if (!s) return;
    s->time = time;
    if (!s->running) return;
    if (s->config.override_send_and_receive && s->config.receive_packet_override)
        while ((bytes = s->config.receive_packet_override(s->config.callback_context, &from, buf, sizeof(buf))) > 0)
            netcode_server_process_packet(s, &from, buf, bytes);
    for (int i = 0; i < s->max_clients; i++) {
        slot_t *slot = &s->slots[i];
        if (!slot->connected || slot->loopback) continue;
        if (slot->timeout > 0 && time - slot->last_recv >= slot->timeout) {
            log_msg(2, "server: client %d timed out\n", i);
            server_disconnect_slot(s, i, 0);
        } else if (time - slot->last_send >= SEND_INTERVAL) {
            server_send_keep_alive(s, i);
        }
    }
}

static slot_t *server_slot(netcode_server_t *s, int index)
{
    return (s && index >= 0 && index < s->max_clients) ? &s->slots[index] : NULL;
}

EXPORT void netcode_server_send_packet(netcode_server_t *s, int index, uint8_t *data, int bytes)
{
    uint8_t p[MAX_PACKET_BYTES];
    slot_t *slot = server_slot(s, index);
    if (!slot || !slot->connected || !data || bytes <= 0 || bytes > MAX_PACKET_BYTES - PAYLOAD_HEADER) return;
    if (slot->loopback) {
        if (s->config.send_loopback_packet_callback)
            s->config.send_loopback_packet_callback(s->config.callback_context, index, data, bytes, slot->send_seq++);
        return;
    }
    p[0] = PACKET_PAYLOAD;
    wr64(p + 1, slot->send_seq++);
    memcpy(p + PAYLOAD_HEADER, data, bytes);
    server_send(s, &slot->address, p, bytes + PAYLOAD_HEADER);
    slot->last_send = s->time;
}

EXPORT uint8_t *netcode_server_receive_packet(netcode_server_t *s, int index, int *bytes, uint64_t *seq)
{
    uint8_t *p = NULL;
    if (!s) return NULL;
    pthread_mutex_lock(&s->mutex);
    slot_t *slot = server_slot(s, index);
    if (slot && slot->connected) p = queue_pop(&slot->queue, bytes, seq);
    pthread_mutex_unlock(&s->mutex);
    return p;
}

EXPORT void netcode_server_free_packet(netcode_server_t *s, void *packet) { (void)s; free(packet); }

EXPORT void netcode_server_disconnect_client(netcode_server_t *s, int index)
{
    slot_t *slot = server_slot(s, index);
    if (slot && slot->connected) server_disconnect_slot(s, index, 1);
}

EXPORT int netcode_server_client_connected(netcode_server_t *s, int index)
{
    slot_t *slot = server_slot(s, index);
    return slot && slot->connected ? 1 : 0;
}

EXPORT void *netcode_server_client_address(netcode_server_t *s, int index)
{
    slot_t *slot = server_slot(s, index);
    return slot ? &slot->address : NULL;
}

EXPORT uint8_t *netcode_server_client_user_data(netcode_server_t *s, int index)
{
    slot_t *slot = server_slot(s, index);
    return slot ? slot->user_data : NULL;
}

EXPORT void netcode_server_connect_loopback_client(netcode_server_t *s, int index, uint64_t client_id, const uint8_t *user_data)
{
    slot_t *slot = server_slot(s, index);
    if (!slot || slot->connected) return;
    slot->client_id = client_id;
    slot->send_seq = 0;
    if (user_data) memcpy(slot->user_data, user_data, USER_DATA_BYTES);
    else memset(slot->user_data, 0, USER_DATA_BYTES);
    pthread_mutex_lock(&s->mutex);
    slot->loopback = slot->connected = 1;
    pthread_mutex_unlock(&s->mutex);
}

EXPORT void netcode_server_disconnect_loopback_client(netcode_server_t *s, int index)
{
    slot_t *slot = server_slot(s, index);
    if (slot && slot->connected && slot->loopback) server_disconnect_slot(s, index, 0);
}

/* Called from the loopback client's thread. */
EXPORT void netcode_server_process_loopback_packet(netcode_server_t *s, int index, uint8_t *data, int bytes, uint64_t seq)
{
    if (!s || !data) return;
    pthread_mutex_lock(&s->mutex);
    slot_t *slot = server_slot(s, index);
    if (slot && slot->connected && slot->loopback) queue_push(&slot->queue, data, bytes, seq);
    pthread_mutex_unlock(&s->mutex);
}

/* ---- client ---- */

EXPORT void netcode_default_client_config(struct netcode_client_config *config)
{
    if (config) memset(config, 0, sizeof(*config));
}

EXPORT netcode_client_t *netcode_client_create(const char *address, const struct netcode_client_config *config, double time)
{
    netcode_client_t *c;
    (void)address; /* the bind address belongs to the socket layer (next) */
    if (!config || !(c = calloc(1, sizeof(*c)))) return NULL;
    c->config = *config;
    c->time = time;
    pthread_mutex_init(&c->mutex, NULL);
    return c;
}

static void client_set_state(netcode_client_t *c, int state)
{
    log_msg(2, "client: state %d -> %d\n", c->state, state);
    pthread_mutex_lock(&c->mutex);
    c->state = state;
    if (state <= STATE_DISCONNECTED) { queue_clear(&c->queue); c->loopback = 0; }
    pthread_mutex_unlock(&c->mutex);
}

static void client_send(netcode_client_t *c, uint8_t *data, int bytes)
{
    if (c->config.override_send_and_receive && c->config.send_packet_override)
        c->config.send_packet_override(c->config.callback_context, &c->server_address, data, bytes);
    c->last_send = c->time;
}

EXPORT void netcode_client_disconnect(netcode_client_t *c)
{
    uint8_t p[1] = { PACKET_DISCONNECT };
    if (!c || c->state <= STATE_DISCONNECTED) return;
    if (c->state == STATE_CONNECTED && !c->loopback)
        for (int i = 0; i < NUM_DISCONNECT_PACKETS; i++) client_send(c, p, 1);
    client_set_state(c, STATE_DISCONNECTED);
}

EXPORT void netcode_client_connect(netcode_client_t *c, const uint8_t *token)
{
    if (!c) return;
    netcode_client_disconnect(c);
    int num = token ? (int)rd32(token + T_NUM) : 0;
    if (!token || memcmp(token, TOKEN_MAGIC, 8) != 0 || num < 1 || num > MAX_ADDRESSES) {
        client_set_state(c, STATE_INVALID_TOKEN);
        return;
    }
    address_read(&c->server_address, token + T_ADDRESSES);
    c->timeout = (int)rd32(token + T_TIMEOUT);
    c->expire_seconds = (double)(int64_t)(rd64(token + T_EXPIRE) - rd64(token + T_CREATE));
    c->request[0] = PACKET_REQUEST;
    memcpy(c->request + 1, token + T_PROTOCOL, 8);
    memcpy(c->request + 9, token + T_EXPIRE, 8);
    memcpy(c->request + 17, token + T_PRIVATE, PRIVATE_BYTES);
    c->connect_start = c->last_recv = c->time;
    c->last_send = c->time - SEND_INTERVAL;
    c->send_seq = 0;
    client_set_state(c, STATE_SENDING_REQUEST);
}

EXPORT void netcode_client_connect_loopback(netcode_client_t *c, int client_index, int max_clients)
{
    if (!c) return;
    netcode_client_disconnect(c);
    c->client_index = client_index;
    c->max_clients = max_clients;
    c->send_seq = 0;
    c->loopback = 1;
    client_set_state(c, STATE_CONNECTED);
}

EXPORT void netcode_client_disconnect_loopback(netcode_client_t *c)
{
    if (c && c->loopback) client_set_state(c, STATE_DISCONNECTED);
}

EXPORT void netcode_client_process_packet(netcode_client_t *c, void *from, uint8_t *p, int bytes)
{
    if (!c || c->loopback || !p || bytes < 1) return;
    if (from && !address_equal((address_t *)from, &c->server_address)) return;
    switch (p[0]) {
    case PACKET_DENIED:
        if (c->state == STATE_SENDING_REQUEST || c->state == STATE_SENDING_RESPONSE) client_set_state(c, STATE_DENIED);
        break;
    case PACKET_CHALLENGE:
        if (c->state == STATE_SENDING_REQUEST && bytes == CHALLENGE_PACKET_BYTES) {
            memcpy(c->response, p, bytes);
            c->response[0] = PACKET_RESPONSE;
            c->last_recv = c->time;
            c->last_send = c->time - SEND_INTERVAL;
            client_set_state(c, STATE_SENDING_RESPONSE);
        }
        break;
    case PACKET_KEEP_ALIVE:
        if (bytes == KEEP_ALIVE_BYTES && c->state == STATE_SENDING_RESPONSE) {
            c->client_index = (int)rd32(p + 1);
            c->max_clients = (int)rd32(p + 5);
            client_set_state(c, STATE_CONNECTED);
        }
        if (c->state == STATE_CONNECTED) c->last_recv = c->time;
        break;
    case PACKET_PAYLOAD:
        if (c->state == STATE_CONNECTED && bytes > PAYLOAD_HEADER) {
            c->last_recv = c->time;
            pthread_mutex_lock(&c->mutex);
            queue_push(&c->queue, p + PAYLOAD_HEADER, bytes - PAYLOAD_HEADER, rd64(p + 1));
            pthread_mutex_unlock(&c->mutex);
        }
        break;
    case PACKET_DISCONNECT:
        if (c->state == STATE_CONNECTED) client_set_state(c, STATE_DISCONNECTED);
        break;
    }
}

EXPORT void netcode_client_update(netcode_client_t *c, double time)
{
    uint8_t buf[MAX_PACKET_BYTES];
    address_t from;
    int bytes;
    if (!c) return;
    c->time = time;
    if (c->loopback) return;
    if (c->config.override_send_and_receive && c->config.receive_packet_override)
        while ((bytes = c->config.receive_packet_override(c->config.callback_context, &from, buf, sizeof(buf))) > 0)
            netcode_client_process_packet(c, &from, buf, bytes);
    int timed_out = c->timeout > 0 && time - c->last_recv >= c->timeout;
    int due = time - c->last_send >= SEND_INTERVAL;
    switch (c->state) {
    case STATE_SENDING_REQUEST:
        if (time - c->connect_start >= c->expire_seconds) client_set_state(c, STATE_TOKEN_EXPIRED);
        else if (timed_out) client_set_state(c, STATE_REQUEST_TIMED_OUT);
        else if (due) client_send(c, c->request, REQUEST_BYTES);
        break;
    case STATE_SENDING_RESPONSE:
        if (timed_out) client_set_state(c, STATE_RESPONSE_TIMED_OUT);
        else if (due) client_send(c, c->response, CHALLENGE_PACKET_BYTES);
        break;
    case STATE_CONNECTED:
        if (timed_out) client_set_state(c, STATE_CONNECTION_TIMED_OUT);
        else if (due) {
            uint8_t p[KEEP_ALIVE_BYTES] = { PACKET_KEEP_ALIVE };
            wr32(p + 1, (uint32_t)c->client_index);
            wr32(p + 5, (uint32_t)c->max_clients);
            client_send(c, p, sizeof(p));
        }
        break;
    }
}

EXPORT int netcode_client_state(netcode_client_t *c) { return c ? c->state : STATE_DISCONNECTED; }

EXPORT void *netcode_client_server_address(netcode_client_t *c) { return c ? &c->server_address : NULL; }

EXPORT void netcode_client_send_packet(netcode_client_t *c, uint8_t *data, int bytes)
{
    uint8_t p[MAX_PACKET_BYTES];
    if (!c || c->state != STATE_CONNECTED || !data || bytes <= 0 || bytes > MAX_PACKET_BYTES - PAYLOAD_HEADER) return;
    if (c->loopback) {
        if (c->config.send_loopback_packet_callback)
            c->config.send_loopback_packet_callback(c->config.callback_context, c->client_index, data, bytes, c->send_seq++);
        return;
    }
    p[0] = PACKET_PAYLOAD;
    wr64(p + 1, c->send_seq++);
    memcpy(p + PAYLOAD_HEADER, data, bytes);
    client_send(c, p, bytes + PAYLOAD_HEADER);
}

EXPORT uint8_t *netcode_client_receive_packet(netcode_client_t *c, int *bytes, uint64_t *seq)
{
    uint8_t *p;
    if (!c) return NULL;
    pthread_mutex_lock(&c->mutex);
    p = queue_pop(&c->queue, bytes, seq);
    pthread_mutex_unlock(&c->mutex);
    return p;
}

EXPORT void netcode_client_free_packet(netcode_client_t *c, void *packet) { (void)c; free(packet); }

/* Called from the loopback server's thread. */
EXPORT void netcode_client_process_loopback_packet(netcode_client_t *c, uint8_t *data, int bytes, uint64_t seq)
{
    if (!c || !data) return;
    pthread_mutex_lock(&c->mutex);
    if (c->loopback && c->state == STATE_CONNECTED) queue_push(&c->queue, data, bytes, seq);
    pthread_mutex_unlock(&c->mutex);
}

EXPORT void netcode_client_destroy(netcode_client_t *c)
{
    if (!c) return;
    netcode_client_disconnect(c);
    pthread_mutex_destroy(&c->mutex);
    free(c);
}
