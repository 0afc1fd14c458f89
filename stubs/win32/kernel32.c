/* Stands in for kernel32.dll as far as the model's TSADriverWin32 calls it (CreateFile,
 * DeviceIoControl, CloseHandle, RtlZeroMemory, GetTickCount64), and through the first ones for
 * the port-mapping driver behind \\.\SvDDProxy. The driver keeps one session row per slot; it
 * has as many slots as the stored MAX_USERS setting, passed in TSA_MAX_USERS (default 199), and
 * answers every IOCTLcommand the service sends in the layouts Mono marshals IOCTLDATA,
 * SESSION_TABLE, BINDING_TABLE, PROCESS_TABLE, UINT16_TABLE, IPV4_PROXY and IPV6_PROXY to. Open
 * port counts, process ids, addresses and explicit ports come from TSA_SESSIONS_FILE (see
 * sessions.h). */
#include "sessions.h"
#include <stdint.h>
#include <pthread.h>
#include <time.h>
#include <arpa/inet.h>

#define DRIVER_HANDLE ((void *)0x5DD)
#define INVALID_HANDLE_VALUE ((void *)-1)
#define IOCTL_DRIVER_QUERY ((40001u << 16) | (2306u << 2))

enum { ADDRANGE = 0, REMOVERANGE = 1, CLEANALL = 9, QUERYSESSIONS = 10, EXPORT = 11, SYNCIP = 12 };
enum
{
    SUCCESS = 0,
    INVALID_DUP_SESSION_ID = (int)0x80000002,
    INVALID_SESSION_ID = (int)0x80000003,
    INVALID_COMMAND = (int)0x80000004,
    MAX_SESSIONS_EXCEEDED = (int)0x80000008
};

typedef struct
{
    unsigned char securityKey[16];
    int32_t command, sessionID, portRangeStart, portRangeEnd, returnCode;
} IOCTLDATA;

typedef struct
{
    int32_t sessionId, isSessionActivated, portRangeStart, portRangeEnd, openTcpPortCount, openUdpPortCount;
    uint64_t tcpReservationToken, udpReservationToken;
    int32_t tcpLastPortUsed, udpLastPortUsed;
    void *tcpBindingTableArray, *udpBindingTableArray;
} SESSION_TABLE;

typedef struct
{
    uint8_t inUse, isReserved, isReservedTested, isIPv6;
    int32_t ephemeralPort, mappedPort, weight;
    uint64_t transportEndpointHandle, processId;
    void *ipAddress;
} BINDING_TABLE;

typedef struct
{
    uint64_t processId;
    int32_t sessionId, isActive, openTcpPortCount, openUdpPortCount, inUse;
    void *list_entry;
    uint64_t buffer;
} PROCESS_TABLE;

typedef struct
{
    uint16_t portNumber;
    uint64_t transportEndpointHandle, processId;
    void *ipAddress, *list_entry;
    uint16_t buffer;
} UINT16_TABLE;

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static SESSION_TABLE *slots;
static int slotCount;

/* The slot count follows TSA_MAX_USERS; when it changes (new settings, as after a reboot) the
 * rows that still fit are kept. */
static void load_slots(void)
{
    const char *max = getenv("TSA_MAX_USERS");
    int count = max && atoi(max) > 0 ? atoi(max) : 199;
    if (slots && count == slotCount)
        return;
    slots = realloc(slots, count * sizeof *slots);
    if (count > slotCount)
        memset(slots + slotCount, 0, (count - slotCount) * sizeof *slots);
    slotCount = count;
}

/* The device exists, so, as for any existing file, CREATE_NEW (FileMode.CreateNew, 1) fails on it. */
void *CreateFile(const char *name, int access, int share, void *security, int mode, int options, void *tmpl)
{
    return name && !strcmp(name, "\\\\.\\SvDDProxy") && mode != 1 ? DRIVER_HANDLE : INVALID_HANDLE_VALUE;
}

/* Milliseconds since this machine started, as Windows counts them from its start. */
unsigned long long GetTickCount64(void)
{
    struct timespec now;
    clock_gettime(CLOCK_BOOTTIME, &now);
    return (unsigned long long)now.tv_sec * 1000 + now.tv_nsec / 1000000;
}

