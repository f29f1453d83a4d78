/*
 * Stand-in for MIFSystemUtility.dll, the installer's system-information library (005
 * MIFSystemUtility.cs through LoadLibrary/GetProcAddress, and the DllImports of
 * the files of 005 TELRAVIK/MetaInstaller/Common/MIFSystemUtility), as libMIFSystemUtility.so.
 * The installed products and distributions are read, at each MIFSystemUtility_Open, from the
 * plain text file named by the environment variable MIFSYSTEMUTILITY_DB (none installed when it
 * is unset or the file is missing). The file is UTF-8, one entry per line, fields separated by
 * TABs, empty fields allowed, trailing fields may be left off, lines starting with '#' ignored:
 *
 *   product <name> <productCode> <version> <upgradeCode> <updateProductCode> <updateProductVersion> <sxs> <sxsMinUpdateProductVersion>
 *   distribution <guid> <version> <lang> <title> <packageGuid>
 *
 * <sxs> is "1" for a side-by-side product. The update service identifies a product by its update
 * product code and version (NISysInfo_Product_GetNIUpdateProductCode/-Version). Each product line
 * is also a part (NISysInfo_Part_*: its product code, name, version and upgrade code; no package
 * code or language), and is visible in Add/Remove Programs (NIArpVisible 1). The installer
 * stand-in (stubs/installer setup.exe) appends lines here.
 * Strings are handed back as UTF-16 (MIFSystemUtility_IsUnicode answers 1), owned by this library
 * and valid until the next Open or Close; a getter for an index out of range gives NULL.
 * NIPaths_* evaluates an MSI database's paths and conditions, which cannot be opened here:
 * NIPaths_Open answers -1, so the C# side never reaches the other NIPaths calls.
 * Calling convention: the platform default (cdecl).
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define PRODUCT_FIELDS 8
#define DIST_FIELDS 5

typedef struct
{
    uint16_t *field[PRODUCT_FIELDS];
} entry;

static entry *products, *dists;
static int product_count, dist_count;
static uint16_t empty16[1];
static const uint16_t no_error[] = { 0 };

/* UTF-8 to a new UTF-16 string. */
static uint16_t *to16(const char *s)
{
    size_t n = strlen(s);
    uint16_t *out = malloc((n + 1) * sizeof *out), *p = out;
    const unsigned char *u = (const unsigned char *)s;
    while (*u)
    {
        uint32_t c = *u++;
        int extra = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
        if (extra)
            c &= 0x3F >> extra;
        for (; extra > 0 && (*u & 0xC0) == 0x80; extra--)
            c = (c << 6) | (*u++ & 0x3F);
        if (c >= 0x10000)
        {
            c -= 0x10000;
            *p++ = (uint16_t)(0xD800 + (c >> 10));
            *p++ = (uint16_t)(0xDC00 + (c & 0x3FF));
        }
        else
            *p++ = (uint16_t)c;
    }
    *p = 0;
    return out;
}

static void free_entries(entry *list, int count)
{
    for (int i = 0; i < count; i++)
        for (int f = 0; f < PRODUCT_FIELDS; f++)
            if (list[i].field[f] != empty16)
                free(list[i].field[f]);
    free(list);
}

void MIFSystemUtility_Close(void)
{
    free_entries(products, product_count);
    free_entries(dists, dist_count);
    products = dists = NULL;
    product_count = dist_count = 0;
}

int MIFSystemUtility_Open(int isUnicode)
{
    MIFSystemUtility_Close();
    const char *path = getenv("MIFSYSTEMUTILITY_DB");
    FILE *f = path != NULL && *path ? fopen(path, "r") : NULL;
    if (f == NULL)
        return 0;
    char line[8192];
    while (fgets(line, sizeof line, f) != NULL)
    {
        line[strcspn(line, "\r\n")] = 0;
        char *rest = line, *kind = strsep(&rest, "\t");
        int fields;
        entry *e;
        if (strcmp(kind, "product") == 0)
        {
            products = realloc(products, sizeof *products * (product_count + 1));
            e = &products[product_count++];
            fields = PRODUCT_FIELDS;
        }
        else if (strcmp(kind, "distribution") == 0)
        {
            dists = realloc(dists, sizeof *dists * (dist_count + 1));
            e = &dists[dist_count++];
            fields = DIST_FIELDS;
        }
        else
            continue;
        for (int i = 0; i < PRODUCT_FIELDS; i++)
        {
            char *value = i < fields && rest != NULL ? strsep(&rest, "\t") : NULL;
            e->field[i] = value != NULL && *value ? to16(value) : empty16;
        }
    }
    fclose(f);
    return 0;
}

