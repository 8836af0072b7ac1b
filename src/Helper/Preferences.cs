namespace Telbeno.Lmo.Helper
{
    /// <summary>
    /// The user's preferences, set by the program that uses the library.
    /// </summary>
    public class Preferences
    {
        private static Preferences _current;
        private static readonly object _currentLock = new object();

        /// <summary>
        /// Gets the preferences, creating them on first use.
        /// </summary>
        public static Preferences Current
        {
            get
            {
                // The lock lets only one thread create the preferences, so no value set on them is lost.
                lock (_currentLock)
                {
                    if (_current == null)
                    {
                        _current = new Preferences();
                    }
                    return _current;
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether event logging is disabled.
        /// </summary>
        public bool IsEventLogDisabled { get; set; }

        /// <summary>
        /// Gets or sets the current user's id.
        /// </summary>
        public string CurrentTelbenoUserId { get; set; }
    }
}