void CloseHandle(void *handle)
{
}

void RtlZeroMemory(void *dst, int length)
{
    memset(dst, 0, length);
}

/* Writes an address as the driver does: IPv4 as one word, first octet in the top byte; IPv6 as
 * four words, each holding its four bytes low byte first. Returns the bytes written. */
static int put_address(unsigned char *out, const char *text, int *isIPv6)
{
    unsigned char raw[16] = { 0 };
    *isIPv6 = text && strchr(text, ':') != NULL;
    if (*isIPv6)
    {
        inet_pton(AF_INET6, text, raw);
        memcpy(out, raw, 16);
        return 16;
    }
    if (text)
        inet_pton(AF_INET, text, raw);
    uint32_t word = (uint32_t)raw[0] << 24 | raw[1] << 16 | raw[2] << 8 | raw[3];
    memcpy(out, &word, 4);
    return 4;
}

/* Session rows, then per live session its TCP and UDP binding tables and their addresses, then
 * the process table and the explicit ports (TCP IPv4, TCP IPv6, UDP IPv4, UDP IPv6, as the service
 * reads the driver's port tables and pools), each after a 64-bit count.
 * With out NULL only the size is counted. */
static size_t write_dump(unsigned char *out, TSA_ENTRY *entries, int n)
{
    size_t at = 0;
    unsigned char addr[16];
    int v6;
    uint64_t count;
#define PUT(src, len) do { if (out) memcpy(out + at, (src), (len)); at += (len); } while (0)
    PUT(slots, slotCount * sizeof *slots);
    for (int s = 0; s < slotCount; s++)
    {
        SESSION_TABLE *row = &slots[s];
        TSA_ENTRY *e = tsa_find_session(entries, n, row->sessionId);
        int ports = row->portRangeEnd - row->portRangeStart + 1;
        if (!row->isSessionActivated)
            continue;
        for (int udp = 0; udp < 2; udp++)
            for (int j = 0; j < ports; j++)
            {
                BINDING_TABLE b = { 0 };
                b.inUse = e && j < (udp ? row->openUdpPortCount : row->openTcpPortCount);
                b.mappedPort = row->portRangeStart + j;
                b.ephemeralPort = b.inUse ? b.mappedPort : 0;
                b.processId = b.inUse ? e->pid : 0;
                put_address(addr, b.inUse ? e->address : NULL, &v6);
                b.isIPv6 = (uint8_t)v6;
                PUT(&b, sizeof b);
            }
        for (int j = 0; j < ports; j++)
            for (int udp = 0; udp < 2; udp++)
            {
                int inUse = e && j < (udp ? row->openUdpPortCount : row->openTcpPortCount);
                int len = put_address(addr, inUse ? e->address : NULL, &v6);
                PUT(addr, len);
            }
    }
    count = 0;
    for (int s = 0; s < slotCount; s++)
        count += slots[s].sessionId && tsa_find_session(entries, n, slots[s].sessionId) &&
                 tsa_find_session(entries, n, slots[s].sessionId)->pid;
    PUT(&count, 8);
    for (int s = 0; s < slotCount; s++)
    {
        TSA_ENTRY *e = slots[s].sessionId ? tsa_find_session(entries, n, slots[s].sessionId) : NULL;
        if (!e || !e->pid)
            continue;
        PROCESS_TABLE p = { e->pid, e->sessionId, 1, slots[s].openTcpPortCount, slots[s].openUdpPortCount, 1, NULL, 0 };
        PUT(&p, sizeof p);
    }
    for (int table = 0; table < 4; table++)
    {
        int kind = table < 2 ? 1 : 2, wantV6 = table % 2;
        count = 0;
        for (int i = 0; i < n; i++)
            count += entries[i].kind == kind && (strchr(entries[i].address, ':') != NULL) == wantV6;
        PUT(&count, 8);
        for (int i = 0; i < n; i++)
        {
            if (entries[i].kind != kind || (strchr(entries[i].address, ':') != NULL) != wantV6)
                continue;
            UINT16_TABLE t = { 0 };
            t.portNumber = (uint16_t)entries[i].port;
            t.processId = entries[i].pid;
            PUT(&t, sizeof t);
            int len = put_address(addr, entries[i].address, &v6);
            PUT(addr, len);
        }
    }
#undef PUT
    return at;
}

