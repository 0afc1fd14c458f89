/* Shared by the Windows DLL stand-ins (kernel32.c, wtsapi32.c, netapi32.c): reads the sessions
 * file the tester writes (path in TSA_SESSIONS_FILE). It stands in for the logged-on sessions and
 * the domains of this machine. One entry a line, '#' starts a comment:
 *   SESSIONID USER SHORTDOMAIN DNSDOMAIN [OPEN_TCP OPEN_UDP [PID [ADDRESS]]]
 *   explicit tcp|udp PID PORT ADDRESS   (a port a process bound explicitly)
 * DNSDOMAIN "-" means no domain controller answers for SHORTDOMAIN. ADDRESS is IPv4 or IPv6. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

#define TSA_MAX_ENTRIES 256

typedef struct
{
    int kind;                  /* 0 session, 1 explicit TCP port, 2 explicit UDP port */
    int sessionId;
    char user[128], shortDomain[128], dnsDomain[256], address[64];
    int openTcp, openUdp, port;
    unsigned long long pid;
} TSA_ENTRY;

static inline int tsa_read_entries(TSA_ENTRY *entries, int max)
{
    const char *path = getenv("TSA_SESSIONS_FILE");
    FILE *f = path ? fopen(path, "r") : NULL;
    char line[1024];
    int n = 0;
    if (!f)
        return 0;
    while (n < max && fgets(line, sizeof line, f))
    {
        TSA_ENTRY *e = &entries[n];
        char first[64], protocol[8];
        char *hash = strchr(line, '#');
        if (hash)
            *hash = 0;
        memset(e, 0, sizeof *e);
        if (sscanf(line, "%63s", first) != 1)
            continue;
        if (!strcmp(first, "explicit"))
        {
            if (sscanf(line, "%*s %7s %llu %d %63s", protocol, &e->pid, &e->port, e->address) == 4)
            {
                e->kind = strcasecmp(protocol, "udp") ? 1 : 2;
                n++;
            }
            continue;
        }
        if (sscanf(line, "%d %127s %127s %255s %d %d %llu %63s", &e->sessionId, e->user, e->shortDomain,
                   e->dnsDomain, &e->openTcp, &e->openUdp, &e->pid, e->address) >= 4)
            n++;
    }
    fclose(f);
    return n;
}

/* The session line for an id, or NULL. */
static inline TSA_ENTRY *tsa_find_session(TSA_ENTRY *entries, int n, int sessionId)
{
    for (int i = 0; i < n; i++)
        if (entries[i].kind == 0 && entries[i].sessionId == sessionId)
            return &entries[i];
    return NULL;
}
