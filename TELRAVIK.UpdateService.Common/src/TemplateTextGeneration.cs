/*
 * Builds the display text for updates and notifications. It reads a template name from the object,
 * fetches a format string for that template through a caller-supplied delegate, and fills it with
 * product names, versions and version-range phrases. GenerateUpdateDescription handles update
 * descriptions. GenerateNotificationTitle classifies a notification with
 * GetNotificationTitleTemplate and passes it to the standard or LVDriver generator; each first
 * picks two matching components and turns their min/max versions into phrases through
 * GenerateProductExpression. Bad template data never throws: it yields fallback text plus an error
 * message that is sent to Record.ReportError and, under internal testing, put in front of the
 * returned text. Defining CODE_ANALYSIS keeps the conditional SuppressMessage attribute below in
 * the compiled output.
 */
#define CODE_ANALYSIS

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace TELRAVIK.UpdateService.Common
{
    /// <summary>
    /// Stateless static helpers. Every method works only on its arguments and the delegates passed
    /// in, so concurrent calls share nothing. All formatting goes through FormatTemplateText, so
    /// each call's argument order must match the placeholder order in the string the delegate
    /// returns.
    /// </summary>
    public static class TemplateTextGeneration
    {
        #region Public Methods

        /// <summary>
        /// Generate update description based on this update's template.
        /// </summary>
        /// <param name="update">The update to generate a description for.</param>
        /// <param name="templateDelegate">Function to use to retrieve text structures (use translation).</param>
        /// <param name="context">Update Service context to use for this task.</param>
        public static string GenerateUpdateDescription(Update update, Func<UpdateDescriptionType, string> templateDelegate, IContext context)
        {
            // The context is validated first because the null-argument branches below need
            // context.Report to record the problem. A null update or delegate is therefore
            // reported and answered with an empty string rather than thrown.
            RefUtils.Validate(context, nameof(context));
            // These locals start empty. An empty internalError at the end means no template
            // problem, and the reporting block after the switch is skipped.
            string text = string.Empty;
            string templateText = string.Empty;
            string internalError = string.Empty;
            string productName = string.Empty;

            if (update == null)
            {
                Record.ReportError(context.Report, ErrorCode.UnexpectedNullReference, $"{nameof(TemplateTextGeneration)}.{nameof(GenerateUpdateDescription)}", false, null, "Update reference is null");
                return string.Empty;
            }

            if (templateDelegate == null)
            {
                Record.ReportError(context.Report, ErrorCode.UnexpectedNullReference, $"{nameof(TemplateTextGeneration)}.{nameof(GenerateUpdateDescription)}", false, null, "Template delegate is null");
                return string.Empty;
            }

            // With no display info there is no template to apply, so the raw description is
            // returned without any error being reported.
            if (update.DisplayInfo == null)
            {
                return update.Description;
            }

            // Use the base product name when it is set.
            if (!string.IsNullOrEmpty(update.DisplayInfo.BaseProductName))
            {
                // productName is used only by the SIDEBYSIDE and UPGRADE templates; the service
                // pack templates read BaseProductName directly.
                productName = update.DisplayInfo.BaseProductName;
            }
            else  // Fall back on ProductName
            {
                productName = update.ProductName;
            }

            // Template names are matched exactly and case-sensitively, and each template accepts a
            // bare form and a TEMPLATE_-prefixed form. For example, "upgrade" in lower case falls
            // to the default branch and is reported as unrecognized.
            string template = update.DisplayInfo.Template;
            switch (template)
            {
                case "SIDEBYSIDE":
                case "TEMPLATE_SIDEBYSIDE":
                    {
                        templateText = templateDelegate(UpdateDescriptionType.SideBySide);
                        // A missing base name does not stop formatting: the text is still built
                        // with the fallback ProductName, and the message is only recorded for the
                        // report at the end.
                        if (string.IsNullOrEmpty(update.DisplayInfo.BaseProductName))
                        {
                            internalError = StringUtils.FormatInvariant("ERROR! TEMPLATE_SIDEBYSIDE requires base product name. Update Id: {0}", update.Id);
                        }

                        // Format expects productName twice
                        text = FormatTemplateText(templateText, productName, productName);
                        break;
                    }
                case "UPGRADE":
                case "TEMPLATE_UPGRADE":
                    {
                        templateText = templateDelegate(UpdateDescriptionType.Upgrade);
                        if (string.IsNullOrEmpty(update.DisplayInfo.BaseProductName))
                        {
                            internalError = StringUtils.FormatInvariant("ERROR! TEMPLATE_UPGRADE requires base product name. Update Id: {0}", update.Id);
                        }

                        // Format expects productName twice and version
                        text = FormatTemplateText(templateText, productName, productName, update.DisplayVersion);
                        break;
                    }
                case "SERVICEPACK":
                case "TEMPLATE_SERVICEPACK":
                    {
                        templateText = templateDelegate(UpdateDescriptionType.ServicePack);
                        // Both base name and base version are required here, because the format
                        // below inserts each of them twice.
                        if (string.IsNullOrEmpty(update.DisplayInfo.BaseProductName)
                            || string.IsNullOrEmpty(update.DisplayInfo.BaseProductVersion))
                        {
                            internalError = StringUtils.FormatInvariant("ERROR! TEMPLATE_SERVICEPACK requires base product name and version. Update Id: {0}", update.Id);
                        }

                        // Format expects productName twice, version twice and update version
                        text = FormatTemplateText(templateText, update.DisplayInfo.BaseProductName, update.DisplayInfo.BaseProductVersion, update.DisplayInfo.BaseProductName, update.DisplayInfo.BaseProductVersion, update.DisplayVersion);
                        // The service pack text passes BaseProductName itself rather than
                        // productName, so an empty base name leaves an empty product name in the
                        // result.
                        break;
                    }
                case "TESTSTANDSP":
                case "TEMPLATE_TESTSTANDSP":
                    {
                        templateText = templateDelegate(UpdateDescriptionType.TestStandSP);
                        if (string.IsNullOrEmpty(update.DisplayInfo.BaseProductName)
                            || string.IsNullOrEmpty(update.DisplayInfo.BaseProductVersion))
                        {
                            internalError = StringUtils.FormatInvariant("ERROR! TEMPLATE_TESTSTANDSP requires base product name and version. Update Id: {0}", update.Id);
                        }

                        // Format expects productName twice, and version twice
                        text = FormatTemplateText(templateText, update.DisplayInfo.BaseProductName, update.DisplayInfo.BaseProductVersion, update.DisplayInfo.BaseProductName, update.DisplayInfo.BaseProductVersion);
                        break;
                    }
                // A null or empty template means no template was requested, so the plain
                // description is used and no error is raised.
                case null:
                case "":
                    {
                        text = update.Description;
                        break;
                    }
                default:
                    {
                        // An unknown template produces empty text. Under internal testing the
                        // caller sees only the error line, followed by a blank line.
                        text = string.Empty;
                        internalError = StringUtils.FormatInvariant("ERROR! Unrecognized template name {0}. Update Id: {1}", update.DisplayInfo.Template, update.Id);
                        break;
                    }
            }

            // Shared error path for every template case above: build a report key, optionally
            // prefix the visible text, then report the problem without throwing.
            if (!string.IsNullOrEmpty(internalError))
            {
                // The key is built before the internal-testing prefix is added, so the report
                // holds the error and the unprefixed description, joined by two spaces.
                string errorKey = $"{internalError}  UPDATE DESCRIPTION: {text}";

                // In internal testing we need the full error in the description
                if (context.IsInternalTesting)
                {
                    text = $"{internalError}\r\n{text}";
                }

                // The location string joins class and method with a colon, unlike the
                // null-argument reports above, which use a dot.
                Record.ReportError(context.Report, ErrorCode.Template_UpdateDescriptionTemplateInfoInvalid, $"{nameof(TemplateTextGeneration)}:{nameof(GenerateUpdateDescription)}", false, null, errorKey);
            }

            return text;
        }

        /// <summary>
        /// Generates a title from the notification based on its template type.
        /// </summary>
        /// <param name="notification">Notification to generate title for.</param>
        /// <param name="templateDelegate">Function to use to retrieve text structures (use translation).</param>
        /// <param name="expressionStringDelegate">Function to use to retrieve expression format strings (use translation).</param>
        /// <param name="context">Update Service context to use for this task.</param>
        public static string GenerateNotificationTitle(Notification notification, Func<NotificationTextType, string> templateDelegate, Func<ProductExpressionType, string> expressionStringDelegate, IContext context)
        {
            // Unlike the update path, missing arguments here go through RefUtils.Validate instead
            // of being reported. expressionStringDelegate is not validated here.
            RefUtils.Validate(notification, nameof(notification));
            RefUtils.Validate(templateDelegate, nameof(templateDelegate));
            RefUtils.Validate(context, nameof(context));

            // The template is picked only from the notification's target application and title, as
            // determined by GetNotificationTitleTemplate below.
            NotificationTitleTemplate title = GetNotificationTitleTemplate(notification);
            switch (title)
            {
                case NotificationTitleTemplate.Standard:
                    {
                        return GenerateTitleForStandardTemplate(notification, templateDelegate, expressionStringDelegate, context);
                    }
                case NotificationTitleTemplate.LVDriver:
                    {
                        return GenerateTitleForLVDriverTemplate(notification, templateDelegate, expressionStringDelegate, context);
                    }
                case NotificationTitleTemplate.NoTemplate:
                    {
                        // NoTemplate covers notifications for other applications and any title
                        // that is not a known template name, so their Title is shown as written.
                        return notification.Title;
                    }
                case NotificationTitleTemplate.UnrecognizedTemplate:
                default:
                    {
                        // The returned text is empty apart from the error prefix that is added
                        // under internal testing.
                        string text = string.Empty;
                        string internalError = StringUtils.FormatInvariant("ERROR! Unrecognized notification template {0}. Notification Id: {1}", notification.Title, notification.Id);
                        string errorKey = $"{internalError}  INCOMPATIBILITY TEXT: {text}";

                        // In internal testing we need the full error in the description
                        if (context.IsInternalTesting)
                        {
                            text = $"{internalError}\r\n{text}";
                        }

                        Record.ReportError(context.Report, ErrorCode.Template_NotificationTemplateInfoInvalid, $"{nameof(TemplateTextGeneration)}:{nameof(GenerateNotificationTitle)}", false, null, errorKey);
                        return text;
                    }
            }
        }

        /// <summary>
        /// Get the notification title template type based on the notification data.
        /// </summary>
        /// <param name="notification">Notification being checked.</param>
        public static NotificationTitleTemplate GetNotificationTitleTemplate(Notification notification)
        {
            // A null notification is classed as NoTemplate instead of throwing, so this method can
            // be called before validation.
            if (notification == null)
            {
                return NotificationTitleTemplate.NoTemplate;
            }

            // Only notifications aimed at the update service are treated as templated. For any
            // other target, a title such as "STANDARD" is returned as literal text.
            if (notification.TargetApplication == NotificationTargetApplication.UpdateService)
            {
                switch (notification.Title)
                {
                    case "STANDARD":
                    case "TEMPLATE_STANDARD":
                        {
                            return NotificationTitleTemplate.Standard;
                        }
                    case "LVDRIVER":
                    case "TEMPLATE_LVDRIVER":
                        {
                            return NotificationTitleTemplate.LVDriver;
                        }
                }
            }

            // Any title that is not one of the four template names, including null, falls through
            // to NoTemplate.
            return NotificationTitleTemplate.NoTemplate;
        }

        /// <summary>
        /// Generate a user friendly expression describing the notification expression.
        /// </summary>
        /// <param name="component">The notification expression.</param>
        /// <param name="expressionStringDelegate">Function to use to retrieve expression format strings (use translation).</param>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "According to MSDN this is okay to suppress for large switch statements.")]
        public static string GenerateProductExpression(NotificationComponentText component, Func<ProductExpressionType, string> expressionStringDelegate)
        {
            // A null component or delegate yields an empty phrase instead of an exception; the
            // component-scanning helpers depend on this when they call it.
            if (component == null || expressionStringDelegate == null)
            {
                return string.Empty;
            }

            // The versions are upper-cased only for matching, so "max" and "MAX" both count as the
            // open-ended upper bound. The original MinVersion and MaxVersion strings are what end
            // up in the output.
            string minVersion = component.MinVersion.ToUpperInvariant();
            string maxVersion = component.MaxVersion.ToUpperInvariant();

            // The outer switch sorts the lower bound into three groups: absent ("-1" or empty), a
            // "from the start" marker ("0", "1", "0.0", "1.0", MIN, or *), or a real version. The
            // inner switch sorts the upper bound into absent, an open-ended marker (9999, 99999,
            // their .0 forms, MAX, or *), or a real version.
            switch (minVersion)
            {
                case "-1":
                case "":
                    {
                        switch (maxVersion)
                        {
                            case "-1":
                            case "":
                                // There are no bounds at all, so only the name is shown.
                                return FormatTemplateText(expressionStringDelegate(ProductExpressionType.ProductName), component.Name);

                            case "99999":
                            case "99999.0":
                            case "9999":
                            case "9999.0":
                            case "MAX":
                            case "*":
                                return FormatTemplateText(expressionStringDelegate(ProductExpressionType.ProductNameAndLater), component.Name);

                            default:
                                // With only an upper bound, the phrase names a single version. For
                                // example, min "" and max "2019" produce ProductNameVersion with
                                // name and "2019".
                                return FormatTemplateText(expressionStringDelegate(ProductExpressionType.ProductNameVersion), component.Name, component.MaxVersion);
                        }
                    }
                case "0":
                case "1":
                case "0.0":
                case "1.0":
                case "MIN":
                case "*":
                    {
                        switch (maxVersion)
                        {
                            case "-1":
                            case "":
                                // A start marker with no upper bound maps to
                                // ProductNameAndEarlier, with the name as its only argument.
                                return FormatTemplateText(expressionStringDelegate(ProductExpressionType.ProductNameAndEarlier), component.Name);
                            case "99999":
                            case "99999.0":
                            case "9999":
                            case "9999.0":
                            case "MAX":
                            case "*":
                                // A start marker with an open end uses the min value as its
                                // version. For example, min "0" and max "MAX" produce
                                // ProductNameVersionAndLater with name and "0".
                                return FormatTemplateText(expressionStringDelegate(ProductExpressionType.ProductNameVersionAndLater), component.Name, component.MinVersion);
                            default:
                                {
                                    // This doesn't make any sense, logically it's the same as "equals" 
                                    // but we allow it for idempotency with existing update indexes on disk
                                    if (minVersion == maxVersion)
                                    {
                                        return FormatTemplateText(expressionStringDelegate(ProductExpressionType.ProductNameVersion), component.Name, component.MinVersion);
                                    }

                                    // For example, min "0" and max "2020" produce
                                    // ProductNameVersionAndEarlier with name and "2020".
                                    return FormatTemplateText(expressionStringDelegate(ProductExpressionType.ProductNameVersionAndEarlier), component.Name, component.MaxVersion);
                                }
                        }
                    }
                default:
                    {
                        switch (maxVersion)
                        {
                            case "-1":
                            case "":
                                // With a real lower bound and no upper bound, the phrase names the
                                // min version alone.
                                return FormatTemplateText(expressionStringDelegate(ProductExpressionType.ProductNameVersion), component.Name, component.MinVersion);
                            case "99999":
                            case "99999.0":
                            case "9999":
                            case "9999.0":
                            case "MAX":
                            case "*":
                                return FormatTemplateText(expressionStringDelegate(ProductExpressionType.ProductNameVersionAndLater), component.Name, component.MinVersion);
                            default:
                                {
                                    // Min and max are the same
                                    if (minVersion == maxVersion)
                                    {
                                        // The match is on exact text, so "2020" and "2020.0" are
                                        // treated as a range rather than as one version.
                                        return FormatTemplateText(expressionStringDelegate(ProductExpressionType.ProductNameVersion), component.Name, component.MinVersion);
                                    }

                                    // A real range, such as min "2018" and max "2020", gives
                                    // ProductNameVersionRange with name, "2018", "2020". The
                                    // inverted form repeats the name before each bound, giving
                                    // four arguments.
                                    if (!component.Inverted)
                                    {
                                        return FormatTemplateText(
                                                expressionStringDelegate(ProductExpressionType.ProductNameVersionRange),
                                                component.Name,
                                                component.MinVersion,
                                                component.MaxVersion);
                                    }
                                    else
                                    {
                                        return FormatTemplateText(
                                                expressionStringDelegate(ProductExpressionType.ProductNameVersionRangeInverted),
                                                component.Name,
                                                component.MinVersion,
                                                component.Name,
                                                component.MaxVersion);
                                    }
                                }
                        }
                    }
            }
        }
        #endregion
        #region Private Methods

        /// <summary>
        /// Find the product A (update product) and product B (other product) in the matched templates.
        /// </summary>
        /// <param name="notification">Notification being processed.</param>
        /// <param name="expressionStringDelegate">Function to use to retrieve expression format strings (use translation).</param>
        /// <param name="productA">Product A (update product)</param>
        /// <param name="productB">Product B (other product)</param>
        /// <param name="expressionA">Expression for product A.</param>
        /// <param name="expressionB">Expression for product B.</param>
        /// <param name="errorMessage">Error message, if there was an internal error.</param>
        private static void ProcessStandardTemplateComponents(
            Notification notification,
            Func<ProductExpressionType, string> expressionStringDelegate,
            out NotificationComponentText productA,
            out NotificationComponentText productB,
            out string expressionA,
            out string expressionB,
            out string errorMessage)
        {
            // Every out value is set up front so each path returns defined values. An empty
            // errorMessage tells the caller that no fallback was needed.
            productA = null;
            productB = null;
            expressionA = string.Empty;
            expressionB = string.Empty;
            errorMessage = string.Empty;

            // Components are scanned in order, and only the first matching component of each kind
            // is kept; any later matches are ignored.
            foreach (NotificationComponentText component in notification.Components)
            {
                if (!component.MatchesConditions)
                {
                    continue;
                }

                // Components matching the parent update become product A; the first other matching
                // component becomes product B.
                if (component.MatchesParentUpdate)
                {
                    if (productA == null)
                    {
                        productA = component;
                        expressionA = GenerateProductExpression(productA, expressionStringDelegate);
                    }
                }
                else if (productB == null)
                {
                    productB = component;
                    expressionB = GenerateProductExpression(productB, expressionStringDelegate);
                }
            }

            if (productA == null)
            {
                errorMessage = StringUtils.FormatInvariant("ERROR! Template display names do not match update. Notification Id: {0}", notification.Id);
                productA = new NotificationComponentText(notification.ParentUpdate.DisplayName);
                expressionA = GenerateProductExpression(productA, expressionStringDelegate);
            }

            // When both products are missing, this message overwrites the one set above, so only
            // the "at least 2" error is reported.
            if (productB == null)
            {
                errorMessage = StringUtils.FormatInvariant("ERROR! Template requires at least 2 matching display names. Notification Id: {0}", notification.Id);
                productB = new NotificationComponentText(expressionStringDelegate(ProductExpressionType.UnknownProductName));
                expressionB = expressionStringDelegate(ProductExpressionType.UnknownProductNameExpression);
            }
        }

        /// <summary>
        /// Generates a title from the notification based on its standard template type.
        /// </summary>
        /// <param name="notification">Notification to generate title for.</param>
        /// <param name="templateDelegate">Function to use to retrieve text structures (use translation).</param>
        /// <param name="expressionStringDelegate">Function to use to retrieve expression format strings (use translation).</param>
        /// <param name="context">Update Service context to use for this task.</param>
        private static string GenerateTitleForStandardTemplate(Notification notification, Func<NotificationTextType, string> templateDelegate, Func<ProductExpressionType, string> expressionStringDelegate, IContext context)
        {
            string result = string.Empty;

            string internalError, expressionA, expressionB;
            // Products, expressions and any error message all come from the shared scan. The title
            // text below only picks which format string to use and in what argument order.
            ProcessStandardTemplateComponents(notification, expressionStringDelegate, out NotificationComponentText productA, out NotificationComponentText productB, out expressionA, out expressionB, out internalError);

            // affectedUpdateFound starts true and is cleared when any cause matches product A.
            // productMatchesInstalled is set when any cause matches product B. Only the final
            // state after all causes is used.
            bool productMatchesInstalled = false;
            bool affectedUpdateFound = true;
            foreach (Update cause in notification.Causes)
            {
                if (cause.Matches(productA))
                {
                    affectedUpdateFound = false;
                }

                if (cause.Matches(productB))
                {
                    productMatchesInstalled = true;
                }
            }

            // Resolvable
            if (notification.Resolves.Count > 0)
            {
                string resolvable = templateDelegate(notification.Resolves.Count == 1
                                     ? NotificationTextType.Standard_Resolvable
                                     : NotificationTextType.Standard_Resolvable_Multiple);

                bool hiddenUpdatesDetected;
                // The list is built in Resolves order with duplicate ids removed; the out flag
                // reports whether any listed update is hidden.
                string updateListString = GetUpdateListString(templateDelegate, notification.Resolves, out hiddenUpdatesDetected);
                result = FormatTemplateText(resolvable, expressionA, expressionB, updateListString);

                if (hiddenUpdatesDetected)
                {
                    // Hidden-update help is added after the main text is complete, because it
                    // wraps the whole sentence.
                    result = AddShowHiddenUpdatesHelpText(templateDelegate, result);
                }
            }
            else if (productMatchesInstalled)
            {
                // Need to add a qualification on what triggered the notification
                if (!affectedUpdateFound)
                {
                    // A cause matched product A, so the text uses the "another update" form with
                    // A's expression and name first.
                    result = FormatTemplateText(templateDelegate(NotificationTextType.Standard_AnotherUpdate), expressionA, expressionB, productA.Name, productB.Name);
                }
                else
                {
                    // Only product B matched a cause, so the same installed-product string is used
                    // with B placed ahead of A. Its arguments are in the reverse order of the
                    // fallback below.
                    result = FormatTemplateText(templateDelegate(NotificationTextType.Standard_InstalledProduct), expressionB, expressionA, productB.Name, productA.Name);
                }
            }
            else
            {
                // No resolvable found
                result = FormatTemplateText(templateDelegate(NotificationTextType.Standard_InstalledProduct), expressionA, expressionB, productA.Name, productB.Name);
            }

            // Standard title errors use the same report-then-prefix pattern as update
            // descriptions, and the report key holds the unprefixed title.
            if (!string.IsNullOrEmpty(internalError))
            {
                string errorKey = $"{internalError}  INCOMPATIBILITY TEXT: {result}";

                // In internal testing we need the full error in the description
                if (context.IsInternalTesting)
                {
                    result = $"{internalError}\r\n{result}";
                }

                Record.ReportError(context.Report, ErrorCode.Template_NotificationTemplateInfoInvalid, $"{nameof(TemplateTextGeneration)}:{nameof(GenerateTitleForStandardTemplate)}", false, null, errorKey);
            }

            return result;
        }

        /// <summary>
        /// Find the LabVIEW, product, and driver in the matched templates.
        /// </summary>
        /// <param name="notification">Notification being processed.</param>
        /// <param name="expressionStringDelegate">Function to use to retrieve expression format strings (use translation).</param>
        /// <param name="labview">LabVIEW product</param>
        /// <param name="driver">Driver product</param>
        /// <param name="lvExpression">Expression for LabVIEW product.</param>
        /// <param name="driverExpression">Expression for driver product.</param>
        /// <param name="errorMessage">Error message, if there was an internal error.</param>
        private static void ProcessLVDriverTemplateComponents(
            Notification notification,
            Func<ProductExpressionType, string> expressionStringDelegate,
            out NotificationComponentText labview,
            out NotificationComponentText driver,
            out string lvExpression,
            out string driverExpression,
            out string errorMessage)
        {
            labview = null;
            driver = null;
            lvExpression = string.Empty;
            driverExpression = string.Empty;
            errorMessage = string.Empty;

            // Malformed LVDriver template info skips the scan entirely. Both products then take
            // the fallbacks below, while the structure error is kept because those fallbacks only
            // set a message when none exists yet.
            if (notification.LVDriverTemplateInfo.TemplateInfoError)
            {
                errorMessage = StringUtils.FormatInvariant("ERROR! Template condition must match the defined structure. Notification Id: {0}", notification.Id);
            }
            else
            {
                foreach (NotificationComponentText component in notification.Components)
                {
                    if (!component.MatchesConditions)
                    {
                        continue;
                    }

                    // A component counts as LabVIEW if it carries any of the listed LabVIEW
                    // product ids; the first such component wins. The first other matching
                    // component becomes the driver.
                    if (notification.LVDriverTemplateInfo.LVProductId.Any(l => component.HasComponentId(l)))
                    {
                        if (labview == null)
                        {
                            labview = component;
                            lvExpression = GenerateProductExpression(labview, expressionStringDelegate);
                        }
                    }
                    else if (driver == null)
                    {
                        driver = component;
                        driverExpression = GenerateProductExpression(driver, expressionStringDelegate);
                    }
                }
            }

            if (labview == null)
            {
                // Here the first error is kept, unlike the standard scan, where a later error
                // replaces an earlier one.
                if (string.IsNullOrEmpty(errorMessage))
                {
                    errorMessage = StringUtils.FormatInvariant("ERROR! Template display names do not match update. Notification Id: {0}", notification.Id);
                }

                labview = new NotificationComponentText(notification.ParentUpdate.DisplayName);
                lvExpression = GenerateProductExpression(labview, expressionStringDelegate);
            }

            if (driver == null)
            {
                if (string.IsNullOrEmpty(errorMessage))
                {
                    errorMessage = StringUtils.FormatInvariant("ERROR! Template requires 2 display names. Notification Id: {0}", notification.Id);
                }

                // As in the standard scan, the unknown driver's expression is taken directly from
                // the delegate.
                driver = new NotificationComponentText(expressionStringDelegate(ProductExpressionType.UnknownProductName));
                driverExpression = expressionStringDelegate(ProductExpressionType.UnknownProductNameExpression);
            }
        }

        /// <summary>
        /// Generates a title from the notification based on its LVDrivertemplate type.
        /// </summary>
        /// <param name="notification">Notification to generate title for.</param>
        /// <param name="templateDelegate">Function to use to retrieve text structures (use translation).</param>
        /// <param name="expressionStringDelegate">Function to use to retrieve expression format strings (use translation).</param>
        /// <param name="context">Update Service context to use for this task.</param>
        private static string GenerateTitleForLVDriverTemplate(Notification notification, Func<NotificationTextType, string> templateDelegate, Func<ProductExpressionType, string> expressionStringDelegate, IContext context)
        {
            string result = string.Empty;

            string internalError, lvExpression, driverExpression;
            ProcessLVDriverTemplateComponents(notification, expressionStringDelegate, out NotificationComponentText labview, out NotificationComponentText driverProd, out lvExpression, out driverExpression, out internalError);

            // The specialized LVDriver wording is used only when the scan succeeded. Any scan
            // error falls through to the generic installed-product text, with LabVIEW first.
            if (string.IsNullOrEmpty(internalError))
            {
                // Whether the parent update is the LabVIEW side or the driver side decides between
                // the reinstall texts and the not-supported text.
                if (labview.MatchesParentUpdate)
                {
                    // Without the reinstall suggestion, the standard generator takes over. It
                    // rescans the components with its own rules and reports its own errors, and
                    // its return skips the reporting block below.
                    if (notification.LVDriverTemplateInfo.SuggestReinstall)
                    {
                        Update update = notification.ParentUpdate;
                        // With resolving updates, the text offers them as a list; without them,
                        // only reinstalling the driver is suggested.
                        if (notification.Resolves.Count > 0)
                        {
                            bool hiddenUpdatesDetected;
                            string updateListString = GetUpdateListString(templateDelegate, notification.Resolves, out hiddenUpdatesDetected);
                            // Whether the installed driver is still supported decides between
                            // "reinstall or update" wording and "update" wording. Either one
                            // switches to its plural form when more than one update resolves the
                            // problem.
                            if (notification.LVDriverTemplateInfo.InstalledDriverSupported)
                            {
                                // This format takes seven arguments, with the driver name and the
                                // update display name repeated around the update list, so the
                                // translated string must use placeholders 0 to 6 in this order.
                                result = FormatTemplateText(
                                    templateDelegate(notification.Resolves.Count == 1
                                                        ? NotificationTextType.LVDriver_ReinstallOrUpdate
                                                         : NotificationTextType.LVDriver_ReinstallOrUpdate_Multiple),
                                        driverProd.Name,
                                        update.DisplayName,
                                        driverProd.Name,
                                        update.DisplayName,
                                        updateListString,
                                        driverProd.Name,
                                        update.DisplayName);
                            }
                            else
                            {
                                // Six arguments are passed here, and the driver expression is
                                // placed second.
                                result = FormatTemplateText(
                                    templateDelegate(notification.Resolves.Count == 1
                                                        ? NotificationTextType.LVDriver_Update
                                                        : NotificationTextType.LVDriver_Update_Multiple),
                                        driverProd.Name,
                                        driverExpression,
                                        update.DisplayName,
                                        driverProd.Name,
                                        update.DisplayName,
                                        updateListString);
                            }

                            if (hiddenUpdatesDetected)
                            {
                                result = AddShowHiddenUpdatesHelpText(templateDelegate, result);
                            }
                        }
                        else
                        {
                            // Six arguments are passed here, with the LabVIEW expression second
                            // and the driver/update name pair repeated twice.
                            result = FormatTemplateText(templateDelegate(NotificationTextType.LVDriver_Reinstall), driverProd.Name, lvExpression, driverProd.Name, update.DisplayName, driverProd.Name, update.DisplayName);
                        }
                    }
                    else
                    {
                        // Standard
                        return GenerateTitleForStandardTemplate(notification, templateDelegate, expressionStringDelegate, context);
                    }
                }
                else if (driverProd.MatchesParentUpdate)
                {
                    // When the driver side is the parent update, the not-supported text is used
                    // only if support is being removed; otherwise the standard generator handles
                    // it.
                    if (notification.LVDriverTemplateInfo.RemovingSupport)
                    {
                        Update update = notification.ParentUpdate;
                        // lvExpression is passed twice, as the second and the sixth arguments.
                        result = FormatTemplateText(templateDelegate(NotificationTextType.LVDriver_NotSupported), labview.Name, lvExpression, update.DisplayName, update.DisplayName, driverProd.Name, lvExpression);
                    }
                    else
                    {
                        // Standard
                        return GenerateTitleForStandardTemplate(notification, templateDelegate, expressionStringDelegate, context);
                    }
                }
                else
                {
                    // This error is set after the check above, so it is still reported by the
                    // block below even though the scan itself succeeded.
                    internalError = StringUtils.FormatInvariant("ERROR! Template display names do not match LabVIEW or the driver. Notification Id: {0}", notification.Id);
                    result = FormatTemplateText(templateDelegate(NotificationTextType.Standard_InstalledProduct), lvExpression, driverExpression, labview.Name, driverProd.Name);
                }
            }
            else
            {
                result = FormatTemplateText(templateDelegate(NotificationTextType.Standard_InstalledProduct), lvExpression, driverExpression, labview.Name, driverProd.Name);
            }

            // Shared LVDriver error reporting. It catches both scan errors and the "matches
            // neither product" case set above.
            if (!string.IsNullOrEmpty(internalError))
            {
                string errorKey = $"{internalError}  INCOMPATIBILITY TEXT: {result}";

                // In internal testing we need the full error in the description
                if (context.IsInternalTesting)
                {
                    result = $"{internalError}\r\n{result}";
                }

                Record.ReportError(context.Report, ErrorCode.Template_NotificationTemplateInfoInvalid, $"{nameof(TemplateTextGeneration)}:{nameof(GenerateTitleForLVDriverTemplate)}", false, null, errorKey);
            }

            return result;
        }

        /// <summary>
        /// Returns a string that is a comma separated string list of update names.
        /// </summary>
        /// <param name="hiddenUpdatesDetected">Will be set to true if any updates in the list are hidden.</param>
        private static string GetUpdateListString(Func<NotificationTextType, string> templateDelegate, IEnumerable<Update> updates, out bool hiddenUpdatesDetected)
        {
            // The empty accumulator marks the first item. Later items are joined by reformatting
            // the list built so far together with the next name.
            string updateList = string.Empty;
            hiddenUpdatesDetected = false;

            // Duplicate ids are skipped, so the first occurrence of each update decides both its
            // place in the list and whether it is counted as hidden.
            HashSet<string> updateSet = new HashSet<string>();

            foreach (Update update in updates)
            {
                if (updateSet.Contains(update.Id))
                {
                    continue;
                }

                updateSet.Add(update.Id);
                if (string.IsNullOrEmpty(updateList))
                {
                    updateList = GetUpdateName(templateDelegate, update);
                }
                else
                {
                    // The joining is pairwise and left-nested. For updates A, B, C with a list
                    // format of "{0}, {1}", the result becomes "A, B" and then "A, B, C".
                    updateList = FormatTemplateText(templateDelegate(NotificationTextType.UpdateExpression_List), updateList, GetUpdateName(templateDelegate, update));
                }

                if (update.HiddenAndNotShown)
                {
                    // This flag is set by any listed update that is hidden, and callers use it to
                    // decide whether to add the show-hidden help text.
                    hiddenUpdatesDetected = true;
                }
            }

            return updateList;
        }

        /// <summary>
        /// Visible updates are shown by display name alone. Hidden ones are wrapped in the
        /// hidden-update expression so the reader can tell them apart.
        /// </summary>
        private static string GetUpdateName(Func<NotificationTextType, string> templateDelegate, Update update)
        {
            if (!update.HiddenAndNotShown)
            {
                return update.DisplayName;
            }

            return FormatTemplateText(templateDelegate(NotificationTextType.UpdateExpression_Hidden), update.DisplayName);
        }

        /// <summary>
        /// The finished text becomes the first argument of the help template, and the menu-name
        /// string becomes the second.
        /// </summary>
        private static string AddShowHiddenUpdatesHelpText(Func<NotificationTextType, string> templateDelegate, string text)
        {
            return FormatTemplateText(templateDelegate(NotificationTextType.UpdateExpression_ShowHiddenUpdates),
                text,
                templateDelegate(NotificationTextType.UpdateExpression_ShowHiddenUpdates_Menu));
        }

        /// <summary>
        /// Implements a wrapper for StringUtils.FormatLocal function used by the generator.
        /// </summary>
        private static string FormatTemplateText(string format, params object[] args)
        {
            // Single funnel for all template formatting in this class, so any change to how format
            // strings are filled applies to every text produced here.
            return StringUtils.FormatLocal(format, args);
        }

        #endregion

        #region Public Enums
        /// <summary>
        /// LVDrivers is an alias with the same value as LVDriver, so either name selects the same
        /// case. GetNotificationTitleTemplate itself returns only NoTemplate, Standard or LVDriver.
        /// </summary>
        public enum NotificationTitleTemplate
        {
            NoTemplate,
            Standard,
            LVDriver,
            LVDrivers = LVDriver,
            UnrecognizedTemplate
        }

        /// <summary>
        /// The second group of names are aliases that share values with the first ten members, so
        /// the delegate receives the same value whichever name a caller uses.
        /// </summary>
        public enum ProductExpressionType
        {
            ProductNameVersionRange,
            ProductNameVersionRangeInverted,
            ProductNameVersion,
            ProductNameVersionAndEarlier,
            ProductNameVersionAndLater,
            ProductName,
            ProductNameAndEarlier,
            ProductNameAndLater,
            UnknownProductName,
            UnknownProductNameExpression,
            Error_ProductExprInCorrect = UnknownProductNameExpression,
            InvalidExpr_SpecifiedMin_OnlyMax = ProductNameVersionRangeInverted,
            OnlyMin_And_OnlyMax = ProductNameVersionRange,
            OnlyMin_SpecifiedMax_Desc = ProductNameVersionAndLater,
            OnlyMin_SpecifiedMax_Ver = ProductNameAndLater,
            SpecifiedMin_And_SpecifiedMax_InAscOrder = ProductNameVersion,
            SpecifiedMin_And_SpecifiedMax_InDescOrder = ProductName,
            SpecifiedMin_OnlyMax_Desc = ProductNameVersionAndEarlier,
            SpecifiedMin_OnlyMax_Ver = ProductNameAndEarlier,
            Unknown_TypeOrDesc = UnknownProductName,
        }

        /// <summary>
        /// Like the enum above, the later members are aliases of the first fifteen values. A
        /// translation lookup keyed on this enum therefore sees one value for each pair of names.
        /// </summary>
        public enum NotificationTextType
        {
            NoTemplate,
            Standard_Resolvable,
            Standard_Resolvable_Multiple,
            Standard_AnotherUpdate,
            Standard_InstalledProduct,
            LVDriver_ReinstallOrUpdate,
            LVDriver_ReinstallOrUpdate_Multiple,
            LVDriver_Update,
            LVDriver_Update_Multiple,
            LVDriver_Reinstall,
            LVDriver_NotSupported,
            UpdateExpression_List,
            UpdateExpression_Hidden,
            UpdateExpression_ShowHiddenUpdates,
            UpdateExpression_ShowHiddenUpdates_Menu,
            Driver_NotSupported = LVDriver_NotSupported,
            Driver_ReinstallLabVIEW = LVDriver_Reinstall,
            Driver_ReinstallOrUpdate = LVDriver_ReinstallOrUpdate,
            Driver_ReinstallOrUpdate_Multiple = LVDriver_ReinstallOrUpdate_Multiple,
            Driver_Update = LVDriver_Update,
            Driver_Update_Multiple = LVDriver_Update_Multiple,
            Expression_HiddenUpdate = UpdateExpression_Hidden,
            Expression_UpdateList = UpdateExpression_List,
            Incompatibility_Tip = UpdateExpression_ShowHiddenUpdates_Menu,
            ShowHiddenUpdates = UpdateExpression_ShowHiddenUpdates,
            Standard_Multiple_Resolvable = Standard_Resolvable_Multiple,
            Standard_OtherInstalled = Standard_InstalledProduct,
            Standard_Unresolvable = Standard_AnotherUpdate,
        }

        /// <summary>
        /// GenerateUpdateDescription requests one of the last four values for each pair of template
        /// names it recognizes.
        /// </summary>
        public enum UpdateDescriptionType
        {
            NoTemplate,
            SideBySide,
            Upgrade,
            ServicePack,
            TestStandSP
        }
        #endregion
    }
}
