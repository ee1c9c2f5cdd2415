namespace MitaNex.Mobile.Interfaces
{
    /// <summary>
    /// Shows brief, transient messages to the user; the two calls differ only in how long the
    /// message stays.
    /// </summary>
    public interface IMessageService
    {
        /// <summary>
        /// Shows a message to the user for a long period of time.
        /// </summary>
        /// <param name="message">Message which will be shown to the user.</param>
        void LongAlert(string message);

        /// <summary>
		/// Shows a message to the user for a short period of time.
        /// </summary>
		/// <param name="message">Message which will be shown to the user.</param>
        void ShortAlert(string message);
    }
}
