/* Stand-in for the native reliability library ("reliable-io") that
 * NetLib/src/Reliable/IO/Native.cs declares, written from its C# callers
 * (Reliable/IO/Endpoint.cs, NetLib Server and Client). An endpoint numbers the packets it sends
 * with 16-bit sequences that wrap, puts the newest received sequence and a 32-bit mask of the ones
 * before it into every packet header, and reports which of its own packets the peer acknowledged
 * (reliable_endpoint_get_acks) together with a smoothed round trip time. Payloads larger than
 * fragment_above are split into fragment_size pieces (each with the packet's header) and
 * reassembled on the other side, up to max_packet_size in max_fragments pieces. It does not
 * resend anything: that is left to the caller, as in NetLib. Loss and bandwidth estimates and
 * the allocator fields of the config are not kept. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define EXPORT __attribute__((visibility("default")))
#define RELIABLE_OK 1
#define HEADER_BYTES 9           /* prefix, sequence, ack, ack bits */
#define FRAGMENT_HEADER_BYTES 11 /* the same, then fragment id and fragment count */
#define PREFIX_FRAGMENT 1

struct reliable_config {
    char name[256];
    void *context;
    int index, max_packet_size, fragment_above, max_fragments, fragment_size, ack_buffer_size,
        sent_packets_buffer_size, received_packets_buffer_size, fragment_reassembly_buffer_size;
    float rtt_smoothing_factor, packet_loss_smoothing_factor, bandwidth_smoothing_factor;
    int packet_header_size;
    void (*transmit_packet_function)(void *context, int index, uint16_t sequence, uint8_t *data, int bytes);
    int (*process_packet_function)(void *context, int index, uint16_t sequence, uint8_t *data, int bytes);
    void *allocator_context, *allocate_function, *free_function;
};

typedef struct { uint16_t seq; uint8_t valid, acked; double time; } sent_t;
typedef struct { uint16_t seq; uint8_t valid; } received_t;
typedef struct {
    uint16_t seq;
    uint8_t valid, received[256];
    int num_fragments, num_received, last_bytes;
    uint8_t *data;
} reassembly_t;

typedef struct reliable_endpoint_t {
    struct reliable_config config;
    double time;
    float rtt;
    uint16_t sequence;          /* sequence of the next packet sent */
    uint16_t received_sequence; /* newest sequence received + 1 */
    sent_t *sent;
    received_t *received;
    reassembly_t *reassembly;
    int sent_size, received_size, reassembly_size;
    uint16_t *acks;
    int num_acks;
    uint8_t *packet; /* outgoing datagram */
} reliable_endpoint_t;

static int log_level = 0;
static void (*printf_function)(const char *) = NULL;

static void log_error(const char *msg)
{
    if (log_level < 1) return;
    if (printf_function) printf_function(msg); else fputs(msg, stdout);
}

EXPORT int reliable_init(void) { return RELIABLE_OK; }
EXPORT int reliable_term(void) { return RELIABLE_OK; }
EXPORT int reliable_log_level(int level) { int old = log_level; log_level = level; return old; }
EXPORT void reliable_set_printf_function(void (*fn)(const char *)) { printf_function = fn; }

EXPORT void reliable_default_config(struct reliable_config *c)
{
    if (!c) return;
    memset(c, 0, sizeof(*c));
    strcpy(c->name, "endpoint");
    c->max_packet_size = 16 * 1024;
    c->fragment_above = 1024;
    c->max_fragments = 16;
    c->fragment_size = 1024;
    c->ack_buffer_size = 256;
    c->sent_packets_buffer_size = 256;
    c->received_packets_buffer_size = 256;
    c->fragment_reassembly_buffer_size = 64;
    c->rtt_smoothing_factor = 0.25f;
    c->packet_loss_smoothing_factor = 0.1f;
    c->bandwidth_smoothing_factor = 0.1f;
    c->packet_header_size = 28;
}

static void wr16(uint8_t *p, uint16_t v) { p[0] = (uint8_t)v; p[1] = (uint8_t)(v >> 8); }
static void wr32(uint8_t *p, uint32_t v) { for (int i = 0; i < 4; i++) p[i] = (uint8_t)(v >> (8 * i)); }
static uint16_t rd16(const uint8_t *p) { return (uint16_t)(p[0] | (p[1] << 8)); }
static uint32_t rd32(const uint8_t *p) { return (uint32_t)p[0] | (uint32_t)p[1] << 8 | (uint32_t)p[2] << 16 | (uint32_t)p[3] << 24; }

/* a is newer than b, across the 16-bit wrap */
static int seq_greater(uint16_t a, uint16_t b)
{
    return (a > b && a - b <= 32768) || (a < b && b - a > 32768);
}

