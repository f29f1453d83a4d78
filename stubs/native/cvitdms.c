/* Stand-in for the maker's native TDMS library (cvitdms.dll; Mono loads it as libcvitdms.so).
 * It answers only what the TDMS wrapper reaches without a licence: the library version, error
 * texts, and a file's format read from the lead-in of its first segment. What needs the whole
 * file format (defragmenting, converting, the fragmentation check) answers an error code that
 * the wrapper turns into its TdmsException. */
#include <stdio.h>
#include <string.h>
#include <stdint.h>

#define ERR_FILE_NOT_FOUND   (-6601)
#define ERR_NOT_TDMS_FILE    (-6602)
#define ERR_NOT_AVAILABLE    (-6603)

/* Lead-in: tag "TDSm", ToC mask (little-endian), version (byte order from the ToC bit 6). */
#define TOC_BIG_ENDIAN 0x40
#define VERSION_10 4712
#define VERSION_20 4713

int TDMS_GetLibraryVersion(unsigned *major, unsigned *minor, unsigned *revision, unsigned *build)
{
    *major = 15; *minor = 0; *revision = 0; *build = 408;
    return 0;
}

const char *TDMS_GetLibraryErrorDescription(int code)
{
    switch (code)
    {
    case ERR_FILE_NOT_FOUND: return "The file could not be opened.\nCheck that it exists and can be read.";
    case ERR_NOT_TDMS_FILE: return "The file is not a TDMS file: its lead-in is not a TDMS lead-in.";
    case ERR_NOT_AVAILABLE: return "This operation needs the full TDMS library, which is not installed.";
    default: return "Unknown TDMS error.";
    }
}

static uint32_t read_u32(const unsigned char *b, int bigEndian)
{
    return bigEndian ? ((uint32_t)b[0] << 24 | (uint32_t)b[1] << 16 | (uint32_t)b[2] << 8 | b[3])
                     : ((uint32_t)b[3] << 24 | (uint32_t)b[2] << 16 | (uint32_t)b[1] << 8 | b[0]);
}

/* format: 1 = TdmsFileFormat.Version10, 2 = Version20. */
int TDMS_GetFileFormatUtf8(const char *path, int *format)
{
    unsigned char leadIn[12];
    FILE *file = fopen(path, "rb");
    if (file == NULL)
        return ERR_FILE_NOT_FOUND;
    size_t read = fread(leadIn, 1, sizeof leadIn, file);
    fclose(file);
    if (read < sizeof leadIn || memcmp(leadIn, "TDSm", 4) != 0)
        return ERR_NOT_TDMS_FILE;
    uint32_t version = read_u32(leadIn + 8, (read_u32(leadIn + 4, 0) & TOC_BIG_ENDIAN) != 0);
    if (version == VERSION_10)
        *format = 1;
    else if (version == VERSION_20)
        *format = 2;
    else
        return ERR_NOT_TDMS_FILE;
    return 0;
}

static int needs_library(const char *path)
{
    FILE *file = fopen(path, "rb");
    if (file == NULL)
        return ERR_FILE_NOT_FOUND;
    fclose(file);
    return ERR_NOT_AVAILABLE;
}

int TDMS_DefragmentFileUtf8(const char *path)
{
    return needs_library(path);
}

int TDMS_ConvertFileFormatUtf8(const char *path, int format)
{
    return needs_library(path);
}

int TDMS_FileIsFragmentedInternalUtf8(const char *path, uint64_t minMetaDataSize, double percentThreshold, int defragFlags, int *fragmented)
{
    *fragmented = 0;
    return needs_library(path);
}
