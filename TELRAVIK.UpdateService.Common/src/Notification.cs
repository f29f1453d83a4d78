using System;
using System.Collections.Generic;
using System.Linq;

namespace TELRAVIK.UpdateService.Common
{
    /// <summary>
    /// Class to hold notification details from updateinfo.xml V4.0.
    /// </summary>
    public class Notification : IEquatable<Notification>, IComparable<Notification>
    {
        /// <summary>
        /// Lower values sort first. Fatal and UrgentUpdate tie, as do Alert, ServicePack and
        /// Upgrade; ties fall back to product name. A severity missing from this table makes
        /// CompareTo throw KeyNotFoundException.
        /// </summary>
        private static readonly IReadOnlyDictionary<NotificationSeverity, int> sortOrder = new Dictionary<NotificationSeverity, int>
        {
            { NotificationSeverity.Fatal, 0 },
            { NotificationSeverity.UrgentUpdate, 0 },
            { NotificationSeverity.Critical, 1 },
            { NotificationSeverity.Warning, 2 },
            { NotificationSeverity.SspRequired, 3 },
            { NotificationSeverity.Alert, 4 },
            { NotificationSeverity.ServicePack, 4 },
            { NotificationSeverity.Upgrade, 4 },
        };

        /// <summary>
        /// Initializes a new instance of the <see cref="Notification"/> class with a specified type.
        /// </summary>
        /// <param name="notificationType">The type of notification object to be instatiated.</param>
        public Notification(UpdateNotificationType notificationType)
            : this(notificationType, GenerateNotificationId())
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Notification"/> class with a specified type and ID.
        /// </summary>
        /// <param name="notificationType">The type of notification object to be instatiated.</param>
        /// <param name="id">A unique identifier for the notification object being instantiated.</param>
        public Notification(UpdateNotificationType notificationType, string id)
        {
            // Every collection starts empty, not null, so callers can add without checks.
            NotificationType = notificationType;
            Components = new List<NotificationComponentText>();
            ParentUpdate = null;
            Causes = new List<Update>();
            Resolves = new List<Update>();
            LVDriverTemplateInfo = new LVDriverTemplateInfoType();
            TargetApplication = NotificationTargetApplication.Unknown;
            Id = id;
            Title = string.Empty;
            Description = string.Empty;
            Url = string.Empty;
        }

        /// <summary>
        /// Gets or sets the type of the notification.
        /// </summary>
        public UpdateNotificationType NotificationType { get; set; }

        /// <summary>
        /// Gets a GUID identifying the notification.
        /// </summary>
        public string Id { get; }

        /// <summary>
        /// Gets or sets localized title for the notification message.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Gets or sets localized description of the notification.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets localized URL to display further details about the notification.
        /// </summary>
        public string Url { get; set; }

        /// <summary>
        /// Gets or sets a severity for the notification.
        /// </summary>
        public NotificationSeverity Severity { get; set; }

        /// <summary>
        /// Gets or sets the target application(s) that the notification will be displayed to.
        /// </summary>
        public NotificationTargetApplication TargetApplication { get; set; }

        /// <summary>
        /// Gets a list of components that conditions are based off of.
        /// </summary>
        public IList<NotificationComponentText> Components { get; private set; }

        /// <summary>
        /// Gets or sets the update that this notification is associated with.
        /// </summary>
        public Update ParentUpdate { get; set; }

        /// <summary>
        /// Gets a list of updates that would cause this notification to appear.
        /// </summary>
        public IList<Update> Causes { get; private set; }

        /// <summary>
        /// Gets a list of updates that will resolve this notification if installed.
        /// </summary>
        public IList<Update> Resolves { get; private set; }

        /// <summary>
        /// Gets or sets the LabVIEW driver info.
        /// </summary>
        public LVDriverTemplateInfoType LVDriverTemplateInfo { get; set; }

        private static string GetNotificationProductName(Notification notification)
        {
            // The first component that matched the system and is not the update itself supplies
            // the sort name; returns an empty string when there is none.
            NotificationComponentText component = notification.Components.FirstOrDefault(currentComponent => currentComponent.MatchesConditions && !currentComponent.MatchesParentUpdate);

            if (component == null)
            {
                return string.Empty;
            }

            return component.Name;
        }