int MIFSystemUtility_IsUnicode(void) { return 1; }
const uint16_t *MIFSystemUtility_GetErrorMessage(void) { return no_error; }
const uint16_t *MIFSystemUtility_GetErrorDetails(void) { return no_error; }

int NISysInfo_GetNumProducts(void) { return product_count; }
int NISysInfo_GetNumParts(void) { return product_count; }
int NISysInfo_GetNumDistributions(void) { return dist_count; }

static const uint16_t *product_field(int index, int field)
{
    return index >= 0 && index < product_count ? products[index].field[field] : NULL;
}

static const uint16_t *dist_field(int index, int field)
{
    return index >= 0 && index < dist_count ? dists[index].field[field] : NULL;
}

/* product fields: 0 name, 1 productCode, 2 version, 3 upgradeCode, 4 updateProductCode,
   5 updateProductVersion, 6 sxs, 7 sxsMinUpdateProductVersion */
const uint16_t *NISysInfo_Product_GetName(int i) { return product_field(i, 0); }
const uint16_t *NISysInfo_Product_GetProductCode(int i) { return product_field(i, 1); }
const uint16_t *NISysInfo_Product_GetVersion(int i) { return product_field(i, 2); }
const uint16_t *NISysInfo_Product_GetNIUpdateProductCode(int i) { return product_field(i, 4); }
const uint16_t *NISysInfo_Product_GetNIUpdateProductVersion(int i) { return product_field(i, 5); }
const uint16_t *NISysInfo_Product_GetNISxS(int i) { return product_field(i, 6); }
const uint16_t *NISysInfo_Product_GetNISxSMinUPV(int i) { return product_field(i, 7); }
int NISysInfo_Product_GetNIArpVisible(int i) { return 1; }

const uint16_t *NISysInfo_Part_GetProductCode(int i) { return product_field(i, 1); }
const uint16_t *NISysInfo_Part_GetPackageCode(int i) { return i >= 0 && i < product_count ? empty16 : NULL; }
const uint16_t *NISysInfo_Part_GetProductLanguage(int i) { return i >= 0 && i < product_count ? empty16 : NULL; }
const uint16_t *NISysInfo_Part_GetProductName(int i) { return product_field(i, 0); }
const uint16_t *NISysInfo_Part_GetProductVersion(int i) { return product_field(i, 2); }
const uint16_t *NISysInfo_Part_GetUpgradeCode(int i) { return product_field(i, 3); }

/* distribution fields: 0 guid, 1 version, 2 lang, 3 title, 4 packageGuid */
const uint16_t *NISysInfo_Dist_GetDistGuid(int i) { return dist_field(i, 0); }
const uint16_t *NISysInfo_Dist_GetDistVersion(int i) { return dist_field(i, 1); }
const uint16_t *NISysInfo_Dist_GetDistLang(int i) { return dist_field(i, 2); }
const uint16_t *NISysInfo_Dist_GetTitle(int i) { return dist_field(i, 3); }
const uint16_t *NISysInfo_Dist_GetPackageGuid(int i) { return dist_field(i, 4); }

int NIPaths_Open(const uint16_t *pathToMsi) { return -1; }
void NIPaths_Close(void) {}
int NIPaths_AddRequestedPath(const uint16_t *propName) { return -1; }
int NIPaths_AddRequestedPathsFromCondition(const uint16_t *condition) { return -1; }
int NIPaths_Run(void) { return -1; }
const uint16_t *NIPaths_GetProperty(const uint16_t *propName) { return empty16; }
int NIPaths_SetProperty(const uint16_t *propName, const uint16_t *propValue) { return -1; }
int NIPaths_EvaluateCondition(const uint16_t *condition) { return 3; /* MsiConditionResult.Error */ }