/* Powers of two keep "sequence % size" consistent when sequences wrap at 65536. */
static int pow2(int n)
{
    int p = 1;
    while (p < n && p < 65536) p <<= 1;
    return p;
}

EXPORT void reliable_endpoint_reset(reliable_endpoint_t *ep)
{
    if (!ep) return;
    ep->sequence = ep->received_sequence = 0;
    ep->num_acks = 0;
    ep->rtt = 0;
    memset(ep->sent, 0, sizeof(sent_t) * ep->sent_size);
    memset(ep->received, 0, sizeof(received_t) * ep->received_size);
    for (int i = 0; i < ep->reassembly_size; i++) free(ep->reassembly[i].data);
    memset(ep->reassembly, 0, sizeof(reassembly_t) * ep->reassembly_size);
}

EXPORT void reliable_endpoint_destroy(reliable_endpoint_t *ep)
{
    if (!ep) return;
    if (ep->reassembly)
        for (int i = 0; i < ep->reassembly_size; i++) free(ep->reassembly[i].data);
    free(ep->sent); free(ep->received); free(ep->reassembly);
    free(ep->acks); free(ep->packet);
    free(ep);
}

EXPORT reliable_endpoint_t *reliable_endpoint_create(const struct reliable_config *config, double time)
{
    reliable_endpoint_t *ep;
    if (!config || config->max_packet_size < 1 || config->fragment_size < 1) return NULL;
    if (!(ep = calloc(1, sizeof(*ep)))) return NULL;
    ep->config = *config;
    if (ep->config.max_fragments > 255) ep->config.max_fragments = 255; /* one byte on the wire */
    ep->time = time;
    ep->sent_size = pow2(config->sent_packets_buffer_size);
    ep->received_size = pow2(config->received_packets_buffer_size);
    ep->reassembly_size = pow2(config->fragment_reassembly_buffer_size);
    ep->sent = calloc(ep->sent_size, sizeof(sent_t));
    ep->received = calloc(ep->received_size, sizeof(received_t));
    ep->reassembly = calloc(ep->reassembly_size, sizeof(reassembly_t));
    ep->acks = calloc(config->ack_buffer_size > 0 ? config->ack_buffer_size : 1, sizeof(uint16_t));
    ep->packet = malloc(FRAGMENT_HEADER_BYTES + (config->max_packet_size > config->fragment_size ? config->max_packet_size : config->fragment_size));
    if (!ep->sent || !ep->received || !ep->reassembly || !ep->acks || !ep->packet) {
        reliable_endpoint_destroy(ep);
        return NULL;
    }
    return ep;
}

EXPORT reliable_endpoint_t *reliable_endpoint_update(reliable_endpoint_t *ep, double time)
{
    if (ep) ep->time = time;
    return ep;
}

EXPORT float reliable_endpoint_rtt(reliable_endpoint_t *ep) { return ep ? ep->rtt : 0.0f; }

EXPORT uint16_t reliable_endpoint_next_packet_sequence(reliable_endpoint_t *ep) { return ep ? ep->sequence : 0; }

EXPORT uint16_t *reliable_endpoint_get_acks(reliable_endpoint_t *ep, int *num_acks)
{
    if (num_acks) *num_acks = ep ? ep->num_acks : 0;
    return ep ? ep->acks : NULL;
}

EXPORT void reliable_endpoint_clear_acks(reliable_endpoint_t *ep)
{
    if (ep) ep->num_acks = 0;
}

static int received_exists(reliable_endpoint_t *ep, uint16_t seq)
{
    received_t *e = &ep->received[seq & (ep->received_size - 1)];
    return e->valid && e->seq == seq;
}

/* Older than everything the received buffer still remembers. */
static int received_stale(reliable_endpoint_t *ep, uint16_t seq)
{
    return seq_greater((uint16_t)(ep->received_sequence - ep->received_size), seq);
}

static void received_insert(reliable_endpoint_t *ep, uint16_t seq)
{
    if (seq_greater((uint16_t)(seq + 1), ep->received_sequence)) {
        for (int n = 0; ep->received_sequence != seq && n < ep->received_size; n++)
            ep->received[ep->received_sequence++ & (ep->received_size - 1)].valid = 0;
        ep->received_sequence = (uint16_t)(seq + 1);
    }
    received_t *e = &ep->received[seq & (ep->received_size - 1)];
    e->seq = seq;
    e->valid = 1;
}

static void process_acks(reliable_endpoint_t *ep, uint16_t ack, uint32_t ack_bits)
{
    for (int i = 0; i < 32; i++) {
        if (!(ack_bits & (1u << i))) continue;
        uint16_t seq = (uint16_t)(ack - i);
        sent_t *e = &ep->sent[seq & (ep->sent_size - 1)];
        if (!e->valid || e->seq != seq || e->acked) continue;
        e->acked = 1;
        if (ep->num_acks < ep->config.ack_buffer_size) ep->acks[ep->num_acks++] = seq;
        float sample = (float)((ep->time - e->time) * 1000.0);
        if (ep->rtt == 0.0f) ep->rtt = sample;
        else ep->rtt += (sample - ep->rtt) * ep->config.rtt_smoothing_factor;
    }
}

