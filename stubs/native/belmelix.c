/*
 * Stand-in for belmelix.dll, the serial number / Software Service Program / activation library of
 * 006 SerialNumberApi.cs, as libbelmelix.so. No serial number is known here, so update
 * entitlement stays refused: the serial count is 0, no serial number is accepted
 * (WsSnSetSerialNumber fails), any serial asked about has no valid SSP, is not registered and is
 * not hardware, and activation is refused (WsMultipleActivationResult.Error / WsSingleActivationFailure).
 * Return codes: 0 success; the cache query finishes at once (WsSnQuerySubmit answers
 * PIPE_REQUEST_FINISHED 0x40001003, WsSnQueryCheck 0); 0x80004005 for a serial number that is not
 * known.
 * The getters that hand back text through `ref object` (VARIANT), which Mono cannot marshal
 * (MarshalDirectiveException before the call), are exported so every entry point resolves, but
 * are never reached: WsSnGetSerialNumberCount and WsSnGetEntitledProductsCount answer 0.
 * cdecl; strings arrive as UTF-16 (CharSet.Unicode); bool is one byte; `void *v` stands for a
 * VARIANT*.
 */
#include <stdint.h>

#define SN_SUCCESS 0
#define SN_NOT_KNOWN ((int)0x80004005)
#define PIPE_REQUEST_FINISHED 0x40001003
#define WS_MULTIPLE_ACTIVATION_ERROR 5
#define WS_SINGLE_ACTIVATION_FAILURE 1

typedef const uint16_t *wstr;

static int next_session = 1;

int WsSnOpen(wstr app, wstr appVer, wstr lib, wstr libVer, wstr locale, int *id)
{
    *id = next_session++;
    return SN_SUCCESS;
}

int WsSnClose(int s) { return SN_SUCCESS; }
int WsSnSyncWithNilm(int s) { return SN_SUCCESS; }
int WsSnClearCache(int s) { return SN_SUCCESS; }
int WsSnQuerySubmit(int s, uint32_t timeout) { return PIPE_REQUEST_FINISHED; }
int WsSnQueryCheck(int s, uint32_t wait) { return SN_SUCCESS; }
int WsSnQueryCancel(int s) { return SN_SUCCESS; }
int WsSnClearFeaturesForActivation(int s) { return SN_SUCCESS; }

int WsSnGetSerialNumberCount(int s, uint32_t *count)
{
    *count = 0;
    return SN_SUCCESS;
}

int WsSnGetEntitledProductsCount(int s, wstr serialNumber, uint32_t *count)
{
    *count = 0;
    return SN_SUCCESS;
}

int WsSnGetSSPStatus(int s, wstr serialNumber, uint8_t *status)
{
    *status = 0;
    return SN_NOT_KNOWN;
}

int WsSnGetSSPExpired(int s, wstr serialNumber, uint8_t *expired)
{
    *expired = 0;
    return SN_NOT_KNOWN;
}

int WsSnGetRegistrationStatus(int s, wstr serialNumber, uint8_t *status)
{
    *status = 0;
    return SN_NOT_KNOWN;
}

int WsSnGetIsHardware(int s, wstr serialNumber, uint8_t *isHardware)
{
    *isHardware = 0;
    return SN_NOT_KNOWN;
}

int WsSnSetSerialNumber(int s, wstr serialNumber, wstr productName, uint8_t isHardware) { return SN_NOT_KNOWN; }

int WsSnAddFeatureForActivation(int s, wstr packageName, wstr version, wstr serialNumber) { return SN_NOT_KNOWN; }

int WsSnActivateFeatures(int s, uint8_t registerUserInformation, uint8_t sendEmailConfirmation, uint8_t *abortSignal,
                         int *activationResult)
{
    *activationResult = WS_MULTIPLE_ACTIVATION_ERROR;
    return SN_SUCCESS;
}

int WsSnGetFeatureActivationResult(int s, uint64_t featureIndex, int *result)
{
    *result = WS_SINGLE_ACTIVATION_FAILURE;
    return SN_SUCCESS;
}

/* Not reached: the counts above are 0 (VARIANT out-parameters). */
int WsSnGetSerialNumberVariant(int s, int index, void *v) { return SN_NOT_KNOWN; }
int WsSnGetProductNameVariant(int s, wstr serialNumber, void *v) { return SN_NOT_KNOWN; }
int WsSnGetSSPExpirationVariant(int s, wstr serialNumber, void *v) { return SN_NOT_KNOWN; }
int WsSnGetEntitledProductNameVariant(int s, wstr serialNumber, int index, void *v) { return SN_NOT_KNOWN; }
int WsSnGetEntitledProductVersionVariant(int s, wstr serialNumber, int index, void *v) { return SN_NOT_KNOWN; }
