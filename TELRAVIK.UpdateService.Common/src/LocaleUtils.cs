using System;
using System.Globalization;
using System.Threading;

namespace TELRAVIK.UpdateService.Common
{
    /// <summary>
    /// This class holds utility methods that work with cultures and languages.
    /// </summary>
    public static class LocaleUtils
    {
        #region Construction

        /// <summary>
        /// Gets the current culture as specified by the current thread.
        /// </summary>
        /// <value>The current culture.</value>
        public static CultureInfo CurrentCulture
        {
            get
            {
                return Thread.CurrentThread.CurrentCulture;
            }
        }

        /// <summary>
        /// Gets the current supported culture based upon the current culture.
        /// </summary>
        /// <value>The supported culture.</value>
        /// <remarks>
        /// The update service does not explicitly support every language and dialect
        /// globally available. This property returns the first support culture that
        /// matches the current thread culture. If a match is not found, English
        /// is returned.
        /// </remarks>
        public static CultureInfo CurrentSupportedCulture
        {
            get
            {
                // Unsupported cultures fall back to neutral English (9). Specific cultures
                // collapse to their neutral parent, for example de-AT to de. 2052 is the one
                // specific culture accepted by its own LCID, so it is kept as is.
                if (!IsSupportedCulture(CurrentCulture))
                {
                    return new CultureInfo(9);
                }
                else if (CurrentCulture.IsNeutralCulture || CurrentCulture.LCID == 2052)
                {
                    return CurrentCulture;
                }
                else
                {
                    return CurrentCulture.Parent;
                }
            }
        }

        /// <summary>
        /// Gets the current culture name (in the form of lang-Script).
        /// </summary>
        /// <value>The string name for the culture.</value>
        /// <remarks>
        /// The culture name that is returned conforms to the format of lang-Script. For example,
        /// the Japanese language has this culture name -- ja-JP.
        /// </remarks>
        public static string CurrentLocaleString
        {
            get
            {
                // Neutral names get "-XX" so the result has a language and a second part, for
                // example ja becomes ja-XX. IsUpdateLocaleValidForUser compares these parts by
                // position.
                if (LocaleUtils.CurrentCulture.IsNeutralCulture)
                {
                    return LocaleUtils.CurrentCulture.Name + "-XX";
                }
                else
                {
                    return LocaleUtils.CurrentCulture.Name;
                }
            }
        }

        /// <summary>
        /// Gets the current supported culture name (in the form of lang-Script).
        /// </summary>
        /// <value>The string name for the supported culture.</value>
        /// <remarks>
        /// The culture name that is returned conforms to the format of lang-Script. For example,
        /// the Japanese language has this culture name -- ja-JP.
        /// </remarks>
        public static string CurrentSupportedLocaleString
        {
            get
            {
                CultureInfo cultureInfo = CurrentSupportedCulture;
                if (cultureInfo.IsNeutralCulture)
                {
                    return cultureInfo.Name + "-XX";
                }
                else
                {
                    return cultureInfo.Name;
                }
            }
        }

        /// <summary>
        /// Gets the current supported culture name for pipeline queries (in the form of lang-XX).
        /// </summary>
        /// <value>The string name for the supported culture.</value>
        /// <remarks>
        /// The pipeline queries only works with culture names that are neutral cultures of "XX". The remote
        /// server only keys on neutral cultures which is defined as lang-XX. Therefore, all culture names
        /// that end with "-XX" should match that defined on the server.
        /// </remarks>
        public static string CurrentSupportedLocaleStringForPipelineQuery
        {
            get
            {
                var supportedCulture = CurrentSupportedCulture;
                // For 2052 the two-letter language is used, so the result is zh-XX; a neutral fr
                // gives fr-XX.
                var culture = supportedCulture.IsNeutralCulture ? supportedCulture.Name : supportedCulture.TwoLetterISOLanguageName;
                if (!culture.EndsWith("-XX", StringComparison.Ordinal))
                {
                    culture += "-XX";
                }
                return culture;
            }
        }

        #endregion Construction

        #region Public Methods

        /// <summary>
        /// Sets the current culture using the specified LCID.
        /// </summary>
        /// <param name="lcid">The LCID for the culture to be set.</param>
        public static void SetUpdateServiceCulture(int lcid)
        {
            SetUpdateServiceCulture(new CultureInfo(lcid));
        }

