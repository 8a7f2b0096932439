/* Stand-in for the commercial relay library ("next") that NetLib/src/NetworkNext/Native.cs
 * declares, written from its C# callers. There is no relay and no backend here: a server binds a
 * plain UDP socket, a client session is a UDP socket sending to the server's address, both send
 * with sendto and, on update, drain a non-blocking recvfrom into the packet-received callback on
 * the caller's thread. Session upgrades are only recorded. Addresses handed to the callbacks use
 * the layout in common/address.h, which the netcode stand-in shares. */
#include <errno.h>
#include <fcntl.h>
#include <sys/socket.h>
#include <unistd.h>
#include "address.h"

#define EXPORT __attribute__((visibility("default")))
#define NEXT_OK 0
#define NEXT_ERROR -1
#define MAX_PACKET_BYTES 65536
#define MAX_UPGRADED 256

struct next_config {
    char customer_public_key[256];
    char customer_private_key[256];
    int socket_send_buffer_size;
    int socket_receive_buffer_size;
    uint8_t disable_network_next, try_before_you_buy, high_priority_server_thread;
};

typedef struct next_server_t next_server_t;
typedef struct next_client_t next_client_t;
typedef void (*server_callback)(next_server_t *server, void *context, void *from, uint8_t *data, int bytes);
typedef void (*client_callback)(next_client_t *client, void *context, uint8_t *data, int bytes);

struct next_server_t {
    int socket;
    void *context;
    server_callback callback;
    address_t from;
    address_t upgraded[MAX_UPGRADED];
    int num_upgraded;
};

struct next_client_t {
    int socket;
    void *context;
    client_callback callback;
    address_t server;
};

static int send_buffer_size = 1024 * 1024, receive_buffer_size = 1024 * 1024;
static void (*log_function)(const char *) = NULL;
static int log_level = 0;

static void log_error(const char *msg)
{
    if (log_level < 1) return;
    if (log_function) log_function(msg); else fputs(msg, stdout);
}

EXPORT int next_init(void *context, struct next_config *config)
{
    (void)context;
    if (config && config->socket_send_buffer_size > 0) send_buffer_size = config->socket_send_buffer_size;
    if (config && config->socket_receive_buffer_size > 0) receive_buffer_size = config->socket_receive_buffer_size;
    return NEXT_OK;
}

EXPORT void next_term(void) {}
EXPORT void next_log_level(int level) { log_level = level; }
EXPORT void next_lb_log_function(void (*fn)(const char *)) { log_function = fn; }

static socklen_t to_sockaddr(const address_t *a, struct sockaddr_storage *ss)
{
    memset(ss, 0, sizeof(*ss));
    if (a->type == ADDRESS_IPV4) {
        struct sockaddr_in *s = (struct sockaddr_in *)ss;
        s->sin_family = AF_INET;
        s->sin_port = htons(a->port);
        memcpy(&s->sin_addr, a->ip, 4);
        return sizeof(*s);
    }
    struct sockaddr_in6 *s = (struct sockaddr_in6 *)ss;
    s->sin6_family = AF_INET6;
    s->sin6_port = htons(a->port);
    memcpy(&s->sin6_addr, a->ip, 16);
    return sizeof(*s);
}

static void from_sockaddr(address_t *a, const struct sockaddr_storage *ss)
{
    memset(a, 0, sizeof(*a));
    if (ss->ss_family == AF_INET) {
        const struct sockaddr_in *s = (const struct sockaddr_in *)ss;
        a->type = ADDRESS_IPV4;
        a->port = ntohs(s->sin_port);
        memcpy(a->ip, &s->sin_addr, 4);
    } else {
        const struct sockaddr_in6 *s = (const struct sockaddr_in6 *)ss;
        a->type = ADDRESS_IPV6;
        a->port = ntohs(s->sin6_port);
        memcpy(a->ip, &s->sin6_addr, 16);
    }
}

/* Non-blocking UDP socket bound to the address (port 0: any free port); -1 on failure. */
static int open_socket(const address_t *bind_address)
{
    struct sockaddr_storage ss;
    socklen_t len = to_sockaddr(bind_address, &ss);
    int s = socket(ss.ss_family, SOCK_DGRAM, IPPROTO_UDP);
    if (s < 0) return -1;
    setsockopt(s, SOL_SOCKET, SO_SNDBUF, &send_buffer_size, sizeof(int));
    setsockopt(s, SOL_SOCKET, SO_RCVBUF, &receive_buffer_size, sizeof(int));
    if (bind(s, (struct sockaddr *)&ss, len) < 0 || fcntl(s, F_SETFL, fcntl(s, F_GETFL) | O_NONBLOCK) < 0) {
        close(s);
        return -1;
    }
    return s;
}

