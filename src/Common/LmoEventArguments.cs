using System;

namespace Telbeno.Lmo.Common
{
    /// <summary>
    /// What an event records: the action, its parameter and what it was performed on.
    /// </summary>
    public class LmoEventArguments
    {
        /// <summary>
        /// Gets or sets the parent event id.
        /// </summary>
        public Guid ParentEventId { get; set; }

        /// <summary>
        /// Gets or sets the document id.
        /// </summary>
        public Guid DocumentId { get; set; }

        /// <summary>
        /// Gets or sets the pin id.
        /// </summary>
        public Guid PinId { get; set; }

        /// <summary>
        /// Gets or sets the action parameter.
        /// </summary>
        public string ActionParameter { get; set; }

        /// <summary>
        /// Gets or sets the event text.
        /// </summary>
        public string EventText { get; set; }

        /// <summary>
        /// Gets or sets the user id.
        /// </summary>
        public string UserId { get; set; }

        /// <summary>
        /// Gets or sets the pin notes.
        /// </summary>
        public string PinNotes { get; set; }

        /// <summary>
        /// Gets or sets the action performed.
        /// </summary>
        public LmoAction ActionPerformed { get; set; }

        /// <summary>
        /// Gets or sets the type of the action parameter.
        /// </summary>
        public LmoActionParameterType ActionType { get; set; }

        /// <summary>
        /// Gets or sets when the event happened.
        /// </summary>
        public DateTime EventDateTime { get; set; }

        /// <summary>
        /// Gets or sets the event tag.
        /// </summary>
        public LmoEventTag EventTag { get; set; }

        /// <summary>
        /// Gets or sets the URL.
        /// </summary>
        public Uri Url { get; set; }

        /// <summary>
        /// Gets or sets the citation signal.
        /// </summary>
        public CitationSignal Signal { get; set; }

        /// <summary>
        /// Gets or sets the citation.
        /// </summary>
        public LmoCitation Citation { get; set; }
    }
}
