namespace Telbeno.Lmo.Common
{
    /// <summary>
    /// The action an event records.
    /// </summary>
    public enum LmoAction
    {
        /// <summary>
        /// An item was pinned.
        /// </summary>
        Pinned,

        /// <summary>
        /// A blog link was followed.
        /// </summary>
        BlogLink
    }
}
