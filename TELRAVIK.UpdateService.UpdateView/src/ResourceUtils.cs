using System;
using System.Drawing;
using DevExpress.LookAndFeel;
using DevExpress.Skins;
using DevExpress.XtraEditors;
using TELRAVIK.UpdateService.Common;
using TELRAVIK.UpdateService.UpdatePresentation;
using static TELRAVIK.UpdateService.UpdateView.Properties.Resources;

namespace TELRAVIK.UpdateService.UpdateView
{
    /// <summary>
    /// Provides utilities to assist with resources.
    /// </summary>
    public class ResourceUtils : ResourceUtilsBase
    {
        /// <summary>
        /// Gets the update service name.
        /// </summary>
        public override string UpdateServiceName
        {
            get
            {
                return Properties.Resources.UpdateServiceDialogTitle;
            }
        }

        public static void SetShieldIcon(SimpleButton button)
        {
            if (button == null)
            {
                return;
            }

            // A shield is added only when the button has no image yet, so repeated calls don't
            // widen it again. It is also skipped before Vista and when the process is already
            // elevated.
            if ((button.Image == null) && OSUtils.IsVistaOrLater() && !OSUtils.IsElevated())
            {
                button.Image = UIUtils.CreateShieldIcon();

                // Adjust minimum size so that the image fits on the button.
                Size minSize = button.MinimumSize;
                // The minimum width grows by the image width. A 75 px minimum with a 16 px shield
                // becomes 91 px.
                minSize.Width = minSize.Width + button.Image.Width;
                button.MinimumSize = minSize;
            }
        }

        /// <summary>
        /// Gets the update description to display in the UI.
        /// </summary>
        /// <param name="update">Update to retrieve the description for.</param>
        /// <param name="context">Update Service Context.</param>
        /// <returns>Description to display to the user.</returns>
        public static string GetUpdateDisplayDescription(Update update, IContext context)
        {
            return TemplateTextGeneration.GenerateUpdateDescription(update, GetUpdateDescriptionTemplateStringFormat, context);
        }

        /// <summary>
        /// gets the notification title.
        /// </summary>
        /// <param name="notification">notification to get the title for.</param>
        /// <param name="context">update service context.</param>
        /// <returns>title.</returns>
        public static string GetNotificationTitle(Notification notification, IContext context)
        {
            return TemplateTextGeneration.GenerateNotificationTitle(notification, GetNotificationTemplateStringFormat, GetProductExpressionStringFormat, context);
        }

        /// <summary>
        /// gets the notification description.
        /// </summary>
        /// <param name="notification">notification.</param>
        /// <returns>description.</returns>
        public static string GetNotificationDescription(Notification notification)
        {
            if (notification == null)
            {
                // A null notification yields an empty description, so callers can test with
                // IsNullOrEmpty.
                return string.Empty;
            }
            else
            {
                return notification.Description;
            }
        }