        /// <inheritdoc/>
        public static bool operator ==(Notification left, Notification right)
        {
            if (ReferenceEquals(left, right))
            {
                return true;
            }

            if (left is null || right is null)
            {
                return false;
            }

            return left.Equals(right);
        }

        /// <inheritdoc/>
        public static bool operator !=(Notification left, Notification right)
        {
            return !(left == right);
        }

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            return Equals(obj as Notification);
        }

        /// <inheritdoc/>
        public bool Equals(Notification other)
        {
            if (other == null)
            {
                return false;
            }

            // Notifications with an empty Id never equal anything, not even themselves through
            // Equals. The == operator still returns true for the same reference.
            if (string.IsNullOrEmpty(this.Id) || string.IsNullOrEmpty(other.Id))
            {
                return false;
            }

            return string.Equals(this.Id, other.Id, StringComparison.Ordinal);
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            // Equal objects always share a non-empty Id, so this hash matches Equals.
            return this.Id?.GetHashCode() ?? 0;
        }

        /// <inheritdoc/>
        public int CompareTo(Notification other)
        {
            // Anything is always greater than null.
            if (other == null)
            {
                return 1;
            }

            // sortOrder physically defines the intended sort order.
            // Compare the two notifications based on their severity.
            int currentSortOrder = sortOrder[this.Severity];
            int otherSortOrder = sortOrder[other.Severity];
            if (currentSortOrder != otherSortOrder)
            {
                return currentSortOrder.CompareTo(otherSortOrder);
            }

            // If we got to this point, that means both notifications share the same severity level.
            // Otherwise, our comparison would have stopped and returned a value based on that comparison.
            // Since both notifications share a severity level, here is where we should look into comparing
            // and ordering each notifications by product name.
            string currentProductName = GetNotificationProductName(this);
            string otherProductName = GetNotificationProductName(other);

            // The ordering depends on the culture, so sorts can differ between machines. Two
            // notifications can compare as 0 while Equals is false.
            return string.Compare(
                currentProductName,
                otherProductName,
                StringComparison.CurrentCultureIgnoreCase);
        }

        /// <inheritdoc/>
        public static bool operator <(Notification left, Notification right)
        {
            if (ReferenceEquals(left, right))
            {
                return false;
            }

            // Null sorts below every notification, matching CompareTo returning 1 against null.
            if (left == null)
            {
                return true;
            }

            return left.CompareTo(right) < 0;
        }

        /// <inheritdoc/>
        public static bool operator <=(Notification left, Notification right)
        {
            if (ReferenceEquals(left, right))
            {
                return true;
            }

            if (left == null)
            {
                return true;
            }

            return left.CompareTo(right) <= 0;
        }

        /// <inheritdoc/>
        public static bool operator >(Notification left, Notification right)
        {
            return !(left <= right);
        }

        /// <inheritdoc/>
        public static bool operator >=(Notification left, Notification right)
        {
            return !(left < right);
        }

        private static string GenerateNotificationId()
        {
            // Format "N" gives 32 hex digits with no braces or hyphens.
            return Guid.NewGuid().ToString("N");
        }

        /// <summary>
        /// Stores information about the LV Driver template.
        /// </summary>
        public class LVDriverTemplateInfoType
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="LVDriverTemplateInfoType"/> class.
            /// </summary>
            public LVDriverTemplateInfoType()
            {
                InstalledDriverSupported = false;
                SuggestReinstall = false;
                RemovingSupport = false;
                LVProductId = new List<AstGuid>();
                TemplateInfoError = false;
            }

            /// <summary>
            /// Gets or sets a value indicating whether the installed driver is supported or not.
            /// </summary>
            public bool InstalledDriverSupported { get; set; }

            /// <summary>
            /// Gets or sets a value indicating whether re-installation is suggested or not.
            /// </summary>
            public bool SuggestReinstall { get; set; }

            /// <summary>
            /// Gets or sets a value indicating whether the support has been removed or not.
            /// </summary>
            public bool RemovingSupport { get; set; }

            /// <summary>
            /// Gets a list of LabVIEW product Ids supported by this driver template.
            /// </summary>
            public IList<AstGuid> LVProductId { get; private set; }

            /// <summary>
            /// Gets or sets a value indicating whether there was an error processing this template's conditions.
            /// </summary>
            public bool TemplateInfoError { get; set; }
        }
    }
}
