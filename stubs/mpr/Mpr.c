/* Stand-in for Mpr.dll's WNetUseConnection, a Windows host piece Mono cannot have.
   A UNC path \\server\share is "connected" when <MPR_SHARE_ROOT>/server/share is an existing
   folder; otherwise it answers ERROR_BAD_NET_NAME (67), as Windows does for a missing share. */
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

#define ERROR_BAD_NET_NAME 67

typedef struct
{
    int dwScope;
    int dwType;
    int dwDisplayType;
    int dwUsage;
    const char *lpLocalName;
    const char *lpRemoteName;
    const char *lpComment;
    const char *lpProvider;
} NETRESOURCE;

int WNetUseConnection(void *hwndOwner, const NETRESOURCE *resource, const char *password, const char *userId,
                      int flags, const char *accessName, const char *bufferSize, const char *result)
{
    const char *root = getenv("MPR_SHARE_ROOT");
    const char *remote = resource != NULL ? resource->lpRemoteName : NULL;
    char path[4096];
    struct stat info;
    size_t i, length;

    if (root == NULL || remote == NULL || strncmp(remote, "\\\\", 2) != 0 || remote[2] == '\0')
        return ERROR_BAD_NET_NAME;
    length = strlen(root);
    if (length + strlen(remote) + 2 > sizeof(path))
        return ERROR_BAD_NET_NAME;
    strcpy(path, root);
    path[length++] = '/';
    for (i = 2; remote[i] != '\0'; i++)
        path[length++] = remote[i] == '\\' ? '/' : remote[i];
    path[length] = '\0';
    return stat(path, &info) == 0 && S_ISDIR(info.st_mode) ? 0 : ERROR_BAD_NET_NAME;
}
