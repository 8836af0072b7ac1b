namespace Telbeno.Lmo.Common
{
    /// <summary>
    /// The kind of an event's action parameter.
    /// </summary>
    public enum LmoActionParameterType
    {
        /// <summary>
        /// Plain text.
        /// </summary>
        Text,

        /// <summary>
        /// A hyperlink.
        /// </summary>
        Hyperlink,

        /// <summary>
        /// A citation.
        /// </summary>
        Citation
    }
}