/* Fills the open port counts of the live rows from the sessions file. */
static void count_open_ports(TSA_ENTRY *entries, int n)
{
    for (int s = 0; s < slotCount; s++)
    {
        TSA_ENTRY *e = slots[s].sessionId ? tsa_find_session(entries, n, slots[s].sessionId) : NULL;
        int ports = slots[s].portRangeEnd - slots[s].portRangeStart + 1;
        slots[s].openTcpPortCount = e ? (e->openTcp < ports ? e->openTcp : ports) : 0;
        slots[s].openUdpPortCount = e ? (e->openUdp < ports ? e->openUdp : ports) : 0;
    }
}

static int command(IOCTLDATA *in)
{
    SESSION_TABLE *free_row = NULL;
    switch (in->command)
    {
    case ADDRANGE:
        if (in->sessionID == 0 || in->portRangeEnd < in->portRangeStart)
            return INVALID_SESSION_ID;
        for (int s = 0; s < slotCount; s++)
        {
            if (slots[s].sessionId == in->sessionID)
                return INVALID_DUP_SESSION_ID;
            if (!free_row && slots[s].sessionId == 0)
                free_row = &slots[s];
        }
        if (!free_row)
            return MAX_SESSIONS_EXCEEDED;
        memset(free_row, 0, sizeof *free_row);
        free_row->sessionId = in->sessionID;
        free_row->isSessionActivated = 1;
        free_row->portRangeStart = in->portRangeStart;
        free_row->portRangeEnd = in->portRangeEnd;
        return SUCCESS;
    case REMOVERANGE:
        for (int s = 0; s < slotCount; s++)
            if (in->sessionID != 0 && slots[s].sessionId == in->sessionID)
            {
                memset(&slots[s], 0, sizeof slots[s]);
                return SUCCESS;
            }
        return INVALID_SESSION_ID;
    case CLEANALL:
        memset(slots, 0, slotCount * sizeof *slots);
        return SUCCESS;
    case SYNCIP:
        /* Addresses are read from the sessions file at each query, so there is nothing to reload. */
        return SUCCESS;
    }
    return INVALID_COMMAND;
}

/* Both DeviceIoControl forms: the reply is an IOCTLDATA (returnCode set) or, for QUERYSESSIONS and
 * EXPORT, the tables. A buffer too small for the tables fails; for EXPORT the size needed is
 * written first in the buffer as a 64-bit value. */
int DeviceIoControl(void *device, unsigned int code, IOCTLDATA *in, int inSize, void *out, int outSize, int *returned,
                    void *overlapped)
{
    TSA_ENTRY entries[TSA_MAX_ENTRIES];
    int n, ok = 1;
    *returned = 0;
    if (device != DRIVER_HANDLE || code != IOCTL_DRIVER_QUERY || inSize < (int)sizeof(IOCTLDATA) || !out)
        return 0;
    n = tsa_read_entries(entries, TSA_MAX_ENTRIES);
    pthread_mutex_lock(&lock);
    load_slots();
    count_open_ports(entries, n);
    if (in->command == QUERYSESSIONS || in->command == EXPORT)
    {
        size_t need = in->command == EXPORT ? write_dump(NULL, entries, n) : slotCount * sizeof *slots;
        if ((size_t)outSize < need)
        {
            uint64_t need64 = need;
            if (in->command == EXPORT && outSize >= 8)
                memcpy(out, &need64, 8);
            ok = 0;
        }
        else
        {
            if (in->command == EXPORT)
                write_dump(out, entries, n);
            else
                memcpy(out, slots, need);
            *returned = (int)need;
        }
    }
    else if (outSize >= (int)sizeof(IOCTLDATA))
    {
        IOCTLDATA reply = *in;
        reply.returnCode = command(in);
        memcpy(out, &reply, sizeof reply);
        *returned = sizeof reply;
    }
    else
        ok = 0;
    pthread_mutex_unlock(&lock);
    return ok;
}
