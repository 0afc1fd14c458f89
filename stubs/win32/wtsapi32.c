/* Stands in for wtsapi32.dll (Remote Desktop Services API) as far as TSAWin32 calls it:
 * WTSOpenServer, WTSCloseServer, WTSEnumerateSessions, WTSQuerySessionInformation, WTSFreeMemory.
 * The sessions are session 0 (services, no user) and the sessions listed in TSA_SESSIONS_FILE
 * (see sessions.h). Strings are UTF-8, as Mono passes CharSet.Auto strings. */
#include "sessions.h"

enum { WTSUserName = 5, WTSWinStationName = 6, WTSDomainName = 7 };
enum { WTSActive = 0, WTSDisconnected = 4 };

typedef struct
{
    int SessionId;
    char *pWinStationName;
    int State;
} WTS_SESSION_INFO;

void *WTSOpenServer(const char *name)
{
    return (void *)1;
}

void WTSCloseServer(void *server)
{
}

void WTSFreeMemory(void *memory)
{
    free(memory);
}

/* One block holds the rows and their names, so WTSFreeMemory releases it all. */
int WTSEnumerateSessions(void *server, int reserved, int version, WTS_SESSION_INFO **info, int *count)
{
    TSA_ENTRY entries[TSA_MAX_ENTRIES];
    int n = tsa_read_entries(entries, TSA_MAX_ENTRIES), rows = 0;
    WTS_SESSION_INFO *out;
    char *names;
    if (reserved != 0 || version != 1)
        return 0;
    out = malloc((n + 1) * (sizeof *out + 32));
    names = (char *)(out + n + 1);
    out[rows].SessionId = 0;
    out[rows].State = WTSDisconnected;
    out[rows].pWinStationName = strcpy(names, "Services");
    rows++;
    for (int i = 0; i < n; i++)
    {
        if (entries[i].kind != 0)
            continue;
        out[rows].SessionId = entries[i].sessionId;
        out[rows].State = WTSActive;
        out[rows].pWinStationName = names + 32 * rows;
        snprintf(out[rows].pWinStationName, 32, "RDP-Tcp#%d", entries[i].sessionId);
        rows++;
    }
    *info = out;
    *count = rows;
    return 1;
}

int WTSQuerySessionInformation(void *server, unsigned int sessionId, int infoClass, char **buffer, unsigned int *bytes)
{
    TSA_ENTRY entries[TSA_MAX_ENTRIES];
    int n = tsa_read_entries(entries, TSA_MAX_ENTRIES);
    TSA_ENTRY *e = tsa_find_session(entries, n, (int)sessionId);
    char station[32];
    const char *value;
    if (!e && sessionId != 0)
        return 0;
    if (infoClass == WTSUserName)
        value = e ? e->user : "";
    else if (infoClass == WTSDomainName)
        value = e ? e->shortDomain : "";
    else if (infoClass == WTSWinStationName)
    {
        snprintf(station, sizeof station, sessionId ? "RDP-Tcp#%u" : "Services", sessionId);
        value = station;
    }
    else
        return 0;
    *buffer = strdup(value);
    *bytes = strlen(value) + 1;
    return 1;
}
