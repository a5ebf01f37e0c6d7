/* Stand-in for Windows' wintrust.dll, for machines without Windows. It does no Authenticode
   check: WinVerifyTrust counts any file that it can open as validly signed and returns 0; for a
   file that it cannot open it returns the open's errno and leaves it as the last error.
   wintrust.targets builds it as libwintrust.dll.so, the name .NET on Linux tries for "wintrust.dll". */
#include <errno.h>
#include <fcntl.h>
#include <stdint.h>
#include <unistd.h>

/* The leading fields of Windows' WINTRUST_FILE_INFO and WINTRUST_DATA, in their layout. */
typedef struct
{
    uint32_t cbStruct;
    const uint16_t *pcwszFilePath;
} WINTRUST_FILE_INFO;

typedef struct
{
    uint32_t cbStruct;
    void *pPolicyCallbackData;
    void *pSIPClientData;
    uint32_t dwUIChoice;
    uint32_t fdwRevocationChecks;
    uint32_t dwUnionChoice;
    WINTRUST_FILE_INFO *pFile;
} WINTRUST_DATA;

int WinVerifyTrust(void *hwnd, void *pgActionID, WINTRUST_DATA *pWVTData)
{
    const uint16_t *w = pWVTData->pFile->pcwszFilePath;
    char path[4096], *p = path;

    /* The path comes as UTF-16; open() takes UTF-8. */
    while (*w && p < path + sizeof path - 4)
    {
        uint32_t c = *w++;
        if (c >= 0xD800 && c < 0xDC00 && *w >= 0xDC00 && *w < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (*w++ - 0xDC00);
        if (c < 0x80)
            *p++ = (char)c;
        else if (c < 0x800)
            *p++ = (char)(0xC0 | c >> 6), *p++ = (char)(0x80 | (c & 0x3F));
        else if (c < 0x10000)
            *p++ = (char)(0xE0 | c >> 12), *p++ = (char)(0x80 | (c >> 6 & 0x3F)), *p++ = (char)(0x80 | (c & 0x3F));
        else
            *p++ = (char)(0xF0 | c >> 18), *p++ = (char)(0x80 | (c >> 12 & 0x3F)),
            *p++ = (char)(0x80 | (c >> 6 & 0x3F)), *p++ = (char)(0x80 | (c & 0x3F));
    }
    *p = 0;
    if (*w)
        return errno = ENAMETOOLONG;

    int fd = open(path, O_RDONLY);
    if (fd < 0)
        return errno;
    close(fd);
    return 0;
}
