using System;

namespace Telbeno.Lmo.Common
{
    /// <summary>
    /// A citation that an event refers to.
    /// </summary>
    public class LmoCitation
    {
        /// <summary>
        /// Gets or sets the citation unique text.
        /// </summary>
        public string CitationUniqueText { get; set; }

        /// <summary>
        /// Gets or sets the citation display text.
        /// </summary>
        public string CitationDisplayText { get; set; }

        /// <summary>
        /// Gets or sets the citation perma URL.
        /// </summary>
        public Uri CitationPermaUrl { get; set; }

        /// <summary>
        /// Gets or sets the citation shep URL.
        /// </summary>
        public Uri CitaionShepUrl { get; set; }

        /// <summary>
        /// Gets or sets the citation signal.
        /// </summary>
        public CitationSignal Signal { get; set; }
    }
}
