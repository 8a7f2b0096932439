/* Stand-in for the address type that the native netcode and relay libraries share:
 * NetLib passes these as opaque pointers from one library to the other
 * (next's receive callback -> netcode_server_process_packet, netcode_server_client_address
 * -> next_server_send_packet), so both stubs compile this one layout. */
#ifndef KQ_ADDRESS_H
#define KQ_ADDRESS_H

#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <stdio.h>
#include <arpa/inet.h>
#include <netinet/in.h>

enum { ADDRESS_NONE = 0, ADDRESS_IPV4 = 1, ADDRESS_IPV6 = 2 };

typedef struct address_t {
    uint8_t type;
    uint8_t ip[16]; /* first 4 bytes for IPv4 */
    uint16_t port;  /* host order */
} address_t;

#define ADDRESS_BYTES 19 /* serialized: type, ip[16], port (little endian) */

/* Parses "a.b.c.d:port", "[v6]:port" or an address without port. Returns 1 on success. */
static inline int address_parse(address_t *a, const char *s)
{
    char buf[128];
    const char *host = buf, *port = NULL;
    memset(a, 0, sizeof(*a));
    if (!s || strlen(s) >= sizeof(buf)) return 0;
    strcpy(buf, s);
    if (buf[0] == '[') {
        char *end = strchr(buf, ']');
        if (!end) return 0;
        *end = 0;
        host = buf + 1;
        if (end[1] == ':') port = end + 2;
    } else {
        char *colon = strrchr(buf, ':');
        if (colon && colon == strchr(buf, ':')) { *colon = 0; port = colon + 1; }
    }
    if (inet_pton(AF_INET, host, a->ip) == 1) a->type = ADDRESS_IPV4;
    else if (inet_pton(AF_INET6, host, a->ip) == 1) a->type = ADDRESS_IPV6;
    else return 0;
    if (port) {
        int p = atoi(port);
        if (p < 0 || p > 65535) return 0;
        a->port = (uint16_t)p;
    }
    return 1;
}

static inline int address_equal(const address_t *a, const address_t *b)
{
    if (a->type != b->type || a->port != b->port) return 0;
    return memcmp(a->ip, b->ip, a->type == ADDRESS_IPV4 ? 4 : 16) == 0;
}

static inline void address_write(uint8_t *p, const address_t *a)
{
    p[0] = a->type;
    memcpy(p + 1, a->ip, 16);
    p[17] = (uint8_t)(a->port & 0xff);
    p[18] = (uint8_t)(a->port >> 8);
}

static inline void address_read(address_t *a, const uint8_t *p)
{
    memset(a, 0, sizeof(*a));
    a->type = p[0];
    memcpy(a->ip, p + 1, 16);
    a->port = (uint16_t)(p[17] | (p[18] << 8));
}

#endif