/* header: prefix, sequence, ack, ack bits; the payload is whole (reassembled if it was split). */
static void process_packet(reliable_endpoint_t *ep, const uint8_t *header, uint8_t *payload, int bytes)
{
    uint16_t seq = rd16(header + 1);
    if (bytes > ep->config.max_packet_size || received_stale(ep, seq) || received_exists(ep, seq)) return;
    if (ep->config.process_packet_function &&
        ep->config.process_packet_function(ep->config.context, ep->config.index, seq, payload, bytes)) {
        received_insert(ep, seq);
        process_acks(ep, rd16(header + 3), rd32(header + 5));
    }
}

static void process_fragment(reliable_endpoint_t *ep, uint8_t *data, int bytes)
{
    if (bytes <= FRAGMENT_HEADER_BYTES) return;
    uint16_t seq = rd16(data + 1);
    int id = data[HEADER_BYTES], num = data[HEADER_BYTES + 1], size = bytes - FRAGMENT_HEADER_BYTES, fs = ep->config.fragment_size;
    if (num < 2 || num > ep->config.max_fragments || id >= num || size > fs || (id < num - 1 && size != fs)) return;
    if (received_stale(ep, seq) || received_exists(ep, seq)) return;
    reassembly_t *e = &ep->reassembly[seq & (ep->reassembly_size - 1)];
    if (!e->valid || e->seq != seq) {
        free(e->data);
        memset(e, 0, sizeof(*e));
        if (!(e->data = malloc((size_t)num * fs))) return;
        e->valid = 1;
        e->seq = seq;
        e->num_fragments = num;
    }
    if (e->num_fragments != num || e->received[id]) return;
    memcpy(e->data + (size_t)id * fs, data + FRAGMENT_HEADER_BYTES, size);
    e->received[id] = 1;
    if (id == num - 1) e->last_bytes = size;
    if (++e->num_received < num) return;
    uint8_t *packet = e->data;
    int total = (num - 1) * fs + e->last_bytes;
    e->data = NULL;
    e->valid = 0;
    process_packet(ep, data, packet, total);
    free(packet);
}

EXPORT void reliable_endpoint_receive_packet(reliable_endpoint_t *ep, uint8_t *data, int bytes)
{
    if (!ep || !data || bytes < 1) return;
    if (data[0] & PREFIX_FRAGMENT) process_fragment(ep, data, bytes);
    else if (bytes >= HEADER_BYTES) process_packet(ep, data, data + HEADER_BYTES, bytes - HEADER_BYTES);
}

EXPORT void reliable_endpoint_send_packet(reliable_endpoint_t *ep, uint8_t *data, int bytes)
{
    if (!ep || !data || bytes < 0) return;
    int fs = ep->config.fragment_size, num = (bytes + fs - 1) / fs;
    if (bytes > ep->config.max_packet_size || (bytes > ep->config.fragment_above && num > ep->config.max_fragments)) {
        log_error("reliable: packet too large to send\n");
        return;
    }
    uint16_t seq = ep->sequence++, ack = (uint16_t)(ep->received_sequence - 1);
    uint32_t ack_bits = 0;
    for (int i = 0; i < 32; i++)
        if (received_exists(ep, (uint16_t)(ack - i))) ack_bits |= 1u << i;
    sent_t *e = &ep->sent[seq & (ep->sent_size - 1)];
    e->seq = seq; e->valid = 1; e->acked = 0; e->time = ep->time;

    uint8_t *p = ep->packet;
    p[0] = 0;
    wr16(p + 1, seq);
    wr16(p + 3, ack);
    wr32(p + 5, ack_bits);
    if (!ep->config.transmit_packet_function) return;
    if (bytes <= ep->config.fragment_above || num < 2) {
        memcpy(p + HEADER_BYTES, data, bytes);
        ep->config.transmit_packet_function(ep->config.context, ep->config.index, seq, p, HEADER_BYTES + bytes);
        return;
    }
    p[0] = PREFIX_FRAGMENT;
    for (int id = 0; id < num; id++) {
        int size = id < num - 1 ? fs : bytes - id * fs;
        p[HEADER_BYTES] = (uint8_t)id;
        p[HEADER_BYTES + 1] = (uint8_t)num;
        memcpy(p + FRAGMENT_HEADER_BYTES, data + id * fs, size);
        ep->config.transmit_packet_function(ep->config.context, ep->config.index, seq, p, FRAGMENT_HEADER_BYTES + size);
    }
}
