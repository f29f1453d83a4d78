/*
 * Stand-in for niwsre.dll, the rules engine of 006 RulesEngineApi.cs, as libniwsre.so. A plain
 * session: conditions are accepted, no condition holds (WsRulesGetResult gives 0) and nothing is
 * required (every required count is 0). Return code 0 is success (RulesEngineApi throws on any
 * other value); 2 is answered for a required entry, since none exists.
 * The required-entry getters hand back text through `ref object` (VARIANT), which Mono cannot
 * marshal (MarshalDirectiveException before the call). They are exported so every entry point
 * resolves, but are never reached: WsRulesGetProductRequiredCount,
 * WsRulesGetDistributionRequiredCount and WsRulesGetPackageRequiredCount answer 0.
 * cdecl; strings arrive as UTF-16 (CharSet.Unicode); `void *v` stands for a VARIANT*.
 */
#include <stdint.h>

#define RULES_SUCCESS 0
#define RULES_FAILURE 2

typedef const uint16_t *wstr;

static int next_session = 1;

int WsRulesOpen(uint32_t options, int *sessionId)
{
    *sessionId = next_session++;
    return RULES_SUCCESS;
}

int WsRulesClose(int s) { return RULES_SUCCESS; }
int WsRulesSetInstallingProduct(int s, wstr product, wstr version) { return RULES_SUCCESS; }
int WsRulesSetInstallingDistribution(int s, wstr guid, wstr version, wstr lang) { return RULES_SUCCESS; }
int WsRulesSetInstallingPackage(int s, wstr name, wstr version) { return RULES_SUCCESS; }
int WsRulesSetAvailableProduct(int s, wstr product, wstr version) { return RULES_SUCCESS; }
int WsRulesSetAvailableDistribution(int s, wstr guid, wstr version, wstr lang) { return RULES_SUCCESS; }
int WsRulesSetAvailablePackage(int s, wstr name, wstr version) { return RULES_SUCCESS; }
int WsRulesSetInstalledPackage(int s, wstr name, wstr version) { return RULES_SUCCESS; }
int WsRulesCollectSystemInformation(int s) { return RULES_SUCCESS; }
int WsRulesClearInstallingInfo(int s) { return RULES_SUCCESS; }
int WsRulesAddCondition(int s, wstr conditionId, wstr condition) { return RULES_SUCCESS; }
int WsRulesEvaluateConditions(int s, uint32_t options) { return RULES_SUCCESS; }
int WsRulesSetMetaUtilsPath(int s, wstr path) { return RULES_SUCCESS; }

int WsRulesGetResult(int s, wstr conditionId, int *result)
{
    *result = 0;
    return RULES_SUCCESS;
}

int WsRulesGetProductRequiredCount(int s, wstr conditionId, uint32_t *count)
{
    *count = 0;
    return RULES_SUCCESS;
}

int WsRulesGetDistributionRequiredCount(int s, wstr conditionId, uint32_t *count)
{
    *count = 0;
    return RULES_SUCCESS;
}

int WsRulesGetPackageRequiredCount(int s, wstr conditionId, uint32_t *count)
{
    *count = 0;
    return RULES_SUCCESS;
}

int WsRulesGetProductRequired(int s, wstr conditionId, uint32_t index, void *product, void *version,
                              int *requireInstall, int *status)
{
    return RULES_FAILURE;
}

int WsRulesGetDistributionRequired(int s, wstr conditionId, uint32_t index, void *guid, void *version, void *lang,
                                   int *requireInstall, int *status)
{
    return RULES_FAILURE;
}

int WsRulesGetPackageRequired(int s, wstr conditionId, uint32_t index, void *name, void *version,
                              int *requireInstall, int *status)
{
    return RULES_FAILURE;
}