static int send_to(int s, const address_t *to, const uint8_t *data, int bytes)
{
    struct sockaddr_storage ss;
    socklen_t len;
    if (s < 0 || !to || to->type == ADDRESS_NONE || !data || bytes <= 0) return NEXT_ERROR;
    len = to_sockaddr(to, &ss);
    return sendto(s, data, bytes, 0, (struct sockaddr *)&ss, len) == bytes ? NEXT_OK : NEXT_ERROR;
}

/* ---- server ---- */

EXPORT next_server_t *next_server_create(void *context, const char *server_address, const char *bind_address,
    const char *datacenter, server_callback callback)
{
    address_t bind_to;
    next_server_t *s;
    (void)server_address; (void)datacenter;
    if (!address_parse(&bind_to, bind_address) || !(s = calloc(1, sizeof(*s)))) return NULL;
    if ((s->socket = open_socket(&bind_to)) < 0) {
        log_error("next: server could not bind its socket\n");
        free(s);
        return NULL;
    }
    s->context = context;
    s->callback = callback;
    return s;
}

EXPORT void next_server_destroy(next_server_t *s)
{
    if (!s) return;
    close(s->socket);
    free(s);
}

EXPORT void next_server_update(next_server_t *s)
{
    uint8_t buf[MAX_PACKET_BYTES];
    struct sockaddr_storage ss;
    socklen_t len;
    int bytes;
    if (!s) return;
    for (;;) {
        len = sizeof(ss);
        if ((bytes = recvfrom(s->socket, buf, sizeof(buf), 0, (struct sockaddr *)&ss, &len)) < 0) {
            if (errno == EINTR) continue;
            break;
        }
        from_sockaddr(&s->from, &ss);
        if (bytes > 0 && s->callback) s->callback(s, s->context, &s->from, buf, bytes);
    }
}

EXPORT int next_server_send_packet(next_server_t *s, void *to, uint8_t *data, int bytes)
{
    return s ? send_to(s->socket, (const address_t *)to, data, bytes) : NEXT_ERROR;
}

/* Session id (index + 1) of an upgraded address, 0 if it was never upgraded. */
static int find_upgraded(next_server_t *s, const address_t *address)
{
    for (int i = 0; i < s->num_upgraded; i++)
        if (address_equal(&s->upgraded[i], address)) return i + 1;
    return 0;
}

EXPORT int next_server_session_upgraded(next_server_t *s, void *address)
{
    return s && address && find_upgraded(s, (address_t *)address) ? 1 : 0;
}

EXPORT uint64_t next_server_upgrade_session(next_server_t *s, void *address, uint64_t user_id, uint32_t platform_id, const char *tag)
{
    int id;
    (void)user_id; (void)platform_id; (void)tag;
    if (!s || !address) return 0;
    if ((id = find_upgraded(s, (address_t *)address)) || s->num_upgraded == MAX_UPGRADED) return (uint64_t)id;
    s->upgraded[s->num_upgraded] = *(address_t *)address;
    return (uint64_t)++s->num_upgraded;
}

/* ---- client ---- */

EXPORT next_client_t *next_client_create(void *context, client_callback callback)
{
    next_client_t *c = calloc(1, sizeof(*c));
    if (!c) return NULL;
    c->socket = -1;
    c->context = context;
    c->callback = callback;
    return c;
}

EXPORT void next_client_close_session(next_client_t *c)
{
    if (!c || c->socket < 0) return;
    close(c->socket);
    c->socket = -1;
}

EXPORT void next_client_open_session(next_client_t *c, const char *server_address)
{
    address_t any;
    if (!c) return;
    next_client_close_session(c);
    if (!address_parse(&c->server, server_address)) {
        log_error("next: client could not parse the server address\n");
        return;
    }
    memset(&any, 0, sizeof(any));
    any.type = c->server.type;
    if ((c->socket = open_socket(&any)) < 0) log_error("next: client could not open its socket\n");
}

EXPORT void next_client_update(next_client_t *c)
{
    uint8_t buf[MAX_PACKET_BYTES];
    struct sockaddr_storage ss;
    socklen_t len;
    address_t from;
    int bytes;
    if (!c || c->socket < 0) return;
    for (;;) {
        len = sizeof(ss);
        if ((bytes = recvfrom(c->socket, buf, sizeof(buf), 0, (struct sockaddr *)&ss, &len)) < 0) {
            if (errno == EINTR) continue;
            break;
        }
        from_sockaddr(&from, &ss);
        if (bytes > 0 && c->callback && address_equal(&from, &c->server)) c->callback(c, c->context, buf, bytes);
        if (c->socket < 0) break; /* the callback may close the session */
    }
}

EXPORT void next_client_send_packet(next_client_t *c, uint8_t *data, int bytes)
{
    if (c) send_to(c->socket, &c->server, data, bytes);
}

EXPORT void next_client_destroy(next_client_t *c)
{
    next_client_close_session(c);
    free(c);
}
