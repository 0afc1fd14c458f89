/* Stands in for netapi32.dll as far as TSAWin32 calls it: DsGetDcName (the DNS name of a domain
 * known by its short name) and NetApiBufferFree. The domains are those of the sessions in
 * TSA_SESSIONS_FILE (see sessions.h); a short name not there, or with DNS name "-", fails with
 * ERROR_NO_SUCH_DOMAIN as when no domain controller answers. */
#include "sessions.h"

#define ERROR_NO_SUCH_DOMAIN 1355

typedef struct
{
    unsigned int Data1;
    unsigned short Data2, Data3;
    unsigned char Data4[8];
} GUID;

typedef struct
{
    char *DomainControllerName;
    char *DomainControllerAddress;
    unsigned int DomainControllerAddressType;
    GUID DomainGuid;
    char *DomainName;
    char *DnsForestName;
    unsigned int Flags;
    char *DcSiteName;
    char *ClientSiteName;
} DOMAIN_CONTROLLER_INFO;

int DsGetDcName(const char *computer, const char *domain, void *guid, const char *site, unsigned int flags,
                DOMAIN_CONTROLLER_INFO **info)
{
    TSA_ENTRY entries[TSA_MAX_ENTRIES];
    int n = tsa_read_entries(entries, TSA_MAX_ENTRIES);
    for (int i = 0; domain && i < n; i++)
    {
        if (entries[i].kind != 0 || strcasecmp(entries[i].shortDomain, domain) || !strcmp(entries[i].dnsDomain, "-"))
            continue;
        /* The DNS name is kept in the same block, so NetApiBufferFree releases it all. */
        DOMAIN_CONTROLLER_INFO *out = calloc(1, sizeof *out + strlen(entries[i].dnsDomain) + 1);
        out->DomainName = out->DnsForestName = strcpy((char *)(out + 1), entries[i].dnsDomain);
        *info = out;
        return 0;
    }
    *info = NULL;
    return ERROR_NO_SUCH_DOMAIN;
}

int NetApiBufferFree(void *buffer)
{
    free(buffer);
    return 0;
}
