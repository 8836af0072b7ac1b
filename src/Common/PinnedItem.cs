using System;

namespace Telbeno.Lmo.Common
{
    /// <summary>
    /// A pinned item: a citation, or a link with a title.
    /// </summary>
    public class PinnedItem
    {
        /// <summary>
        /// Gets or sets the pin id, a Guid in text form.
        /// </summary>
        public string PinId { get; set; }

        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Gets or sets the notes preview.
        /// </summary>
        public string NotesPreview { get; set; }

        /// <summary>
        /// Gets or sets the URL.
        /// </summary>
        public Uri Url { get; set; }

        /// <summary>
        /// Gets or sets the citation.
        /// </summary>
        public LmoCitation Citation { get; set; }
    }
}
