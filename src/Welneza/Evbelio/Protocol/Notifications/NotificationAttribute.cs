using System;

namespace Welneza.Evbelio.Protocol.Notifications
{
    /// <summary>
    /// Add this attribute to a class to let the message loop know which XML notification it should listen for
    /// and in which namespace this is.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class NotificationAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NotificationAttribute"/> class.
        /// </summary>
        /// <param name="notification">The name of the notification to which the handler refers.</param>
        public NotificationAttribute(string notification)
        {
            // This name must equal the element name the notification class passes to
            // CreateCommand, or the message loop will not match it. AllowMultiple lets one class
            // listen for several names.
            Notification = notification;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NotificationAttribute"/> class.
        /// </summary>
        /// <param name="notification">The name of the notification to which the handler refers.</param>
        /// <param name="ns">The namespace in which this notification is located.</param>
        public NotificationAttribute(string notification, string? ns) : this(notification)
        {
            // A null namespace is accepted. How the message loop matches it is decided where the
            // attribute is read.
            Namespace = ns;
        }

        /// <summary>
        /// Gets or sets a value indicating whether this notification must not be received as a response to a command.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this notification must not be received as a response to a command; otherwise, <c>false</c>.
        /// </value>
        public bool RequireRegistration { get; set; } = true;

        /// <summary>
        /// Gets or sets the notification.
        /// </summary>
        /// <value>The notification.</value>
        public string Notification { get; set; }

        /// <summary>
        /// Gets or sets the namespace of the notification.
        /// </summary>
        /// <value>The namespace.</value>
        public string? Namespace { get; set; }
    }
}
