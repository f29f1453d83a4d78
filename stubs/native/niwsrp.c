/*
 * Stand-in for niwsrp.dll, the error and statistics report library (005 Report.cs), as
 * libniwsrp.so. A plain report sink: it submits nothing anywhere, it appends what it is sent to
 * the file named by the environment variable NIWSRP_LOG (UTF-8 text), and does nothing else when
 * that variable is unset. Lines written:
 *   open <app> <appVersion>           WsReportOpen2
 *   [<group>]                         WsReportCreateGroup
 *   <group>.<entry> = <value>         WsReportAddGroupEntry (line breaks in values written as \n)
 *   submit | reset | cancel | close   the other calls
 * Every call returns 0 (success), except WsReportLaunchSubmitProcess and WsReportCheck, which answer
 * PIPE_REQUEST_FINISHED (PipelineStatus.Request_Complete, 0x40001003): the submit is done at once.
 * Strings arrive as UTF-16 (CharSet.Unicode, cdecl); bool as one byte.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define PIPE_REQUEST_FINISHED 0x40001003

static int next_session = 1;
static char **groups;
static int group_count;

/* Writes a UTF-16 string as UTF-8, line breaks escaped. */
static void put16(FILE *f, const uint16_t *s)
{
    for (; s != NULL && *s; s++)
    {
        uint32_t c = *s;
        if (c >= 0xD800 && c < 0xDC00 && s[1] >= 0xDC00 && s[1] < 0xE000)
        {
            c = 0x10000 + ((c - 0xD800) << 10) + (s[1] - 0xDC00);
            s++;
        }
        if (c == '\n')
            fputs("\\n", f);
        else if (c == '\r')
            fputs("\\r", f);
        else if (c < 0x80)
            fputc((int)c, f);
        else if (c < 0x800)
            fprintf(f, "%c%c", 0xC0 | (c >> 6), 0x80 | (c & 0x3F));
        else if (c < 0x10000)
            fprintf(f, "%c%c%c", 0xE0 | (c >> 12), 0x80 | ((c >> 6) & 0x3F), 0x80 | (c & 0x3F));
        else
            fprintf(f, "%c%c%c%c", 0xF0 | (c >> 18), 0x80 | ((c >> 12) & 0x3F), 0x80 | ((c >> 6) & 0x3F), 0x80 | (c & 0x3F));
    }
}

static FILE *open_log(void)
{
    const char *path = getenv("NIWSRP_LOG");
    return path != NULL && *path ? fopen(path, "a") : NULL;
}

static void log_word(const char *word)
{
    FILE *f = open_log();
    if (f != NULL)
    {
        fprintf(f, "%s\n", word);
        fclose(f);
    }
}

int WsReportOpen2(const uint16_t *app, const uint16_t *appVer, const uint16_t *lib, const uint16_t *libVer,
                  const uint16_t *locale, uint32_t options, int *id)
{
    FILE *f = open_log();
    if (f != NULL)
    {
        fputs("open ", f);
        put16(f, app);
        fputc(' ', f);
        put16(f, appVer);
        fputc('\n', f);
        fclose(f);
    }
    *id = next_session++;
    return 0;
}

int WsReportClose(int id, uint8_t submitReportOnClose)
{
    log_word(submitReportOnClose ? "submit\nclose" : "close");
    return 0;
}

int WsReportCreateGroup(int id, const uint16_t *groupName, int *groupId)
{
    size_t n = 0;
    while (groupName != NULL && groupName[n])
        n++;
    char *name = malloc(n * 3 + 1);
    FILE *f = open_log();
    /* The group name is kept (as UTF-8, through a memory stream) so entries can name it. */
    FILE *m = fmemopen(name, n * 3 + 1, "w");
    put16(m, groupName);
    fclose(m);
    groups = realloc(groups, sizeof *groups * (group_count + 1));
    groups[group_count] = name;
    *groupId = ++group_count;
    if (f != NULL)
    {
        fprintf(f, "[%s]\n", name);
        fclose(f);
    }
    return 0;
}

int WsReportAddGroupEntry(int id, int groupId, const uint16_t *entryName, const uint16_t *entryValue)
{
    FILE *f = open_log();
    if (f != NULL)
    {
        fprintf(f, "%s.", groupId > 0 && groupId <= group_count ? groups[groupId - 1] : "");
        put16(f, entryName);
        fputs(" = ", f);
        put16(f, entryValue);
        fputc('\n', f);
        fclose(f);
    }
    return 0;
}

int WsReportLaunchSubmitProcess(int id, uint32_t timeout)
{
    log_word("submit");
    return PIPE_REQUEST_FINISHED;
}

int WsReportReset(int id)
{
    log_word("reset");
    return 0;
}

int WsReportCancel(int id)
{
    log_word("cancel");
    return 0;
}

int WsReportCheck(int id, uint32_t wait)
{
    return PIPE_REQUEST_FINISHED;
}