        /// <summary>
        /// Sets the current culture using the specified culture info.
        /// </summary>
        /// <param name="cultureInfo">This culture to be set as the current langauge.</param>
        public static void SetUpdateServiceCulture(CultureInfo cultureInfo)
        {
            Thread.CurrentThread.CurrentCulture = cultureInfo;
            // The UI culture mirrors the formatting culture. Both settings affect only the calling
            // thread.
            Thread.CurrentThread.CurrentUICulture = Thread.CurrentThread.CurrentCulture;
        }

        /// <summary>
        /// Determines if the specified culture is supported by the update service.
        /// </summary>
        /// <param name="cultureInfo">The culture info for culture to determine if it is supported.</param>
        /// <returns>True if this culture is supported, otherwise false.</returns>
        /// <remarks>
        /// This method compares the appropriate neutral culture to the supported cultures
        /// of the update service.
        /// </remarks>
        public static bool IsSupportedCulture(CultureInfo cultureInfo)
        {
            RefUtils.Validate(cultureInfo, nameof(cultureInfo));

            // The neutral LCIDs 7, 9, 12, 17 and 18 match either the culture or its parent, so
            // regional variants of those languages qualify. 2052 matches only itself, so other
            // Chinese cultures are unsupported.
            if (cultureInfo.LCID == 7 ||          // German
                cultureInfo.Parent.LCID == 7 ||
                cultureInfo.LCID == 9 ||          // English
                cultureInfo.Parent.LCID == 9 ||
                cultureInfo.LCID == 12 ||         // French
                cultureInfo.Parent.LCID == 12 ||
                cultureInfo.LCID == 17 ||         // Japanese
                cultureInfo.Parent.LCID == 17 ||
                cultureInfo.LCID == 18 ||         // Korean
                cultureInfo.Parent.LCID == 18 ||
                cultureInfo.LCID == 2052)         // Chinese (Simplified, PRC)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Determines whether an update for the specified locale applies to the current user.
        /// </summary>
        /// <param name="updateLocale">The locale of the update, in the form lang-Region or lang-XX.</param>
        /// <returns>True if the update locale matches the user's language, otherwise false.</returns>
        public static bool IsUpdateLocaleValidForUser(string updateLocale)
        {
            if (string.IsNullOrEmpty(updateLocale))
            {
                return false;
            }

            // Parts are compared by position with case-sensitive Equals: language first, then
            // region or "XX". Example: for a de-AT user the supported string is de-XX. Then de-XX
            // and de-AT qualify, but de-DE and en-US do not.
            string[] updateLocaleParts = updateLocale.Split(new[] { '-' });
            string[] supportedLangagueParts = CurrentSupportedLocaleString.Split(new[] { '-' });
            string[] nonCompanyInstalledOsLanguageParts = CurrentLocaleString.Split(new[] { '-' });

            // A locale without a dash, such as "de", is always rejected.
            if (updateLocaleParts.Length >= 2)
            {
                // If the first part of an update locale isn't for the system locale nor the FCP locale, then it should be updated
                if (updateLocaleParts[0].Equals(nonCompanyInstalledOsLanguageParts[0]) || updateLocaleParts[0].Equals(supportedLangagueParts[0]))
                {
                    // If the second part of an update lcoale is for a neutral culture OR is the same as system locale OR is the same as FCP locale, it should be updated
                    return (updateLocaleParts[1].Equals("XX") || updateLocaleParts[1].Equals(nonCompanyInstalledOsLanguageParts[1]) || updateLocaleParts[1].Equals(supportedLangagueParts[1]));
                }
            }

            return false;
        }

        /// <summary>
        /// Gets the codepage for the specified culture info.
        /// </summary>
        /// <param name="cultureInfo">The culture info for which to get the codepage.</param>
        /// <returns>The codepage for the specified culture.</returns>
        public static int GetCodepageForCulture(CultureInfo cultureInfo)
        {
            RefUtils.Validate(cultureInfo, nameof(cultureInfo));
            return cultureInfo.TextInfo.ANSICodePage;
        }

        #endregion Public Methods
    }
}
