/*
 * Stand-in for notify.dll, the notification ("phone home") library of 006 NotifyApi.cs, as
 * libnotify.so. A plain session that answers no messages: every product and distribution has a
 * message count of zero, the check for notifications finishes at once, nothing is discarded.
 * Return codes (NotifyReturnCode): 0 success; 9 Finished for the check (StartGetNotifications,
 * CheckGetNotifications); 8 FailOther for a message id, since no message exists.
 * The message getters hand back text through `ref object` (VARIANT), which Mono cannot marshal
 * (MarshalDirectiveException before the call). They are exported so every entry point resolves,
 * but are never reached: the counts that gate them (GetProductMessageCount,
 * GetDistributionMessageCount, GetDisplayNameCount, GetProductRequiredCount,
 * GetDistributionRequiredCount) are zero.
 * SaveNotificationResponse writes an empty response file (no messages); LoadNotificationResponse
 * accepts a file that exists.
 * cdecl; strings arrive as UTF-16 (CharSet.Unicode); `void *v` stands for a VARIANT*.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>

#define NOTIFY_SUCCESS 0
#define NOTIFY_FAIL_OTHER 8
#define NOTIFY_FINISHED 9

typedef const uint16_t *wstr;

static int next_session = 1;

/* UTF-16 path to UTF-8 (ASCII-safe; enough for file names the program builds). */
static char *path8(wstr s)
{
    size_t n = 0;
    while (s != NULL && s[n])
        n++;
    char *out = malloc(n * 3 + 1), *p = out;
    for (size_t i = 0; i < n; i++)
    {
        uint32_t c = s[i] == '\\' ? '/' : s[i];
        if (c < 0x80)
            *p++ = (char)c;
        else if (c < 0x800)
        {
            *p++ = (char)(0xC0 | (c >> 6));
            *p++ = (char)(0x80 | (c & 0x3F));
        }
        else
        {
            *p++ = (char)(0xE0 | (c >> 12));
            *p++ = (char)(0x80 | ((c >> 6) & 0x3F));
            *p++ = (char)(0x80 | (c & 0x3F));
        }
    }
    *p = 0;
    return out;
}

int WsPhoneHomeOpen2(wstr app, wstr appVer, wstr appGuid, int appType, wstr lib, wstr libVer, int locale,
                     uint32_t options, int *sessionId)
{
    *sessionId = next_session++;
    return NOTIFY_SUCCESS;
}

int WsPhoneHomeClose(int s) { return NOTIFY_SUCCESS; }

int LoadNotificationResponse(int s, wstr path)
{
    char *p = path8(path);
    FILE *f = fopen(p, "r");
    free(p);
    if (f == NULL)
        return NOTIFY_FAIL_OTHER;
    fclose(f);
    return NOTIFY_SUCCESS;
}

int SaveNotificationResponse(int s, wstr path)
{
    char *p = path8(path);
    FILE *f = fopen(p, "w");
    free(p);
    if (f == NULL)
        return NOTIFY_FAIL_OTHER;
    fclose(f);
    return NOTIFY_SUCCESS;
}

int SetInstallingProduct(int s, wstr product, wstr version) { return NOTIFY_SUCCESS; }
int SetInstallingDistribution(int s, wstr guid, wstr version, wstr lang) { return NOTIFY_SUCCESS; }
int SetAvailableProduct(int s, wstr product, wstr version) { return NOTIFY_SUCCESS; }
int SetAvailableDistribution(int s, wstr guid, wstr version, wstr lang) { return NOTIFY_SUCCESS; }
int StartGetNotifications(int s) { return NOTIFY_FINISHED; }
int CheckGetNotifications(int s) { return NOTIFY_FINISHED; }
int CancelGetNotifications(int s) { return NOTIFY_SUCCESS; }
int ClearInstallingInfo(int s) { return NOTIFY_SUCCESS; }
int ResetConditions(int s, uint32_t options) { return NOTIFY_SUCCESS; }
int SubmitReport(int s, uint32_t timeout) { return NOTIFY_SUCCESS; }
int SetMetaUtilsPath(int s, wstr path) { return NOTIFY_SUCCESS; }

int GetProductMessageCount(int s, wstr product, wstr version, int *count)
{
    *count = 0;
    return NOTIFY_SUCCESS;
}

int GetDistributionMessageCount(int s, wstr guid, wstr version, wstr lang, int *count)
{
    *count = 0;
    return NOTIFY_SUCCESS;
}

int GetDisplayNameCount(int s, wstr messageId, int *count)
{
    *count = 0;
    return NOTIFY_SUCCESS;
}

int GetProductRequiredCount(int s, wstr messageId, int *count)
{
    *count = 0;
    return NOTIFY_SUCCESS;
}

int GetDistributionRequiredCount(int s, wstr messageId, int *count)
{
    *count = 0;
    return NOTIFY_SUCCESS;
}

int GetDiscardedNotificationCount(int s, int *count)
{
    *count = 0;
    return NOTIFY_SUCCESS;
}

/* No message exists, so every per-message getter answers FailOther. */
int GetProductMessageId(int s, wstr product, wstr version, int index, void *v) { return NOTIFY_FAIL_OTHER; }
int GetDistributionMessageId(int s, wstr guid, wstr version, wstr lang, int index, void *v) { return NOTIFY_FAIL_OTHER; }
int GetMessageTitle(int s, wstr messageId, void *v) { return NOTIFY_FAIL_OTHER; }
int GetMessageBody(int s, wstr messageId, void *v) { return NOTIFY_FAIL_OTHER; }
int GetMessageUrl(int s, wstr messageId, void *v) { return NOTIFY_FAIL_OTHER; }
int GetMessageSeverity(int s, wstr messageId, int *severity) { return NOTIFY_FAIL_OTHER; }
int GetTargetApplication(int s, wstr messageId, void *v) { return NOTIFY_FAIL_OTHER; }

int GetProductRequired(int s, wstr messageId, int index, void *product, void *version, int *requireInstall, int *status)
{
    return NOTIFY_FAIL_OTHER;
}

int GetDistributionRequired(int s, wstr messageId, int index, void *guid, void *version, void *lang,
                            int *requireInstall, int *status)
{
    return NOTIFY_FAIL_OTHER;
}

int GetDisplayNameInfo(int s, wstr messageId, int index, void *text, void *minVersion, void *maxVersion, void *guid,
                       int *attributes)
{
    return NOTIFY_FAIL_OTHER;
}

int GetLVDriverTemplateInfo(int s, wstr messageId, int *installedDriverSupported, int *suggestReinstall,
                            int *removingSupport, void *lvProductId, int *success)
{
    return NOTIFY_FAIL_OTHER;
}
