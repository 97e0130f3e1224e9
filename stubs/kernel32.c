/*
 * Stand-in for the two kernel32 functions the installer calls, GetVersionExA and
 * GetNativeSystemInfo: Windows is a host this machine lacks. stubs/run builds this library and
 * LD_PRELOADs it, so Mono's kernel32.dll P/Invokes resolve here. By default it stands for a
 * Windows 10.0 workstation on a 64-bit processor; these environment variables make it stand
 * for another:
 *   KERNEL32_VERSION       major.minor[.build] of Windows, default 10.0.19045
 *   KERNEL32_PRODUCT_TYPE  1 workstation (default), 2 domain controller, 3 server
 *   KERNEL32_PROCESSOR     processor architecture: 9 64-bit (default), 0 32-bit, others unknown
 */
#include <stddef.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef struct
{
    int dwOSVersionInfoSize;
    int dwMajorVersion;
    int dwMinorVersion;
    int dwBuildNumber;
    int dwPlatformId;
    char szCSDVersion[128];
    short wServicePackMajor;
    short wServicePackMinor;
    short wSuiteMask;
    unsigned char wProductType;
    unsigned char wReserved;
} OSVERSIONINFOEXA;

static const char *Setting(const char *name, const char *fallback)
{
    const char *value = getenv(name);
    return (value != NULL && *value != '\0') ? value : fallback;
}

/* Fills the structure up to the size it gives: 156 (OSVERSIONINFOEXA) or 148 (OSVERSIONINFOA).
   Any other size is rejected with 0, as Windows does. */
int GetVersionExA(OSVERSIONINFOEXA *info)
{
    OSVERSIONINFOEXA filled;
    int size = info->dwOSVersionInfoSize;

    if (size != sizeof(OSVERSIONINFOEXA) && size != offsetof(OSVERSIONINFOEXA, wServicePackMajor))
    {
        return 0;
    }
    memset(&filled, 0, sizeof(filled));
    filled.dwOSVersionInfoSize = size;
    sscanf(Setting("KERNEL32_VERSION", "10.0.19045"), "%d.%d.%d", &filled.dwMajorVersion, &filled.dwMinorVersion, &filled.dwBuildNumber);
    filled.dwPlatformId = 2; /* VER_PLATFORM_WIN32_NT */
    filled.wProductType = (unsigned char)atoi(Setting("KERNEL32_PRODUCT_TYPE", "1"));
    memcpy(info, &filled, size);
    return 1;
}

typedef struct
{
    unsigned int dwOemId; /* the processor architecture in its low 16 bits */
    unsigned int dwPageSize;
    void *lpMinimumApplicationAddress;
    void *lpMaximumApplicationAddress;
    size_t dwActiveProcessorMask;
    unsigned int dwNumberOfProcessors;
    unsigned int dwProcessorType;
    unsigned int dwAllocationGranularity;
    unsigned short wProcessorLevel;
    unsigned short wProcessorRevision;
} SYSTEM_INFO;

/* The machine's own processor, whatever the calling process is built for. The whole structure is
   written, as Windows does, but only dwOemId is read, so the other fields stay 0. */
void GetNativeSystemInfo(SYSTEM_INFO *info)
{
    memset(info, 0, sizeof(*info));
    info->dwOemId = (unsigned int)atoi(Setting("KERNEL32_PROCESSOR", "9"));
}
