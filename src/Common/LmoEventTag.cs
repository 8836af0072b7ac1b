namespace Telbeno.Lmo.Common
{
    /// <summary>
    /// A tag on an event.
    /// </summary>
    public enum LmoEventTag
    {
        /// <summary>
        /// No tag.
        /// </summary>
        None
    }
}
