/* Stand-in for wininet.dll's InternetGetConnectedState, which Mono cannot load on Linux.
   Reports a LAN connection, and a proxy connection as well when http_proxy is set. */
#include <stdlib.h>

#define INTERNET_CONNECTION_LAN 0x2
#define INTERNET_CONNECTION_PROXY 0x4

int InternetGetConnectedState(int *flags, int reserved)
{
    const char *proxy = getenv("http_proxy");
    (void)reserved;
    *flags = INTERNET_CONNECTION_LAN | (proxy != NULL && *proxy != '\0' ? INTERNET_CONNECTION_PROXY : 0);
    return 1;
}