        /// <summary>
        /// Map the enumeration to the resource.
        /// </summary>
        /// <param name="templateType">template type.</param>
        /// <returns>template string.</returns>
        private static string GetUpdateDescriptionTemplateStringFormat(TemplateTextGeneration.UpdateDescriptionType templateType)
        {
            switch (templateType)
            {
                case TemplateTextGeneration.UpdateDescriptionType.SideBySide:
                    return Properties.Resources.UpdateDescriptionTemplate_SideBySide;
                case TemplateTextGeneration.UpdateDescriptionType.Upgrade:
                    return Properties.Resources.UpdateDescriptionTemplate_Upgrade;
                case TemplateTextGeneration.UpdateDescriptionType.ServicePack:
                    return Properties.Resources.UpdateDescriptionTemplate_ServicePack;
                case TemplateTextGeneration.UpdateDescriptionType.TestStandSP:
                    return Properties.Resources.UpdateDescriptionTemplate_TestStandSP;
                // Any type not listed maps to an empty template.
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Gets a notification template format string.
        /// </summary>
        /// <param name="templateTextType">notification text type.</param>
        /// <returns>notification template string.</returns>
        private static string GetNotificationTemplateStringFormat(TemplateTextGeneration.NotificationTextType templateTextType)
        {
            switch (templateTextType)
            {
                case TemplateTextGeneration.NotificationTextType.Standard_Resolvable:
                    return Properties.Resources.Incompatibility_Standard_Resolvable;
                case TemplateTextGeneration.NotificationTextType.Standard_Multiple_Resolvable:
                    return Properties.Resources.Incompatibility_Standard_Resolvable_Multiple;
                case TemplateTextGeneration.NotificationTextType.Standard_Unresolvable:
                    return Properties.Resources.Incompatibility_Standard_AnotherUpdate;
                case TemplateTextGeneration.NotificationTextType.Standard_OtherInstalled:
                    return Properties.Resources.Incompatibility_Standard_InstalledProduct;
                case TemplateTextGeneration.NotificationTextType.Driver_ReinstallOrUpdate:
                    return Properties.Resources.Incompatibility_LVDriver_ReinstallOrUpdate;
                case TemplateTextGeneration.NotificationTextType.Driver_ReinstallOrUpdate_Multiple:
                    return Properties.Resources.Incompatibility_LVDriver_ReinstallOrUpdate_Multiple;
                case TemplateTextGeneration.NotificationTextType.Driver_Update:
                    return Properties.Resources.Incompatibility_LVDriver_Update;
                case TemplateTextGeneration.NotificationTextType.Driver_Update_Multiple:
                    return Properties.Resources.Incompatibility_LVDriver_Update_Multiple;
                case TemplateTextGeneration.NotificationTextType.Driver_ReinstallLabVIEW:
                    return Properties.Resources.Incompatibility_LVDriver_Reinstall;

                case TemplateTextGeneration.NotificationTextType.Driver_NotSupported:
                    return Properties.Resources.Incompatibility_LVDriver_NotSupported;
                case TemplateTextGeneration.NotificationTextType.Expression_UpdateList:
                    return Properties.Resources.Incompatibility_Expr_UpdateList;
                case TemplateTextGeneration.NotificationTextType.Expression_HiddenUpdate:
                    return Properties.Resources.Incompatibility_Expr_HiddenUpdate;
                case TemplateTextGeneration.NotificationTextType.ShowHiddenUpdates:
                    return Properties.Resources.Incompatibility_ShowHiddenUpdates;
                case TemplateTextGeneration.NotificationTextType.Incompatibility_Tip:
                    // This builds a two-step format. The bold-wrapped menu item text is itself the
                    // format, and it is filled with the Edit menu and show-hidden-updates captions
                    // with their '&' mnemonic markers removed.
                    return StringUtils.FormatLocal(StringUtils.FormatLocal("<b>{0}</b>", Properties.Resources.Incompatibility_MenuItem), Properties.Resources.Control_editBarSubItem.Replace("&", ""), Properties.Resources.Control_showHiddenUpdatesBarCheckItem.Replace("&", ""));
                default:
                    // Any type not listed maps to an empty template.
                    return string.Empty;
            }
        }

        /// <summary>
        /// Gets an expression format string.
        /// </summary>
        /// <param name="expressionType">Type of expression.</param>
        /// <returns>Expression format string.</returns>
        private static string GetProductExpressionStringFormat(TemplateTextGeneration.ProductExpressionType expressionType)
        {
            switch (expressionType)
            {
                case TemplateTextGeneration.ProductExpressionType.SpecifiedMin_And_SpecifiedMax_InDescOrder:
                    return Properties.Resources.Incompatibility_Expr_Name;
                case TemplateTextGeneration.ProductExpressionType.SpecifiedMin_OnlyMax_Ver:
                    return Properties.Resources.Incompatibility_Expr_NameAndEarlier;
                case TemplateTextGeneration.ProductExpressionType.OnlyMin_SpecifiedMax_Ver:
                    return Properties.Resources.Incompatibility_Expr_NameAndLater;
                case TemplateTextGeneration.ProductExpressionType.SpecifiedMin_And_SpecifiedMax_InAscOrder:
                    return Properties.Resources.Incompatibility_Expr_NameVer;
                case TemplateTextGeneration.ProductExpressionType.SpecifiedMin_OnlyMax_Desc:
                    return Properties.Resources.Incompatibility_Expr_NameVerAndEarlier;
                case TemplateTextGeneration.ProductExpressionType.OnlyMin_SpecifiedMax_Desc:
                    return Properties.Resources.Incompatibility_Expr_NameVerAndLater;
                case TemplateTextGeneration.ProductExpressionType.OnlyMin_And_OnlyMax:
                    return Properties.Resources.Incompatibility_Expr_NameMinThroughMax;
                case TemplateTextGeneration.ProductExpressionType.InvalidExpr_SpecifiedMin_OnlyMax:
                    return Properties.Resources.Incompatibility_Expr_NameMinThroughMaxInverted;
                case TemplateTextGeneration.ProductExpressionType.Unknown_TypeOrDesc:
                    return Properties.Resources.Incompatibility_Expr_Unknown;
                case TemplateTextGeneration.ProductExpressionType.Error_ProductExprInCorrect:
                    return Properties.Resources.Incompatibility_Expr_UnknownExpression;
                default:
                    // Any type not listed maps to an empty template.
                    return string.Empty;
            }
        }

        /// <summary>
        /// Gets the text associated with a resource name.
        /// </summary>
        /// <param name="name">Name of the resource to retrieve.</param>
        /// <returns>Requested string.</returns>
        public static string GetResourceString(string name)
        {
            // ResourceManager.GetString returns null for a name that has no entry.
            return Properties.Resources.ResourceManager.GetString(name, Properties.Resources.Culture);
        }

        /// <summary>
        /// Creates a new font based on the given size and style.  If the current thread's culture is
        /// set to a language that requires a special font face name to display correctly, this method
        /// will return a font with the correct name.
        /// </summary>
        /// <param name="size">Font size in points (default = 8.25)</param>
        /// <param name="style">Font style (default = regular)</param>
        /// <returns>Font instance.</returns>
        public static Font CreateFont(float size = 8.25f, FontStyle style = FontStyle.Regular)
        {
            // Korean (LCID 18) uses Gulim at 0.75 pt larger, so 8.25 becomes 9. All other cultures
            // use Tahoma at the requested size.
            return LocaleUtils.CurrentSupportedCulture.LCID == 18 ? new Font("Gulim", size + 0.75f, style) : new Font("Tahoma", size, style); // Use different font for Korean (18)
        }

        /// <summary>
        /// Gets a formatted display string in megabytes from a size in bytes
        /// </summary>
        /// <param name="bytes">Size in bytes</param>
        /// <param name="decimalInString">Indicates whether or not the megabytes display should use decimals.</param>
        /// <returns>Formatted display string in megabytes.</returns>
        public static string BytesToFormattedString(ulong bytes, bool decimalInString)
        {
            // Zero bytes is treated as an unknown size, not as 0 MB.
            if (bytes > 0)
            {
                // Sizes over 1 MiB, or any size when decimals are asked for, are divided by
                // 1048576. For example, 2621440 bytes gives 2.5, shown as "3" with N0 or "2.5"
                // with N1. Otherwise, 512001 bytes through exactly 1048576 show "1", and smaller
                // sizes show "< 1". With decimals, 100000 bytes shows "0.1".
                return bytes > 1048576 || decimalInString ? StringUtils.FormatLocal(Megabyte, StringUtils.ToStringLocal<decimal>((decimal)bytes / 1048576, decimalInString ? "N1" : "N0")) : (bytes > 512000 ? StringUtils.FormatLocal(Megabyte, "1") : StringUtils.FormatLocal(Megabyte, "< 1"));
            }
            else
            {
                return UnknownSize;
            }
        }
    }
}
