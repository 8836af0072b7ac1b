using System;

namespace Telbeno.Lmo.Common
{
    /// <summary>
    /// An event queued by the logger for the network user storage area.
    /// </summary>
    public class LmoEvent
    {
        /// <summary>
        /// Gets or sets the event id.
        /// </summary>
        public Guid EventId { get; set; }

        /// <summary>
        /// Gets or sets the parent event id.
        /// </summary>
        public Guid ParentEventId { get; set; }

        /// <summary>
        /// Gets or sets the event arguments.
        /// </summary>
        public LmoEventArguments Arguments { get; set; }
    }
}
