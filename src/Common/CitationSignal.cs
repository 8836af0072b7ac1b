namespace Telbeno.Lmo.Common
{
    /// <summary>
    /// The signal of a citation, given as a number.
    /// </summary>
    public enum CitationSignal
    {
    }
}
