/* Stand-in for Windows' wintrust.dll under Mono (libwintrust.so, found through LD_LIBRARY_PATH):
   WinVerifyTrust hands the file to `osslsigncode verify` against the stub CA ($STUB_CA_FILE)
   and answers 0 when the Authenticode signature verifies, a trust error otherwise. */
#include <stdint.h>
#include <stdlib.h>
#include <sys/wait.h>
#include <unistd.h>
#include <fcntl.h>

#define TRUST_E_SUBJECT_NOT_TRUSTED ((int32_t)0x800B0004)
#define TRUST_E_PROVIDER_UNKNOWN ((int32_t)0x800B0001)
#define WTD_CHOICE_FILE 1

typedef struct {
    uint32_t cbStruct;
    const uint16_t *pcwszFilePath;
    void *hFile;
    void *pgKnownSubject;
} WINTRUST_FILE_INFO;

typedef struct {
    uint32_t cbStruct;
    void *pPolicyCallbackData;
    void *pSIPClientData;
    uint32_t dwUIChoice;
    uint32_t fdwRevocationChecks;
    uint32_t dwUnionChoice;
    WINTRUST_FILE_INFO *pFile;
} WINTRUST_DATA;

/* UTF-16 to UTF-8, with '\' mapped to '/' as Mono's MONO_IOMAP maps the program's paths */
static char *to_path(const uint16_t *wide)
{
    size_t n = 0;
    while (wide[n]) n++;
    char *out = malloc(n * 3 + 1), *p = out;
    for (size_t i = 0; i < n; i++) {
        uint16_t c = wide[i];
        if (c == '\\') *p++ = '/';
        else if (c < 0x80) *p++ = (char)c;
        else if (c < 0x800) { *p++ = 0xC0 | (c >> 6); *p++ = 0x80 | (c & 0x3F); }
        else { *p++ = 0xE0 | (c >> 12); *p++ = 0x80 | ((c >> 6) & 0x3F); *p++ = 0x80 | (c & 0x3F); }
    }
    *p = 0;
    return out;
}

int32_t WinVerifyTrust(void *hwnd, const void *action, WINTRUST_DATA *data)
{
    const char *ca = getenv("STUB_CA_FILE");
    if (!data || data->dwUnionChoice != WTD_CHOICE_FILE || !data->pFile || !data->pFile->pcwszFilePath || !ca)
        return TRUST_E_PROVIDER_UNKNOWN;
    char *path = to_path(data->pFile->pcwszFilePath);
    int status = -1;
    pid_t pid = fork();
    if (pid == 0) {
        int null = open("/dev/null", O_WRONLY);
        dup2(null, 1);
        dup2(null, 2);
        execlp("osslsigncode", "osslsigncode", "verify", "-CAfile", ca, "-in", path, (char *)0);
        _exit(127);
    }
    if (pid > 0) waitpid(pid, &status, 0);
    free(path);
    return (pid > 0 && WIFEXITED(status) && WEXITSTATUS(status) == 0) ? 0 : TRUST_E_SUBJECT_NOT_TRUSTED;
}
